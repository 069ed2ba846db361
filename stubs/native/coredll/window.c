/* Stand-in for the window functions of coredll.dll (Windows CE) that the MiveRix.Embedded parts and
 * the Microsoft.WindowsCE.Forms stand-in use: CreateWindowExW, DestroyWindow, FindWindowW, GetWindow,
 * GetWindowTextW, GetClassNameW, SetForegroundWindow, PostMessageW and GetMessageW. Windows exist only
 * in this process and draw nothing; each has its own message queue, and GetMessageW blocks until a
 * message is posted to it or the window is destroyed (then it returns 0). */
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include "hardware.h"

#define HWND_BASE 0x200000
#define GW_HWNDNEXT 2
#define GW_CHILD 5

typedef struct posted {
    struct posted *next;
    uint32_t msg;
    intptr_t wparam, lparam;
} posted;

typedef struct {
    int alive;
    intptr_t parent;
    WCHAR cls[64], title[128];
    posted *head, *tail;
} window;

typedef struct {
    intptr_t hwnd;
    uint32_t message;
    intptr_t wParam, lParam;
    uint32_t time;
    int32_t x, y;
} MSG;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t posted_cond = PTHREAD_COND_INITIALIZER;
static window *windows;
static size_t window_count, window_cap;

static window *find(intptr_t hwnd)
{
    if (hwnd < HWND_BASE || (size_t)(hwnd - HWND_BASE) >= window_count || !windows[hwnd - HWND_BASE].alive)
        return NULL;
    return &windows[hwnd - HWND_BASE];
}

intptr_t CreateWindowExW(uint32_t ex_style, const WCHAR *cls, const WCHAR *title, uint32_t style, int x, int y,
                         int w, int h, intptr_t parent, intptr_t menu, intptr_t instance, void *param)
{
    window *win;
    intptr_t hwnd;

    pthread_mutex_lock(&lock);
    if (window_count == window_cap) {
        window_cap = window_cap ? window_cap * 2 : 16;
        windows = realloc(windows, window_cap * sizeof *windows);
    }
    win = &windows[window_count];
    memset(win, 0, sizeof *win);
    win->alive = 1;
    win->parent = parent;
    hw_wcscopy(win->cls, 64, cls);
    hw_wcscopy(win->title, 128, title);
    hwnd = HWND_BASE + (intptr_t)window_count++;
    pthread_mutex_unlock(&lock);
    return hwnd;
}

int DestroyWindow(intptr_t hwnd)
{
    window *win;
    posted *p;
    int ok = 0;

    pthread_mutex_lock(&lock);
    if ((win = find(hwnd))) {
        win->alive = 0;
        while ((p = win->head)) {
            win->head = p->next;
            free(p);
        }
        win->tail = NULL;
        ok = 1;
        pthread_cond_broadcast(&posted_cond);
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

int window_post(intptr_t hwnd, uint32_t msg, intptr_t wparam, intptr_t lparam)
{
    window *win;
    posted *p;
    int ok = 0;

    pthread_mutex_lock(&lock);
    if ((win = find(hwnd))) {
        p = calloc(1, sizeof *p);
        p->msg = msg, p->wparam = wparam, p->lparam = lparam;
        if (win->tail)
            win->tail->next = p;
        else
            win->head = p;
        win->tail = p;
        ok = 1;
        pthread_cond_broadcast(&posted_cond);
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

int PostMessageW(intptr_t hwnd, uint32_t msg, intptr_t wparam, intptr_t lparam)
{
    return window_post(hwnd, msg, wparam, lparam);
}

int GetMessageW(MSG *msg, intptr_t hwnd, uint32_t min, uint32_t max)
{
    window *win;
    posted *p;

    pthread_mutex_lock(&lock);
    for (;;) {
        if (!(win = find(hwnd))) {
            pthread_mutex_unlock(&lock);
            return 0;
        }
        if ((p = win->head))
            break;
        pthread_cond_wait(&posted_cond, &lock);
    }
    win->head = p->next;
    if (!win->head)
        win->tail = NULL;
    pthread_mutex_unlock(&lock);
    memset(msg, 0, sizeof *msg);
    msg->hwnd = hwnd;
    msg->message = p->msg;
    msg->wParam = p->wparam;
    msg->lParam = p->lparam;
    msg->time = (uint32_t)(clock() / (CLOCKS_PER_SEC / 1000));
    free(p);
    return 1;
}

intptr_t FindWindowW(const WCHAR *cls, const WCHAR *title)
{
    size_t i;
    intptr_t found = 0;

    pthread_mutex_lock(&lock);
    for (i = 0; i < window_count && !found; i++)
        if (windows[i].alive && !windows[i].parent && (!cls || hw_wcseq(windows[i].cls, cls)) &&
            (!title || hw_wcseq(windows[i].title, title)))
            found = HWND_BASE + (intptr_t)i;
    pthread_mutex_unlock(&lock);
    return found;
}

/* GW_CHILD: the first child (of the desktop when hwnd is 0); GW_HWNDNEXT: the next sibling. */
intptr_t GetWindow(intptr_t hwnd, uint32_t cmd)
{
    size_t i, start = 0;
    intptr_t parent, found = 0;

    pthread_mutex_lock(&lock);
    if (cmd == GW_CHILD && (hwnd == 0 || find(hwnd))) {
        parent = hwnd;
    } else if (cmd == GW_HWNDNEXT && find(hwnd)) {
        parent = find(hwnd)->parent;
        start = (size_t)(hwnd - HWND_BASE) + 1;
    } else {
        pthread_mutex_unlock(&lock);
        return 0;
    }
    for (i = start; i < window_count && !found; i++)
        if (windows[i].alive && windows[i].parent == parent)
            found = HWND_BASE + (intptr_t)i;
    pthread_mutex_unlock(&lock);
    return found;
}

static int copy_text(intptr_t hwnd, WCHAR *buffer, int max, int title)
{
    window *win;
    int n = 0;

    if (!buffer || max <= 0)
        return 0;
    pthread_mutex_lock(&lock);
    if ((win = find(hwnd))) {
        hw_wcscopy(buffer, (size_t)max, title ? win->title : win->cls);
        n = (int)hw_wcslen(buffer);
    } else {
        buffer[0] = 0;
    }
    pthread_mutex_unlock(&lock);
    return n;
}

int GetWindowTextW(intptr_t hwnd, WCHAR *buffer, int max)
{
    return copy_text(hwnd, buffer, max, 1);
}

int GetClassNameW(intptr_t hwnd, WCHAR *buffer, int max)
{
    return copy_text(hwnd, buffer, max, 0);
}

int SetForegroundWindow(intptr_t hwnd)
{
    int ok;
    pthread_mutex_lock(&lock);
    ok = find(hwnd) != NULL;
    pthread_mutex_unlock(&lock);
    return ok;
}
