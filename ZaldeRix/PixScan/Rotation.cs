using System;
using System.Runtime.InteropServices;
using ZaldeRix.PixImaging;

#if PixScan
namespace ZaldeRix.PixScan {
#else
namespace ZaldeRix.PixIp {
#endif
/// <summary>
/// The filter try to correct a rotated image.
///</summary>
[Serializable, PixIpFilter("Rotation", PixIpPermissions.Flags.Standard)]
public sealed class Rotation : PixIpFilter
  {
  private RotationMode m_Mode;
  private RotationAutoDetect m_AutoDetect;
  private bool m_Mirror;

  internal Rotation(Rotation other)
    : base(other)
    {
    m_Mode = other.m_Mode;
    m_AutoDetect = other.m_AutoDetect;
    m_Mirror = other.m_Mirror;
    PixIpPermissions.Check(PixIpPermissions.Flags.Standard);
    }

  /// <summary>
  /// Defines how to detect the rotation of the image.
  /// This setting is valid if RotationMode is AutoDetect.
  /// </summary>
  public enum RotationAutoDetect
    {
    /// <summary>
    /// No rotation.
    /// </summary>
    None,

    /// <summary>
    /// Autodetect portrait (rotate by 90 or 270 deg.).
    /// </summary>
    PortraitOnly,

    /// <summary>
    /// Autodetect landscape (rotate by 180 deg.).
    /// </summary>
    LandscapeOnly,
    Auto = None,
    Portrait = PortraitOnly,
    Landscape = LandscapeOnly
    }

  /// <summary>
  /// Rotation mode.
  /// </summary>
  public enum RotationMode
    {
    /// <summary>
    /// No rotation.
    /// </summary>
    None,

    /// <summary>
    /// Rotate by 90 deg. clockwise.
    /// </summary>
    Clockwise,

    /// <summary>
    /// Rotate by 90 deg. counter clockwise.
    /// </summary>
    CounterClockwise,

    /// <summary>
    /// Rotate by 180 deg (upside down).
    /// </summary>
    Rotate180,

    /// <summary>
    /// Automatically detect the rotation.
    /// </summary>
    AutoDetect
    };

  /// <summary>
  /// Create a instance of the Rotation object.
  /// </summary>
  public Rotation()
    {
    m_Mode = RotationMode.AutoDetect;

    m_AutoDetect = RotationAutoDetect.None;

    m_Mirror = false;

    PixIpPermissions.Check(PixIpPermissions.Flags.Standard);
    }

  /// <summary>
  /// Defines how to detect the rotation of the image.
  /// </summary>
  public RotationAutoDetect AutoDetect
    {
    get
      {
      Lock();

      RotationAutoDetect result;

      try
        {
        result = m_AutoDetect;
        }
      finally
        {
        Unlock();
        }

      return result;
      }

    set
      {
      Lock();

      try
        {
        if (!(value == RotationAutoDetect.None ||
              value == RotationAutoDetect.PortraitOnly ||
              value == RotationAutoDetect.LandscapeOnly))
          {
          throw new ArgumentOutOfRangeException();
          }

        m_AutoDetect = value;
        }
      finally
        {
        Unlock();
        }
      }
    }

  /// <summary>
  /// Rotation mode.
  /// </summary>
  public RotationMode Mode
    {
    get
      {
      Lock();

      RotationMode result;

      try
        {
        result = m_Mode;
        }
      finally
        {
        Unlock();
        }

      return result;
      }

    set
      {
      Lock();

      try
        {
        if (!(value == RotationMode.None ||
              value == RotationMode.Clockwise ||
              value == RotationMode.CounterClockwise ||
              value == RotationMode.Rotate180 ||
              value == RotationMode.AutoDetect))
          {
          throw new ArgumentOutOfRangeException();
          }

        m_Mode = value;
        }
      finally
        {
        Unlock();
        }
      }
    }

  /// <summary>
  /// Defines whether the image is mirrored.
  /// </summary>
  public bool Mirror
    {
    get
      {
      Lock();

      bool result;

      try
        {
        result = m_Mirror;
        }
      finally
        {
        Unlock();
        }

      return result;
      }

    set
      {
      Lock();

      try
        {
        m_Mirror = value;
        }
      finally
        {
        Unlock();
        }
      }
    }

  /// <summary>
  /// This method is not supported because Rotation doesn't support PixIpRegion.
  /// </summary>
  public override PixIpRegion Region
    {
    set
      {
      throw new NotSupportedException(PixIpStrings.String("FilterDoesnotSupportRegions"));
      }
    }

  /// <summary>
  /// Return a copy of this object.
  /// </summary>
  public sealed override PixIpFilter Clone()
    {
    Lock();

    PixIpFilter result;

    try
      {
      result = new Rotation(this);
      }
    finally
      {
      Unlock();
      }

    return result;
    }

  // Determines whether this filter supports the specified color format.
  [return: MarshalAsAttribute(UnmanagedType.U1)]
  internal sealed override bool CanProcessColorFormat(ColorFormat colorFormat)
    {
    if (colorFormat.BitsPerSample == 8 &&
        colorFormat.SamplesPerPixel == 1 &&
        colorFormat.Photometric != PixPhotometric.Palette)
      {
      return true;
      }
    else if (colorFormat.BitsPerSample == 8 &&
        colorFormat.SamplesPerPixel == 3 &&
        colorFormat.Photometric != PixPhotometric.Palette)
      {
      return true;
      }
    else if (colorFormat.BitsPerSample == 1 &&
        colorFormat.SamplesPerPixel == 1 &&
        colorFormat.Photometric != PixPhotometric.Palette)
      {
      return true;
      }

    return false;
    }

  // Returns the preferred color format for the given color format.
  internal sealed override ColorFormat GetPreferredColorFormat(ColorFormat colorFormat)
    {
    ColorFormat preferredFormat = ColorFormat.Rgb;

    if (colorFormat.BitsPerSample == 1)
      {
      preferredFormat = ColorFormat.BlackWhite0;
      }

    return preferredFormat;
    }

  internal override Type UsedImageType
    {
    get
      {
      return typeof(PixmImage);
      }
    }

  /// <summary>
  /// Turns the image as Mode says, AutoDetect by the way the bilevel image engine reads the text
  /// to lie, then mirrors it left to right when Mirror is set.
  /// </summary>
  internal sealed override IPixIpImage RunFilter(PixIpImage srcImage, PixIpResult filterResult)
    {
    RotationMode mode = Mode;
    if (mode == RotationMode.AutoDetect)
      {
      mode = ConvertRotation(DetectOrientation(srcImage));
      }

    // PixOrientation 1..4 turns 0..3 quarters clockwise, 5..8 the same and mirrored.
    int quarters = mode == RotationMode.Clockwise ? 1 : mode == RotationMode.Rotate180 ? 2 : mode == RotationMode.CounterClockwise ? 3 : 0;
    if (quarters == 0 && !Mirror)
      {
      return null;
      }

    PixImageTransformer transformer = new PixImageTransformer();
    transformer.Orientation = (PixOrientation)(1 + quarters + (Mirror ? 4 : 0));
    return ((PixmImage)srcImage.GetImageForFilter(this)).Clone(transformer);
    }

  private unsafe int DetectOrientation(PixIpImage srcImage)
    {
    InliteImage inliteImage = (InliteImage)srcImage.GetImageForFilter(typeof(InliteImage), new ColorFormat(1, 1, PixPhotometric.Black0));
    int orientation;
    InlitePageWrapper.InliteLib.Lock();
    try
      {
      if (PixIpLib.IRI_DetectOrientation(inliteImage.InlitePageHandle, (int)AutoDetect, &orientation) < 0)
        {
        throw new PixFilterException(Name);
        }
      }
    finally
      {
      InlitePageWrapper.InliteLib.Unlock();
      }

    return orientation;
    }

  internal RotationMode ConvertRotation(int rotationMode)
    {
    switch (rotationMode)
      {
      case 1:
        return RotationMode.None;

      case 2:
        return RotationMode.CounterClockwise;

      case 3:
        return RotationMode.Rotate180;

      case 4:
        return RotationMode.Clockwise;

      default:
        return RotationMode.None;
      }
    }
  }
} // namespace end
