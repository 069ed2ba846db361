/* Stand-in for idkit.dll, the fingerprint engine's identification kit, as
   AlriLor.FingerprintManager.Innovatrics calls it: only IEngine_GetHardwareId, the id of the
   machine an engine licence is bound to. Here that is the Linux machine id (/etc/machine-id),
   or the host name where there is none. */
#include <stdio.h>
#include <string.h>
#include <unistd.h>

#define IENGINE_E_NOERROR 0
#define IENGINE_E_BADPARAM 1101
#define IENGINE_E_NULLPARAM 1121
#define IENGINE_E_OTHER 1122

static int machine_id(char *id, int size)
{
    FILE *f = fopen("/etc/machine-id", "r");
    int n = 0;
    if (f != NULL) {
        n = (int)fread(id, 1, size - 1, f);
        fclose(f);
    } else if (gethostname(id, size - 1) == 0) {
        id[size - 1] = 0;
        n = (int)strlen(id);
    }
    while (n > 0 && (id[n - 1] == '\n' || id[n - 1] == '\r' || id[n - 1] == ' '))
        n--;
    return n;
}

/* With hwId NULL only *length is set; otherwise the id (no terminating zero) is copied into
   hwId, which must hold *length bytes. */
int IEngine_GetHardwareId(unsigned char *hwId, int *length)
{
    char id[256];
    int n;
    if (length == NULL)
        return IENGINE_E_NULLPARAM;
    n = machine_id(id, sizeof(id));
    if (n <= 0)
        return IENGINE_E_OTHER;
    if (hwId != NULL) {
        if (*length < n)
            return IENGINE_E_BADPARAM;
        memcpy(hwId, id, n);
    }
    *length = n;
    return IENGINE_E_NOERROR;
}
