/*
 * Stand-in (outside code, not part of this project): what the two files of the pixdfltz stand-in
 * share, the driver framework (pixdfltz.c) and the stand-in scanner (scanner.c). Nothing here is
 * exported; ZaldeRix sees only the Pix* functions.
 */
#ifndef PIXDFLTZ_H
#define PIXDFLTZ_H

#include <stddef.h>
#include <stdint.h>
#include "../pixtiffz/pixtiffz.h"

#define INTERNAL __attribute__((visibility("hidden")))

#define PIXERR_NOMEM    (-4502)
#define PIXERR_PARAM    (-4503)
#define PIXERR_HANDLE   (-4504)
#define PIXERR_TAG      (-4513)
#define PIXERR_DRIVER   (-4514)
#define PIXERR_EMPTY    (-4589)

enum { T_LONG = 4, T_ASCII = 2, T_RATIONAL = 5, T_POINTER = 6 };

/* commands (CommandId) and tag messages (PixDflt.TagId) */
enum {
  CMD_START_DATA = 1536, CMD_PUT_DATA = 1538, CMD_FORWARD_TAGS = 1539, CMD_CHECK_PAGE = 1540,
  CMD_START_STACK = 1297, CMD_START_PAGE = 1298, CMD_START_ZONE = 1299,
  CMD_END_STACK = 1329, CMD_END_PAGE = 1330, CMD_END_ZONE = 1331,
  MSG_SET_LENGTH = 800, MSG_SET_LONG = 801, MSG_SET_ASCII = 802, MSG_SET_LONG_PTR = 804,
  MSG_GET_LONG = 816, MSG_GET_ASCII = 817, MSG_GET_RATIONAL = 818, MSG_GET_LONG_PTR = 820,
  MSG_SET_SHORT_MANY = 824, MSG_SET_BYTE_MANY = 825, MSG_SET_LONG_MANY = 826, MSG_SET_LONG_PTR_MANY = 827,
  MSG_TAG_RESET = 832
};

enum { TAG_PAGENO = 1401, TAG_INSERTMODE = 1402, TAG_DRIVERPTR = 1403, TAG_PIXMPAGE = 1406, TAG_PIXMAIN = 1898 };

/* ---- structures the managed side shares ---- */
typedef struct { int numerator, denominator; } RAT;
typedef struct { int count; int ids[14]; int values[14]; } TAGLIST;
typedef struct PixChoiceNode {
  int flags, tag, type, count;
  void *values;
  struct PixChoiceNode *children;
} PixChoiceNode;
#define CHOICE_BRANCH 0x10000
#define CHOICE_RANGE  0x20000
#define CHOICE_LIST   0x40000

typedef int (*PixMainFn)(int64_t drv, int msg, int64_t p1, int64_t p2);

/* ---- drivers ---- */
typedef struct {
  int id, type, n;                 /* type 0: length set, no value yet */
  int64_t *v;                      /* long and pointer values; rationals as numerator << 32 | denominator */
  char *s;                         /* ascii */
  int saved, sn;
  int64_t *sv;
  char *ss;
} Tag;

typedef struct { int id, type; int64_t value; const char *s; } TagDef;

typedef struct Drv Drv;

typedef struct {
  const char *name;
  int level;
  const TagDef *tags;
  int (*init)(Drv *root, int64_t param);
  int (*start)(Drv *root, Drv *level, int cmd);
  int (*send)(Drv *root, Drv *level, int msg, int64_t p1, int64_t p2);
  void (*changed)(Drv *root, int tag);
  void (*autopipe)(Drv *root, const TAGLIST *wanted);
  PixChoiceNode *choices;
  short nchoices;
  int checked;                     /* a value set from outside must be one its choice allows */
  const char *model;               /* the scanner model the driver runs */
  void (*close)(Drv *root);
} DrvClass;

typedef struct {
  PixTiffRaster r;                 /* the page being passed on or received */
  size_t pos, size, cap;
  int64_t pixm;
} State;

struct Drv {
  void *lpCode, *hModule, *hData, *hHelp;  /* PixDrvHandle */
  const DrvClass *cls;
  Drv *root, *parent, *next;
  int level, ntags, captags;
  Tag *tags;
  PixMainFn entry;                 /* a driver given by its entry function */
  State st;
  void *data;                      /* the driver's own state */
};

/* ---- the framework's helpers (pixdfltz.c) ---- */
INTERNAL Tag *tag_own(Drv *d, int id);
INTERNAL int64_t rat_pack(int n, int d);
INTERNAL int64_t get_long(Drv *d, int id, int64_t def);
INTERNAL int set_value(Drv *h, int id, int index, int type, int64_t v);
INTERNAL int send_next(Drv *root, int msg, int64_t p1, int64_t p2);
INTERNAL int send_one(Drv *root, int id, int64_t v);
INTERNAL int source_send(Drv *root, Drv *lvl, int msg, int64_t p1, int64_t p2);
INTERNAL void state_free(State *s);
int PixTagSetAscii(Drv *h, int id, const char *value);

/* ---- the stand-in scanner (scanner.c) ---- */
extern INTERNAL const DrvClass g_scanClass;

#endif
