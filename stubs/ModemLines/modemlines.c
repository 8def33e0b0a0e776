/*
 * Stand-in for a serial port's modem lines, which a pseudo-terminal does not have. Loaded with
 * LD_PRELOAD into the program and the tests: where TIOCMGET, TIOCMSET, TIOCMBIS or TIOCMBIC
 * fails with ENOTTY it succeeds instead (TIOCMGET giving no line set), so that Mono's
 * SerialPort.Open, which sets RTS, opens a COM<n> linked to the sensor stand-in. Every other
 * ioctl is passed on unchanged.
 * Build: gcc -shared -fPIC -o modemlines.so modemlines.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (real_ioctl == NULL)
    {
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    }
    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
        {
            *(int *)arg = 0;
        }
        return 0;
    }
    return result;
}
