/* Stand-in for user32.dll PostMessage, which Mono lacks: the message goes through the X server as the
   ClientMessage Mono's X11 driver reads as a posted message (_SWF_PostMessageAtom), so it reaches the
   window's WndProc on its own thread. Mono maps User32.dll to this library
   (Talvotra.Ape.Editor.dll.config). The few Xlib declarations are written here (libX11 is Mono's). */
#include <string.h>

typedef struct _XDisplay Display;
typedef unsigned long XID;
typedef struct {
    int type; unsigned long serial; int send_event; Display *display; XID window; XID message_type; int format;
    union { char b[20]; short s[10]; long l[5]; } data;
} XClientMessageEvent;
typedef union { int type; XClientMessageEvent xclient; long pad[24]; } XEvent;

extern Display *XOpenDisplay(const char *name);
extern XID XInternAtom(Display *display, const char *name, int onlyIfExists);
extern int XSendEvent(Display *display, XID window, int propagate, long mask, XEvent *event);
extern int XFlush(Display *display);

#define ClientMessage 33

static Display *display;

int PostMessage(void *hwnd, int msg, int wParam, const char *lParam)
{
    XEvent ev;
    if (!display && !(display = XOpenDisplay(NULL))) return 0;
    memset(&ev, 0, sizeof ev);
    ev.xclient.type = ClientMessage;
    ev.xclient.window = (XID)hwnd;
    ev.xclient.message_type = XInternAtom(display, "_SWF_PostMessageAtom", 0);
    ev.xclient.format = 32;
    ev.xclient.data.l[0] = (long)hwnd;
    ev.xclient.data.l[1] = msg;
    ev.xclient.data.l[2] = wParam;
    ev.xclient.data.l[3] = (long)lParam;
    if (!XSendEvent(display, (XID)hwnd, 0, 0, &ev)) return 0;
    XFlush(display);
    return 1;
}
