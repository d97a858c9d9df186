/*
 * Stand-in for the native driver framework "pixdfltz" (outside code, not part of this project):
 * the exports that ZaldeRix declares with DllImport("pixdfltz.dll") (PixDflt, PixDriverHandle,
 * ChoiceManager, NativeAutoPipe, PixDriverMonitor), loaded by Mono as libpixdfltz.so, with the
 * drivers that the file jobs name:
 *   PIXFREAD  reads page MULTIPAGE_PAGENO (1401) of the pixtiffz document in IDRIVER_DRIVERPTR
 *             (1403) and sends it on as raster data; its image tags describe that page;
 *   PIXFPACK  writes the raster data it gets as a page of its pixtiffz document: page 1401, insert
 *             mode 1402 (0 create, 1 append, 2 insert, 3 overwrite), compression 259 (JPEG as
 *             7 or PixCompression.Jpeg);
 *   PIXMISIS  stores the raster data it gets in the pixmdlz page given to PixDrvInitialize;
 *   FROMPIXM  sends the pixmdlz page given to PixDrvInitialize on as raster data, in the format
 *             its tags 258, 277 and 262 name (the page's own, or what the auto-pipe asked for);
 *   stubdrv   passes all it gets to the PixMain callback in its tag 1898 (the managed drivers);
 *   FOLDSCAN  the stand-in scanner, with the scanner selections, the connected-scanner monitor
 *             and driver installation (scanner.c).
 *
 * A driver handle starts with the PixDrvHandle fields the managed side reads (hModule is this
 * library's dlopen handle). PixDrvStart opens a stack, page or zone level below a level;
 * tags set on a level stay there and are read through the levels above it. A tag set on the
 * driver itself that it does not have goes on to the linked driver, when there is one. Between
 * drivers, data travels as in the managed protocol: start commands, the image tags (as tag
 * messages, before ForwardTags), StartData, PutData (0 = go on, 1 = no more), end commands.
 * Raster data is packed rows, colour as R,G,B; resolutions travel as whole dots per inch.
 * A driver given by its entry function (PixDrvOpenEntry) gets Initialize as message 1312 with its
 * parameter in p1, and each message sent to it with the level it was sent to.
 *
 * Not supported: other drivers (opening one fails with -4514), dialogs (they answer
 * Cancel), converters (the auto-pipe is always empty: only FROMPIXM changes its output format for
 * it, and makes a palette of its own for a page without one that fits the format asked); PIXFREAD
 * and PIXMISIS deliver and store the format of the page as it is; PIXFPACK writes the format the
 * data arrives in. A driver that checks its values (the scanner) refuses a value set from outside
 * that the choice of the tag does not hold (-4503).
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include "pixdfltz.h"

/* ---- pixmdlz and pixtiffz, linked ---- */
int PixmPageGet(int64_t page, int tag, int *val);
int PixmPageSet(int64_t page, int tag, int val);
int PixmPageSetMany(int64_t page, int tag, int bufSize, int64_t buf);
int PixmPageStoreHuge(int64_t page, unsigned char *buffer, int count);
int PixmPageEnd(int64_t page);
int PixmSettingsNew(int64_t *settings, int count);
int PixmSettingsFree(int64_t settings);
int PixmRectGetEx(int64_t page, int64_t settings, int index, int64_t rect, unsigned char *buffer, int bpl, int invert, int format);
int PixmPaletteGet(int palette, int tag, int *val);
int PixmPaletteGetColors(int palette, int start, int count, short *colors);
int PixmPaletteRelease(int palette);


/* the module handle of the drivers: this library's dlopen handle, as the kernel32 stand-in's are */
static void *module_handle(void)
{
  static void *handle;
  Dl_info info;
  if (!handle && dladdr((void *)module_handle, &info) && info.dli_fname)
    handle = dlopen(info.dli_fname, RTLD_LAZY | RTLD_NOLOAD);
  return handle;
}

Tag *tag_own(Drv *d, int id)
{
  int i;
  for (i = 0; i < d->ntags; i++) if (d->tags[i].id == id) return &d->tags[i];
  return NULL;
}

static Tag *tag_find(Drv *d, int id)
{
  Tag *t = NULL;
  for (; d && !(t = tag_own(d, id)); d = d->parent) ;
  return t;
}

static Tag *tag_add(Drv *d, int id, int type)
{
  Tag *t;
  if (d->ntags == d->captags) {
    Tag *nt = realloc(d->tags, sizeof(Tag) * (d->captags = d->captags * 2 + 16));
    if (!nt) return NULL;
    d->tags = nt;
  }
  t = &d->tags[d->ntags++];
  memset(t, 0, sizeof(*t));
  t->id = id; t->type = type;
  return t;
}

static void tag_clear(Tag *t) { free(t->v); free(t->s); free(t->sv); free(t->ss); }

static int tag_len(Tag *t, int n)
{
  int64_t *nv;
  if (n < 0) return PIXERR_PARAM;
  if (n > t->n) {
    if (!(nv = realloc(t->v, sizeof(int64_t) * n))) return PIXERR_NOMEM;
    memset(nv + t->n, 0, sizeof(int64_t) * (n - t->n));
    t->v = nv;
  }
  t->n = n;
  return 0;
}

int64_t rat_pack(int n, int d) { return ((int64_t)n << 32) | (uint32_t)d; }

static int64_t rat_round(int64_t v)
{
  int n = (int)(v >> 32), d = (int)(uint32_t)v;
  return d ? (n + d / 2) / d : 0;
}

/* numeric value i of a tag as a long (a rational rounded) */
static int64_t tag_long(Tag *t, int i)
{
  int64_t v = (t && i >= 0 && i < t->n) ? t->v[i] : 0;
  return (t && t->type == T_RATIONAL) ? rat_round(v) : v;
}

int64_t get_long(Drv *d, int id, int64_t def)
{
  Tag *t = tag_find(d, id);
  return (t && t->n > 0) ? tag_long(t, 0) : def;
}

static void drv_free_tags(Drv *d)
{
  int i;
  for (i = 0; i < d->ntags; i++) tag_clear(&d->tags[i]);
  free(d->tags);
  d->tags = NULL; d->ntags = d->captags = 0;
}

/* ---- passing on to the linked driver ---- */
static int drv_send(Drv *h, int msg, int64_t p1, int64_t p2);

int send_next(Drv *root, int msg, int64_t p1, int64_t p2)
{
  Drv *n = root->next;
  if (!n) return 0;
  if (n->root->entry) return n->root->entry((int64_t)(intptr_t)n, msg, p1, p2);
  return drv_send(n, msg, p1, p2);
}

static int send_long(Drv *root, int id, int n, const int64_t *v)
{
  int i, rc = send_next(root, MSG_SET_LENGTH, id, n);
  for (i = 0; i < n && rc >= 0; i++) rc = send_next(root, MSG_SET_LONG, (int64_t)(id & 0xFFFF) | ((int64_t)i << 16), v[i]);
  return rc;
}

int send_one(Drv *root, int id, int64_t v) { return send_long(root, id, 1, &v); }

/* ---- tag setting: on a level, or on the driver (or passed on when it does not have the tag) ---- */
static Tag *set_target(Drv *h, int id, int type, int *forward)
{
  Drv *root = h->root;
  Tag *t = tag_own(h, id);
  *forward = 0;
  if (!t && h == root && root->next) { *forward = 1; return NULL; }
  if (!t) t = tag_add(h, id, type);
  return t;
}

static int choice_allows(Drv *root, int id, int64_t v, const char *s);

static void changed(Drv *h, int id)
{
  if (h == h->root && h->cls->changed) h->cls->changed(h, id);
}

int set_value(Drv *h, int id, int index, int type, int64_t v)
{
  int fw, rc;
  Tag *t = set_target(h, id, type, &fw);
  if (fw) {
    if (type == T_RATIONAL) v = rat_round(v);
    return send_next(h->root, type == T_POINTER ? MSG_SET_LONG_PTR : MSG_SET_LONG, (int64_t)(id & 0xFFFF) | ((int64_t)index << 16), v);
  }
  if (!t) return PIXERR_NOMEM;
  if (index < 0) return PIXERR_PARAM;
  if (t->type == 0 || t->type == T_ASCII) t->type = type;
  if (t->type == T_RATIONAL && type != T_RATIONAL) v = rat_pack((int)v, 1);
  else if (t->type != T_RATIONAL && type == T_RATIONAL) v = rat_round(v);
  if (h == h->root && h->cls->checked && !choice_allows(h, id, v, NULL)) return PIXERR_PARAM;
  if (index >= t->n && (rc = tag_len(t, index + 1))) return rc;
  t->v[index] = v;
  changed(h, id);
  return 0;
}

int PixTagSetLength(Drv *h, int id, int length)
{
  int fw;
  Tag *t;
  if (!h) return PIXERR_HANDLE;
  if (!(t = set_target(h, id, 0, &fw))) return fw ? send_next(h->root, MSG_SET_LENGTH, id, length) : PIXERR_NOMEM;
  return t->type == T_ASCII ? 0 : tag_len(t, length);
}

int PixTagSetLong(Drv *h, int id, int index, int value) { return h ? set_value(h, id, index, T_LONG, value) : PIXERR_HANDLE; }
int PixTagSetLongPtr(Drv *h, int id, int index, int64_t value) { return h ? set_value(h, id, index, T_POINTER, value) : PIXERR_HANDLE; }
int PixTagSetRational(Drv *h, int id, int index, int n, int d) { return h ? set_value(h, id, index, T_RATIONAL, rat_pack(n, d)) : PIXERR_HANDLE; }

int PixTagSetAscii(Drv *h, int id, const char *value)
{
  int fw;
  Tag *t;
  char *s;
  if (!h) return PIXERR_HANDLE;
  if (!value) value = "";
  if (!(t = set_target(h, id, T_ASCII, &fw))) {
    if (!fw) return PIXERR_NOMEM;
    fw = send_next(h->root, MSG_SET_LENGTH, id, (int64_t)strlen(value));
    return fw < 0 ? fw : send_next(h->root, MSG_SET_ASCII, id, (int64_t)(intptr_t)value);
  }
  if (h == h->root && h->cls->checked && !choice_allows(h, id, 0, value)) return PIXERR_PARAM;
  if (!(s = strdup(value))) return PIXERR_NOMEM;
  free(t->s); t->s = s;
  t->type = T_ASCII;
  changed(h, id);
  return 0;
}

/* ---- tag reading (useDefault reads the driver's default) ---- */
static const TagDef *tag_def(Drv *h, int id)
{
  const TagDef *d = h->root->cls->tags;
  for (; d && d->id; d++) if (d->id == id) return d;
  return NULL;
}

int PixTagGetType(Drv *h, int id)
{
  Tag *t;
  if (!h) return PIXERR_HANDLE;
  if (!(t = tag_find(h, id))) return PIXERR_TAG;
  return t->type ? t->type : T_LONG;
}

int PixTagGetLength(Drv *h, int id, int useDefault)
{
  Tag *t;
  const TagDef *d;
  if (!h) return PIXERR_HANDLE;
  if (!(t = tag_find(h, id))) return PIXERR_TAG;
  if (useDefault && (d = tag_def(h, id))) return d->type == T_ASCII ? (int)strlen(d->s ? d->s : "") : 1;
  return t->type == T_ASCII ? (int)strlen(t->s ? t->s : "") : t->n;
}

static int get_value(Drv *h, int id, int index, int useDefault, int64_t *v)
{
  Tag *t;
  const TagDef *d;
  if (!h) return PIXERR_HANDLE;
  if (!(t = tag_find(h, id))) return PIXERR_TAG;
  if (useDefault && (d = tag_def(h, id))) { *v = d->value; return 0; }
  if (index < 0 || index >= t->n) return PIXERR_PARAM;
  *v = t->v[index];
  return 0;
}

int PixTagGetLong(Drv *h, int id, int index, int useDefault, int *value)
{
  int64_t v;
  int rc = get_value(h, id, index, useDefault, &v);
  Tag *t = h ? tag_find(h, id) : NULL;
  if (rc) return rc;
  *value = (int)((t && t->type == T_RATIONAL) ? rat_round(v) : v);
  return 0;
}

int PixTagGetLongPtr(Drv *h, int id, int index, int useDefault, int64_t *value)
{
  return get_value(h, id, index, useDefault, value);
}

int PixTagGetRational(Drv *h, int id, int index, int useDefault, RAT *value)
{
  int64_t v;
  int rc = get_value(h, id, index, useDefault, &v);
  Tag *t = h ? tag_find(h, id) : NULL;
  if (rc) return rc;
  if (t && t->type == T_RATIONAL) { value->numerator = (int)(v >> 32); value->denominator = (int)(uint32_t)v; }
  else { value->numerator = (int)v; value->denominator = 1; }
  return 0;
}

int PixTagGetAscii(Drv *h, int id, int useDefault, char *buffer, int size)
{
  Tag *t;
  const TagDef *d;
  const char *s;
  if (!h) return PIXERR_HANDLE;
  if (!(t = tag_find(h, id))) return PIXERR_TAG;
  if (!buffer || size < 1) return PIXERR_PARAM;
  s = (useDefault && (d = tag_def(h, id)) && d->s) ? d->s : t->s ? t->s : "";
  snprintf(buffer, size, "%s", s);
  return 0;
}

int PixTagEnum(Drv *h, int index)
{
  if (!h) return PIXERR_HANDLE;
  return (index >= 0 && index < h->root->ntags) ? h->root->tags[index].id : PIXERR_TAG;
}

static int tag_reset(Drv *h, int id)
{
  const TagDef *d = tag_def(h, id);
  Tag *t = tag_own(h->root, id);
  int i, rc = 0;
  if (id == 0) {                                   /* 0: all the driver's tags */
    for (i = 0; i < h->root->ntags && !rc; i++) if (tag_def(h, h->root->tags[i].id)) rc = tag_reset(h, h->root->tags[i].id);
    return rc;
  }
  if (!d || !t) return PIXERR_TAG;
  if (d->type == T_ASCII) return PixTagSetAscii(h->root, id, d->s);
  t->n = 0;
  return set_value(h->root, id, 0, d->type, d->value);
}

int PixTagSaveValue(Drv *h, int id)
{
  Tag *t = h ? tag_own(h->root, id) : NULL;
  int i, rc = 0;
  if (h && id == 0) {                              /* 0: all the driver's tags */
    for (i = 0; i < h->root->ntags && !rc; i++) rc = PixTagSaveValue(h, h->root->tags[i].id);
    return rc;
  }
  if (!t) return h ? PIXERR_TAG : PIXERR_HANDLE;
  free(t->sv); free(t->ss);
  t->sv = t->n ? malloc(sizeof(int64_t) * t->n) : NULL;
  t->ss = t->s ? strdup(t->s) : NULL;
  if (t->n && !t->sv) return PIXERR_NOMEM;
  if (t->n) memcpy(t->sv, t->v, sizeof(int64_t) * t->n);
  t->sn = t->n; t->saved = 1;
  return 0;
}

int PixTagRestoreValue(Drv *h, int id)
{
  Tag *t = h ? tag_own(h->root, id) : NULL;
  int i, rc = 0;
  if (h && id == 0) {                              /* 0: all the driver's tags */
    for (i = 0; i < h->root->ntags && !rc; i++) rc = PixTagRestoreValue(h, h->root->tags[i].id);
    return rc;
  }
  if (!t) return h ? PIXERR_TAG : PIXERR_HANDLE;
  if (!t->saved) return 0;
  free(t->v); free(t->s);
  t->v = t->sv; t->s = t->ss; t->n = t->sn;
  t->sv = NULL; t->ss = NULL; t->saved = 0;
  changed(h->root, id);
  return 0;
}

int PixTagFlushValue(Drv *h, int id)
{
  Tag *t = h ? tag_own(h->root, id) : NULL;
  int i, rc = 0;
  if (h && id == 0) {                              /* 0: all the driver's tags */
    for (i = 0; i < h->root->ntags && !rc; i++) rc = PixTagFlushValue(h, h->root->tags[i].id);
    return rc;
  }
  if (!t) return h ? PIXERR_TAG : PIXERR_HANDLE;
  free(t->sv); free(t->ss);
  t->sv = NULL; t->ss = NULL; t->saved = 0;
  return 0;
}

/* ---- tags to and from the caller's store: one value string a tag, as the section of the driver ---- */
typedef int (*SaveFn)(const char *section, const char *tag, const char *value, void *param);
typedef int (*LoadFn)(const char *section, const char *tag, const char *def, char *value, int size, void *param);

static void tag_text(Tag *t, char *buf, size_t size)
{
  int i;
  size_t k = 0;
  buf[0] = 0;
  if (t->type == T_ASCII) { snprintf(buf, size, "%s", t->s ? t->s : ""); return; }
  for (i = 0; i < t->n && k < size; i++) {
    if (t->type == T_RATIONAL) k += snprintf(buf + k, size - k, "%s%d/%d", i ? "," : "", (int)(t->v[i] >> 32), (int)(uint32_t)t->v[i]);
    else k += snprintf(buf + k, size - k, "%s%lld", i ? "," : "", (long long)t->v[i]);
  }
}

int PixTagSaveFileEx(Drv *h, SaveFn save, void *param)
{
  char id[16], value[1024];
  int i, rc;
  if (!h || !save) return h ? PIXERR_PARAM : PIXERR_HANDLE;
  for (i = 0; i < h->root->ntags; i++) {
    Tag *t = &h->root->tags[i];
    if (t->type == T_POINTER) continue;
    snprintf(id, sizeof(id), "%d", t->id);
    tag_text(t, value, sizeof(value));
    if ((rc = save(h->root->cls->name, id, value, param)) < 0) return rc;
  }
  return 0;
}

int PixTagRestoreFileEx(Drv *h, LoadFn load, void *param)
{
  char id[16], def[1024], value[1024];
  int i, rc;
  if (!h || !load) return h ? PIXERR_PARAM : PIXERR_HANDLE;
  for (i = 0; i < h->root->ntags; i++) {
    Tag *t = &h->root->tags[i];
    char *p = value;
    int k = 0;
    if (t->type == T_POINTER) continue;
    snprintf(id, sizeof(id), "%d", t->id);
    tag_text(t, def, sizeof(def));
    memcpy(value, def, sizeof(value));
    if ((rc = load(h->root->cls->name, id, def, value, sizeof(value), param)) < 0) return rc;
    value[sizeof(value) - 1] = 0;
    if (t->type == T_ASCII) { if ((rc = PixTagSetAscii(h->root, t->id, value))) return rc; continue; }
    while (*p) {
      long long a = strtoll(p, &p, 10), b = 1;
      if (*p == '/') b = strtoll(p + 1, &p, 10);
      if ((rc = set_value(h->root, t->id, k++, t->type == T_RATIONAL ? T_RATIONAL : T_LONG,
                          t->type == T_RATIONAL ? rat_pack((int)a, (int)b) : a))) return rc;
      if (*p != ',') break;
      p++;
    }
    t = &h->root->tags[i];
    if (k && k < t->n) t->n = k;
  }
  return 0;
}

/* ---- choices ---- */
void **PixDrvDhChoiceList(Drv *h)
{
  static void *none[1] = { NULL };
  static __thread void *list[2];
  if (!h || !h->root->cls->choices) return none;
  list[0] = h->root->cls->choices; list[1] = NULL;
  return list;
}

short *PixDrvDnChoiceSize(Drv *h)
{
  static __thread short size[1];
  size[0] = h ? h->root->cls->nchoices : 0;
  return size;
}

/* the list or range node of the tag that applies now (a branch applies when its tag has its value) */
static PixChoiceNode *choice_find(Drv *root, PixChoiceNode *nodes, int n, int id)
{
  int i;
  for (i = 0; i < n; i++) {
    PixChoiceNode *c = &nodes[i], *r;
    if (c->flags & CHOICE_BRANCH) {
      if (get_long(root, c->tag, 0) == *(int *)c->values && (r = choice_find(root, c->children, c->count, id))) return r;
    } else if (c->tag == id) return c;
  }
  return NULL;
}

static PixChoiceNode *choice(Drv *h, int id, int index)
{
  PixChoiceNode *c = h ? choice_find(h->root, h->root->cls->choices, h->root->cls->nchoices, id) : NULL;
  return (c && index >= 0 && index < c->count) ? c : NULL;
}

/* whether the choice of the tag that applies now holds the value (a tag with no choice takes any) */
static int choice_allows(Drv *root, int id, int64_t v, const char *s)
{
  PixChoiceNode *c = choice_find(root, root->cls->choices, root->cls->nchoices, id);
  int i, *l;
  if (!c) return 1;
  l = (int *)c->values;
  if (c->flags & CHOICE_RANGE) return v >= l[0] && v <= l[1] && (l[2] <= 0 || (v - l[0]) % l[2] == 0);
  for (i = 0; i < c->count; i++) {
    if (c->type == T_ASCII ? !strcmp(((char **)c->values)[i], s ? s : "")
        : c->type == T_RATIONAL ? (v >> 32) * ((RAT *)c->values)[i].denominator == (int64_t)((RAT *)c->values)[i].numerator * (uint32_t)v
        : l[i] == v) return 1;
  }
  return 0;
}

int PixChoiceGetFlags(Drv *h, int id, int *flags)
{
  PixChoiceNode *c = choice(h, id, 0);
  if (!c) return PIXERR_TAG;
  *flags = (c->flags & ~0xFFFF) | (c->count & 0xFFFF);
  return 0;
}

int PixChoiceGetLong(Drv *h, int id, int index, int *value)
{
  PixChoiceNode *c = choice(h, id, index);
  if (!c || c->type == T_ASCII || c->type == T_RATIONAL) return PIXERR_TAG;
  *value = ((int *)c->values)[index];
  return 0;
}

int PixChoiceGetAsciiLen(Drv *h, int id, int index, int *length)
{
  PixChoiceNode *c = choice(h, id, index);
  if (!c || c->type != T_ASCII) return PIXERR_TAG;
  *length = (int)strlen(((char **)c->values)[index]);
  return 0;
}

int PixChoiceGetAscii(Drv *h, int id, int index, char *value)
{
  PixChoiceNode *c = choice(h, id, index);
  if (!c || c->type != T_ASCII) return PIXERR_TAG;
  strcpy(value, ((char **)c->values)[index]);
  return 0;
}

int PixChoiceGetRational(Drv *h, int id, int index, RAT *value)
{
  PixChoiceNode *c = choice(h, id, index);
  if (!c || c->type != T_RATIONAL) return PIXERR_TAG;
  *value = ((RAT *)c->values)[index];
  return 0;
}

/* ---- raster data passed on by a source driver ---- */
void state_free(State *s)
{
  free(s->r.data); free(s->r.colormap);
  memset(&s->r, 0, sizeof(s->r));
  s->pos = s->size = s->cap = 0;
}

static int send_image_tags(Drv *root)
{
  PixTiffRaster *r = &root->st.r;
  int rc = 0, i;
  int64_t res[2];
  if (!rc) rc = send_one(root, 256, r->width);
  if (rc >= 0) rc = send_one(root, 257, r->height);
  if (rc >= 0) rc = send_one(root, 258, r->bps);
  if (rc >= 0) rc = send_one(root, 277, r->spp);
  if (rc >= 0) rc = send_one(root, 262, r->photometric);
  if (rc >= 0) rc = send_one(root, 259, 1);
  res[0] = r->xres_d ? (r->xres_n + r->xres_d / 2) / r->xres_d : 0;
  res[1] = r->yres_d ? (r->yres_n + r->yres_d / 2) / r->yres_d : 0;
  if (rc >= 0 && res[0] > 0) rc = send_one(root, 282, res[0]);
  if (rc >= 0 && res[1] > 0) rc = send_one(root, 283, res[1]);
  if (rc >= 0 && r->photometric == 3 && r->ncolors > 0) {
    int64_t *v = malloc(sizeof(int64_t) * 3 * r->ncolors);
    if (!v) return PIXERR_NOMEM;
    for (i = 0; i < 3 * r->ncolors; i++) v[i] = r->colormap[i];
    rc = send_long(root, 320, 3 * r->ncolors, v);
    free(v);
  }
  return rc < 0 ? rc : 0;
}

/* the messages of a driver that sends root->st.r on */
int source_send(Drv *root, Drv *lvl, int msg, int64_t p1, int64_t p2)
{
  State *s = &root->st;
  int rc;
  (void)lvl;
  switch (msg) {
    case CMD_FORWARD_TAGS:
      if ((rc = send_image_tags(root))) return rc;
      break;
    case CMD_START_DATA:
      s->pos = 0;
      break;
    case CMD_PUT_DATA: {
      size_t total = s->r.stride * (size_t)s->r.height, rows = s->r.stride ? 32000 / s->r.stride : 0, k;
      if (s->pos >= total) return 1;
      k = (rows ? rows : 1) * s->r.stride;
      if (k > total - s->pos) k = total - s->pos;
      rc = send_next(root, CMD_PUT_DATA, (int64_t)(intptr_t)(s->r.data + s->pos), (int64_t)k);
      s->pos += k;
      if (rc < 0) return rc;
      return (rc != 0 || s->pos >= total) ? 1 : 0;
    }
    case CMD_END_PAGE:
      state_free(s);
      break;
  }
  return send_next(root, msg, p1, p2);
}

/* ---- raster data received by a sink driver: the image tags of the level at StartData ---- */
static void sink_capture(Drv *lvl, PixTiffRaster *r)
{
  Tag *cm = tag_find(lvl, 320);
  int i;
  memset(r, 0, sizeof(*r));
  r->width = (int)get_long(lvl, 256, 0);
  r->height = (int)get_long(lvl, 257, 0);
  r->bps = (int)get_long(lvl, 258, 1);
  r->spp = (int)get_long(lvl, 277, 1);
  r->photometric = (int)get_long(lvl, 262, r->spp >= 3 ? 2 : 1);
  r->xres_n = (int)get_long(lvl, 282, 0); r->xres_d = 1;
  r->yres_n = (int)get_long(lvl, 283, 0); r->yres_d = 1;
  r->stride = ((size_t)r->width * r->bps * r->spp + 7) / 8;
  if (r->photometric == 3 && cm && cm->n >= 3 && (r->colormap = malloc(sizeof(short) * cm->n))) {
    r->ncolors = cm->n / 3;
    for (i = 0; i < 3 * r->ncolors; i++) r->colormap[i] = (unsigned short)tag_long(cm, i);
  }
}

static int sink_put(State *s, const unsigned char *p, size_t n)
{
  if (s->size + n > s->cap) {
    size_t cap = s->cap * 2 > s->size + n ? s->cap * 2 : s->size + n + 65536;
    unsigned char *nd = realloc(s->r.data, cap);
    if (!nd) return PIXERR_NOMEM;
    s->r.data = nd; s->cap = cap;
  }
  memcpy(s->r.data + s->size, p, n);
  s->size += n;
  return 0;
}

/* ---- PIXFREAD ---- */
static const TagDef s_readTags[] = {
  { TAG_DRIVERPTR, T_POINTER, 0 }, { TAG_PAGENO, T_LONG, 1 },
  { 256, T_LONG, 0 }, { 257, T_LONG, 0 }, { 258, T_LONG, 1 }, { 259, T_LONG, 1 }, { 262, T_LONG, 1 },
  { 277, T_LONG, 1 }, { 279, T_LONG, 0 }, { 282, T_RATIONAL, 0 }, { 283, T_RATIONAL, 0 }, { 0x901, T_LONG, 196608 }, { 0, 0, 0 }
};

static void read_changed(Drv *root, int id)
{
  PixTiffRaster info;
  Tag *t;
  if (id != TAG_PAGENO && id != TAG_DRIVERPTR) return;
  if (id == TAG_DRIVERPTR && (t = tag_own(root, TAG_PAGENO)) && t->n) t->v[0] = 1;    /* a new document starts at its first page */
  if (PixIFDocPageInfo(get_long(root, TAG_DRIVERPTR, 0), (int)get_long(root, TAG_PAGENO, 1), &info)) return;
  set_value(root, 256, 0, T_LONG, info.width);
  set_value(root, 257, 0, T_LONG, info.height);
  set_value(root, 258, 0, T_LONG, info.bps);
  set_value(root, 259, 0, T_LONG, info.compression);
  set_value(root, 262, 0, T_LONG, info.photometric);
  set_value(root, 277, 0, T_LONG, info.spp);
  set_value(root, 279, 0, T_LONG, info.stored);
  set_value(root, 282, 0, T_RATIONAL, rat_pack(info.xres_n, info.xres_d ? info.xres_d : 1));
  set_value(root, 283, 0, T_RATIONAL, rat_pack(info.yres_n, info.yres_d ? info.yres_d : 1));
}

static int read_start(Drv *root, Drv *lvl, int cmd)
{
  (void)lvl;
  if (cmd == CMD_START_PAGE) {
    PixTiffRaster r;
    State *s = &root->st;
    size_t size;
    int rc = PixIFDocPageRaster(get_long(root, TAG_DRIVERPTR, 0), (int)get_long(root, TAG_PAGENO, 1), &r);
    if (rc) return rc;
    state_free(s);
    s->r = r;
    size = r.stride * (size_t)r.height;
    s->r.data = malloc(size + 1);
    s->r.colormap = r.ncolors ? malloc(r.ncolors * 6) : NULL;
    if (!s->r.data || (r.ncolors && !s->r.colormap)) { state_free(s); return PIXERR_NOMEM; }
    if (size) memcpy(s->r.data, r.data, size);
    if (r.ncolors) memcpy(s->r.colormap, r.colormap, r.ncolors * 6);
  }
  return send_next(root, cmd, 0, 0);
}

/* ---- PIXFPACK ---- */
static int s_packCmp[] = { 1, 3, 4, 5, 7, 8, 32773 };
static PixChoiceNode s_packChoices[] = {
  { CHOICE_LIST, 259, T_LONG, (int)(sizeof(s_packCmp) / sizeof(int)), s_packCmp, NULL },
};

static const TagDef s_packTags[] = {
  { TAG_DRIVERPTR, T_POINTER, 0 }, { TAG_PAGENO, T_LONG, 1 }, { TAG_INSERTMODE, T_LONG, 1 },
  { 1404, T_LONG, 1 }, { 1405, T_LONG, 0 }, { 0x900, T_ASCII, 0, "" }, { 0x901, T_LONG, 196608 },
  { 258, T_LONG, 1 }, { 259, T_LONG, 1 }, { 262, T_LONG, 0 }, { 277, T_LONG, 1 }, { 0, 0, 0 }
};

static int pack_send(Drv *root, Drv *lvl, int msg, int64_t p1, int64_t p2)
{
  State *s = &root->st;
  int rc, cmp;
  switch (msg) {
    case CMD_START_DATA:
      state_free(s);
      sink_capture(lvl, &s->r);
      break;
    case CMD_PUT_DATA:
      if (p2 > 0 && (rc = sink_put(s, (const unsigned char *)(intptr_t)p1, (size_t)p2))) return rc;
      return 0;
    case CMD_END_PAGE:
      if (s->r.height <= 0 && s->r.stride) s->r.height = (int)(s->size / s->r.stride);
      if ((size_t)s->r.height * s->r.stride > s->size) { state_free(s); return PIXERR_PARAM; }
      cmp = (int)get_long(root, 259, 1);
      s->r.compression = cmp == 0x10001 ? 7 : cmp == 0 ? 1 : cmp;
      rc = PixIFDocPagePut(get_long(root, TAG_DRIVERPTR, 0), (int)get_long(root, TAG_PAGENO, 1),
                           (int)get_long(root, TAG_INSERTMODE, 1), &s->r);
      state_free(s);
      if (rc) return rc;
      break;
  }
  return send_next(root, msg, p1, p2);
}

/* ---- PIXMISIS ---- */
static const TagDef s_misisTags[] = { { TAG_PIXMPAGE, T_LONG, 0 }, { 0, 0, 0 } };

static int pixm_init(Drv *root, int64_t param)
{
  root->st.pixm = param;
  return set_value(root, TAG_PIXMPAGE, 0, T_LONG, param);
}

static int misis_send(Drv *root, Drv *lvl, int msg, int64_t p1, int64_t p2)
{
  State *s = &root->st;
  PixTiffRaster *r = &s->r;
  int rc = 0;
  switch (msg) {
    case CMD_START_DATA:
      state_free(s);
      sink_capture(lvl, r);
      rc = PixmPageSet(s->pixm, 256, r->width);
      if (!rc && r->height > 0) rc = PixmPageSet(s->pixm, 257, r->height);
      if (!rc) rc = PixmPageSet(s->pixm, 258, r->bps);
      if (!rc) rc = PixmPageSet(s->pixm, 277, r->spp);
      if (!rc) rc = PixmPageSet(s->pixm, 262, r->photometric);
      if (!rc && r->xres_n > 0 && r->xres_n < 0x8000) rc = PixmPageSet(s->pixm, 282, r->xres_n | 0x10000);
      if (!rc && r->yres_n > 0 && r->yres_n < 0x8000) rc = PixmPageSet(s->pixm, 283, r->yres_n | 0x10000);
      if (!rc && r->ncolors) rc = PixmPageSetMany(s->pixm, 320, r->ncolors * 6, (int64_t)(intptr_t)r->colormap);
      if (rc) return rc;
      break;
    case CMD_PUT_DATA:
      return p2 > 0 ? PixmPageStoreHuge(s->pixm, (unsigned char *)(intptr_t)p1, (int)p2) : 0;
    case CMD_END_PAGE:
      state_free(s);
      if ((rc = PixmPageEnd(s->pixm))) return rc;
      break;
  }
  return send_next(root, msg, p1, p2);
}

/* ---- FROMPIXM ---- */
static const TagDef s_fromTags[] = {
  { TAG_PIXMPAGE, T_LONG, 0 }, { 256, T_LONG, 0 }, { 257, T_LONG, 0 }, { 258, T_LONG, 1 }, { 259, T_LONG, 1 },
  { 262, T_LONG, 1 }, { 277, T_LONG, 1 }, { 282, T_RATIONAL, 0 }, { 283, T_RATIONAL, 0 }, { 0, 0, 0 }
};

static int pixm_get(int64_t page, int tag, int def)
{
  int v;
  return PixmPageGet(page, tag, &v) ? def : v;
}

static int from_init(Drv *root, int64_t param)
{
  int bps, spp, pho, res, rc;
  if ((rc = pixm_init(root, param)) || !param) return rc;
  bps = pixm_get(param, 258, 1); spp = pixm_get(param, 277, 1); pho = pixm_get(param, 262, 1);
  set_value(root, 256, 0, T_LONG, pixm_get(param, 256, 0));
  set_value(root, 257, 0, T_LONG, pixm_get(param, 257, 0));
  if (spp >= 3) { spp = 3; bps = 8; pho = 2; }
  else if (!(bps == 1 || bps == 4 || bps == 8)) { bps = 8; if (pho == 3) pho = 1; }
  set_value(root, 258, 0, T_LONG, bps);
  set_value(root, 277, 0, T_LONG, spp);
  set_value(root, 262, 0, T_LONG, pho);
  res = pixm_get(param, 282, 0);
  set_value(root, 282, 0, T_RATIONAL, rat_pack(res & 0xFFFF, res >> 16 ? res >> 16 : 1));
  res = pixm_get(param, 283, 0);
  return set_value(root, 283, 0, T_RATIONAL, rat_pack(res & 0xFFFF, res >> 16 ? res >> 16 : 1));
}

/* FROMPIXM renders in any of its formats itself, so no converter is needed: it takes the format */
static void from_autopipe(Drv *root, const TAGLIST *wanted)
{
  int i;
  for (i = 0; i < wanted->count && i < 14; i++)
    if (wanted->ids[i] == 258 || wanted->ids[i] == 277 || wanted->ids[i] == 262)
      set_value(root, wanted->ids[i], 0, T_LONG, wanted->values[i]);
}

/* the page in the format of the tags, through pixmdlz's renderer. A palette format asked of a
   page without a palette that fits gets a palette made here: a grey ramp for a grey page, else fixed
   colours, red, green and blue in 3, 3 and 2 bits (256 colours) or 1, 2 and 1 bits (16 colours). */
static int from_render(Drv *root)
{
  State *s = &root->st;
  PixTiffRaster *r = &s->r;
  int64_t page = s->pixm, settings;
  int pbps = pixm_get(page, 258, 1), ppho = pixm_get(page, 262, 1), pspp = pixm_get(page, 277, 1), fmt, invert = 0, rc;
  int own, rgb, rs, gs, rm, gm, bm;   /* a palette made here; of fixed colours; their shifts and masks */
  unsigned char *buf = NULL;
  size_t i;
  state_free(s);
  r->width = pixm_get(page, 256, 0); r->height = pixm_get(page, 257, 0);
  r->bps = (int)get_long(root, 258, 1); r->spp = (int)get_long(root, 277, 1); r->photometric = (int)get_long(root, 262, 1);
  if (r->spp == 1 && !(r->bps == 1 || r->bps == 4 || r->bps == 8)) r->bps = 8;
  if (r->spp == 1 && r->bps == 1 && r->photometric == 3) r->photometric = 1;
  if (r->spp != 1) { r->spp = 3; r->bps = 8; r->photometric = 2; }
  own = r->photometric == 3 && !(ppho == 3 && pbps <= r->bps);
  rgb = own && (pspp >= 3 || ppho == 3);      /* fixed colours, from the page rendered R,G,B */
  rs = r->bps == 8 ? 5 : 3; gs = r->bps == 8 ? 2 : 1; rm = r->bps == 8 ? 7 : 1; gm = r->bps == 8 ? 7 : 3; bm = r->bps == 8 ? 3 : 1;
  if (r->spp == 3 || rgb) fmt = 0x7300100;
  else if (r->bps == 1) { fmt = 0; invert = r->photometric == 1; }
  else { fmt = ((r->bps - 1) << 24) | (r->photometric == 3 ? 2 << 20 : 0); invert = r->photometric == 0; }
  r->xres_n = (int)get_long(root, 282, 0); r->xres_d = 1;
  r->yres_n = (int)get_long(root, 283, 0); r->yres_d = 1;
  r->stride = ((size_t)r->width * r->bps * r->spp + 7) / 8;
  if (!(r->data = calloc(r->stride * (size_t)r->height + 1, 1))) return PIXERR_NOMEM;
  if (rgb && !(buf = malloc((size_t)r->width * 3 * r->height + 1))) return PIXERR_NOMEM;
  if ((rc = PixmSettingsNew(&settings, 0))) { free(buf); return rc; }
  rc = r->height > 0 ? PixmRectGetEx(page, settings, 0, 0, rgb ? buf : r->data, rgb ? r->width * 3 : (int)r->stride, invert, fmt) : 0;
  PixmSettingsFree(settings);
  for (i = 0; !rc && rgb && i < (size_t)r->width * r->height; i++) {
    unsigned char *c = buf + 3 * i;
    int v = c[0] * (rm + 1) / 256 << rs | c[1] * (gm + 1) / 256 << gs | c[2] * (bm + 1) / 256;
    r->data[r->stride * (i / r->width) + i % r->width * r->bps / 8] |= (unsigned char)(r->bps == 4 && i % r->width % 2 == 0 ? v << 4 : v);
  }
  free(buf);
  if (rc) return rc;
  if (own) {
    int n = 1 << r->bps, k;
    if (!(r->colormap = malloc((size_t)n * 6))) return PIXERR_NOMEM;
    for (k = 0; k < n; k++) {
      r->colormap[k] = (unsigned short)(rgb ? (k >> rs & rm) * 65535 / rm : k * 65535 / (n - 1));
      r->colormap[n + k] = (unsigned short)(rgb ? (k >> gs & gm) * 65535 / gm : r->colormap[k]);
      r->colormap[2 * n + k] = (unsigned short)(rgb ? (k & bm) * 65535 / bm : r->colormap[k]);
    }
    r->ncolors = n;
  } else if (r->photometric == 3) {
    int pal, n;
    if ((rc = PixmPageGet(page, 320, &pal))) return rc;
    if (!(rc = PixmPaletteGet(pal, 1824, &n)) && n > 0) {
      if (!(r->colormap = malloc((size_t)n * 6))) rc = PIXERR_NOMEM;
      else if (!(rc = PixmPaletteGetColors(pal, 0, n, (short *)r->colormap))) r->ncolors = n;
    }
    PixmPaletteRelease(pal);
    if (rc) return rc;
  }
  return 0;
}

static int from_start(Drv *root, Drv *lvl, int cmd)
{
  int rc;
  (void)lvl;
  if (cmd == CMD_START_PAGE && (rc = from_render(root))) { state_free(&root->st); return rc; }
  return send_next(root, cmd, 0, 0);
}

/* ---- stubdrv: everything goes to the PixMain callback of tag 1898 ---- */
static const TagDef s_stubTags[] = { { TAG_PIXMAIN, T_POINTER, 0 }, { 0, 0, 0 } };

static void stub_changed(Drv *root, int id)
{
  if (id == TAG_PIXMAIN) root->entry = (PixMainFn)(intptr_t)get_long(root, TAG_PIXMAIN, 0);
}

/* ---- the drivers ---- */
static const DrvClass s_classes[] = {
  { "PIXFREAD", 0, s_readTags, NULL, read_start, source_send, read_changed, NULL, NULL, 0 },
  { "PIXFPACK", 0, s_packTags, NULL, NULL, pack_send, NULL, NULL, s_packChoices, 1 },
  { "PIXMISIS", 0, s_misisTags, pixm_init, NULL, misis_send, NULL, NULL, NULL, 0 },
  { "FROMPIXM", 0, s_fromTags, from_init, from_start, source_send, NULL, from_autopipe, NULL, 0 },
  { "stubdrv", 0, s_stubTags, NULL, NULL, NULL, stub_changed, NULL, NULL, 0 },
};
static const DrvClass s_entryClass = { "MiniDriver", 0, NULL, NULL, NULL, NULL, NULL, NULL, NULL, 0 };

int PixDfltInitialize(void) { return 0; }

static Drv *drv_new(const DrvClass *cls)
{
  Drv *d = calloc(1, sizeof(Drv));
  const TagDef *t;
  if (!d) return NULL;
  d->hModule = module_handle();
  d->cls = cls;
  d->root = d;
  for (t = cls->tags; t && t->id; t++) {
    Tag *nt = tag_add(d, t->id, t->type);
    if (!nt) { drv_free_tags(d); free(d); return NULL; }
    if (t->type == T_ASCII) nt->s = strdup(t->s ? t->s : "");
    else if (tag_len(nt, 1) == 0) nt->v[0] = t->value;
  }
  return d;
}

int PixDrvOpen(const char *name, Drv **drv)
{
  size_t i, n = name ? strcspn(name, ",") : 0;
  if (!drv) return PIXERR_PARAM;
  for (i = 0; i < sizeof(s_classes) / sizeof(s_classes[0]); i++)
    if (strlen(s_classes[i].name) == n && !strncasecmp(s_classes[i].name, name, n))
      return (*drv = drv_new(&s_classes[i])) ? 0 : PIXERR_NOMEM;
  if (strlen(g_scanClass.name) == n && !strncasecmp(g_scanClass.name, name, n))
    return (*drv = drv_new(&g_scanClass)) ? 0 : PIXERR_NOMEM;
  return PIXERR_DRIVER;
}

int PixDrvOpenEntry(PixMainFn entry, Drv **drv)
{
  if (!entry || !drv) return PIXERR_PARAM;
  if (!(*drv = drv_new(&s_entryClass))) return PIXERR_NOMEM;
  (*drv)->entry = entry;
  return 0;
}

int PixDrvClose(Drv *h)
{
  if (!h) return PIXERR_HANDLE;
  if (h == h->root) {
    state_free(&h->st);
    if (h->cls->close) h->cls->close(h);
  }
  drv_free_tags(h);
  free(h);
  return 0;
}

int PixDrvInitialize(Drv *h, const char *name, int64_t param)
{
  (void)name;
  if (!h) return PIXERR_HANDLE;
  if (h->root->entry) return h->root->entry((int64_t)(intptr_t)h->root, 1312, param, 0);   /* Initialize */
  return h->root->cls->init ? h->root->cls->init(h->root, param) : 0;
}

int PixDrvLink(Drv *h, Drv *next)
{
  if (!h) return PIXERR_HANDLE;
  h->root->next = next;
  return 0;
}

int PixDrvStart(Drv *h, Drv *parent, int cmd, Drv **sub)
{
  Drv *root, *s;
  int rc;
  if (!h || !sub) return PIXERR_HANDLE;
  root = h->root;
  if (!(s = calloc(1, sizeof(Drv)))) return PIXERR_NOMEM;
  s->hModule = root->hModule;
  s->cls = root->cls;
  s->root = root;
  s->parent = parent ? parent : root;
  s->level = s->parent->level + 1;
  rc = root->entry ? root->entry((int64_t)(intptr_t)root, cmd, 0, 0)
       : root->cls->start ? root->cls->start(root, s, cmd) : send_next(root, cmd, 0, 0);
  if (rc < 0) { free(s); return rc; }
  *sub = s;
  return 0;
}

static int drv_send(Drv *h, int msg, int64_t p1, int64_t p2)
{
  Drv *root = h->root;
  int id = (int)(p1 & 0xFFFF), idx = (int)((p1 >> 16) & 0xFFFF), i, rc = 0;
  switch (msg) {
    case MSG_SET_LENGTH: return PixTagSetLength(h, (int)p1, (int)p2);
    case MSG_SET_LONG: return set_value(h, id, idx, T_LONG, p2);
    case MSG_SET_LONG_PTR: return set_value(h, id, idx, T_POINTER, p2);
    case MSG_SET_ASCII: return PixTagSetAscii(h, id, (const char *)(intptr_t)p2);
    case MSG_GET_LONG: return PixTagGetLong(h, id, idx, 0, (int *)(intptr_t)p2);
    case MSG_GET_LONG_PTR: return PixTagGetLongPtr(h, id, idx, 0, (int64_t *)(intptr_t)p2);
    case MSG_GET_RATIONAL: return PixTagGetRational(h, id, idx, 0, (RAT *)(intptr_t)p2);
    case MSG_SET_SHORT_MANY: case MSG_SET_BYTE_MANY: case MSG_SET_LONG_MANY: case MSG_SET_LONG_PTR_MANY:
      if ((rc = PixTagSetLength(h, id, idx)) < 0) return rc;
      for (i = 0; i < idx && rc >= 0; i++) {
        int64_t v = msg == MSG_SET_SHORT_MANY ? ((int16_t *)(intptr_t)p2)[i] : msg == MSG_SET_BYTE_MANY ? ((uint8_t *)(intptr_t)p2)[i]
                  : msg == MSG_SET_LONG_MANY ? ((int32_t *)(intptr_t)p2)[i] : ((int64_t *)(intptr_t)p2)[i];
        rc = set_value(h, id, i, msg == MSG_SET_LONG_PTR_MANY ? T_POINTER : T_LONG, v);
      }
      return rc;
    case MSG_TAG_RESET: return tag_reset(h, (int)p1);
    case 294: return 0;                           /* area preview callback: no dialogs */
  }
  if (root->entry) return root->entry((int64_t)(intptr_t)h, msg, p1, p2);
  return root->cls->send ? root->cls->send(root, h, msg, p1, p2) : send_next(root, msg, p1, p2);
}

int PixDrvSend(Drv *h, int msg, int64_t p1, int64_t p2)
{
  return h ? drv_send(h, msg, p1, p2) : PIXERR_HANDLE;
}

int PixDrvGetString(Drv *h, int id, char *buffer)
{
  if (!h || !buffer) return PIXERR_HANDLE;
  snprintf(buffer, 261, "%s", id == -8388608 ? "" : h->root->cls->name);   /* the version: none */
  return 0;
}

int PixDrvGetLevel(Drv *h) { return h ? h->root->cls->level : PIXERR_HANDLE; }

int PixDrvGetModelName(Drv *h, int index, char *model, int size)
{
  if (!h) return PIXERR_HANDLE;
  if (!h->root->cls->model || index != 0) return PIXERR_TAG;   /* one model a scanner, none a file driver */
  snprintf(model, size, "%s", h->root->cls->model);
  return 0;
}

int PixDrvDialog(Drv *h, void *parent, int type, int settings)
{
  (void)parent; (void)type; (void)settings;
  return h ? 2 : PIXERR_HANDLE;                      /* IDCANCEL: no dialogs */
}

int PixAreaDialogSetCallback(Drv *h, int64_t callback, int param)
{
  (void)callback; (void)param;
  return h ? 0 : PIXERR_HANDLE;
}

/* ---- auto-pipe ---- */
int PixAutoPipeInitEx(int checkDriver) { (void)checkDriver; return 0; }
int PixAutoPipeDone(void) { return 0; }

int PixAutoPipeIsis(Drv *h, const TAGLIST *wanted, char *pipe)
{
  if (!h || !wanted || !pipe) return PIXERR_PARAM;
  pipe[0] = 0;
  if (h->root->cls->autopipe) h->root->cls->autopipe(h->root, wanted);
  return 0;
}
