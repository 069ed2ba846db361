/*
 * The libgdiplus (GDI+ flat API) declarations shared by the native stand-ins that draw, load and
 * save images through the machine's libgdiplus (imgapi.dll and imgApi.dll): its types, the entry
 * points they call, and the look-up of an encoder by MIME type. WCHAR is 16-bit there.
 */
#ifndef STANDIN_GDIPLUS_H
#define STANDIN_GDIPLUS_H
#include <stdint.h>
#include <stdlib.h>

typedef uint16_t WCHAR;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
typedef struct { uint32_t version; void *callback; int32_t noThread, noCodecs; } StartupInput;
typedef struct {
    GUID clsid, formatID;
    const WCHAR *codecName, *dllName, *formatDescription, *filenameExtension, *mimeType;
    uint32_t flags, version, sigCount, sigSize;
    const uint8_t *sigPattern, *sigMask;
} CodecInfo;
typedef struct { GUID guid; uint32_t numberOfValues, type; void *value; } EncoderParameter;
typedef struct { uint32_t count; EncoderParameter parameter[1]; } EncoderParameters;
typedef struct { float x, y, width, height; } RectF;
typedef struct { int32_t x, y; } Point;

int GdiplusStartup(uintptr_t *token, const StartupInput *input, void *output);
int GdipCreateBitmapFromScan0(int w, int h, int stride, int format, uint8_t *scan0, void **bitmap);
int GdipLoadImageFromFile(const WCHAR *file, void **image);
int GdipGetImageRawFormat(void *image, GUID *format);
int GdipGetImagePixelFormat(void *image, int *format);
int GdipGetImageWidth(void *image, uint32_t *width);
int GdipGetImageHeight(void *image, uint32_t *height);
int GdipGetImageGraphicsContext(void *image, void **graphics);
int GdipDrawImageRectI(void *graphics, void *image, int x, int y, int width, int height);
int GdipGraphicsClear(void *graphics, uint32_t argb);
int GdipSetImagePalette(void *image, const void *palette);
int GdipCreatePen1(uint32_t argb, float width, int unit, void **pen);
int GdipDrawLinesI(void *graphics, void *pen, const Point *points, int count);
int GdipImageRotateFlip(void *image, int type);
int GdipGetGenericFontFamilySansSerif(void **family);
int GdipCreateFont(void *family, float size, int style, int unit, void **font);
int GdipCreateSolidFill(uint32_t argb, void **brush);
int GdipMeasureString(void *graphics, const WCHAR *text, int length, void *font, const RectF *layout,
                      void *format, RectF *bounds, int *fitted, int *lines);
int GdipDrawString(void *graphics, const WCHAR *text, int length, void *font, const RectF *layout,
                   void *format, void *brush);
int GdipGetImageEncodersSize(uint32_t *count, uint32_t *size);
int GdipGetImageEncoders(uint32_t count, uint32_t size, CodecInfo *encoders);
int GdipSaveImageToFile(void *image, const WCHAR *file, const GUID *encoder, const EncoderParameters *params);
int GdipDeletePen(void *pen);
int GdipDeleteFont(void *font);
int GdipDeleteBrush(void *brush);
int GdipDeleteGraphics(void *graphics);
int GdipDisposeImage(void *image);

#define PixelFormat1bppIndexed 0x00030101
#define PixelFormat4bppIndexed 0x00030402
#define PixelFormat8bppIndexed 0x00030803
#define PixelFormat24bppRGB 0x00021808
#define PixelFormat32bppRGB 0x00022009
#define PixelFormatIndexed 0x00010000
#define EncoderParameterValueTypeLong 4
static const GUID EncoderQuality = { 0x1d5be4b5, 0xfa4a, 0x452d, { 0x9c, 0xdd, 0x5d, 0xb3, 0x51, 0x05, 0xe7, 0xeb } };

/* The class id of the encoder for an ASCII MIME type ("image/png"); 0 when there is none. */
static inline int find_encoder(const char *mime, GUID *clsid)
{
    uint32_t count = 0, size = 0, i, j;
    CodecInfo *codecs;
    int found = 0;
    if (GdipGetImageEncodersSize(&count, &size) != 0 || size == 0 || (codecs = malloc(size)) == NULL)
        return 0;
    if (GdipGetImageEncoders(count, size, codecs) == 0) {
        for (i = 0; i < count && !found; i++) {
            const WCHAR *m = codecs[i].mimeType;
            for (j = 0; m && mime[j] && m[j] == (WCHAR)mime[j]; j++)
                ;
            if (m && mime[j] == '\0' && m[j] == 0) {
                *clsid = codecs[i].clsid;
                found = 1;
            }
        }
    }
    free(codecs);
    return found;
}

#endif
