/*
 * Stand-in for the native bilevel image engine "pixiplib" (outside code, not part of this project):
 * the exports that ZaldeRix declares with DllImport("pixiplib") (PixIpLib), loaded by Mono as
 * libpixiplib.so, with the two mini drivers that IRI_GetDriver hands out for pixdfltz's
 * PixDrvOpenEntry.
 *
 * Pages are held by small int handles (1..65535); a page keeps one byte a pixel, 1 = black. An ROI
 * page points into the pixels of its parent (and must be freed before it).
 * Real work: pages (info, copy, extract, paste, ROI, crop with white outside), the content
 * rectangle (an all-white page gives the whole page), border cleaning (from each edge, within its
 * limit, the rows or columns more than half black are the border; they are made white),
 * invert, morphology (dilate and erode by 1-pixel passes along the direction bits 1 horizontal,
 * 2 vertical, 4 diagonal, pixels outside the page left out; thinning to a skeleton by
 * Zhang-Suen passes until nothing changes, whatever the amount).
 * Text orientation comes from leptonica's orientation detection.
 * Plain (the page unchanged, success): skew detection (angle 0), character smoothing, halftone,
 * punch hole, line and noise removal; border cleaning's invert check.
 *
 * Drivers (entry functions, messages as pixdfltz passes them: Initialize is 1312 with its
 * parameter in p1, every other message comes with the level it was sent to):
 *   RAS2INLITE  sends the engine page given at Initialize on as 1-bit MinIsBlack raster data
 *               (photometric 1, so 0 = black), with its size and resolution;
 *   INLITE2RAS  receives bilevel raster data (photometric 0 or 1) and at the end of each zone makes
 *               an engine page of it and calls the function in its tag 1503 with
 *               (driver, page handle); the callee owns the page.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <math.h>
#include <leptonica/allheaders.h>
#include "../pixdfltz/pixdfltz.h"

#define MSG_INITIALIZE 1312
#define TAG_ECALLBACK 1503

/* the exported tag calls of the pixdfltz stand-in */
int PixTagGetLong(Drv *h, int id, int index, int useDefault, int *value);
int PixTagGetLongPtr(Drv *h, int id, int index, int useDefault, int64_t *value);
int PixDrvSend(Drv *h, int msg, int64_t p1, int64_t p2);

typedef struct { int left, top, right, bottom; } ImageRECT;
typedef struct { int maxLeft, maxTop, maxRight, maxBottom, invertCheck; } IriBorderParams;

typedef struct {
  int w, h, xdpi, ydpi;
  size_t stride;
  unsigned char *px;
  int roi;                          /* the pixels belong to the parent */
} Page;

#define PX(p, x, y) ((p)->px[(size_t)(y) * (p)->stride + (x)])
#define MAXH 65536
static Page *s_pages[MAXH];
static int s_next = 1;
static pthread_mutex_t s_lock = PTHREAD_MUTEX_INITIALIZER;   /* the table: pages come and go in drivers too */

static Page *get(int h) { return (h > 0 && h < MAXH) ? s_pages[h] : NULL; }

static int put(Page *p)
{
  int i, id = 0;
  pthread_mutex_lock(&s_lock);
  for (i = 0; i < MAXH - 1 && !id; i++, s_next = s_next % (MAXH - 1) + 1)
    if (!s_pages[s_next]) { s_pages[s_next] = p; id = s_next; }
  pthread_mutex_unlock(&s_lock);
  return id;
}

/* a new white page; 0 when it cannot be made */
static int page_new(int w, int h, int xdpi, int ydpi, Page **out)
{
  Page *p;
  int id;
  if (w < 0 || h < 0 || !(p = calloc(1, sizeof(Page)))) return 0;
  p->w = w; p->h = h; p->xdpi = xdpi; p->ydpi = ydpi; p->stride = (size_t)w;
  if (!(p->px = calloc((size_t)w * h + 1, 1)) || !(id = put(p))) { free(p->px); free(p); return 0; }
  if (out) *out = p;
  return id;
}

/* the rectangle clipped to the page; 0 when nothing is left */
static int clip(const Page *p, const ImageRECT *r, ImageRECT *c)
{
  c->left = r->left < 0 ? 0 : r->left;
  c->top = r->top < 0 ? 0 : r->top;
  c->right = r->right > p->w ? p->w : r->right;
  c->bottom = r->bottom > p->h ? p->h : r->bottom;
  return c->right > c->left && c->bottom > c->top;
}

/* ---- pages ---- */
short IRI_GetPageInfo(int hPage, int *width, int *height, int *xDpi, int *yDpi)
{
  Page *p = get(hPage);
  if (!p) return -1;
  if (width) *width = p->w;
  if (height) *height = p->h;
  if (xDpi) *xDpi = p->xdpi;
  if (yDpi) *yDpi = p->ydpi;
  return 0;
}

void IRI_FreePage(int hPage)
{
  Page *p;
  pthread_mutex_lock(&s_lock);
  if ((p = get(hPage))) s_pages[hPage] = NULL;
  pthread_mutex_unlock(&s_lock);
  if (!p) return;
  if (!p->roi) free(p->px);
  free(p);
}

/* a new page holding the rectangle, which may reach outside the page (white there) */
int IRI_CropPage(int hPage, ImageRECT *rect)
{
  Page *p = get(hPage), *n;
  ImageRECT c;
  int id, x, y;
  if (!p || !rect || rect->right <= rect->left || rect->bottom <= rect->top) return 0;
  if (!(id = page_new(rect->right - rect->left, rect->bottom - rect->top, p->xdpi, p->ydpi, &n))) return 0;
  if (clip(p, rect, &c))
    for (y = c.top; y < c.bottom; y++)
      for (x = c.left; x < c.right; x++) PX(n, x - rect->left, y - rect->top) = PX(p, x, y);
  return id;
}

int IRI_ExtractArea(int hPage, ImageRECT *rect) { return IRI_CropPage(hPage, rect); }

int IRI_CopyPage(int hPage)
{
  Page *p = get(hPage);
  ImageRECT all = { 0, 0, p ? p->w : 0, p ? p->h : 0 };
  return p ? IRI_CropPage(hPage, &all) : 0;
}

short IRI_PasteArea(int hTarget, int hSource, int x, int y)
{
  Page *t = get(hTarget), *s = get(hSource);
  int i, j;
  if (!t || !s) return -1;
  for (j = 0; j < s->h; j++)
    for (i = 0; i < s->w; i++)
      if (x + i >= 0 && x + i < t->w && y + j >= 0 && y + j < t->h) PX(t, x + i, y + j) = PX(s, i, j);
  return 0;
}

int IRI_CreateROI(int hPage, ImageRECT *rect)
{
  Page *p = get(hPage), *r;
  ImageRECT c;
  int id;
  if (!p || !rect || !clip(p, rect, &c) || !(r = calloc(1, sizeof(Page)))) return 0;
  r->w = c.right - c.left; r->h = c.bottom - c.top; r->xdpi = p->xdpi; r->ydpi = p->ydpi;
  r->stride = p->stride; r->px = &PX(p, c.left, c.top); r->roi = 1;
  if (!(id = put(r))) free(r);
  return id;
}

/* ---- analysis ---- */
short IRI_GetContentRect(int hPage, ImageRECT *rect)
{
  Page *p = get(hPage);
  int x, y;
  if (!p || !rect) return -1;
  rect->left = p->w; rect->top = p->h; rect->right = rect->bottom = 0;
  for (y = 0; y < p->h; y++)
    for (x = 0; x < p->w; x++)
      if (PX(p, x, y)) {
        if (x < rect->left) rect->left = x;
        if (x >= rect->right) rect->right = x + 1;
        if (y < rect->top) rect->top = y;
        rect->bottom = y + 1;
      }
  if (rect->right == 0) { rect->left = rect->top = 0; rect->right = p->w; rect->bottom = p->h; }
  return 0;
}

/* the black pixels of a row (horz) or column between from and to */
static int black_count(Page *p, int horz, int at, int from, int to)
{
  int n = 0, i;
  for (i = from; i < to; i++) n += horz ? PX(p, i, at) : PX(p, at, i);
  return n;
}

short IRI_CleanBorders(int hPage, IriBorderParams *params, ImageRECT *inside)
{
  Page *p = get(hPage);
  int l, t, r, b, x, y, lim;
  if (!p || !params || !inside) return -1;
  lim = params->maxTop > 0 && params->maxTop < p->h ? params->maxTop : p->h;
  for (t = 0; t < lim && black_count(p, 1, t, 0, p->w) * 2 > p->w; t++) ;
  lim = params->maxBottom > 0 && params->maxBottom < p->h - t ? p->h - params->maxBottom : t;
  for (b = p->h; b > lim && black_count(p, 1, b - 1, 0, p->w) * 2 > p->w; b--) ;
  lim = params->maxLeft > 0 && params->maxLeft < p->w ? params->maxLeft : p->w;
  for (l = 0; l < lim && black_count(p, 0, l, t, b) * 2 > b - t; l++) ;
  lim = params->maxRight > 0 && params->maxRight < p->w - l ? p->w - params->maxRight : l;
  for (r = p->w; r > lim && black_count(p, 0, r - 1, t, b) * 2 > b - t; r--) ;
  for (y = 0; y < p->h; y++)
    for (x = 0; x < p->w; x++)
      if (x < l || x >= r || y < t || y >= b) PX(p, x, y) = 0;
  inside->left = l; inside->top = t; inside->right = r; inside->bottom = b;
  return 0;
}

short IRI_DetectSkew(int hPage, int direction, int features, int quality, int areaPercent, double *angle)
{
  (void)direction; (void)features; (void)quality; (void)areaPercent;
  if (!get(hPage) || !angle) return -1;
  *angle = 0.0;
  return 0;
}

/* how the text lies (1 upright, 2 turned a quarter clockwise, 3 upside down, 4 turned a quarter
 * counter-clockwise), read by leptonica from the ascenders and descenders; mode 1 looks only for
 * quarter turns, 2 only for upside down, 0 for both; 1 when leptonica is not sure */
short IRI_DetectOrientation(int hPage, int mode, int *orientation)
{
  Page *p = get(hPage);
  PIX *pix;
  l_float32 up = 0, left = 0;
  l_int32 found = L_TEXT_ORIENT_UNKNOWN, x, y;
  static const int codes[] = { 1, 1, 4, 3, 2 };   /* by leptonica's L_TEXT_ORIENT_* */
  if (!p || !orientation || !(pix = pixCreate(p->w, p->h, 1))) return -1;
  for (y = 0; y < p->h; y++)
    for (x = 0; x < p->w; x++)
      if (PX(p, x, y)) pixSetPixel(pix, x, y, 1);
  if (pixOrientDetect(pix, &up, &left, 0, 0) == 0) {
    if (mode == 0) makeOrientDecision(up, left, 0, 0, &found, 0);
    /* one question only: leptonica's own least confidence (8) is enough */
    else if (mode == 1 && fabsf(left) >= 8) found = left > 0 ? L_TEXT_ORIENT_LEFT : L_TEXT_ORIENT_RIGHT;
    else if (mode == 2 && up <= -8) found = L_TEXT_ORIENT_DOWN;
  }
  pixDestroy(&pix);
  *orientation = codes[found];
  return 0;
}

/* ---- filters ---- */
short IRI_ImageInvert(int hPage)
{
  Page *p = get(hPage);
  int x, y;
  if (!p) return -1;
  for (y = 0; y < p->h; y++)
    for (x = 0; x < p->w; x++) PX(p, x, y) ^= 1;
  return 0;
}

/* one Zhang-Suen sub-pass; the number of pixels it took away */
static int thin_pass(Page *p, unsigned char *old, int step)
{
  int x, y, k, n = 0;
  static const int dx[8] = { 0, 1, 1, 1, 0, -1, -1, -1 }, dy[8] = { -1, -1, 0, 1, 1, 1, 0, -1 };
  for (y = 0; y < p->h; y++) memcpy(old + (size_t)y * p->w, &PX(p, 0, y), p->w);
  for (y = 0; y < p->h; y++)
    for (x = 0; x < p->w; x++) {
      int v[8], b = 0, a = 0;
      if (!old[(size_t)y * p->w + x]) continue;
      for (k = 0; k < 8; k++) {
        int nx = x + dx[k], ny = y + dy[k];
        v[k] = nx >= 0 && ny >= 0 && nx < p->w && ny < p->h && old[(size_t)ny * p->w + nx];
        b += v[k];
      }
      for (k = 0; k < 8; k++) a += !v[k] && v[(k + 1) % 8];
      if (b < 2 || b > 6 || a != 1) continue;
      if (step == 0 ? (v[0] && v[2] && v[4]) || (v[2] && v[4] && v[6])
                    : (v[0] && v[2] && v[6]) || (v[0] && v[4] && v[6])) continue;
      PX(p, x, y) = 0;
      n++;
    }
  return n;
}

short IRI_ImageMorphology(int hPage, int operation, int amount, int direction)
{
  Page *p = get(hPage);
  unsigned char *old;
  int x, y, k, pass, dil = operation == 1;
  static const int dx[8] = { -1, 1, 0, 0, -1, 1, -1, 1 }, dy[8] = { 0, 0, -1, 1, -1, -1, 1, 1 };
  if (!p || (operation != 1 && operation != 2 && operation != 4)) return -1;
  if (!(old = malloc((size_t)p->w * p->h + 1))) return -1;
  if (operation == 4) {
    while (thin_pass(p, old, 0) + thin_pass(p, old, 1)) ;
    free(old);
    return 0;
  }
  for (pass = 0; pass < amount; pass++) {
    for (y = 0; y < p->h; y++) memcpy(old + (size_t)y * p->w, &PX(p, 0, y), p->w);
    for (y = 0; y < p->h; y++)
      for (x = 0; x < p->w; x++)
        for (k = 0; k < 8; k++) {
          int nx = x + dx[k], ny = y + dy[k];
          if (!(direction & (k < 2 ? 1 : k < 4 ? 2 : 4)) || nx < 0 || ny < 0 || nx >= p->w || ny >= p->h) continue;
          if (old[(size_t)ny * p->w + nx] == dil) { PX(p, x, y) = (unsigned char)dil; break; }
        }
  }
  free(old);
  return 0;
}

short IRI_SmoothChar(int hPage, int mode) { (void)mode; return get(hPage) ? 0 : -1; }

short IRI_RemoveHalftone(int hPage, int64_t reserved) { (void)reserved; return get(hPage) ? 0 : -1; }

short IRI_RemovePunchHolesEx(int hPage, void *pageEdges, void *holes, int64_t reserved)
{
  (void)pageEdges; (void)holes; (void)reserved;
  return get(hPage) ? 0 : -1;
}

short IRI_CorrectLines(int hPage, int mode, void *horz, void *vert)
{
  (void)mode; (void)horz; (void)vert;
  return get(hPage) ? 0 : -1;
}

short IRI_RemoveNoise(int hPage, int maxWidth, int maxHeight, int minDist, int maxAreaPercent)
{
  (void)maxWidth; (void)maxHeight; (void)minDist; (void)maxAreaPercent;
  return get(hPage) ? 0 : -1;
}

/* ---- drivers ---- */
static Drv *level(int64_t drv) { return (Drv *)(intptr_t)drv; }

/* passes a message on to the linked driver, as the framework does */
static int next_send(Drv *root, int msg, int64_t p1, int64_t p2)
{
  Drv *n = root->next;
  if (!n) return 0;
  return n->root->entry ? n->root->entry((int64_t)(intptr_t)n, msg, p1, p2) : PixDrvSend(n, msg, p1, p2);
}

static int send_tag(Drv *root, int id, int64_t v)
{
  int rc = next_send(root, MSG_SET_LENGTH, id, 1);
  return rc < 0 ? rc : next_send(root, MSG_SET_LONG, id, v);
}

static int ras2inlite(int64_t drv, int msg, int64_t p1, int64_t p2)
{
  Drv *root = level(drv)->root;
  State *s = &root->st;
  PixTiffRaster *r = &s->r;
  Page *p;
  int rc = 0, x, y;
  switch (msg) {
    case MSG_INITIALIZE:
      s->pixm = p1;
      return 0;
    case CMD_START_PAGE:
      if (!(p = get((int)s->pixm))) return PIXERR_PARAM;
      free(r->data);
      memset(r, 0, sizeof(*r));
      r->width = p->w; r->height = p->h; r->bps = r->spp = r->photometric = 1;
      r->xres_n = p->xdpi; r->yres_n = p->ydpi; r->xres_d = r->yres_d = 1;
      r->stride = ((size_t)p->w + 7) / 8;
      if (!(r->data = malloc(r->stride * p->h + 1))) return PIXERR_NOMEM;
      memset(r->data, 0xFF, r->stride * p->h + 1);
      for (y = 0; y < p->h; y++)
        for (x = 0; x < p->w; x++)
          if (PX(p, x, y)) r->data[y * r->stride + x / 8] &= (unsigned char)~(0x80 >> (x % 8));
      break;
    case CMD_FORWARD_TAGS:
      if (!rc) rc = send_tag(root, 256, r->width);
      if (rc >= 0) rc = send_tag(root, 257, r->height);
      if (rc >= 0) rc = send_tag(root, 258, 1);
      if (rc >= 0) rc = send_tag(root, 277, 1);
      if (rc >= 0) rc = send_tag(root, 262, 1);
      if (rc >= 0) rc = send_tag(root, 259, 1);
      if (rc >= 0 && r->xres_n > 0) rc = send_tag(root, 282, r->xres_n);
      if (rc >= 0 && r->yres_n > 0) rc = send_tag(root, 283, r->yres_n);
      if (rc < 0) return rc;
      break;
    case CMD_START_DATA:
      s->pos = 0;
      break;
    case CMD_PUT_DATA: {
      size_t total = r->stride * (size_t)r->height, k = r->stride ? (32000 / r->stride) * r->stride : 0;
      if (s->pos >= total) return 1;
      if (!k) k = r->stride;
      if (k > total - s->pos) k = total - s->pos;
      rc = next_send(root, CMD_PUT_DATA, (int64_t)(intptr_t)(r->data + s->pos), (int64_t)k);
      s->pos += k;
      if (rc < 0) return rc;
      return (rc != 0 || s->pos >= total) ? 1 : 0;
    }
    case CMD_END_PAGE:
      free(r->data);
      r->data = NULL;
      break;
    case CMD_START_STACK: case CMD_START_ZONE: case CMD_END_ZONE: case CMD_END_STACK:
      break;
    default:
      return 0;
  }
  return next_send(root, msg, p1, p2);
}

static int inlite2ras(int64_t drv, int msg, int64_t p1, int64_t p2)
{
  Drv *lvl = level(drv), *root = lvl->root;
  State *s = &root->st;
  PixTiffRaster *r = &s->r;
  switch (msg) {
    case CMD_START_DATA: {
      int v[7] = { 0, 0, 1, 1, 0, 0, 0 }, ids[7] = { 256, 257, 258, 277, 262, 282, 283 }, i;
      for (i = 0; i < 7; i++) PixTagGetLong(lvl, ids[i], 0, 0, &v[i]);
      if (v[2] != 1 || v[3] != 1 || v[4] > 1 || v[0] <= 0) return -4520;
      free(r->data);
      memset(r, 0, sizeof(*r));
      s->size = s->cap = 0;
      r->width = v[0]; r->height = v[1]; r->bps = r->spp = 1; r->photometric = v[4];
      r->xres_n = v[5]; r->yres_n = v[6];
      r->stride = ((size_t)r->width + 7) / 8;
      return 0;
    }
    case CMD_PUT_DATA:
      if (p2 <= 0) return 0;
      if (s->size + (size_t)p2 > s->cap) {
        size_t cap = s->cap * 2 > s->size + (size_t)p2 ? s->cap * 2 : s->size + (size_t)p2 + 65536;
        unsigned char *nd = realloc(r->data, cap);
        if (!nd) return PIXERR_NOMEM;
        r->data = nd; s->cap = cap;
      }
      memcpy(r->data + s->size, (const void *)(intptr_t)p1, (size_t)p2);
      s->size += (size_t)p2;
      return 0;
    case CMD_END_ZONE: {
      int64_t cb = 0;
      int h = r->stride ? (int)(s->size / r->stride) : 0, id, x, y;
      Page *p;
      if (r->height > 0 && r->height < h) h = r->height;
      if (!r->data) return 0;
      id = page_new(r->width, h, r->xres_n, r->yres_n, &p);
      for (y = 0; id && y < h; y++)
        for (x = 0; x < r->width; x++)
          PX(p, x, y) = (unsigned char)(((r->data[y * r->stride + x / 8] >> (7 - x % 8)) & 1) ^ (r->photometric == 1));
      free(r->data);
      r->data = NULL;
      s->size = s->cap = 0;
      if (!id) return PIXERR_NOMEM;
      PixTagGetLongPtr(root, TAG_ECALLBACK, 0, 0, &cb);
      if (cb) ((void (*)(int64_t, int64_t))(intptr_t)cb)((int64_t)(intptr_t)root, id);
      else IRI_FreePage(id);
      return 0;
    }
  }
  return 0;
}

void *IRI_GetDriver(const char *name)
{
  if (name && !strcmp(name, "RAS2INLITE")) return (void *)ras2inlite;
  if (name && !strcmp(name, "INLITE2RAS")) return (void *)inlite2ras;
  return NULL;
}
