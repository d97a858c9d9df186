/*
 * Removes an image's background by taking its main color as the background and repainting every
 * pixel close enough to it with a replacement color. The mode, replacement color and sensitivity
 * live in private fields that the properties guard with Lock and Unlock and that the setters
 * validate. Run reads them once at its start, rewrites matching BGR triples in the pixel array and
 * builds a new image from it. WriteXml and ReadXml carry the same three settings as child elements
 * in one fixed order, and ReadXml goes through the validating setters.
 */
namespace ZaldeRix.PixIp
{
    /// <summary>
    /// This class is used to convert adaptively remove a colored background and change the new colored 
    /// background to a user defined color. There are two methods:
    /// 1. Smooth - simple replacements.
    /// 2. Dropout - Exchange the colors as per two user colors.
    /// </summary>
    [ZaldeRix.PixIp.PixIpFilterAttribute("BackgroundDropout", ZaldeRix.PixIp.PixIpPermissions.Flags.Standard)]
    [System.SerializableAttribute()]
    public sealed class BackgroundDropout : PixIpFilter , System.Xml.Serialization.IXmlSerializable
    {
        /// <summary>
        /// Holds only Smooth or Dropout (value 1 or 2), because the property setter rejects
        /// anything else; Replace passes too, since it equals Dropout.
        /// </summary>
        private BackgroundDropout.BackgroundDropoutConversionMode m_ConversionMode;
        /// <summary>
        /// Used by Run only in Dropout mode; Smooth mode always paints white whatever this holds.
        /// </summary>
        private System.Drawing.Color m_NewBackgroundColor;
        /// <summary>
        /// Kept within -20 to 20 inclusive by the setter; widens or narrows the match radius in Run
        /// by 2 per step.
        /// </summary>
        private int m_Sensitivity;

        /// <summary>
        /// Static field initializers run just before this explicit static constructor, which also
        /// keeps the type from being marked beforefieldinit.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline", Justification = "For backward compatibility with ZaldeRix 12.")]
        static BackgroundDropout()
        {
        }

        /// <summary>
        /// Constructor from another object.
        /// </summary>
        /// <param name="other"> The object to be cloned from.</param>
        internal BackgroundDropout(BackgroundDropout other) : base(other)
        {
            // Reads the fields of other directly rather than through its locking properties; Clone
            // already holds the source's lock while this runs.
            this.m_ConversionMode = other.m_ConversionMode;
            this.m_NewBackgroundColor = other.m_NewBackgroundColor;
            this.m_Sensitivity = other.m_Sensitivity;
            // Runs after the fields are copied, with the same flag the class attribute declares.
            ZaldeRix.PixIp.PixIpPermissions.Check(ZaldeRix.PixIp.PixIpPermissions.Flags.Standard);
        }
        
        /// <summary>
        /// Constructor. Initializes a new instance of the BackgroundDropout class.
        /// </summary>
        public BackgroundDropout() : base()
        {
            // Defaults are Smooth mode, white and sensitivity 0, which gives Run a match radius of
            // 40.
            this.m_ConversionMode = ZaldeRix.PixIp.BackgroundDropout.BackgroundDropoutConversionMode.Smooth;
            System.Drawing.Color tmp1 = System.Drawing.Color.White;
            this.m_NewBackgroundColor = tmp1;
            this.m_Sensitivity = 0;
            ZaldeRix.PixIp.PixIpPermissions.Check(ZaldeRix.PixIp.PixIpPermissions.Flags.Standard);
        }
        
        /// <summary>
        /// Gets or sets the mode for background dropout operations.
        /// </summary>
        public BackgroundDropout.BackgroundDropoutConversionMode ConversionMode
        {
            get
            {
                this.Lock();
                try
                {
                    return this.m_ConversionMode;
                }
                finally
                {
                    this.Unlock();
                }
            }
            set
            {
                this.Lock();
                try
                {
                    // Compares against the two named values, so a cast such as
                    // (BackgroundDropoutConversionMode)0 or 3 is rejected here instead of reaching
                    // Run.
                    if ((value != ZaldeRix.PixIp.BackgroundDropout.BackgroundDropoutConversionMode.Smooth) 
                                && (value != ZaldeRix.PixIp.BackgroundDropout.BackgroundDropoutConversionMode.Dropout))
                    {
                        throw new System.ArgumentOutOfRangeException();
                    }
                    this.m_ConversionMode = value;
                }
                finally
                {
                    this.Unlock();
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the color (when using dropout) of the new background.
        /// </summary>
        public System.Drawing.Color NewBackgroundColor
        {
            get
            {
                this.Lock();
                try
                {
                    return this.m_NewBackgroundColor;
                }
                finally
                {
                    this.Unlock();
                }
            }
            set
            {
                this.Lock();
                try
                {
                    this.m_NewBackgroundColor = value;
                }
                finally
                {
                    this.Unlock();
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the amount of adaptation to perform.
        /// </summary>
        public int Sensitivity
        {
            get
            {
                this.Lock();
                try
                {
                    return this.m_Sensitivity;
                }
                finally
                {
                    this.Unlock();
                }
            }
            set
            {
                this.Lock();
                try
                {
                    // The bounds are inclusive: 20 is stored, while 21 or -21 skips the early
                    // return and throws; Unlock still runs through the finally block in both
                    // cases.
                    if (value >= -20 && value <= 20)
                    {
                        this.m_Sensitivity = value;
                        return;
                    }
                    throw new System.ArgumentOutOfRangeException();
                }
                finally
                {
                    this.Unlock();
                }
            }
        }
        
        public override ZaldeRix.PixIp.PixIpRegion Region
        {
            set
            {
                // Setting any region, null included, throws, so the filter always works on the
                // whole image.
                throw new System.NotSupportedException(ZaldeRix.PixIp.PixIpStrings.String("FilterDoesnotSupportRegions"));
            }
        }
        
        #region AutoGenerated
        public sealed override ZaldeRix.PixIp.PixIpFilter Clone()
        {
            this.Lock();
            try
            {
                // Built while this instance is locked, so a setter on another thread cannot change
                // a field halfway through the copy.
                return new ZaldeRix.PixIp.BackgroundDropout(this);
            }
            finally
            {
                this.Unlock();
            }
        }
        #endregion
        
        #region AutoGenerated
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        internal sealed override bool CanProcessColorFormat(ColorFormat colorFormat)
        {
            // Accepts every color format; the format actually used comes from
            // GetPreferredColorFormat.
            return true;
        }
        #endregion
        
        #region AutoGenerated
        internal sealed override ColorFormat GetPreferredColorFormat(ColorFormat colorFormat)
        {
            // Returns Rgb whatever format is passed in.
            return ColorFormat.Rgb;
        }
        #endregion
        
        #region AutoGenerated
        internal override System.Type UsedImageType
        {
            get
            {
                return typeof(PixmImage);
            }
        }
        #endregion
        
        /// <summary>
        /// Takes the most frequent color of the image for the background and gives the pixels near
        /// it (at most 40 steps away, 2 steps more for each step of Sensitivity) the new background
        /// color: white in Smooth mode, NewBackgroundColor in Dropout mode.
        /// </summary>
        internal override PixmImage Run(PixmImage pixmImage, PixIpResult filterResult, bool allowModify)
        {
            // Reading through the locking properties takes each value under its own lock, so a
            // setter running between these reads can leave Run with a mix of old and new settings.
            System.Drawing.Color newColor = this.ConversionMode == BackgroundDropoutConversionMode.Smooth ?
                System.Drawing.Color.White : this.NewBackgroundColor;
            // Sensitivity -20 gives a radius of 0, 0 gives 40 and 20 gives 80; Run compares
            // against its square, for example 1600 at the default.
            int distance = 40 + 2 * this.Sensitivity;
            byte[] pixels = pixmImage.GetBgrPixels();
            System.Drawing.Color background = PixmImage.GetMainColor(pixels);
            // Steps three bytes at a time because the array is handled as B, G, R triples; index i
            // is blue, i+1 green and i+2 red.
            for (int i = 0; i < pixels.Length; i += 3)
            {
                // A pixel matches when its squared distance is at most the squared radius, so with
                // radius 0 only the exact main color matches.
                if (PixmImage.GetSquaredDistance(pixels, i, background) <= distance * distance)
                {
                    pixels[i] = newColor.B;
                    pixels[i + 1] = newColor.G;
                    pixels[i + 2] = newColor.R;
                }
            }
            // Builds the result from the rewritten array rather than changing pixmImage's own
            // pixels.
            return pixmImage.CreateBgrImage(pixels);
        }
        
        #region AutoGenerated
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            int num1;
            int num2;
            num2 = this.Sensitivity;
            // Elements are written as Sensitivity, NewBackgroundColor, ConversionMode, the same
            // order ReadXml reads them; the serializer writes the enclosing element itself.
            writer.WriteElementString(ZaldeRix.PixIp.BackgroundDropout.XmlNameSensitivity, num2.ToString());
            num1 = this.NewBackgroundColor.ToArgb();
            // Stored as lowercase hex of the ARGB integer; white is -1, written as ffffffff, and
            // Int32.Parse with HexNumber reads those eight digits back as -1.
            writer.WriteElementString(ZaldeRix.PixIp.BackgroundDropout.XmlNameColor, num1.ToString("x"));
            // Written as the enum name, which ReadXml turns back with Enum.Parse.
            writer.WriteElementString(ZaldeRix.PixIp.BackgroundDropout.XmlNameMode, this.ConversionMode.ToString());
        }
        #endregion
        
        #region AutoGenerated
        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Consumes the enclosing element that the serializer wrote around the three children.
            reader.ReadStartElement();
            // Assigns through the property, so a stored value outside -20 to 20 throws
            // ArgumentOutOfRangeException, and non-numeric text throws FormatException.
            this.Sensitivity = System.Int32.Parse(reader.ReadElementString(ZaldeRix.PixIp.BackgroundDropout.XmlNameSensitivity));
            this.NewBackgroundColor = System.Drawing.Color.FromArgb(System.Int32.Parse(reader.ReadElementString(ZaldeRix.PixIp.BackgroundDropout.XmlNameColor), System.Globalization.NumberStyles.HexNumber));
            // Enum.Parse also accepts the name Replace, which yields the same value as Dropout and
            // so passes the setter's check.
            this.ConversionMode = (ZaldeRix.PixIp.BackgroundDropout.BackgroundDropoutConversionMode)(System.Enum.Parse(typeof(ZaldeRix.PixIp.BackgroundDropout.BackgroundDropoutConversionMode), reader.ReadElementString(ZaldeRix.PixIp.BackgroundDropout.XmlNameMode)));
            reader.ReadEndElement();
        }
        #endregion
        
        #region AutoGenerated
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            // No schema is supplied for this type.
            return null;
        }
        #endregion
        
        /// <summary>
        /// This enum specifies how to remove a colored background (before changing to a new color).
        /// <see cref="BackgroundDropout"/>
        /// </summary>
        public enum BackgroundDropoutConversionMode
        {
            Smooth = 1,
            Dropout = 2,
            /// <summary>
            /// An alias with the same underlying value 2, so Replace and Dropout are
            /// indistinguishable at run time.
            /// </summary>
            Replace = Dropout
        }
        
        /// <summary>
        /// Element names shared by WriteXml and ReadXml; changing one breaks reading of XML that
        /// was written before the change.
        /// </summary>
        private static string XmlNameMode = "ConversionMode";
        private static string XmlNameColor = "NewBackgroundColor";
        private static string XmlNameSensitivity = "Sensitivity";
    }
}
