/*
 * Stand-in for the native blank-page detector "detectblank" (outside code, not part of this
 * project): the exports that ZaldeRix declares with DllImport("detectblank")
 * (BlankPageDetectionImpl), loaded by Mono as libdetectblank.so.
 *
 * A page (rows of bytesPerLine bytes, most significant bit first, 1 = black) is looked at inside
 * its margins. Real work: the black area ratio (black pixels / pixels looked at), the transitions
 * (colour changes along the rows, in percent of the pixels looked at) and the dirty lines (rows
 * with a black pixel). A page is blank when its ratio is at most the detector's black area ratio
 * and, with extended settings whose MaxTransitions is above 0, its transitions at most that.
 * Plain: the clump test (no clumps, passed); despeckling, line noise and black run rejection
 * (their settings are kept and not used).
 */
#include <stdio.h>
#include <stdlib.h>

typedef struct {
  int dirtyLines, clumpsPassed, clumps, transitionsPassed, blackAreaPassed;
  float transitions, blackAreaRatio;
} CDetectBlankResults;

typedef struct {
  int marginLeft, marginTop, marginRight, marginBottom;
  float blackAreaRatio, maxTransitions;
  int autoDespeckle, noiseSize, minClumpLength, maxClumps, lineNoiseLevel, blackRunReject, maxBlackRun;
  CDetectBlankResults results;
  char info[256];
} CDetectBlank;

CDetectBlank *CDetectBlank_Create(int marginLeft, int marginTop, int marginRight, int marginBottom, float blackAreaRatio)
{
  CDetectBlank *d = calloc(1, sizeof(CDetectBlank));
  if (!d) return NULL;
  d->marginLeft = marginLeft; d->marginTop = marginTop; d->marginRight = marginRight; d->marginBottom = marginBottom;
  d->blackAreaRatio = blackAreaRatio;
  snprintf(d->info, sizeof(d->info), "Black area ratio and transitions; not run yet.");
  return d;
}

void CDetectBlank_SetExtendedSettings(CDetectBlank *d, int autoDespeckle, int noiseSize, int minClumpLength, int maxClumps,
                                      int lineNoiseLevel, float maxTransitions, int blackRunReject, int maxBlackRun)
{
  if (!d) return;
  d->autoDespeckle = autoDespeckle; d->noiseSize = noiseSize; d->minClumpLength = minClumpLength;
  d->maxClumps = maxClumps; d->lineNoiseLevel = lineNoiseLevel; d->maxTransitions = maxTransitions;
  d->blackRunReject = blackRunReject; d->maxBlackRun = maxBlackRun;
}

int CDetectBlank_Detect(CDetectBlank *d, unsigned char *bits, int width, int height, int bytesPerLine, CDetectBlankResults **results)
{
  CDetectBlankResults *r;
  long black = 0, changes = 0, area;
  int x, y, x0, y0, x1, y1;
  if (!d || !bits || !results || width <= 0 || height <= 0 || bytesPerLine * 8 < width) return -1;
  r = &d->results;
  x0 = d->marginLeft > 0 ? d->marginLeft : 0; x1 = width - (d->marginRight > 0 ? d->marginRight : 0);
  y0 = d->marginTop > 0 ? d->marginTop : 0; y1 = height - (d->marginBottom > 0 ? d->marginBottom : 0);
  r->dirtyLines = 0;
  for (y = y0; y < y1; y++) {
    long rowBlack = 0;
    for (x = x0; x < x1; x++) {
      int v = (bits[(long)y * bytesPerLine + x / 8] >> (7 - x % 8)) & 1;
      rowBlack += v;
      if (x > x0 && v != ((bits[(long)y * bytesPerLine + (x - 1) / 8] >> (7 - (x - 1) % 8)) & 1)) changes++;
    }
    black += rowBlack;
    r->dirtyLines += rowBlack > 0;
  }
  area = (x1 > x0 && y1 > y0) ? (long)(x1 - x0) * (y1 - y0) : 0;
  r->blackAreaRatio = area ? (float)black / area : 0.0f;
  r->transitions = area ? 100.0f * changes / area : 0.0f;
  r->blackAreaPassed = r->blackAreaRatio <= d->blackAreaRatio;
  r->transitionsPassed = d->maxTransitions <= 0 || r->transitions <= d->maxTransitions;
  r->clumps = 0;
  r->clumpsPassed = 1;
  snprintf(d->info, sizeof(d->info), "Black area ratio %g (at most %g), transitions %g%% (at most %g%%), %d dirty lines.",
           r->blackAreaRatio, d->blackAreaRatio, r->transitions, d->maxTransitions, r->dirtyLines);
  *results = r;
  return r->blackAreaPassed && r->transitionsPassed && r->clumpsPassed;
}

void CDetectBlank_Delete(CDetectBlank *d) { free(d); }

const char *GetAlgorithmInfo(CDetectBlank *d) { return d ? d->info : ""; }

int CDetectBlankResult_GetDirtyLines(CDetectBlankResults *r) { return r ? r->dirtyLines : 0; }
int CDetectBlankResult_GetClumpsTestPassed(CDetectBlankResults *r) { return r ? r->clumpsPassed : 0; }
int CDetectBlankResult_GetClumpsNumber(CDetectBlankResults *r) { return r ? r->clumps : 0; }
int CDetectBlankResult_GetTransitionsTestPassed(CDetectBlankResults *r) { return r ? r->transitionsPassed : 0; }
float CDetectBlankResult_GetTransitions(CDetectBlankResults *r) { return r ? r->transitions : 0.0f; }
int CDetectBlankResult_GetBlackAreaTestPassed(CDetectBlankResults *r) { return r ? r->blackAreaPassed : 0; }
float CDetectBlankResult_GetBlackAreaRatio(CDetectBlankResults *r) { return r ? r->blackAreaRatio : 0.0f; }
