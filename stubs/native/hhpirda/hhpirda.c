/*
 * Stand-in for hhpirda.dll, the handheld's IrDA socket and printing library (used by
 * MiveRix.Embedded.Printing.IrdaPrint). It plays one IrDA port with one printer in range:
 * everything sent to the printer is appended to a file, so a print can be read back, and the
 * printer answers a command with the reply its settings give for it.
 *
 * Settings (environment, read on every call):
 *   HHPIRDA_DEVICE   "id:name:service" of the device in range, default "4660:IrPrinter:IrLPT";
 *                    "none" for no device in range.
 *   HHPIRDA_OUTPUT   file that receives what is sent, default /tmp/hhpirda.out
 *   HHPIRDA_REPLIES  file of "command<TAB>reply" lines; a command with no line gets no answer.
 *
 * Handles are small positive numbers (1..MAX_SOCKETS); every call returns 0 on success,
 * otherwise a code of IrdaPrint.ResultCodes.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum {
    Success = 0, CreateSocketError = 1, ConnectError = 2, SendError = 3, ReceiveError = 4,
    SocketCloseError = 5, EnumDevicesError = 6, SetOptionError = 7, TimeOut = 13,
    CreateFileError = 16, BadPointerError = 17
};
enum { ServiceQuery = 0, ServiceIrLpt = 1, ServiceIrComm = 2 };

#define MAX_SOCKETS 16
#define MAX_DEVICES 5
#define NAME_SIZE 22
#define CMD_SIZE 1024

typedef struct { int32_t id; char name[NAME_SIZE]; int16_t reserved; } DeviceInfo;
typedef struct { int32_t numDevices; DeviceInfo device[MAX_DEVICES]; } DeviceList;

typedef struct { int open; int connected; unsigned char cmd[CMD_SIZE]; int cmdLen; } Socket;
static Socket sockets[MAX_SOCKETS];

typedef struct { int id; char name[NAME_SIZE]; char service[NAME_SIZE]; } Device;

/* The device in range, from HHPIRDA_DEVICE; 0 when none is. */
static int device_in_range(Device *dev)
{
    const char *s = getenv("HHPIRDA_DEVICE");
    char buf[128];
    char *name, *service;
    if (s == NULL)
        s = "4660:IrPrinter:IrLPT";
    if (strcmp(s, "none") == 0)
        return 0;
    snprintf(buf, sizeof buf, "%s", s);
    name = strchr(buf, ':');
    service = name ? strchr(name + 1, ':') : NULL;
    if (service == NULL)
        return 0;
    *name++ = '\0';
    *service++ = '\0';
    dev->id = atoi(buf);
    snprintf(dev->name, NAME_SIZE, "%s", name);
    snprintf(dev->service, NAME_SIZE, "%s", service);
    return 1;
}

static Socket *sock_of(intptr_t h)
{
    if (h < 1 || h > MAX_SOCKETS || !sockets[h - 1].open)
        return NULL;
    return &sockets[h - 1];
}

/* The printer receives the bytes: they go to the output file. */
static int deliver(Socket *s, const unsigned char *data, int len)
{
    const char *path = getenv("HHPIRDA_OUTPUT");
    FILE *f = fopen(path ? path : "/tmp/hhpirda.out", "ab");
    int ok;
    if (f == NULL)
        return SendError;
    ok = fwrite(data, 1, len, f) == (size_t)len;
    fclose(f);
    s->cmdLen = len < CMD_SIZE ? len : CMD_SIZE;
    memcpy(s->cmd, data, s->cmdLen);
    return ok ? Success : SendError;
}

/* UTF-16 to single-byte text, as the ANSI string the printer expects; '?' where none fits. */
static char *narrow(const uint16_t *w)
{
    size_t n = 0, i;
    char *s;
    while (w[n])
        n++;
    s = malloc(n + 1);
    for (i = 0; i < n; i++)
        s[i] = w[i] < 0x100 ? (char)w[i] : '?';
    s[n] = '\0';
    return s;
}

intptr_t IrDAOpen(void)
{
    int i;
    for (i = 0; i < MAX_SOCKETS; i++) {
        if (!sockets[i].open) {
            memset(&sockets[i], 0, sizeof sockets[i]);
            sockets[i].open = 1;
            return i + 1;
        }
    }
    return -1;
}

int IrDAClose(intptr_t h)
{
    Socket *s = sock_of(h);
    if (s == NULL)
        return SocketCloseError;
    s->open = 0;
    return Success;
}

int PrintCEClose(intptr_t h)
{
    return IrDAClose(h);
}

int IrDAEnumDevices(intptr_t h, DeviceList *list, int size, int retry)
{
    Device dev;
    if (sock_of(h) == NULL)
        return EnumDevicesError;
    if (list == NULL || size < (int)(sizeof(int32_t) + sizeof(DeviceInfo)))
        return BadPointerError;
    if (!device_in_range(&dev))
        return EnumDevicesError;
    memset(list, 0, size);
    list->numDevices = 1;
    list->device[0].id = dev.id;
    strncpy(list->device[0].name, dev.name, NAME_SIZE);
    return Success;
}

int IrDAGetServiceName(intptr_t h, int32_t *deviceID, unsigned char *serviceName)
{
    Device dev;
    if (sock_of(h) == NULL || deviceID == NULL || serviceName == NULL)
        return BadPointerError;
    if (!device_in_range(&dev) || dev.id != *deviceID)
        return ConnectError;
    memset(serviceName, 0, NAME_SIZE);
    memcpy(serviceName, dev.service, strlen(dev.service));
    return Success;
}

int IrDAConnect(intptr_t h, int32_t *deviceID, const unsigned char *serviceName)
{
    Socket *s = sock_of(h);
    Device dev;
    if (s == NULL || deviceID == NULL || serviceName == NULL)
        return ConnectError;
    if (!device_in_range(&dev) || dev.id != *deviceID
        || strncmp((const char *)serviceName, dev.service, NAME_SIZE) != 0)
        return ConnectError;
    s->connected = 1;
    s->cmdLen = 0;
    return Success;
}

int IrDASetOption(intptr_t h, int optName, int32_t *optValue, int size)
{
    if (sock_of(h) == NULL || optValue == NULL || size != sizeof(int32_t))
        return SetOptionError;
    switch (optName) {
    case 0x13: case 0x14: case 0x15: case 0x16: case 0x20:
        return Success;
    }
    return SetOptionError;
}

int IrDAAbort(void)
{
    return Success;
}

int IrDASendBuffer(intptr_t h, const unsigned char *buffer, int size)
{
    Socket *s = sock_of(h);
    if (s == NULL || !s->connected)
        return SendError;
    if (buffer == NULL || size < 0)
        return BadPointerError;
    return deliver(s, buffer, size);
}

int IrDASendStr(intptr_t h, const uint16_t *text)
{
    Socket *s = sock_of(h);
    char *t;
    int rc;
    if (s == NULL || !s->connected)
        return SendError;
    if (text == NULL)
        return BadPointerError;
    t = narrow(text);
    rc = deliver(s, (unsigned char *)t, strlen(t));
    free(t);
    return rc;
}

int IrDASendFile(intptr_t h, const uint16_t *fileName)
{
    Socket *s = sock_of(h);
    char *path, *p, *data = NULL;
    FILE *f;
    long len;
    int rc;
    if (s == NULL || !s->connected)
        return SendError;
    if (fileName == NULL)
        return BadPointerError;
    path = narrow(fileName);
    for (p = path; *p; p++)   /* the device's \dir\file paths */
        if (*p == '\\')
            *p = '/';
    f = fopen(path, "rb");
    free(path);
    if (f == NULL)
        return CreateFileError;
    fseek(f, 0, SEEK_END);
    len = ftell(f);
    rewind(f);
    data = malloc(len > 0 ? len : 1);
    rc = fread(data, 1, len, f) == (size_t)len ? deliver(s, (unsigned char *)data, len) : SendError;
    free(data);
    fclose(f);
    return rc;
}

/* The printer answers the last command sent with the reply its settings give for it. */
int IrDARecvBuffer(intptr_t h, unsigned char *buffer, int32_t *size, int startTime, int intTime)
{
    Socket *s = sock_of(h);
    const char *path = getenv("HHPIRDA_REPLIES");
    char line[2 * CMD_SIZE];
    FILE *f;
    int rc = TimeOut;
    if (s == NULL || !s->connected)
        return ReceiveError;
    if (buffer == NULL || size == NULL)
        return BadPointerError;
    f = path ? fopen(path, "rb") : NULL;
    while (f && rc == TimeOut && fgets(line, sizeof line, f)) {
        char *tab = strchr(line, '\t');
        int n;
        if (tab == NULL || tab - line != s->cmdLen || memcmp(line, s->cmd, s->cmdLen) != 0)
            continue;
        tab++;
        n = strcspn(tab, "\r\n");
        if (n > *size)
            n = *size;
        memcpy(buffer, tab, n);
        *size = n;
        rc = Success;
    }
    if (f)
        fclose(f);
    s->cmdLen = 0;
    return rc;
}

/* Opens a socket and connects it to the device in range that offers the service. */
intptr_t PrintCEConnect(int retry, int service)
{
    const char *names[] = { NULL, "IrLPT", "IrDA:IrCOMM" };
    Device dev;
    intptr_t h;
    int32_t id;
    if (!device_in_range(&dev) || service < ServiceQuery || service > ServiceIrComm)
        return -1;
    h = IrDAOpen();
    if (h < 0)
        return -1;
    id = dev.id;
    if (IrDAConnect(h, &id, (const unsigned char *)(service == ServiceQuery ? dev.service : names[service])) != Success) {
        IrDAClose(h);
        return -1;
    }
    return h;
}

int PrintCEString(const uint16_t *text, int retry, int service)
{
    intptr_t h = PrintCEConnect(retry, service);
    int rc;
    if (h < 0)
        return ConnectError;
    rc = IrDASendStr(h, text);
    IrDAClose(h);
    return rc;
}

int PrintCEFile(const uint16_t *fileName, int retry, int service)
{
    intptr_t h = PrintCEConnect(retry, service);
    int rc;
    if (h < 0)
        return ConnectError;
    rc = IrDASendFile(h, fileName);
    IrDAClose(h);
    return rc;
}
