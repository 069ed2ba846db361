/*
 * Stand-in for imgapi.dll (lower-case), the handheld's camera and image library: the image
 * operations, each in its plainest form on the pixels of a handle (see image.c). Edges repeat the
 * border pixel. Grey images stay grey; 24-bit images are worked channel by channel.
 */
#include <math.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include "imgapi.h"

static uint8_t clamp(double v)
{
    return v < 0 ? 0 : v > 255 ? 255 : (uint8_t)(v + 0.5);
}

#define GET(hDIB) Dib *d = dib_find(hDIB); if (d == NULL) return ErrorInvalidDIB

/* Every byte through a table. */
static int map(Dib *d, const uint8_t table[256])
{
    size_t i, n = (size_t)d->width * d->height * 3;
    for (i = 0; i < n; i++)
        d->px[i] = table[d->px[i]];
    dib_changed(d);
    return Success;
}

int imgBrightness(void *hDIB, int brightness)
{
    uint8_t t[256];
    int i;
    GET(hDIB);
    for (i = 0; i < 256; i++)
        t[i] = clamp(i + brightness);
    return map(d, t);
}

/* -255 makes every pixel mid-grey, 0 changes nothing, 255 doubles the distance from mid-grey. */
int imgContrast(void *hDIB, int contrast)
{
    uint8_t t[256];
    int i;
    GET(hDIB);
    for (i = 0; i < 256; i++)
        t[i] = clamp((i - 128) * (255.0 + contrast) / 255.0 + 128);
    return map(d, t);
}

int imgInvert(void *hDIB)
{
    uint8_t t[256];
    int i;
    GET(hDIB);
    for (i = 0; i < 256; i++)
        t[i] = (uint8_t)(255 - i);
    return map(d, t);
}

/* out = 255 * (in / 255) ^ (1 / gamma) */
int imgGammaCorrection(void *hDIB, double gamma)
{
    uint8_t t[256];
    int i;
    GET(hDIB);
    if (!(gamma > 0))
        return ErrorInvalidParm;
    for (i = 0; i < 256; i++)
        t[i] = clamp(255.0 * pow(i / 255.0, 1.0 / gamma));
    return map(d, t);
}

/* The darkest to the brightest value are spread over 0..255. */
int imgHistogramStretch(void *hDIB)
{
    uint8_t t[256], lo = 255, hi = 0;
    size_t i, n;
    GET(hDIB);
    n = (size_t)d->width * d->height * 3;
    for (i = 0; i < n; i++) {
        if (d->px[i] < lo)
            lo = d->px[i];
        if (d->px[i] > hi)
            hi = d->px[i];
    }
    if (hi == lo)
        return Success;
    for (i = 0; i < 256; i++)
        t[i] = i < lo ? 0 : i > hi ? 255 : clamp((i - lo) * 255.0 / (hi - lo));
    return map(d, t);
}

/* Pixels whose grey level reaches the threshold become white, the others black. */
int imgThreshold(void *hDIB, int threshold)
{
    size_t i, n;
    GET(hDIB);
    n = (size_t)d->width * d->height;
    for (i = 0; i < n; i++)
        memset(d->px + i * 3, luminance(d->px + i * 3) >= threshold ? 255 : 0, 3);
    dib_changed(d);
    return Success;
}

/* Fills the image with the grey level bkgColor (0..255). */
int imgClear(void *hDIB, int bkgColor)
{
    GET(hDIB);
    memset(d->px, bkgColor & 0xFF, (size_t)d->width * d->height * 3);
    dib_changed(d);
    return Success;
}

int imgFlipHorizontal(void *hDIB)
{
    int x, y;
    uint8_t tmp[3];
    GET(hDIB);
    for (y = 0; y < d->height; y++) {
        uint8_t *row = d->px + (size_t)y * d->width * 3;
        for (x = 0; x < d->width / 2; x++) {
            memcpy(tmp, row + x * 3, 3);
            memcpy(row + x * 3, row + (d->width - 1 - x) * 3, 3);
            memcpy(row + (d->width - 1 - x) * 3, tmp, 3);
        }
    }
    dib_changed(d);
    return Success;
}

int imgFlipVertical(void *hDIB)
{
    size_t rowBytes;
    uint8_t *tmp;
    int y;
    GET(hDIB);
    rowBytes = (size_t)d->width * 3;
    if ((tmp = malloc(rowBytes)) == NULL)
        return ErrorMemoryAllocation;
    for (y = 0; y < d->height / 2; y++) {
        uint8_t *a = d->px + y * rowBytes, *b = d->px + (d->height - 1 - y) * rowBytes;
        memcpy(tmp, a, rowBytes);
        memcpy(a, b, rowBytes);
        memcpy(b, tmp, rowBytes);
    }
    free(tmp);
    dib_changed(d);
    return Success;
}

/* Keeps the rectangle x, y, width, height, which must lie inside the image. */
int imgCrop(void *hDIB, uint32_t x, uint32_t y, uint32_t width, uint32_t height)
{
    uint8_t *old;
    uint32_t row;
    GET(hDIB);
    if (width == 0 || height == 0 || (uint64_t)x + width > (uint64_t)d->width
        || (uint64_t)y + height > (uint64_t)d->height)
        return ErrorInvalidParm;
    if ((old = malloc((size_t)d->width * d->height * 3)) == NULL)
        return ErrorMemoryAllocation;
    memcpy(old, d->px, (size_t)d->width * d->height * 3);
    for (row = 0; row < height; row++)
        memcpy(d->px + (size_t)row * width * 3, old + ((size_t)(y + row) * d->width + x) * 3, (size_t)width * 3);
    free(old);
    d->width = (int)width;
    d->height = (int)height;
    dib_changed(d);
    return Success;
}

/* Resizes to scale percent of the current size, taking the nearest pixel. */
int imgScale(void *hDIB, int scale)
{
    int w, h, x, y, oldW, oldH, rc;
    uint8_t *old;
    GET(hDIB);
    if (scale < 1)
        return ErrorInvalidParm;
    oldW = d->width;
    oldH = d->height;
    w = (int)((int64_t)oldW * scale / 100);
    h = (int)((int64_t)oldH * scale / 100);
    if (w < 1)
        w = 1;
    if (h < 1)
        h = 1;
    if ((old = malloc((size_t)oldW * oldH * 3)) == NULL)
        return ErrorMemoryAllocation;
    memcpy(old, d->px, (size_t)oldW * oldH * 3);
    if ((rc = dib_resize(d, w, h)) == Success)
        for (y = 0; y < h; y++)
            for (x = 0; x < w; x++)
                memcpy(d->px + ((size_t)y * w + x) * 3,
                       old + ((size_t)((int64_t)y * oldH / h) * oldW + (int64_t)x * oldW / w) * 3, 3);
    free(old);
    return rc;
}

/* Runs fn over the 3x3 neighbourhood (9 values, row by row) of every pixel and channel. */
static int neighbourhood(Dib *d, uint8_t (*fn)(uint8_t v[9], int arg), int arg)
{
    uint8_t *old, v[9];
    int x, y, c, i, j;
    if ((old = malloc((size_t)d->width * d->height * 3)) == NULL)
        return ErrorMemoryAllocation;
    memcpy(old, d->px, (size_t)d->width * d->height * 3);
    for (y = 0; y < d->height; y++)
        for (x = 0; x < d->width; x++)
            for (c = 0; c < 3; c++) {
                for (j = -1; j <= 1; j++)
                    for (i = -1; i <= 1; i++) {
                        int xx = x + i < 0 ? 0 : x + i >= d->width ? d->width - 1 : x + i;
                        int yy = y + j < 0 ? 0 : y + j >= d->height ? d->height - 1 : y + j;
                        v[(j + 1) * 3 + i + 1] = old[((size_t)yy * d->width + xx) * 3 + c];
                    }
                d->px[((size_t)y * d->width + x) * 3 + c] = fn(v, arg);
            }
    free(old);
    dib_changed(d);
    return Success;
}

static uint8_t mean(uint8_t v[9], int arg)
{
    int i, sum = 0;
    (void)arg;
    for (i = 0; i < 9; i++)
        sum += v[i];
    return (uint8_t)((sum + 4) / 9);
}

static int compare(const void *a, const void *b)
{
    return *(const uint8_t *)a - *(const uint8_t *)b;
}

static uint8_t ranked(uint8_t v[9], int rank)
{
    qsort(v, 9, 1, compare);
    return v[rank];
}

/* Centre weight `weight`, the eight neighbours -1, divided by weight - 8. */
static uint8_t sharpened(uint8_t v[9], int weight)
{
    int i, sum = 0;
    for (i = 0; i < 9; i++)
        sum -= v[i];
    sum += (weight + 1) * v[4];
    return clamp((double)sum / (weight - 8));
}

int imgAverage(void *hDIB)
{
    GET(hDIB);
    return neighbourhood(d, mean, 0);
}

/* rank 0..8 of the nine sorted neighbourhood values: 0 minimum, 4 median, 8 maximum. */
int imgRankFilter(void *hDIB, int rank)
{
    GET(hDIB);
    if (rank < 0 || rank > 8)
        return ErrorInvalidParm;
    return neighbourhood(d, ranked, rank);
}

/* sharpen 9..32: the smaller, the sharper. */
int imgSharpen(void *hDIB, int sharpen)
{
    GET(hDIB);
    if (sharpen < 9)
        return ErrorInvalidParm;
    return neighbourhood(d, sharpened, sharpen);
}

/* No plainer reading is at hand: the stand-in sharpens at the strongest setting. */
int imgInfinityFilter(void *hDIB)
{
    return imgSharpen(hDIB, 9);
}

/* A speck is a pixel off the background grey (more than half the range from bkgColor) with fewer
 * than `threshold` of its eight neighbours off the background too; it becomes the background. */
int imgDespeckle(void *hDIB, uint32_t threshold, int bkgColor)
{
    uint8_t *off;
    int x, y, i, j;
    GET(hDIB);
    if ((off = malloc((size_t)d->width * d->height)) == NULL)
        return ErrorMemoryAllocation;
    for (i = 0; i < d->width * d->height; i++)
        off[i] = abs(luminance(d->px + (size_t)i * 3) - (bkgColor & 0xFF)) >= 128;
    for (y = 0; y < d->height; y++)
        for (x = 0; x < d->width; x++) {
            uint32_t n = 0;
            if (!off[y * d->width + x])
                continue;
            for (j = -1; j <= 1; j++)
                for (i = -1; i <= 1; i++)
                    if ((i || j) && x + i >= 0 && x + i < d->width && y + j >= 0 && y + j < d->height)
                        n += off[(y + j) * d->width + x + i];
            if (n < threshold)
                memset(d->px + ((size_t)y * d->width + x) * 3, bkgColor & 0xFF, 3);
        }
    free(off);
    dib_changed(d);
    return Success;
}

/* Floyd-Steinberg error diffusion of the grey levels onto `levels` evenly spaced greys. */
static int dither(Dib *d, int levels, int bits)
{
    int *err, x, y, n = d->width * d->height;
    if ((err = malloc(sizeof(int) * n)) == NULL)
        return ErrorMemoryAllocation;
    for (x = 0; x < n; x++)
        err[x] = luminance(d->px + (size_t)x * 3) * 16;
    for (y = 0; y < d->height; y++)
        for (x = 0; x < d->width; x++) {
            int i = y * d->width + x, old = err[i] / 16, step = 255 / (levels - 1);
            int q = old < 0 ? 0 : old > 255 ? 255 : old;
            int v = (q + step / 2) / step * step, e = err[i] - v * 16;
            memset(d->px + (size_t)i * 3, v, 3);
            if (x + 1 < d->width)
                err[i + 1] += e * 7 / 16;
            if (y + 1 < d->height) {
                if (x > 0)
                    err[i + d->width - 1] += e * 3 / 16;
                err[i + d->width] += e * 5 / 16;
                if (x + 1 < d->width)
                    err[i + d->width + 1] += e / 16;
            }
        }
    free(err);
    d->bits = bits;
    dib_changed(d);
    return Success;
}

int imgDither2Color(void *hDIB)
{
    GET(hDIB);
    return dither(d, 2, 1);
}

int imgDither16Color(void *hDIB)
{
    GET(hDIB);
    return dither(d, 16, 4);
}

/* To 1, 4 or 8 bits of grey levels (nearest level), or to 24 bits. */
int imgConvert(void *hDIB, int bitDepth)
{
    size_t i;
    GET(hDIB);
    if (bitDepth != 1 && bitDepth != 4 && bitDepth != 8 && bitDepth != 24)
        return ErrorInvalidParm;
    if (bitDepth < 24) {
        int levels = 1 << bitDepth;
        for (i = 0; i < (size_t)d->width * d->height; i++) {
            int index = (luminance(d->px + i * 3) * (levels - 1) + 127) / 255;
            memset(d->px + i * 3, index * 255 / (levels - 1), 3);
        }
    }
    d->bits = bitDepth;
    dib_changed(d);
    return Success;
}

int imgOverlayBuffer(void *hDIB, const WCHAR *buffer, int alignment, int fontHeight, int rasterOp)
{
    GET(hDIB);
    return dib_draw_text(d, buffer, alignment, fontHeight, (uint32_t)rasterOp);
}

/* The local date and time, as date then time. */
int imgOverlayTimeDate(void *hDIB, int alignment, int fontHeight, int rasterOp)
{
    char text[64];
    WCHAR wide[64];
    time_t now = time(NULL);
    size_t i;
    GET(hDIB);
    strftime(text, sizeof text, "%x %X", localtime(&now));
    for (i = 0; i < sizeof text && (i == 0 || text[i - 1]); i++)
        wide[i] = (unsigned char)text[i];
    return dib_draw_text(d, wide, alignment, fontHeight, (uint32_t)rasterOp);
}
