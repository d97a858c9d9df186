using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;

#if PixScan
using ZaldeRix.PixImaging;

namespace ZaldeRix.PixScan
#else
using ZaldeRix.PixCore;
using ZaldeRix.PixImaging;

namespace ZaldeRix.PixIp
#endif
  {
  /// <summary>
  /// Extended settings for the blank page detection algorithm
  /// </summary>
  [Serializable]
  public sealed class BlankPageDetectionExtendedSettings
    {
    private bool m_AutoDespeckle;
    private int m_NoiseSize;
    private int m_MinClumpLength;
    private int m_MaxClumps;
    private int m_LineNoiseLevel;
    private float m_MaxTransitions;
    private bool m_BlackRunReject;
    private int m_MaxBlackRun;

    /// <summary>
    /// Dynamic constructor.
    /// </summary>
    public BlankPageDetectionExtendedSettings(bool autoDespeckle, int noiseSize, int minClumpLength, int maxClumps, int lineNoiseLevel, float maxTransitions, bool blackRunReject, int maxBlackRun)
      {
      m_AutoDespeckle = autoDespeckle;
      m_NoiseSize = noiseSize;
      m_MinClumpLength = minClumpLength;
      m_MaxClumps = maxClumps;
      m_LineNoiseLevel = lineNoiseLevel;
      m_MaxTransitions = maxTransitions;
      m_BlackRunReject = blackRunReject;
      m_MaxBlackRun = maxBlackRun;
      }

  /// <summary>
  /// Initializing constructor.
  /// </summary>
  public BlankPageDetectionExtendedSettings()
      {
      }

  /// <summary>
  /// Set to true to despeckle the image before analyzing, false 
  /// to prevent despeckling.  If the image has already been 
  /// despeckled, then set this value to false
  /// </summary>
  public bool AutoDespeckle
      {
      get
        {
        return m_AutoDespeckle;
        }
      set
        {
        m_AutoDespeckle = value;
        }
      }

    /// <summary>
    /// Size of noise dot, used during despeckle.
    /// </summary>
    public int NoiseSize
      {
      get
        {
        return m_NoiseSize;
        }
      set
        {
        m_NoiseSize = value;
        }
      }

    /// <summary>
    /// Minimum length of a clump.
    ///</summary>
    public int MinClumpLength
      {
      get
        {
        return m_MinClumpLength;
        }
      set
        {
        m_MinClumpLength = value;
        }
      }

    /// <summary>
    /// Maximum number of clumps allowed before failing.
    ///</summary>
    public int MaxClumps
      {
      get
        {
        return m_MaxClumps;
        }
      set
        {
        m_MaxClumps = value;
        }
      }

    /// <summary>
    /// Noise threshold level; any runs of black less than or 
    /// equal to this value will be removed.
    ///</summary>
    public int LineNoiseLevel
      {
      get
        {
        return m_LineNoiseLevel;
        }
      set
        {
        m_LineNoiseLevel = value;
        }
      }

    /// <summary>
    /// Maximum percentage of transitions allowed before failing.
    ///</summary>
    public float MaxTransitions
      {
      get
        {
        return m_MaxTransitions;
        }
      set
        {
        m_MaxTransitions = value;
        }
      }

    /// <summary>
    /// If set to true the feature will fail pixels runs that 
    /// exceed the value set in MaxBlackRun.
    ///</summary>
    public bool BlackRunReject
      {
      get
        {
        return m_BlackRunReject;
        }
      set
        {
        m_BlackRunReject = value;
        }
      }

    /// <summary>
    /// The maximum number of black pixels allowed in run before 
    /// failing. Ignored if BlackRunReject is set to false.
    ///</summary>
    public int MaxBlackRun
      {
      get
        {
        return m_MaxBlackRun;
        }
      set
        {
        m_MaxBlackRun = value;
        }
      }
    }

  [Serializable]
  public struct ThresholdSettings : IXmlSerializable
    {
    #region Private fields

    private PixThreshold m_Threshold;
    private BrightnessContrast m_Brightness;
    private BrightnessContrast m_Contrast;
    private bool m_Dither;

    private static string XmlNameThreshold = "Threshold";
    private static string XmlNameBrightness = "Brightness";
    private static string XmlNameContrast = "Contrast";
    private static string XmlNameDither = "Dither";
    #endregion

    /// <summary>
    /// Parameterized constructor.
    /// </summary>
    public ThresholdSettings(PixThreshold threshold,
                             BrightnessContrast brightness,
                             BrightnessContrast contrast,
                             bool dither)
      {
      m_Threshold = threshold;
      m_Brightness = brightness;
      m_Contrast = contrast;
      m_Dither = dither;
      }

    /// <summary>
    /// Gets or sets the Threshold value.
    /// </summary>
    public PixThreshold Threshold
      {
      get
        {
        return m_Threshold;
        }

      set
        {
        m_Threshold = value;
        }
      }

    /// <summary>
    /// Gets or sets the Brightness value.
    /// </summary>
    public BrightnessContrast Brightness
      {
      get
        {
        return m_Brightness;
        }

      set
        {
        m_Brightness = value;
        }
      }

    /// <summary>
    /// Gets or sets the Contrast value.
    /// </summary>
    public BrightnessContrast Contrast
      {
      get
        {
        return m_Contrast;
        }

      set
        {
        m_Contrast = value;
        }
      }

    /// <summary>
    /// Gets or sets the flag that define if dithering should be applied.
    /// </summary>
    public bool Dither
      {
      get
        {
        return m_Dither;
        }

      set
        {
        m_Dither = value;
        }
      }

    #region IXmlSerializable Members
    public void WriteXml(XmlWriter writer)
      {
      writer.WriteStartElement(XmlNameThreshold);
      XmlSerializer serializerAlgorithm = new XmlSerializer(typeof(ThresholdAlgorithm));
      serializerAlgorithm.Serialize(writer, m_Threshold.Algorithm);
      XmlSerializer serializerMode = new XmlSerializer(typeof(ThresholdMode));
      serializerMode.Serialize(writer, m_Threshold.Mode);
      writer.WriteEndElement();

      writer.WriteStartElement(XmlNameBrightness);
      XmlSerializer serializerBr = new XmlSerializer(m_Brightness.GetType());
      serializerBr.Serialize(writer, m_Brightness);
      writer.WriteEndElement();

      writer.WriteStartElement(XmlNameContrast);
      XmlSerializer serializerCon = new XmlSerializer(m_Contrast.GetType());
      serializerCon.Serialize(writer, m_Contrast);
      writer.WriteEndElement();

      writer.WriteStartElement(XmlNameDither);
      writer.WriteString(m_Dither.ToString());
      writer.WriteEndElement();
      }

    public void ReadXml(XmlReader reader)
      {
      reader.ReadStartElement();
      reader.ReadStartElement();
      XmlSerializer deserializerAlgorithm = new XmlSerializer(typeof(ThresholdAlgorithm));
      ThresholdAlgorithm algorithm = (ThresholdAlgorithm)deserializerAlgorithm.Deserialize(reader);
      XmlSerializer deserializerMode = new XmlSerializer(typeof(ThresholdMode));
      ThresholdMode mode = (ThresholdMode)deserializerMode.Deserialize(reader);
      PixThreshold pixTs = new PixThreshold(algorithm, mode);
      m_Threshold = pixTs;
      reader.ReadEndElement();

      reader.ReadStartElement();
      XmlSerializer deserializerBr = new XmlSerializer(typeof(BrightnessContrast));
      m_Brightness = (BrightnessContrast)deserializerBr.Deserialize(reader);
      reader.ReadEndElement();

      reader.ReadStartElement();
      XmlSerializer deserializerCon = new XmlSerializer(typeof(BrightnessContrast));
      m_Contrast = (BrightnessContrast)deserializerCon.Deserialize(reader);
      reader.ReadEndElement();

      m_Dither = bool.Parse(reader.ReadElementString(XmlNameDither));

      reader.ReadEndElement();
      }

    public System.Xml.Schema.XmlSchema GetSchema()
      {
      return null;
      }
    #endregion
    }

  /// <summary>
  /// Detects if the source image is a blank page.
  /// </summary>
  [Serializable]
  [PixIpFilter("BlankPageDetection", PixIpPermissions.Flags.Standard)]
  public sealed class BlankPageDetection : PixIpFilter
    {
    private PixIpDistance m_MarginTop;
    private PixIpDistance m_MarginBottom;
    private PixIpDistance m_MarginLeft;
    private PixIpDistance m_MarginRight;
    private BlankPageDetectionMode m_Mode;
    private BlankPageDetectionPreset m_Preset;
    private float m_BlackAreaRatio;
    private BlankPageDetectionExtendedSettings m_ExtendedSettings;
    private ThresholdSettings m_ThresholdSettings;

    #region Public .NET17 overrides

    internal BlankPageDetection(BlankPageDetection other)
      : base(other)
      {
      m_MarginTop = other.m_MarginTop;
      m_MarginBottom = other.m_MarginBottom;
      m_MarginLeft = other.m_MarginLeft;
      m_MarginRight = other.m_MarginRight;
      m_Mode = other.m_Mode;
      m_Preset = other.m_Preset;
      m_BlackAreaRatio = other.m_BlackAreaRatio;
      m_ExtendedSettings = other.m_ExtendedSettings;
      m_ThresholdSettings = other.m_ThresholdSettings;

      PixIpPermissions.Check(PixIpPermissions.Flags.Standard);
      }

    /// <summary>
    /// Creates the filter: preset mode with DirtyWhite, no margins, no extended settings, and a
    /// simple threshold for gray and color pages.
    /// </summary>
    public BlankPageDetection()
      {
      m_MarginTop = new PixIpDistance(0, PixIpDistanceUnit.Inch);
      m_MarginBottom = new PixIpDistance(0, PixIpDistanceUnit.Inch);
      m_MarginLeft = new PixIpDistance(0, PixIpDistanceUnit.Inch);
      m_MarginRight = new PixIpDistance(0, PixIpDistanceUnit.Inch);
      m_Mode = BlankPageDetectionMode.Preset;
      m_Preset = BlankPageDetectionPreset.DirtyWhite;
      m_BlackAreaRatio = 0.005f;
      m_ExtendedSettings = null;
      m_ThresholdSettings = new ThresholdSettings(new PixThreshold(ThresholdAlgorithm.Simple, ThresholdMode.Fast),
                                                  ThresholdBrightness, ThresholdContrast, ThresholdDither);

      PixIpPermissions.Check(PixIpPermissions.Flags.Standard);
      }

    /// <summary>
    /// The method to evaluate if the image is a blank page.
    /// </summary>
    public enum BlankPageDetectionMode
      {
      /// <summary>
      /// Different presets can be set using the Preset property.
      /// </summary>
      Preset,

      /// <summary>
      /// The evaluation is made according to the black area ratio.
      /// Use the BlackAreaRatio property to adjust this ratio.
      /// </summary>
      BlackAreaRatio,
      UsePreset = Preset,
      CheckBlackAreaRatio = BlackAreaRatio
      }

    /// <summary>
    /// Mode used for blank page detection.
    ///</summary>
    public BlankPageDetectionMode Mode
      {
      get
        {
        Lock();

        BlankPageDetectionMode result;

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
          if (!(value == BlankPageDetectionMode.Preset || value == BlankPageDetectionMode.BlackAreaRatio))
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
    /// Blank page behaviors that can be used to specify the image type to 
    /// accept.
    /// </summary>
    public enum BlankPageDetectionPreset
      {
      /// <summary>
      /// Considers any image with black area under 0.3% as blank page.
      /// </summary>
      PristineWhite,

      /// <summary>
      /// Considers any image with black area under 0.5% as blank page.
      /// </summary>
      DirtyWhite,

      /// <summary>
      /// Considers any image with black area under 1% as blank page.
      /// </summary>
      VeryDirtyWhite,

      /// <summary>
      /// Considers any image with black area under 6% as blank page.
      /// </summary>
      OneLineOK,

      /// <summary>
      /// Considers any image with black area under 12% as blank page.
      /// </summary>
      TwoLinesOK
      }

    /// <summary>
    /// Blank page behavior that can be used to specify the image type to 
    /// accept.
    /// </summary>
    public BlankPageDetectionPreset Preset
      {
      get
        {
        Lock();

        BlankPageDetectionPreset result;

        try
          {
          result = m_Preset;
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
          if (!(value == BlankPageDetectionPreset.PristineWhite ||
                value == BlankPageDetectionPreset.DirtyWhite ||
                value == BlankPageDetectionPreset.VeryDirtyWhite ||
                value == BlankPageDetectionPreset.OneLineOK ||
                value == BlankPageDetectionPreset.TwoLinesOK))
            {
            throw new ArgumentOutOfRangeException();
            }

          m_Preset = value;
          }
        finally
          {
          Unlock();
          }
        }
      }

    /// <summary>
    /// Top margin.
    ///</summary>
    public PixIpDistance MarginTop
      {
      get
        {
        Lock();

        PixIpDistance result;

        try
          {
          result = m_MarginTop;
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
          if (value.GetValue() < 0.0)
            {
            throw new ArgumentOutOfRangeException();
            }

          m_MarginTop = value;
          }
        finally
          {
          Unlock();
          }
        }
      }
    
    /// <summary>
    /// Bottom margin.
    ///</summary>
    public PixIpDistance MarginBottom
      {
      get
        {
        Lock();

        PixIpDistance result;

        try
          {
          result = m_MarginBottom;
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
          if (value.GetValue() < 0.0)
            {
            throw new ArgumentOutOfRangeException();
            }

          m_MarginBottom = value;
          }
        finally
          {
          Unlock();
          }
        }
      }
    
    /// <summary>
    /// Left margin.
    ///</summary>
    public PixIpDistance MarginLeft
      {
      get
        {
        Lock();

        PixIpDistance result;

        try
          {
          result = m_MarginLeft;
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
          if (value.GetValue() < 0.0)
            {
            throw new ArgumentOutOfRangeException();
            }

          m_MarginLeft = value;
          }
        finally
          {
          Unlock();
          }
        }
      }
    
    /// <summary>
    /// Right margin.
    ///</summary>
    public PixIpDistance MarginRight
      {
      get
        {
        Lock();

        PixIpDistance result;

        try
          {
          result = m_MarginRight;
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
          if (value.GetValue() < 0.0)
            {
            throw new ArgumentOutOfRangeException();
            }

          m_MarginRight = value;
          }
        finally
          {
          Unlock();
          }
        }
      }

    /// <summary>
    /// Black area ratio. Use to adjust when the blank page 
    /// detection mode is BlackAreaRatio.
    ///</summary>
    public float BlackAreaRatio
      {
      get
        {
        Lock();

        float result;

        try
          {
          result = m_BlackAreaRatio;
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
          if ((value < 0.0) || (value > 1.0))
            {
            throw new ArgumentOutOfRangeException();
            }

          m_BlackAreaRatio = value;
          }
        finally
          {
          Unlock();
          }
        }
      }

    /// <summary>
    /// Extended settings the blank page detection algorithm.
    /// </summary>
    public BlankPageDetectionExtendedSettings ExtendedSettings
      {
      get
        {
        Lock();

        BlankPageDetectionExtendedSettings result;

        try
          {
          result = m_ExtendedSettings;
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
          m_ExtendedSettings = value;
          }
        finally
          {
          Unlock();
          }
        }
      }

    /// <summary>
    /// Threshold settings to convert from Gray4/8 to BW.
    /// </summary>
    public ThresholdSettings ThresholdSettings
      {
      get
        {
        Lock();

        ThresholdSettings result;

        try
          {
          result = m_ThresholdSettings;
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
          m_ThresholdSettings = value;
          }
        finally
          {
          Unlock();
          }
        }
      }

    #endregion

    #region Private .NET17 functions

    internal sealed override IPixIpImage RunFilter(PixIpImage srcImage, PixIpResult filterResult)
      {
      IPixIpImage result;

      if (srcImage.IsImageBinary())
        {
        BinaryBlankPageDetectionImpl pageDetectionImpl = new BinaryBlankPageDetectionImpl(this);

        result = pageDetectionImpl.RunFilter(srcImage, filterResult);
        }
      else
        {
        ColorBlankPageDetectionImpl pageDetectionImpl = new ColorBlankPageDetectionImpl(this);

        result = pageDetectionImpl.RunFilter(srcImage, filterResult);
        }

      return result;
      }

    /// <summary>
    /// PixIpRegion is not supported by the BlankPageDetection filter.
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
        result = new BlankPageDetection(this);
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
      return true;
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

    static BlankPageDetection()
      {
      ThresholdBrightness = new BrightnessContrast(127);
      ThresholdContrast = new BrightnessContrast(127);
      ThresholdDither = false;
      }

    internal static BrightnessContrast ThresholdBrightness;
    internal static BrightnessContrast ThresholdContrast;
    internal static bool ThresholdDither;
    #endregion
    }
}
