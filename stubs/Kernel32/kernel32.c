/* Stand-in for Windows' Kernel32.dll on other systems: only the two timer calls that
 * HatTimer.HPTimer imports, over the monotonic clock. src/BrasaTor.csproj builds it with cc into
 * libKernel32.dll.so, the name that .NET probes for DllImport("Kernel32.dll") on Linux.
 * Like Windows, each call returns non-zero for success. */
#include <stdint.h>
#include <time.h>

int QueryPerformanceCounter(int64_t *count)
{
    struct timespec now;
    if (clock_gettime(CLOCK_MONOTONIC, &now) != 0)
        return 0;
    *count = (int64_t)now.tv_sec * 1000000000 + now.tv_nsec;
    return 1;
}

/* Counts per second of QueryPerformanceCounter: one a nanosecond. */
int QueryPerformanceFrequency(int64_t *frequency)
{
    *frequency = 1000000000;
    return 1;
}
