/* Stand-in for the Windows window calls MainView makes: keeps one window (handle 0x1) and prints what each call
   does to it, one flushed line each; not the real system library. */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>

static intptr_t style = 0xcf0000; /* a framed window at start */
static int x, y, cx = 1024, cy = 768, state = 1; /* 0 hidden, 1 shown, 2 minimised */
static const char *states[] = {"hidden", "shown", "minimised"};

static void say(const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    printf("user32: ");
    vprintf(fmt, ap);
    printf("\n");
    fflush(stdout);
    va_end(ap);
}

void *FindWindow(const char *cls, const char *title)
{
    say("FindWindow(%s, %s): %s", cls ? cls : "NULL", title ? title : "NULL", title ? "0x1" : "no title, NULL");
    return title ? (void *)1 : 0;
}

intptr_t SetWindowLong(void *hwnd, int index, int value)
{
    intptr_t old = style;
    if (hwnd != (void *)1 || index != -16) {
        say("SetWindowLong(%p, %d, 0x%x): no such window or index, nothing changed", hwnd, index, value);
        return 0;
    }
    style = (uint32_t)value;
    say("SetWindowLong(0x1, -16, 0x%x): style 0x%lx -> 0x%lx%s", value, (long)old, (long)style,
        style & 0x800000 ? " (popup, no frame)" : "");
    return old;
}

int SetWindowPos(void *hwnd, int insertAfter, int nx, int ny, int ncx, int ncy, unsigned flags)
{
    if (hwnd != (void *)1) {
        say("SetWindowPos(%p): no such window", hwnd);
        return 0;
    }
    x = nx, y = ny, cx = ncx, cy = ncy;
    if (flags & 0x40) state = 1;
    say("SetWindowPos(0x1, %d, flags 0x%x): window at (%d, %d), %dx%d, %s", insertAfter, flags, x, y, cx, cy, states[state]);
    return 1;
}

int ShowWindow(void *hwnd, int cmd)
{
    int was = state;
    if (hwnd != (void *)1) {
        say("ShowWindow(%p, %d): no such window", hwnd, cmd);
        return 0;
    }
    state = cmd == 0 ? 0 : cmd == 2 || cmd == 6 || cmd == 7 ? 2 : 1;
    say("ShowWindow(0x1, %d): %s", cmd, states[state]);
    return was != 0;
}

void *GetForegroundWindow(void)
{
    say("GetForegroundWindow(): 0x1");
    return (void *)1;
}
