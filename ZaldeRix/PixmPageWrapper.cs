/*
 * Wraps a native page handle and turns its pixels into GDI+ bitmaps, WPF-related data and new
 * native pages. Page attributes such as size, depth, photometric and resolution are read and
 * written through numeric tags on the handle. A GDI+ export runs in order: settings are resolved
 * (null becomes a lazily created shared default), a color format is picked, adjusted for
 * thresholding, smoothing and wide samples, then mapped to a pixel format. Next the page rectangle
 * is rotated and scaled to size the output, and GetRect fills a processor. The wrapper owns the
 * handle, the default settings and a cached thresholded page, and disposal frees them.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

using ZaldeRix.Drivers;
using ZaldeRix.PixCore;

namespace ZaldeRix
{
  public partial class PixmPageWrapper : IDisposable
  {

    /// <summary>
    /// Fallback dots-per-inch used by GetBitmap when the page reports a zero resolution on an axis.
    /// </summary>
    private static int DefaultImageResolution = 96;

    /// <summary>
    /// Created on first use by CheckSettings when a caller passes null settings, then reused by
    /// later calls and disposed in DisposeUnmanaged.
    /// </summary>
    private PixmSettings m_DefaultSettings;
    /// <summary>
    /// Cached 1-bit copy of this page built by CheckThreshold. It is disposed and rebuilt when the
    /// threshold type or mode changes, and disposed on Dispose(true).
    /// </summary>
    private PixmPageWrapper m_ThresholdedPixmPage;
    /// <summary>
    /// The threshold type and mode used to build m_ThresholdedPixmPage; CheckThreshold compares the
    /// incoming settings with these two to detect a stale cache.
    /// </summary>
    private int m_CachedThresholdType;
    private int m_CachedThresholdMode;
    /// <summary>
    /// Native page handle. Zero means detached or already freed, and DisposeUnmanaged skips freeing
    /// when it is zero.
    /// </summary>
    private long m_PixmPage;


    /// <summary>
    /// Takes ownership of the handle: disposal or finalization frees it unless Detach is called
    /// first.
    /// </summary>
    public PixmPageWrapper(long pixmPage)
    {
      m_PixmPage = pixmPage;
    }

    /// <summary>
    /// The finalizer takes only the unmanaged path, so it frees the handle and default settings but
    /// leaves the cached thresholded page to its own finalizer.
    /// </summary>
    ~PixmPageWrapper()
    {
      Dispose(false);
    }


    #region PixmPageProcessor

    /// <summary>
    /// Renders this page into a fresh native page through a PixmPageProcessor. An empty colorFormat
    /// means "keep the page's own format", and the format actually produced comes back in
    /// resultColorFormat.
    /// </summary>
    public PixmPageWrapper Clone(Rectangle rect, Point offset, PixmSettings settings, ColorFormat colorFormat, out ColorFormat resultColorFormat)
    {
      // Throws before any work if a threshold is requested with a target that is not 1-bit, or if
      // smoothing a 1-bit page is requested with a target that is not 4-bit.
      CheckColorFormatAndSettings(colorFormat, settings);

      PixmPageWrapper pixmPage = new PixmPageWrapper();

      PixmPageProcessor pixmPageProcessor = new PixmPageProcessor(pixmPage);

      ColorFormat final_colorformat;

      if (colorFormat.IsEmpty)
      {
        final_colorformat = PageColorFormat;
      }
      else
      {
        final_colorformat = colorFormat;
      }

      this.GetRect(rect, offset, settings, pixmPageProcessor, final_colorformat, out resultColorFormat, true);

      return pixmPage;
    }
    #endregion PixmPageProcessor

    #region Data Providers



    /// <summary>
    /// Delegates to the overload that takes an explicit format, passing the page's current format
    /// read from its tags.
    /// </summary>
    public BitmapSource GetBitmapSource(Point offset, PixmSettings settings, System.Windows.Point? dpi = null)
    {

      ColorFormat colorFormat = PageColorFormat;

      return this.GetBitmapSource(offset, settings, colorFormat, dpi);
    }

    /// <summary>
    /// Same as the three-argument overload with the page's own color format.
    /// </summary>
    public Bitmap GetBitmap(Point offset, PixmSettings settings)
    {
      ColorFormat colorFormat = PageColorFormat;
      return GetBitmap(offset, settings, colorFormat);
    }

    /// <summary>
    /// Returns a new Bitmap owned by the caller. Its size is the page rectangle after rotation and
    /// scaling, its pixel format comes from the transformed color format, and its pixels are
    /// written straight into the locked bitmap memory.
    /// </summary>
    public Bitmap GetBitmap(Point offset, PixmSettings settings, ColorFormat colorFormat)
    {
      Bitmap image = null;
      ColorFormat resultColorFormat;
      PixelFormat resultPixelFormat;
      Rectangle finalRect;
      Size pageSize;
      Rectangle resultRect;
      // Null settings become the shared default instance, so every later step can read settings
      // without null checks.
      PixmSettings set = CheckSettings(settings);
      ColorFormat cf;

      if (colorFormat.IsEmpty)
      {
        cf = this.PageColorFormat;
      }
      else
      {
        cf = colorFormat;
      }
      // Adjusts the format for the settings. For example, any nonzero threshold type yields
      // BlackWhite0 whatever the page holds, and a 1-bit page with smoothing yields 4-bit gray.
      resultColorFormat = GetTransformedColorFormat(cf, set);

      resultPixelFormat = PixelFormat.Undefined;
      // Chooses the GDI+ pixel format; for depths of 2 to 8 bits this also turns the color format
      // into a palette format, e.g. 1 sample of 8 bits becomes an 8-bit palette and
      // Format8bppIndexed.
      resultColorFormat = ConvertToPixelFormat(resultColorFormat, ref resultPixelFormat);

      // apply transformations
      finalRect = new Rectangle(0, 0, Width, Height);
      // The bitmap size comes from resultRect after rotation and scaling, while finalRect stays
      // the untransformed page rectangle handed to GetRect as the source area.
      pageSize = new Size(this.Width, this.Height);
      resultRect = new Rectangle(0, 0, Width, Height);
      // Also receives offset by reference, so the offset passed to GetRect below is the one this
      // call leaves behind.
      TransformRectangle(ref resultRect, ref offset, pageSize, set);

      // Any failure of the Bitmap constructor, such as a size GDI+ refuses, is replaced by a
      // PixException naming the width, height and format; the original exception is not kept.
      try
      {
        image = new Bitmap(resultRect.Width, resultRect.Height, resultPixelFormat);
      }
      catch (Exception)
      {
        throw new PixException(string.Format("Exception while creating a new bitmap. Width: {0}, Height: {1}, Format: {2}", resultRect.Width, resultRect.Height, resultPixelFormat));
      }

      // copy palette from the page
      CopyPalette(resultColorFormat, image, set);

      float vRes, hRes;
      // A zero resolution falls back to 96 dpi per axis, so a page with no X resolution but a Y
      // resolution of 300 gets 96 by 300.
      if (YResolution != 0)
      {
        vRes = (float)YResolution;
      }
      else
      {
        vRes = DefaultImageResolution;
      }

      if (XResolution != 0)
      {
        hRes = (float)XResolution;
      }
      else
      {
        hRes = DefaultImageResolution;
      }

      image.SetResolution(hRes, vRes);

      // For 1-bit output the two palette entries follow the photometric: MinIsWhite maps pixel
      // value 0 to white and 1 to black, any other photometric maps 0 to black.
      if (resultColorFormat.SamplesPerPixel == 1 && resultColorFormat.BitsPerSample == 1)
      {
        // The GDI+ Palette getter hands back a copy, so the edited palette must be assigned back
        // at the end of this block for the change to take effect.
        ColorPalette p = image.Palette;
        if (p != null)
        {
          if (resultColorFormat.Photometric == PixPhotometric.MinIsWhite)
          {
            p.Entries[0] = System.Drawing.Color.White;
            p.Entries[1] = System.Drawing.Color.Black;
          }
          else
          {
            p.Entries[0] = System.Drawing.Color.Black;
            p.Entries[1] = System.Drawing.Color.White;
          }

          image.Palette = p;
        }
      }

      // correct the image format for .NET
      if (resultPixelFormat == PixelFormat.Format24bppRgb)
      {
        // GDI+ 24bpp and 32bpp ARGB bitmaps keep their bytes in memory as B,G,R(,A), so the pixels
        // are requested in Bgr or ABgr order to match that layout.
        resultColorFormat = ColorFormat.Bgr;
      }
      else if (resultPixelFormat == PixelFormat.Format32bppArgb)
      {
        resultColorFormat = ColorFormat.ABgr;
      }

      // Locks the whole bitmap for writing. The processor gets Scan0 and the stride, which GDI+
      // pads to four bytes, e.g. a width of 10 at 24bpp gives 30 data bytes in a 32-byte row.
      Rectangle rect = new Rectangle(0, 0, resultRect.Width, resultRect.Height);
      BitmapData bmpData = image.LockBits(rect, ImageLockMode.WriteOnly, resultPixelFormat);
      try
      {
        MemoryBufferProcessor dp = new MemoryBufferProcessor(bmpData.Scan0, bmpData.Stride);
        ColorFormat tmpCF;
        this.GetRect(finalRect, offset, set, dp, resultColorFormat, out tmpCF, true);
      }
      finally
      {
        // Runs even when GetRect throws, so the bitmap is never left locked; a failure still
        // propagates and the bitmap is not returned.
        if (image != null && bmpData != null)
        {
          image.UnlockBits(bmpData);
        }
      }

      return image;
    }

    /// <summary>
    /// Returns a PixmPalette only for 4- and 8-bit indexed bitmaps whose palette is not flagged as
    /// grayscale (flag value 2 in GDI+); every other case returns null.
    /// </summary>
    static public PixmPalette ImportPalette(Bitmap bitmap)
    {
      if (bitmap == null)
      {
        throw new ArgumentNullException("bitmap");
      }

      PixmPalette pixmPalette = null;

      switch (bitmap.PixelFormat)
      {
        case PixelFormat.Format4bppIndexed:
        case PixelFormat.Format8bppIndexed:
          if (bitmap.Palette.Flags != 2)
          {
            pixmPalette = new PixmPalette(bitmap.Palette.Entries);
          }
          break;
      }

      return pixmPalette;
    }

    /// <summary>
    /// Returns a PixmPalette only for 4- and 8-bit indexed sources whose palette is present and is
    /// neither of the predefined gray palettes; otherwise null.
    /// </summary>
    static public PixmPalette ImportPalette(System.Windows.Media.Imaging.BitmapSource bitmap)
    {
      if (bitmap == null)
      {
        throw new ArgumentNullException("bitmap");
      }

      PixmPalette pixmPalette = null;

      if (bitmap.Format == System.Windows.Media.PixelFormats.Indexed4 ||
          bitmap.Format == System.Windows.Media.PixelFormats.Indexed8)
      {
        if (bitmap.Palette != null && bitmap.Palette != BitmapPalettes.Gray16 && bitmap.Palette != BitmapPalettes.Gray256)
        {
          Color[] palette = new Color[bitmap.Palette.Colors.Count];
          // Copies each WPF color into a GDI+ color with alpha and all channels kept, in the same
          // index order.
          for (ulong index = 0; index < (ulong)bitmap.Palette.Colors.Count; index++)
          {
            int localIndex = (int)index;
            System.Windows.Media.Color color = bitmap.Palette.Colors[localIndex];
            palette[localIndex] = Color.FromArgb(color.A, color.R, color.G, color.B);
          }

          pixmPalette = new PixmPalette(palette);
        }
      }

      return pixmPalette;
    }


    /// <summary>
    /// Picks the GDI+ format from the total bits per pixel. For example, 3 samples of 8 bits give
    /// 24 and Format24bppRgb with the input format kept, while 1 sample of 2 bits gives
    /// Format4bppIndexed and a 4-bit palette format.
    /// </summary>
    static public ColorFormat ConvertToPixelFormat(ColorFormat colorFormat, ref System.Drawing.Imaging.PixelFormat resultPixelFormat)
    {
      ColorFormat resultColorFormat = colorFormat;

      switch (colorFormat.BitsPerSample * colorFormat.SamplesPerPixel)
      {
        case 1:
          resultPixelFormat = PixelFormat.Format1bppIndexed;
          break;
        case 2:
        case 3:
        case 4:
          resultPixelFormat = PixelFormat.Format4bppIndexed;
          ColorFormat cf = new ColorFormat(colorFormat.SamplesPerPixel, 4, PixPhotometric.Palette);
          resultColorFormat = cf;
          break;
        case 8:
          resultPixelFormat = PixelFormat.Format8bppIndexed;

          ColorFormat cf1 = new ColorFormat(colorFormat.SamplesPerPixel, 8, PixPhotometric.Palette);
          resultColorFormat = cf1;
          break;
        case 24:
          resultPixelFormat = PixelFormat.Format24bppRgb;
          break;
        case 32:
          resultPixelFormat = PixelFormat.Format32bppArgb;
          break;
        // Total depths outside 1, 2 to 4, 8, 24 and 32 (e.g. 12 or 48) have no GDI+ counterpart
        // here and throw.
        default:
          throw new PixException(strings.GetString("ConvertColorFormat2PixelFormat"));
      }

      return resultColorFormat;
    }

    /// <summary>
    /// Same mapping for WPF; 24bpp is reported as Bgr and 32bpp as ABgr, the sample order of the
    /// WPF formats Bgr24 and Bgra32, unlike the GDI+ overload, which keeps the input format.
    /// </summary>
    static public ColorFormat ConvertToPixelFormat(ColorFormat colorFormat, ref System.Windows.Media.PixelFormat resultPixelFormat)
    {
      // you may modify this property according ColorFormat
      ColorFormat resultColorFormat = colorFormat;

      // The depth mapping matches the GDI+ overload case by case; only the 24 and 32 bit cases
      // differ, by also rewriting the color format.
      switch (colorFormat.BitsPerSample * colorFormat.SamplesPerPixel)
      {
        case 1:
          resultPixelFormat = System.Windows.Media.PixelFormats.Indexed1;
          break;
        case 2:
        case 3:
        case 4:
          resultPixelFormat = System.Windows.Media.PixelFormats.Indexed4;
          ColorFormat cf = new ColorFormat(colorFormat.SamplesPerPixel, 4, PixPhotometric.Palette);
          resultColorFormat = cf;
          break;
        case 8:
          resultPixelFormat = System.Windows.Media.PixelFormats.Indexed8;

          ColorFormat cf1 = new ColorFormat(colorFormat.SamplesPerPixel, 8, PixPhotometric.Palette);
          resultColorFormat = cf1;
          break;
        case 24:
          resultPixelFormat = System.Windows.Media.PixelFormats.Bgr24;
          resultColorFormat = ColorFormat.Bgr;
          break;
        case 32:
          resultPixelFormat = System.Windows.Media.PixelFormats.Bgra32;
          resultColorFormat = ColorFormat.ABgr;
          break;
        default:
          throw new PixException(strings.GetString("ConvertColorFormat2PixelFormat"));
      }

      return resultColorFormat;
    }

    /// <summary>
    /// Infers a color format from a GDI+ bitmap's pixel format. Indexed 4 and 8 bit bitmaps are
    /// taken as gray with white at the maximum regardless of their palette, and all three 32-bit
    /// variants map to ABgr.
    /// </summary>
    public static ColorFormat ImportColorFormat(Bitmap bitmap)
    {
      if (bitmap == null)
      {
        throw new ArgumentNullException("bitmap");
      }

      ColorFormat result = new ColorFormat();

      switch (bitmap.PixelFormat)
      {
        case PixelFormat.Format1bppIndexed:
          // For 1-bit bitmaps the polarity is read from palette entry 0: black gives BlackWhite1,
          // any other color gives BlackWhite0. With no entries the result stays the
          // default-constructed format.
          if (bitmap.Palette.Entries != null)
          {
            Color c = bitmap.Palette.Entries[0];
            if (c.R == 0 && c.G == 0 && c.B == 0)
            {
              result = ColorFormat.BlackWhite1;
            }
            else
            {
              result = ColorFormat.BlackWhite0;
            }
          }
          break;
        case PixelFormat.Format4bppIndexed:
          result = ColorFormat.Gray4White1;
          break;
        case PixelFormat.Format8bppIndexed:
          result = ColorFormat.Gray8White1;
          break;
        case PixelFormat.Format24bppRgb:
          result = ColorFormat.Bgr;
          break;
        case PixelFormat.Format32bppRgb:
        case PixelFormat.Format32bppArgb:
        case PixelFormat.Format32bppPArgb:
          result = ColorFormat.ABgr;
          break;
        default:
          throw new PixException(strings.GetString("ConvertPixelFormat2ColorFormat"));
      }
      return result;
    }

    /// <summary>
    /// WPF counterpart of the GDI+ mapping. Unlike it, indexed 4 and 8 bit sources map to palette
    /// formats and gray formats map to gray; unmatched formats throw.
    /// </summary>
    public static ColorFormat ImportColorFormat(System.Windows.Media.Imaging.BitmapSource bitmap)
    {
      if (bitmap == null)
      {
        throw new ArgumentNullException("bitmap");
      }
      ColorFormat result = new ColorFormat();

      if (bitmap.Format == System.Windows.Media.PixelFormats.Indexed1)
      {
        // As in the GDI+ overload, a black first palette color means BlackWhite1; without a
        // palette the result stays the default-constructed format.
        if (bitmap.Palette != null && bitmap.Palette.Colors != null)
        {
          System.Windows.Media.Color c = bitmap.Palette.Colors[0];
          if (c.R == 0 && c.G == 0 && c.B == 0)
          {
            result = ColorFormat.BlackWhite1;
          }
          else
          {
            result = ColorFormat.BlackWhite0;
          }
        }
      }
      else if (bitmap.Format == System.Windows.Media.PixelFormats.BlackWhite)
      {
        result = ColorFormat.BlackWhite1;
      }
      else if (bitmap.Format == System.Windows.Media.PixelFormats.Gray4)
      {
        result = ColorFormat.Gray4White1;
      }
      else if (bitmap.Format == System.Windows.Media.PixelFormats.Gray8)
      {
        result = ColorFormat.Gray8White1;
      }
      else if (bitmap.Format == System.Windows.Media.PixelFormats.Indexed4)
      {
        result = ColorFormat.Palette4;
      }
      else if (bitmap.Format == System.Windows.Media.PixelFormats.Indexed8)
      {
        result = ColorFormat.Palette8;
      }
      else if (bitmap.Format == System.Windows.Media.PixelFormats.Rgb24 ||
               bitmap.Format == System.Windows.Media.PixelFormats.Bgr24)
      {
        result = ColorFormat.Bgr;
      }
      else if (bitmap.Format == System.Windows.Media.PixelFormats.Bgr32 ||
               bitmap.Format == System.Windows.Media.PixelFormats.Bgra32 ||
               bitmap.Format == System.Windows.Media.PixelFormats.Pbgra32)
      {
        result = ColorFormat.ABgr;
      }
      else
      {
        throw new PixException(strings.GetString("ConvertPixelFormat2ColorFormat"));
      }

      return result;
    }

    /// <summary>
    /// Writes one integer tag onto the native page; tags whose ValueType is not int are refused
    /// with PixInvalidTypeException and nothing is written.
    /// </summary>
    public void SetTag(ITag tag)
    {
      if (tag == null)
      {
        throw new ArgumentNullException("tag");
      }

      if (typeof(int) == tag.ValueType)
      {
        TagId tagId = tag.TagId;
        // The tag id and value are passed to the native setter as plain integers, and its return
        // code is handed to RetVal.
        new RetVal(PixmDln.PixmPageSet(m_PixmPage, (int)tagId, (int)tag.Value));
      }
      else
      {
        throw new PixInvalidTypeException();
      }

    }

    #endregion Data Providers

    #region Data Converters

    /// <summary>
    /// Returns the native format code for a ColorFormat and sets *Invert when the native data must
    /// be inverted to match the photometric. For example 8 bits MinIsWhite gives the 8-bit gray
    /// code with Invert true. Unlisted depths throw, and photometrics not handled within 4 or 8
    /// bits leave the code at 0. Rgb and ARgb add the flag 256: samples in R,G,B order, not B,G,R.
    /// </summary>
    public static unsafe int ColorFormatOfPage(ColorFormat colorFormat, bool* Invert)
    {
      *Invert = false;
      // Stays 0 for the 1-bit case and for 4 or 8 bit photometrics that none of the inner cases
      // match.
      int result = 0;
      PixPhotometric photometric = colorFormat.Photometric;
      switch (colorFormat.BitsPerSample * colorFormat.SamplesPerPixel)
      {
        // 1-bit pages always use code 0; only MinIsBlack asks for inversion.
        case 1:
          result = 0;
          if (photometric == PixPhotometric.MinIsBlack)
          {
            *Invert = true;
          }
          break;
        case 4:
          switch (photometric)
          {
            case PixPhotometric.MinIsWhite:
              *Invert = true;
              result = 50331648;
              break;
            case PixPhotometric.MinIsBlack:
              result = 50331648;
              break;
            case PixPhotometric.Palette:
              result = 52428928;
              break;
          }
          break;
        case 8:
          switch (photometric)
          {
            case PixPhotometric.MinIsWhite:
              *Invert = true;
              result = 117440512;
              break;
            case PixPhotometric.MinIsBlack:
              result = 117440512;
              break;
            case PixPhotometric.Palette:
              result = 119537792;
              break;
          }
          break;
        case 12:
          // 12 bits picks one of two codes depending only on whether the photometric is Lab.
          result = ((photometric != PixPhotometric.Lab) ? 53477376 : 57671680);
          break;
        case 24:
          // Example: Rgb at 24 bits takes the non-Lab code and ORs in 256, giving 120586240 | 256
          // = 120586496.
          result = ((photometric != PixPhotometric.Lab) ? 120586240 : 124780544) | (photometric == PixPhotometric.Rgb ? 256 : 0);
          break;
        case 32:
          // The 32-bit case works the same way, with LogLuv choosing the code and ARgb adding the
          // 256 flag.
          result = ((photometric != PixPhotometric.LogLuv) ? 123731968 : 132120576) | (photometric == PixPhotometric.ARgb ? 256 : 0);
          break;
        default:
          throw new PixException(strings.GetString("UnknownColorFormat"));
      }

      return result;
    }

    #endregion Data Converters

    #region Properties

    public int Width
    {
      // Each property below reads its tag through GetPageValue (or GetPageResolution) and writes
      // it through PixmPageSet on the current handle.
      get { return GetPageValue(256); }
      set
      {
        new RetVal(PixmDln.PixmPageSet(m_PixmPage, 256, value));
      }
    }

    public int Height
    {
      get { return GetPageValue(257); }
      set
      {
        new RetVal(PixmDln.PixmPageSet(m_PixmPage, 257, value));
      }
    }

    public Rational XResolution
    {
      get { return GetPageResolution(282); }
      set
      {
        // Resolutions are packed into a single int by Rational.RationalToPackInt before going to
        // the native setter.
        new RetVal(PixmDln.PixmPageSet(m_PixmPage, 282, Rational.RationalToPackInt(value)));
      }
    }

    public Rational YResolution
    {
      get { return GetPageResolution(283); }
      set
      {
        new RetVal(PixmDln.PixmPageSet(m_PixmPage, 283, Rational.RationalToPackInt(value)));
      }
    }

    public PixmPalette Palette
    {
      // Builds the palette with a temporary default settings object, disposed before returning,
      // and an empty color format.
      get
      {
        PixmPalette pixPalette;
        using (PixmSettings pixmSettings = new PixmSettings())
        {
          pixPalette = PixmPalette.PaletteFromPixmPage(this, ColorFormat.Empty, pixmSettings);
        }
        return pixPalette;
      }
      set { SetPalette(value); }
    }

    public int BitsPerSample
    {
      get { return GetPageValue(258); }
      set
      {
        new RetVal(PixmDln.PixmPageSet(m_PixmPage, 258, value));
      }
    }

    public int SamplesPerPixel
    {
      get { return GetPageValue(277); }
      set
      {
        new RetVal(PixmDln.PixmPageSet(m_PixmPage, 277, value));
      }
    }

    public PixPhotometric Photometric
    {
      get { return (PixPhotometric)GetPageValue(262); }
      set
      {
        new RetVal(PixmDln.PixmPageSet(m_PixmPage, 262, (int)value));
      }
    }

    /// <summary>
    /// Exposes the raw handle without transferring ownership; the wrapper still frees it on
    /// disposal unless Detach is called.
    /// </summary>
    public long PixmPageHandle
    {
      get
      {
        return m_PixmPage;
      }
    }

    /// <summary>
    /// Gives up ownership of the handle, so disposal and finalization no longer free it. The cached
    /// thresholded page and default settings are not touched.
    /// </summary>
    public void Detach()
    {
      m_PixmPage = 0;
    }
    #endregion Properties

    #region Methods

    /// <summary>
    /// Copies rect into a new native page in the page's own format, with no offset, filling any
    /// area outside the page with the overscan color. The temporary settings are disposed after
    /// GetRect returns.
    /// </summary>
    public PixmPageWrapper Crop(Rectangle rect, Color overscan)
    {
      PixmPageWrapper pixmPage;
      using (PixmSettings pixmSettings = new PixmSettings())
      {
        pixmSettings.Overscan = overscan;
        Point point = default(Point);
        point.X = 0;
        point.Y = 0;
        ColorFormat colorFormat = default(ColorFormat);
        pixmPage = new PixmPageWrapper();
        PixmPageProcessor pixmPageProcessor = new PixmPageProcessor(pixmPage);
        GetRect(rect, point, pixmSettings, pixmPageProcessor, PageColorFormat, out colorFormat, false);
      }
      return pixmPage;
    }

    #endregion Methods

    #region Helpers

    /// <summary>
    /// Decides the output format for the settings in priority order: a nonzero threshold type wins,
    /// then smoothing of 1-bit pages, then 16-bit samples, then 3-sample 4-bit pages.
    /// </summary>
    private ColorFormat GetTransformedColorFormat(ColorFormat originalColorFormat, PixmSettings pSet)
    {
      ColorFormat resultColorFormat = originalColorFormat;
      if (pSet.ThresholdType != 0)
      {
        resultColorFormat = ColorFormat.BlackWhite0;
      }
      else if (originalColorFormat.SamplesPerPixel == 1 && originalColorFormat.BitsPerSample == 1 && pSet.Smoothing)
      {
        resultColorFormat = ColorFormat.Gray4White0;
      }
      else if (originalColorFormat.BitsPerSample == 16)
      {
        // 16-bit samples are narrowed to 8-bit formats. For example, 3 samples in Lab give Bgr and
        // other 3-sample pages give Rgb, while 1 sample gives 8-bit gray of matching polarity.
        if (originalColorFormat.SamplesPerPixel == 3)
        {
          if (originalColorFormat.Photometric == PixPhotometric.Lab)
          {
            resultColorFormat = ColorFormat.Bgr;
          }
          else
          {
            resultColorFormat = ColorFormat.Rgb;
          }
        }
        else if (originalColorFormat.SamplesPerPixel == 4)
        {
          if (originalColorFormat.Photometric == PixPhotometric.LogLuv)
          {
            resultColorFormat = ColorFormat.ABgr;
          }
          else
          {
            resultColorFormat = ColorFormat.ARgb;
          }
        }
        else if (originalColorFormat.SamplesPerPixel == 1)
        {
          if (originalColorFormat.Photometric == PixPhotometric.MinIsWhite)
          {
            resultColorFormat = ColorFormat.Gray8White0;
          }
          else
          {
            resultColorFormat = ColorFormat.Gray8White1;
          }
        }
      }
      else if (originalColorFormat.BitsPerSample == 4)
      {
        // Only 3 samples of 4 bits are widened to 24-bit Bgr or Rgb; other 4-bit layouts pass
        // through unchanged.
        if (originalColorFormat.SamplesPerPixel == 3)
        {
          if (originalColorFormat.Photometric == PixPhotometric.Lab)
          {
            resultColorFormat = ColorFormat.Bgr;
          }
          else
          {
            resultColorFormat = ColorFormat.Rgb;
          }
        }
        else
        {
          resultColorFormat = originalColorFormat;
        }
      }
      else
      {
        resultColorFormat = originalColorFormat;
      }

      return resultColorFormat;
    }

    /// <summary>
    /// Re-read from the native tags on every access (three tag reads), so it always reflects tag
    /// changes made through the setters.
    /// </summary>
    private ColorFormat PageColorFormat
    {
      get
      {
        ColorFormat resultColorFormat = new ColorFormat(this.SamplesPerPixel, this.BitsPerSample, this.Photometric);
        return resultColorFormat;
      }
    }

    /// <summary>
    /// Bytes per row, rounded up and not padded to any alignment. For example, width 10 gives 2
    /// bytes at 1 bit, 5 at 4 bits, 10 at 8, 20 at 12, 30 at 24 and 40 at 32.
    /// </summary>
    private int GetBytesPerLine(int DepthOfPage, int TileRectWidth)
    {
      int result;
      switch (DepthOfPage)
      {
        case 1:
          result = (TileRectWidth + 7) / 8;
          break;
        case 4:
          result = (TileRectWidth + 1) / 2;
          break;
        case 8:
          result = TileRectWidth;
          break;
        case 12:
          result = TileRectWidth * 2;
          break;
        case 24:
          result = TileRectWidth * 3;
          break;
        case 32:
          result = TileRectWidth * 4;
          break;
        default:
          throw new PixException(strings.GetString("InvalidImageDepth"));
      }

      return result;
    }

    private static int BitDepthOfPage(ColorFormat colorFormat)
    {
      return colorFormat.BitsPerSample * colorFormat.SamplesPerPixel;
    }

    /// <summary>
    /// Applies only to palette outputs. It copies as many native colors as both palettes can hold,
    /// e.g. a 16-entry 4bpp bitmap palette receives only the first 16 native colors.
    /// </summary>
    private void CopyPalette(ColorFormat resultColorFormat, Bitmap bitmap, PixmSettings settings)
    {
      if (PixPhotometric.Palette == resultColorFormat.Photometric)
      {
        ColorPalette pl = bitmap.Palette;
        using (PixmPalette clr_plt = PixmPalette.PaletteFromPixmPage(this, resultColorFormat, settings))
        {
          int minCount = clr_plt.Colors.Length;
          if (pl.Entries.Length < minCount)
          {
            minCount = pl.Entries.Length;
          }
          for (int i = 0; i < minCount; ++i)
          {
            pl.Entries[i] = clr_plt.Colors[i];
          }
          // Reassignment is required because the GDI+ Palette getter returns a copy.
          bitmap.Palette = pl;
        }
      }
    }

    /// <summary>
    /// Returns a WPF palette for palette formats (taken from the page) and a two-color palette for
    /// 1-bit formats, ordered white-first for MinIsWhite and black-first otherwise; for any other
    /// format it returns null.
    /// </summary>
    private System.Windows.Media.Imaging.BitmapPalette CreateBitmapPalette(ColorFormat resultColorFormat, PixmSettings settings)
    {
      System.Windows.Media.Imaging.BitmapPalette resultPalette = null;
      if (PixPhotometric.Palette == resultColorFormat.Photometric)
      {
        using (PixmPalette p = PixmPalette.PaletteFromPixmPage(this, resultColorFormat, settings))
        {
          if (null != p)
          {
            List<System.Windows.Media.Color> colors = new List<System.Windows.Media.Color>();

            for (int index = 0; index < p.ColorCount; ++index)
            {
              System.Windows.Media.Color cl = System.Windows.Media.Color.FromArgb(p.Colors[index].A, p.Colors[index].R, p.Colors[index].G, p.Colors[index].B);
              colors.Add(cl);
            }
            resultPalette = new System.Windows.Media.Imaging.BitmapPalette(colors);
          }
        }
      }
      else if (resultColorFormat.SamplesPerPixel == 1 && resultColorFormat.BitsPerSample == 1)
      {
        List<System.Windows.Media.Color> colors = new List<System.Windows.Media.Color>();
        if (resultColorFormat.Photometric == PixPhotometric.MinIsWhite)
        {
          System.Windows.Media.Color white = System.Windows.Media.Colors.White;
          colors.Add(white);
          System.Windows.Media.Color black = System.Windows.Media.Colors.Black;
          colors.Add(black);
        }
        else
        {
          System.Windows.Media.Color black = System.Windows.Media.Colors.Black;
          colors.Add(black);
          System.Windows.Media.Color white = System.Windows.Media.Colors.White;
          colors.Add(white);
        }
        resultPalette = new System.Windows.Media.Imaging.BitmapPalette(colors);
        colors.Clear();
      }

      return resultPalette;
    }

    private void SetOverscan(PixmSettings settings, int color)
    {
    }

    // Rotates and scales a given rectangle.

    private void TransformRectangle(ref Rectangle rect, ref Point offset, Size pageSize, PixmSettings sett)
    {
      Rational xScale;
      Rational yScale;

      // Rotation uses the page size and comes before scaling, so the scale factors apply to the
      // rotated rectangle's axes.
      rect = ZaldeRix.PixCore.Transformation.RotateRectangle(rect, sett.Orientation, pageSize);

      yScale = sett.YScale;
      xScale = sett.XScale;
      rect = ZaldeRix.PixCore.Transformation.ScaleRectangle(rect, xScale, yScale);

      // A small scale factor can round a side down to zero; clamping to 1 keeps the Bitmap
      // constructor in GetBitmap from receiving a zero dimension.
      if (0 == rect.Width)
      {
        rect.Width = 1;
      }
      if (0 == rect.Height)
      {
        rect.Height = 1;
      }
    }

    /// <summary>
    /// Validation is skipped entirely when the target format is empty or settings are null.
    /// Otherwise a threshold needs a 1-bit target, and a 1-bit page smoothed without threshold
    /// needs a 4-bit target.
    /// </summary>
    private void CheckColorFormatAndSettings(ColorFormat targetColorFormat, PixmSettings settings)
    {
      if (!targetColorFormat.IsEmpty && settings != null)
      {
        ColorFormat pageColorFormat;
        if (settings.ThresholdType != 0 && targetColorFormat.BitsPerSample * targetColorFormat.SamplesPerPixel != 1)
        {
          throw new PixException(strings.GetString("InvalidColorFormatAndTransformer"));
        }

        pageColorFormat = this.PageColorFormat;
        if (pageColorFormat.BitsPerSample * pageColorFormat.SamplesPerPixel == 1)
        {
          ColorFormat resultColorFormat = targetColorFormat;
          if (resultColorFormat.BitsPerSample * resultColorFormat.SamplesPerPixel != 4 && settings.Smoothing && settings.ThresholdType == 0)
          {
            throw new PixException(strings.GetString("InvalidColorFormatAndTransformer"));
          }
        }
      }
    }

    /// <summary>
    /// Returns the caller's settings or the shared default; the default stays owned by this
    /// wrapper, so callers must not dispose it.
    /// </summary>
    private PixmSettings CheckSettings(PixmSettings settings)
    {
      PixmSettings result;
      if (settings == null)
      {
        if (m_DefaultSettings == null)
        {
          m_DefaultSettings = new PixmSettings();
        }
        result = m_DefaultSettings;
      }
      else
      {
        result = settings;
      }
      return result;
    }

    /// <summary>
    /// Returns null when no threshold is requested; otherwise it returns the cached thresholded
    /// page, building it first when it is absent or was made with a different type or mode.
    /// </summary>
    private PixmPageWrapper CheckThreshold(PixmSettings settings)
    {
      PixmPageWrapper result = null;

      if (settings.ThresholdType != 0)
      {
        PixmPageWrapper thresholdedPixmPage = m_ThresholdedPixmPage;
        if (m_ThresholdedPixmPage == null || null == thresholdedPixmPage || settings.ThresholdMode != m_CachedThresholdMode || settings.ThresholdType != m_CachedThresholdType)
        {
          PixmSettings pixmSettings = new PixmSettings();
          // The cache keys are stored before the page is built; if GetRect throws, the cached page
          // stays null, so the next call still rebuilds.
          pixmSettings.ThresholdMode = (m_CachedThresholdMode = settings.ThresholdMode);
          pixmSettings.ThresholdType = (m_CachedThresholdType = settings.ThresholdType);
          ColorFormat finalColorFormat = default(ColorFormat);
          thresholdedPixmPage = m_ThresholdedPixmPage;
          if (thresholdedPixmPage != null)
          {
            // The stale thresholded page is freed before being replaced, so at most one cached
            // copy exists at a time.
            thresholdedPixmPage.Dispose();
            m_ThresholdedPixmPage = null;
          }

          Point intermediateOffset = new Point(0, 0);
          Rectangle preparedRect = new Rectangle(0, 0, this.Width, this.Height);

          // A 1-bit target is what CheckColorFormatAndSettings demands when a threshold type is
          // set.
          ColorFormat targetColorFormat = ColorFormat.BlackWhite0;



          Point resultOffset = intermediateOffset;
          Rectangle resultRect = preparedRect;
          CheckColorFormatAndSettings(targetColorFormat, pixmSettings);

          PixmPageWrapper pixmPage = new PixmPageWrapper();

          PixmPageProcessor pixmPageProcessor = new PixmPageProcessor(pixmPage);

          ColorFormat final_colorformat;

          if (targetColorFormat.IsEmpty)
          {
            final_colorformat = this.PageColorFormat;
          }
          else
          {
            final_colorformat = targetColorFormat;
          }

          // Renders the whole page, from a zero offset, into the new page using only the threshold
          // settings.
          this.GetRect(resultRect, resultOffset, pixmSettings, pixmPageProcessor, final_colorformat, out finalColorFormat, true);

          m_ThresholdedPixmPage = pixmPage;
        }

        result = m_ThresholdedPixmPage;
      }

      return result;
    }

    #endregion Helpers

    #region Default Implementation

    /// <summary>
    /// Dispose(true) also frees the cached thresholded page, then runs the finalizer's cleanup;
    /// the zero checks make a second call a no-op.
    /// </summary>
    private void DisposeManaged()
    {
      if (m_ThresholdedPixmPage != null)
      {
        m_ThresholdedPixmPage.Dispose();
        m_ThresholdedPixmPage = null;
      }
      DisposeUnmanaged();
    }

    private void DisposeUnmanaged()
    {
      // Frees the handle at most once: it is zeroed after freeing, so later calls skip it.
      long page = m_PixmPage;
      if (page != 0)
      {
        new RetVal(PixmDln.PixmPageFree(page));
        m_PixmPage = 0;
      }

      // The lazily created default settings are owned here and released together with the handle.
      PixmSettings defaultSettings = m_DefaultSettings;
      if (defaultSettings != null)
      {
        defaultSettings.Dispose();
        m_DefaultSettings = null;
      }
    }

    /// <summary>
    /// disposing is true only when called from Dispose(); that path also releases the cached
    /// thresholded page.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        DisposeManaged();
      }
      else
      {
        DisposeUnmanaged();
      }
    }

    public void Dispose()
    {
      this.Dispose(true);
      // Everything is already released at this point, so the finalizer is skipped.
      GC.SuppressFinalize(this);
    }

    #endregion Default Implementation

    #region PixmDln

    [System.Security.SuppressUnmanagedCodeSecurity]
    internal partial class PixmDln
    {
      /// <summary>
      /// P/Invoke declarations into the native page library; native handles travel as 64-bit longs.
      /// </summary>
      [System.Security.SuppressUnmanagedCodeSecurity]
      [DllImport("pixmdlz.dll")]
      internal static extern unsafe int PixmPageGet(long page, int tag, int* val); //int PixmPageGet(HPIXPAGE page, int tag, int *val)
      [System.Security.SuppressUnmanagedCodeSecurity]
      [DllImport("pixmdlz.dll")]
      internal static extern int PixmPageSet(long page, int tag, int val); //int PixmPageSet(HPIXPAGE page, int tag, int val)
      [System.Security.SuppressUnmanagedCodeSecurity]
      [DllImport("pixmdlz.dll")]
      internal static extern unsafe int PixmRectPaint(long hWnd, long hDC, long page, long settings, int index, RECT* rectDest, RECT* rectClip, sbyte* buffer, int bufferSize, int options, int rop, long callbackDesc); //int PixmRectPaint(HPIXPAGE hWnd, HDC hDC, HPIXPAGE page, HPIXSETTINGS settings, int index, LPRECT rectDest, LPRECT rectClip, LPVOID buffer, int bufferSize, int options, int rop, HCALLBACKFUNCDESC callbackDesc)
      [System.Security.SuppressUnmanagedCodeSecurity]
      [DllImport("pixmdlz.dll")]
      internal static extern int PixmPageSetMany(long page, int tag, int bufSize, long buf); //int PixmPageSetMany(HPIXPAGE page, int tag, int bufSize, void* buf)
      [System.Security.SuppressUnmanagedCodeSecurity]
      [DllImport("pixmdlz.dll")]
      internal static extern unsafe int PixmRectGetEx(long page, long settings, int index, long rect, byte* buffer, int iBpl, bool invertion, int format);
      [System.Security.SuppressUnmanagedCodeSecurity]
      [DllImport("pixmdlz.dll")]
      internal static extern unsafe int PixmPageStoreHuge(long page, byte* buffer, int count); //int PixmPageStoreHuge(HPIXPAGE page, LPVOID buffer, _hpint count)
      [System.Security.SuppressUnmanagedCodeSecurity]
      [DllImport("pixmdlz.dll")]
      internal static extern unsafe int PixmPageStore(long page, byte* buffer, uint count); //int PixmPageStore(HPIXPAGE page, LPVOID buffer, UINT count)
      [System.Security.SuppressUnmanagedCodeSecurity]
      [DllImport("pixmdlz.dll")]
      internal static extern unsafe int PixmPageNew(long* page); //int PixmPageNew(HPIXPAGE* page)
      [System.Security.SuppressUnmanagedCodeSecurity]
      [DllImport("pixmdlz.dll")]
      internal static extern int PixmPageEnd(long newPage); //int PixmPageEnd(HPIXPAGE page)
      [System.Security.SuppressUnmanagedCodeSecurity]
      [DllImport("pixmdlz.dll")]
      internal static extern int PixmPageFree(long page); //int PixmPageFree(HPIXPAGE page)
      [System.Security.SuppressUnmanagedCodeSecurity]
      [DllImport("pixmdlz.dll")]
      internal static extern unsafe int PixmTransPage2Client(long hWnd, long hDC, long pPage, long pSettings, int uIndex, RECT* rect, int dwOptions, POINT* lpPoints, int uPointCount); //int PIXMAPI PixmTransPage2Client (HPIXPAGE hWnd, HDC hDC, HPIXPAGE pPage, HPIXSETTINGS pSettings, unsigned int uIndex, LPRECT rect, int dwOptions, LPPOINT lpPoints, int uPointCount)
      [System.Security.SuppressUnmanagedCodeSecurity]
      [DllImport("pixmdlz.dll")]
      internal static extern unsafe int PixmTransClient2Page(long hWnd, long hDC, long pPage, long pSettings, int uIndex, RECT* lpRectDest, int dwOptions, POINT* lpPoints, int uPointCount); //int PixmTransClient2Page (HPIXPAGE hWnd, HDC hDC, HPIXPAGE pPage, HPIXSETTINGS pSettings, int uIndex, LPRECT lpRectDest, int dwOptions, LPPOINT lpPoints, int uPointCount)

      /// <summary>
      /// Reachable only through Init, which runs it at most once.
      /// </summary>
      [DllImport("pixmdlz.dll")]
      private static extern int PixmInitialize(); //int PixmInitialize()

      private static bool m_Initialized = false;

      /// <summary>
      /// Synchronized locks on the type, so concurrent Init calls run the native initialization
      /// only once.
      /// </summary>
      [MethodImpl(MethodImplOptions.Synchronized)]
      public static void Init()
      {
        if (!m_Initialized)
        {
          // The flag is set before the native call, so a failing initialization is not retried by
          // later Init calls.
          m_Initialized = true;

          RetVal res = new RetVal(PixmInitialize());
        }
      }
    }

    #endregion PixmDln
  }


}
