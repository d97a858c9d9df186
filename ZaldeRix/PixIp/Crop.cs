/*
 * Defines a cropping filter and a small result holder. The filter's settings are a mode,
 * horizontal and vertical alignment, four margin distances, a symmetry flag, and a fixed width and
 * height. Those settings live in fields guarded by the base class's Lock/Unlock pair. The
 * enumerated settings are validated when assigned, while distances and the flag are stored as
 * given. RunFilter hands the work to a binary or a color implementation depending on the source
 * image, and the filter refuses regions and the hyperspectral tiled photometric. PixIpImageResult
 * pairs an output image with a dictionary of results keyed by filter.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.Permissions;

using ZaldeRix.PixCore;

namespace ZaldeRix.PixIp
{
  [Serializable]
  [PixIpFilter("Crop", PixIpPermissions.Flags.Standard)]
  public sealed class Crop: PixIpFilter
  {
    /////////////////////////////////////////////////////////////////////////
    // Construcion

    /// <summary>
    /// Constructor of auxiliary filter.
    /// </summary>
    internal Crop(Crop other): base(other)
    {
      // Copies every setting field from the source. Clone calls this while holding the source's
      // lock, so the values come from one consistent state.
      m_Mode = other.m_Mode;

      m_HorzAlignment = other.m_HorzAlignment;
      m_VertAlignment = other.m_VertAlignment;

      m_Top = other.m_Top;
      m_Bottom = other.m_Bottom;
      m_Left = other.m_Left;
      m_Right = other.m_Right;
      m_ForceSymmetry = other.m_ForceSymmetry;

      m_FixedWidth = other.m_FixedWidth;
      m_FixedHeight = other.m_FixedHeight;

      // The permission check runs only after all fields are copied, using the same standard flag
      // that the class attribute names.
      PixIpPermissions.Check(PixIpPermissions.Flags.Standard);
    }

    /// <summary>
    /// Creates filter instance with default parameters setup.
    /// </summary>
    public Crop()
    {
      // Defaults are automatic mode, centered in both directions, all margins and the fixed size
      // at zero inches, and no forced symmetry.
      m_Mode = CropMode.Auto;
      m_HorzAlignment = CropHorzAlignment.Center;
      m_VertAlignment = CropVertAlignment.Center;
      m_Top = new PixIpDistance(0, PixIpDistanceUnit.Inches);
      m_Bottom = new PixIpDistance(0, PixIpDistanceUnit.Inches);
      m_Left = new PixIpDistance(0, PixIpDistanceUnit.Inches);
      m_Right = new PixIpDistance(0, PixIpDistanceUnit.Inches);
      m_ForceSymmetry = false;
      m_FixedWidth= new PixIpDistance(0, PixIpDistanceUnit.Inches);
      m_FixedHeight = new PixIpDistance(0, PixIpDistanceUnit.Inches);
      PixIpPermissions.Check(PixIpPermissions.Flags.Standard);
    }

    /////////////////////////////////////////////////////////////////////////
    // Properties

    public CropMode Mode
    {
      // Every accessor in this class wraps its field access in Lock/Unlock with try/finally, so
      // Unlock runs even when a setter throws.
      get { Lock(); try { return m_Mode; } finally { Unlock(); } }
      set
      {
        Lock();
        try
        {
          // An enum variable can hold any integer of its underlying type, so the value is checked
          // against the five named modes. For example, (CropMode)7 falls through the switch, isOk
          // stays false, and the setter throws ArgumentOutOfRangeException while m_Mode keeps its
          // old value.
          bool isOk = false;
          
          switch (value)
          {
            case CropMode.Auto:
            case CropMode.Fixed:
            case CropMode.DetectOnly:
            case CropMode.CropMargins:
            case CropMode.PhotoCrop:
              isOk = true;
              break;
          }

          if (isOk == false)
            throw new ArgumentOutOfRangeException();

          m_Mode = value;
        }
        finally
        {
          Unlock();
        }
      }
    }

    public CropHorzAlignment HorzAlignment
    {
      get { Lock(); try { return m_HorzAlignment; } finally { Unlock(); } }
      set
      {
        Lock();
        try
        {
          // Uses the same validation as Mode, over the three horizontal alignments; an unnamed
          // value throws and leaves the field unchanged.
          bool isOk = false;

          switch (value)
          {
            case CropHorzAlignment.Center:
            case CropHorzAlignment.Left:
            case CropHorzAlignment.Right:
              isOk = true;
              break;
          }

          if (isOk == false)
            throw new ArgumentOutOfRangeException();

          m_HorzAlignment = value;
        }
        finally
        {
          Unlock();
        }
      }
    }

    public CropVertAlignment VertAlignment
    {
      get { Lock(); try { return m_VertAlignment; } finally { Unlock(); } }
      set
      {
        Lock();
        try
        {
          // Applies the same check over the three vertical alignments.
          bool isOk = false;

          switch (value)
          {
            case CropVertAlignment.Center:
            case CropVertAlignment.Top:
            case CropVertAlignment.Bottom:
              isOk = true;
              break;
          }

          if (isOk == false)
            throw new ArgumentOutOfRangeException();

          m_VertAlignment = value;
        }
        finally
        {
          Unlock();
        }
      }
    }

    /// <summary>
    /// The margin distances are stored as given, with no range or unit check here.
    /// </summary>
    public PixIpDistance Top
    {
      get { Lock(); try { return m_Top; } finally { Unlock(); } }
      set { Lock(); try { m_Top = value; } finally { Unlock(); } }
    }

    public PixIpDistance Bottom
    {
      get { Lock(); try { return m_Bottom; } finally { Unlock(); } }
      set { Lock(); try { m_Bottom = value; } finally { Unlock(); } }
    }

    public PixIpDistance Left
    {
      get { Lock(); try { return m_Left; } finally { Unlock(); } }
      set { Lock(); try { m_Left = value; } finally { Unlock(); } }
    }

    public PixIpDistance Right
    {
      get { Lock(); try { return m_Right; } finally { Unlock(); } }
      set { Lock(); try { m_Right = value; } finally { Unlock(); } }
    }

    public bool ForceSymmetry
    {
      // MarshalAs U1 makes the flag cross to unmanaged code as a single byte instead of the
      // default four-byte BOOL.
      [return: MarshalAs(UnmanagedType.U1)]
      get { Lock(); try { return m_ForceSymmetry; } finally { Unlock(); } }
      [param:MarshalAs(UnmanagedType.U1)]
      set { Lock(); try { m_ForceSymmetry = value; } finally { Unlock(); } }
    }

    /// <summary>
    /// FixedWidth and FixedHeight are stored unchecked like the margins; their zero defaults come
    /// from the parameterless constructor.
    /// </summary>
    public PixIpDistance FixedWidth
    {
      get { Lock(); try { return m_FixedWidth; } finally { Unlock(); } }
      set { Lock(); try { m_FixedWidth = value; } finally { Unlock(); } }
    }

    public PixIpDistance FixedHeight
    {
      get { Lock(); try { return m_FixedHeight; } finally { Unlock(); } }
      set { Lock(); try { m_FixedHeight = value; } finally { Unlock(); } }
    }

    public override PixIpRegion Region
    {
      set
      {
        // Any assignment throws NotSupportedException, so a region can never be set on this
        // filter.
        throw new NotSupportedException(PixIpStrings.String("FilterDoesnotSupportRegions"));
      }
    }

    /// <summary>
    /// Binary images are cropped by the binary implementation, all others by the color one.
    /// </summary>
    internal sealed override IPixIpImage RunFilter(PixIpImage srcImage, PixIpResult filterResult)
    {
      // A new implementation object is built from this filter on each call, and its result is
      // returned directly.
      return srcImage.IsImageBinary() ?
        new BinaryCropImpl(this).RunFilter(srcImage, filterResult) :
        new ColorCropImpl(this).RunFilter(srcImage, filterResult);
    }

    /////////////////////////////////////////////////////////////////////////
    // Operations

    /// <summary>
    /// Creates a copy of filter, creating a deep copy of all objects.
    /// </summary>
    /// <returns>Copy of this filter.</returns>
    public override sealed PixIpFilter Clone()
    {
      // The lock is held while the copy constructor reads the fields, so a concurrent setter
      // cannot interleave with the copy.
      Lock();
      try
      {
        return new Crop(this);
      }
      finally
      {
        Unlock();
      }
    }

    /////////////////////////////////////////////////////////////////////////
    // Internal Operations

    [return: MarshalAs(UnmanagedType.U1)]
    internal override sealed bool CanProcessColorFormat(ColorFormat colorFormat)
    {
      // Only the hyperspectral tiled photometric is refused; every other format is accepted.
      return (colorFormat.Photometric != PixPhotometric.HyperSpectralTiled);
    }

    internal override sealed ColorFormat GetPreferredColorFormat(ColorFormat colorFormat)
    {
      // Maps exactly the refused case to RGB and returns every other format unchanged.
      if (colorFormat.Photometric == PixPhotometric.HyperSpectralTiled)
        return ColorFormat.Rgb;

      return colorFormat;
    }

    internal override Type UsedImageType
    {
      get
      {
        return typeof(PixmImage);
      }
    }

    /////////////////////////////////////////////////////////////////////////
    // Structures
    public enum CropMode
    {
      Auto,
      Fixed,
      DetectOnly,
      CropMargins,
      PhotoCrop,
    }

    public enum CropHorzAlignment
    {
      Center,
      Left,
      Right
    }

    public enum CropVertAlignment
    {
      Center,
      Top,
      Bottom
    }

    private CropMode m_Mode;
    private CropHorzAlignment m_HorzAlignment;
    private CropVertAlignment m_VertAlignment;
    private PixIpDistance m_Top;
    private PixIpDistance m_Bottom;
    private PixIpDistance m_Left;
    private PixIpDistance m_Right;
    private bool m_ForceSymmetry;
    private PixIpDistance m_FixedWidth;
    private PixIpDistance m_FixedHeight;
  }

  /// <summary>
  /// Holds an output image, which only code inside the assembly can set, together with the results
  /// recorded per filter instance.
  /// </summary>
  public class PixIpImageResult
  {
    public PixIpImageResult()
    {
      m_Image = null;
      // The dictionary is created once and exposed by reference through Results, so callers add or
      // remove entries on this same instance.
      m_Results = new Dictionary<PixIpFilter, PixIpResult>();
    }

    public PixImage Image
    {
      get { return m_Image; }
      internal set { m_Image = value; }
    }

    public Dictionary<PixIpFilter, PixIpResult> Results
    {
      get { return m_Results; }
    }

    public PixIpResult this[PixIpFilter key]
    {
      get
      {
        // A missing key yields null instead of the KeyNotFoundException that the dictionary's own
        // indexer would throw. A null key still throws ArgumentNullException from ContainsKey.
        PixIpResult result = null;
        if (m_Results.ContainsKey(key))
          result = m_Results[key] as PixIpResult;
        return result;
      }
    }

    /////////////////////////////////////////////////////////////////////////
    // Data members
    private PixImage m_Image;
    private Dictionary<PixIpFilter, PixIpResult> m_Results;
  }
}
