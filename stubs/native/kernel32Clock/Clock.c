/*
 * Stand-in for the local-clock calls of Windows kernel32.dll (GetLocalTime, SetLocalTime) that the time
 * synchronization service (parts 003 and 049) uses. The process cannot set this machine's clock, so the
 * clock is the machine's own clock plus an offset held for this process: SetLocalTime sets the offset so
 * that GetLocalTime reads the given time from then on. Built as libkernel32Clock.so; the .config of
 * Torleren.PelnoVik.TimeSynchronization.Networking.dll maps its "kernel32.dll" imports here.
 */
#include <stdint.h>
#include <time.h>

typedef struct {
    uint16_t wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
} SYSTEMTIME;

static volatile int64_t offset_ms;

static int64_t real_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_REALTIME, &ts);
    return (int64_t)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}

void GetLocalTime(SYSTEMTIME *st)
{
    int64_t ms = real_ms() + offset_ms;
    time_t seconds = (time_t)(ms / 1000);
    struct tm tm;
    localtime_r(&seconds, &tm);
    st->wYear = tm.tm_year + 1900;
    st->wMonth = tm.tm_mon + 1;
    st->wDayOfWeek = tm.tm_wday;
    st->wDay = tm.tm_mday;
    st->wHour = tm.tm_hour;
    st->wMinute = tm.tm_min;
    st->wSecond = tm.tm_sec;
    st->wMilliseconds = ms % 1000;
}

int SetLocalTime(const SYSTEMTIME *st)
{
    struct tm tm = {0};
    tm.tm_year = st->wYear - 1900;
    tm.tm_mon = st->wMonth - 1;
    tm.tm_mday = st->wDay;
    tm.tm_hour = st->wHour;
    tm.tm_min = st->wMinute;
    tm.tm_sec = st->wSecond;
    tm.tm_isdst = -1;
    time_t seconds = mktime(&tm);
    if (seconds == (time_t)-1)
        return 0;
    offset_ms = (int64_t)seconds * 1000 + st->wMilliseconds - real_ms();
    return 1;
}
