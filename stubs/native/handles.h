/*
 * The handle table of the native stand-ins: small ids (1..65535) for the objects of one library,
 * given out in rising order before any id is used again, so they fit the int and long fields of
 * the managed side. Each library includes it once and keeps its own table; K_ kinds are its own.
 */
#include <stdint.h>
#include <pthread.h>

#define MAXH 65536
static struct { int kind; void *p; } s_tab[MAXH];
static int s_next = 1;
static pthread_mutex_t s_lock = PTHREAD_MUTEX_INITIALIZER;

static int h_new(int kind, void *p)
{
  int id = 0, i;
  pthread_mutex_lock(&s_lock);
  for (i = 0; i < MAXH - 1 && !id; i++, s_next = s_next % (MAXH - 1) + 1)
    if (!s_tab[s_next].kind) { id = s_next; s_tab[id].kind = kind; s_tab[id].p = p; }
  pthread_mutex_unlock(&s_lock);
  return id;
}

static void *h_get(int64_t h, int kind)
{
  return (h > 0 && h < MAXH && s_tab[h].kind == kind) ? s_tab[h].p : NULL;
}

static void *h_free(int64_t h, int kind)
{
  void *p;
  pthread_mutex_lock(&s_lock);
  p = h_get(h, kind);
  if (p) s_tab[h].kind = 0;
  pthread_mutex_unlock(&s_lock);
  return p;
}
