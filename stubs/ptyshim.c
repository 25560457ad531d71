/*
 * Stand-in for a serial port's modem lines, for the pty that socat makes in place of the RTU's
 * serial line (README). Mono's SerialPort.Open sets DTR and RTS with ioctl, which a pty refuses
 * with ENOTTY. Preloaded with LD_PRELOAD, this lets TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC
 * succeed where the device answers ENOTTY (TIOCMGET then reads no line set) and passes every
 * other call on. A real port needs none of it.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    void *arg;
    int ret;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");

    ret = real_ioctl(fd, request, arg);
    if (ret < 0 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return ret;
}
