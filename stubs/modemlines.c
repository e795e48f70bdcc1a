/*
 * Stand-in for the serial port's modem lines, for running DalviTor against the stand-in meter.
 *
 * LD_PRELOAD library. The stand-in meter's serial port is a pty, and a pty has no modem lines:
 * the TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC ioctls that Mono's SerialPort uses to set DTR and RTS
 * fail there with ENOTTY, so Open() throws. ioctl() below calls the real one and, only where
 * one of those four requests fails with ENOTTY, keeps the line bits itself and returns 0.
 *
 * Build: gcc -shared -fPIC -o stubs/bin/modemlines.so stubs/modemlines.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines = TIOCM_DTR | TIOCM_RTS;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int rc;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    rc = real_ioctl(fd, request, arg);
    if (rc == -1 && errno == ENOTTY && arg != 0)
    {
        int *bits = (int *)arg;
        switch (request)
        {
        case TIOCMGET: *bits = lines | TIOCM_CTS | TIOCM_DSR | TIOCM_CAR; return 0;
        case TIOCMSET: lines = *bits & (TIOCM_DTR | TIOCM_RTS); return 0;
        case TIOCMBIS: lines |= *bits & (TIOCM_DTR | TIOCM_RTS); return 0;
        case TIOCMBIC: lines &= ~*bits; return 0;
        }
    }
    return rc;
}
