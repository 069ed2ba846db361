/* Stand-in for the device side of coredll.dll (Windows CE) that the MiveRix.Embedded hardware and
 * utility parts call: KernelIoControl (HAL device information, resets, serial power), SetCleanRebootFlag,
 * GwesPowerOffSystem, GetSystemPowerStatusEx2, keybd_event and GetAsyncKeyState (the keyboard driver,
 * with its lock-key and power-key events), NLedGetDeviceInfo/NLedSetDevice, PlaySound, CreateFileW and
 * DeviceIoControl for the beeper, GetLastError.
 *
 * The device identity and state come from a settings file: $STANDIN_DEVICE_INI, else device.ini beside
 * this library; lines KEY=VALUE whose keys are the HAL names (SerialNumber, SerialNumberEx, PartNumber,
 * ModelNumber, KernelMajorVersion, KernelDate, ...), plus ACLineStatus, BatteryFlag, BatteryLifePercent,
 * LedCount, Beeper, NumLock, CapsLock, BackLight. A value that is absent makes KernelIoControl fail, as on a
 * device whose HAL lacks it. Power, reset, suspend, LED and sound requests are never carried out here:
 * each is appended to the request log, $STANDIN_REQUEST_LOG, else coredll-requests.log beside this library. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include "hardware.h"

/* ---- UTF-16 and settings helpers ---- */

size_t hw_wcslen(const WCHAR *s)
{
    size_t n = 0;
    while (s && s[n])
        n++;
    return n;
}

int hw_wcseq(const WCHAR *a, const WCHAR *b)
{
    if (!a || !b)
        return a == b;
    while (*a && *a == *b)
        a++, b++;
    return *a == *b;
}

void hw_wcscopy(WCHAR *dst, size_t dst_chars, const WCHAR *src)
{
    size_t i = 0;
    if (!dst_chars)
        return;
    while (src && src[i] && i + 1 < dst_chars) {
        dst[i] = src[i];
        i++;
    }
    dst[i] = 0;
}

void hw_ascii_to_w(WCHAR *dst, size_t dst_chars, const char *src)
{
    size_t i = 0;
    if (!dst_chars)
        return;
    while (src[i] && i + 1 < dst_chars) {
        dst[i] = (unsigned char)src[i];
        i++;
    }
    dst[i] = 0;
}

static void beside_library(const char *env, const char *file, char *path, size_t size)
{
    const char *value = getenv(env);
    Dl_info info;
    const char *slash;

    if (value && *value) {
        snprintf(path, size, "%s", value);
    } else if (dladdr((void *)beside_library, &info) && info.dli_fname && (slash = strrchr(info.dli_fname, '/'))) {
        snprintf(path, size, "%.*s/%s", (int)(slash - info.dli_fname), info.dli_fname, file);
    } else {
        snprintf(path, size, "%s", file);
    }
}

int hw_setting(const char *key, char *value, size_t size)
{
    char path[1024], line[512];
    size_t keylen = strlen(key);
    FILE *f;
    int found = 0;

    beside_library("STANDIN_DEVICE_INI", "device.ini", path, sizeof path);
    if (!(f = fopen(path, "r")))
        return 0;
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (strncmp(line, key, keylen) == 0 && line[keylen] == '=') {
            snprintf(value, size, "%s", line + keylen + 1);
            found = 1;
            break;
        }
    }
    fclose(f);
    return found;
}

/* For the other device stand-ins (Decoder.dll), which share these settings. */
__attribute__((visibility("default"))) int StandInDeviceSetting(const char *key, char *value, int size)
{
    return hw_setting(key, value, (size_t)size);
}

long hw_setting_int(const char *key, long fallback)
{
    char value[64];
    return hw_setting(key, value, sizeof value) ? strtol(value, NULL, 0) : fallback;
}

void hw_record(const char *fmt, ...)
{
    char path[1024];
    FILE *f;
    va_list ap;

    beside_library("STANDIN_REQUEST_LOG", "coredll-requests.log", path, sizeof path);
    if (!(f = fopen(path, "a")))
        return;
    fprintf(f, "%ld ", (long)time(NULL));
    va_start(ap, fmt);
    vfprintf(f, fmt, ap);
    va_end(ap);
    fputc('\n', f);
    fclose(f);
}

static __thread uint32_t last_error;

void hw_set_last_error(uint32_t code)
{
    last_error = code;
}

uint32_t GetLastError(void)
{
    return last_error;
}

/* ---- KernelIoControl ---- */

#define IOCTL_HAL 0x01010000u
#define IOCTL_KB 0x000b0000u
#define IOCTL_BAT 0x00290000u
#define IOCTL_SERIAL 0x001b0000u
#define ERROR_NOT_SUPPORTED 50
#define ERROR_INSUFFICIENT_BUFFER 122

enum kind { TEXT, NUMBER, REQUEST };
static const struct { uint32_t code; const char *name; enum kind kind; } hal[] = {
    { IOCTL_HAL | 0x3c, "WarmReset", REQUEST },
    { IOCTL_HAL | 0x25cc, "ColdBoot", REQUEST },
    { IOCTL_HAL | 0x25d4, "FactoryReset", REQUEST },
    { IOCTL_SERIAL | 0x20f8, "Serial5VEnable", REQUEST },
    { IOCTL_SERIAL | 0x20fc, "Serial5VDisable", REQUEST },
    { IOCTL_HAL | 0x20d4, "HardwareRevision", NUMBER },
    { IOCTL_HAL | 0x20d8, "ScannerType", NUMBER },
    { IOCTL_HAL | 0x23f0, "ManufactureDate", TEXT },
    { IOCTL_HAL | 0x23f4, "SerialNumber", TEXT },
    { IOCTL_HAL | 0x2418, "SerialNumberEx", TEXT },
    { IOCTL_HAL | 0x23f8, "PartNumber", TEXT },
    { IOCTL_HAL | 0x241c, "PartNumberEx", TEXT },
    { IOCTL_HAL | 0x23fc, "TouchpanelType", NUMBER },
    { IOCTL_HAL | 0x2400, "SpecialPartNumber", TEXT },
    { IOCTL_HAL | 0x2404, "ModelNumber", NUMBER },
    { IOCTL_HAL | 0x23a4, "CpldRevision", TEXT },
    { IOCTL_HAL | 0x2424, "ConfigurationNumber", TEXT },
    { IOCTL_HAL | 0x2260, "BootloaderMajorVersion", NUMBER },
    { IOCTL_HAL | 0x2264, "BootloaderMinorVersion", NUMBER },
    { IOCTL_HAL | 0x2268, "BootloaderSuffixVersion", TEXT },
    { IOCTL_HAL | 0x226c, "BootloaderDate", TEXT },
    { IOCTL_HAL | 0x2270, "BootloaderTime", TEXT },
    { IOCTL_HAL | 0x2580, "KernelMajorVersion", NUMBER },
    { IOCTL_HAL | 0x2584, "KernelMinorVersion", NUMBER },
    { IOCTL_HAL | 0x2588, "KernelSuffixVersion", TEXT },
    { IOCTL_HAL | 0x258c, "KernelDate", TEXT },
    { IOCTL_HAL | 0x2590, "KernelTime", TEXT },
    { IOCTL_KB | 0x20d0, "KeyboardType", NUMBER },
    { IOCTL_KB | 0x20d4, "KeyboardMajorVersion", NUMBER },
    { IOCTL_KB | 0x20d8, "KeyboardMinorVersion", NUMBER },
    { IOCTL_KB | 0x20dc, "KeyboardSuffixVersion", TEXT },
    { IOCTL_BAT | 0x20d0, "BatterySerialNumber", TEXT },
};

/* Text answers are NUL-terminated UTF-16 within nOutBufSize bytes; numbers are one 32-bit int. */
int KernelIoControl(uint32_t code, void *in, uint32_t in_size, void *out, uint32_t out_size, uint32_t *returned)
{
    char value[256];
    size_t i, n;

    if (returned)
        *returned = 0;
    for (i = 0; i < sizeof hal / sizeof hal[0]; i++) {
        if (hal[i].code != code)
            continue;
        if (hal[i].kind == REQUEST) {
            hw_record("KernelIoControl %s", hal[i].name);
            return 1;
        }
        if (!hw_setting(hal[i].name, value, sizeof value)) {
            hw_set_last_error(ERROR_NOT_SUPPORTED);
            return 0;
        }
        if (hal[i].kind == NUMBER) {
            if (!out || out_size < 4) {
                hw_set_last_error(ERROR_INSUFFICIENT_BUFFER);
                return 0;
            }
            *(int32_t *)out = (int32_t)strtol(value, NULL, 0);
            if (returned)
                *returned = 4;
            return 1;
        }
        n = strlen(value) + 1;
        if (!out || out_size < n * sizeof(WCHAR)) {
            hw_set_last_error(ERROR_INSUFFICIENT_BUFFER);
            return 0;
        }
        hw_ascii_to_w(out, out_size / sizeof(WCHAR), value);
        if (returned)
            *returned = (uint32_t)(n * sizeof(WCHAR));
        return 1;
    }
    hw_set_last_error(ERROR_NOT_SUPPORTED);
    return 0;
}

void SetCleanRebootFlag(void)
{
    hw_record("SetCleanRebootFlag");
}

void GwesPowerOffSystem(void)
{
    hw_record("GwesPowerOffSystem");
}

/* ---- battery ---- */

typedef struct {
    uint8_t ACLineStatus, BatteryFlag, BatteryLifePercent, Reserved1;
    uint32_t BatteryLifeTime, BatteryFullLifeTime;
    uint8_t Reserved2, BackupBatteryFlag, BackupBatteryLifePercent, Reserved3;
    uint32_t BackupBatteryLifeTime, BackupBatteryFullLifeTime;
    uint16_t BatteryVoltage;
    uint32_t BatteryCurrent, BatteryAverageCurrent, BatteryAverageInterval, BatterymAHourConsumed,
        BatteryTemperature, BackupBatteryVoltage;
    uint8_t BatteryChemistry;
} SYSTEM_POWER_STATUS_EX2;

/* Unknown (255) for whatever the settings do not give. */
uint32_t GetSystemPowerStatusEx2(SYSTEM_POWER_STATUS_EX2 *status, uint32_t size, int update)
{
    SYSTEM_POWER_STATUS_EX2 s;

    if (!status || size < sizeof s) {
        hw_set_last_error(ERROR_INSUFFICIENT_BUFFER);
        return 0;
    }
    memset(&s, 0, sizeof s);
    s.ACLineStatus = (uint8_t)hw_setting_int("ACLineStatus", 255);
    s.BatteryFlag = (uint8_t)hw_setting_int("BatteryFlag", 255);
    s.BatteryLifePercent = (uint8_t)hw_setting_int("BatteryLifePercent", 255);
    s.BackupBatteryFlag = 255;
    s.BackupBatteryLifePercent = 255;
    s.BatteryLifeTime = s.BatteryFullLifeTime = 0xFFFFFFFFu;
    s.BackupBatteryLifeTime = s.BackupBatteryFullLifeTime = 0xFFFFFFFFu;
    s.BatteryChemistry = 255;
    memcpy(status, &s, sizeof s);
    return sizeof s;
}

/* ---- keyboard driver ---- */

#define VK_CAPITAL 0x14
#define VK_NUMLOCK 0x90
#define VK_OFF 0xDF
#define KEYEVENTF_KEYUP 0x2
#define WM_HOTKEY 0x0312

static volatile uint8_t key_down[256];
static struct hook { intptr_t hwnd; int32_t id; uint32_t vk; } hooks[32];

/* Called by the KernelLib.dll stand-in: keys that a window hooked get WM_HOTKEY on each change. */
int StandInKeyboardHook(intptr_t hwnd, int32_t id, uint32_t vk, int add)
{
    size_t i;
    for (i = 0; i < sizeof hooks / sizeof hooks[0]; i++) {
        if (add && !hooks[i].hwnd) {
            hooks[i].hwnd = hwnd, hooks[i].id = id, hooks[i].vk = vk;
            return 1;
        }
        if (!add && hooks[i].hwnd == hwnd && hooks[i].id == id) {
            hooks[i].hwnd = 0;
            return 1;
        }
    }
    return 0;
}

/* Resets the event being left before setting the other, so a waiter never sees both set. */
static void lock_key(const char *on, const char *off)
{
    int was_on = sync_named_event_state(on) == 1;
    sync_named_event(was_on ? on : off, 2);
    sync_named_event(was_on ? off : on, 3);
}

void keybd_event(uint8_t vk, uint8_t scan, uint32_t flags, intptr_t extra)
{
    int down = !(flags & KEYEVENTF_KEYUP);
    size_t i;

    key_down[vk] = (uint8_t)down;
    if (down && vk == VK_NUMLOCK)
        lock_key("NumLockOnNotifyEvent", "NumLockOffNotifyEvent");
    if (down && vk == VK_CAPITAL)
        lock_key("CapsLockOnNotifyEvent", "CapsLockOffNotifyEvent");
    if (down && vk == VK_OFF) {
        /* A locked-out power key only notifies; otherwise it suspends the device. */
        if (sync_named_event_state("PowerKeyLockoutEvent") == 1)
            sync_named_event("PowerKeyNotifyEvent", 3);
        else
            hw_record("GwesPowerOffSystem (power key)");
    }
    for (i = 0; i < sizeof hooks / sizeof hooks[0]; i++)
        if (hooks[i].hwnd && hooks[i].vk == vk)
            window_post(hooks[i].hwnd, WM_HOTKEY, hooks[i].id, (intptr_t)vk << 16);
}

/* As GetAsyncKeyState reports it: the high bit (0x8000) set while the key is down, else 0. */
int16_t GetAsyncKeyState(int32_t vk)
{
    return (vk >= 0 && vk < 256 && key_down[vk]) ? (int16_t)0x8000 : 0;
}

__attribute__((constructor)) static void keyboard_driver_start(void)
{
    int num = hw_setting_int("NumLock", 0) != 0, caps = hw_setting_int("CapsLock", 0) != 0;
    int light = hw_setting_int("BackLight", 1) != 0;

    sync_keep_named_event("NumLockOnNotifyEvent", 1, num);
    sync_keep_named_event("NumLockOffNotifyEvent", 1, !num);
    sync_keep_named_event("CapsLockOnNotifyEvent", 1, caps);
    sync_keep_named_event("CapsLockOffNotifyEvent", 1, !caps);
    sync_keep_named_event("BackLightOnNotifyEvent", 1, light);
    sync_keep_named_event("BackLightOffNotifyEvent", 1, !light);
    sync_keep_named_event("PowerKeyNotifyEvent", 0, 0); /* auto-reset: one wake per press */
    sync_keep_named_event("PowerKeyLockoutEvent", 1, 0);
}

/* ---- notification LEDs ---- */

typedef struct {
    uint32_t LedNum;
    int32_t OffOnBlink, TotalCycleTime, OnTime, OffTime, MetaCycleOn, MetaCycleOff;
} NLED_SETTINGS_INFO;

static int led_count(void)
{
    return (int)hw_setting_int("LedCount", 0);
}

int NLedGetDeviceInfo(uint32_t id, void *output)
{
    if (id != 0 || !output)
        return 0;
    *(uint32_t *)output = (uint32_t)led_count();
    return 1;
}

int NLedSetDevice(uint32_t id, NLED_SETTINGS_INFO *info)
{
    static const char *states[] = { "off", "on", "blink" };
    if (id != 2 || !info || (int)info->LedNum >= led_count() || info->OffOnBlink < 0 || info->OffOnBlink > 2)
        return 0;
    hw_record("NLedSetDevice led %u %s on %d off %d", info->LedNum, states[info->OffOnBlink], info->OnTime,
              info->OffTime);
    return 1;
}

/* ---- speaker and beeper ---- */

#define SND_MEMORY 0x0004
#define SND_FILENAME 0x00020000

/* There is no speaker here: the request is recorded (a sound from memory with its size, read from
 * the RIFF header) and reported as played. */
int PlaySound(const void *sound, intptr_t module, uint32_t flags)
{
    char name[256];
    size_t i;

    if (!sound)
        return 0;
    if (flags & SND_MEMORY) {
        const uint8_t *b = sound;
        if (memcmp(b, "RIFF", 4) != 0)
            return 0;
        hw_record("PlaySound memory %u bytes", (unsigned)(b[4] | b[5] << 8 | b[6] << 16 | (uint32_t)b[7] << 24) + 8);
        return 1;
    }
    for (i = 0; ((const WCHAR *)sound)[i] && i + 1 < sizeof name; i++)
        name[i] = (char)((const WCHAR *)sound)[i];
    name[i] = 0;
    hw_record("PlaySound file %s", name);
    return 1;
}

/* Device files: only the beepers FSP1: and BPR1:, present when the settings say Beeper=1. */
intptr_t CreateFileW(const WCHAR *name, uint32_t access, uint32_t share, void *security, uint32_t disposition,
                     uint32_t flags, intptr_t tmpl)
{
    static const WCHAR fsp1[] = { 'F', 'S', 'P', '1', ':', 0 }, bpr1[] = { 'B', 'P', 'R', '1', ':', 0 };
    if ((hw_wcseq(name, fsp1) || hw_wcseq(name, bpr1)) && hw_setting_int("Beeper", 0))
        return 0x0BEE;
    hw_set_last_error(2);
    return -1;
}

int DeviceIoControl(intptr_t device, uint32_t code, void *in, uint32_t in_size, void *out, uint32_t out_size,
                    uint32_t *returned, void *overlapped)
{
    if (device != 0x0BEE)
        return 0;
    hw_record("DeviceIoControl beeper 0x%x", code);
    return 1;
}
