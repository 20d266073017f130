/* Stand-in for user32.dll and gdi32.dll over Xlib: FindWindow, SetParent and MoveWindow for
 * OpenExeClass, GetDesktopWindow, GetDC and GetDeviceCaps for ScreenClass. Under Mono a Control's
 * Handle is its X window's id. The display adapter is a device with no stand-in here: its current
 * refresh rate comes from DISPLAY_REFRESH="current,max,min"; unset, VREFRESH reads 0. */
#include <X11/Xlib.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define VREFRESH 116

static Display *display;
static int failed;
static XErrorHandler previous_handler;

static int on_error(Display *d, XErrorEvent *e)
{
    failed = 1;
    return 0;
}

/* X errors of this library's own calls (a window that is gone, a bad id) set failed instead of
   ending the process; the process's own handler comes back in end_calls. */
static Display *begin_calls(void)
{
    if (!display) display = XOpenDisplay(NULL);
    if (display) previous_handler = XSetErrorHandler(on_error);
    failed = 0;
    return display;
}

static int end_calls(void)
{
    XSync(display, False);
    XSetErrorHandler(previous_handler);
    return !failed;
}

static Window find_title(Window window, const char *title)
{
    char *name = NULL;
    Window found = 0, root, parent, *children = NULL;
    unsigned int count = 0;
    if (XFetchName(display, window, &name) && name) {
        if (!strcmp(name, title)) found = window;
        XFree(name);
    }
    if (!found && XQueryTree(display, window, &root, &parent, &children, &count))
        for (unsigned int i = 0; i < count && !found; i++) found = find_title(children[i], title);
    if (children) XFree(children);
    return found;
}

/* Mono's Process.WaitForInputIdle returns at once, before the started program has shown a window,
   so this waits up to five seconds for the title to appear. */
Window FindWindow(const char *class_name, const char *title)
{
    Window found = 0;
    for (int i = 0; title && !found && i < 50 && begin_calls(); i++) {
        found = find_title(DefaultRootWindow(display), title);
        if (!end_calls()) found = 0;
        if (!found) usleep(100000);
    }
    return found;
}

/* Returns the old parent's id, 0 on failure. */
long SetParent(Window child, Window parent)
{
    Window root, old_parent = 0, *children = NULL;
    unsigned int count;
    if (!begin_calls()) return 0;
    if (XQueryTree(display, child, &root, &old_parent, &children, &count))
        XReparentWindow(display, child, parent, 0, 0);
    if (children) XFree(children);
    return end_calls() ? (long)old_parent : 0;
}

int MoveWindow(Window window, int x, int y, int width, int height, int repaint)
{
    if (!begin_calls()) return 0;
    XMoveResizeWindow(display, window, x, y, width, height);
    return end_calls();
}

Window GetDesktopWindow(void)
{
    return begin_calls() && end_calls() ? DefaultRootWindow(display) : 0;
}

/* A window's device context: the window itself stands for it. */
Window GetDC(Window window)
{
    return window;
}

int GetDeviceCaps(Window device_context, int index)
{
    const char *rates = getenv("DISPLAY_REFRESH");
    return index == VREFRESH && rates ? atoi(rates) : 0;
}
