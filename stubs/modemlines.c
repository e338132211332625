/*
 * Stand-in for a serial device wired in loopback: a preload library for the pseudo-terminal that
 * socat opens in place of a real port. A pseudo-terminal has no modem lines, so where the real
 * ioctl fails with ENOTTY on TIOCMGET, TIOCMSET, TIOCMBIS or TIOCMBIC, the call is answered from
 * a signal word kept here, as a port with its modem lines wired back would answer.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int modem_lines;

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, void *);
	va_list args;
	void *arg;
	int result;

	va_start(args, request);
	arg = va_arg(args, void *);
	va_end(args);

	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");

	result = real_ioctl(fd, request, arg);
	if (result == -1 && errno == ENOTTY) {
		switch (request) {
		case TIOCMGET: *(int *)arg = modem_lines; return 0;
		case TIOCMSET: modem_lines = *(int *)arg; return 0;
		case TIOCMBIS: modem_lines |= *(int *)arg; return 0;
		case TIOCMBIC: modem_lines &= ~*(int *)arg; return 0;
		}
	}
	return result;
}
