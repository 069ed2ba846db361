/*
 * Stand-in for imgApi.dll (capital A), the handheld's signature image library, as called by
 * MiveRix.Embedded.SignatureUserControl.SignatureControl: imgSigSave draws the control's raw
 * stroke data (int32 Width, Height, segment count, then per segment its point count and X,Y
 * pairs) in the given pen on white, writes the overlay text at the top left, and saves it as
 * JPEG, PNG or BMP. libgdiplus does the drawing and the encoding.
 * Return codes are those of the imaging API: 0 Success, 1 ErrorMemoryAllocation,
 * 3 ErrorFileCreation, 7 ErrorInvalidParm.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { Success = 0, ErrorMemoryAllocation = 1, ErrorFileCreation = 3, ErrorInvalidParm = 7 };
enum { IMG_JPG, IMG_PNG, IMG_BMP };

#include "../gdiplus.h"

#define Rotate180FlipNone 2

/* UTF-8 (how Mono passes an ANSI string) to NUL-terminated UTF-16, device backslashes kept or made '/'. */
static WCHAR *widen(const char *s, int slashes)
{
    const unsigned char *p = (const unsigned char *)s;
    WCHAR *w = malloc((strlen(s) + 1) * sizeof(WCHAR)), *q = w;
    while (*p) {
        uint32_t c = *p++;
        if (c >= 0xE0 && p[0] && p[1]) { c = ((c & 0x0F) << 12) | ((p[0] & 0x3F) << 6) | (p[1] & 0x3F); p += 2; }
        else if (c >= 0xC0 && p[0]) { c = ((c & 0x1F) << 6) | (p[0] & 0x3F); p++; }
        *q++ = (slashes && c == '\\') ? '/' : (WCHAR)c;
    }
    *q = 0;
    return w;
}

static int32_t read_int(const uint8_t **p)
{
    int32_t v = (int32_t)((*p)[0] | ((*p)[1] << 8) | ((*p)[2] << 16) | ((uint32_t)(*p)[3] << 24));
    *p += 4;
    return v;
}

int imgSigSave(const char *filename, int format, int compression, const uint8_t *pointData,
               const char *overlayText, int fUpsideDown, int penColor, int penWidth)
{
    static const char *mimes[] = { "image/jpeg", "image/png", "image/bmp" };
    static uintptr_t token;
    StartupInput input = { 1, NULL, 0, 0 };
    const uint8_t *p = pointData;
    void *bitmap = NULL, *graphics = NULL, *pen = NULL;
    int32_t width, height, nSeg, nPts, i, j;
    uint32_t argb;
    GUID clsid;
    EncoderParameters params;
    int32_t quality = compression;
    WCHAR *file;
    int rc = Success;

    if (filename == NULL || pointData == NULL || format < IMG_JPG || format > IMG_BMP || penWidth < 1)
        return ErrorInvalidParm;
    width = read_int(&p);
    height = read_int(&p);
    nSeg = read_int(&p);
    if (width < 1 || height < 1 || width > 8192 || height > 8192 || nSeg < 0)
        return ErrorInvalidParm;
    if (token == 0 && GdiplusStartup(&token, &input, NULL) != 0)
        return ErrorMemoryAllocation;
    if (!find_encoder(mimes[format], &clsid))
        return ErrorInvalidParm;

    /* penColor is 0x00BBGGRR; GDI+ wants 0xAARRGGBB */
    argb = 0xFF000000u | ((penColor & 0xFF) << 16) | (penColor & 0xFF00) | ((penColor >> 16) & 0xFF);
    if (GdipCreateBitmapFromScan0(width, height, 0, PixelFormat24bppRGB, NULL, &bitmap) != 0
        || GdipGetImageGraphicsContext(bitmap, &graphics) != 0
        || GdipCreatePen1(argb, (float)penWidth, 0, &pen) != 0) {
        rc = ErrorMemoryAllocation;
        goto done;
    }
    GdipGraphicsClear(graphics, 0xFFFFFFFFu);
    for (i = 0; i < nSeg; i++) {
        Point *points;
        nPts = read_int(&p);
        if (nPts < 0) {
            rc = ErrorInvalidParm;
            goto done;
        }
        points = malloc((nPts + 1) * sizeof(Point));
        for (j = 0; j < nPts; j++) {
            points[j].x = read_int(&p);
            points[j].y = read_int(&p);
        }
        if (nPts > 1)
            GdipDrawLinesI(graphics, pen, points, nPts);
        free(points);
    }
    if (fUpsideDown) {
        GdipDeleteGraphics(graphics);
        graphics = NULL;
        GdipImageRotateFlip(bitmap, Rotate180FlipNone);
        GdipGetImageGraphicsContext(bitmap, &graphics);
    }
    if (overlayText != NULL && *overlayText != '\0' && graphics != NULL) {
        void *family = NULL, *font = NULL, *brush = NULL;
        RectF layout = { 5, 5, (float)width - 10, (float)height - 10 };
        WCHAR *text = widen(overlayText, 0);
        if (GdipGetGenericFontFamilySansSerif(&family) == 0 && GdipCreateFont(family, 10, 0, 3, &font) == 0
            && GdipCreateSolidFill(0xFF000000u, &brush) == 0)
            GdipDrawString(graphics, text, -1, font, &layout, NULL, brush);
        if (brush)
            GdipDeleteBrush(brush);
        if (font)
            GdipDeleteFont(font);
        free(text);
    }
    if (graphics) {
        GdipDeleteGraphics(graphics);
        graphics = NULL;
    }

    params.count = 1;
    params.parameter[0].guid = EncoderQuality;
    params.parameter[0].numberOfValues = 1;
    params.parameter[0].type = EncoderParameterValueTypeLong;
    params.parameter[0].value = &quality;
    file = widen(filename, 1);
    if (GdipSaveImageToFile(bitmap, file, &clsid,
                            (format == IMG_JPG && compression > 0 && compression <= 100) ? &params : NULL) != 0)
        rc = ErrorFileCreation;
    free(file);
done:
    if (pen)
        GdipDeletePen(pen);
    if (graphics)
        GdipDeleteGraphics(graphics);
    if (bitmap)
        GdipDisposeImage(bitmap);
    return rc;
}

/* Writes the library's revision into the caller's text, no longer than that text already is. */
int imgGetDllRevision(char *version)
{
    const char *revision = "imgApi stand-in 1.0";
    size_t room;
    if (version == NULL)
        return ErrorInvalidParm;
    room = strlen(version);
    if (room > strlen(revision))
        room = strlen(revision);
    memcpy(version, revision, room);
    return Success;
}
