/*
 * Stand-in for the Windows comdlg32 call that ZaldeRix's save dialog makes (Dialogs' PixSaveDialog):
 * GetSaveFileNameW. Nobody is there to type, so a setting is the user's answer: the environment
 * variable ZALDERIX_SAVE_FILE holds the file name entered and saved (UTF-8); unset or empty, the
 * user cancels. The dialog is made of stand-in user32 windows (../user32), laid out like the
 * Explorer-style save dialog at a fixed size: the file list (lst1), the file name (stc3, cmb13) and
 * type (stc2, cmb1) rows, Save and Cancel, and the child dialog that serves the hook. An enabled
 * hook gets the messages in the order a real dialog sends them: WM_INITDIALOG with the
 * OPENFILENAME in lParam, then WM_NOTIFY with an OFNOTIFY: CDN_INITDONE; CDN_TYPECHANGE when the
 * name's extension is that of another filter than the selected one (nFilterIndex, the first when
 * out of range), which the user is taken to pick; on Save, with the name in lpstrFile, CDN_FILEOK;
 * last WM_DESTROY. Save also sets nFilterIndex, nFileOffset and nFileExtension.
 * Left out: folders to browse, the overwrite and path prompts (the setting is the final answer),
 * templates, lpstrFileTitle, lpstrDefExt, a hook refusing CDN_FILEOK, CommDlgExtendedError, the
 * ANSI call and the open dialog.
 */
#include <iconv.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define WM_DESTROY 0x0002
#define WM_NOTIFY 0x004E
#define WM_INITDIALOG 0x0110
#define CDN_INITDONE (-601)
#define CDN_FILEOK (-606)
#define CDN_TYPECHANGE (-607)
#define OFN_ENABLEHOOK 0x00000020
#define MAXNAME 4096

typedef intptr_t (*HOOKPROC)(void *hWnd, uint32_t msg, uintptr_t wParam, intptr_t lParam);

typedef struct
{
    uint32_t lStructSize;
    void *hwndOwner;
    void *hInstance;
    const uint16_t *lpstrFilter;
    uint16_t *lpstrCustomFilter;
    uint32_t nMaxCustFilter;
    uint32_t nFilterIndex;
    uint16_t *lpstrFile;
    uint32_t nMaxFile;
    uint16_t *lpstrFileTitle;
    uint32_t nMaxFileTitle;
    const uint16_t *lpstrInitialDir;
    const uint16_t *lpstrTitle;
    uint32_t Flags;
    uint16_t nFileOffset;
    uint16_t nFileExtension;
    const uint16_t *lpstrDefExt;
    intptr_t lCustData;
    HOOKPROC lpfnHook;
    const uint16_t *lpTemplateName;
    void *pvReserved;
    uint32_t dwReserved;
    uint32_t FlagsEx;
} OPENFILENAMEW;

typedef struct
{
    void *hwndFrom;
    uintptr_t idFrom;
    uint32_t code;
} NMHDR;

typedef struct
{
    NMHDR hdr;
    OPENFILENAMEW *lpOFN;
    uint16_t *pszFile;
} OFNOTIFY;

void *CreateWindowExW(uint32_t exStyle, const uint16_t *className, const uint16_t *windowName, uint32_t style,
    int32_t x, int32_t y, int32_t width, int32_t height, void *hWndParent, void *hMenu, void *hInstance, void *param);
int32_t DestroyWindow(void *hWnd);
int32_t SetWindowTextW(void *hWnd, const uint16_t *text);
void *GetDlgItem(void *hDlg, int32_t id);

/* The dialog's controls: ID and place in the dialog's client area. */
static const struct { int32_t id, x, y, width, height; } s_items[] =
{
    { 0x0460, 10, 40, 540, 200 },  /* lst1, the file list */
    { 0x0442, 10, 257, 90, 14 },   /* stc3, "File name:" */
    { 0x047C, 110, 254, 320, 22 }, /* cmb13, the file name */
    { 0x0441, 10, 287, 90, 14 },   /* stc2, "Save as type:" */
    { 0x0470, 110, 284, 320, 22 }, /* cmb1, the file types */
    { 1, 450, 254, 100, 24 },      /* IDOK, Save */
    { 2, 450, 284, 100, 24 },      /* IDCANCEL */
};

/* The setting in UTF-16; the length in characters, or -1 when it does not fit or is not UTF-8. */
static long to_utf16(const char *text, uint16_t *out, size_t max)
{
    iconv_t cd = iconv_open("UTF-16LE", "UTF-8");
    char *in = (char *)text, *to = (char *)out;
    size_t inLeft = strlen(text), outLeft = (max - 1) * sizeof(uint16_t);
    size_t done = iconv(cd, &in, &inLeft, &to, &outLeft);

    iconv_close(cd);
    if (done == (size_t)-1)
        return -1;
    *(uint16_t *)to = 0;
    return (long)((uint16_t *)to - out);
}

static int same_ignoring_case(const uint16_t *a, const uint16_t *b, size_t n)
{
    for (size_t i = 0; i < n; i++)
    {
        uint16_t x = a[i] >= 'A' && a[i] <= 'Z' ? a[i] + 32 : a[i];
        uint16_t y = b[i] >= 'A' && b[i] <= 'Z' ? b[i] + 32 : b[i];
        if (x != y)
            return 0;
    }
    return 1;
}

static size_t length(const uint16_t *s)
{
    size_t n = 0;
    while (s[n])
        n++;
    return n;
}

/* The number (from 1) of the first filter with the pattern "*.ext" among its ';'-separated
 * patterns, or 0; with count set to the number of filters. */
static uint32_t filter_of(const uint16_t *filter, const uint16_t *ext, uint32_t *count)
{
    size_t extLength = ext ? length(ext) : 0;
    uint32_t found = 0;

    for (*count = 0; filter && filter[0]; filter += length(filter) + 1)
    {
        const uint16_t *pattern = filter += length(filter) + 1; /* past the name */
        ++*count;
        for (const uint16_t *p = pattern; ext && !found; p++)
        {
            if (*p != ';' && *p)
                continue;
            if (p - pattern == (long)extLength + 2 && pattern[0] == '*' && pattern[1] == '.'
                && same_ignoring_case(pattern + 2, ext, extLength))
                found = *count;
            if (!*p)
                break;
            pattern = p + 1;
        }
    }
    return found;
}

static void notify(OPENFILENAMEW *ofn, void *dialog, void *child, int32_t code)
{
    OFNOTIFY note = { { dialog, 0, (uint32_t)code }, ofn, NULL };
    ofn->lpfnHook(child, WM_NOTIFY, 0, (intptr_t)&note);
}

int32_t GetSaveFileNameW(OPENFILENAMEW *ofn)
{
    static const uint16_t title[] = { 'S', 'a', 'v', 'e', ' ', 'A', 's', 0 };
    const char *setting = getenv("ZALDERIX_SAVE_FILE");
    int hook = (ofn->Flags & OFN_ENABLEHOOK) && ofn->lpfnHook;
    uint16_t name[MAXNAME];
    long nameLength = setting && *setting ? to_utf16(setting, name, MAXNAME) : -1;
    void *dialog = CreateWindowExW(0, NULL, ofn->lpstrTitle ? ofn->lpstrTitle : title, 0, 200, 150, 560, 320,
        NULL, NULL, NULL, NULL);
    void *child = CreateWindowExW(0, NULL, NULL, 0, 0, 0, 560, 320, dialog, NULL, NULL, NULL);
    uint32_t count, index, typed;
    size_t file = 0, dot = 0;
    int ok = nameLength > 0;

    for (size_t i = 0; i < sizeof(s_items) / sizeof(s_items[0]); i++)
        CreateWindowExW(0, NULL, NULL, 0, s_items[i].x, s_items[i].y, s_items[i].width, s_items[i].height,
            dialog, (void *)(intptr_t)s_items[i].id, NULL, NULL);
    for (long i = 0; i < nameLength; i++)
    {
        if (name[i] == '/')
            file = i + 1, dot = 0;
        else if (name[i] == '.')
            dot = i + 1;
    }

    filter_of(ofn->lpstrFilter, NULL, &count);
    index = ofn->nFilterIndex >= 1 && ofn->nFilterIndex <= count ? ofn->nFilterIndex : 1;
    if (hook)
    {
        ofn->lpfnHook(child, WM_INITDIALOG, 0, (intptr_t)ofn);
        notify(ofn, dialog, child, CDN_INITDONE);
    }
    if (ok)
    {
        SetWindowTextW(GetDlgItem(dialog, 0x047C), name);
        typed = dot ? filter_of(ofn->lpstrFilter, name + dot, &count) : 0;
        ofn->nFilterIndex = index;
        if (typed && typed != index)
        {
            ofn->nFilterIndex = index = typed;
            if (hook)
                notify(ofn, dialog, child, CDN_TYPECHANGE);
        }
        /* A buffer that is too short gets the length it needs in its first character. */
        ok = (size_t)nameLength < ofn->nMaxFile;
        if (ok)
        {
            memcpy(ofn->lpstrFile, name, (nameLength + 1) * sizeof(uint16_t));
            ofn->nFileOffset = (uint16_t)file;
            ofn->nFileExtension = (uint16_t)(dot ? dot : (size_t)nameLength);
            if (hook)
                notify(ofn, dialog, child, CDN_FILEOK);
        }
        else if (ofn->nMaxFile >= 1)
            ofn->lpstrFile[0] = (uint16_t)(nameLength + 1);
    }
    if (hook)
        ofn->lpfnHook(child, WM_DESTROY, 0, 0);
    DestroyWindow(dialog);
    return ok;
}
