/*
 * Stand-in (outside code, not part of this project): the page access that the pixdfltz stand-in's
 * file drivers (PIXFREAD, PIXFPACK) use on a document of the pixtiffz stand-in. These three calls
 * are exports of the stand-in only; ZaldeRix does not call them.
 */
#ifndef PIXTIFFZ_H
#define PIXTIFFZ_H

#include <stddef.h>
#include <stdint.h>

/* A decoded page: rows packed ((width * bps * spp + 7) / 8 bytes each), colour as R,G,B,
   resolution in dots per inch as a rational, colormap as ncolors reds, greens and blues (16 bits
   each). compression is the TIFF compression number of the page (on input: to write it with);
   stored the bytes its image data takes in the file. */
typedef struct {
  int width, height, bps, spp, photometric, compression;
  int64_t stored;
  int xres_n, xres_d, yres_n, yres_d;
  int ncolors;
  unsigned short *colormap;
  size_t stride;
  unsigned char *data;
} PixTiffRaster;

/* The attributes of page pageNo (from 1) of an open document; data and colormap stay NULL. */
int PixIFDocPageInfo(int64_t doc, int pageNo, PixTiffRaster *info);

/* The decoded page pageNo; data and colormap are owned by the document and stay valid until
   the document changes. */
int PixIFDocPageRaster(int64_t doc, int pageNo, PixTiffRaster *raster);

/* Writes a page: mode 1 appends it, 2 inserts it before page pageNo, 0 and 3 replace page pageNo
   (or append it when pageNo is one past the last page). The raster is copied. */
int PixIFDocPagePut(int64_t doc, int pageNo, int mode, const PixTiffRaster *raster);

#endif
