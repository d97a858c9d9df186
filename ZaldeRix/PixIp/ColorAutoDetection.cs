/*
 * Decides whether an image is a color image by counting pixels whose channels spread widely. The
 * count is taken as a percentage of either all pixels or only the content pixels that differ from
 * the paper color. When that percentage is above Threshold, Run returns null; otherwise it returns
 * a black-and-white copy made with the Brightness, Contrast, Dither, Algorithm and Mode settings.
 * Every setting is read and written between Lock and Unlock. The obsolete Quality and Features
 * properties are kept in step with Mode and Algorithm through numeric casts, so either pair can be
 * used.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace ZaldeRix.PixIp
{
    /// <summary>
    /// Color autodetection iteratively performs thresholding and search of
    /// various features on the thresholded image until any feature is found.
    /// <seealso cref="BlackAutoDetection"/>
    /// <seealso cref="PixIpFilter"/>
    /// </summary>
    [Serializable]
    [PixIpFilter("ColorAutoDetection", PixIpPermissions.Flags.Color)]
    public sealed class ColorAutoDetection : PixIpFilter
    {
        /// <summary>
        /// <c>ThresholdQuality</c> enumeration defines two valid threshold quality values:
        /// <c>Fast</c> and <c>Good</c>.
        /// </summary>
        [Obsolete("Use PixImaging::ThresholdMode instead.")]
        [XmlType("ACDThresholdQuality")]
        public enum ThresholdQuality
        {
            /// <summary>
            /// The Quality and Mode setters convert between this enum and ThresholdMode by
            /// underlying number, so each value pairs with the ThresholdMode of the same number.
            /// </summary>
            Fast = 0,
            Good = 1
        }

        /// <summary>
        /// <c>ThresholdFeatures</c> enumeration defines available threshold features:
        /// <c>Text</c>, <c>Barcode</c> and <c>Image</c>.
        /// </summary>
        [XmlType("ACDThresholdFeatures")]
        [Obsolete("Use PixImaging::ThresholdType instead.")]
        [Flags]
        public enum ThresholdFeatures
        {
            /// <summary>
            /// Values may be combined; the Features setter derives a single threshold algorithm
            /// from the combination, with Text taking precedence.
            /// </summary>
            None = 0,
            Text = 0x1,
            Barcode = 0x2,
            Image = 0x4
        }

        public enum DetectTypes
        {
            /// <summary>
            /// Chooses the denominator in Run: Amount divides the colored count by all pixels,
            /// Ratio by content pixels only.
            /// </summary>
            Amount = 1,
            Ratio = 2
        }

        /// <summary>
        /// Copies every setting field from other; Clone calls this while holding the lock, so the
        /// copy sees one consistent set.
        /// </summary>
        internal ColorAutoDetection(ColorAutoDetection other)
            : base(other)
        {
            m_Quality = other.m_Quality;
            m_Features = other.m_Features;
            m_Mode = other.m_Mode;
            m_Algorithm = other.m_Algorithm;
            m_DetectType = other.m_DetectType;
            m_Threshold = other.m_Threshold;
            m_IgnorePaperColor = other.m_IgnorePaperColor;
            m_Brightness = other.m_Brightness;
            m_Contrast = other.m_Contrast;
            m_Dither = other.m_Dither;

            PixIpPermissions.Check(PixIpPermissions.Flags.Color);
        }
        
        public ColorAutoDetection()
        {
            // Defaults: fast text thresholding, and Amount detection with a 5 percent threshold.
            // Brightness 65 and contrast 50 are on the 0 to 100 scale that ConvertToBinary
            // rescales to 0 to 255.
            m_Quality = ThresholdQuality.Fast;
            m_Features = ThresholdFeatures.Text;
        
            m_Mode = PixImaging.ThresholdMode.Fast;
            m_Algorithm = PixImaging.ThresholdAlgorithm.Text;

            m_DetectType = DetectTypes.Amount;
            m_Threshold = 5;
            m_IgnorePaperColor = false;
            m_Brightness = 65;
            m_Contrast = 50;
            m_Dither = false;
            
            PixIpPermissions.Check(PixIpPermissions.Flags.Color);
        }
        
        [Obsolete("Use Mode instead.")]
        public ThresholdQuality Quality
        {
            get
            {
                Lock();
                try
                {
                    return m_Quality;
                }
                finally
                {
                    Unlock();
                }
            }
            
            set
            {
                // Each accessor releases the lock in finally, so an ArgumentOutOfRangeException
                // from validation still unlocks.
                Lock();
                try
                {
                    // Only Fast and Good are accepted, and any other number throws before either
                    // field changes; an accepted value also sets m_Mode to the ThresholdMode with
                    // the same number.
                    switch (value)
                    {
                        case ThresholdQuality.Fast:
                        case ThresholdQuality.Good:
                            m_Quality = value;
                            m_Mode = (PixImaging.ThresholdMode)value;
                            break;

                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                finally
                {
                    Unlock();
                }
            }
        }


        [Obsolete("Use Type instead.", false)]
        public ThresholdFeatures Features
        {
            get
            {
                Lock();
                try
                {
                    return m_Features;
                }
                finally
                {
                    Unlock();
                }
            }
            
            set
            {
                Lock();
                try
                {
                    // m_Features keeps the combination as given, while m_Algorithm gets one
                    // algorithm. None gives Auto, and any set containing Text gives Text
                    // (Text|Image = 5 gives Text). Barcode, Image or Barcode|Image (6) give Color.
                    m_Features = value;
                    if (value == ThresholdFeatures.None)
                    {
                        m_Algorithm = PixImaging.ThresholdAlgorithm.Auto;
                    }
                    else if ((value & ThresholdFeatures.Text) != 0)
                    {
                        m_Algorithm = PixImaging.ThresholdAlgorithm.Text;
                    }
                    else
                    {
                        m_Algorithm = PixImaging.ThresholdAlgorithm.Color;
                    }
                }
                finally
                {
                    Unlock();
                }
            }
        }

        public PixImaging.ThresholdMode Mode
        {
            get
            {
                Lock();
                try
                {
                    return m_Mode;
                }
                finally
                {
                    Unlock();
                }
            }
            
            set
            {
                Lock();
                try
                {
                    // Only Fast and Accurate are accepted; m_Quality becomes the ThresholdQuality
                    // with the same number.
                    switch (value)
                    {
                        case PixImaging.ThresholdMode.Fast:
                        case PixImaging.ThresholdMode.Accurate:
                            m_Mode = value;
                            m_Quality = (ThresholdQuality)value;
                            break;

                        default:
                            throw new ArgumentOutOfRangeException("value");
                    }
                }
                finally
                {
                    Unlock();
                }
            }
        }

        public PixImaging.ThresholdAlgorithm Algorithm
        {
            get
            {
                Lock();
                try
                {
                    return m_Algorithm;
                }
                finally
                {
                    Unlock();
                }
            }
            
            set
            {
                Lock();
                try
                {
                    // Any value is stored, and m_Features receives its underlying number
                    // reinterpreted as ThresholdFeatures flags.
                    m_Algorithm = value;
                    m_Features = (ThresholdFeatures)value;
                }
                finally
                {
                    Unlock();
                }
            }
        }

        public DetectTypes DetectType
        {
            get
            {
                Lock();
                try
                {
                    return m_DetectType;
                }
                finally
                {
                    Unlock();
                }
            }
            
            set
            {
                Lock();
                try
                {
                    // Any number other than Amount (1) or Ratio (2), such as 0 or 3, throws.
                    switch (value)
                    {
                        case DetectTypes.Amount:
                        case DetectTypes.Ratio:
                            m_DetectType = value;
                            break;

                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                finally
                {
                    Unlock();
                }
            }
        }

        public int Threshold
        {
            get
            {
                Lock();
                try
                {
                    return m_Threshold;
                }
                finally
                {
                    Unlock();
                }
            }
            
            set
            {
                Lock();
                try
                {
                    // Accepts 0 to 100 inclusive. Run compares the color percentage with a strict
                    // greater-than, so at 5 an image with exactly 5 percent colored pixels is not
                    // color.
                    if (value > 100 || value < 0)
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                    m_Threshold = value;
                }
                finally
                {
                    Unlock();
                }
            }
        }

        public bool IgnorePaperColor
        {
            // U1 marshals the bool as a single byte when the property is used through interop.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                Lock();
                try
                {
                    return m_IgnorePaperColor;
                }
                finally
                {
                    Unlock();
                }
            }

            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                Lock();
                try
                {
                    m_IgnorePaperColor = value;
                }
                finally
                {
                    Unlock();
                }
            }
        }

        public int Brightness
        {
            get
            {
                Lock();
                try
                {
                    return m_Brightness;
                }
                finally
                {
                    Unlock();
                }
            }
            
            set
            {
                Lock();
                try
                {
                    // Accepts 0 to 100; ConvertToBinary scales it to a byte, so 65 gives 165.75,
                    // truncated to 165.
                    if (value > 100 || value < 0)
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                    m_Brightness = value;
                }
                finally
                {
                    Unlock();
                }
            }
        }

        public int Contrast
        {
            get
            {
                Lock();
                try
                {
                    return m_Contrast;
                }
                finally
                {
                    Unlock();
                }
            }
            
            set
            {
                Lock();
                try
                {
                    // Same 0 to 100 range as Brightness; the default 50 becomes 127 in
                    // ConvertToBinary.
                    if (value > 100 || value < 0)
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                    m_Contrast = value;
                }
                finally
                {
                    Unlock();
                }
            }
        }

        public bool Dither
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                Lock();
                try
                {
                    return m_Dither;
                }
                finally
                {
                    Unlock();
                }
            }

            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                Lock();
                try
                {
                    m_Dither = value;
                }
                finally
                {
                    Unlock();
                }
            }
        }

        public override PixIpRegion Region
        {
            // Assigning any region throws NotSupportedException.
            set
            {
                throw new NotSupportedException(PixIpStrings.String("FilterDoesnotSupportRegions"));
            }
        }

        public sealed override PixIpFilter Clone()
        {
            // Holding the lock stops setters on other threads from changing settings while the
            // copy constructor reads them.
            Lock();
            try
            {
                return new ColorAutoDetection(this);
            }
            finally
            {
                Unlock();
            }
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        internal sealed override bool CanProcessColorFormat(ColorFormat colorFormat)
        {
            // Accepts 8-bit one-sample, 8-bit three-sample and 1-bit one-sample formats, each only
            // when the photometric is not Separated; for example, 16-bit or four-sample data
            // returns false.
            if ((colorFormat.BitsPerSample == 8) &&
                (colorFormat.SamplesPerPixel == 1) && 
                (colorFormat.Photometric != PixPhotometric.Separated))
            {
                return true;
            }
            
            if ((colorFormat.BitsPerSample == 8) &&
                (colorFormat.SamplesPerPixel == 3) && 
                (colorFormat.Photometric != PixPhotometric.Separated))
            {
                return true;
            }

            if ((colorFormat.BitsPerSample == 1) &&
                (colorFormat.SamplesPerPixel == 1) && 
                (colorFormat.Photometric != PixPhotometric.Separated))
            {
                return true;
            }

            return false;
        }
        
        internal sealed override ColorFormat GetPreferredColorFormat(ColorFormat colorFormat)
        {
            // Returns Rgb whatever format is passed in.
            return ColorFormat.Rgb;
        }

        internal override Type UsedImageType
        {
            get
            {
                return typeof (PixmImage);
            }
        }
        
        /// <summary>
        /// Measures the color of the image in percent: by Amount, the share of all pixels that are
        /// colored; by Ratio, the share of the content (the colored pixels and those away from the
        /// paper color, the most frequent color) that is colored. A pixel is colored when its R, G
        /// and B spread more than 50 steps and, with IgnorePaperColor, it is away from the paper
        /// color. Above Threshold the image is a color image and stays as it is; otherwise it is
        /// returned thresholded to black and white. "Color" and "ColorPercent" report the finding.
        /// </summary>
        internal override PixmImage Run(PixmImage pixmImage, PixIpResult filterResult, bool allowModify)
        {
            // Pixels come as three bytes each, which the loop steps through; the paper color is
            // taken once from the same buffer before counting.
            byte[] pixels = pixmImage.GetBgrPixels();
            System.Drawing.Color paper = PixmImage.GetMainColor(pixels);
            int colored = 0, content = 0;
            for (int i = 0; i < pixels.Length; i += 3)
            {
                // Comparing the squared distance with 40 squared (1600) avoids a square root; a
                // pixel within distance 40 of the paper color counts as paper.
                bool onPaper = PixmImage.GetSquaredDistance(pixels, i, paper) <= PaperDistance * PaperDistance;
                // Spread is the largest channel minus the smallest: (200, 120, 100) gives 100 and
                // can be colored, while (130, 120, 100) gives 30 and cannot.
                int spread = Math.Max(pixels[i], Math.Max(pixels[i + 1], pixels[i + 2])) - Math.Min(pixels[i], Math.Min(pixels[i + 1], pixels[i + 2]));
                // With IgnorePaperColor, pixels of a tinted paper whose channels spread more than
                // 50 are not all counted as colored.
                bool isColored = spread > ColorSpread && !(IgnorePaperColor && onPaper);
                if (isColored)
                    colored++;
                // Content is every colored pixel plus every pixel away from the paper color, so a
                // colored pixel on paper still counts when IgnorePaperColor is off.
                if (isColored || !onPaper)
                    content++;
            }

            // Example: 1000 pixels with 30 colored and 200 content. By Amount this gives 3
            // percent, which is not above 5, so the result is binary. By Ratio it gives 15
            // percent, which is above 5, so the result is color.
            int total = DetectType == DetectTypes.Amount ? pixels.Length / 3 : content;
            // An empty image, or Ratio with no content pixels, gives 0 percent instead of dividing
            // by zero, and so is not color.
            double percent = total == 0 ? 0 : colored * 100.0 / total;
            bool color = percent > Threshold;
            filterResult.Add(ResultColor, color);
            filterResult.Add(ResultColorPercent, percent);
            return color ? null : ConvertToBinary(pixmImage);
        }

        private PixmImage ConvertToBinary(PixmImage image)
        {
            PixImaging.PixImageTransformer imageTransformer = new PixImaging.PixImageTransformer();
            // Settings on the 0 to 100 scale are mapped to 0 to 255 and truncated by the byte
            // cast: 100 gives 255, 0 gives 0.
            imageTransformer.Brightness = new PixImaging.BrightnessContrast((byte)(Brightness / 100.0 * 0xFF));
            imageTransformer.Contrast = new PixImaging.BrightnessContrast((byte)(Contrast / 100.0 * 0xFF));
            imageTransformer.Dither = Dither;
            // Algorithm and Mode are the same values that the obsolete Features and Quality
            // properties mirror.
            imageTransformer.Threshold = new PixImaging.PixThreshold(Algorithm, Mode);

            return image.Clone(imageTransformer);
        }        
        
        /// <summary>
        /// A pixel is colored only when its channel spread exceeds ColorSpread, and is paper when
        /// within PaperDistance of the paper color.
        /// </summary>
        private const int ColorSpread = 50;
        private const int PaperDistance = 40;
        /// <summary>
        /// Keys under which Run adds its findings to filterResult.
        /// </summary>
        private static string ResultColor = "Color";
        private static string ResultColorPercent = "ColorPercent";

        /// <summary>
        /// Every setter of either pair keeps m_Quality and m_Features in step with m_Mode and
        /// m_Algorithm.
        /// </summary>
        ThresholdQuality m_Quality;
        ThresholdFeatures m_Features;

        PixImaging.ThresholdMode m_Mode;
        PixImaging.ThresholdAlgorithm m_Algorithm;

        DetectTypes m_DetectType;
        int m_Threshold;
        bool m_IgnorePaperColor;        
        int m_Brightness;
        int m_Contrast;
        bool m_Dither;
    }
} // namespace ZaldeRix.PixIp
