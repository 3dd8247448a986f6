/* Stand-in helper, not part of GarlaRen: an LD_PRELOAD library for Mono 6.8's SerialPort on a
 * pseudo-terminal. A pty has no modem lines, so ioctl fails with ENOTTY for TIOCMGET, TIOCMSET,
 * TIOCMBIS and TIOCMBIC and SerialPort.Open gives up while setting DTR. Here those calls succeed
 * (TIOCMGET reports no line set); every other ioctl goes to libc unchanged.
 * Build: gcc -shared -fPIC -o ptyfix.so ptyfix.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int res;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    res = real_ioctl(fd, request, arg);
    if (res == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET && arg)
            *(int *)arg = 0;
        return 0;
    }
    return res;
}
