/*
 * Stand-in for Windows' user32 hotkey functions, RegisterHotKey and UnregisterHotKey, on X11, so
 * that CommandMenu's global hotkey works under Mono. Built into libuser32.so, which Mono loads for
 * DllImport("user32") through LD_LIBRARY_PATH. Each hotkey is grabbed on the root window by a
 * thread with its own Display; each press is posted to the window as WM_HOTKEY in the client
 * message that Mono's X11 driver delivers to WndProc.
 */
#include <X11/Xlib.h>
#include <X11/keysym.h>
#include <pthread.h>
#include <poll.h>
#include <stdlib.h>

#define WM_HOTKEY 0x0312
#define MOD_ALT 1
#define MOD_CONTROL 2
#define MOD_SHIFT 4

struct hotkey {
    unsigned long hWnd;
    int id;
    Display *display;
    KeyCode keycode;
    unsigned int modifiers;
    volatile int stop;
    pthread_t thread;
    struct hotkey *next;
};

static struct hotkey *hotkeys;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* The key is grabbed also with CapsLock and NumLock on. */
static const unsigned int lockMasks[] = { 0, LockMask, Mod2Mask, LockMask | Mod2Mask };

static Display *grabbing;
static int grabFailed;
static XErrorHandler previousHandler;

/* A failed grab (the key taken by another client) fails the registration instead of the process. */
static int onError(Display *display, XErrorEvent *error)
{
    if (display == grabbing) {
        grabFailed = 1;
        return 0;
    }
    return previousHandler ? previousHandler(display, error) : 0;
}

/* Letters, digits and F1 to F12, by their Windows virtual-key codes. */
static KeySym keysymOf(unsigned int vk)
{
    if (vk >= 'A' && vk <= 'Z') return XK_a + (vk - 'A');
    if (vk >= '0' && vk <= '9') return XK_0 + (vk - '0');
    if (vk >= 0x70 && vk <= 0x7B) return XK_F1 + (vk - 0x70);
    return NoSymbol;
}

static void postHotKey(struct hotkey *k)
{
    XEvent event = { 0 };
    event.xclient.type = ClientMessage;
    event.xclient.window = k->hWnd;
    event.xclient.message_type = XInternAtom(k->display, "_SWF_PostMessageAtom", False);
    event.xclient.format = 32;
    event.xclient.data.l[0] = k->hWnd;
    event.xclient.data.l[1] = WM_HOTKEY;
    event.xclient.data.l[2] = k->id;
    event.xclient.data.l[3] = 0;
    XSendEvent(k->display, k->hWnd, False, NoEventMask, &event);
    XFlush(k->display);
}

static void *watchKey(void *arg)
{
    struct hotkey *k = arg;
    Window root = DefaultRootWindow(k->display);
    struct pollfd fd = { ConnectionNumber(k->display), POLLIN, 0 };
    unsigned int i;

    while (!k->stop) {
        while (XPending(k->display)) {
            XEvent event;
            XNextEvent(k->display, &event);
            if (event.type == KeyPress) postHotKey(k);
        }
        poll(&fd, 1, 100);
    }
    for (i = 0; i < sizeof lockMasks / sizeof lockMasks[0]; i++)
        XUngrabKey(k->display, k->keycode, k->modifiers | lockMasks[i], root);
    XCloseDisplay(k->display);
    return NULL;
}

int RegisterHotKey(void *hWnd, int id, unsigned int fsModifiers, unsigned int vk)
{
    KeySym keysym = keysymOf(vk);
    struct hotkey *k;
    unsigned int i;
    Window root;

    if (keysym == NoSymbol) return 0;
    k = calloc(1, sizeof *k);
    k->display = XOpenDisplay(NULL);
    if (!k->display) {
        free(k);
        return 0;
    }
    k->hWnd = (unsigned long)hWnd;
    k->id = id;
    k->keycode = XKeysymToKeycode(k->display, keysym);
    if (fsModifiers & MOD_ALT) k->modifiers |= Mod1Mask;
    if (fsModifiers & MOD_CONTROL) k->modifiers |= ControlMask;
    if (fsModifiers & MOD_SHIFT) k->modifiers |= ShiftMask;
    root = DefaultRootWindow(k->display);

    pthread_mutex_lock(&lock);
    grabbing = k->display;
    grabFailed = 0;
    previousHandler = XSetErrorHandler(onError);
    for (i = 0; i < sizeof lockMasks / sizeof lockMasks[0]; i++)
        XGrabKey(k->display, k->keycode, k->modifiers | lockMasks[i], root, False, GrabModeAsync, GrabModeAsync);
    XSync(k->display, False);
    XSetErrorHandler(previousHandler);
    grabbing = NULL;
    if (grabFailed || k->keycode == 0) {
        pthread_mutex_unlock(&lock);
        XCloseDisplay(k->display);
        free(k);
        return 0;
    }
    k->next = hotkeys;
    hotkeys = k;
    pthread_create(&k->thread, NULL, watchKey, k);
    pthread_mutex_unlock(&lock);
    return 1;
}

int UnregisterHotKey(void *hWnd, int id)
{
    struct hotkey **p, *k = NULL;

    pthread_mutex_lock(&lock);
    for (p = &hotkeys; *p; p = &(*p)->next) {
        if ((*p)->hWnd == (unsigned long)hWnd && (*p)->id == id) {
            k = *p;
            *p = k->next;
            break;
        }
    }
    pthread_mutex_unlock(&lock);
    if (!k) return 0;
    k->stop = 1;
    pthread_join(k->thread, NULL);
    free(k);
    return 1;
}
