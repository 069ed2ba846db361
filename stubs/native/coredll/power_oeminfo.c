/* Stand-in for the two coredll.dll (Windows CE) functions that Config.exe's WinAPI.Device calls:
 * SetSystemPowerState and SystemParametersInfoW. It never powers off or reboots this machine:
 * SetSystemPowerState only appends the request to a file, $COREDLL_POWER_LOG, or else
 * coredll-power.log beside this library. SystemParametersInfoW answers SPI_GETOEMINFO and
 * SPI_GETPLATFORMTYPE from its own settings, $COREDLL_OEMINFO and $COREDLL_PLATFORMTYPE
 * (defaults below). */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define SPI_GETPLATFORMTYPE 0x0101
#define SPI_GETOEMINFO 0x0102

static void power_log_path(char *path, size_t size)
{
    const char *env = getenv("COREDLL_POWER_LOG");
    Dl_info info;
    const char *slash;

    if (env && *env) {
        snprintf(path, size, "%s", env);
        return;
    }
    if (dladdr((void *)power_log_path, &info) && info.dli_fname && (slash = strrchr(info.dli_fname, '/'))) {
        snprintf(path, size, "%.*s/coredll-power.log", (int)(slash - info.dli_fname), info.dli_fname);
        return;
    }
    snprintf(path, size, "coredll-power.log");
}

/* psState arrives as a narrow string (the managed declaration has no CharSet). */
int SetSystemPowerState(const char *psState, uint32_t StateFlags, uint32_t Options)
{
    char path[4096];
    FILE *f;

    power_log_path(path, sizeof path);
    f = fopen(path, "a");
    if (!f)
        return 5; /* ERROR_ACCESS_DENIED */
    fprintf(f, "%ld SetSystemPowerState state=%s flags=0x%X options=0x%X\n",
            (long)time(NULL), psState ? psState : "(null)", StateFlags, Options);
    fclose(f);
    return 0; /* ERROR_SUCCESS */
}

/* pvParam is a UTF-16 buffer of uiParam characters (StringBuilder, CharSet.Unicode). */
int SystemParametersInfoW(uint32_t uiAction, uint32_t uiParam, uint16_t *pvParam, uint32_t fWinIni)
{
    const char *value;
    uint32_t i;

    (void)fWinIni;
    if (uiAction == SPI_GETOEMINFO)
        value = getenv("COREDLL_OEMINFO") ? getenv("COREDLL_OEMINFO") : "Linux handheld stand-in";
    else if (uiAction == SPI_GETPLATFORMTYPE)
        value = getenv("COREDLL_PLATFORMTYPE") ? getenv("COREDLL_PLATFORMTYPE") : "PocketPC";
    else
        return 0;

    if (!pvParam || uiParam == 0)
        return 0;
    for (i = 0; value[i] && i + 1 < uiParam; i++)
        pvParam[i] = (unsigned char)value[i];
    pvParam[i] = 0;
    return 1;
}
