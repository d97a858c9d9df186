/*
 * Stand-in for the native pixel-page library "pixmdlz" (outside code, not part of this project):
 * the exports that ZaldeRix declares with DllImport("pixmdlz.dll"), loaded by Mono as libpixmdlz.so.
 *
 * Pages hold attributes by TIFF tag and rows in memory; settings objects hold the render settings
 * by tag; palettes hold TIFF 16-bit colormaps. PixmRectGetEx renders a rectangle of the output
 * space through the settings (scale, orientation, overscan, invert, brightness/contrast,
 * threshold or ordered dither to 1 bit, box averaging when scaling down with smoothing) in the
 * requested format; PixmRectPaint paints it through libgdiplus onto the GpGraphics that Mono's
 * Graphics.GetHdc hands out as HDC.
 *
 * Handles are small ids (1..65535) from one table, given out in rising order before any id is
 * used again, so they fit the int and long fields of the managed side.
 * Output space of PixmRectGetEx: scale(orient(page point)), the whole page from (0, 0);
 * client space of PixmRectPaint and PixmTrans*: rectDest origin + output point - (XOffset 286,
 * YOffset 287). Orientation 1..4 turns 0..3 quarters clockwise, 5..8 the same then mirrored
 * left-right. Rows are stored packed, (width * bits * samples + 7) / 8 bytes each, appended in
 * order; colour pixels are kept in the order of the photometric: R,G,B(,A) for RGB (2) and ARGB
 * (64), B,G,R(,A) for the others (BGR 120, ABGR 65).
 *
 * Ignored: the index, count, hWnd, options, rop, buffer and callback arguments; the
 * fill-palette flag (0x80) of format codes; 12-bit, Lab and LogLuv formats (refused);
 * Lab, CMYK and YCbCr pages (read as B,G,R); the threshold type (both types cut at 128) and mode;
 * 1-bit to 1-bit smoothing; invert and brightness/contrast on palette indexes copied as they are.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>

#define PIXERR_NOMEM    (-4502)
#define PIXERR_PARAM    (-4503)
#define PIXERR_HANDLE   (-4504)
#define PIXERR_TAG      (-4513)
#define PIXERR_FORMAT   (-4520)

typedef struct { int left, top, right, bottom; } RECT;
typedef struct { int x, y; } POINT;

/* libgdiplus flat API, the few calls used here */
int GdipCreateBitmapFromScan0(int w, int h, int stride, int format, unsigned char *scan0, void **bmp);
int GdipDrawImageRectI(void *g, void *img, int x, int y, int w, int h);
int GdipDisposeImage(void *img);
int GdipSaveGraphics(void *g, unsigned *state);
int GdipRestoreGraphics(void *g, unsigned state);
int GdipResetWorldTransform(void *g);
int GdipSetInterpolationMode(void *g, int mode);
int GdipGetDC(void *g, void **hdc);
int GdipReleaseDC(void *g, void *hdc);

/* ---- handles ---- */
enum { K_PAGE = 1, K_SETTINGS, K_PALETTE };
#include "../handles.h"

/* ---- tag lists ---- */
typedef struct { int n, cap; int (*tv)[2]; } Tags;

static int *tag_find(Tags *t, int tag)
{
  int i;
  for (i = 0; i < t->n; i++) if (t->tv[i][0] == tag) return &t->tv[i][1];
  return NULL;
}

static int tag_set(Tags *t, int tag, int val)
{
  int *v = tag_find(t, tag);
  if (!v) {
    if (t->n == t->cap) {
      void *nt = realloc(t->tv, sizeof(*t->tv) * (t->cap = t->cap * 2 + 16));
      if (!nt) return PIXERR_NOMEM;
      t->tv = nt;
    }
    t->tv[t->n][0] = tag;
    v = &t->tv[t->n++][1];
  }
  *v = val;
  return 0;
}

static int tag_get(Tags *t, int tag, int def)
{
  int *v = tag_find(t, tag);
  return v ? *v : def;
}

/* ---- pages ---- */
typedef struct {
  Tags t;
  unsigned char *data; size_t size, cap;
  unsigned short *cmap; int ncol;     /* TIFF colormap: ncol reds, ncol greens, ncol blues */
} Page;

static size_t page_stride(Page *p)
{
  return ((size_t)tag_get(&p->t, 256, 0) * tag_get(&p->t, 258, 1) * tag_get(&p->t, 277, 1) + 7) / 8;
}

int PixmInitialize(void) { return 0; }

int PixmPageNew(int64_t *page)
{
  Page *p = calloc(1, sizeof(Page));
  int id = p ? h_new(K_PAGE, p) : 0;
  if (!id) { free(p); return PIXERR_NOMEM; }
  *page = id;
  return 0;
}

int PixmPageFree(int64_t page)
{
  Page *p = h_free(page, K_PAGE);
  if (!p) return PIXERR_HANDLE;
  free(p->t.tv); free(p->data); free(p->cmap); free(p);
  return 0;
}

int PixmPageSet(int64_t page, int tag, int val)
{
  Page *p = h_get(page, K_PAGE);
  return p ? tag_set(&p->t, tag, val) : PIXERR_HANDLE;
}

int PixmPaletteNew(int64_t hWnd, int *palette);

/* tag 320 gives a new palette handle of the page's colours, for PixmPaletteRelease */
int PixmPageGet(int64_t page, int tag, int *val)
{
  Page *p = h_get(page, K_PAGE);
  int *v;
  if (!p) return PIXERR_HANDLE;
  if (tag == 320) return PixmPaletteNew(page, val);
  if ((v = tag_find(&p->t, tag))) { *val = *v; return 0; }
  switch (tag) {                      /* TIFF defaults of the core attributes */
    case 256: case 257: case 262: *val = 0; return 0;
    case 282: case 283: *val = 0x10000; return 0;  /* no resolution: 0/1 packed, as an import gives */
    case 258: case 277: *val = 1; return 0;
  }
  return PIXERR_TAG;
}

int PixmPageSetMany(int64_t page, int tag, int bufSize, int64_t buf)
{
  Page *p = h_get(page, K_PAGE);
  int n = bufSize / 6;
  if (!p) return PIXERR_HANDLE;
  if (tag != 320) return PIXERR_TAG;
  if (n <= 0 || !buf) return PIXERR_PARAM;
  free(p->cmap);
  if (!(p->cmap = malloc(n * 6))) { p->ncol = 0; return PIXERR_NOMEM; }
  memcpy(p->cmap, (void *)(intptr_t)buf, n * 6);
  p->ncol = n;
  return 0;
}

int PixmPageStoreHuge(int64_t page, unsigned char *buffer, int count)
{
  Page *p = h_get(page, K_PAGE);
  size_t stride;
  if (!p) return PIXERR_HANDLE;
  if (count < 0 || (count && !buffer)) return PIXERR_PARAM;
  if (p->size + count > p->cap) {
    size_t cap = p->cap * 2 > p->size + count ? p->cap * 2 : p->size + count;
    unsigned char *nd = realloc(p->data, cap);
    if (!nd) return PIXERR_NOMEM;
    p->data = nd; p->cap = cap;
  }
  memcpy(p->data + p->size, buffer, count);
  p->size += count;
  stride = page_stride(p);            /* a page holds at least the rows stored */
  if (stride && (size_t)tag_get(&p->t, 257, 0) < p->size / stride) return tag_set(&p->t, 257, (int)(p->size / stride));
  return 0;
}

int PixmPageStore(int64_t page, unsigned char *buffer, unsigned count)
{
  return PixmPageStoreHuge(page, buffer, (int)count);
}

/* A page whose height was not set gets the number of whole rows stored. */
int PixmPageEnd(int64_t page)
{
  Page *p = h_get(page, K_PAGE);
  size_t stride;
  if (!p) return PIXERR_HANDLE;
  stride = page_stride(p);
  if (tag_get(&p->t, 257, 0) <= 0 && stride) return tag_set(&p->t, 257, (int)(p->size / stride));
  return 0;
}

/* ---- settings ---- */
static const int s_defaults[][2] = {
  { 286, 0 }, { 287, 0 }, { 4096, 0x00010001 }, { 4097, 0x00010001 }, { 4100, 0 }, { 274, 1 },
  { 1507, 0 }, { 1280, 0 }, { 1488, 128 }, { 1489, 128 }, { 1490, 128 }, { 1491, 128 },
  { 1492, 128 }, { 1493, 128 }, { 4099, 1 }, { 4148, 0xFFFFFF }, { 0x3200, 0 }, { 0x3201, 1 },
};

int PixmSettingsNew(int64_t *settings, int count)
{
  Tags *t = calloc(1, sizeof(Tags));
  size_t i;
  int id;
  (void)count;
  for (i = 0; t && i < sizeof(s_defaults) / sizeof(s_defaults[0]); i++)
    if (tag_set(t, s_defaults[i][0], s_defaults[i][1])) { free(t->tv); free(t); t = NULL; }
  if (!t || !(id = h_new(K_SETTINGS, t))) { if (t) free(t->tv); free(t); return PIXERR_NOMEM; }
  *settings = id;
  return 0;
}

int PixmSettingsFree(int64_t settings)
{
  Tags *t = h_free(settings, K_SETTINGS);
  if (!t) return PIXERR_HANDLE;
  free(t->tv); free(t);
  return 0;
}

/* Contrast 1281 and brightness 1282 set all three channels; overscan mode 4099 (0 black,
   1 white) also sets the colour 4148 (0x00BBGGRR), and setting the colour makes the mode 2. */
int PixmSettingsSet(int64_t settings, int tag, int index, int count, int value)
{
  Tags *t = h_get(settings, K_SETTINGS);
  (void)index; (void)count;
  if (!t) return PIXERR_HANDLE;
  switch (tag) {
    case 1281: case 1282: {
      int first = tag == 1281 ? 1488 : 1491;
      tag_set(t, first, value); tag_set(t, first + 1, value);
      return tag_set(t, first + 2, value);
    }
    case 4099: tag_set(t, 4148, value ? 0xFFFFFF : 0); break;
    case 4148: tag_set(t, 4099, 2); break;
  }
  return tag_set(t, tag, value);
}

int PixmSettingsGet(int64_t settings, int tag, int index, int *value)
{
  Tags *t = h_get(settings, K_SETTINGS);
  int *v;
  (void)index;
  if (!t) return PIXERR_HANDLE;
  if (tag == 1281 || tag == 1282) tag = tag == 1281 ? 1488 : 1491;
  if (!(v = tag_find(t, tag))) return PIXERR_TAG;
  *value = *v;
  return 0;
}

/* ---- palettes ---- */
typedef struct { int n; unsigned short *c; } Palette;   /* planar TIFF layout, like Page.cmap */

static Palette *pal_alloc(int n)
{
  Palette *pl = calloc(1, sizeof(Palette));
  if (pl && n && !(pl->c = calloc(n, 6))) { free(pl); return NULL; }
  if (pl) pl->n = n;
  return pl;
}

/* From a page handle: its colormap, else a grey ramp of 2^bits (at most 256) entries, black
   first. From anything else: an empty palette for PixmPaletteSetColors. */
int PixmPaletteNew(int64_t hWnd, int *palette)
{
  Page *p = h_get(hWnd, K_PAGE);
  Palette *pl;
  int i, n = 0, id;
  if (p) {
    int bits = tag_get(&p->t, 258, 1) * tag_get(&p->t, 277, 1);
    n = p->cmap ? p->ncol : 1 << (bits < 8 ? bits : 8);
  }
  if (!(pl = pal_alloc(n))) return PIXERR_NOMEM;
  if (p && p->cmap) memcpy(pl->c, p->cmap, n * 6);
  else for (i = 0; i < n; i++) pl->c[i] = pl->c[n + i] = pl->c[2 * n + i] = (unsigned short)(n > 1 ? i * 65535 / (n - 1) : 0);
  if (!(id = h_new(K_PALETTE, pl))) { free(pl->c); free(pl); return PIXERR_NOMEM; }
  *palette = id;
  return 0;
}

int PixmPaletteRelease(int palette)
{
  Palette *pl = h_free(palette, K_PALETTE);
  if (!pl) return PIXERR_HANDLE;
  free(pl->c); free(pl);
  return 0;
}

int PixmPaletteDone(int palette) { return h_get(palette, K_PALETTE) ? 0 : PIXERR_HANDLE; }

int PixmPaletteGet(int palette, int tag, int *val)
{
  Palette *pl = h_get(palette, K_PALETTE);
  if (!pl) return PIXERR_HANDLE;
  if (tag != 1824) return PIXERR_TAG;
  *val = pl->n;
  return 0;
}

/* colors: count reds, count greens, count blues (16 bits each) of entries start.. */
int PixmPaletteGetColors(int palette, int start, int count, short *colors)
{
  Palette *pl = h_get(palette, K_PALETTE);
  int i, k;
  if (!pl) return PIXERR_HANDLE;
  if (start < 0 || count < 0 || start + count > pl->n) return PIXERR_PARAM;
  for (k = 0; k < 3; k++)
    for (i = 0; i < count; i++) colors[k * count + i] = (short)pl->c[k * pl->n + start + i];
  return 0;
}

int PixmPaletteSetColors(int palette, short count, short *colors)
{
  Palette *pl = h_get(palette, K_PALETTE);
  unsigned short *c;
  if (!pl) return PIXERR_HANDLE;
  if (count < 0 || !(c = malloc(count * 6 + 1))) return count < 0 ? PIXERR_PARAM : PIXERR_NOMEM;
  memcpy(c, colors, count * 6);
  free(pl->c); pl->c = c; pl->n = count;
  return 0;
}

/* TIFF planar 16-bit (n reds, n greens, n blues) <-> bytes R,G,B per colour */
int PixmPaletteConvertFromTiff(int colorCount, short *tiff, unsigned char *rgb)
{
  int i, k;
  for (i = 0; i < colorCount; i++)
    for (k = 0; k < 3; k++) rgb[3 * i + k] = (unsigned char)((unsigned short)tiff[k * colorCount + i] >> 8);
  return 0;
}

int PixmPaletteConvertToTiff(int colorCount, unsigned char *rgb, short *tiff)
{
  int i, k;
  for (i = 0; i < colorCount; i++)
    for (k = 0; k < 3; k++) tiff[k * colorCount + i] = (short)(rgb[3 * i + k] * 257);
  return 0;
}

/* ---- geometry ---- */
typedef struct {
  int w, h, ow, oh;            /* page size, size after orientation */
  int turns, mirror;
  int64_t sxn, sxd, syn, syd;  /* scale = n / d */
  int ox, oy;
} Geo;

static int geo_init(Geo *g, Page *p, Tags *s)
{
  int o = tag_get(s, 274, 1), sx = tag_get(s, 4096, 0x00010001), sy = tag_get(s, 4097, 0x00010001);
  g->w = tag_get(&p->t, 256, 0); g->h = tag_get(&p->t, 257, 0);
  g->turns = (o - 1) % 4; g->mirror = o > 4;
  g->ow = g->turns % 2 ? g->h : g->w; g->oh = g->turns % 2 ? g->w : g->h;
  g->sxn = sx & 0xFFFF; g->sxd = (sx >> 16) & 0xFFFF; g->syn = sy & 0xFFFF; g->syd = (sy >> 16) & 0xFFFF;
  g->ox = tag_get(s, 286, 0); g->oy = tag_get(s, 287, 0);
  return (o < 1 || o > 8 || !g->sxn || !g->sxd || !g->syn || !g->syd) ? PIXERR_PARAM : 0;
}

/* oriented pixel (i, j) -> page pixel (x, y) */
static void geo_pixel(const Geo *g, int i, int j, int *x, int *y)
{
  if (g->mirror) i = g->ow - 1 - i;
  switch (g->turns) {
    case 0: *x = i; *y = j; break;
    case 1: *x = j; *y = g->h - 1 - i; break;
    case 2: *x = g->w - 1 - i; *y = g->h - 1 - j; break;
    default: *x = g->w - 1 - j; *y = i; break;
  }
}

static int64_t fdiv(int64_t a, int64_t b) { return a >= 0 ? a / b : -((-a + b - 1) / b); }
static int rnd(double v) { return (int)(v < 0 ? v - 0.5 : v + 0.5); }

/* ---- rendering ---- */
static unsigned sample(const unsigned char *row, int bps, long idx)
{
  long bit;
  if (bps == 8) return row[idx];
  if (bps == 16) return row[2 * idx + 1];            /* high byte of a little-endian sample */
  bit = idx * bps;
  return (row[bit >> 3] >> (8 - bps - (bit & 7))) & ((1 << bps) - 1);
}

/* colour of page pixel (x, y) into c[3]; returns the palette index of palette pages, else -1 */
static int fetch(Page *p, int bps, int spp, int pho, size_t stride, int x, int y, int c[3])
{
  const unsigned char *row = p->data + stride * y;
  int v, g, max = bps >= 8 ? 255 : (1 << bps) - 1;
  if (spp >= 3) {
    int rgb = pho == 2 || pho == 64;
    c[0] = sample(row, bps, (long)x * spp + (rgb ? 0 : 2));
    c[1] = sample(row, bps, (long)x * spp + 1);
    c[2] = sample(row, bps, (long)x * spp + (rgb ? 2 : 0));
    if (max != 255) { c[0] = c[0] * 255 / max; c[1] = c[1] * 255 / max; c[2] = c[2] * 255 / max; }
    return -1;
  }
  v = sample(row, bps, (long)x * spp);
  if (pho == 3 && v < p->ncol) {
    c[0] = p->cmap[v] >> 8; c[1] = p->cmap[p->ncol + v] >> 8; c[2] = p->cmap[2 * p->ncol + v] >> 8;
    return v;
  }
  g = v * 255 / max;
  c[0] = c[1] = c[2] = pho == 0 ? 255 - g : g;
  return pho == 3 ? v : -1;
}

static int clamp(int v) { return v < 0 ? 0 : v > 255 ? 255 : v; }

static const unsigned char s_bayer[16] = { 0, 8, 2, 10, 12, 4, 14, 6, 3, 11, 1, 9, 15, 7, 13, 5 };

static int render(Page *p, Tags *s, const RECT *r, unsigned char *buf, int bpl, int invert, int fmt)
{
  Geo g;
  int obps = ((fmt >> 24) & 0xFF) + 1, kind = (fmt >> 20) & 0xF, W = r->right - r->left, H = r->bottom - r->top;
  int bps = tag_get(&p->t, 258, 1), spp = tag_get(&p->t, 277, 1), pho = tag_get(&p->t, 262, 0);
  size_t stride = page_stride(p), rows = stride ? p->size / stride : 0;
  int thr = tag_get(s, 0x3200, 0), dither = tag_get(s, 1280, 0), inv = tag_get(s, 1507, 0);
  int flags = tag_get(s, 4100, 0), ovs = tag_get(s, 4148, 0xFFFFFF), bc[6], adjust = 0;
  int copyidx = pho == 3 && kind == 2 && obps >= bps, smooth, X, Y, k, rc;
  int *ci;

  if (!((obps == 1 && kind == 0) || ((obps == 4 || obps == 8) && (kind == 0 || kind == 2))
        || (obps == 8 && (kind == 3 || kind == 6)))) return PIXERR_FORMAT;
  if ((rc = geo_init(&g, p, s))) return rc;
  if (W <= 0 || H <= 0) return 0;
  for (k = 0; k < 6; k++) adjust |= (bc[k] = tag_get(s, 1488 + k, 128)) != 128;
  smooth = !copyidx && (flags & (spp >= 3 ? 0x10 : pho == 3 ? (bps <= 4 ? 0x80 : 0x100)
                                 : bps == 1 ? (obps > 1 ? 4 : 0) : bps <= 4 ? 0x20 : 0x40));
  /* per output column: oriented pixel range [ci[2X], ci[2X+1]) and per row likewise */
  if (!(ci = malloc(sizeof(int) * 2 * (W + H)))) return PIXERR_NOMEM;
  for (X = 0; X < W + H; X++) {
    int64_t c = X < W ? (int64_t)r->left + X : (int64_t)r->top + (X - W);
    int64_t n = X < W ? g.sxn : g.syn, d = X < W ? g.sxd : g.syd, lo, hi;
    if (smooth) { lo = fdiv(c * d, n); hi = fdiv((c + 1) * d, n); if (hi <= lo) hi = lo + 1; }
    else { lo = fdiv((2 * c + 1) * d, 2 * n); hi = lo + 1; }
    ci[2 * X] = lo < -1 ? -1 : lo > 1 << 30 ? 1 << 30 : (int)lo;
    ci[2 * X + 1] = hi < 0 ? 0 : hi > 1 << 30 ? 1 << 30 : (int)hi;
  }
  for (Y = 0; Y < H; Y++) {
    unsigned char *out = buf + (int64_t)bpl * Y;
    int j0 = ci[2 * (W + Y)], j1 = ci[2 * (W + Y) + 1];
    if (obps == 1 || obps == 4) memset(out, 0, ((int64_t)W * obps + 7) / 8);
    for (X = 0; X < W; X++) {
      int i0 = ci[2 * X], i1 = ci[2 * X + 1], i, j, x, y, n = 0, idx = -1, c[3], sum[3] = { 0, 0, 0 }, gray, v;
      for (j = j0; j < j1; j++)
        for (i = i0; i < i1; i++) {
          if (i < 0 || j < 0 || i >= g.ow || j >= g.oh) continue;
          geo_pixel(&g, i, j, &x, &y);
          if ((size_t)y >= rows) continue;
          idx = fetch(p, bps, spp, pho, stride, x, y, c);
          sum[0] += c[0]; sum[1] += c[1]; sum[2] += c[2]; n++;
        }
      if (n) {
        for (k = 0; k < 3; k++) {
          v = sum[k] / n;
          if (adjust) v = clamp((v - 128) * bc[k] / 128 + 128 + bc[3 + k] - 128);
          c[k] = inv ? 255 - v : v;
        }
      } else {
        c[0] = ovs & 0xFF; c[1] = (ovs >> 8) & 0xFF; c[2] = (ovs >> 16) & 0xFF;
        idx = -1;
      }
      gray = (77 * c[0] + 150 * c[1] + 29 * c[2]) >> 8;
      if (obps == 1) {
        int black = thr || !dither ? gray < 128 : gray < s_bayer[(Y & 3) * 4 + (X & 3)] * 16 + 8;
        if (black != !!invert) out[X >> 3] |= 0x80 >> (X & 7);
      } else if (kind == 0 || kind == 2) {
        v = copyidx && idx >= 0 && n == 1 ? idx : (invert ? 255 - gray : gray) >> (8 - obps);
        if (obps == 8) out[X] = (unsigned char)v;
        else out[X >> 1] |= (unsigned char)(X & 1 ? v & 15 : (v & 15) << 4);
      } else {
        unsigned char *o = out + X * (kind == 3 ? 3 : 4);
        for (k = 0; k < 3; k++) {
          v = c[fmt & 0x100 ? k : 2 - k];
          o[k] = (unsigned char)(invert ? 255 - v : v);
        }
        if (kind != 3) o[3] = 255;
      }
    }
  }
  free(ci);
  return 0;
}

/* rect (a RECT pointer, or 0 for the whole page) is in output space; output in the format code: bits per sample - 1 in bits 24..31, kind in bits
   20..23 (0 grey, 2 palette index, 3 RGB, 6 RGBA), stored B,G,R(,A=255) in memory, or R,G,B(,A=255)
   with the flag 0x100. */
int PixmRectGetEx(int64_t page, int64_t settings, int index, int64_t rect, unsigned char *buffer,
                  int iBpl, int invertion, int format)
{
  Page *p = h_get(page, K_PAGE);
  Tags *s = h_get(settings, K_SETTINGS);
  RECT r;
  Geo g;
  int rc;
  (void)index;
  if (!p || !s) return PIXERR_HANDLE;
  if (!buffer) return PIXERR_PARAM;
  if (rect) r = *(RECT *)(intptr_t)rect;
  else {
    if ((rc = geo_init(&g, p, s))) return rc;
    r.left = r.top = 0;
    r.right = rnd((double)g.ow * g.sxn / g.sxd); r.bottom = rnd((double)g.oh * g.syn / g.syd);
  }
  return render(p, s, &r, buffer, iBpl, invertion, format);
}

static int transform(int64_t page, int64_t settings, RECT *rect, POINT *pts, int n, int toClient)
{
  Page *p = h_get(page, K_PAGE);
  Tags *s = h_get(settings, K_SETTINGS);
  Geo g;
  int i, rc, dx = rect ? rect->left : 0, dy = rect ? rect->top : 0;
  if (!p || !s) return PIXERR_HANDLE;
  if ((rc = geo_init(&g, p, s))) return rc;
  for (i = 0; i < n; i++) {
    double u = pts[i].x, v = pts[i].y, t;
    if (toClient) {
      switch (g.turns) {
        case 1: t = u; u = g.h - v; v = t; break;
        case 2: u = g.w - u; v = g.h - v; break;
        case 3: t = u; u = v; v = g.w - t; break;
      }
      if (g.mirror) u = g.ow - u;
      pts[i].x = rnd(u * g.sxn / g.sxd) - g.ox + dx;
      pts[i].y = rnd(v * g.syn / g.syd) - g.oy + dy;
    } else {
      u = (u - dx + g.ox) * g.sxd / g.sxn;
      v = (v - dy + g.oy) * g.syd / g.syn;
      if (g.mirror) u = g.ow - u;
      switch (g.turns) {
        case 1: t = u; u = v; v = g.h - t; break;
        case 2: u = g.w - u; v = g.h - v; break;
        case 3: t = u; u = g.w - v; v = t; break;
      }
      pts[i].x = rnd(u); pts[i].y = rnd(v);
    }
  }
  return 0;
}

int PixmTransPage2Client(int64_t hWnd, int64_t hDC, int64_t page, int64_t settings, int index,
                         RECT *rect, int options, POINT *pts, int n)
{
  (void)hWnd; (void)hDC; (void)index; (void)options;
  return transform(page, settings, rect, pts, n, 1);
}

int PixmTransClient2Page(int64_t hWnd, int64_t hDC, int64_t page, int64_t settings, int index,
                         RECT *rect, int options, POINT *pts, int n)
{
  (void)hWnd; (void)hDC; (void)index; (void)options;
  return transform(page, settings, rect, pts, n, 0);
}

/* hDC is the GpGraphics of libgdiplus (Mono's GetHdc). The part of rectDest inside rectClip is painted in device pixels (the
   world transform is set aside while drawing; the graphics clip still applies). */
int PixmRectPaint(int64_t hWnd, int64_t hDC, int64_t page, int64_t settings, int index, RECT *rectDest,
                  RECT *rectClip, signed char *buffer, int bufferSize, int options, int rop, int64_t callbackDesc)
{
  void *gr = (void *)(intptr_t)hDC, *bmp = NULL, *dc;
  Tags *s = h_get(settings, K_SETTINGS);
  RECT a, r;
  unsigned state;
  unsigned char *px;
  int w, h, rc, released;
  (void)hWnd; (void)index; (void)buffer; (void)bufferSize; (void)options; (void)rop; (void)callbackDesc;
  if (!h_get(page, K_PAGE) || !s) return PIXERR_HANDLE;
  if (!gr || !rectDest) return PIXERR_PARAM;
  a = *rectDest;
  if (rectClip) {
    if (rectClip->left > a.left) a.left = rectClip->left;
    if (rectClip->top > a.top) a.top = rectClip->top;
    if (rectClip->right < a.right) a.right = rectClip->right;
    if (rectClip->bottom < a.bottom) a.bottom = rectClip->bottom;
  }
  w = a.right - a.left; h = a.bottom - a.top;
  if (w <= 0 || h <= 0) return 0;
  if (!(px = malloc((size_t)w * h * 4))) return PIXERR_NOMEM;
  r.left = a.left - rectDest->left + tag_get(s, 286, 0); r.top = a.top - rectDest->top + tag_get(s, 287, 0);
  r.right = r.left + w; r.bottom = r.top + h;
  rc = render(h_get(page, K_PAGE), s, &r, px, w * 4, 0, 0x7600000);
  if (!rc && GdipCreateBitmapFromScan0(w, h, w * 4, 0x26200A /* 32bppARGB */, px, &bmp)) rc = PIXERR_PARAM;
  if (!rc) {
    released = GdipReleaseDC(gr, gr) == 0;   /* libgdiplus refuses drawing while the HDC is out */
    GdipSaveGraphics(gr, &state);
    GdipResetWorldTransform(gr);
    GdipSetInterpolationMode(gr, 5 /* nearest neighbour */);
    if (GdipDrawImageRectI(gr, bmp, a.left, a.top, w, h)) rc = PIXERR_PARAM;
    GdipRestoreGraphics(gr, state);
    if (released) GdipGetDC(gr, &dc);
  }
  if (bmp) GdipDisposeImage(bmp);
  free(px);
  return rc;
}
