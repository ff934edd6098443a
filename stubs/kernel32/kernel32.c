/*
 * Stand-in for the kernel32.dll function that Mono lacks and a runnable job calls:
 * GetCurrentThreadId, the id of the calling thread. Built as libkernel32thread.so; an assembly's
 * .dll.config (kernel32.dll.config here) maps the import to it.
 */
#include <stdint.h>
#include <sys/syscall.h>
#include <unistd.h>

uint32_t GetCurrentThreadId(void)
{
    return (uint32_t)syscall(SYS_gettid);
}
