/* Stand-in for Decoder.dll, the handheld's scan engine API (Windows CE), with the dec* functions that
 * the MiveRix.Embedded decoding, hardware and imaging parts call. It keeps what it is given, per setup
 * type (0 Default, 1 Current): decode options, lights and exposure modes, exposure settings, the decode
 * centering window, OCR setup and the configuration of each symbology, and hands them back. Engine data
 * and revisions come from the device settings of the coredll.dll stand-in (EngineType, EngineId, Rows,
 * Columns, BitsPerPixel, Rotation, ApiRevision, DecoderRevision, ScanDriverRevision). No engine sits
 * behind it: a scan ends at its timeout with NoDecode (or Cancel) and its completion message is posted
 * to the caller's window; an image capture answers NoImage. Every call but decConnect, decGetErrorMessage
 * and the revisions answers NotConnected until decConnect. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

typedef uint16_t WCHAR;

enum { Success = 0, EngineBusy = 3, NoDecode = 5, NoImage = 6, NotConnected = 8, ParameterError = 9,
       NoTrigger = 11, Cancel = 17 };

static const char *messages[] = {
    "Result not yet set", "Success", "Bad region", "Driver error", "Engine busy", "Memory error",
    "No decode", "No image", "No response", "Not connected", "Parameter error", "Unsupported",
    "No trigger", "Bad smart image", "Smart image too large", "Too much interpolation",
    "Wrong result structure", "Thread error", "Cancelled",
};

#define SYMBOLOGIES 52
#define ALL 100
#define RSS 18
#define FLAG_ENABLE 1
#define RSS_FLAGS (33554432 | 8388608 | 16777216)
#define WM_ASYNC_DECODE_COMPLETED 0x36E7

typedef struct { int32_t flags, min, max; } symbology;
typedef struct { int32_t weight, mode, range, reverse, decode_limit, search_limit; } decode_options;
typedef struct { int32_t size, mask, flags, min, max; } flags_range;
typedef struct { int32_t enable, left, top, right, bottom; } centering;
typedef struct { int32_t font; WCHAR pattern[128], group_g[128], group_h[128], check[128]; } ocr;
typedef struct { int32_t size, engine_id, rows, columns, bits_per_pixel, rotation, offset_x, offset_y, depth_y; } imager;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t scan_changed = PTHREAD_COND_INITIALIZER;
static int connected, aimer, scanning, scan_cancelled, scan_result = NoDecode, ready;
static symbology sym[2][SYMBOLOGIES];
static decode_options options[2];
static int32_t lights_mode[2] = { 3, 3 }, exposure_mode = 2, exposure[17], scanning_mode, ocr_templates;
static centering window[2];
static ocr ocr_setup[2];

/* ---- settings and window messages, through the coredll.dll stand-in beside this library ---- */

static void *coredll(const char *symbol)
{
    static void *lib;
    Dl_info info;
    char path[1024];
    const char *slash;

    if (!lib && dladdr((void *)coredll, &info) && info.dli_fname && (slash = strrchr(info.dli_fname, '/'))) {
        snprintf(path, sizeof path, "%.*s/libcoredll.so", (int)(slash - info.dli_fname), info.dli_fname);
        lib = dlopen(path, RTLD_NOW);
    }
    return lib ? dlsym(lib, symbol) : NULL;
}

static int setting(const char *key, char *value, int size)
{
    int (*get)(const char *, char *, int) = (int (*)(const char *, char *, int))coredll("StandInDeviceSetting");
    return get && get(key, value, size);
}

static long setting_int(const char *key, long fallback)
{
    char value[64];
    return setting(key, value, sizeof value) ? strtol(value, NULL, 0) : fallback;
}

static int is_flags_range(int s)
{
    /* The symbologies that take a length range; the rest (EAN, UPC, postal codes, OCR ...) have flags only. */
    static const int ranged[] = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 11, 12, 13, 15, 17, 18, 26, 27, 31, 35, 36, 37,
                                  38, 39, 40, 41, 42, 47, 48, 49 };
    size_t i;
    for (i = 0; i < sizeof ranged / sizeof ranged[0]; i++)
        if (ranged[i] == s)
            return 1;
    return 0;
}

static int is_2d(int s)
{
    return s == 0 || s == 5 || s == 7 || s == 8 || s == 12 || s == 13 || s == 15 || s == 17 || s == 27 ||
           s == 41 || s == 48 || s == 49;
}

static void limits(int s, int32_t *min, int32_t *max)
{
    *min = 1;
    *max = is_2d(s) ? 3500 : 80;
}

static symbology default_symbology(int s)
{
    symbology d;
    d.flags = s == RSS ? FLAG_ENABLE | RSS_FLAGS : FLAG_ENABLE;
    limits(s, &d.min, &d.max);
    return d;
}

/* Called with the lock held. */
static void prepare(void)
{
    int s, t;
    long rows, columns;
    if (ready)
        return;
    for (t = 0; t < 2; t++) {
        for (s = 0; s < SYMBOLOGIES; s++)
            sym[t][s] = default_symbology(s);
        options[t] = (decode_options){ 4, 0, 3, 0, 800, 400 };
        rows = setting_int("Rows", 0);
        columns = setting_int("Columns", 0);
        window[t] = (centering){ 0, 0, 0, columns > 0 ? (int32_t)columns - 1 : 0, rows > 0 ? (int32_t)rows - 1 : 0 };
    }
    ready = 1;
}

static int begin(void)
{
    pthread_mutex_lock(&lock);
    prepare();
    if (!connected) {
        pthread_mutex_unlock(&lock);
        return 0;
    }
    return 1;
}

static int end(int rc)
{
    pthread_mutex_unlock(&lock);
    return rc;
}

#define CONNECTED_OR_FAIL() if (!begin()) return NotConnected
#define SETUP_OK(t) ((t) == 0 || (t) == 1)

/* ---- connection ---- */

int decConnect(void)
{
    pthread_mutex_lock(&lock);
    prepare();
    connected = 1;
    return end(Success);
}

int decDisconnect(void)
{
    CONNECTED_OR_FAIL();
    connected = 0;
    return end(Success);
}

int decInitAsyncDecode(intptr_t event)
{
    CONNECTED_OR_FAIL();
    return end(Success);
}

int decGetErrorMessage(WCHAR *text, int rc)
{
    char buffer[64];
    const char *message = buffer;
    size_t i;

    if (rc >= -1 && rc <= 17)
        message = messages[rc + 1];
    else
        snprintf(buffer, sizeof buffer, "Unknown result code %d", rc);
    for (i = 0; message[i] && i < 254; i++)
        text[i] = (unsigned char)message[i];
    text[i] = 0;
    return Success;
}

static int revision(const char *key, WCHAR *out)
{
    char value[100];
    size_t i;
    if (!setting(key, value, sizeof value))
        snprintf(value, sizeof value, "Revision: 1.0 $");
    for (i = 0; value[i] && i < 127; i++)
        out[i] = (unsigned char)value[i];
    out[i] = 0;
    return Success;
}

int decGetAPIRevision(WCHAR *out) { return revision("ApiRevision", out); }
int decGetDecoderRevision(WCHAR *out) { return revision("DecoderRevision", out); }
int decGetScanDriverRevision(WCHAR *out) { return revision("ScanDriverRevision", out); }

/* ---- engine ---- */

int decGetEngineType(int32_t *type)
{
    CONNECTED_OR_FAIL();
    *type = (int32_t)setting_int("EngineType", 0);
    return end(Success);
}

int decGetEngineID(int32_t *id)
{
    CONNECTED_OR_FAIL();
    *id = (int32_t)setting_int("EngineId", 0);
    return end(Success);
}

int decGetImagerProperties(imager *p)
{
    CONNECTED_OR_FAIL();
    p->size = sizeof *p;
    p->engine_id = (int32_t)setting_int("EngineId", 0);
    p->rows = (int32_t)setting_int("Rows", 0);
    p->columns = (int32_t)setting_int("Columns", 0);
    p->bits_per_pixel = (int32_t)setting_int("BitsPerPixel", 8);
    p->rotation = (int32_t)setting_int("Rotation", 0);
    p->offset_x = p->offset_y = 0;
    p->depth_y = p->rows;
    return end(Success);
}

int decAimerOn(int on)
{
    CONNECTED_OR_FAIL();
    aimer = on != 0;
    return end(Success);
}

/* ---- symbologies ---- */

int decReadSymbologyConfig(int setup, int s, flags_range *fr)
{
    CONNECTED_OR_FAIL();
    if (!SETUP_OK(setup) || s < 0 || s >= SYMBOLOGIES || !fr)
        return end(ParameterError);
    fr->mask = 7;
    fr->flags = sym[setup][s].flags;
    if (fr->size >= (int32_t)sizeof *fr && is_flags_range(s)) {
        fr->min = sym[setup][s].min;
        fr->max = sym[setup][s].max;
    }
    return end(Success);
}

int decReadSymbologyMinMaxRange(int s, int32_t *min, int32_t *max)
{
    CONNECTED_OR_FAIL();
    if (s < 0 || s >= SYMBOLOGIES || !is_flags_range(s))
        return end(ParameterError);
    limits(s, min, max);
    return end(Success);
}

/* The mask says which of flags, minimum and maximum length to take; lengths must lie within the
 * symbology's limits, minimum not above maximum. */
int decWriteSymbologyConfig(int s, const flags_range *fr)
{
    symbology next;
    int32_t low, high;

    CONNECTED_OR_FAIL();
    if (s < 0 || s >= SYMBOLOGIES || !fr)
        return end(ParameterError);
    next = sym[1][s];
    if (fr->mask & 1)
        next.flags = fr->flags;
    if (fr->size >= (int32_t)sizeof *fr && is_flags_range(s)) {
        if (fr->mask & 2)
            next.min = fr->min;
        if (fr->mask & 4)
            next.max = fr->max;
        limits(s, &low, &high);
        if (next.min < low || next.max > high || next.min > next.max)
            return end(ParameterError);
    }
    sym[1][s] = next;
    return end(Success);
}

int decSetSymbologyDefaults(int s)
{
    int i;
    CONNECTED_OR_FAIL();
    if (s == ALL) {
        for (i = 0; i < SYMBOLOGIES; i++)
            sym[1][i] = sym[0][i];
        return end(Success);
    }
    if (s < 0 || s >= SYMBOLOGIES)
        return end(ParameterError);
    sym[1][s] = sym[0][s];
    return end(Success);
}

/* Enabling RSS enables its three kinds (RSS-14, expanded, limited) as well. */
int decEnableDisableSymbology(int s, int enable)
{
    int i, first = s, last = s;
    int32_t bits;

    CONNECTED_OR_FAIL();
    if (s == ALL)
        first = 0, last = SYMBOLOGIES - 1;
    else if (s < 0 || s >= SYMBOLOGIES)
        return end(ParameterError);
    for (i = first; i <= last; i++) {
        bits = i == RSS ? FLAG_ENABLE | RSS_FLAGS : FLAG_ENABLE;
        sym[1][i].flags = enable ? sym[1][i].flags | bits : sym[1][i].flags & ~bits;
    }
    return end(Success);
}

/* ---- options ---- */

int decGetSetDecodeOptions(int set, int setup, decode_options *o)
{
    CONNECTED_OR_FAIL();
    if (!SETUP_OK(setup) || !o || (set && (o->mode < 0 || o->mode > 2)))
        return end(ParameterError);
    if (set)
        options[setup] = *o;
    else
        *o = options[setup];
    return end(Success);
}

int decGetSetLightsMode(int set, int setup, int32_t *mode)
{
    CONNECTED_OR_FAIL();
    if (!SETUP_OK(setup) || !mode || (set && (*mode < 0 || *mode > 4)))
        return end(ParameterError);
    if (set)
        lights_mode[setup] = *mode;
    else
        *mode = lights_mode[setup];
    return end(Success);
}

int decGetSetExposureMode(int set, int32_t *mode)
{
    CONNECTED_OR_FAIL();
    if (!mode || (set && (*mode < 0 || *mode > 2)))
        return end(ParameterError);
    if (set)
        exposure_mode = *mode;
    else
        *mode = exposure_mode;
    return end(Success);
}

/* The array holds pairs of setting id and value; the length is in bytes. */
int decGetSetExposureSettings(int set, int32_t *pairs, int bytes)
{
    int i;
    CONNECTED_OR_FAIL();
    if (!pairs || bytes < 8)
        return end(ParameterError);
    for (i = 0; i + 1 < bytes / 4; i += 2)
        if (pairs[i] < 0 || pairs[i] > 16)
            return end(ParameterError);
    for (i = 0; i + 1 < bytes / 4; i += 2) {
        if (set)
            exposure[pairs[i]] = pairs[i + 1];
        else
            pairs[i + 1] = exposure[pairs[i]];
    }
    return end(Success);
}

int decGetSetDecodeCenteringWindow(int set, int setup, int32_t *enable, int32_t *rect)
{
    CONNECTED_OR_FAIL();
    if (!SETUP_OK(setup) || !enable || !rect || (set && (rect[0] > rect[2] || rect[1] > rect[3])))
        return end(ParameterError);
    if (set) {
        window[setup] = (centering){ *enable != 0, rect[0], rect[1], rect[2], rect[3] };
    } else {
        *enable = window[setup].enable;
        rect[0] = window[setup].left, rect[1] = window[setup].top;
        rect[2] = window[setup].right, rect[3] = window[setup].bottom;
    }
    return end(Success);
}

int decSetupOCR(int font, const WCHAR *pattern, const WCHAR *group_g, const WCHAR *group_h, const WCHAR *check)
{
    const WCHAR *in[4] = { pattern, group_g, group_h, check };
    WCHAR *out[4] = { ocr_setup[1].pattern, ocr_setup[1].group_g, ocr_setup[1].group_h, ocr_setup[1].check };
    int i, n;

    CONNECTED_OR_FAIL();
    if (font < 0 || font > 3)
        return end(ParameterError);
    ocr_setup[1].font = font;
    for (i = 0; i < 4; i++) {
        for (n = 0; in[i] && in[i][n] && n < 127; n++)
            out[i][n] = in[i][n];
        out[i][n] = 0;
    }
    return end(Success);
}

int decGetSetupOCR(int setup, int32_t *font, WCHAR *pattern, WCHAR *group_g, WCHAR *group_h, WCHAR *check)
{
    CONNECTED_OR_FAIL();
    if (!SETUP_OK(setup))
        return end(ParameterError);
    *font = ocr_setup[setup].font;
    memcpy(pattern, ocr_setup[setup].pattern, sizeof ocr_setup[setup].pattern);
    memcpy(group_g, ocr_setup[setup].group_g, sizeof ocr_setup[setup].group_g);
    memcpy(group_h, ocr_setup[setup].group_h, sizeof ocr_setup[setup].group_h);
    memcpy(check, ocr_setup[setup].check, sizeof ocr_setup[setup].check);
    return end(Success);
}

int decSetOCRTemplates(int templates)
{
    CONNECTED_OR_FAIL();
    if (templates <= 0 || templates > 31)
        return end(ParameterError);
    ocr_templates = templates;
    return end(Success);
}

int decSetOCRUserTemplate(int mode, const uint8_t *template_bytes)
{
    CONNECTED_OR_FAIL();
    return end(mode < 0 || mode > 3 || !template_bytes ? ParameterError : Success);
}

int decSetScanningMode(int mode)
{
    CONNECTED_OR_FAIL();
    scanning_mode = mode;
    return end(Success);
}

int decSetDecodeParameter(int property, int value)
{
    CONNECTED_OR_FAIL();
    return end(Success);
}

int decGetMaxMessageChars(int16_t *chars)
{
    CONNECTED_OR_FAIL();
    *chars = 4000;
    return end(Success);
}

int decGetLastDecodeTime(int32_t *ms)
{
    CONNECTED_OR_FAIL();
    *ms = 0;
    return end(Success);
}

/* ---- scanning ---- */

struct scan { int timeout; intptr_t hwnd; };

/* The engine looks until the timeout or a cancel; with nothing it can read, the result is NoDecode. */
static void *scan_thread(void *arg)
{
    struct scan *scan = arg;
    struct timespec deadline;
    int (*post)(intptr_t, uint32_t, intptr_t, intptr_t);

    clock_gettime(CLOCK_REALTIME, &deadline);
    deadline.tv_sec += scan->timeout / 1000;
    deadline.tv_nsec += (long)(scan->timeout % 1000) * 1000000L;
    if (deadline.tv_nsec >= 1000000000L)
        deadline.tv_sec++, deadline.tv_nsec -= 1000000000L;
    pthread_mutex_lock(&lock);
    while (!scan_cancelled && pthread_cond_timedwait(&scan_changed, &lock, &deadline) == 0)
        ;
    scan_result = scan_cancelled ? Cancel : NoDecode;
    scanning = 0;
    pthread_mutex_unlock(&lock);
    post = (int (*)(intptr_t, uint32_t, intptr_t, intptr_t))coredll("PostMessageW");
    if (post)
        post(scan->hwnd, WM_ASYNC_DECODE_COMPLETED, 0, 0);
    free(scan);
    return NULL;
}

int decAsyncDecode(int timeout, intptr_t hwnd)
{
    pthread_t thread;
    struct scan *scan;

    CONNECTED_OR_FAIL();
    if (scanning)
        return end(EngineBusy);
    scan = malloc(sizeof *scan);
    scan->timeout = timeout > 0 ? timeout : 0;
    scan->hwnd = hwnd;
    scanning = 1;
    scan_cancelled = 0;
    pthread_create(&thread, NULL, scan_thread, scan);
    pthread_detach(thread);
    return end(Success);
}

int decCancelAsyncDecode(void)
{
    CONNECTED_OR_FAIL();
    scan_cancelled = 1;
    pthread_cond_broadcast(&scan_changed);
    return end(Success);
}

int decScanInProgress(void)
{
    int busy;
    pthread_mutex_lock(&lock);
    busy = scanning;
    pthread_mutex_unlock(&lock);
    return busy;
}

int decGetAsyncDecodeResult(uint8_t *message, uint8_t *code_id, uint8_t *aim_id, uint8_t *aim_modifier, int32_t *length)
{
    CONNECTED_OR_FAIL();
    *length = 0;
    return end(scan_result);
}

/* Looks until the timeout or until the caller's continue callback answers 0 (trigger released);
 * with nothing it can read, the decode callback is never called. */
int decWaitMultipleDecode(int timeout, int (*decoded)(void *), int (*keep_going)(void))
{
    long waited = 0;
    if (!begin())
        return NotConnected;
    end(Success);
    while (waited < timeout) {
        if (!keep_going())
            return NoTrigger;
        usleep(50000);
        waited += 50;
    }
    return NoDecode;
}

/* ---- images: no imager sits behind this stand-in ---- */

int decGetIntellImage(const void *descriptors, uint8_t *buffer, int32_t *bytes)
{
    CONNECTED_OR_FAIL();
    *bytes = 0;
    return end(NoImage);
}

int decGetLastImageSize(int16_t *columns, int16_t *rows, int32_t *size)
{
    CONNECTED_OR_FAIL();
    *columns = *rows = 0;
    *size = 0;
    return end(NoImage);
}

int decGetLastImage(uint8_t *buffer, int32_t *size, void *attributes)
{
    CONNECTED_OR_FAIL();
    return end(NoImage);
}
