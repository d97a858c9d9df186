using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

#if PixScan
namespace ZaldeRix.PixScan {
  using ZaldeRix.PixCore;
#else
using ZaldeRix.PixCore;
namespace ZaldeRix.PixIp {
#endif
/// <summary>
/// Patchcode detection.
/// </summary>
[Serializable]
[PixIpFilter("BinaryPatchcodeDetection", PixIpPermissions.Flags.Standard)]
public sealed class BinaryPatchcodeDetection : PixIpFilter
  {
  /// <summary>
  /// Patchcode detection settings.
  /// </summary>
  [Serializable]
  public struct PatchcodeSettings
    {
    private PixIpDistance m_MinBarWidth;
    private PixIpDistance m_MaxBarWidth;
    private Direction m_DetectDirection;
    private bool m_UseOldAlgorithm;

    /// <summary>
    /// Specifies what direction(s) to detect the code.
    /// </summary>
    public enum Direction
      {
      /// <summary>
      /// Detect both directions.
      /// </summary>
      Both,
      /// <summary>
      /// Detect horizontal set of patchcode zones.
      /// </summary>
      Horizontal,
      /// <summary>
      /// Detect vertical set of patchcode zones.
      /// </summary>
      Vertical
      }

    /// <summary>
    /// Minimum width of the zone bar.
    /// </summary>
    public PixIpDistance MinBarWidth
        {
      get
        {
        return m_MinBarWidth;
        }
        set
        {
        m_MinBarWidth = value;
        }
      }

    /// <summary>
    /// Maximum width of the zone bar.
    /// </summary>
    public PixIpDistance MaxBarWidth
        {
      get
        {
        return m_MaxBarWidth;
        }
        set
        {
        m_MaxBarWidth = value;
        }
      }

    /// <summary>
    /// Specifies what direction(s) patches should be detected.
    /// </summary>
    public Direction DetectDirection
      {
      get
        {
        return m_DetectDirection;
        }
      set
        {
        m_DetectDirection = value;
        }
      }

    /// <summary>
    /// Specifies whether to use the old (slower) algorithm for patch detection.
    /// </summary>
    public bool UseOldAlgorithm
      {
      get
        {
        return m_UseOldAlgorithm;
        }
      set
        {
        m_UseOldAlgorithm = value;
        }
      }    
      }

  private PatchcodeSettings m_Settings;

  #region Private .NET17 functions

  internal BinaryPatchcodeDetection(BinaryPatchcodeDetection other)
    : base(other)
    {
    PixIpPermissions.Check(PixIpPermissions.Flags.Standard);

    m_Settings = other.m_Settings;
    }

  /// <summary>
  /// Constructor.
  /// </summary>
  public BinaryPatchcodeDetection()
    {
    PixIpPermissions.Check(PixIpPermissions.Flags.Standard);

    PixIpDistance minZoneBarWidth = new PixIpDistance(0.06, PixIpDistanceUnit.Inches);
    m_Settings.MinBarWidth = minZoneBarWidth;
    
    PixIpDistance maxZoneBarWidth = new PixIpDistance(0.3, PixIpDistanceUnit.Inches);
    m_Settings.MaxBarWidth = maxZoneBarWidth;
    }

  /// <summary>
  /// Patchcode Detection settings
  /// </summary>
  public PatchcodeSettings Settings
    {
    get
      {
      Lock();

      PatchcodeSettings result;

      try
        {
        result = m_Settings;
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
        m_Settings = value;
        }
      finally
        {
        Unlock();
        }
      }
    }

  /// <summary>
  /// PixIpExcludeRegions are not supported.
  /// </summary>
  public override PixIpRegion Region
    {
    set
      {
      if ((value != null) && (value.RegionType == PixIpRegionType.ExcludeRegion))
        {
        throw new NotSupportedException(PixIpStrings.String("FilterDoesnotSupportExcludeRegions"));
        }

      base.Region = value;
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
      result = new BinaryPatchcodeDetection(this);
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
    if ((colorFormat.BitsPerSample == 1) && 
        (colorFormat.SamplesPerPixel == 1) && 
        (colorFormat.Photometric == PixPhotometric.MinIsBlack))
      {
      return true;
      }

    return false;
    }

  // Returns the preferred color format for the given color format.
  internal sealed override ColorFormat GetPreferredColorFormat(ColorFormat colorFormat)
    {
    ColorFormat preferredFormat = new ColorFormat(1, 1, PixPhotometric.MinIsBlack);

    return preferredFormat;
    }

  internal override Type UsedImageType
    {
    get
      {
      return typeof(PixmImage);
      }
    }

  internal Rectangle GetAnalyzePatchcodeRegion(PixmImage pixmImage)
    {
    if (Region != null)
      {
      Rectangle imageRect = new Rectangle(0, 0, pixmImage.Width - 1, pixmImage.Height - 1);

      Rational resX = pixmImage.XResolution;
      Rational resY = pixmImage.YResolution;

      Rectangle absRegion = Region.GetRectangle(resX, resY);

      return PixIpRegion.Intersect(imageRect, absRegion);
      }

    return Rectangle.Empty;
    }

  internal void AddFilterSettingsToLog()
    {
    if (PixIpTracer.Tracer.Enabled())
      {
      StringBuilder sb = new StringBuilder("Filter settings:\n");

      sb.AppendFormat("MinBarWidth {0}\n", Settings.MinBarWidth);
      sb.AppendFormat("MaxBarWidth {0}\n", Settings.MaxBarWidth);
      sb.AppendFormat("DetectDirection {0}\n", Settings.DetectDirection);
      sb.AppendFormat("UseOldAlgorithm {0}\n", Settings.UseOldAlgorithm);

      if (Region != null)
        {
        sb.AppendFormat("Region [{0}; {1}; {2}; {3}]",
                        Region.X, Region.Y, Region.Width, Region.Height);
        }
      else
        {
        sb.AppendLine("Region is empty");
        }

      PixIpTracer.Tracer.Info(sb.ToString());
      }
    }
  #endregion
  }
} // namespace end
