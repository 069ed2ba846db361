/*
 * Stand-in for imgapi.dll (lower-case), the handheld's camera and image library, as called by
 * MiveRix.Embedded.Imaging.ImageAssembly. Shared declarations of its three files: image.c (image
 * handles, files, bitmap handle), ops.c (the image operations) and camera.c (the imager).
 * Return codes are ImageAssembly.ResultCodes.
 */
#ifndef IMGAPI_H
#define IMGAPI_H
#include <stdint.h>

enum {
    Success = 0, ErrorMemoryAllocation, ErrorMemoryFree, ErrorFileCreation, ErrorFileWrite,
    ErrorInvalidDIB, ErrorUnknown, ErrorInvalidParm, ErrorAlreadyInitialized, ErrorNotInitialized,
    ErrorDuplicateProfile, ErrorReadOnlyProfile, ErrorProfileNotFound, ErrorInvalidProfile,
    ErrorAlreadyCapturing, ErrorNotCapturing, ErrorFileRead, ErrorConfigFileRead
};

typedef uint16_t WCHAR;

/* An image handle: pixels kept as 8-bit B,G,R triples, grey (B=G=R) whenever bits is 1, 4 or 8;
 * bits is the image's bit count (1, 4, 8 or 24). gdip is the libgdiplus bitmap last handed out by
 * imgBitmapHandle, over the packed pixels in packed. */
typedef struct Dib {
    struct Dib *next;
    int width, height, bits;
    uint8_t *px;
    void *gdip;
    uint8_t *packed;
} Dib;

Dib *dib_find(void *handle);
Dib *dib_new(int width, int height, int bits, int grey);
int dib_resize(Dib *d, int width, int height);
void dib_changed(Dib *d);
int luminance(const uint8_t *p);
void gdip_start(void);
int dib_draw_text(Dib *d, const WCHAR *text, int alignment, int fontHeight, uint32_t rasterOp);

/* libgdiplus (GDI+ flat API) entry points used. */
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
typedef struct { float x, y, width, height; } RectF;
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
int GdipDeleteGraphics(void *graphics);
int GdipDisposeImage(void *image);

#define PixelFormat1bppIndexed 0x00030101
#define PixelFormat4bppIndexed 0x00030402
#define PixelFormat8bppIndexed 0x00030803
#define PixelFormat24bppRGB 0x00021808
#define PixelFormat32bppRGB 0x00022009
#define PixelFormatIndexed 0x00010000

#endif
