/* Native stand-in for the Windows user32.dll calls the add-in makes (built as libuser32.so).
   There is no Win32 window system here: no message queue, no native child windows and no
   foreign top-level windows to reach. Each call answers as user32 does when the window or
   message it names does not exist. */
#include <stddef.h>
#include <stdint.h>

int PeekMessage(void *msg, void *hwnd, int msgMin, int msgMax, int remove)
{
    return 0; /* no message waiting */
}

int RedrawWindow(void *hwnd, void *update, void *region, unsigned int flags)
{
    return hwnd != NULL; /* the toolkit repaints its own windows */
}

void *SendMessage(void *hwnd, int msg, void *wParam, void *lParam)
{
    return NULL; /* no native control handles the message */
}

int SetWindowText(void *hwnd, const uint16_t *text)
{
    return 0; /* only a native window has a text to set */
}

int SetForegroundWindow(void *hwnd)
{
    return 0; /* foreign windows cannot be raised from here */
}
