/* Stand-in for the Windows kernel32.dll functions that the trace (020) calls; Mono loads
   libkernel32.so in place of kernel32.dll. Not the Windows library: it answers from Linux. */
#include <string.h>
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
