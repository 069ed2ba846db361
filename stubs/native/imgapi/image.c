/*
 * Stand-in for imgapi.dll (lower-case), the handheld's camera and image library: its image handles.
 * A handle is a real image held here; libgdiplus loads and saves the BMP, JPEG and PNG files and
 * draws text. imgBitmapHandle gives a libgdiplus bitmap (GpBitmap *), which is what
 * Image.FromHbitmap takes under Mono (it copies it). Images of 1, 4 or 8 bits are grey levels and
 * are handed out and saved with a grey palette (BMP and PNG; JPEG is written from 24 bits).
 * A palette file loads as grey levels of its bit count, any other as 24-bit colour.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "imgapi.h"

/* Raw formats of libgdiplus: the first field of ImageFormatBMP, ImageFormatJPEG, ImageFormatPNG. */
enum { RAW_BMP = 0xb96b3cab, RAW_JPEG = 0xb96b3cae, RAW_PNG = 0xb96b3caf };

static Dib *dibs;

void gdip_start(void)
{
    static uintptr_t token;
    StartupInput input = { 1, NULL, 0, 0 };
    if (token == 0)
        GdiplusStartup(&token, &input, NULL);
}

int luminance(const uint8_t *p)
{
    return (114 * p[0] + 587 * p[1] + 299 * p[2] + 500) / 1000;
}

Dib *dib_find(void *handle)
{
    Dib *d;
    for (d = dibs; d != NULL && handle != NULL; d = d->next)
        if (d == handle)
            return d;
    return NULL;
}

/* A new image of the given size and bit count, every pixel the grey level given. */
Dib *dib_new(int width, int height, int bits, int grey)
{
    Dib *d;
    if (width < 1 || height < 1 || (bits != 1 && bits != 4 && bits != 8 && bits != 24))
        return NULL;
    d = calloc(1, sizeof *d);
    if (d == NULL || (d->px = malloc((size_t)width * height * 3)) == NULL) {
        free(d);
        return NULL;
    }
    memset(d->px, grey & 0xFF, (size_t)width * height * 3);
    d->width = width;
    d->height = height;
    d->bits = bits;
    d->next = dibs;
    dibs = d;
    return d;
}

/* Drops the bitmap handed out last, since the pixels have changed. */
void dib_changed(Dib *d)
{
    if (d->gdip)
        GdipDisposeImage(d->gdip);
    free(d->packed);
    d->gdip = NULL;
    d->packed = NULL;
}

/* Gives the image a new pixel buffer of the new size (contents undefined). */
int dib_resize(Dib *d, int width, int height)
{
    uint8_t *px = malloc((size_t)width * height * 3);
    if (px == NULL)
        return ErrorMemoryAllocation;
    free(d->px);
    d->px = px;
    d->width = width;
    d->height = height;
    dib_changed(d);
    return Success;
}

/* UTF-16 file name with the device's backslashes made '/'; caller frees. */
static WCHAR *path16(const WCHAR *name)
{
    size_t n = 0, i;
    WCHAR *w;
    while (name[n])
        n++;
    w = malloc((n + 1) * sizeof(WCHAR));
    for (i = 0; i <= n; i++)
        w[i] = name[i] == '\\' ? '/' : name[i];
    return w;
}

/* A libgdiplus bitmap over the image's pixels packed at bits per pixel (palette of grey levels
 * below 24 bits; 24 bits are held in 32, the only wide form libgdiplus reads from the caller's
 * memory); the packed buffer must outlive the bitmap. */
static void *pack(Dib *d, int bits, uint8_t **packed)
{
    static const int formats[25] = { [1] = PixelFormat1bppIndexed, [4] = PixelFormat4bppIndexed,
                                     [8] = PixelFormat8bppIndexed, [24] = PixelFormat32bppRGB };
    int stride = bits == 24 ? d->width * 4 : ((d->width * bits + 31) / 32) * 4, x, y, levels = 1 << (bits < 24 ? bits : 0), i;
    uint8_t *buf = calloc((size_t)stride, d->height);
    void *bitmap = NULL;
    struct { uint32_t flags, count, entries[256]; } palette;

    if (buf == NULL)
        return NULL;
    for (y = 0; y < d->height; y++) {
        uint8_t *row = buf + (size_t)y * stride;
        const uint8_t *p = d->px + (size_t)y * d->width * 3;
        for (x = 0; x < d->width; x++, p += 3) {
            int index = bits < 24 ? (luminance(p) * (levels - 1) + 127) / 255 : 0;
            if (bits == 24) {
                memcpy(row + x * 4, p, 3);
                row[x * 4 + 3] = 0xFF;
            }
            else if (bits == 8)
                row[x] = (uint8_t)index;
            else if (bits == 4)
                row[x / 2] |= (uint8_t)(index << ((x & 1) ? 0 : 4));
            else
                row[x / 8] |= (uint8_t)(index << (7 - (x & 7)));
        }
    }
    gdip_start();
    if (GdipCreateBitmapFromScan0(d->width, d->height, stride, formats[bits], buf, &bitmap) != 0) {
        free(buf);
        return NULL;
    }
    if (bits < 24) {
        palette.flags = 2; /* PaletteFlagsGrayScale */
        palette.count = (uint32_t)levels;
        for (i = 0; i < levels; i++) {
            uint32_t g = (uint32_t)(i * 255 / (levels - 1));
            palette.entries[i] = 0xFF000000u | (g << 16) | (g << 8) | g;
        }
        GdipSetImagePalette(bitmap, &palette);
    }
    *packed = buf;
    return bitmap;
}

/* A 32-bit libgdiplus bitmap (B,G,R,unused) over a copy of the pixels, to draw into (libgdiplus
 * draws into 32-bit memory only); dib_uncanvas takes the pixels back when keep is set. */
static void *dib_canvas(Dib *d, uint8_t **packed)
{
    size_t i, n = (size_t)d->width * d->height;
    uint8_t *buf = malloc(n * 4);
    void *bitmap = NULL;
    if (buf == NULL)
        return NULL;
    for (i = 0; i < n; i++) {
        memcpy(buf + i * 4, d->px + i * 3, 3);
        buf[i * 4 + 3] = 0xFF;
    }
    gdip_start();
    if (GdipCreateBitmapFromScan0(d->width, d->height, d->width * 4, PixelFormat32bppRGB, buf, &bitmap) != 0) {
        free(buf);
        return NULL;
    }
    *packed = buf;
    return bitmap;
}

static void dib_uncanvas(Dib *d, void *bitmap, uint8_t *packed, int keep)
{
    size_t i, n = (size_t)d->width * d->height;
    if (keep)
        for (i = 0; i < n; i++)
            memcpy(d->px + i * 3, packed + i * 4, 3);
    GdipDisposeImage(bitmap);
    free(packed);
    if (keep)
        dib_changed(d);
}

void *imgCreateHDIBExt(int width, int height, int bkgColor, int bitDepth)
{
    return dib_new(width, height, bitDepth, bkgColor);
}

int imgHDIBIsValid(void *hDIB)
{
    return dib_find(hDIB) ? Success : ErrorInvalidDIB;
}

/* Unloading no image at all (a null handle) frees nothing and succeeds, like free(NULL). */
int imgUnloadHDIB(void *hDIB)
{
    Dib **link;
    if (hDIB == NULL)
        return Success;
    for (link = &dibs; *link != NULL; link = &(*link)->next) {
        if (*link == hDIB) {
            Dib *d = *link;
            *link = d->next;
            dib_changed(d);
            free(d->px);
            free(d);
            return Success;
        }
    }
    return ErrorInvalidDIB;
}

void *imgBitmapHandle(void *hDIB)
{
    Dib *d = dib_find(hDIB);
    if (d == NULL)
        return NULL;
    if (d->gdip == NULL)
        d->gdip = pack(d, d->bits, &d->packed);
    return d->gdip;
}

int imgBitCount(void *hDIB)
{
    Dib *d = dib_find(hDIB);
    return d ? d->bits : 0;
}

/* The number of colours of a palette image: 2, 16 or 256 for 1, 4 or 8 bits; 0 for 24-bit colour
 * (no palette) and for no image. */
int imgNumColors(void *hDIB)
{
    int bits = imgBitCount(hDIB);
    return bits > 0 && bits <= 8 ? 1 << bits : 0;
}

static void *load(const WCHAR *name, uint32_t raw)
{
    WCHAR *file;
    void *image = NULL, *canvas, *graphics = NULL;
    GUID format;
    uint32_t width = 0, height = 0;
    int pixelFormat = 0, ok;
    uint8_t *packed;
    Dib *d = NULL;

    if (name == NULL)
        return NULL;
    gdip_start();
    file = path16(name);
    ok = GdipLoadImageFromFile(file, &image) == 0;
    free(file);
    if (!ok)
        return NULL;
    if (GdipGetImageRawFormat(image, &format) == 0 && format.d1 == raw
        && GdipGetImageWidth(image, &width) == 0 && GdipGetImageHeight(image, &height) == 0
        && GdipGetImagePixelFormat(image, &pixelFormat) == 0
        && (d = dib_new((int)width, (int)height, 24, 255)) != NULL) {
        if ((canvas = dib_canvas(d, &packed)) != NULL) {
            ok = GdipGetImageGraphicsContext(canvas, &graphics) == 0
                 && GdipDrawImageRectI(graphics, image, 0, 0, (int)width, (int)height) == 0;
            if (graphics)
                GdipDeleteGraphics(graphics);
            dib_uncanvas(d, canvas, packed, ok);
        } else
            ok = 0;
        if (ok && (pixelFormat & PixelFormatIndexed)) {
            size_t i;
            d->bits = (pixelFormat >> 8) & 0xFF;
            for (i = 0; i < (size_t)width * height; i++)
                memset(d->px + i * 3, luminance(d->px + i * 3), 3);
        }
        if (!ok) {
            imgUnloadHDIB(d);
            d = NULL;
        }
    }
    GdipDisposeImage(image);
    return d;
}

void *imgLoadBMP(const WCHAR *sFilename) { return load(sFilename, RAW_BMP); }
void *imgLoadJPG(const WCHAR *sFilename) { return load(sFilename, RAW_JPEG); }
void *imgLoadPNG(const WCHAR *sFilename) { return load(sFilename, RAW_PNG); }

static int save(void *hDIB, const WCHAR *name, const char *mime, int bits, int quality)
{
    Dib *d = dib_find(hDIB);
    GUID clsid;
    EncoderParameters params;
    void *bitmap;
    uint8_t *packed;
    WCHAR *file;
    int rc;

    if (d == NULL)
        return ErrorInvalidDIB;
    if (name == NULL)
        return ErrorInvalidParm;
    gdip_start();
    if (!find_encoder(mime, &clsid))
        return ErrorUnknown;
    if ((bitmap = pack(d, bits ? bits : d->bits, &packed)) == NULL)
        return ErrorMemoryAllocation;
    params.count = 1;
    params.parameter[0].guid = EncoderQuality;
    params.parameter[0].numberOfValues = 1;
    params.parameter[0].type = 4; /* EncoderParameterValueTypeLong */
    params.parameter[0].value = &quality;
    file = path16(name);
    rc = GdipSaveImageToFile(bitmap, file, &clsid, quality > 0 ? &params : NULL) == 0 ? Success : ErrorFileCreation;
    free(file);
    GdipDisposeImage(bitmap);
    free(packed);
    return rc;
}

int imgSaveBMP(void *hDIB, const WCHAR *sFilename) { return save(hDIB, sFilename, "image/bmp", 0, 0); }
int imgSavePNG(void *hDIB, const WCHAR *sFilename) { return save(hDIB, sFilename, "image/png", 0, 0); }

/* quality 1..100; JPEG has no palette, so it is written from 24 bits. */
int imgSaveJPG(void *hDIB, const WCHAR *sFilename, int quality)
{
    if (quality < 1 || quality > 100)
        return dib_find(hDIB) ? ErrorInvalidParm : ErrorInvalidDIB;
    return save(hDIB, sFilename, "image/jpeg", 24, quality);
}

/* Draws the text in black on a white box of its size, placed by the alignment
 * (ImageAssembly.ImageAlignment), and combines that box with the image by the raster operation. */
int dib_draw_text(Dib *d, const WCHAR *text, int alignment, int fontHeight, uint32_t rasterOp)
{
    void *family = NULL, *font = NULL, *brush = NULL, *bitmap = NULL, *graphics = NULL;
    uint8_t *buf = NULL, rop = (uint8_t)(rasterOp >> 16);
    RectF layout = { 0, 0, 0, 0 }, box = { 0, 0, 0, 0 };
    int length = 0, w, h, left, top, x, y, c, stride, rc = ErrorMemoryAllocation;
    uint8_t probe[4];

    if (text == NULL || fontHeight < 1 || alignment < 0 || alignment > 6)
        return ErrorInvalidParm;
    while (text[length])
        length++;
    gdip_start();
    if (GdipGetGenericFontFamilySansSerif(&family) != 0 || GdipCreateFont(family, (float)fontHeight, 0, 2, &font) != 0
        || GdipCreateBitmapFromScan0(1, 1, 4, PixelFormat32bppRGB, probe, &bitmap) != 0
        || GdipGetImageGraphicsContext(bitmap, &graphics) != 0
        || GdipMeasureString(graphics, text, length, font, &layout, NULL, &box, NULL, NULL) != 0)
        goto done;
    GdipDeleteGraphics(graphics);
    GdipDisposeImage(bitmap);
    graphics = bitmap = NULL;
    w = (int)(box.width + 0.5f) > 0 ? (int)(box.width + 0.5f) : 1;
    h = (int)(box.height + 0.5f) > 0 ? (int)(box.height + 0.5f) : 1;
    stride = w * 4;
    if ((buf = malloc((size_t)stride * h)) == NULL
        || GdipCreateBitmapFromScan0(w, h, stride, PixelFormat32bppRGB, buf, &bitmap) != 0
        || GdipGetImageGraphicsContext(bitmap, &graphics) != 0 || GdipCreateSolidFill(0xFF000000u, &brush) != 0)
        goto done;
    GdipGraphicsClear(graphics, 0xFFFFFFFFu);
    layout.width = box.width;
    layout.height = box.height;
    GdipDrawString(graphics, text, length, font, &layout, NULL, brush);
    GdipDeleteGraphics(graphics);
    graphics = NULL;

    left = (alignment == 1 || alignment == 2) ? d->width - w
         : (alignment >= 4) ? (d->width - w) / 2 : 0;
    top = (alignment == 2 || alignment == 3 || alignment == 5) ? d->height - h
        : (alignment == 6) ? (d->height - h) / 2 : 0;
    /* The pattern is a white brush. Each result bit is the ternary raster operation's table entry
     * for its pattern (P), source (S) and destination (D) bits, at index P*4 + S*2 + D. */
    for (y = 0; y < h; y++) {
        if (top + y < 0 || top + y >= d->height)
            continue;
        for (x = 0; x < w; x++) {
            uint8_t *dst, *src = buf + (size_t)y * stride + x * 4;
            if (left + x < 0 || left + x >= d->width)
                continue;
            dst = d->px + ((size_t)(top + y) * d->width + left + x) * 3;
            for (c = 0; c < 3; c++) {
                uint8_t s = src[c], t = dst[c], out = 0;
                int i;
                for (i = 4; i < 8; i++)
                    if (rop & (1 << i))
                        out |= (uint8_t)(((i & 2) ? s : ~s) & ((i & 1) ? t : ~t));
                dst[c] = out;
            }
            if (d->bits < 24)
                memset(dst, luminance(dst), 3);
        }
    }
    dib_changed(d);
    rc = Success;
done:
    if (brush)
        GdipDeleteBrush(brush);
    if (graphics)
        GdipDeleteGraphics(graphics);
    if (bitmap)
        GdipDisposeImage(bitmap);
    if (font)
        GdipDeleteFont(font);
    free(buf);
    return rc;
}
