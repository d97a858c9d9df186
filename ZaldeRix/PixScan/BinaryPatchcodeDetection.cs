using System;
using System.Collections.Generic;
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

  // The patch codes as the public patch-code standard gives them (written here from memory of
  // the standard): four parallel black bars, each narrow (0.08 in) or wide (0.20 in), read from
  // the first bar (left or top) to the last: W wide, N narrow.
  private static readonly string[] ms_PatchPatterns = { "WNNW", "WNWN", "WWNN", "NWNW", "NWWN", "WNNN" };
  private static readonly string[] ms_PatchCodes = { "1", "2", "3", "4", "6", "T" };

  /// <summary>
  /// Reads the patch code in the region and adds it to the result under "Patchcode" ("" when
  /// there is none). Always returns null: the image is not changed.
  /// </summary>
  internal sealed override PixmImage Run(PixmImage pixmImage, PixIpResult filterResult, [MarshalAs(UnmanagedType.U1)] bool allowModify)
    {
    System.Diagnostics.Debug.Assert(pixmImage != null);

    AddFilterSettingsToLog();

    PatchcodeSettings settings = Settings;
    Rectangle rect = GetAnalyzePatchcodeRegion(pixmImage);
    if (rect.IsEmpty)
      {
      rect = new Rectangle(0, 0, pixmImage.Width, pixmImage.Height);
      }

    // Lines on which each code is read, over both directions.
    int[] counts = new int[ms_PatchCodes.Length];
    int minLines = int.MaxValue;

    // The rows of the rectangle, bilevel MinIsBlack as the filter takes them: a 0 bit is black.
    ColorFormat format = pixmImage.ColorFormat;
    PixPalette palette;
    byte[] bits = pixmImage.InternalImage.GetRegionData(rect, ref format, out palette);
    int stride = bits.Length / rect.Height;

    // Horizontal: the zones lie side by side along the rows; Vertical: along the columns.
    if (settings.DetectDirection != PatchcodeSettings.Direction.Vertical)
      {
      int maxBar = settings.MaxBarWidth.ToPixels(pixmImage.XResolution);
      minLines = Math.Min(minLines, maxBar);
      CountPatchcodes(bits, stride, rect.Size, true, settings.MinBarWidth.ToPixels(pixmImage.XResolution), maxBar, counts);
      }
    if (settings.DetectDirection != PatchcodeSettings.Direction.Horizontal)
      {
      int maxBar = settings.MaxBarWidth.ToPixels(pixmImage.YResolution);
      minLines = Math.Min(minLines, maxBar);
      CountPatchcodes(bits, stride, rect.Size, false, settings.MinBarWidth.ToPixels(pixmImage.YResolution), maxBar, counts);
      }

    // The code read on most lines wins; its bars must be at least as long as the widest bar
    // may be wide.
    string patchcode = "";
    int best = 0;
    for (int i = 0; i < counts.Length; i++)
      {
      if ((counts[i] > best) && (counts[i] >= minLines))
        {
        best = counts[i];
        patchcode = ms_PatchCodes[i];
        }
      }

    if (filterResult != null)
      {
      filterResult.Add("Patchcode", patchcode);
      }

    return null;
    }

  // Counts, for each line of the rows read, the code of each group of exactly four bars
  // (black runs from minBar to maxBar pixels, at most two maxBar apart).
  private static void CountPatchcodes(byte[] bits, int stride, Size size, bool alongRows, int minBar, int maxBar, int[] counts)
    {
    int lines = alongRows ? size.Height : size.Width;
    int length = alongRows ? size.Width : size.Height;
    List<int> bars = new List<int>();

    for (int line = 0; line < lines; line++)
      {
      int run = 0;
      int gap = 0;
      bars.Clear();
      for (int i = 0; i <= length; i++)
        {
        if (i < length)
          {
          int x = alongRows ? i : line;
          int y = alongRows ? line : i;
          if (((bits[y * stride + (x >> 3)] >> (7 - (x & 7))) & 1) == 0)
            {
            run++;
            continue;
            }
          }
        if (run > 0)
          {
          // A run that is no bar, or a bar too far from the last one, ends the group.
          if ((run < minBar) || (run > maxBar) || (gap > 2 * maxBar))
            {
            CountGroup(bars, counts);
            }
          if ((run >= minBar) && (run <= maxBar))
            {
            bars.Add(run);
            }
          run = 0;
          gap = 0;
          }
        gap++;
        }
      CountGroup(bars, counts);
      }
    }

  // Counts the code of four bars, told wide or narrow by the middle of their widths, and
  // empties the group.
  private static void CountGroup(List<int> bars, int[] counts)
    {
    if (bars.Count == 4)
      {
      int min = Math.Min(Math.Min(bars[0], bars[1]), Math.Min(bars[2], bars[3]));
      int max = Math.Max(Math.Max(bars[0], bars[1]), Math.Max(bars[2], bars[3]));
      if (2 * max >= 3 * min)
        {
        char[] pattern = new char[4];
        for (int i = 0; i < 4; i++)
          {
          pattern[i] = (2 * bars[i] > min + max) ? 'W' : 'N';
          }
        int index = Array.IndexOf(ms_PatchPatterns, new string(pattern));
        if (index >= 0)
          {
          counts[index]++;
          }
        }
      }
    bars.Clear();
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
