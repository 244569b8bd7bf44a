/* Stand-in for Windows CE's coredll.dll, which can't be had here. Built by gcc into libcoredll.so
   beside each program's exe, where Mono finds it for [DllImport("coredll.dll")]. It holds only
   FindWindowW, which both programs call to learn whether the camera engine's window exists: no
   Windows CE window exists here, so it finds none. */
#include <stddef.h>

void *FindWindowW(const void *lpClass, const void *lpWindow)
{
    (void)lpClass;
    (void)lpWindow;
    return NULL;
}
