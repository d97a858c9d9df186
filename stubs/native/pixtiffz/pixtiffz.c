/*
 * Stand-in for the native file format library "pixtiffz" (outside code, not part of this project):
 * the exports that ZaldeRix declares with DllImport("pixtiffz.dll") (PixTiffn.NativeMethods,
 * PdfNativeMethods' bookmark calls), loaded by Mono as libpixtiffz.so. TIFF only, through libtiff.
 *
 * The format environment lists exactly what this stand-in writes: TIFF pages in black and white
 * (either photometric), 16 and 256 greys, 16 and 256 colours and RGB, uncompressed, CCITT
 * group 3 and 4 (black and white), LZW, Deflate, PackBits, and JPEG (7, greys and RGB), which
 * EnableJpegInTiff hides and shows (as PixCompression.Jpeg). The read list is the same with JPEG.
 *
 * A document keeps its pages in memory: opening reads the whole file (through the caller's I/O
 * function table when one is set, else from disk), pages are decoded on first use, and every
 * change (a page written, inserted, deleted or moved, a page closed after its tags changed, the
 * document closed after its tags or bookmarks changed) writes the whole file again, each page
 * decoded and encoded anew. Page tags are the image attributes (256, 257, 258, 259, 262, 277,
 * 282, 283) and custom tags; the custom tags of a page (annotations among them) are kept in the
 * private TIFF tag 65000, the document's custom tags and its bookmarks in the private tag 65001 of
 * the first page.
 *
 * Handles of environments, documents and pages are small ids (1..65535); tag lists, tags and
 * bookmarks are pointers. The notify callbacks get the document id.
 *
 * Not supported: other file formats; BigTIFF; pages that are neither 1, 4 or 8-bit grey or
 * palette nor 8-bit RGB (they are read as 8-bit RGB through libtiff's RGBA reader); TIFF tags
 * other than the ones above (dropped when the file is written again); resolutions other than
 * dots per inch (centimetres are converted); colour format codes other than -1 (all) in the
 * show/hide calls; share modes; an empty page (inserted and never written) is stored as one
 * white row, its height 0 noted in the private tag.
 */
#include <errno.h>
#include <math.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <tiffio.h>
#include "pixtiffz.h"

#define PIXERR_NOMEM    (-4502)
#define PIXERR_PARAM    (-4503)
#define PIXERR_HANDLE   (-4504)
#define PIXERR_CREATE   (-4508)
#define PIXERR_WRITE    (-4512)
#define PIXERR_TAG      (-4513)
#define PIXERR_OPEN     (-4515)
#define PIXERR_FORMAT   (-4520)
#define PIXERR_READ     (-4546)
#define PIXERR_EMPTY    (-4589)

#define FILETYPE_TIFF   196608
#define TAG_FILENAME    0x900
#define TAG_FILETYPE    0x901
#define TAG_ATTRIBUTES  0x902
#define TAG_BOOKMARK    0x903
#define TAG_RIGHTS      0x90A
#define TIFFTAG_PIXPAGE 65000
#define TIFFTAG_PIXDOC  65001
#define CMP_JPEG        7
#define CMP_PIXJPEG     0x10001

enum { T_BYTE = 1, T_ASCII, T_WORD, T_LONG, T_RATIONAL, T_POINTER };

/* ---- handles ---- */
enum { K_ENV = 1, K_DOC, K_PAGE };
#include "../handles.h"

/* ---- growable byte buffers ---- */
typedef struct { unsigned char *p; size_t n, cap, pos; } Buf;

static int buf_put(Buf *b, const void *src, size_t n)
{
  if (b->n + n > b->cap) {
    size_t cap = b->cap * 2 > b->n + n ? b->cap * 2 : b->n + n + 256;
    unsigned char *np = realloc(b->p, cap);
    if (!np) return PIXERR_NOMEM;
    b->p = np; b->cap = cap;
  }
  if (n) memcpy(b->p + b->n, src, n);
  b->n += n;
  return 0;
}

static int buf_put32(Buf *b, int32_t v) { return buf_put(b, &v, 4); }

static int buf_get(Buf *b, void *dst, size_t n)
{
  if (b->pos + n > b->n) return PIXERR_FORMAT;
  memcpy(dst, b->p + b->pos, n);
  b->pos += n;
  return 0;
}

/* ---- tags and tag lists ---- */
typedef struct PList PList;
typedef struct {
  int id, type, count, flags;
  unsigned char *data;            /* count values and two zero bytes */
  PList *owner;
} PTag;

struct PList { int n, cap; PTag **t; int *dirty; };

static int esize(int type, int flags)
{
  switch (type) {
    case T_BYTE: return 1;
    case T_ASCII: return flags & 16 ? 2 : 1;
    case T_WORD: return 2;
    case T_LONG: return 4;
    case T_RATIONAL: case T_POINTER: return 8;
  }
  return 0;
}

static void touch(PList *l) { if (l && l->dirty) *l->dirty = 1; }

static void tag_free(PTag *t) { if (t) { free(t->data); free(t); } }

static int tag_resize(PTag *t, int count)
{
  size_t es = esize(t->type, t->flags), old = (size_t)t->count * es, now = (size_t)count * es;
  unsigned char *nd;
  if (count < 0) return PIXERR_PARAM;
  if (!(nd = realloc(t->data, now + 2))) return PIXERR_NOMEM;
  if (now > old) memset(nd + old, 0, now - old);
  nd[now] = nd[now + 1] = 0;
  t->data = nd; t->count = count;
  return 0;
}

static PTag *tag_new(int id, int type, int count)
{
  PTag *t;
  if (!esize(type, 0) || count < 0 || !(t = calloc(1, sizeof(PTag)))) return NULL;
  t->id = id; t->type = type;
  if (tag_resize(t, count)) { free(t); return NULL; }
  return t;
}

static PTag *list_find(PList *l, int id)
{
  int i;
  for (i = 0; l && i < l->n; i++) if (l->t[i]->id == id) return l->t[i];
  return NULL;
}

static int list_insert(PList *l, PTag *t)
{
  int i;
  for (i = 0; i < l->n; i++)
    if (l->t[i]->id == t->id) {
      if (l->t[i] != t) tag_free(l->t[i]);
      l->t[i] = t; t->owner = l; touch(l);
      return 0;
    }
  if (l->n == l->cap) {
    PTag **nt = realloc(l->t, sizeof(PTag *) * (l->cap = l->cap * 2 + 8));
    if (!nt) return PIXERR_NOMEM;
    l->t = nt;
  }
  l->t[l->n++] = t; t->owner = l; touch(l);
  return 0;
}

static int list_remove(PList *l, int id)
{
  int i;
  for (i = 0; i < l->n; i++)
    if (l->t[i]->id == id) {
      tag_free(l->t[i]);
      memmove(l->t + i, l->t + i + 1, sizeof(PTag *) * (l->n - i - 1));
      l->n--; touch(l);
      return 0;
    }
  return PIXERR_TAG;
}

static void list_clear(PList *l)
{
  int i;
  for (i = 0; i < l->n; i++) tag_free(l->t[i]);
  free(l->t);
  l->t = NULL; l->n = l->cap = 0;
}

static int list_set(PList *l, int id, int type, int count, const void *data)
{
  PTag *t = tag_new(id, type, count);
  if (!t) return PIXERR_NOMEM;
  if (count) memcpy(t->data, data, (size_t)count * esize(type, 0));
  if (list_insert(l, t)) { tag_free(t); return PIXERR_NOMEM; }
  return 0;
}

static int list_set_long(PList *l, int id, int32_t v) { return list_set(l, id, T_LONG, 1, &v); }

static int list_set_rat(PList *l, int id, int n, int d)
{
  int32_t v[2]; v[0] = n; v[1] = d;
  return list_set(l, id, T_RATIONAL, 1, v);
}

/* first value of a numeric tag (a rational rounded), or def */
static int64_t list_get(PList *l, int id, int64_t def)
{
  PTag *t = list_find(l, id);
  if (!t || t->count < 1) return def;
  switch (t->type) {
    case T_BYTE: return t->data[0];
    case T_WORD: return *(int16_t *)t->data;
    case T_LONG: return *(int32_t *)t->data;
    case T_POINTER: return *(int64_t *)t->data;
    case T_RATIONAL: { int32_t *r = (int32_t *)t->data; return r[1] ? (r[0] + r[1] / 2) / r[1] : def; }
  }
  return def;
}

static int list_get_rat(PList *l, int id, int *n, int *d)
{
  PTag *t = list_find(l, id);
  if (!t || t->count < 1) return 0;
  if (t->type == T_RATIONAL) { *n = ((int32_t *)t->data)[0]; *d = ((int32_t *)t->data)[1]; }
  else { *n = (int)list_get(l, id, 0); *d = 1; }
  return *d != 0;
}

int64_t PixtTagNew(int tagId, int type, int count) { return (int64_t)(intptr_t)tag_new(tagId, type, count); }

int PixtTagSetCount(int64_t tag, int count)
{
  PTag *t = (PTag *)(intptr_t)tag;
  int rc;
  if (!t) return PIXERR_PARAM;
  if (!(rc = tag_resize(t, count))) touch(t->owner);
  return rc;
}

int PixtTagSetData(int64_t tag, int index, int type, int count, void *data)
{
  PTag *t = (PTag *)(intptr_t)tag;
  int rc;
  size_t es;
  if (!t || index < 0 || count < 0 || !esize(type, t->flags) || (count && !data)) return PIXERR_PARAM;
  if (type != t->type) {                          /* the tag takes the type of the new values */
    if ((rc = tag_resize(t, 0))) return rc;
    t->type = type;
  }
  if (index + count > t->count && (rc = tag_resize(t, index + count))) return rc;
  es = esize(t->type, t->flags);
  if (count) memcpy(t->data + (size_t)index * es, data, (size_t)count * es);
  touch(t->owner);
  return 0;
}

int PixtTagGetId(int64_t tag) { PTag *t = (PTag *)(intptr_t)tag; return t ? t->id : PIXERR_PARAM; }
int PixtTagGetType(int64_t tag) { PTag *t = (PTag *)(intptr_t)tag; return t ? t->type : PIXERR_PARAM; }
int PixtTagGetCount(int64_t tag) { PTag *t = (PTag *)(intptr_t)tag; return t ? t->count : PIXERR_PARAM; }
int PixtTagGetFlags(int64_t tag) { PTag *t = (PTag *)(intptr_t)tag; return t ? t->flags : PIXERR_PARAM; }
void *PixtTagGetData(int64_t tag) { PTag *t = (PTag *)(intptr_t)tag; return t ? t->data : NULL; }

int64_t PixtListFind(int64_t list, int tagId) { return (int64_t)(intptr_t)list_find((PList *)(intptr_t)list, tagId); }

int PixtListInsert(int64_t list, int64_t tag)
{
  if (!list || !tag) return PIXERR_PARAM;
  return list_insert((PList *)(intptr_t)list, (PTag *)(intptr_t)tag);
}

int PixtListRemove(int64_t list, int tagId)
{
  if (!list) return PIXERR_PARAM;
  return list_remove((PList *)(intptr_t)list, tagId);
}

int PixtListSize(int64_t list) { return list ? ((PList *)(intptr_t)list)->n : PIXERR_PARAM; }

int64_t PixtListIndex(int64_t list, int index)
{
  PList *l = (PList *)(intptr_t)list;
  return (l && index >= 0 && index < l->n) ? (int64_t)(intptr_t)l->t[index] : 0;
}

/* ---- bookmarks ---- */
typedef struct { int32_t page, mode; double zoom, left, top, right, bottom; } LinkDest;

typedef struct BM {
  uint16_t *title;
  LinkDest dest;
  struct BM **items;
  int n, cap;
  int *dirty;
} BM;

static void bm_clear(BM *b)
{
  int i;
  for (i = 0; i < b->n; i++) { bm_clear(b->items[i]); free(b->items[i]); }
  free(b->items); free(b->title);
  b->items = NULL; b->title = NULL; b->n = b->cap = 0;
}

static BM *bm_add(BM *b)
{
  BM *c;
  if (b->n == b->cap) {
    BM **ni = realloc(b->items, sizeof(BM *) * (b->cap = b->cap * 2 + 4));
    if (!ni) return NULL;
    b->items = ni;
  }
  if (!(c = calloc(1, sizeof(BM)))) return NULL;
  c->dirty = b->dirty;
  b->items[b->n++] = c;
  return c;
}

static size_t u16len(const uint16_t *s) { size_t n = 0; while (s && s[n]) n++; return n; }

int PixBookmarkGetCount(int64_t h, int *count)
{
  BM *b = (BM *)(intptr_t)h;
  if (!b || !count) return PIXERR_PARAM;
  *count = b->n;
  return 0;
}

int PixBookmarkGetItem(int64_t h, int index, int64_t *item)
{
  BM *b = (BM *)(intptr_t)h;
  if (!b || !item || index < 0 || index >= b->n) return PIXERR_PARAM;
  *item = (int64_t)(intptr_t)b->items[index];
  return 0;
}

int PixBookmarkAddItem(int64_t h, int *index)
{
  BM *b = (BM *)(intptr_t)h;
  if (!b || !index) return PIXERR_PARAM;
  if (!bm_add(b)) return PIXERR_NOMEM;
  *index = b->n - 1;
  if (b->dirty) *b->dirty = 1;
  return 0;
}

int PixBookmarkRemoveItems(int64_t h)
{
  BM *b = (BM *)(intptr_t)h;
  uint16_t *title;
  if (!b) return PIXERR_PARAM;
  title = b->title; b->title = NULL;
  bm_clear(b);
  b->title = title;
  if (b->dirty) *b->dirty = 1;
  return 0;
}

int PixBookmarkGetTitle(int64_t h, void **title)
{
  static const uint16_t empty[1] = { 0 };
  BM *b = (BM *)(intptr_t)h;
  if (!b || !title) return PIXERR_PARAM;
  *title = b->title ? (void *)b->title : (void *)empty;
  return 0;
}

int PixBookmarkSetTitle(int64_t h, const uint16_t *title)
{
  BM *b = (BM *)(intptr_t)h;
  size_t n = u16len(title);
  uint16_t *t;
  if (!b) return PIXERR_PARAM;
  if (!(t = malloc((n + 1) * 2))) return PIXERR_NOMEM;
  if (n) memcpy(t, title, n * 2);
  t[n] = 0;
  free(b->title); b->title = t;
  if (b->dirty) *b->dirty = 1;
  return 0;
}

int PixBookmarkGetLinkDestPage(int64_t h, LinkDest *dest)
{
  BM *b = (BM *)(intptr_t)h;
  if (!b || !dest) return PIXERR_PARAM;
  *dest = b->dest;
  return 0;
}

int PixBookmarkSetLinkDestPage(int64_t h, const LinkDest *dest)
{
  BM *b = (BM *)(intptr_t)h;
  if (!b || !dest) return PIXERR_PARAM;
  b->dest = *dest;
  if (b->dirty) *b->dirty = 1;
  return 0;
}

static int bm_save(Buf *o, BM *b)
{
  int i, rc = buf_put32(o, b->n);
  for (i = 0; !rc && i < b->n; i++) {
    BM *c = b->items[i];
    int32_t len = (int32_t)u16len(c->title);
    if (!(rc = buf_put32(o, len)) && !(rc = buf_put(o, c->title, len * 2)) && !(rc = buf_put(o, &c->dest, sizeof(LinkDest))))
      rc = bm_save(o, c);
  }
  return rc;
}

static int bm_load(Buf *in, BM *b, int depth)
{
  int32_t n, i, len;
  int rc;
  if (depth > 64 || (rc = buf_get(in, &n, 4))) return PIXERR_FORMAT;
  for (i = 0; i < n; i++) {
    BM *c = bm_add(b);
    if (!c) return PIXERR_NOMEM;
    if ((rc = buf_get(in, &len, 4)) || len < 0 || (size_t)len * 2 > in->n - in->pos) return PIXERR_FORMAT;
    if (!(c->title = calloc(len + 1, 2))) return PIXERR_NOMEM;
    if ((rc = buf_get(in, c->title, len * 2)) || (rc = buf_get(in, &c->dest, sizeof(LinkDest)))
        || (rc = bm_load(in, c, depth + 1))) return rc;
  }
  return 0;
}

/* ---- custom tag blobs (private TIFF tags): id, type, flags, count, values padded to 4 ---- */
static int blob_put(Buf *o, int id, int type, int flags, int count, const void *data)
{
  static const unsigned char pad[4];
  size_t n = (size_t)count * esize(type, flags);
  int rc;
  if ((rc = buf_put32(o, id)) || (rc = buf_put32(o, type)) || (rc = buf_put32(o, flags)) || (rc = buf_put32(o, count))
      || (rc = buf_put(o, data, n))) return rc;
  return buf_put(o, pad, (4 - n % 4) % 4);
}

static int is_page_attr(int id)
{
  switch (id) { case 256: case 257: case 258: case 259: case 262: case 277: case 279: case 282: case 283: case 296: case 320: return 1; }
  return 0;
}

static int is_doc_attr(int id)
{
  return id == TAG_FILENAME || id == TAG_FILETYPE || id == TAG_ATTRIBUTES || id == TAG_BOOKMARK || id == TAG_RIGHTS;
}

/* reads the records into the list (bookmarks into bm); attribute ids replace what is there */
static int blob_load(const unsigned char *p, size_t n, PList *l, BM *bm)
{
  Buf in;
  memset(&in, 0, sizeof(in));
  in.p = (unsigned char *)p; in.n = n;
  while (in.n - in.pos >= 16) {
    int32_t h[4];
    size_t sz;
    PTag *t;
    buf_get(&in, h, 16);
    if (!esize(h[1], h[2]) || h[3] < 0) return PIXERR_FORMAT;
    sz = (size_t)h[3] * esize(h[1], h[2]);
    if (sz > in.n - in.pos) return PIXERR_FORMAT;
    if (h[0] == TAG_BOOKMARK && bm) {
      Buf sub;
      int rc;
      memset(&sub, 0, sizeof(sub));
      sub.p = in.p + in.pos; sub.n = sz;
      if ((rc = bm_load(&sub, bm, 0))) return rc;
    } else {
      if (!(t = tag_new(h[0], h[1], 0))) return PIXERR_NOMEM;
      t->flags = h[2];
      if (tag_resize(t, h[3]) || list_insert(l, t)) { tag_free(t); return PIXERR_NOMEM; }
      memcpy(t->data, in.p + in.pos, sz);
    }
    in.pos += sz + (4 - sz % 4) % 4;
    if (in.pos > in.n) in.pos = in.n;
  }
  return 0;
}

/* ---- format environment ---- */
typedef struct { int spp, bps, pho; const char *name; int cmp[8]; } CfDef;

static const CfDef s_cf[] = {
  { 1, 1, 0, "Black and white (0 is white)", { 1, 3, 4, 5, 8, 32773 } },
  { 1, 1, 1, "Black and white (0 is black)", { 1, 3, 4, 5, 8, 32773 } },
  { 1, 4, 1, "16 grays", { 1, 5, 8, 32773 } },
  { 1, 8, 1, "256 grays", { 1, 5, CMP_JPEG, 8, 32773 } },
  { 1, 4, 3, "16 colors", { 1, 5, 8, 32773 } },
  { 1, 8, 3, "256 colors", { 1, 5, 8, 32773 } },
  { 3, 8, 2, "True color", { 1, 5, CMP_JPEG, 8, 32773 } },
};
#define NCF ((int)(sizeof(s_cf) / sizeof(s_cf[0])))

static const char *cmp_name(int c)
{
  switch (c) {
    case 1: return "None"; case 3: return "CCITT Group 3"; case 4: return "CCITT Group 4";
    case 5: return "LZW"; case 8: return "Deflate"; case 32773: return "PackBits"; case CMP_JPEG: return "JPEG";
  }
  return "";
}

typedef struct {
  int32_t packaging, features, samplesPerPixel, bitsPerSample, photometric, compression;
  uint16_t packagingName[64], extension[16], colorFormatName[64], compressionName[64];
} FormatEntry;

typedef struct { PList tags; int hiddenJpeg; } Env;

static void to_u16(uint16_t *dst, int n, const char *src)
{
  int i;
  for (i = 0; i < n - 1 && src[i]; i++) dst[i] = (unsigned char)src[i];
  dst[i] = 0;
}

int PixIFEnvNew(int64_t *env)
{
  Env *e = calloc(1, sizeof(Env));
  int id;
  if (!e || !env) { free(e); return PIXERR_NOMEM; }
  /* PDF rendering settings, kept for the callers (PDF itself is not read) */
  if (list_set_long(&e->tags, 0x16D1, 0) || list_set_long(&e->tags, 0x16D2, 200) || list_set_long(&e->tags, 0x16D3, 0)
      || !(id = h_new(K_ENV, e))) { list_clear(&e->tags); free(e); return PIXERR_NOMEM; }
  *env = id;
  return 0;
}

int PixIFEnvFree(int64_t env)
{
  Env *e = h_free(env, K_ENV);
  if (!e) return PIXERR_HANDLE;
  list_clear(&e->tags); free(e);
  return 0;
}

int64_t PixIFEnvTags(int64_t env, int which)
{
  Env *e = h_get(env, K_ENV);
  (void)which;
  return e ? (int64_t)(intptr_t)&e->tags : 0;
}

/* list 0x1600 (write) leaves out hidden combinations, 0x1601 (read) has them all */
int PixIFEnvFormatGet(int64_t env, int list, int index, FormatEntry *entry)
{
  Env *e = h_get(env, K_ENV);
  int i, k, n = 0;
  if (!e) return PIXERR_HANDLE;
  if ((list != 0x1600 && list != 0x1601) || !entry) return PIXERR_PARAM;
  for (i = 0; i < NCF; i++)
    for (k = 0; s_cf[i].cmp[k]; k++) {
      if (list == 0x1600 && s_cf[i].cmp[k] == CMP_JPEG && e->hiddenJpeg) continue;
      if (n++ != index) continue;
      memset(entry, 0, sizeof(*entry));
      entry->packaging = FILETYPE_TIFF;
      entry->features = 0x71;             /* multipage, replace, delete and insert pages */
      entry->samplesPerPixel = s_cf[i].spp;
      entry->bitsPerSample = s_cf[i].bps;
      entry->photometric = s_cf[i].pho;
      entry->compression = s_cf[i].cmp[k];
      to_u16(entry->packagingName, 64, "TIFF");
      to_u16(entry->extension, 16, "tif");
      to_u16(entry->colorFormatName, 64, s_cf[i].name);
      to_u16(entry->compressionName, 64, cmp_name(s_cf[i].cmp[k]));
      return 0;
    }
  return PIXERR_PARAM;
}

/* only JPEG can be hidden; colorFormat -1 stands for all colour formats */
static int env_jpeg(Env *e, int packaging, int colorFormat, int compression)
{
  if (!e) return PIXERR_HANDLE;
  return (packaging == FILETYPE_TIFF && colorFormat == -1 && (compression == CMP_JPEG || compression == CMP_PIXJPEG)) ? 0 : PIXERR_PARAM;
}

int PixIFEnvIsHiddenSaveFormat(int64_t env, int packaging, int colorFormat, int compression)
{
  Env *e = h_get(env, K_ENV);
  return env_jpeg(e, packaging, colorFormat, compression) == 0 && e->hiddenJpeg;
}

int PixIFEnvShowSaveFormat(int64_t env, int packaging, int colorFormat, int compression)
{
  Env *e = h_get(env, K_ENV);
  int rc = env_jpeg(e, packaging, colorFormat, compression);
  if (!rc) e->hiddenJpeg = 0;
  return rc;
}

int PixIFEnvHideSaveFormat(int64_t env, int packaging, int colorFormat, int compression)
{
  Env *e = h_get(env, K_ENV);
  int rc = env_jpeg(e, packaging, colorFormat, compression);
  if (!rc) e->hiddenJpeg = 1;
  return rc;
}

/* ---- libtiff on memory ---- */
static tmsize_t mem_read(thandle_t h, void *p, tmsize_t n)
{
  Buf *b = (Buf *)h;
  size_t k = b->pos < b->n ? b->n - b->pos : 0;
  if ((size_t)n < k) k = (size_t)n;
  memcpy(p, b->p + b->pos, k);
  b->pos += k;
  return (tmsize_t)k;
}

static tmsize_t mem_write(thandle_t h, void *p, tmsize_t n)
{
  Buf *b = (Buf *)h;
  size_t end = b->pos + (size_t)n;
  if (end > b->cap) {
    size_t cap = b->cap * 2 > end ? b->cap * 2 : end + 4096;
    unsigned char *np = realloc(b->p, cap);
    if (!np) return -1;
    b->p = np; b->cap = cap;
  }
  if (b->pos > b->n) memset(b->p + b->n, 0, b->pos - b->n);
  memcpy(b->p + b->pos, p, (size_t)n);
  b->pos = end;
  if (end > b->n) b->n = end;
  return n;
}

static toff_t mem_seek(thandle_t h, toff_t off, int whence)
{
  Buf *b = (Buf *)h;
  int64_t base = whence == SEEK_CUR ? (int64_t)b->pos : whence == SEEK_END ? (int64_t)b->n : 0;
  if (base + (int64_t)off < 0) return (toff_t)-1;
  b->pos = (size_t)(base + (int64_t)off);
  return b->pos;
}

static int mem_close(thandle_t h) { (void)h; return 0; }
static toff_t mem_size(thandle_t h) { return ((Buf *)h)->n; }
static int mem_map(thandle_t h, void **p, toff_t *n) { (void)h; (void)p; (void)n; return 0; }
static void mem_unmap(thandle_t h, void *p, toff_t n) { (void)h; (void)p; (void)n; }

static const TIFFFieldInfo s_fields[] = {
  { TIFFTAG_PIXPAGE, TIFF_VARIABLE2, TIFF_VARIABLE2, TIFF_UNDEFINED, FIELD_CUSTOM, 1, 1, "PixPageTags" },
  { TIFFTAG_PIXDOC, TIFF_VARIABLE2, TIFF_VARIABLE2, TIFF_UNDEFINED, FIELD_CUSTOM, 1, 1, "PixDocumentTags" },
};
static TIFFExtendProc s_parent;
static pthread_once_t s_once = PTHREAD_ONCE_INIT;

static void extender(TIFF *t)
{
  TIFFMergeFieldInfo(t, s_fields, 2);
  if (s_parent) s_parent(t);
}

static void lib_init(void)
{
  s_parent = TIFFSetTagExtender(extender);
}

static TIFF *mem_open(Buf *b, const char *mode)
{
  pthread_once(&s_once, lib_init);
  b->pos = 0;
  return TIFFClientOpen("pixtiffz", mode, (thandle_t)b, mem_read, mem_write, mem_seek, mem_close, mem_size, mem_map, mem_unmap);
}

/* ---- documents ---- */
typedef struct {
  int src;                 /* directory in the document's file data, or -1 */
  int loaded, empty;
  PixTiffRaster r;         /* attributes; data and colormap once loaded */
  PList tags;
} Page;

typedef struct {
  int16_t version;
  void *create, *unlink, *open, *close, *write, *read, *seek, *getBlock, *mkDir, *findFirst, *findNext, *findClose;
} PixIOStruct;

typedef int64_t (*io_open_fn)(const uint16_t *, uint32_t, int32_t, int32_t, int32_t);
typedef int32_t (*io_close_fn)(int64_t);
typedef int32_t (*io_rw_fn)(int64_t, void *, int32_t);

typedef struct { void (*move)(int, int, int, int); void (*del)(int, int, int); void (*ins)(int, int); } Notify;

typedef struct {
  int id, opened, dirty;
  PList tags;
  Buf src;                 /* the file as read at open */
  TIFF *srct;
  Page **pages;
  int n, cap;
  PixIOStruct io;
  Notify nt;
  BM bm;
} Doc;

typedef struct { Doc *d; Page *p; } PageRef;

static int to_rat(float v, int *n, int *d)
{
  if (v <= 0 || v > 1e6) { *n = 0; *d = 1; return 0; }
  if (fabs(v - floor(v + 0.5)) < 1e-3) { *n = (int)floor(v + 0.5); *d = 1; }
  else { *n = (int)floor(v * 100 + 0.5); *d = 100; }
  return 1;
}

static void page_free(Page *p)
{
  if (!p) return;
  free(p->r.data); free(p->r.colormap);
  list_clear(&p->tags);
  free(p);
}

static size_t stride_of(const PixTiffRaster *r) { return ((size_t)r->width * r->bps * r->spp + 7) / 8; }

/* the page attributes as tags */
static int page_attr_tags(Page *p)
{
  PixTiffRaster *r = &p->r;
  int rc = list_set_long(&p->tags, 256, r->width);
  if (!rc) rc = list_set_long(&p->tags, 257, r->height);
  if (!rc) rc = list_set_long(&p->tags, 258, r->bps);
  if (!rc) rc = list_set_long(&p->tags, 259, r->compression);
  if (!rc) rc = list_set_long(&p->tags, 262, r->photometric);
  if (!rc) rc = list_set_long(&p->tags, 277, r->spp);
  if (!rc && r->xres_n > 0) rc = list_set_rat(&p->tags, 282, r->xres_n, r->xres_d);
  if (!rc && r->yres_n > 0) rc = list_set_rat(&p->tags, 283, r->yres_n, r->yres_d);
  return rc;
}

static int simple_format(TIFF *t, int bps, int spp, int pho)
{
  uint16_t planar = 1, fmt = 1;
  TIFFGetFieldDefaulted(t, TIFFTAG_PLANARCONFIG, &planar);
  TIFFGetFieldDefaulted(t, TIFFTAG_SAMPLEFORMAT, &fmt);
  if (TIFFIsTiled(t) || fmt != 1 || (spp > 1 && planar != 1)) return 0;
  return (spp == 1 && (bps == 1 || bps == 4 || bps == 8) && (pho == 0 || pho == 1 || pho == 3))
         || (spp == 3 && bps == 8 && pho == 2);
}

/* attributes of the current directory, as the page will be delivered */
static void dir_info(TIFF *t, PixTiffRaster *r)
{
  uint32_t w = 0, h = 0;
  uint16_t bps = 1, spp = 1, pho = 1, cmp = 1, unit = 2;
  float xr = 0, yr = 0;
  memset(r, 0, sizeof(*r));
  TIFFGetField(t, TIFFTAG_IMAGEWIDTH, &w);
  TIFFGetField(t, TIFFTAG_IMAGELENGTH, &h);
  TIFFGetFieldDefaulted(t, TIFFTAG_BITSPERSAMPLE, &bps);
  TIFFGetFieldDefaulted(t, TIFFTAG_SAMPLESPERPIXEL, &spp);
  TIFFGetFieldDefaulted(t, TIFFTAG_COMPRESSION, &cmp);
  if (!TIFFGetField(t, TIFFTAG_PHOTOMETRIC, &pho)) pho = spp >= 3 ? 2 : 1;
  TIFFGetFieldDefaulted(t, TIFFTAG_RESOLUTIONUNIT, &unit);
  TIFFGetField(t, TIFFTAG_XRESOLUTION, &xr);
  TIFFGetField(t, TIFFTAG_YRESOLUTION, &yr);
  if (unit == 3) { xr *= 2.54f; yr *= 2.54f; }
  r->width = (int)w; r->height = (int)h; r->compression = cmp;
  {
    uint64_t *sizes;
    uint32_t k, ns = TIFFIsTiled(t) ? TIFFNumberOfTiles(t) : TIFFNumberOfStrips(t);
    if (TIFFGetField(t, TIFFIsTiled(t) ? TIFFTAG_TILEBYTECOUNTS : TIFFTAG_STRIPBYTECOUNTS, &sizes))
      for (k = 0; k < ns; k++) r->stored += (int64_t)sizes[k];
  }
  if (simple_format(t, bps, spp, pho)) { r->bps = bps; r->spp = spp; r->photometric = pho; }
  else { r->bps = 8; r->spp = 3; r->photometric = 2; }
  to_rat(xr, &r->xres_n, &r->xres_d);
  to_rat(yr, &r->yres_n, &r->yres_d);
  r->stride = stride_of(r);
}

static int dir_decode(TIFF *t, PixTiffRaster *r)
{
  uint16_t bps = 1, spp = 1, pho = 1;
  uint32_t y;
  TIFFGetFieldDefaulted(t, TIFFTAG_BITSPERSAMPLE, &bps);
  TIFFGetFieldDefaulted(t, TIFFTAG_SAMPLESPERPIXEL, &spp);
  if (!TIFFGetField(t, TIFFTAG_PHOTOMETRIC, &pho)) pho = spp >= 3 ? 2 : 1;
  if (!(r->data = malloc(r->stride * (size_t)r->height + 1))) return PIXERR_NOMEM;
  if (simple_format(t, bps, spp, pho)) {
    for (y = 0; y < (uint32_t)r->height; y++)
      if (TIFFReadScanline(t, r->data + r->stride * y, y, 0) < 0) return PIXERR_READ;
    if (pho == 3) {
      uint16_t *cr, *cg, *cb;
      int n = 1 << bps;
      if (!TIFFGetField(t, TIFFTAG_COLORMAP, &cr, &cg, &cb)) return PIXERR_FORMAT;
      if (!(r->colormap = malloc((size_t)n * 6))) return PIXERR_NOMEM;
      memcpy(r->colormap, cr, n * 2); memcpy(r->colormap + n, cg, n * 2); memcpy(r->colormap + 2 * n, cb, n * 2);
      r->ncolors = n;
    }
  } else {
    size_t i, np = (size_t)r->width * r->height;
    uint32_t *px = _TIFFmalloc((tmsize_t)(np * 4 + 4));
    if (!px) return PIXERR_NOMEM;
    if (!TIFFReadRGBAImageOriented(t, r->width, r->height, px, ORIENTATION_TOPLEFT, 0)) { _TIFFfree(px); return PIXERR_READ; }
    for (i = 0; i < np; i++) {
      r->data[3 * i] = TIFFGetR(px[i]); r->data[3 * i + 1] = TIFFGetG(px[i]); r->data[3 * i + 2] = TIFFGetB(px[i]);
    }
    _TIFFfree(px);
  }
  return 0;
}

/* page from directory i of the document's file: attributes and custom tags */
static int page_from_dir(Doc *d, int i, Page **out)
{
  Page *p = calloc(1, sizeof(Page));
  uint32_t n = 0;
  void *blob = NULL;
  int rc;
  if (!p) return PIXERR_NOMEM;
  if (!TIFFSetDirectory(d->srct, (tdir_t)i)) { free(p); return PIXERR_FORMAT; }
  p->src = i;
  dir_info(d->srct, &p->r);
  rc = page_attr_tags(p);
  if (!rc && TIFFGetField(d->srct, TIFFTAG_PIXPAGE, &n, &blob) && blob) rc = blob_load(blob, n, &p->tags, NULL);
  if (!rc && i == 0 && TIFFGetField(d->srct, TIFFTAG_PIXDOC, &n, &blob) && blob) rc = blob_load(blob, n, &d->tags, &d->bm);
  if (!rc && list_get(&p->tags, 257, 1) == 0) { p->empty = 1; p->r.height = 0; }
  p->tags.dirty = &d->dirty;
  if (rc) { page_free(p); return rc; }
  *out = p;
  return 0;
}

static int page_load(Doc *d, Page *p)
{
  int rc;
  if (p->loaded) return 0;
  if (p->empty || p->src < 0) {             /* an empty page: white rows of its tag size */
    PixTiffRaster *r = &p->r;
    r->width = (int)list_get(&p->tags, 256, 0); r->height = (int)list_get(&p->tags, 257, 0);
    r->bps = r->spp = 1; r->photometric = 0; r->compression = 1;
    if (r->width < 0) r->width = 0;
    if (r->height < 0) r->height = 0;
    r->stride = stride_of(r);
    free(r->data);
    if (!(r->data = calloc(r->stride * (size_t)r->height + 1, 1))) return PIXERR_NOMEM;
    p->loaded = 1;
    return 0;
  }
  if (!d->srct || !TIFFSetDirectory(d->srct, (tdir_t)p->src)) return PIXERR_FORMAT;
  if ((rc = dir_decode(d->srct, &p->r))) { free(p->r.data); free(p->r.colormap); p->r.data = NULL; p->r.colormap = NULL; return rc; }
  p->loaded = 1;
  return 0;
}

/* ---- file I/O: through the caller's function table, else the file system ---- */
static uint16_t *utf16(const char *s)
{
  size_t n = strlen(s), i = 0, k = 0;
  uint16_t *o = malloc((n + 1) * 2);
  if (!o) return NULL;
  while (i < n) {
    unsigned c = (unsigned char)s[i], cp, extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
    cp = extra == 3 ? c & 7 : extra == 2 ? c & 15 : extra == 1 ? c & 31 : c;
    for (i++; extra && i < n; extra--, i++) cp = (cp << 6) | ((unsigned char)s[i] & 63);
    if (cp >= 0x10000) { cp -= 0x10000; o[k++] = (uint16_t)(0xD800 + (cp >> 10)); o[k++] = (uint16_t)(0xDC00 + (cp & 0x3FF)); }
    else o[k++] = (uint16_t)cp;
  }
  o[k] = 0;
  return o;
}

static const char *doc_name(Doc *d)
{
  PTag *t = list_find(&d->tags, TAG_FILENAME);
  return (t && t->type == T_ASCII && !(t->flags & 16)) ? (const char *)t->data : NULL;
}

/* 1 when read, 0 when there is no such file, or an error */
static int file_read(Doc *d, const char *name, int attr, Buf *out)
{
  unsigned char chunk[65536];
  int n;
  if (d->io.open) {
    uint16_t *w = utf16(name);
    int64_t h;
    if (!w) return PIXERR_NOMEM;
    h = ((io_open_fn)d->io.open)(w, FILETYPE_TIFF, 0, 0, attr & 0xFF);
    free(w);
    if (h < 0) return 0;
    while ((n = ((io_rw_fn)d->io.read)(h, chunk, sizeof(chunk))) > 0)
      if (buf_put(out, chunk, n)) { ((io_close_fn)d->io.close)(h); return PIXERR_NOMEM; }
    ((io_close_fn)d->io.close)(h);
    return n < 0 ? n : 1;
  } else {
    FILE *f = fopen(name, "rb");
    if (!f) return errno == ENOENT ? 0 : PIXERR_OPEN;
    while ((n = (int)fread(chunk, 1, sizeof(chunk), f)) > 0)
      if (buf_put(out, chunk, n)) { fclose(f); return PIXERR_NOMEM; }
    n = ferror(f);
    fclose(f);
    return n ? PIXERR_READ : 1;
  }
}

static int file_write(Doc *d, const char *name, const unsigned char *p, size_t n)
{
  if (d->io.create) {
    uint16_t *w = utf16(name);
    int64_t h;
    int rc = 0;
    size_t off;
    if (!w) return PIXERR_NOMEM;
    h = ((io_open_fn)d->io.create)(w, FILETYPE_TIFF, 0, 0, 0);
    free(w);
    if (h < 0) return h < -0x7FFFFFFF ? PIXERR_CREATE : (int)h;
    for (off = 0; off < n && !rc; off += 1 << 20) {
      size_t k = n - off < (1u << 20) ? n - off : 1u << 20;
      rc = ((io_rw_fn)d->io.write)(h, (void *)(p + off), (int32_t)k);
    }
    if (((io_close_fn)d->io.close)(h) < 0 && !rc) rc = PIXERR_WRITE;
    return rc < 0 ? rc : 0;
  } else {
    FILE *f = fopen(name, "wb");
    int bad;
    if (!f) return PIXERR_CREATE;
    bad = fwrite(p, 1, n, f) != n;
    bad |= fclose(f) != 0;
    return bad ? PIXERR_WRITE : 0;
  }
}

/* ---- writing the document ---- */
static int writable(int cmp, const PixTiffRaster *r)
{
  switch (cmp) {
    case 1: case 5: case 8: case 32773: break;
    case 3: case 4: if (r->bps != 1 || r->spp != 1) return 0; break;
    case 7: if (r->bps != 8 || r->photometric == 3) return 0; break;
    default: return 0;
  }
  return TIFFIsCODECConfigured((uint16_t)cmp);
}

static int custom_blob(PList *l, Buf *o, int docTags)
{
  int i, rc = 0;
  for (i = 0; i < l->n && !rc; i++) {
    PTag *t = l->t[i];
    if (docTags ? is_doc_attr(t->id) : is_page_attr(t->id)) continue;
    if (t->type == T_POINTER) continue;           /* handles mean nothing in a file */
    rc = blob_put(o, t->id, t->type, t->flags, t->count, t->data);
  }
  return rc;
}

static int write_page(Doc *d, TIFF *t, Page *p, int first)
{
  PixTiffRaster *r = &p->r;
  Buf blob;
  int y, rc = 0, n, dd, height = r->height, width = r->width, cmp = r->compression;
  memset(&blob, 0, sizeof(blob));
  if (p->empty) {                                        /* one white row of the tag width */
    width = (int)list_get(&p->tags, 256, 1);
    r->bps = r->spp = 1; r->photometric = 0; r->height = 0; cmp = 1;
    r->stride = ((size_t)(width > 0 ? width : 1) + 7) / 8;
  }
  if (width < 1) width = 1;
  if (p->empty || height < 1) height = 1;                /* libtiff needs a row */
  if (!writable(cmp, r)) cmp = (r->bps == 1 && r->spp == 1) ? 4 : 5;
  TIFFSetField(t, TIFFTAG_IMAGEWIDTH, (uint32_t)width);
  TIFFSetField(t, TIFFTAG_IMAGELENGTH, (uint32_t)height);
  TIFFSetField(t, TIFFTAG_BITSPERSAMPLE, (uint16_t)r->bps);
  TIFFSetField(t, TIFFTAG_SAMPLESPERPIXEL, (uint16_t)r->spp);
  TIFFSetField(t, TIFFTAG_PHOTOMETRIC, (uint16_t)r->photometric);
  TIFFSetField(t, TIFFTAG_PLANARCONFIG, PLANARCONFIG_CONTIG);
  TIFFSetField(t, TIFFTAG_COMPRESSION, (uint16_t)cmp);
  TIFFSetField(t, TIFFTAG_ROWSPERSTRIP, TIFFDefaultStripSize(t, 0));
  if (list_get_rat(&p->tags, 282, &n, &dd) && n > 0) TIFFSetField(t, TIFFTAG_XRESOLUTION, (float)n / dd);
  if (list_get_rat(&p->tags, 283, &n, &dd) && n > 0) TIFFSetField(t, TIFFTAG_YRESOLUTION, (float)n / dd);
  TIFFSetField(t, TIFFTAG_RESOLUTIONUNIT, RESUNIT_INCH);
  if (r->photometric == 3) {
    int k = 1 << r->bps;
    uint16_t *cm = calloc((size_t)k * 3, 2);
    if (!cm) return PIXERR_NOMEM;
    if (r->colormap) {
      int c = r->ncolors < k ? r->ncolors : k;
      memcpy(cm, r->colormap, c * 2); memcpy(cm + k, r->colormap + r->ncolors, c * 2); memcpy(cm + 2 * k, r->colormap + 2 * r->ncolors, c * 2);
    }
    TIFFSetField(t, TIFFTAG_COLORMAP, cm, cm + k, cm + 2 * k);
    free(cm);
  }
  rc = custom_blob(&p->tags, &blob, 0);
  if (!rc && p->empty) { int32_t zero = 0; rc = blob_put(&blob, 257, T_LONG, 0, 1, &zero); }
  if (!rc && blob.n) TIFFSetField(t, TIFFTAG_PIXPAGE, (uint32_t)blob.n, blob.p);
  blob.n = 0;
  if (!rc && first) {
    rc = custom_blob(&d->tags, &blob, 1);
    if (!rc && d->bm.n) {
      Buf tree;
      memset(&tree, 0, sizeof(tree));
      if (!(rc = bm_save(&tree, &d->bm))) rc = blob_put(&blob, TAG_BOOKMARK, T_BYTE, 0, (int)tree.n, tree.p);
      free(tree.p);
    }
    if (!rc && blob.n) TIFFSetField(t, TIFFTAG_PIXDOC, (uint32_t)blob.n, blob.p);
  }
  for (y = 0; !rc && y < height; y++) {
    unsigned char *row = (y < r->height && r->data) ? r->data + r->stride * y : NULL;
    unsigned char *tmp = NULL;
    if (!row) { if (!(tmp = calloc(r->stride + 1, 1))) rc = PIXERR_NOMEM; row = tmp; }
    if (!rc && TIFFWriteScanline(t, row, (uint32_t)y, 0) < 0) rc = PIXERR_WRITE;
    free(tmp);
  }
  if (!rc && !TIFFWriteDirectory(t)) rc = PIXERR_WRITE;
  free(blob.p);
  return rc;
}

static int doc_commit(Doc *d)
{
  Buf out;
  TIFF *t;
  const char *name = doc_name(d);
  int i, rc = 0;
  if (!name) return PIXERR_PARAM;
  for (i = 0; i < d->n && !rc; i++) if (!d->pages[i]->empty) rc = page_load(d, d->pages[i]);
  if (rc) return rc;
  memset(&out, 0, sizeof(out));
  if (d->n == 0) {
    static const unsigned char hdr[8] = { 'I', 'I', 42, 0, 0, 0, 0, 0 };   /* a TIFF without pages */
    rc = buf_put(&out, hdr, 8);
  } else {
    if (!(t = mem_open(&out, "w"))) { free(out.p); return PIXERR_NOMEM; }
    for (i = 0; i < d->n && !rc; i++) rc = write_page(d, t, d->pages[i], i == 0);
    TIFFClose(t);
  }
  if (!rc) rc = file_write(d, name, out.p, out.n);
  free(out.p);
  if (rc) return rc;
  for (i = 0; i < d->n; i++) d->pages[i]->src = -1;     /* every page is in memory now */
  if (d->srct) { TIFFClose(d->srct); d->srct = NULL; }
  free(d->src.p); memset(&d->src, 0, sizeof(d->src));
  d->dirty = 0;
  return 0;
}

static void doc_drop(Doc *d)
{
  int i;
  for (i = 0; i < d->n; i++) page_free(d->pages[i]);
  free(d->pages); d->pages = NULL; d->n = d->cap = 0;
  if (d->srct) { TIFFClose(d->srct); d->srct = NULL; }
  free(d->src.p); memset(&d->src, 0, sizeof(d->src));
  bm_clear(&d->bm);
  d->opened = d->dirty = 0;
}

static int doc_insert(Doc *d, int at, Page *p)
{
  if (d->n == d->cap) {
    Page **np = realloc(d->pages, sizeof(Page *) * (d->cap = d->cap * 2 + 8));
    if (!np) return PIXERR_NOMEM;
    d->pages = np;
  }
  memmove(d->pages + at + 1, d->pages + at, sizeof(Page *) * (d->n - at));
  d->pages[at] = p;
  d->n++;
  p->tags.dirty = &d->dirty;
  d->dirty = 1;
  return 0;
}

int PixIFDocNew(int64_t env, int64_t *doc)
{
  Doc *d;
  int id;
  if (!h_get(env, K_ENV)) return PIXERR_HANDLE;
  if (!doc || !(d = calloc(1, sizeof(Doc)))) return PIXERR_NOMEM;
  if (!(id = h_new(K_DOC, d))) { free(d); return PIXERR_NOMEM; }
  d->id = id;
  d->tags.dirty = &d->dirty;
  d->bm.dirty = &d->dirty;
  *doc = id;
  return 0;
}

int PixIFDocClose(int64_t doc)
{
  Doc *d = h_get(doc, K_DOC);
  int rc = 0;
  if (!d) return PIXERR_HANDLE;
  if (d->opened && d->dirty) rc = doc_commit(d);
  doc_drop(d);
  return rc;
}

int PixIFDocFree(int64_t doc)
{
  Doc *d = h_get(doc, K_DOC);
  int rc;
  if (!d) return PIXERR_HANDLE;
  rc = PixIFDocClose(doc);
  h_free(doc, K_DOC);
  list_clear(&d->tags);
  free(d);
  return rc;
}

/* Opens the file the tags name. The open mode (attributes above the low byte): none, the file
   must exist; SaveAs (0x200) or ForceSingleImage (0x1000), a new file in its place; any other,
   the file is created when it does not exist. */
int PixIFDocOpen(int64_t doc)
{
  Doc *d = h_get(doc, K_DOC);
  const char *name;
  int attr, mode, rc, i, n;
  if (!d) return PIXERR_HANDLE;
  if (!(name = doc_name(d)) || !*name) return PIXERR_PARAM;
  if (list_find(&d->tags, TAG_FILETYPE) && list_get(&d->tags, TAG_FILETYPE, 0) != FILETYPE_TIFF) return PIXERR_FORMAT;
  doc_drop(d);
  for (i = d->tags.n - 1; i >= 0; i--)                 /* custom tags of an earlier file */
    if (!is_doc_attr(d->tags.t[i]->id)) list_remove(&d->tags, d->tags.t[i]->id);
  attr = (int)list_get(&d->tags, TAG_ATTRIBUTES, 1);
  mode = attr & ~0xFF;
  if (mode & (0x200 | 0x1000)) rc = 0;
  else if ((rc = file_read(d, name, attr, &d->src)) < 0) { doc_drop(d); return rc; }
  else if (rc == 0 && mode == 0) { doc_drop(d); return PIXERR_OPEN; }
  if (rc == 1 && d->src.n >= 8 && memcmp(d->src.p, "II*\0\0\0\0\0", 8) && memcmp(d->src.p, "MM\0*\0\0\0\0", 8)) {
    if (!(d->srct = mem_open(&d->src, "rm"))) { doc_drop(d); return PIXERR_FORMAT; }
    n = TIFFNumberOfDirectories(d->srct);
    for (i = 0; i < n; i++) {
      Page *p;
      if ((rc = page_from_dir(d, i, &p))) { doc_drop(d); return rc; }
      if ((rc = doc_insert(d, d->n, p))) { page_free(p); doc_drop(d); return rc; }
    }
  } else if (rc == 1 && d->src.n && (d->src.n < 8 || (memcmp(d->src.p, "II*\0", 4) && memcmp(d->src.p, "MM\0*", 4)))) {
    doc_drop(d);
    return PIXERR_FORMAT;
  }
  if ((rc = list_set_long(&d->tags, TAG_FILETYPE, FILETYPE_TIFF))
      || (rc = list_set_long(&d->tags, TAG_RIGHTS, (d->io.open || access(name, W_OK) == 0 || access(name, F_OK) != 0) ? 3 : 1))) {
    doc_drop(d);
    return rc;
  }
  {
    int64_t bm = (int64_t)(intptr_t)&d->bm;
    if ((rc = list_set(&d->tags, TAG_BOOKMARK, T_POINTER, 1, &bm))) { doc_drop(d); return rc; }
  }
  d->opened = 1;
  /* a new or replaced file is written even when no page is put into it */
  d->dirty = (mode & (0x200 | 0x1000)) || (mode && d->src.n == 0);
  return 0;
}

int PixIFDocPageCount(int64_t doc)
{
  Doc *d = h_get(doc, K_DOC);
  if (!d) return PIXERR_HANDLE;
  return d->opened ? d->n : PIXERR_EMPTY;
}

int64_t PixIFDocTags(int64_t doc)
{
  Doc *d = h_get(doc, K_DOC);
  return d ? (int64_t)(intptr_t)&d->tags : 0;
}

int PixIFSetIOFnsW(int64_t doc, int64_t fns)
{
  Doc *d = h_get(doc, K_DOC);
  if (!d) return PIXERR_HANDLE;
  if (fns) {
    PixIOStruct *io = (PixIOStruct *)(intptr_t)fns;
    if (!io->open || !io->create || !io->close || !io->read || !io->write) return PIXERR_PARAM;
    d->io = *io;
  } else memset(&d->io, 0, sizeof(d->io));
  return 0;
}

int PixIFSetNotifyFns(int64_t doc, int64_t fns)
{
  Doc *d = h_get(doc, K_DOC);
  if (!d) return PIXERR_HANDLE;
  if (fns) d->nt = *(Notify *)(intptr_t)fns;
  else memset(&d->nt, 0, sizeof(d->nt));
  return 0;
}

int PixIFDocPageDelete(int64_t doc, int first, int last)
{
  Doc *d = h_get(doc, K_DOC);
  int i, rc;
  if (!d) return PIXERR_HANDLE;
  if (!d->opened) return PIXERR_EMPTY;
  if (first < 1 || last < first || last > d->n) return PIXERR_PARAM;
  for (i = first - 1; i < last; i++) page_free(d->pages[i]);
  memmove(d->pages + first - 1, d->pages + last, sizeof(Page *) * (d->n - last));
  d->n -= last - first + 1;
  if ((rc = doc_commit(d))) return rc;
  if (d->nt.del) d->nt.del(d->id, first, last);
  return 0;
}

/* pages first..last go before page pos (numbers before the move; pos may be one past the last) */
int PixIFDocPageMove(int64_t doc, int first, int last, int pos)
{
  Doc *d = h_get(doc, K_DOC);
  Page **tmp;
  int len, k = 0, i, rc;
  if (!d) return PIXERR_HANDLE;
  if (!d->opened) return PIXERR_EMPTY;
  if (first < 1 || last < first || last > d->n || pos < 1 || pos > d->n + 1) return PIXERR_PARAM;
  if (pos >= first && pos <= last + 1) return 0;
  len = last - first + 1;
  if (!(tmp = malloc(sizeof(Page *) * d->n))) return PIXERR_NOMEM;
  for (i = 1; i <= d->n + 1; i++) {
    if (i == pos) { memcpy(tmp + k, d->pages + first - 1, sizeof(Page *) * len); k += len; }
    if (i <= d->n && (i < first || i > last)) tmp[k++] = d->pages[i - 1];
  }
  memcpy(d->pages, tmp, sizeof(Page *) * d->n);
  free(tmp);
  d->dirty = 1;
  if ((rc = doc_commit(d))) return rc;
  if (d->nt.move) d->nt.move(d->id, first, last, pos);
  return 0;
}

/* mode: 0 read, 1 (InsertPage) a new empty page before pageNo, 2 (ReplacePage) as read */
int PixIFPageOpen(int64_t doc, int pageNo, int mode, int64_t *page)
{
  Doc *d = h_get(doc, K_DOC);
  PageRef *ref;
  Page *p;
  int id, rc;
  if (!d) return PIXERR_HANDLE;
  if (!d->opened) return PIXERR_EMPTY;
  if (!page || pageNo < 1 || pageNo > d->n + ((mode & 1) ? 1 : 0)) return PIXERR_PARAM;
  if (mode & 1) {
    if (!(p = calloc(1, sizeof(Page)))) return PIXERR_NOMEM;
    p->src = -1; p->empty = 1; p->r.bps = p->r.spp = 1; p->r.compression = 1;
    if ((rc = page_attr_tags(p)) || (rc = doc_insert(d, pageNo - 1, p))) { page_free(p); return rc; }
    if (d->nt.ins) d->nt.ins(d->id, pageNo);
  }
  p = d->pages[pageNo - 1];
  if (!(ref = malloc(sizeof(PageRef)))) return PIXERR_NOMEM;
  ref->d = d; ref->p = p;
  if (!(id = h_new(K_PAGE, ref))) { free(ref); return PIXERR_NOMEM; }
  *page = id;
  return 0;
}

int PixIFPageClose(int64_t page)
{
  PageRef *ref = h_free(page, K_PAGE);
  Doc *d;
  if (!ref) return PIXERR_HANDLE;
  d = ref->d;
  free(ref);
  return (d->opened && d->dirty) ? doc_commit(d) : 0;
}

int64_t PixIFPageTags(int64_t page)
{
  PageRef *ref = h_get(page, K_PAGE);
  return ref ? (int64_t)(intptr_t)&ref->p->tags : 0;
}

/* ---- page data for the pixdfltz stand-in ---- */
static Page *doc_page(int64_t doc, int pageNo, Doc **pd)
{
  Doc *d = h_get(doc, K_DOC);
  if (!d || !d->opened || pageNo < 1 || pageNo > d->n) return NULL;
  *pd = d;
  return d->pages[pageNo - 1];
}

int PixIFDocPageInfo(int64_t doc, int pageNo, PixTiffRaster *info)
{
  Doc *d;
  Page *p = doc_page(doc, pageNo, &d);
  int n, dd;
  if (!p || !info) return PIXERR_PARAM;
  *info = p->r;
  info->data = NULL; info->colormap = NULL;
  if (p->empty) { info->width = (int)list_get(&p->tags, 256, 0); info->height = (int)list_get(&p->tags, 257, 0); }
  if (list_get_rat(&p->tags, 282, &n, &dd)) { info->xres_n = n; info->xres_d = dd; }
  if (list_get_rat(&p->tags, 283, &n, &dd)) { info->yres_n = n; info->yres_d = dd; }
  info->stride = stride_of(info);
  return 0;
}

int PixIFDocPageRaster(int64_t doc, int pageNo, PixTiffRaster *raster)
{
  Doc *d;
  Page *p = doc_page(doc, pageNo, &d);
  int rc;
  if (!p || !raster) return PIXERR_PARAM;
  if ((rc = page_load(d, p))) return rc;
  if ((rc = PixIFDocPageInfo(doc, pageNo, raster))) return rc;
  raster->data = p->r.data; raster->colormap = p->r.colormap; raster->ncolors = p->r.ncolors;
  raster->width = p->r.width; raster->height = p->r.height; raster->stride = p->r.stride;
  return 0;
}

int PixIFDocPagePut(int64_t doc, int pageNo, int mode, const PixTiffRaster *in)
{
  Doc *d = h_get(doc, K_DOC);
  Page *p;
  PixTiffRaster *r;
  size_t size;
  int rc, at, replace, y;
  if (!d) return PIXERR_HANDLE;
  if (!d->opened) return PIXERR_EMPTY;
  if (!in || !in->data || in->width < 1 || in->height < 1 || in->stride < stride_of(in)) return PIXERR_PARAM;
  if (!writable(in->compression, in)) return PIXERR_FORMAT;
  if (mode == 1) at = d->n;
  else at = pageNo < 1 ? 0 : pageNo - 1 > d->n ? d->n : pageNo - 1;
  replace = (mode == 0 || mode == 3) && at < d->n;
  if (!(p = calloc(1, sizeof(Page)))) return PIXERR_NOMEM;
  r = &p->r;
  *r = *in;
  r->stride = stride_of(in);
  r->data = NULL; r->colormap = NULL; r->ncolors = 0;
  size = r->stride * (size_t)r->height;
  p->src = -1; p->loaded = 1;
  if (!(r->data = malloc(size + 1))) { page_free(p); return PIXERR_NOMEM; }
  for (y = 0; y < r->height; y++) memcpy(r->data + r->stride * y, in->data + in->stride * y, r->stride);
  if (in->photometric == 3 && in->ncolors > 0 && in->colormap) {
    if (!(r->colormap = malloc((size_t)in->ncolors * 6))) { page_free(p); return PIXERR_NOMEM; }
    memcpy(r->colormap, in->colormap, (size_t)in->ncolors * 6);
    r->ncolors = in->ncolors;
  }
  if ((rc = page_attr_tags(p))) { page_free(p); return rc; }
  if (replace) {
    page_free(d->pages[at]);
    d->pages[at] = p;
    p->tags.dirty = &d->dirty;
    d->dirty = 1;
  } else if ((rc = doc_insert(d, at, p))) { page_free(p); return rc; }
  if ((rc = doc_commit(d))) return rc;
  if (!replace && d->nt.ins) d->nt.ins(d->id, at + 1);
  return 0;
}
