/*
 * Stand-in for Windows' user32.dll and gdi32.dll under Mono on X11: only the functions that
 * BlurScreen calls. Mono maps both DLLs to this library (dllmap.config beside this file).
 * Hot keys are key grabs on the X root window, delivered to the window as the WM_HOTKEY message
 * that Mono's WinForms reads as a posted message; a screen copy goes into a libgdiplus bitmap,
 * which is what an HBITMAP is under Mono; windows are shown through Mono's own
 * System.Windows.Forms, called with Mono's embedding API inside the running mono process.
 */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <X11/keysym.h>
#include <mono/metadata/assembly.h>
#include <mono/metadata/class.h>
#include <mono/metadata/object.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>

typedef int BOOL;

#define WM_HOTKEY 0x0312
#define SW_HIDE 0
#define HWND_TOPMOST ((Window)-1)

/* libgdiplus */
typedef struct { int X, Y, Width, Height; } GpRect;
typedef struct { unsigned int Width, Height; int Stride, PixelFormat; void *Scan0; uintptr_t Reserved; } BitmapData;
int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, void *scan0, void **bitmap);
int GdipBitmapLockBits(void *bitmap, const GpRect *rect, unsigned int flags, int format, BitmapData *data);
int GdipBitmapUnlockBits(void *bitmap, BitmapData *data);
int GdipDisposeImage(void *image);
#define PixelFormat32bppARGB 0x26200A
#define ImageLockModeWrite 2

/* A window DC draws from its window; a memory DC into the bitmap selected in it. */
typedef struct { Window window; void *bitmap; } DC;

typedef struct { Window window; int id; unsigned int modifiers, vk, mask; KeyCode keycode; } HotKey;

static Display *display;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static HotKey hotkeys[64];
static int hotkey_count;
static pthread_t hotkey_thread;
static int grab_failed;

/* CapsLock and NumLock don't change which hot key a press means. */
static const unsigned int lock_masks[] = { 0, LockMask, Mod2Mask, LockMask | Mod2Mask };

static Display *get_display(void)
{
    pthread_mutex_lock(&lock);
    if (!display)
        display = XOpenDisplay(NULL);
    pthread_mutex_unlock(&lock);
    return display;
}

static KeySym keysym_of(unsigned int vk)
{
    if (vk >= 'A' && vk <= 'Z')
        return XK_a + (vk - 'A');
    if (vk >= '0' && vk <= '9')
        return XK_0 + (vk - '0');
    if (vk >= 0x70 && vk <= 0x87) /* VK_F1 to VK_F24 */
        return XK_F1 + (vk - 0x70);
    if (vk == 0x2C) /* VK_SNAPSHOT */
        return XK_Print;
    return NoSymbol;
}

static unsigned int mask_of(unsigned int modifiers)
{
    return (modifiers & 1 ? Mod1Mask : 0) | (modifiers & 2 ? ControlMask : 0)
        | (modifiers & 4 ? ShiftMask : 0) | (modifiers & 8 ? Mod4Mask : 0);
}

static void *wait_for_hotkeys(void *unused)
{
    Atom post_message = XInternAtom(display, "_SWF_PostMessageAtom", False);
    for (;;) {
        XEvent event;
        XNextEvent(display, &event);
        if (event.type != KeyPress)
            continue;
        pthread_mutex_lock(&lock);
        for (int i = 0; i < hotkey_count; i++) {
            HotKey *hotkey = &hotkeys[i];
            if (hotkey->keycode != event.xkey.keycode
                || hotkey->mask != (event.xkey.state & ~(LockMask | Mod2Mask)))
                continue;
            XEvent message = { 0 };
            message.xclient.type = ClientMessage;
            message.xclient.window = hotkey->window;
            message.xclient.message_type = post_message;
            message.xclient.format = 32;
            message.xclient.data.l[0] = hotkey->window;
            message.xclient.data.l[1] = WM_HOTKEY;
            message.xclient.data.l[2] = hotkey->id;
            message.xclient.data.l[3] = hotkey->modifiers | (hotkey->vk << 16);
            XSendEvent(display, hotkey->window, False, NoEventMask, &message);
        }
        XFlush(display);
        pthread_mutex_unlock(&lock);
    }
    return unused;
}

static int note_grab_error(Display *d, XErrorEvent *error)
{
    grab_failed = 1;
    return 0;
}

static void grab(HotKey *hotkey, BOOL on)
{
    for (int i = 0; i < 4; i++) {
        if (on)
            XGrabKey(display, hotkey->keycode, hotkey->mask | lock_masks[i], DefaultRootWindow(display), False,
                     GrabModeAsync, GrabModeAsync);
        else
            XUngrabKey(display, hotkey->keycode, hotkey->mask | lock_masks[i], DefaultRootWindow(display));
    }
}

BOOL RegisterHotKey(Window window, int id, unsigned int modifiers, unsigned int vk)
{
    KeySym keysym = keysym_of(vk);
    if (!get_display() || keysym == NoSymbol || hotkey_count == 64)
        return 0;
    HotKey hotkey = { window, id, modifiers, vk, mask_of(modifiers), XKeysymToKeycode(display, keysym) };
    if (!hotkey.keycode)
        return 0;

    pthread_mutex_lock(&lock);
    /* As on Windows, keys that another hot key holds can't be registered again. */
    for (int i = 0; i < hotkey_count; i++) {
        if (hotkeys[i].keycode == hotkey.keycode && hotkeys[i].mask == hotkey.mask) {
            pthread_mutex_unlock(&lock);
            return 0;
        }
    }
    XErrorHandler previous = XSetErrorHandler(note_grab_error);
    grab_failed = 0;
    grab(&hotkey, 1);
    XSync(display, False);
    if (grab_failed) {
        grab(&hotkey, 0);
        XSync(display, False);
    } else {
        hotkeys[hotkey_count++] = hotkey;
        if (!hotkey_thread)
            pthread_create(&hotkey_thread, NULL, wait_for_hotkeys, NULL);
    }
    XSetErrorHandler(previous);
    pthread_mutex_unlock(&lock);
    return !grab_failed;
}

BOOL UnregisterHotKey(Window window, int id)
{
    BOOL found = 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < hotkey_count; i++) {
        if (hotkeys[i].window != window || hotkeys[i].id != id)
            continue;
        grab(&hotkeys[i], 0);
        XFlush(display);
        hotkeys[i] = hotkeys[--hotkey_count];
        found = 1;
        break;
    }
    pthread_mutex_unlock(&lock);
    return found;
}

Window GetDesktopWindow(void)
{
    return get_display() ? DefaultRootWindow(display) : 0;
}

DC *GetWindowDC(Window window)
{
    DC *dc = calloc(1, sizeof(DC));
    dc->window = window;
    return dc;
}

int ReleaseDC(Window window, DC *dc)
{
    free(dc);
    return 1;
}

DC *CreateCompatibleDC(DC *dc)
{
    return calloc(1, sizeof(DC));
}

BOOL DeleteDC(DC *dc)
{
    free(dc);
    return 1;
}

void *CreateCompatibleBitmap(DC *dc, int width, int height)
{
    void *bitmap = NULL;
    GdipCreateBitmapFromScan0(width, height, 0, PixelFormat32bppARGB, NULL, &bitmap);
    return bitmap;
}

void *SelectObject(DC *dc, void *bitmap)
{
    void *previous = dc->bitmap;
    dc->bitmap = bitmap;
    return previous;
}

BOOL DeleteObject(void *bitmap)
{
    return GdipDisposeImage(bitmap) == 0;
}

/* Copies the source window's pixels, as the screen shows them, into the destination's bitmap. */
BOOL BitBlt(DC *target, int x, int y, int width, int height, DC *source, int source_x, int source_y,
            unsigned int operation)
{
    XWindowAttributes attributes;
    if (!target->bitmap || !source->window || !get_display()
        || !XGetWindowAttributes(display, source->window, &attributes))
        return 0;
    /* X refuses to read outside the window: that part is left as it is. */
    if (source_x < 0) { x -= source_x; width += source_x; source_x = 0; }
    if (source_y < 0) { y -= source_y; height += source_y; source_y = 0; }
    if (source_x + width > attributes.width) width = attributes.width - source_x;
    if (source_y + height > attributes.height) height = attributes.height - source_y;
    if (width <= 0 || height <= 0)
        return 0;

    XImage *image = XGetImage(display, source->window, source_x, source_y, width, height, AllPlanes, ZPixmap);
    if (!image)
        return 0;
    GpRect rect = { x, y, width, height };
    BitmapData data;
    BOOL copied = GdipBitmapLockBits(target->bitmap, &rect, ImageLockModeWrite, PixelFormat32bppARGB, &data) == 0;
    if (copied) {
        for (int row = 0; row < height; row++) {
            uint32_t *pixels = (uint32_t *)((char *)data.Scan0 + row * data.Stride);
            for (int column = 0; column < width; column++)
                pixels[column] = 0xFF000000 | XGetPixel(image, column, row);
        }
        GdipBitmapUnlockBits(target->bitmap, &data);
    }
    XDestroyImage(image);
    return copied;
}

/* Sets a bool property of the WinForms control whose handle is window, on Mono's side. */
static BOOL set_control_property(Window window, const char *class_name, const char *setter, BOOL value)
{
    static MonoImage *forms;
    if (!forms) {
        MonoAssembly *assembly = mono_assembly_loaded(mono_assembly_name_new("System.Windows.Forms"));
        if (!assembly)
            return 0;
        forms = mono_assembly_get_image(assembly);
    }
    MonoClass *control_class = mono_class_from_name(forms, "System.Windows.Forms", "Control");
    MonoClass *target_class = mono_class_from_name(forms, "System.Windows.Forms", class_name);
    MonoObject *exception = NULL;
    void *args[] = { &window };
    MonoObject *control = mono_runtime_invoke(mono_class_get_method_from_name(control_class, "FromHandle", 1),
                                              NULL, args, &exception);
    if (!control || exception)
        return 0;
    MonoBoolean flag = value != 0;
    args[0] = &flag;
    mono_runtime_invoke(mono_class_get_method_from_name(target_class, setter, 1), control, args, &exception);
    return !exception;
}

BOOL ShowWindow(Window window, int command)
{
    return set_control_property(window, "Control", "set_Visible", command != SW_HIDE);
}

BOOL SetWindowPos(Window window, Window insert_after, int x, int y, int width, int height, unsigned int flags)
{
    return insert_after != HWND_TOPMOST || set_control_property(window, "Form", "set_TopMost", 1);
}
