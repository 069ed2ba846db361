/*
 * Stand-in for imgapi.dll (lower-case), the handheld's camera and image library, as called by
 * MiveRix.Embedded.Imaging.ImageAssembly. Shared declarations of its three files: image.c (image
 * handles, files, bitmap handle), ops.c (the image operations) and camera.c (the imager).
 * Return codes are ImageAssembly.ResultCodes.
 */
#ifndef IMGAPI_H
#define IMGAPI_H
#include <stdint.h>
#include "../gdiplus.h"

enum {
    Success = 0, ErrorMemoryAllocation, ErrorMemoryFree, ErrorFileCreation, ErrorFileWrite,
    ErrorInvalidDIB, ErrorUnknown, ErrorInvalidParm, ErrorAlreadyInitialized, ErrorNotInitialized,
    ErrorDuplicateProfile, ErrorReadOnlyProfile, ErrorProfileNotFound, ErrorInvalidProfile,
    ErrorAlreadyCapturing, ErrorNotCapturing, ErrorFileRead, ErrorConfigFileRead
};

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

#endif
