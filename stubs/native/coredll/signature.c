/*
 * Stand-in for coredll.dll GetMouseMovePoints (Windows CE), declared by
 * MiveRix.Embedded.SignatureUserControl.SignatureControl. On the device it hands back the
 * extra touch-panel points sampled between two mouse moves; here the mouse events carry every
 * point there is, so none are kept and the call retrieves none.
 */
#include <stdint.h>

typedef struct { int32_t x, y; } POINT;

int32_t GetMouseMovePoints(POINT *pptBuf, uint32_t nBufPoints, uint32_t *pnPointsRetrieved)
{
    if (pnPointsRetrieved == 0)
        return 0;
    *pnPointsRetrieved = 0;
    return 1;
}
