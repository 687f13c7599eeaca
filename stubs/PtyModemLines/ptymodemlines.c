/*
 * Stands in for the modem lines (DTR, RTS, CTS, ...) of a serial port on a pseudo-terminal.
 * A pseudo-terminal has none, so the modem-line ioctls fail on it, and Mono's SerialPort, which
 * sets DTR and RTS when it opens a port, cannot open one. Loaded with LD_PRELOAD, this keeps the
 * lines a program sets on a pseudo-terminal and reads them back; every other ioctl, and these
 * ioctls on any other device, go to the C library unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

#define MAX_FD 4096

static int lines[MAX_FD];

/* Unix98 pseudo-terminal slaves have the character-device majors 136 to 143. */
static int is_pseudo_terminal(int fd)
{
    struct stat st;
    return fstat(fd, &st) == 0 && S_ISCHR(st.st_mode) && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*next_ioctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!next_ioctl)
    {
        next_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    }

    int rc = next_ioctl(fd, request, arg);
    if (rc == -1 && (errno == ENOTTY || errno == EINVAL) && fd >= 0 && fd < MAX_FD && arg && is_pseudo_terminal(fd))
    {
        int *bits = (int *)arg;
        switch (request)
        {
            case TIOCMGET: *bits = lines[fd]; return 0;
            case TIOCMSET: lines[fd] = *bits; return 0;
            case TIOCMBIS: lines[fd] |= *bits; return 0;
            case TIOCMBIC: lines[fd] &= ~*bits; return 0;
        }
    }
    return rc;
}
