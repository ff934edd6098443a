/* Stand-in for the Windows kernel32.dll functions that ZenviRen (027) and CalviRio (045) call and
   Mono lacks; Mono loads libwin32.so in place of kernel32.dll for those two assemblies.
   Not the Windows library: it answers from Linux. */
#include <string.h>

/* Linux paths have no 8.3 short form: the long and the short name are the path itself.
   Returns the length copied, or the size needed when the buffer is too small (as Windows does).
   The callers' strings are ANSI (UTF-8 under Mono). */
static unsigned int CopyPath(const char *src, char *dst, unsigned int cch)
{
    unsigned int len;
    if (src == NULL)
        return 0;
    len = (unsigned int)strlen(src);
    if (dst == NULL || cch <= len)
        return len + 1;
    memcpy(dst, src, len + 1);
    return len;
}

unsigned int GetLongPathName(const char *shortPath, char *longPath, unsigned int cch)
{
    return CopyPath(shortPath, longPath, cch);
}

unsigned int GetShortPathName(const char *longPath, char *shortPath, unsigned int cch)
{
    return CopyPath(longPath, shortPath, cch);
}

/* A Linux process is never a 32-bit process on a 64-bit Windows. */
int IsWow64Process(void *process, int *wow64)
{
    if (wow64 == NULL)
        return 0;
    *wow64 = 0;
    return 1;
}
