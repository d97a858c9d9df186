/*
 * Stand-in for the Windows user32 calls that ZaldeRix's save dialog makes (Dialogs' NativeMethods),
 * made on the windows of the stand-in common dialog (../comdlg32). A window here is an entry in a
 * small table: its parent, its control ID, its rectangle on the screen and its text. The dialog
 * builds its windows with CreateWindowExW, SetWindowTextW and DestroyWindow; GetParent, SetParent,
 * GetDlgItem, GetWindowRect, GetClientRect, ScreenToClient and MoveWindow read and change them;
 * SendMessageW answers CDM_GETFILEPATH (sent to the dialog) with the text of its file name box.
 * Left out: window classes and procedures, styles, messages other than CDM_GETFILEPATH, a display
 * and painting. A window has no frame (its client area is the whole window). Windows that are not
 * in the table, such as those of Mono's WinForms, are unknown: SetParent and MoveWindow accept
 * them and change nothing, the other calls fail.
 */
#include <stddef.h>
#include <stdint.h>
#include <string.h>

#define MAXWIN 64
#define TEXTLEN 260
#define CDM_GETFILEPATH 0x0465
#define cmb13 0x047C

typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct { int32_t x, y; } POINT;

typedef struct window
{
    int used;
    struct window *parent;
    intptr_t id;
    RECT rect;
    uint16_t text[TEXTLEN];
} window;

/* A window handle is the address of its entry. */
static window s_windows[MAXWIN];

static window *find(void *hWnd)
{
    window *w = hWnd;
    return w >= s_windows && w < s_windows + MAXWIN && w->used ? w : NULL;
}

int32_t SetWindowTextW(void *hWnd, const uint16_t *text);

/* x and y are in the parent's client area; hMenu is the control ID of a child window. */
void *CreateWindowExW(uint32_t exStyle, const uint16_t *className, const uint16_t *windowName, uint32_t style,
    int32_t x, int32_t y, int32_t width, int32_t height, void *hWndParent, void *hMenu, void *hInstance, void *param)
{
    window *parent = find(hWndParent);
    int i;

    (void)exStyle; (void)className; (void)style; (void)hInstance; (void)param;
    for (i = 0; i < MAXWIN && s_windows[i].used; i++)
        ;
    if (i == MAXWIN)
        return NULL;
    memset(&s_windows[i], 0, sizeof(window));
    s_windows[i].used = 1;
    s_windows[i].parent = parent;
    s_windows[i].id = (intptr_t)hMenu;
    s_windows[i].rect = (RECT){ x, y, x + width, y + height };
    SetWindowTextW(&s_windows[i], windowName);
    return &s_windows[i];
}

/* Destroys the window and its children. */
int32_t DestroyWindow(void *hWnd)
{
    window *w = find(hWnd);

    if (!w)
        return 0;
    for (int i = 0; i < MAXWIN; i++)
        if (s_windows[i].used && s_windows[i].parent == w)
            DestroyWindow(&s_windows[i]);
    w->used = 0;
    return 1;
}

int32_t SetWindowTextW(void *hWnd, const uint16_t *text)
{
    window *w = find(hWnd);
    int n = 0;

    if (!w)
        return 0;
    for (; text && text[n] && n < TEXTLEN - 1; n++)
        w->text[n] = text[n];
    w->text[n] = 0;
    return 1;
}

void *GetParent(void *hWnd)
{
    window *w = find(hWnd);
    return w ? w->parent : NULL;
}

/* Returns the former parent; a window that is not in the table keeps its own. */
void *SetParent(void *hWndChild, void *hWndNewParent)
{
    window *w = find(hWndChild), *old;

    if (!w)
        return NULL;
    old = w->parent;
    w->parent = find(hWndNewParent);
    return old;
}

void *GetDlgItem(void *hDlg, int32_t id)
{
    window *dlg = find(hDlg);

    for (int i = 0; dlg && i < MAXWIN; i++)
        if (s_windows[i].used && s_windows[i].parent == dlg && s_windows[i].id == id)
            return &s_windows[i];
    return NULL;
}

/* The top left corner of the window on the screen. */
static POINT origin(window *w)
{
    POINT p = { 0, 0 };

    for (; w; w = w->parent)
    {
        p.x += w->rect.left;
        p.y += w->rect.top;
    }
    return p;
}

int32_t GetWindowRect(void *hWnd, RECT *rect)
{
    window *w = find(hWnd);
    POINT p;

    if (!w)
        return 0;
    p = origin(w);
    *rect = (RECT){ p.x, p.y, p.x + w->rect.right - w->rect.left, p.y + w->rect.bottom - w->rect.top };
    return 1;
}

int32_t GetClientRect(void *hWnd, RECT *rect)
{
    window *w = find(hWnd);

    if (!w)
        return 0;
    *rect = (RECT){ 0, 0, w->rect.right - w->rect.left, w->rect.bottom - w->rect.top };
    return 1;
}

int32_t ScreenToClient(void *hWnd, POINT *point)
{
    window *w = find(hWnd);
    POINT p;

    if (!w)
        return 0;
    p = origin(w);
    point->x -= p.x;
    point->y -= p.y;
    return 1;
}

/* x and y are in the parent's client area, as for CreateWindowExW. */
int32_t MoveWindow(void *hWnd, int32_t x, int32_t y, int32_t width, int32_t height, int32_t repaint)
{
    window *w = find(hWnd);

    (void)repaint;
    if (w)
        w->rect = (RECT){ x, y, x + width, y + height };
    return 1;
}

/* CDM_GETFILEPATH: wParam is the buffer's size in characters; the result is the length the path
 * needs with its terminating null, and the path is copied only when it fits. */
intptr_t SendMessageW(void *hWnd, uint32_t msg, uintptr_t wParam, void *lParam)
{
    window *box = msg == CDM_GETFILEPATH ? GetDlgItem(hWnd, cmb13) : NULL;
    size_t n = 0;

    if (!box)
        return 0;
    while (box->text[n])
        n++;
    if (n < wParam)
        memcpy(lParam, box->text, (n + 1) * sizeof(uint16_t));
    return (intptr_t)n + 1;
}
