/*
 * Stand-in for the Windows user32.dll window-message calls of the Runtime Manager (part 047), built as
 * libuser32.so, which Mono loads for DllImport("user32.dll"). Mono's WinForms runs on X11, so a window
 * handle is an X window of the shared display and messages between processes travel as X client
 * messages of the kind Mono's own PostMessage queues (_SWF_PostMessageAtom: handle, message, wParam,
 * lParam), which Mono's message loop hands to the window's WndProc.
 *  - RegisterWindowMessage: the same number for the same name in every process (0xC000-0xFFFF).
 *  - PostMessage: sends the client message to the window (HWND_BROADCAST: to every top-level window);
 *    the X server carries wParam and lParam as 32-bit values.
 *  - SendMessage: WM_COPYDATA copies the COPYDATASTRUCT and its data into a slot of a shared memory
 *    region that every process loading this library maps at the same address, and posts the message
 *    with lParam pointing at that slot.
 *  - FindWindow: the window handle (first child of the frame) whose title is the name; class names
 *    are not kept.
 *  - AllowSetForegroundWindow: nothing to allow on X11; succeeds.
 */
#include <fcntl.h>
#include <pthread.h>
#include <stdint.h>
#include <string.h>
#include <sys/mman.h>
#include <unistd.h>

typedef struct _XDisplay Display;
typedef unsigned long Window;
typedef unsigned long Atom;
typedef struct { int type; unsigned long serial; int send_event; Display *display; Window window; Atom message_type; int format; long l[5]; } XClientMessageEvent;
typedef union { int type; XClientMessageEvent xclient; long pad[24]; } XEvent;
extern Display *XOpenDisplay(const char *name);
extern Atom XInternAtom(Display *display, const char *name, int onlyIfExists);
extern int XSendEvent(Display *display, Window window, int propagate, long mask, XEvent *event);
extern int XFlush(Display *display);
extern Window XDefaultRootWindow(Display *display);
extern int XQueryTree(Display *display, Window window, Window *root, Window *parent, Window **children, unsigned int *count);
extern int XFetchName(Display *display, Window window, char **name);
extern int XFree(void *data);
extern void *XSetErrorHandler(int (*handler)(Display *, void *));

#define ClientMessage 33
#define WM_COPYDATA 0x004A
#define HWND_BROADCAST ((Window)0xffff)
/* below 2 GB: an X client message carries 32-bit values */
#define SHARED_ADDRESS ((void *)0x6F000000UL)
#define SLOT_SIZE 4096
#define SLOTS 16

typedef struct { intptr_t dwData; int32_t cbData; void *lpData; } CopyDataStruct;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Display *display;
static unsigned char *shared;

static int IgnoreErrors(Display *d, void *e) { (void)d; (void)e; return 0; }

static Display *GetDisplay(void)
{
    if (display == NULL && (display = XOpenDisplay(NULL)) != NULL)
        XSetErrorHandler(IgnoreErrors);
    return display;
}

__attribute__((constructor)) static void MapSharedRegion(void)
{
    int fd = shm_open("/Torleren.user32.copydata", O_RDWR | O_CREAT, 0600);
    void *address;
    if (fd < 0) return;
    if (ftruncate(fd, SLOT_SIZE * (SLOTS + 1)) == 0)
    {
        address = mmap(SHARED_ADDRESS, SLOT_SIZE * (SLOTS + 1), PROT_READ | PROT_WRITE, MAP_SHARED | MAP_FIXED_NOREPLACE, fd, 0);
        if (address == SHARED_ADDRESS) shared = address;
        else if (address != MAP_FAILED) munmap(address, SLOT_SIZE * (SLOTS + 1));
    }
    close(fd);
}

unsigned int RegisterWindowMessage(const char *name)
{
    uint32_t hash = 2166136261u;
    int wide = name[0] != 0 && name[1] == 0, step = wide ? 2 : 1, i;
    for (i = 0; name[i] != 0; i += step) { hash ^= (unsigned char)name[i]; hash *= 16777619u; }
    return 0xC000 + hash % 0x4000;
}

static int Post(Window window, unsigned int message, long wParam, long lParam)
{
    XEvent event;
    Display *d = GetDisplay();
    if (d == NULL || window == 0) return 0;
    memset(&event, 0, sizeof event);
    event.xclient.type = ClientMessage;
    event.xclient.window = window;
    event.xclient.message_type = XInternAtom(d, "_SWF_PostMessageAtom", 0);
    event.xclient.format = 32;
    event.xclient.l[0] = (long)window;
    event.xclient.l[1] = message;
    event.xclient.l[2] = wParam;
    event.xclient.l[3] = lParam;
    return XSendEvent(d, window, 0, 0, &event) != 0;
}

/* Calls visit on window and every window below it until visit returns nonzero. */
static Window Walk(Display *d, Window window, Window (*visit)(Display *, Window, const void *), const void *context, int depth)
{
    Window root, parent, *children = NULL, found = visit(d, window, context);
    unsigned int count = 0, i;
    if (found != 0 || depth == 0 || !XQueryTree(d, window, &root, &parent, &children, &count)) return found;
    for (i = 0; i < count && found == 0; ++i) found = Walk(d, children[i], visit, context, depth - 1);
    if (children != NULL) XFree(children);
    return found;
}

static Window Named(Display *d, Window window, const void *title)
{
    char *name = NULL;
    Window found = 0;
    if (XFetchName(d, window, &name) && name != NULL)
    {
        found = strcmp(name, title) == 0 ? window : 0;
        XFree(name);
    }
    if (found != 0)
    {
        /* The titled window is Mono's frame; the window handle is its first child. */
        Window root, parent, *children = NULL;
        unsigned int count = 0;
        if (XQueryTree(d, found, &root, &parent, &children, &count) && count > 0) found = children[0];
        if (children != NULL) XFree(children);
    }
    return found;
}

static Window PostToEach(Display *d, Window window, const void *message)
{
    const long *m = message;
    Post(window, (unsigned int)m[0], m[1], m[2]);
    return 0;
}

int PostMessage(void *hWnd, unsigned int message, void *wParam, void *lParam)
{
    int result;
    pthread_mutex_lock(&lock);
    if ((Window)hWnd == HWND_BROADCAST && GetDisplay() != NULL)
    {
        long m[3] = { message, (long)wParam, (long)lParam };
        Walk(display, XDefaultRootWindow(display), PostToEach, m, 3);
        result = 1;
    }
    else
        result = Post((Window)hWnd, message, (long)wParam, (long)lParam);
    if (display != NULL) XFlush(display);
    pthread_mutex_unlock(&lock);
    return result;
}

int SendMessage(void *hWnd, unsigned int message, void *wParam, void *lParam)
{
    CopyDataStruct *source = lParam, *copy;
    unsigned int *next;
    if (message != WM_COPYDATA) return PostMessage(hWnd, message, wParam, lParam);
    if (shared == NULL || source == NULL || source->cbData < 0 || (size_t)source->cbData > SLOT_SIZE - sizeof *copy) return 0;
    pthread_mutex_lock(&lock);
    next = (unsigned int *)shared;
    copy = (CopyDataStruct *)(shared + SLOT_SIZE * (1 + __atomic_fetch_add(next, 1, __ATOMIC_SEQ_CST) % SLOTS));
    pthread_mutex_unlock(&lock);
    *copy = *source;
    copy->lpData = copy + 1;
    memcpy(copy + 1, source->lpData, source->cbData);
    return PostMessage(hWnd, message, wParam, copy);
}

void *FindWindow(const char *className, const char *windowName)
{
    Window found = 0;
    (void)className;
    pthread_mutex_lock(&lock);
    if (windowName != NULL && GetDisplay() != NULL)
        found = Walk(display, XDefaultRootWindow(display), Named, windowName, 4);
    pthread_mutex_unlock(&lock);
    return (void *)found;
}

int AllowSetForegroundWindow(int processId) { (void)processId; return 1; }
