/* Stand-in for the Windows kernel32.dll functions that runnable jobs call and Mono lacks: the
   trace (020), ZenviRen (027) and CalviRio (045), the WMI provider's module loader (001), the
   password token provider (002), the agent engine's exports (032). Mono
   loads libkernel32.so in place of kernel32.dll. Not the Windows library: it answers from Linux. */
#include <dlfcn.h>
#include <stdint.h>
#include <sys/syscall.h>
#include <stddef.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>
#include <sys/utsname.h>
#include <stdlib.h>

/* A process's session is its Linux session id. */
int ProcessIdToSessionId(unsigned int processId, unsigned int *sessionId)
{
    pid_t sid = getsid((pid_t)processId);
    if (sid < 0 || sessionId == NULL)
        return 0;
    *sessionId = (unsigned int)sid;
    return 1;
}

/* OSVERSIONINFOEX as the callers marshal it: five ints, 128 chars, three shorts, two bytes. */
typedef struct
{
    int dwOSVersionInfoSize, dwMajorVersion, dwMinorVersion, dwBuildNumber, dwPlatformId;
    char szCSDVersion[128];
    short wServicePackMajor, wServicePackMinor, wSuiteMask;
    unsigned char wProductType, wReserved;
} OSVERSIONINFOEX;

/* The kernel release stands for the version; this is a workstation (VER_NT_WORKSTATION). */
int GetVersionEx(OSVERSIONINFOEX *info)
{
    struct utsname name;
    char *rest;
    if (info == NULL || uname(&name) != 0)
        return 0;
    info->dwMajorVersion = (int)strtol(name.release, &rest, 10);
    info->dwMinorVersion = *rest == '.' ? (int)strtol(rest + 1, &rest, 10) : 0;
    info->dwBuildNumber = *rest == '.' ? (int)strtol(rest + 1, NULL, 10) : 0;
    info->dwPlatformId = 2;
    info->szCSDVersion[0] = 0;
    info->wProductType = 1;
    return 1;
}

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

/* The module loader goes through dlopen; the modules it loaded are kept by path so that
   GetModuleHandle finds them by file name, as Windows does. */
#define MAX_MODULES 64
static struct { char path[512]; void *handle; } modules[MAX_MODULES];

static const char *BaseName(const char *path)
{
    const char *slash = strrchr(path, '/');
    const char *backslash = strrchr(path, '\\');
    if (backslash != NULL && (slash == NULL || backslash > slash))
        slash = backslash;
    return slash == NULL ? path : slash + 1;
}

void *LoadLibrary(const char *name)
{
    void *handle;
    int i;
    if (name == NULL || (handle = dlopen(name, RTLD_NOW)) == NULL)
        return NULL;
    for (i = 0; i < MAX_MODULES; i++)
        if (modules[i].handle == NULL || modules[i].handle == handle)
        {
            strncpy(modules[i].path, name, sizeof(modules[i].path) - 1);
            modules[i].handle = handle;
            break;
        }
    return handle;
}

void *GetModuleHandle(const char *name)
{
    int i;
    if (name == NULL)
        return dlopen(NULL, RTLD_NOW);
    for (i = 0; i < MAX_MODULES; i++)
        if (modules[i].handle != NULL && strcasecmp(BaseName(modules[i].path), BaseName(name)) == 0)
            return modules[i].handle;
    return dlopen(name, RTLD_NOW | RTLD_NOLOAD);
}

void *GetProcAddress(void *module, const char *name)
{
    return module == NULL ? NULL : dlsym(module, name);
}

int FreeLibrary(void *module)
{
    return module != NULL && dlclose(module) == 0;
}

/* The calling thread's id. */
uint32_t GetCurrentThreadId(void)
{
    return (uint32_t)syscall(SYS_gettid);
}
