/*
 * Stamps an annotation document onto an image. Run clones the stored document and rescales it from
 * the image size and resolution it was referenced to onto those of the target image, using the
 * configured coordinate units. It then either returns the document through the filter result or
 * renders it into a bitmap that becomes the new image. Settings are read and written under the
 * base class's Lock/Unlock pair, and the document setter refuses null. Only 8-bit, three-sample,
 * non-hyperspectral formats are accepted. WriteXml and ReadXml store the merge flag, the units and
 * the base64-encoded document as three elements in a fixed order.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using ZaldeRix.PixCore;

using ZaldeRix.Annotation;

namespace ZaldeRix.PixIp
{
  [Serializable]
  [PixIpFilter("DigitalStamp", PixIpPermissions.Flags.Color)]
  public sealed class DigitalStamp : PixIpFilter, IXmlSerializable
  {
    /////////////////////////////////////////////////////////////////////////
    // Internal constructs

    internal DigitalStamp(DigitalStamp other): base(other)
    {
      PixIpPermissions.Check(PixIpPermissions.Flags.Color);

      // The document is cloned instead of shared, so changing the copy's document leaves the
      // source filter's document untouched.
      AnnotationDocument document = other.m_AnnotationDocument;
      if (document != null)
        m_AnnotationDocument = document.Clone();

      m_Merge = other.m_Merge;
      m_StampCoordinatesUnits = other.m_StampCoordinatesUnits;
    }

    ////////////////////////////////////////////////////////////////////////
    // Public operations

    /// <summary>
    /// Creates new instance of digital stamp filter for PixIp processor.
    /// Use this instance to:
    /// Create a digital stamp with desirable settings and supply it to the PixIp processor
    /// to perform image postprocessing.
    /// </summary>
    public DigitalStamp()
    {
      // New filters start with an empty annotation document, merging on, and pixel coordinates.
      PixIpPermissions.Check(PixIpPermissions.Flags.Color);

      m_AnnotationDocument = new AnnotationDocument();
      m_Merge = true;
      m_StampCoordinatesUnits = CoordinatesUnits.Pixels;
    }

    internal override sealed PixmImage Run(PixmImage pixmImage, PixIpResult filterResult, [MarshalAs(UnmanagedType.U1)] bool allowModify)
    {
      System.Diagnostics.Debug.Assert(pixmImage != null);
      PixmImage result = null;
      AnnotationDocument newDoc = null;
      Bitmap bitmap = null;
      Graphics gr = null;
      AnnotationHost annHost = null;

      try
      {
        // Working on a clone keeps the stored document unchanged, so the filter can run repeatedly
        // without piling up transforms.
        newDoc = this.AnnotationDocument.Clone();
        PointF fromRes = newDoc.ReferencedDpi;
        Size fromSize = newDoc.ReferencedImageSize;
        // Resolutions are truncated to whole numbers before use, so a referenced 299.7 dpi is
        // treated as 299.
        double fromResX = (int)fromRes.X;
        double fromWidth = fromSize.Width;
        CoordinatesUnits fromXUnits = this.StampCoordinatesUnits;
        // The from-coefficient turns referenced pixels into stamp units, and the to-coefficient
        // turns those units into target pixels; their product is the pixel scale. With inches, a
        // 200 dpi reference and a 300 dpi target give 1/200 × 300 = 1.5. With percentages, a
        // 1000-pixel reference width and a 2000-pixel target give 100/1000 × 2000/100 = 2. With
        // pixels, both coefficients are 1 and nothing is scaled.
        double fromXConvert = GetFromPixelConvertingCoefficient(fromXUnits, (int)fromWidth, (int)fromResX);
        double fromResY = (int)fromRes.Y;
        double fromHeight = fromSize.Height;
        // The same unit setting drives both axes and both ends of the conversion.
        CoordinatesUnits fromYUnits = this.StampCoordinatesUnits;
        double fromYConvert = GetFromPixelConvertingCoefficient(fromYUnits, (int)fromHeight, (int)fromResY);

        double toResX = (int)(double)pixmImage.XResolution;
        double toWidth = pixmImage.Width;
        CoordinatesUnits toXUnits = this.StampCoordinatesUnits;
        double toXConvert = GetToPixelConvertingCoefficient(toXUnits, (int)toWidth, (int)toResX);
        double toResY = (int)(double)pixmImage.YResolution;
        double toHeight = pixmImage.Height;
        CoordinatesUnits toYUnits = this.StampCoordinatesUnits;
        double toYConvert = GetToPixelConvertingCoefficient(toYUnits, (int)toHeight, (int)toResY);

        float xTransform = (float)(toXConvert * fromXConvert);
        float yTransform = (float)(toYConvert * fromYConvert);

        SizeF destSize = new SizeF(pixmImage.Width, pixmImage.Height);
        PointF transformCoordinatesFrom = new PointF(xTransform, yTransform);
        // The scale is passed as a point, with no offset and no orientation change, together with
        // the target size.
        AnnotationTransform transform = new AnnotationTransform(PixOrientation.Hor1Ver1, transformCoordinatesFrom, PointF.Empty, destSize);
        newDoc.Transform(transform);

        // After the transform the document is re-referenced to the target's resolution and size,
        // so it describes the image it now fits.
        newDoc.ReferencedDpi = new PointF((float)pixmImage.XResolution, (float)pixmImage.YResolution);
        newDoc.ReferencedImageSize = new Size(pixmImage.Width, pixmImage.Height);

        // Without merging, the rescaled document goes to the caller through the filter result
        // under the key "AnnotationDocument", and the method returns null.
        if (!this.Merge)
        {
          filterResult.Add("AnnotationDocument", newDoc);
        }
        else
        {
          // An empty document has nothing to draw, so null is returned before any bitmap is
          // created; the finally block still runs and skips the unset objects.
          if (newDoc == null || newDoc.Items.Count == 0)
            return result;

          // The document is painted over a bitmap of the source across the full image rectangle.
          // The bitmap is then imported into a new PixImage, which the returned PixmImage wraps.
          bitmap = pixmImage.GetBitmap();
          gr = Graphics.FromImage(bitmap);
          annHost = new AnnotationHost();
          annHost.Document = newDoc;

          Rectangle rect = new Rectangle(0, 0, pixmImage.Width, pixmImage.Height);
          annHost.PaintOnGraphics(gr, rect);

          PixImage image = new PixImage();
          image.Import(bitmap);
          result = new PixmImage(image, true);
        }
      }
      catch (Exception ex)
      {
        // Any failure, including one in painting or import, is rethrown as PixFilterException
        // carrying the filter's Name and the caught exception.
        throw new PixFilterException(Name, ex);
      }
      finally
      {
        // Disposal runs in reverse creation order, with null checks because an early return or
        // exception can leave any of these objects unset.
        annHost?.Dispose();
        gr?.Dispose();
        bitmap?.Dispose();
      }

      return result;
    }

    public override PixIpRegion Region
    {
      set
      {
        throw new NotSupportedException(PixIpStrings.String("FilterDoesnotSupportRegions"));
      }
    }

    public AnnotationDocument AnnotationDocument
    {
      get { Lock(); try { return m_AnnotationDocument; } finally { Unlock(); } }
      // Null is refused here, which lets Run clone the document without checking it.
      set { Lock(); try { if (value == null) throw new ArgumentNullException("AnnotationDocument"); m_AnnotationDocument = value; } finally { Unlock(); } }
    }

    public CoordinatesUnits StampCoordinatesUnits
    {
      get { Lock(); try { return m_StampCoordinatesUnits; } finally { Unlock(); } }
      set { Lock(); try { m_StampCoordinatesUnits = value; } finally { Unlock(); } }
    }

    public bool Merge
    {
      [return:MarshalAs(UnmanagedType.U1)]
      get { Lock(); try { return m_Merge; } finally { Unlock(); } }
      [param:MarshalAs(UnmanagedType.U1)]
      set { Lock(); try { m_Merge = value; } finally { Unlock(); } }
    }

    public override sealed PixIpFilter Clone()
    {
      Lock();
      try
      {
        return new DigitalStamp(this);
      }
      finally
      {
        Unlock();
      }
    }

    /////////////////////////////////////////////////////////////////////////
    // Internal operations

    [return:MarshalAs(UnmanagedType.U1)]
    internal override sealed bool CanProcessColorFormat(ColorFormat colorFormat)
    {
      // Only 8 bits per sample and three samples per pixel are accepted, and hyperspectral tiled
      // images are refused even then.
      if (colorFormat.BitsPerSample != 8)
        return false;
      if (colorFormat.SamplesPerPixel != 3)
        return false;
      if (colorFormat.Photometric == PixPhotometric.HyperSpectralTiled)
        return false;

      return true;
    }

    internal override sealed ColorFormat GetPreferredColorFormat(ColorFormat colorFormat)
    {
      // Answers RGB for every input format.
      return ColorFormat.Rgb;
    }

    internal override Type UsedImageType
    {
      get { return typeof(PixmImage); }
    }

    /// <summary>
    /// Converts pixels into stamp units for an image of the given size and resolution. Percent per
    /// pixel is 100/size, inches per pixel is 1/resolution, and millimetres per pixel is
    /// 25.4/resolution. Pixels, and any unnamed enum value, leave the coefficient at 1.
    /// </summary>
    private double GetFromPixelConvertingCoefficient(CoordinatesUnits units, int imageSize, int imageRes)
    {
      double convertCoef = 1;
      switch (units)
      {
        case CoordinatesUnits.Pixels:
          break;
        case CoordinatesUnits.Percentage:
          convertCoef = ((double)100) / imageSize;
          break;
        case CoordinatesUnits.Inches:
          convertCoef = ((double)1) / imageRes;
          break;
        case CoordinatesUnits.Millimeters:
          convertCoef = ((double)254) / (imageRes * 10.0);
          break;
      }
      return convertCoef;
    }

    /// <summary>
    /// Converts stamp units into pixels, the inverse of the previous method. A percent is size/100
    /// pixels, an inch is resolution pixels, a millimetre is resolution/25.4 pixels, and anything
    /// else is 1. For a 300 dpi image, one millimetre is 300 × 10 / 254 ≈ 11.81 pixels.
    /// </summary>
    private double GetToPixelConvertingCoefficient(CoordinatesUnits units, int imageSize, int imageRes)
    {
      double convertCoef = 1;
      switch (units)
      {
        case CoordinatesUnits.Pixels:
          break;
        case CoordinatesUnits.Percentage:
          convertCoef = ((double)imageSize) / 100;
          break;
        case CoordinatesUnits.Inches:
          convertCoef = (double)imageRes;
          break;
        case CoordinatesUnits.Millimeters:
          convertCoef = ((double)imageRes) * 10.0 / ((double)254);
          break;
      }
      return convertCoef;
    }


    #region IXmlSerializable Members

    public void WriteXml(XmlWriter writer)
    {
      // The merge flag is written in lower case as "true" or "false", which Boolean.Parse reads
      // back. The three elements must stay in the order ReadXml expects.
      writer.WriteElementString(XmlNameMerge, Merge.ToString().ToLower());
      writer.WriteElementString(XmlNameUnits, StampCoordinatesUnits.ToString());

      System.IO.MemoryStream stm = new System.IO.MemoryStream();
      CommonAnnotationStorage.Save(this.AnnotationDocument, stm);
      // GetBuffer can return more bytes than were written, so only the first Length bytes are
      // encoded.
      writer.WriteElementString(XmlNameAnnDoc, Convert.ToBase64String(stm.GetBuffer(), 0, (int)stm.Length));
      stm.Close();

    }

    public void ReadXml(XmlReader reader)
    {
      // ReadStartElement consumes the wrapping element before the three children, and
      // ReadEndElement closes it afterwards.
      reader.ReadStartElement();
      // Values go through the public setters, so they are taken under the lock and the document
      // setter's null check applies here too.
      this.Merge = Boolean.Parse(reader.ReadElementString(XmlNameMerge));
      // Enum.Parse accepts both a primary name and its alias, because each alias shares its value.
      // Whichever name ToString wrote reads back as the same value.
      this.StampCoordinatesUnits = (CoordinatesUnits) Enum.Parse(typeof(CoordinatesUnits), reader.ReadElementString(XmlNameUnits));
      byte[] buff = Convert.FromBase64String(reader.ReadElementString(XmlNameAnnDoc));
      System.IO.MemoryStream stm = new System.IO.MemoryStream(buff);
      this.AnnotationDocument = CommonAnnotationStorage.Load(stm, AnnotationStorageFormat.Internal);
      stm.Close();
      reader.ReadEndElement();
    }

    public XmlSchema GetSchema()
    {
      return null;
    }

    #endregion

    #region XmlNames

    private static string XmlNameAnnDoc = "AnnotationDocument";
    private static string XmlNameUnits = "StampCoordinatesUnits";
    private static string XmlNameMerge = "Merge";

    #endregion
    /////////////////////////////////////////////////////////////////////////
    // Constants

    public enum CoordinatesUnits
    {
      Pixels,
      Percentage,
      Inches,
      Millimeters,
      /// <summary>
      /// The in-prefixed names are aliases holding the same values as the four units, so either
      /// spelling parses to the same member.
      /// </summary>
      inPixels = Pixels,
      inPercents = Percentage,
      inInches = Inches,
      inMillimeters = Millimeters
    }

    /////////////////////////////////////////////////////////////////////////
    // Fields

    private AnnotationDocument m_AnnotationDocument;
    private CoordinatesUnits m_StampCoordinatesUnits;
    private bool m_Merge;
  }
}
