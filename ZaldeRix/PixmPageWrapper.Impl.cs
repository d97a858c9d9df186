using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using ZaldeRix.Drivers;
using ZaldeRix.PixCore;

using Point = System.Drawing.Point;
using Color = System.Drawing.Color;

namespace ZaldeRix
{
  public partial class PixmPageWrapper
  {
    /// <summary>
    /// Pages are rendered in strips of about this many bytes.
    /// </summary>
    private const int StripBufferSize = 0x10000;

    /// <summary>
    /// Raster operation that copies the source over the destination.
    /// </summary>
    private const int SRCCOPY = 0x00CC0020;

    /// <summary>
    /// Creates a new, empty native page.
    /// </summary>
    public unsafe PixmPageWrapper()
    {
      PixmDln.Init();
      long page;
      new RetVal(PixmDln.PixmPageNew(&page));
      m_PixmPage = page;
    }

    #region Data Providers

    public BitmapSource GetBitmapSource(Point offset, PixmSettings settings, ColorFormat colorFormat, System.Windows.Point? dpi = null)
    {
      PixmSettings set = CheckSettings(settings);
      ColorFormat cf = colorFormat.IsEmpty ? PageColorFormat : colorFormat;
      System.Windows.Media.PixelFormat pixelFormat = PixelFormats.Default;
      ColorFormat resultColorFormat = ConvertToPixelFormat(GetTransformedColorFormat(cf, set), ref pixelFormat);

      Rectangle pageRect = new Rectangle(0, 0, Width, Height);
      Rectangle resultRect = pageRect;
      TransformRectangle(ref resultRect, ref offset, pageRect.Size, set);

      int stride = (resultRect.Width * pixelFormat.BitsPerPixel + 31) / 32 * 4;
      byte[] pixels = new byte[stride * resultRect.Height];
      unsafe
      {
        fixed (byte* buffer = pixels)
        {
          ColorFormat tmpCF;
          GetRect(pageRect, offset, set, new MemoryBufferProcessor((IntPtr)buffer, stride), resultColorFormat, out tmpCF, true);
        }
      }

      double dpiX = dpi.HasValue ? dpi.Value.X : (XResolution != 0 ? (double)XResolution : DefaultImageResolution);
      double dpiY = dpi.HasValue ? dpi.Value.Y : (YResolution != 0 ? (double)YResolution : DefaultImageResolution);
      return BitmapSource.Create(resultRect.Width, resultRect.Height, dpiX, dpiY, pixelFormat,
        CreateBitmapPalette(resultColorFormat, set), pixels, stride);
    }

    /// <summary>
    /// With a null buffer only returns the byte length of the region; otherwise fills the buffer
    /// with its rows, unpadded. The region must lie within the page.
    /// </summary>
    public long GetRegion(Rectangle rect, Point offset, PixmSettings settings, byte[] buffer, ColorFormat colorFormat, out PixmPalette palette, out ColorFormat resultColorFormat)
    {
      PixmSettings set = CheckSettings(settings);
      if (buffer == null)
      {
        Rectangle pageRect = new Rectangle(0, 0, Width, Height);
        if (!pageRect.Contains(rect))
        {
          throw new ArithmeticException();
        }
        TransformRectangle(ref rect, ref offset, pageRect.Size, set);
        resultColorFormat = GetTransformedColorFormat(colorFormat.IsEmpty ? PageColorFormat : colorFormat, set);
        palette = null;
        return (long)GetBytesPerLine(BitDepthOfPage(resultColorFormat), rect.Width) * rect.Height;
      }

      unsafe
      {
        fixed (byte* p = buffer)
        {
          MemoryBufferProcessor processor = new MemoryBufferProcessor((IntPtr)p, 0);
          GetRect(rect, offset, set, processor, colorFormat, out resultColorFormat, true);
          palette = processor.GetPalette();
        }
      }
      return buffer.Length;
    }

    /// <summary>
    /// Paints the page through the settings into rectDest of the device context, limited to
    /// rectClip.
    /// </summary>
    public unsafe void Draw(long hdc, Point offset, Rectangle rectDest, Rectangle rectClip, PixmSettings settings)
    {
      PixmSettings set = CheckSettings(settings);
      RECT dest = ToRECT(rectDest);
      RECT clip = ToRECT(rectClip);
      new RetVal(PixmDln.PixmRectPaint(0, hdc, GetSourcePage(set).m_PixmPage, set.SettingsHandle, 0, &dest, &clip, null, 0, 0, SRCCOPY, 0));
    }

    /// <summary>
    /// Reads an integer attribute of the page by its tag.
    /// </summary>
    public ITag GetTag(TagId tagId)
    {
      return new TagInt(tagId, GetPageValue((int)tagId));
    }

    /// <summary>
    /// Appends the bytes to the page as whole rows in the page's format.
    /// </summary>
    public unsafe void Store(byte[] buffer)
    {
      fixed (byte* p = buffer)
      {
        new RetVal(PixmDln.PixmPageStoreHuge(m_PixmPage, p, buffer.Length));
      }
    }

    /// <summary>
    /// Creates a page holding the bitmap's pixels; an indexed bitmap with its own palette becomes
    /// a palette page.
    /// </summary>
    public static unsafe PixmPageWrapper Import(Bitmap bitmap)
    {
      ColorFormat colorFormat = ImportColorFormat(bitmap);
      PixmPalette palette = ImportPalette(bitmap);
      BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
      try
      {
        byte* scan0 = (byte*)data.Scan0;
        return CreatePage(colorFormat, palette, bitmap.Width, bitmap.Height, bitmap.HorizontalResolution, bitmap.VerticalResolution,
          (row, y, bytesPerLine) => Buffer.MemoryCopy(scan0 + (long)y * data.Stride, (byte*)row, bytesPerLine, bytesPerLine));
      }
      finally
      {
        bitmap.UnlockBits(data);
      }
    }

    public static unsafe PixmPageWrapper ImportBitmapSource(BitmapSource bitmap)
    {
      if (bitmap == null)
      {
        throw new ArgumentNullException("bitmap");
      }

      // ImportColorFormat makes a 24-bit page Bgr: blue, green, red order.
      if (bitmap.Format == PixelFormats.Rgb24)
      {
        bitmap = new FormatConvertedBitmap(bitmap, PixelFormats.Bgr24, null, 0);
      }
      ColorFormat colorFormat = ImportColorFormat(bitmap);
      PixmPalette palette = ImportPalette(bitmap);
      return CreatePage(colorFormat, palette, bitmap.PixelWidth, bitmap.PixelHeight, bitmap.DpiX, bitmap.DpiY,
        (row, y, bytesPerLine) => bitmap.CopyPixels(new Int32Rect(0, y, bitmap.PixelWidth, 1), row, bytesPerLine, bytesPerLine));
    }

    public unsafe Point PixmTransPage2Client(Point point, PixmSettings settings)
    {
      POINT p;
      p.x = point.X;
      p.y = point.Y;
      new RetVal(PixmDln.PixmTransPage2Client(0, 0, m_PixmPage, CheckSettings(settings).SettingsHandle, 0, null, 0, &p, 1));
      return new Point(p.x, p.y);
    }

    public unsafe Point PixmTransClient2Page(Point point, PixmSettings settings)
    {
      POINT p;
      p.x = point.X;
      p.y = point.Y;
      new RetVal(PixmDln.PixmTransClient2Page(0, 0, m_PixmPage, CheckSettings(settings).SettingsHandle, 0, null, 0, &p, 1));
      return new Point(p.x, p.y);
    }

    #endregion Data Providers

    #region Helpers

    /// <summary>
    /// Renders rect through the settings into the processor in strips. With transform the rect is
    /// in page coordinates (empty means the whole page, and it must lie within the page) and the
    /// output is the turned and scaled rect; without it the rect is the output itself, and areas
    /// outside the page get the overscan colour.
    /// </summary>
    private unsafe void GetRect(Rectangle rect, Point offset, PixmSettings settings, IProcessor processor, ColorFormat colorFormat, out ColorFormat resultColorFormat, bool transform)
    {
      PixmSettings set = CheckSettings(settings);
      Rectangle pageRect = new Rectangle(0, 0, Width, Height);
      if (rect.IsEmpty)
      {
        rect = pageRect;
      }
      else if (transform && !pageRect.Contains(rect))
      {
        throw new ArithmeticException();
      }

      resultColorFormat = GetTransformedColorFormat(colorFormat.IsEmpty ? PageColorFormat : colorFormat, set);

      Rational xResolution = XResolution;
      Rational yResolution = YResolution;
      if (transform)
      {
        TransformRectangle(ref rect, ref offset, pageRect.Size, set);
        // A quarter turn swaps the axes before the scale applies to them.
        if (((int)set.Orientation & 1) == 0)
        {
          Rational resolution = xResolution;
          xResolution = yResolution;
          yResolution = resolution;
        }
        xResolution = xResolution * set.XScale;
        yResolution = yResolution * set.YScale;
      }

      bool invert;
      int format = ColorFormatOfPage(resultColorFormat, &invert);
      int bytesPerLine = processor.GetBytesPerLine();
      if (bytesPerLine == 0)
      {
        bytesPerLine = GetBytesPerLine(BitDepthOfPage(resultColorFormat), rect.Width);
      }
      int rowsPerStrip = Math.Max(1, StripBufferSize / bytesPerLine);

      RECT area = ToRECT(rect);
      processor.Configure(resultColorFormat, area, xResolution, yResolution);
      processor.SetAllocatedBufferSize(Math.Min(rowsPerStrip, rect.Height) * bytesPerLine);

      PixmPageWrapper source = transform ? GetSourcePage(set) : this;
      for (int top = rect.Top; top < rect.Bottom; top += rowsPerStrip)
      {
        RECT strip = area;
        strip.top = top;
        strip.bottom = Math.Min(top + rowsPerStrip, rect.Bottom);
        byte* buffer = (byte*)processor.GetPointerAtBuffer();
        new RetVal(PixmDln.PixmRectGetEx(source.m_PixmPage, set.SettingsHandle, 0, (long)&strip, buffer, bytesPerLine, invert, format));
        processor.Save((strip.bottom - strip.top) * bytesPerLine);
      }

      PixmPalette palette = null;
      if (resultColorFormat.Photometric == PixPhotometric.Palette)
      {
        palette = PixmPalette.PaletteFromPixmPage(source, resultColorFormat, set);
      }
      processor.End(palette);
    }

    /// <summary>
    /// The page to render from: when a threshold goes with a turn or scale, the cached
    /// thresholded copy, so the threshold is taken once at full size.
    /// </summary>
    private PixmPageWrapper GetSourcePage(PixmSettings settings)
    {
      if (settings.ThresholdType != 0 &&
          (settings.Orientation != PixOrientation.Portrait || settings.XScale != 1 || settings.YScale != 1))
      {
        return CheckThreshold(settings);
      }
      return this;
    }

    /// <summary>
    /// Builds a page through a page processor, one row at a time; copyRow writes row y
    /// (bytesPerLine bytes) to the given address. The resolution is kept in whole dots per inch,
    /// so an unknown (zero) one stays zero.
    /// </summary>
    private static PixmPageWrapper CreatePage(ColorFormat colorFormat, PixmPalette palette, int width, int height,
      double xResolution, double yResolution, Action<IntPtr, int, int> copyRow)
    {
      if (palette != null)
      {
        colorFormat = new ColorFormat(colorFormat.SamplesPerPixel, colorFormat.BitsPerSample, PixPhotometric.Palette);
      }

      PixmPageWrapper page = new PixmPageWrapper();
      try
      {
        PixmPageProcessor processor = new PixmPageProcessor(page);
        processor.Configure(colorFormat, ToRECT(new Rectangle(0, 0, width, height)), (int)Math.Round(xResolution), (int)Math.Round(yResolution));
        int bytesPerLine = page.GetBytesPerLine(BitDepthOfPage(colorFormat), width);
        processor.SetAllocatedBufferSize(bytesPerLine);
        for (int y = 0; y < height; y++)
        {
          copyRow(processor.GetPointerAtBuffer(), y, bytesPerLine);
          processor.Save(bytesPerLine);
        }
        processor.End(palette);
      }
      catch
      {
        page.Dispose();
        throw;
      }
      return page;
    }

    private unsafe int GetPageValue(int tag)
    {
      int value;
      new RetVal(PixmDln.PixmPageGet(m_PixmPage, tag, &value));
      return value;
    }

    /// <summary>
    /// A resolution the page does not have reads as zero.
    /// </summary>
    private Rational GetPageResolution(int tag)
    {
      int packed = GetPageValue(tag);
      return packed == 0 ? Rational.Zero : Rational.PackIntToRational(packed);
    }

    /// <summary>
    /// Writes the palette as the page's TIFF colour map.
    /// </summary>
    private unsafe void SetPalette(PixmPalette palette)
    {
      Color[] colors = palette.Colors;
      byte[] rgb = new byte[colors.Length * 3];
      for (int i = 0; i < colors.Length; i++)
      {
        rgb[i * 3] = colors[i].R;
        rgb[i * 3 + 1] = colors[i].G;
        rgb[i * 3 + 2] = colors[i].B;
      }
      short[] tiffColors = new short[colors.Length * 3];
      fixed (byte* pRgb = rgb)
      fixed (short* pTiff = tiffColors)
      {
        new RetVal(PixmPalette.PixmDln.PixmPaletteConvertToTiff(colors.Length, pRgb, pTiff));
        new RetVal(PixmDln.PixmPageSetMany(m_PixmPage, (int)PixmPalette.PixmDln.TagId.TAG_COLORMAP, tiffColors.Length * sizeof(short), (long)pTiff));
      }
    }

    private static RECT ToRECT(Rectangle rectangle)
    {
      RECT rect;
      rect.left = rectangle.Left;
      rect.top = rectangle.Top;
      rect.right = rectangle.Right;
      rect.bottom = rectangle.Bottom;
      return rect;
    }

    #endregion Helpers

    internal partial class PixmDln
    {
      /// <summary>
      /// Page tags of the colour format.
      /// </summary>
      public enum TagId
      {
        TAG_BITS = 258,
        TAG_COLORER = 262,
        TAG_SAMPLES = 277
      }
    }
  }
}
