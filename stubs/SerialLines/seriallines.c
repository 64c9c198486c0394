/* Stand-in for a serial port's modem lines (DTR, RTS, CTS ...) on a pseudo-terminal, loaded with
   LD_PRELOAD: Mono's SerialPort sets DTR and RTS when it opens a port, and a pseudo-terminal that
   stands in for a serial device (the barcode reader) has no such lines, so the kernel refuses the
   request and Open fails. Where it refuses, the lines are kept here per descriptor instead. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines[1024];

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, void *);
    va_list ap;
    va_start(ap, request);
    int *arg = va_arg(ap, int *);
    va_end(ap);
    if (!real)
        real = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int result = real(fd, request, arg);
    if (result == -1 && (errno == ENOTTY || errno == EINVAL) && fd >= 0 && fd < 1024)
    {
        switch (request)
        {
        case TIOCMGET: *arg = lines[fd]; return 0;
        case TIOCMSET: lines[fd] = *arg; return 0;
        }
    }
    return result;
}
