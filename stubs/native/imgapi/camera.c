/*
 * Stand-in for imgapi.dll (lower-case), the handheld's camera and image library: the imager. There
 * is no camera here. The profiles come from the configuration file named at init, read as plain text
 * with one profile name a line (blank lines and lines starting with '#' are skipped); the
 * stand-in's own reading, not the device's file format. The imager is 640x480, 752x480 when init
 * asks for it. A capture makes an 8-bit grey frame into the caller's image: a gradient that moves
 * one step a frame, darker while the illumination is off, with a white line across the middle while
 * the aimer is on; a preview frame is a third of the size.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include "imgapi.h"

#define MAX_PATH 260
#define In_752x480 0x00000200
#define In_OpenAlways 0x00000008
#define Out_ReadOnly 0x00001000

static int initialized, capturing, aimer, illumination, frameWidth = 640, frameHeight = 480;
static unsigned frames;

/* UTF-16 to UTF-8, backslashes made '/'. */
static void narrow(const WCHAR *w, char *out, size_t size)
{
    size_t n = 0;
    for (; w && *w && n + 4 < size; w++) {
        uint32_t c = *w == '\\' ? '/' : *w;
        if (c < 0x80)
            out[n++] = (char)c;
        else if (c < 0x800) {
            out[n++] = (char)(0xC0 | (c >> 6));
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[n++] = (char)(0xE0 | (c >> 12));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[n] = '\0';
}

/* Calls found(name, arg) for each profile of the file; returns the count, or -1 if unreadable. */
static int read_profiles(const WCHAR *file, void (*found)(const char *, int, void *), void *arg)
{
    char path[4 * MAX_PATH], line[4 * MAX_PATH];
    FILE *f;
    int count = 0;
    narrow(file, path, sizeof path);
    if ((f = fopen(path, "r")) == NULL)
        return -1;
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = '\0';
        if (line[0] == '\0' || line[0] == '#')
            continue;
        found(line, count++, arg);
    }
    fclose(f);
    return count;
}

struct match { const char *name; int found; };

static void match_profile(const char *name, int index, void *arg)
{
    struct match *m = arg;
    (void)index;
    if (strcmp(name, m->name) == 0)
        m->found = 1;
}

int imgInitCamera(const WCHAR *lpFileName, const WCHAR *lpProfileName, uint32_t *pdwFlags)
{
    char profile[4 * MAX_PATH], path[4 * MAX_PATH];
    struct match m = { profile, 0 };
    uint32_t flags = pdwFlags ? *pdwFlags : 0;

    if (initialized)
        return ErrorAlreadyInitialized;
    if (lpFileName == NULL)
        return ErrorInvalidParm;
    narrow(lpProfileName, profile, sizeof profile);
    if (read_profiles(lpFileName, match_profile, &m) < 0)
        return ErrorConfigFileRead;
    if (!m.found && !(profile[0] == '\0' && (flags & In_OpenAlways)))
        return ErrorProfileNotFound;
    narrow(lpFileName, path, sizeof path);
    if (pdwFlags && access(path, W_OK) != 0)
        *pdwFlags |= Out_ReadOnly;
    frameWidth = (flags & In_752x480) ? 752 : 640;
    frameHeight = 480;
    initialized = 1;
    return Success;
}

/* Uninitializing a camera that is not initialized leaves it so and succeeds. */
int imgUninitCamera(void)
{
    initialized = 0;
    capturing = 0;
    return Success;
}

uint32_t imgGetImagerFullWidth(void) { return 640; }
uint32_t imgGetImagerFullHeight(void) { return 480; }

int imgStartCapture(void)
{
    if (!initialized)
        return ErrorNotInitialized;
    if (capturing)
        return ErrorAlreadyCapturing;
    capturing = 1;
    return Success;
}

int imgStopCapture(void)
{
    if (!capturing)
        return ErrorNotCapturing;
    capturing = 0;
    return Success;
}

/* CaptureType 2 is a full frame, 3 a preview frame. */
int imgCaptureImage(void *hDIB, int CaptureType)
{
    Dib *d = dib_find(hDIB);
    int w, h, x, y, rc;
    if (d == NULL)
        return ErrorInvalidDIB;
    if (!initialized)
        return ErrorNotInitialized;
    if (CaptureType != 2 && CaptureType != 3)
        return ErrorInvalidParm;
    w = CaptureType == 2 ? frameWidth : frameWidth / 3;
    h = CaptureType == 2 ? frameHeight : frameHeight / 3;
    if ((d->width != w || d->height != h) && (rc = dib_resize(d, w, h)) != Success)
        return rc;
    frames++;
    for (y = 0; y < h; y++)
        for (x = 0; x < w; x++) {
            int v = (int)(((x + y) * 255 / (w + h) + frames * 8) & 0xFF);
            if (!illumination)
                v /= 2;
            if (aimer && y == h / 2)
                v = 255;
            memset(d->px + ((size_t)y * w + x) * 3, v, 3);
        }
    d->bits = 8;
    dib_changed(d);
    return Success;
}

int imgGetAimer(int32_t *pAimer)
{
    if (!initialized)
        return ErrorNotInitialized;
    *pAimer = aimer;
    return Success;
}

int imgSetAimer(int32_t Aimer)
{
    if (!initialized)
        return ErrorNotInitialized;
    aimer = Aimer != 0;
    return Success;
}

int imgGetIllumination(int32_t *pIllumination)
{
    if (!initialized)
        return ErrorNotInitialized;
    *pIllumination = illumination;
    return Success;
}

int imgSetIllumination(int32_t Illumination)
{
    if (!initialized)
        return ErrorNotInitialized;
    illumination = Illumination != 0;
    return Success;
}

struct slots { uint8_t *list; int slots; };

static void store_profile(const char *name, int index, void *arg)
{
    struct slots *s = arg;
    int i;
    if (index >= s->slots)
        return;
    for (i = 0; name[i] && i < MAX_PATH - 1; i++) {
        s->list[index * MAX_PATH * 2 + i * 2] = (uint8_t)name[i];
        s->list[index * MAX_PATH * 2 + i * 2 + 1] = 0;
    }
}

/* Fills slots of MAX_PATH UTF-16 characters with the profile names; returns how many. */
int imgGetProfileList(const WCHAR *lpFileName, uint8_t *ProfileList, int size)
{
    struct slots s = { ProfileList, size / (MAX_PATH * 2) };
    int count;
    if (lpFileName == NULL || ProfileList == NULL || size < 0)
        return 0;
    memset(ProfileList, 0, (size_t)size);
    count = read_profiles(lpFileName, store_profile, &s);
    return count < 0 ? 0 : count < s.slots ? count : s.slots;
}
