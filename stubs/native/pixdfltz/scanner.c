/*
 * Stand-in (outside code, not part of this project): the scanner of the pixdfltz stand-in, a
 * device with no canned pages, with the scanner selections, the connected-scanner monitor and
 * driver installation. The driver is FOLDSCAN, level 1 (a scanner), model "Folder Scanner",
 * installed beside this library and always connected.
 *
 * Its feeder is the folder that the environment variable ZALDERIX_SCAN_DIR names: each page of
 * each image file there (what the pixtiffz stand-in reads: TIFF), files in name order (bytewise),
 * is one sheet side. A scan takes the next side after the last one taken; when the folder has no
 * more, the feeder is empty (CheckPage answers NoPage, StartPage fails with -4589). Files added
 * with later names feed on; naming another folder starts from its first file. The scan source
 * (1284) tells the sides, reported in PixEDside (1290): simplex (3) front, duplex (4) front and
 * back in turn, reverse (5) back and front in turn, back only (6) back; after the feeder has been
 * empty the next side is the first of a sheet again.
 *
 * A side goes out as stored (pixels, format, resolution; with no resolution, the resolution
 * setting's). The settings (colour format, compression, resolution, dither, contrast, brightness,
 * paper, job separator, scan-ahead, detection switches) refuse values their choices do not hold,
 * are kept, saved and restored; they do not change the sides. Samples per pixel brings bits per
 * sample and photometric along (3: 8 and RGB; 1 after RGB: a grey photometric). Every side is
 * sent on with the tag 0x1765 (1 when blank: fewer than one pixel in a thousand darker than mid
 * grey) and, when the endorser prints (0x1712 not 0) on that side (0x1713), the endorser string
 * (0x1714) with its tokens filled in (tag 0x720) and the counter printed (0x722), which starts at
 * 0x723 and steps by 0x724, with 0x725 digits. With blank page deletion on (0x1706), a blank side is taken out of
 * the feeder when the feeder is checked or a page started, and reported with the tag 0x1725; it
 * is counted by the endorser unless 0x1707 is 1 (skip). With the job separator setting (0x1701)
 * at any value but 0 (off), each page of a file whose name begins with "separator" is a job
 * separator sheet: after it the tag 1295 reads 1 (after any other side 0). No mode stops the
 * feeder at one: the framework has no error for a separator sheet. The stand-in finds no
 * barcodes or patch codes, and scans no pages ahead.
 *
 * Selections list the scanner for the default driver directory, or for a custom one that is this
 * library's folder. The connected-scanner monitor starts and never calls back. An installation
 * asks whether to install the driver of the .inf file, then tells that the stand-in installs
 * nothing, and completes.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <libgen.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include "pixdfltz.h"

#define SCAN_DIR_SETTING "ZALDERIX_SCAN_DIR"
#define DRIVER "FOLDSCAN"
#define MODEL "Folder Scanner"

/* ---- pixtiffz, linked ---- */
int PixIFEnvNew(int64_t *env);
int PixIFDocNew(int64_t env, int64_t *doc);
int PixIFDocFree(int64_t doc);
int PixIFDocOpen(int64_t doc);
int PixIFDocPageCount(int64_t doc);
int64_t PixIFDocTags(int64_t doc);
int64_t PixtTagNew(int tagId, int type, int count);
int PixtTagSetData(int64_t tag, int index, int type, int count, void *data);
int PixtListInsert(int64_t list, int64_t tag);

enum {
  TAG_SPP = 277, TAG_BPS = 258, TAG_PHOTOMETRIC = 262, TAG_COMPRESSION = 259, TAG_XRES = 282, TAG_YRES = 283,
  TAG_DITHER = 1280, TAG_CONTRAST = 1281, TAG_BRIGHTNESS = 1282, TAG_PAPER = 1283, TAG_SOURCE = 1284,
  TAG_ACDWINDOW = 1287, TAG_SIDE = 1290, TAG_FEEDER = 1293, TAG_JOBSEP_FOUND = 1295, TAG_SCANNERS = 1537,
  TAG_ENDORSED = 0x720, TAG_COUNTER = 0x722, TAG_COUNTER_START = 0x723, TAG_COUNTER_STEP = 0x724, TAG_COUNTER_DIGITS = 0x725,
  TAG_JOBSEP = 0x1701, TAG_AHEAD = 0x1702, TAG_AHEAD_CAPS = 0x1703, TAG_AHEAD_MAX = 0x1705,
  TAG_BLANKDEL = 0x1706, TAG_BLANKDEL_SKIP = 0x1707,
  TAG_END_MODE = 0x1710, TAG_END_ORIENTATION = 0x1711, TAG_END_PRINT = 0x1712, TAG_END_SIDE = 0x1713,
  TAG_END_STRING = 0x1714, TAG_END_EXAMPLE = 0x1715, TAG_END_YOFFSET = 0x1716, TAG_END_FONT = 0x1717,
  TAG_END_COUNTERS = 0x1719, TAG_TOKENS = 0x1722, TAG_TOKENS_MASK = 0x1723, TAG_TOKEN_DISPLAY = 0x1724,
  TAG_TOKEN_KEYBOARD = 0x1726, TAG_DATE_SEPARATOR = 0x1727, TAG_TIME_SEPARATOR = 0x1728,
  TAG_BARCODES = 0x1730, TAG_PATCHCODES = 0x1732,
  TAG_DELETED = 0x1725, TAG_BLANK = 0x1765
};

/* ---- tags (reset and restored in this order: a tag after the tags its choice or value follows) ---- */
static const TagDef s_tags[] = {
  { TAG_SPP, T_LONG, 1 }, { TAG_BPS, T_LONG, 1 }, { TAG_PHOTOMETRIC, T_LONG, 0 }, { TAG_COMPRESSION, T_LONG, 1 },
  { TAG_XRES, T_RATIONAL, (int64_t)200 << 32 | 1 }, { TAG_YRES, T_RATIONAL, (int64_t)200 << 32 | 1 },
  { TAG_DITHER, T_ASCII, 0, "None" }, { TAG_CONTRAST, T_LONG, 128 }, { TAG_BRIGHTNESS, T_LONG, 128 },
  { TAG_PAPER, T_ASCII, 0, "A4" }, { TAG_SOURCE, T_LONG, 3 }, { TAG_ACDWINDOW, T_LONG, 0 }, { TAG_SIDE, T_LONG, 0 },
  { TAG_FEEDER, T_LONG, 1 }, { TAG_JOBSEP_FOUND, T_LONG, 0 }, { TAG_SCANNERS, T_ASCII, 0, MODEL },
  { TAG_JOBSEP, T_LONG, 0 }, { TAG_AHEAD, T_LONG, 0 }, { TAG_AHEAD_CAPS, T_LONG, 1 }, { TAG_AHEAD_MAX, T_LONG, 0 },
  { TAG_BLANKDEL, T_LONG, 0 }, { TAG_BLANKDEL_SKIP, T_LONG, 0 },
  { TAG_END_MODE, T_LONG, 0 }, { TAG_END_ORIENTATION, T_LONG, 0 }, { TAG_END_PRINT, T_LONG, 0 }, { TAG_END_SIDE, T_LONG, 0 },
  { TAG_END_EXAMPLE, T_ASCII, 0, "" }, { TAG_END_STRING, T_ASCII, 0, "" }, { TAG_END_YOFFSET, T_LONG, 0 },
  { TAG_END_FONT, T_ASCII, 0, "Regular" }, { TAG_END_COUNTERS, T_LONG, 1 },
  { TAG_TOKENS_MASK, T_LONG, 0 }, { TAG_TOKEN_DISPLAY, T_ASCII, 0, "" }, { TAG_TOKEN_KEYBOARD, T_ASCII, 0, "" },
  { TAG_TOKENS, T_ASCII, 0, "%C1%" }, { TAG_DATE_SEPARATOR, T_ASCII, 0, "/" }, { TAG_TIME_SEPARATOR, T_ASCII, 0, ":" },
  { TAG_COUNTER_START, T_LONG, 1 }, { TAG_COUNTER_STEP, T_LONG, 1 }, { TAG_COUNTER_DIGITS, T_LONG, 5 }, { TAG_COUNTER, T_LONG, 1 },
  { TAG_BARCODES, T_LONG, 0 }, { TAG_PATCHCODES, T_LONG, 0 }, { 0, 0, 0 }
};

/* ---- endorser tokens: the digit ones, the letter one, the month one (EndorserTokenTypes 2, 4, 8) ---- */
static char *s_tokens[] = { "%C1%", "%DATE%", "%TIME%", "%YEAR%", "%MONTH%", "%DAY%", "%WEEKDAY%", "%MONTHNAME%" };
static const char *const s_tokenNames[] = { "Counter", "Date", "Time", "Year", "Month", "Day", "Day of the week", "Name of the month" };
#define NTOKENS ((int)(sizeof(s_tokens) / sizeof(s_tokens[0])))

/* ---- choices ---- */
#define LIST(tag, type, v) { CHOICE_LIST, tag, type, (int)(sizeof(v) / sizeof(v[0])), v, NULL }
#define RANGE(tag, v) { CHOICE_RANGE, tag, T_LONG, 3, v, NULL }
#define BRANCH(tag, cond, nodes) { CHOICE_BRANCH, tag, T_LONG, (int)(sizeof(nodes) / sizeof(nodes[0])), cond, nodes }

static int s_spp[] = { 1, 3 }, s_grey[] = { 1 }, s_colour[] = { 3 }, s_bpsGrey[] = { 1, 4, 8 }, s_bpsColour[] = { 8 };
static int s_phoGrey[] = { 0, 1 }, s_phoColour[] = { 2 }, s_compression[] = { 1 }, s_source[] = { 3, 4, 5, 6 };
static int s_level[] = { 0, 255, 1 }, s_aheadMax[] = { 0, 50, 1 }, s_yOffset[] = { 0, 100, 1 };
static int s_onOff[] = { 0, 1 }, s_jobSep[] = { 0, 1, 2, 3, 4, 5, 6 }, s_print[] = { 0, 1, 2 }, s_orientation[] = { 0, 1, 2, 3 };
static int s_digitsOnly[] = { 1 | 4 | 8 }, s_lettersOnly[] = { 1 | 2 | 8 }, s_monthsOnly[] = { 1 | 2 | 4 };
static RAT s_resolution[] = { { 75, 1 }, { 100, 1 }, { 150, 1 }, { 200, 1 }, { 240, 1 }, { 300, 1 }, { 400, 1 }, { 600, 1 } };
static char *s_dither[] = { "None", "Bayer", "Error diffusion" }, *s_paper[] = { "A4", "A5", "Letter", "Legal" };
static char *s_font[] = { "Regular", "Bold" }, *s_models[] = { MODEL };

static PixChoiceNode s_greyFormats[] = { LIST(TAG_BPS, T_LONG, s_bpsGrey), LIST(TAG_PHOTOMETRIC, T_LONG, s_phoGrey) };
static PixChoiceNode s_colourFormats[] = { LIST(TAG_BPS, T_LONG, s_bpsColour), LIST(TAG_PHOTOMETRIC, T_LONG, s_phoColour) };
static PixChoiceNode s_digitTokens[] = { { CHOICE_LIST, TAG_TOKENS, T_ASCII, 6, s_tokens, NULL } };
static PixChoiceNode s_letterTokens[] = { { CHOICE_LIST, TAG_TOKENS, T_ASCII, 1, s_tokens + 6, NULL } };
static PixChoiceNode s_monthTokens[] = { { CHOICE_LIST, TAG_TOKENS, T_ASCII, 1, s_tokens + 7, NULL } };

static PixChoiceNode s_choices[] = {
  LIST(TAG_SPP, T_LONG, s_spp), BRANCH(TAG_SPP, s_grey, s_greyFormats), BRANCH(TAG_SPP, s_colour, s_colourFormats),
  LIST(TAG_COMPRESSION, T_LONG, s_compression), LIST(TAG_XRES, T_RATIONAL, s_resolution), LIST(TAG_YRES, T_RATIONAL, s_resolution),
  LIST(TAG_DITHER, T_ASCII, s_dither), RANGE(TAG_CONTRAST, s_level), RANGE(TAG_BRIGHTNESS, s_level),
  LIST(TAG_PAPER, T_ASCII, s_paper), LIST(TAG_SOURCE, T_LONG, s_source), LIST(TAG_SCANNERS, T_ASCII, s_models),
  LIST(TAG_JOBSEP, T_LONG, s_jobSep), LIST(TAG_AHEAD, T_LONG, s_onOff), RANGE(TAG_AHEAD_MAX, s_aheadMax),
  LIST(TAG_BLANKDEL, T_LONG, s_onOff), LIST(TAG_BLANKDEL_SKIP, T_LONG, s_onOff),
  LIST(TAG_END_MODE, T_LONG, s_onOff), LIST(TAG_END_ORIENTATION, T_LONG, s_orientation), LIST(TAG_END_PRINT, T_LONG, s_print),
  LIST(TAG_END_SIDE, T_LONG, s_onOff), RANGE(TAG_END_YOFFSET, s_yOffset), LIST(TAG_END_FONT, T_ASCII, s_font),
  BRANCH(TAG_TOKENS_MASK, s_digitsOnly, s_digitTokens), BRANCH(TAG_TOKENS_MASK, s_lettersOnly, s_letterTokens),
  BRANCH(TAG_TOKENS_MASK, s_monthsOnly, s_monthTokens), { CHOICE_LIST, TAG_TOKENS, T_ASCII, NTOKENS, s_tokens, NULL },
  LIST(TAG_BARCODES, T_LONG, s_onOff), LIST(TAG_PATCHCODES, T_LONG, s_onOff)
};

/* ---- the endorser ---- */
static const char *ascii(Drv *root, int id)
{
  Tag *t = tag_own(root, id);
  return t && t->s ? t->s : "";
}

/* the text the endorser prints: the string with its tokens filled in, the counter at value */
static void endorse_text(Drv *root, const char *s, int64_t value, char *out, size_t size)
{
  const char *ds = ascii(root, TAG_DATE_SEPARATOR), *ts = ascii(root, TAG_TIME_SEPARATOR);
  time_t now = time(NULL);
  struct tm tm;
  size_t k = 0;
  int i;
  char v[256];
  localtime_r(&now, &tm);
  out[0] = 0;
  while (*s && k + 1 < size) {
    for (i = 0; *s == '%' && i < NTOKENS && strncmp(s, s_tokens[i], strlen(s_tokens[i])); i++) ;
    if (*s != '%' || i == NTOKENS) { out[k++] = *s++; out[k] = 0; continue; }
    switch (i) {
      case 0: snprintf(v, sizeof(v), "%0*lld", (int)get_long(root, TAG_COUNTER_DIGITS, 1), (long long)value); break;
      case 1: snprintf(v, sizeof(v), "%04d%.60s%02d%.60s%02d", tm.tm_year + 1900, ds, tm.tm_mon + 1, ds, tm.tm_mday); break;
      case 2: snprintf(v, sizeof(v), "%02d%.60s%02d%.60s%02d", tm.tm_hour, ts, tm.tm_min, ts, tm.tm_sec); break;
      case 3: snprintf(v, sizeof(v), "%04d", tm.tm_year + 1900); break;
      case 4: snprintf(v, sizeof(v), "%02d", tm.tm_mon + 1); break;
      case 5: snprintf(v, sizeof(v), "%02d", tm.tm_mday); break;
      default: strftime(v, sizeof(v), i == 6 ? "%a" : "%b", &tm); break;
    }
    k += snprintf(out + k, size - k, "%s", v);
    if (k >= size) k = size - 1;
    s += strlen(s_tokens[i]);
  }
}

static void scan_changed(Drv *root, int id)
{
  char text[1024];
  int i;
  switch (id) {
    case TAG_TOKENS:                               /* the token chosen: its description and example */
      for (i = 0; i < NTOKENS && strcmp(s_tokens[i], ascii(root, TAG_TOKENS)); i++) ;
      endorse_text(root, i < NTOKENS ? s_tokens[i] : "", get_long(root, TAG_COUNTER, 1), text, sizeof(text));
      PixTagSetAscii(root, TAG_TOKEN_KEYBOARD, i < NTOKENS ? s_tokenNames[i] : "");
      PixTagSetAscii(root, TAG_TOKEN_DISPLAY, text);
      break;
    case TAG_SPP:                                  /* the other two colour format tags follow */
      if (get_long(root, TAG_SPP, 1) == 3) {
        set_value(root, TAG_BPS, 0, T_LONG, 8);
        set_value(root, TAG_PHOTOMETRIC, 0, T_LONG, 2);
      } else if (get_long(root, TAG_PHOTOMETRIC, 0) == 2)
        set_value(root, TAG_PHOTOMETRIC, 0, T_LONG, get_long(root, TAG_BPS, 1) == 1 ? 0 : 1);
      break;
    case TAG_COUNTER_START:
      set_value(root, TAG_COUNTER, 0, T_LONG, get_long(root, TAG_COUNTER_START, 1));
      break;
    case TAG_END_STRING: case TAG_COUNTER: case TAG_COUNTER_DIGITS: case TAG_DATE_SEPARATOR: case TAG_TIME_SEPARATOR:
      endorse_text(root, ascii(root, TAG_END_STRING), get_long(root, TAG_COUNTER, 1), text, sizeof(text));
      PixTagSetAscii(root, TAG_END_EXAMPLE, text);
      break;
  }
}

static int endorses(Drv *root, int side)
{
  return get_long(root, TAG_END_PRINT, 0) != 0 && get_long(root, TAG_END_SIDE, 0) == side;
}

static int count(Drv *root)
{
  return set_value(root, TAG_COUNTER, 0, T_LONG, get_long(root, TAG_COUNTER, 1) + get_long(root, TAG_COUNTER_STEP, 1));
}

/* ---- the feeder ---- */
typedef struct {
  char *dir;                       /* the folder fed from */
  char *name;                      /* the file of the last side taken, NULL before the first */
  int page;                        /* its page, from 1 */
  int sides;                       /* sides taken since the feeder was empty */
} Feed;

static Feed *feed(Drv *root)
{
  Feed *f = root->data ? root->data : (root->data = calloc(1, sizeof(Feed)));
  const char *dir = getenv(SCAN_DIR_SETTING);
  if (f && (dir ? !f->dir || strcmp(dir, f->dir) : f->dir != NULL)) {   /* another folder: from its start */
    free(f->dir); free(f->name);
    f->dir = dir ? strdup(dir) : NULL;
    f->name = NULL; f->page = f->sides = 0;
  }
  return f;
}

static void scan_close(Drv *root)
{
  Feed *f = root->data;
  if (f) { free(f->dir); free(f->name); free(f); }
  root->data = NULL;
}

static void raster_free(PixTiffRaster *r)
{
  free(r->data); free(r->colormap);
  r->data = NULL; r->colormap = NULL;
}

/* page (from 1) of an image file, its pixels copied into r; 0 when the file has no such page or is no image */
static int file_page(const char *path, int page, PixTiffRaster *r)
{
  static int64_t env;
  int64_t doc, tag;
  int len = (int)strlen(path) + 1, ok = 0;
  PixTiffRaster src;
  if ((!env && PixIFEnvNew(&env)) || PixIFDocNew(env, &doc)) return 0;
  tag = PixtTagNew(0x900, T_ASCII, len);
  if (tag && !PixtTagSetData(tag, 0, T_ASCII, len, (void *)path) && !PixtListInsert(PixIFDocTags(doc), tag)
      && !PixIFDocOpen(doc) && page <= PixIFDocPageCount(doc) && !PixIFDocPageRaster(doc, page, &src)) {
    *r = src;
    r->data = malloc(src.stride * (size_t)src.height + 1);
    r->colormap = src.ncolors ? malloc((size_t)src.ncolors * 6) : NULL;
    if ((ok = r->data && (!src.ncolors || r->colormap))) {
      memcpy(r->data, src.data, src.stride * (size_t)src.height);
      if (src.ncolors) memcpy(r->colormap, src.colormap, (size_t)src.ncolors * 6);
    } else raster_free(r);
  }
  PixIFDocFree(doc);
  return ok;
}

static int visible(const struct dirent *e) { return e->d_name[0] != '.'; }
static int by_name(const struct dirent **a, const struct dirent **b) { return strcmp((*a)->d_name, (*b)->d_name); }

/* the side after the last one taken: its file, page and pixels; 1 when the feeder is empty */
static int feed_peek(Feed *f, char **name, int *page, PixTiffRaster *r)
{
  struct dirent **list;
  struct stat st;
  char path[PATH_MAX];
  int n = f->dir ? scandir(f->dir, &list, visible, by_name) : -1, i, rc = 1;
  for (i = 0; i < n; i++) {
    int order = f->name ? strcmp(list[i]->d_name, f->name) : 1, from = order > 0 ? 1 : f->page + 1;
    snprintf(path, sizeof(path), "%s/%s", f->dir, list[i]->d_name);
    if (rc == 1 && order >= 0 && !stat(path, &st) && S_ISREG(st.st_mode) && file_page(path, from, r)) {
      *name = strdup(list[i]->d_name);
      *page = from;
      rc = *name ? 0 : PIXERR_NOMEM;
      if (rc) raster_free(r);
    }
    free(list[i]);
  }
  if (n >= 0) free(list);
  return rc;
}

/* PixPageSide (0 front, 1 back) of the side at index n of a sheet stack */
static int side_of(Drv *root, int n)
{
  switch (get_long(root, TAG_SOURCE, 3)) {
    case 4: return n % 2;
    case 5: return 1 - n % 2;
    case 6: return 1;
    default: return 0;
  }
}

/* blank: fewer than one pixel in a thousand darker than mid grey */
static int blank(const PixTiffRaster *r)
{
  int64_t dark = 0;
  int x, y, c, v, max = (1 << r->bps) - 1;
  for (y = 0; y < r->height; y++) {
    const unsigned char *row = r->data + (size_t)y * r->stride;
    for (x = 0; x < r->width; x++) {
      if (r->spp >= 3) v = (row[3 * x] * 299 + row[3 * x + 1] * 587 + row[3 * x + 2] * 114) / 1000;
      else {
        c = (row[x * r->bps / 8] >> (8 - r->bps - x * r->bps % 8)) & max;
        if (r->photometric == 3 && c < r->ncolors)
          v = (r->colormap[c] * 299 + r->colormap[r->ncolors + c] * 587 + r->colormap[2 * r->ncolors + c] * 114) / 1000 >> 8;
        else v = (r->photometric == 0 ? max - c : c) * 255 / max;
      }
      dark += v < 128;
    }
  }
  return dark * 1000 < (int64_t)r->width * r->height;
}

/* takes the next side into root->st.r (take 0: looks at it only), first taking out the blank
   sides before it when blank page deletion is on; 1 when the feeder is empty */
static int feed_next(Drv *root, int take, int *side)
{
  Feed *f = feed(root);
  PixTiffRaster r;
  char *name;
  int page, rc, del;
  if (!f) return PIXERR_NOMEM;
  while (!(rc = feed_peek(f, &name, &page, &r))) {
    *side = side_of(root, f->sides);
    del = get_long(root, TAG_BLANKDEL, 0) == 1 && blank(&r);
    if (!del && !take) { free(name); raster_free(&r); return 0; }
    free(f->name);
    f->name = name; f->page = page; f->sides++;
    if (!del) {
      state_free(&root->st);
      root->st.r = r;
      return 0;
    }
    raster_free(&r);
    if (get_long(root, TAG_BLANKDEL_SKIP, 0) == 0 && endorses(root, *side) && (rc = count(root))) return rc;
    if ((rc = send_one(root, TAG_DELETED, 1)) < 0) return rc;
  }
  if (rc == 1) f->sides = 0;
  return rc;
}

/* ---- the driver ---- */
static int scan_init(Drv *root, int64_t param)
{
  (void)param;
  scan_changed(root, TAG_TOKENS);
  scan_changed(root, TAG_END_STRING);
  return 0;
}

static int scan_start(Drv *root, Drv *lvl, int cmd)
{
  PixTiffRaster *r = &root->st.r;
  int rc, side;
  (void)lvl;
  if (cmd == CMD_START_PAGE) {
    if ((rc = feed_next(root, 1, &side))) return rc < 0 ? rc : PIXERR_EMPTY;
    if (!r->xres_n) { r->xres_n = (int)get_long(root, TAG_XRES, 200); r->xres_d = 1; }
    if (!r->yres_n) { r->yres_n = (int)get_long(root, TAG_YRES, 200); r->yres_d = 1; }
    if ((rc = set_value(root, TAG_SIDE, 0, T_LONG, side))
        || (rc = set_value(root, TAG_JOBSEP_FOUND, 0, T_LONG, get_long(root, TAG_JOBSEP, 0) != 0
                           && !strncmp(((Feed *)root->data)->name, "separator", 9)))) return rc;
  }
  return send_next(root, cmd, 0, 0);
}

/* what goes with a side: blank or not, and what the endorser printed */
static int report(Drv *root)
{
  char text[1024];
  int64_t value = get_long(root, TAG_COUNTER, 1);
  int rc = send_one(root, TAG_BLANK, blank(&root->st.r));
  if (rc < 0 || !endorses(root, (int)get_long(root, TAG_SIDE, 0))) return rc < 0 ? rc : 0;
  endorse_text(root, ascii(root, TAG_END_STRING), value, text, sizeof(text));
  if ((rc = send_next(root, MSG_SET_LENGTH, TAG_ENDORSED, (int64_t)strlen(text))) < 0
      || (rc = send_next(root, MSG_SET_ASCII, TAG_ENDORSED, (int64_t)(intptr_t)text)) < 0
      || (rc = send_one(root, TAG_COUNTER, value)) < 0) return rc;
  return count(root);
}

static int scan_send(Drv *root, Drv *lvl, int msg, int64_t p1, int64_t p2)
{
  int rc, side;
  switch (msg) {
    case CMD_CHECK_PAGE:                           /* StackPage: 1 no page, 2 a page */
      rc = feed_next(root, 0, &side);
      return rc < 0 ? rc : rc ? 1 : 2;
    case CMD_FORWARD_TAGS:
      if ((rc = report(root))) return rc;
      break;
  }
  return source_send(root, lvl, msg, p1, p2);
}

INTERNAL const DrvClass g_scanClass = {
  DRIVER, 1, s_tags, scan_init, scan_start, scan_send, scan_changed, NULL,
  s_choices, (short)(sizeof(s_choices) / sizeof(s_choices[0])), 1, MODEL, scan_close
};

/* ---- selections: the scanner, installed beside this library ---- */
typedef struct { int found, built; } Selection;

static const char *library(void)
{
  Dl_info info;
  return dladdr((void *)library, &info) && info.dli_fname ? info.dli_fname : "";
}

static int library_dir(const char *dir)
{
  char a[PATH_MAX], b[PATH_MAX];
  return realpath(dir, a) && realpath(library(), b) && !strcmp(a, dirname(b));
}

int PixSelectionInit(void **sel, int type, const char *dir)
{
  Selection *s;
  if (!sel || !(s = calloc(1, sizeof(Selection)))) return PIXERR_NOMEM;
  s->found = type == 0 || (dir && library_dir(dir));
  *sel = s;
  return s->found;                                   /* the number of drivers found */
}

int PixSelectionBuild(void **sel, char *name, int size)
{
  Selection *s = sel ? *sel : NULL;
  if (!s || s->built >= s->found) return 1;
  snprintf(name, size, "%s", library());
  s->built++;
  return 0;
}

void PixSelectionDone(void **sel) { if (sel) { free(*sel); *sel = NULL; } }

/* one record a driver built and model: char path[260]; char model[256]; char driver[16] */
int PixSelectionIterateInit(void **sel, void **it, void *info)
{
  Selection *s = sel ? *sel : NULL;
  if (it) *it = s;
  if (!s || !s->built || !info) return 1;
  memset(info, 0, 532);
  snprintf((char *)info, 260, "%s", library());
  snprintf((char *)info + 260, 256, "%s", MODEL);
  snprintf((char *)info + 516, 16, "%s", DRIVER);
  return 0;
}

int PixSelectionIterateNext(void **it, void *info) { (void)it; (void)info; return 1; }
void PixSelectionIterateDone(void **it) { if (it) *it = NULL; }

/* connected: the scanner is always connected */
int PixSelectionConnectedInit(void **sel, unsigned type) { (void)type; return PixSelectionInit(sel, 0, NULL); }
int PixSelectionConnectedBuild(void **sel, char *name, int size) { return PixSelectionBuild(sel, name, size); }
void PixSelectionConnectedDone(void **sel) { PixSelectionDone(sel); }
int PixSelectionIterateConnectedInit(void **sel, void **it, void *info) { return PixSelectionIterateInit(sel, it, info); }
int PixSelectionIterateConnectedNext(void **it, void *info) { return PixSelectionIterateNext(it, info); }
void PixSelectionIterateConnectedDone(void **it) { PixSelectionIterateDone(it); }

/* ---- the connected-scanner monitor: the scanner does not come and go ---- */
int PixConnectedScannerMonitorStart(void **monitor, void *callback, unsigned type, void *param)
{
  (void)callback; (void)type; (void)param;
  if (!monitor || !(*monitor = calloc(1, 1))) return 0;
  return 1;
}

void PixConnectedScannerMonitorStop(void **monitor) { if (monitor) { free(*monitor); *monitor = NULL; } }

/* ---- driver installation: a question, the outcome, complete ---- */
typedef struct { char inf[PATH_MAX]; int step, answered, yes; } Install;

int PixInstallDriverInit(int64_t *install, const char *inf)
{
  FILE *f = inf ? fopen(inf, "r") : NULL;
  Install *in;
  if (!f) return PIXERR_PARAM;
  fclose(f);
  if (!(in = calloc(1, sizeof(Install)))) return PIXERR_NOMEM;
  snprintf(in->inf, sizeof(in->inf), "%s", inf);
  *install = (int64_t)(intptr_t)in;
  return 0;
}

/* 100 a yes/no question, 108 the final message, 0 complete */
int PixInstallDriverStep(int64_t install)
{
  Install *in = (Install *)(intptr_t)install;
  if (!in) return PIXERR_HANDLE;
  if (in->step == 0 || (in->step == 1 && !in->answered)) { in->step = 1; return 100; }
  return in->step++ == 1 ? 108 : 0;
}

int PixInstallDriverDone(int64_t install) { free((Install *)(intptr_t)install); return install ? 0 : PIXERR_HANDLE; }

int PixInstallDriverSetLong(int64_t install, int tag, int value)
{
  Install *in = (Install *)(intptr_t)install;
  if (!in) return PIXERR_HANDLE;
  if (tag == 299) in->yes = value != 0;
  if (tag == 199) in->answered = value != 0;
  return 0;
}

int PixInstallDriverSetAscii(int64_t install, int tag, const char *value) { (void)tag; (void)value; return install ? 0 : PIXERR_HANDLE; }

int PixInstallDriverGetLong(int64_t install, int tag, int *value)
{
  if (!install) return PIXERR_HANDLE;
  *value = tag == 202;                               /* the default answer: yes */
  return 0;
}

/* 103 the title, 201 the question, 301 the message */
int PixInstallDriverGetAscii(int64_t install, int tag, char *buffer, int size)
{
  Install *in = (Install *)(intptr_t)install;
  if (!in) return PIXERR_HANDLE;
  if (!buffer || size <= 0) return PIXERR_PARAM;
  snprintf(buffer, size, tag == 103 ? "Scanner driver installation" : tag == 201 ? "Install the scanner driver of %s?"
           : tag != 301 ? "" : in->yes ? "Nothing installed from %s: the scanner driver " DRIVER " is built in."
           : "The installation from %s was cancelled.", in->inf);
  return 0;
}
