/* Stand-in for DTKANPR.dll, the native entry of the vendor's ANPR engine (as called by
 * ANPRDecode in 018). The engine is a COM object; Mono does not hand a COM interface back
 * through the P/Invoke "ref ANPREngine" parameter, so no engine can be created here:
 * CreateANPREngine reports failure (non-zero) and leaves the engine empty. */
#include <stddef.h>

int CreateANPREngine(void **engine)
{
    if (engine)
        *engine = NULL;
    return -1;
}

int DestroyANPREngine(void *engine)
{
    (void)engine;
    return 0;
}
