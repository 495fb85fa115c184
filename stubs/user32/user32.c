/* Stand-in for the hotkey calls of Windows' user32.dll on X11 (libuser32.so, loaded by Mono for
   DllImport("user32.dll")): RegisterHotKey grabs the key on the root window and posts WM_HOTKEY
   to the window on each press; UnregisterHotKey releases the grab. One hotkey at a time. */
#include <X11/Xlib.h>
#include <pthread.h>

#define MODS (Mod1Mask | ControlMask | ShiftMask | Mod4Mask)
static Display *dpy;
static Window ziel;
static int kennung, taste, abgelehnt;
static unsigned xmods;

static int fehler(Display *d, XErrorEvent *e) { abgelehnt = 1; return 0; }

static void *lauschen(void *arg)
{
    for (XEvent ev;;) {
        XNextEvent(dpy, &ev);
        if (ev.type != KeyPress || !ziel || ev.xkey.keycode != taste || (ev.xkey.state & MODS) != xmods) continue;
        XEvent m = { .xclient = { .type = ClientMessage, .window = ziel, .format = 32,
            .message_type = XInternAtom(dpy, "_SWF_PostMessageAtom", False),
            .data.l = { ziel, 0x0312, kennung, 0 } } };
        XSendEvent(dpy, ziel, False, NoEventMask, &m);
        XFlush(dpy);
    }
    return NULL;
}

int RegisterHotKey(void *hwnd, int id, int mods, int vk)
{
    static pthread_t t;
    if (!dpy && !(XInitThreads() && (dpy = XOpenDisplay(NULL)))) return 0;
    if (ziel) return 0;
    unsigned xm = (mods & 1 ? Mod1Mask : 0) | (mods & 2 ? ControlMask : 0) |
                  (mods & 4 ? ShiftMask : 0) | (mods & 8 ? Mod4Mask : 0);
    int keycode = XKeysymToKeycode(dpy, vk);
    int (*vorher)(Display *, XErrorEvent *) = XSetErrorHandler(fehler);
    abgelehnt = 0;
    XGrabKey(dpy, keycode, xm, DefaultRootWindow(dpy), False, GrabModeAsync, GrabModeAsync);
    XSync(dpy, False); /* BadAccess: another client holds the key */
    XSetErrorHandler(vorher);
    if (abgelehnt) return 0;
    kennung = id; taste = keycode; xmods = xm; ziel = (Window)hwnd;
    if (!t) pthread_create(&t, NULL, lauschen, NULL); /* only now: it would take the error above */
    return 1;
}

int UnregisterHotKey(void *hwnd, int id)
{
    if (!dpy || ziel != (Window)hwnd || kennung != id) return 0;
    XUngrabKey(dpy, taste, xmods, DefaultRootWindow(dpy));
    XFlush(dpy);
    ziel = 0;
    return 1;
}
