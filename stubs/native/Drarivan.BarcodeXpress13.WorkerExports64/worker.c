/*
 * Stand-in for the Drarivan wrapper's native barcode worker (the 64-bit worker file that WorkerImports loads by
 * name). It exports the functions the wrapper calls and reads barcodes for real through zbar (Debian's
 * libzbar): Reader.Analyze's pixels are turned into 8-bit gray, scanned by zbar for the types and
 * directions asked, and each symbol found is kept as a result (type, value, area, corners,
 * reading direction, confidence, checksum characters).
 * What it does not do: write barcodes; read the symbologies zbar lacks (PDF417 and the other 2D
 * codes but QR, postal codes, patch codes, the 2 of 5 variants but interleaved, extended
 * Code 39/93); search diagonally; measure skew finer than the four reading directions; anything
 * for AdditionalReadingPass, which is only kept (zbar already scans every line); show a trial
 * dialog or write a debug log. Licensing: it accepts no OEM or solution key, so it always runs
 * unlicensed, in the evaluation mode set through WorkerSetEvalMode.
 * Strings cross as UTF-16 (LPWStr); the worker owns the strings it hands out.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <zbar.h>

#define BX_OK 0
#define BX_ERR_HANDLE -1
#define BX_ERR_PARAM -2
#define BX_ERR_MEMORY -3
#define BX_ERR_FORMAT -4
#define BX_ERR_UNLICENSED -5

/* OrientationInfo */
#define ORIENT_HORIZONTAL 0
#define ORIENT_VERTICAL 1

typedef int (*DesignRunProc)(void *workspace);

typedef struct
{
    DesignRunProc designRun; /* kept for the trial dialog, which the stand-in does not show */
} Workspace;

typedef struct
{
    int64_t type;
    uint16_t *value;
    int x, y, width, height;
    int points[8];
    int skew;
    int confidence;
    int checkSumChars;
    int validCheckSum;
} Result;

typedef struct
{
    int evalMode, debug, errorLevel, additionalPass, orientation, includeControl;
    int64_t types;
    int area[4];
    uint16_t *debugLogFile, *stream;
    Result *results;
    int count;
} Barcode;

/* zbar symbologies and the BarcodeType bit of each, with the checksum characters each always
 * carries (zbar returns such a symbol only when they match). */
static const struct { zbar_symbol_type_t sym; int64_t type; int checkSumChars; } s_types[] =
{
    { ZBAR_CODE39, 1LL << 0, 0 },
    { ZBAR_I25, 1LL << 1, 0 },
    { ZBAR_CODE128, 1LL << 2, 1 },
    { ZBAR_CODABAR, 1LL << 3, 0 },
    { ZBAR_UPCA, 1LL << 4, 1 },
    { ZBAR_EAN8, 1LL << 5, 1 },
    { ZBAR_CODE93, 1LL << 6, 2 },
    { ZBAR_UPCE, 1LL << 7, 1 },
    { ZBAR_EAN13, 1LL << 8, 1 },
    { ZBAR_EAN2, 1LL << 9, 0 },
    { ZBAR_EAN5, 1LL << 10, 0 },
    { ZBAR_QRCODE, 1LL << 22, 0 },
    { ZBAR_DATABAR, 1LL << 32, 1 },
    { ZBAR_DATABAR_EXP, 1LL << 32, 1 },
};
#define EAN128_TYPE (1LL << 20) /* Code 128 that starts with FNC1 (zbar's GS1 modifier) */
#define NTYPES (int)(sizeof(s_types) / sizeof(s_types[0]))

static int s_workspaces;

static uint16_t *Utf16Dup(const uint16_t *s)
{
    size_t n = 0;
    uint16_t *copy;

    while (s && s[n])
        n++;
    copy = malloc((n + 1) * sizeof(uint16_t));
    if (copy)
    {
        if (n)
            memcpy(copy, s, n * sizeof(uint16_t));
        copy[n] = 0;
    }
    return copy;
}

/* UTF-8 (zbar's data) to UTF-16; control characters are dropped unless kept. */
static uint16_t *Utf16FromUtf8(const unsigned char *s, int keepControl)
{
    uint16_t *out = malloc((strlen((const char *)s) + 1) * sizeof(uint16_t)), *p = out;

    while (out && *s)
    {
        uint32_t c = *s++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more)
            c &= 0x3F >> more;
        while (more-- && (*s & 0xC0) == 0x80)
            c = (c << 6) | (*s++ & 0x3F);
        if (!keepControl && (c < 0x20 || c == 0x7F))
            continue;
        if (c >= 0x10000)
        {
            *p++ = (uint16_t)(0xD800 + ((c - 0x10000) >> 10));
            c = 0xDC00 + (c & 0x3FF);
        }
        *p++ = (uint16_t)c;
    }
    if (out)
        *p = 0;
    return out;
}

static void FreeResults(Barcode *bc)
{
    for (int i = 0; i < bc->count; i++)
        free(bc->results[i].value);
    free(bc->results);
    bc->results = NULL;
    bc->count = 0;
}

int WorkerInitialize(void **workspaceID, const uint16_t *componentName, int controlType, DesignRunProc designRun, void *user)
{
    Workspace *ws = calloc(1, sizeof(Workspace));

    (void)componentName; (void)controlType; (void)user;
    if (!ws)
        return BX_ERR_MEMORY;
    ws->designRun = designRun;
    s_workspaces++;
    *workspaceID = ws;
    return BX_OK;
}

int WorkerInitializeBarcode(void *workspaceID, void **barcodeID)
{
    Barcode *bc;

    if (!workspaceID)
        return BX_ERR_HANDLE;
    if (!(bc = calloc(1, sizeof(Barcode))))
        return BX_ERR_MEMORY;
    for (int i = 0; i < NTYPES; i++)
        bc->types |= s_types[i].type;
    bc->types |= EAN128_TYPE;
    bc->orientation = 2; /* HorizontalVertical */
    *barcodeID = bc;
    return BX_OK;
}

int WorkerDestroyBarcode(void *barcodeID)
{
    Barcode *bc = barcodeID;

    if (!bc)
        return BX_ERR_HANDLE;
    FreeResults(bc);
    free(bc->debugLogFile);
    free(bc->stream);
    free(bc);
    return BX_OK;
}

int WorkerDestroyWorkspace(void *workspaceID)
{
    if (!workspaceID)
        return BX_ERR_HANDLE;
    free(workspaceID);
    s_workspaces--;
    return BX_OK;
}

int WorkerCanDestroy(void)
{
    return s_workspaces == 0;
}

/* Licensing: always unlicensed. */
int WorkerSetOEMLicenseKey(void *barcodeID, const uint16_t *key)
{
    (void)barcodeID; (void)key;
    return BX_ERR_UNLICENSED;
}

int WorkerSetSolutionKey(void *barcodeID, uint32_t k1, uint32_t k2, uint32_t k3, uint32_t k4)
{
    (void)barcodeID; (void)k1; (void)k2; (void)k3; (void)k4;
    return BX_ERR_UNLICENSED;
}

/* A solution name licenses nothing without its key. */
int WorkerSetSolutionName(void *barcodeID, const uint16_t *name)
{
    (void)name;
    return barcodeID ? BX_OK : BX_ERR_HANDLE;
}

/* Plain settings kept per barcode handle. */
#define INT_PROPERTY(NAME, FIELD) \
    int WorkerGet##NAME(void *barcodeID, int *value) \
    { if (!barcodeID) return BX_ERR_HANDLE; *value = ((Barcode *)barcodeID)->FIELD; return BX_OK; } \
    int WorkerSet##NAME(void *barcodeID, int value) \
    { if (!barcodeID) return BX_ERR_HANDLE; ((Barcode *)barcodeID)->FIELD = value; return BX_OK; }

INT_PROPERTY(EvalMode, evalMode)
INT_PROPERTY(Debug, debug)
INT_PROPERTY(ErrorLevel, errorLevel)
INT_PROPERTY(AdditionalReadingPass, additionalPass)
INT_PROPERTY(IncludeControlCharacters, includeControl)
INT_PROPERTY(Orientation, orientation)

int WorkerGetBarcodeTypes(void *barcodeID, int64_t *value)
{
    if (!barcodeID)
        return BX_ERR_HANDLE;
    *value = ((Barcode *)barcodeID)->types;
    return BX_OK;
}

int WorkerSetBarcodeTypes(void *barcodeID, int64_t value)
{
    if (!barcodeID)
        return BX_ERR_HANDLE;
    ((Barcode *)barcodeID)->types = value;
    return BX_OK;
}

int WorkerGetArea(void *barcodeID, int *x, int *y, int *width, int *height)
{
    Barcode *bc = barcodeID;

    if (!bc)
        return BX_ERR_HANDLE;
    *x = bc->area[0]; *y = bc->area[1]; *width = bc->area[2]; *height = bc->area[3];
    return BX_OK;
}

int WorkerSetArea(void *barcodeID, int x, int y, int width, int height)
{
    Barcode *bc = barcodeID;

    if (!bc)
        return BX_ERR_HANDLE;
    bc->area[0] = x; bc->area[1] = y; bc->area[2] = width; bc->area[3] = height;
    return BX_OK;
}

int WorkerGetDebugLogFile(void *barcodeID, const uint16_t **value)
{
    static const uint16_t empty[1];
    Barcode *bc = barcodeID;

    if (!bc)
        return BX_ERR_HANDLE;
    *value = bc->debugLogFile ? bc->debugLogFile : empty;
    return BX_OK;
}

int WorkerSetDebugLogFile(void *barcodeID, const uint16_t *value)
{
    Barcode *bc = barcodeID;

    if (!bc)
        return BX_ERR_HANDLE;
    free(bc->debugLogFile);
    bc->debugLogFile = Utf16Dup(value);
    return BX_OK;
}

/* The reading settings as one line of text: types orientation x y width height pass control. */
int WorkerBarcodeWriteToStream(void *barcodeID, const uint16_t **stream)
{
    Barcode *bc = barcodeID;
    char text[160];

    if (!bc)
        return BX_ERR_HANDLE;
    snprintf(text, sizeof(text), "%lld %d %d %d %d %d %d %d", (long long)bc->types, bc->orientation,
        bc->area[0], bc->area[1], bc->area[2], bc->area[3], bc->additionalPass, bc->includeControl);
    free(bc->stream);
    if (!(bc->stream = Utf16FromUtf8((const unsigned char *)text, 0)))
        return BX_ERR_MEMORY;
    *stream = bc->stream;
    return BX_OK;
}

int WorkerBarcodeReadFromStream(void *barcodeID, const uint16_t *stream)
{
    Barcode *bc = barcodeID;
    char text[160];
    long long types;
    int i, v[7];

    if (!bc)
        return BX_ERR_HANDLE;
    for (i = 0; stream && stream[i] && stream[i] < 0x80 && i < (int)sizeof(text) - 1; i++)
        text[i] = (char)stream[i];
    text[i] = 0;
    if (sscanf(text, "%lld %d %d %d %d %d %d %d", &types, &v[0], &v[1], &v[2], &v[3], &v[4], &v[5], &v[6]) != 8)
        return BX_ERR_PARAM;
    bc->types = types;
    bc->orientation = v[0];
    memcpy(bc->area, &v[1], sizeof(bc->area));
    bc->additionalPass = v[5];
    bc->includeControl = v[6];
    return BX_OK;
}

/* Gray value of a 0xAARRGGBB colour. */
static uint8_t Gray(uint32_t argb)
{
    return (uint8_t)((((argb >> 16) & 0xFF) * 299 + ((argb >> 8) & 0xFF) * 587 + (argb & 0xFF) * 114) / 1000);
}

static int AddResult(Barcode *bc, const zbar_symbol_t *sym, int offsetX, int offsetY)
{
    zbar_symbol_type_t type = zbar_symbol_get_type(sym);
    int64_t bit = 0;
    int checkSumChars = 0, left = 0, top = 0, right = 0, bottom = 0, k;
    unsigned n = zbar_symbol_get_loc_size(sym);
    Result *r;

    for (int i = 0; i < NTYPES; i++)
        if (s_types[i].sym == type)
        {
            bit = s_types[i].type;
            checkSumChars = s_types[i].checkSumChars;
        }
    if (type == ZBAR_CODE128 && (zbar_symbol_get_modifiers(sym) & (1 << ZBAR_MOD_GS1)))
        bit = EAN128_TYPE;
    if (!(bit & bc->types))
        return BX_OK;
    if (!(r = realloc(bc->results, (bc->count + 1) * sizeof(Result))))
        return BX_ERR_MEMORY;
    bc->results = r;
    r += bc->count;
    memset(r, 0, sizeof(*r));
    if (!(r->value = Utf16FromUtf8((const unsigned char *)zbar_symbol_get_data(sym), bc->includeControl)))
        return BX_ERR_MEMORY;
    bc->count++;
    r->type = bit;
    r->checkSumChars = checkSumChars;
    r->validCheckSum = checkSumChars > 0;
    r->confidence = zbar_symbol_get_quality(sym);

    for (unsigned i = 0; i < n; i++)
    {
        int x = zbar_symbol_get_loc_x(sym, i), y = zbar_symbol_get_loc_y(sym, i);
        if (i == 0 || x < left) left = x;
        if (i == 0 || x > right) right = x;
        if (i == 0 || y < top) top = y;
        if (i == 0 || y > bottom) bottom = y;
    }
    /* Reading direction counter-clockwise from left-to-right; the corners go round clockwise from
     * the barcode's own top left. */
    switch (zbar_symbol_get_orientation(sym))
    {
        case ZBAR_ORIENT_LEFT: k = 1; break;
        case ZBAR_ORIENT_DOWN: k = 2; break;
        case ZBAR_ORIENT_RIGHT: k = 3; break;
        default: k = 0; break;
    }
    r->skew = k * 90;
    /* A linear code's points are edges along its reading direction and scan lines across it. */
    r->x = left + offsetX;
    r->y = top + offsetY;
    r->width = right - left + (type != ZBAR_QRCODE && k % 2 == 0 ? 0 : 1);
    r->height = bottom - top + (type != ZBAR_QRCODE && k % 2 == 1 ? 0 : 1);
    int corners[8] = { r->x, r->y, r->x + r->width - 1, r->y, r->x + r->width - 1, r->y + r->height - 1, r->x, r->y + r->height - 1 };
    for (int i = 0; i < 4; i++)
    {
        r->points[2 * i] = corners[2 * ((4 - k + i) % 4)];
        r->points[2 * i + 1] = corners[2 * ((4 - k + i) % 4) + 1];
    }
    return BX_OK;
}

int WorkerAnalyzeBarcodeBitmap(void *barcodeID, int height, int width, int stride, int color, const uint8_t *pixels,
    int *count, int bitsPerPixel, const int32_t *palette, int colorsUsed)
{
    Barcode *bc = barcodeID;
    int x0 = 0, y0 = 0, w = width, h = height, ret = BX_OK;
    uint8_t *gray;

    (void)color;
    if (!bc)
        return BX_ERR_HANDLE;
    if (bitsPerPixel != 1 && bitsPerPixel != 4 && bitsPerPixel != 8 && bitsPerPixel != 24 && bitsPerPixel != 32)
        return BX_ERR_FORMAT;
    FreeResults(bc);
    *count = 0;
    if (bc->area[2] > 0 && bc->area[3] > 0)
    {
        x0 = bc->area[0] < 0 ? 0 : bc->area[0];
        y0 = bc->area[1] < 0 ? 0 : bc->area[1];
        w = (bc->area[0] + bc->area[2] > width ? width : bc->area[0] + bc->area[2]) - x0;
        h = (bc->area[1] + bc->area[3] > height ? height : bc->area[1] + bc->area[3]) - y0;
        if (w <= 0 || h <= 0)
            return BX_OK;
    }
    if (!(gray = malloc((size_t)w * h)))
        return BX_ERR_MEMORY;
    for (int y = 0; y < h; y++)
    {
        const uint8_t *row = pixels + (long)(y0 + y) * stride;
        for (int x = 0; x < w; x++)
        {
            int px = x0 + x, index;
            if (bitsPerPixel >= 24)
            {
                const uint8_t *p = row + px * (bitsPerPixel / 8);
                gray[y * w + x] = Gray((uint32_t)p[2] << 16 | (uint32_t)p[1] << 8 | p[0]);
                continue;
            }
            if (bitsPerPixel == 8)
                index = row[px];
            else if (bitsPerPixel == 4)
                index = (row[px / 2] >> (px % 2 ? 0 : 4)) & 0x0F;
            else
                index = (row[px / 8] >> (7 - px % 8)) & 1;
            if (index < colorsUsed)
                gray[y * w + x] = Gray((uint32_t)palette[index]);
            else
                gray[y * w + x] = (uint8_t)(index * 255 / ((1 << bitsPerPixel) - 1));
        }
    }

    zbar_image_scanner_t *scanner = zbar_image_scanner_create();
    zbar_image_t *image = zbar_image_create();
    zbar_image_scanner_set_config(scanner, ZBAR_NONE, ZBAR_CFG_ENABLE, 0);
    for (int i = 0; i < NTYPES; i++)
        if (bc->types & s_types[i].type || (s_types[i].sym == ZBAR_CODE128 && bc->types & EAN128_TYPE))
            zbar_image_scanner_set_config(scanner, s_types[i].sym, ZBAR_CFG_ENABLE, 1);
    /* Y density sets the scan lines along the rows, which cross horizontal barcodes; X the columns. */
    zbar_image_scanner_set_config(scanner, ZBAR_NONE, ZBAR_CFG_X_DENSITY, bc->orientation == ORIENT_HORIZONTAL ? 0 : 1);
    zbar_image_scanner_set_config(scanner, ZBAR_NONE, ZBAR_CFG_Y_DENSITY, bc->orientation == ORIENT_VERTICAL ? 0 : 1);
    zbar_image_set_format(image, zbar_fourcc('Y', '8', '0', '0'));
    zbar_image_set_size(image, (unsigned)w, (unsigned)h);
    zbar_image_set_data(image, gray, (unsigned long)w * h, NULL);
    if (zbar_scan_image(scanner, image) > 0)
        for (const zbar_symbol_t *sym = zbar_image_first_symbol(image); sym && ret == BX_OK; sym = zbar_symbol_next(sym))
            ret = AddResult(bc, sym, x0, y0);
    zbar_image_destroy(image);
    zbar_image_scanner_destroy(scanner);
    free(gray);
    *count = bc->count;
    return ret;
}

/* Results of the last analysis. */
#define RESULT(barcodeID, index) \
    Barcode *bc = barcodeID; \
    if (!bc) return BX_ERR_HANDLE; \
    if (index < 0 || index >= bc->count) return BX_ERR_PARAM; \
    Result *r = &bc->results[index];

int WorkerGetResultType(void *barcodeID, int index, int64_t *type) { RESULT(barcodeID, index) *type = r->type; return BX_OK; }
int WorkerGetResultValue(void *barcodeID, int index, const uint16_t **value) { RESULT(barcodeID, index) *value = r->value; return BX_OK; }
int WorkerGetResultSkew(void *barcodeID, int index, int *skew) { RESULT(barcodeID, index) *skew = r->skew; return BX_OK; }
int WorkerGetResultConfidence(void *barcodeID, int index, int *confidence) { RESULT(barcodeID, index) *confidence = r->confidence; return BX_OK; }
int WorkerGetResultNumberCheckSumChars(void *barcodeID, int index, int *n) { RESULT(barcodeID, index) *n = r->checkSumChars; return BX_OK; }
int WorkerGetResultValidCheckSum(void *barcodeID, int index, int *valid) { RESULT(barcodeID, index) *valid = r->validCheckSum; return BX_OK; }

int WorkerGetResultArea(void *barcodeID, int index, int *x, int *y, int *width, int *height)
{
    RESULT(barcodeID, index)
    *x = r->x; *y = r->y; *width = r->width; *height = r->height;
    return BX_OK;
}

#define RESULT_POINT(N) \
    int WorkerGetResultPoint##N(void *barcodeID, int index, int *x, int *y) \
    { RESULT(barcodeID, index) *x = r->points[2 * (N - 1)]; *y = r->points[2 * (N - 1) + 1]; return BX_OK; }

RESULT_POINT(1)
RESULT_POINT(2)
RESULT_POINT(3)
RESULT_POINT(4)
