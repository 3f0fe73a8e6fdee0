/*
 * Stand-in for the Windows API (user32, kernel32, ole32) under Mono on Linux.
 * It is not Windows: it keeps a table of windows (class, title, parent, rectangle, visibility,
 * owning thread and a seven-item system menu) so that the control's window calls have something
 * real to act on. The build compiles this one file into libuser32.so, libkernel32.so and
 * libole32.so. There is no COM here: GetRunningObjectTable and CreateBindCtx answer failure.
 */
#define _GNU_SOURCE
#include <pthread.h>
#include <signal.h>
#include <stdlib.h>
#include <string.h>
#include <sys/syscall.h>
#include <unistd.h>

#define MAX_WINDOWS 1024
#define MAX_HOOKS 64
#define MENU_ITEMS 7
#define HANDLE_BASE 0x100
#define MENU_BASE 0x10000
#define PROCESS_BASE 0x20000
#define MF_BYPOSITION 0x400
#define GW_HWNDNEXT 2
#define SW_HIDE 0

typedef struct
{
    int left, top, right, bottom;
} RECT;

typedef struct
{
    int used;
    char className[256];
    char title[512];
    long parent;
    RECT rect;
    int visible;
    long thread;
    int menu[MENU_ITEMS];
    int menuCount;
} WINDOW;

static WINDOW windows[MAX_WINDOWS];
static long hooks[MAX_HOOKS];
static long nextHook = 1;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static const int systemMenu[MENU_ITEMS] = { 0xF120, 0xF010, 0xF000, 0xF020, 0xF030, 0, 0xF060 };

static WINDOW *find(long hWnd)
{
    long i = hWnd - HANDLE_BASE;
    if (i < 0 || i >= MAX_WINDOWS || !windows[i].used)
        return NULL;
    return &windows[i];
}

static void copy(char *to, const char *from, size_t size)
{
    to[0] = 0;
    if (from != NULL)
        strncpy(to, from, size - 1);
    to[size - 1] = 0;
}

long CreateWindowEx(int exStyle, const char *className, const char *windowName, int style,
                    int x, int y, int width, int height, long parent, long menu, long instance, long param)
{
    long hWnd = 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_WINDOWS; i++)
    {
        if (!windows[i].used)
        {
            WINDOW *w = &windows[i];
            memset(w, 0, sizeof(*w));
            w->used = 1;
            copy(w->className, className, sizeof(w->className));
            copy(w->title, windowName, sizeof(w->title));
            w->parent = parent;
            w->rect.left = x;
            w->rect.top = y;
            w->rect.right = x + width;
            w->rect.bottom = y + height;
            w->visible = (style & 0x10000000) != 0;
            w->thread = syscall(SYS_gettid);
            memcpy(w->menu, systemMenu, sizeof(systemMenu));
            w->menuCount = MENU_ITEMS;
            hWnd = HANDLE_BASE + i;
            break;
        }
    }
    pthread_mutex_unlock(&lock);
    return hWnd;
}

int DestroyWindow(long hWnd)
{
    WINDOW *w = find(hWnd);
    if (w == NULL)
        return 0;
    w->used = 0;
    return 1;
}

int SetWindowText(long hWnd, const char *text)
{
    WINDOW *w = find(hWnd);
    if (w == NULL)
        return 0;
    copy(w->title, text, sizeof(w->title));
    return 1;
}

int ShowWindow(long hWnd, int nCmdShow)
{
    WINDOW *w = find(hWnd);
    if (w == NULL)
        return 0;
    int wasVisible = w->visible;
    w->visible = nCmdShow != SW_HIDE;
    return wasVisible;
}

int ShowWindowAsync(long hWnd, int nCmdShow)
{
    if (find(hWnd) == NULL)
        return 0;
    ShowWindow(hWnd, nCmdShow);
    return 1;
}

/* Searches the newest window first, as the top of the Z-order comes first on Windows. */
long FindWindow(const char *className, const char *windowName)
{
    for (int i = MAX_WINDOWS - 1; i >= 0; i--)
    {
        WINDOW *w = &windows[i];
        if (!w->used || w->parent != 0)
            continue;
        if (className != NULL && strcmp(className, w->className) != 0)
            continue;
        if (windowName != NULL && strcmp(windowName, w->title) != 0)
            continue;
        return HANDLE_BASE + i;
    }
    return 0;
}

int GetWindowRect(long hWnd, RECT *rect)
{
    WINDOW *w = find(hWnd);
    if (w == NULL)
        return 0;
    *rect = w->rect;
    return 1;
}

int MoveWindow(long hWnd, int x, int y, int width, int height, int repaint)
{
    WINDOW *w = find(hWnd);
    if (w == NULL)
        return 0;
    w->rect.left = x;
    w->rect.top = y;
    w->rect.right = x + width;
    w->rect.bottom = y + height;
    return 1;
}

long SetParent(long hWnd, long parent)
{
    WINDOW *w = find(hWnd);
    if (w == NULL || (parent != 0 && find(parent) == NULL))
        return 0;
    long old = w->parent;
    w->parent = parent;
    return old;
}

long GetParent(long hWnd)
{
    WINDOW *w = find(hWnd);
    return w == NULL ? 0 : w->parent;
}

int IsWindowVisible(long hWnd)
{
    WINDOW *w = find(hWnd);
    return w != NULL && w->visible;
}

long GetTopWindow(long hWnd)
{
    for (int i = MAX_WINDOWS - 1; i >= 0; i--)
        if (windows[i].used && windows[i].parent == hWnd)
            return HANDLE_BASE + i;
    return 0;
}

long GetWindow(long hWnd, int cmd)
{
    WINDOW *w = find(hWnd);
    if (w == NULL || cmd != GW_HWNDNEXT)
        return 0;
    for (long i = hWnd - HANDLE_BASE - 1; i >= 0; i--)
        if (windows[i].used && windows[i].parent == w->parent)
            return HANDLE_BASE + i;
    return 0;
}

int GetWindowThreadProcessId(long hWnd, unsigned int *processId)
{
    WINDOW *w = find(hWnd);
    if (processId != NULL)
        *processId = w == NULL ? 0 : (unsigned int)getpid();
    return w == NULL ? 0 : (int)w->thread;
}

int SetForegroundWindow(long hWnd)
{
    return find(hWnd) != NULL;
}

long GetSystemMenu(long hWnd, int revert)
{
    WINDOW *w = find(hWnd);
    if (w == NULL)
        return 0;
    if (revert)
    {
        memcpy(w->menu, systemMenu, sizeof(systemMenu));
        w->menuCount = MENU_ITEMS;
        return 0;
    }
    return MENU_BASE + hWnd;
}

int GetMenuItemCount(long hMenu)
{
    WINDOW *w = find(hMenu - MENU_BASE);
    return w == NULL ? -1 : w->menuCount;
}

int RemoveMenu(long hMenu, int position, int flags)
{
    WINDOW *w = find(hMenu - MENU_BASE);
    if (w == NULL)
        return 0;
    int index = -1;
    if (flags & MF_BYPOSITION)
        index = position;
    else
        for (int i = 0; i < w->menuCount; i++)
            if (w->menu[i] == position)
                index = i;
    if (index < 0 || index >= w->menuCount)
        return 0;
    memmove(&w->menu[index], &w->menu[index + 1], (w->menuCount - index - 1) * sizeof(int));
    w->menuCount--;
    return 1;
}

int DrawMenuBar(long hWnd)
{
    return find(hWnd) != NULL;
}

long SetWindowsHookEx(int idHook, void *proc, long module, int threadId)
{
    pthread_mutex_lock(&lock);
    long hook = 0;
    for (int i = 0; i < MAX_HOOKS && hook == 0; i++)
        if (hooks[i] == 0)
            hook = hooks[i] = nextHook++;
    pthread_mutex_unlock(&lock);
    return hook;
}

int UnhookWindowsHookEx(long hook)
{
    for (int i = 0; i < MAX_HOOKS; i++)
    {
        if (hook != 0 && hooks[i] == hook)
        {
            hooks[i] = 0;
            return 1;
        }
    }
    return 0;
}

long CallNextHookEx(long hook, int code, long wParam, long lParam)
{
    return 0;
}

long LoadLibrary(const char *name)
{
    return name == NULL ? 0 : 1;
}

long OpenProcess(unsigned int access, int inherit, unsigned int processId)
{
    return processId != 0 && kill((pid_t)processId, 0) == 0 ? PROCESS_BASE + processId : 0;
}

int IsWow64Process(long process, int *wow64)
{
    *wow64 = 0;
    return process != 0;
}

int CloseHandle(long handle)
{
    return handle != 0;
}

int GetRunningObjectTable(int reserved, void **table)
{
    *table = NULL;
    return (int)0x80004005;
}

int CreateBindCtx(int reserved, void **context)
{
    *context = NULL;
    return (int)0x80004005;
}
