/* Stand-in for coredll.dll MessageBeep (Windows CE), declared by ZenroLin.Mobile.Devices.Hw.Base.BeepHelper
 * and ZenroLin.Mobile.Devices.CameraProvider.MessageBeep. There is no speaker here: the beep (its type,
 * 0xFFFFFFFF for the simple beep or an MB_ICON value) is appended to the request log, as the other sound
 * requests are, and reported as played. */
#include <stdint.h>
#include "hardware.h"

int32_t MessageBeep(uint32_t type)
{
    hw_record("MessageBeep 0x%08x", type);
    return 1;
}
