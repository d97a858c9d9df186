/*
 * Stores deskew settings for one-bit, min-is-black images and saves them to and loads them from
 * XML. Each accessor wraps its field in Lock and Unlock with Unlock in finally, and most setters
 * check a range or the named enum members before storing. Clone holds the lock while the copy
 * constructor reads the fields directly. WriteXml writes eight elements through the public
 * getters. ReadXml parses them in the same order and assigns each through its setter, so loaded
 * data meets the same checks as values set in code.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;
using System.Globalization;

namespace ZaldeRix.PixIp
{
    /// <summary>
    /// Deskew settings for one-bit, min-is-black images. The settings are also saved as XML, in a
    /// fixed element order that ReadXml expects.
    /// </summary>
    [PixIpFilter("BinaryDeskew", PixIpPermissions.Flags.Standard), Serializable]
    [Obsolete("This filter is no longer supported. Use Deskew filter (color version) instead.")]
    public sealed class BinaryDeskew : PixIpFilter, IXmlSerializable
    {
        #region Fields

        private BinaryDeskewMode m_Mode;
        private BinaryDeskewDirection m_Direction;
        /// <summary>
        /// Each limit is checked on its own against 0..449, and neither setter compares MinAngle
        /// with MaxAngle.
        /// </summary>
        private int m_MinAngle;
        private int m_MaxAngle;
        /// <summary>
        /// The accepted range is 1..100, and the default is 20.
        /// </summary>
        private int m_AreaPercent;
        private bool m_RemoveShear;
        /// <summary>
        /// Its setter bounds it to -449..449 and also lets NaN through. It is written to XML with
        /// the invariant culture.
        /// </summary>
        private double m_FixedAngle;
        /// <summary>
        /// Kept as a full Color, but XML stores only its ARGB value.
        /// </summary>
        private System.Drawing.Color m_FillColor;

        #endregion

        #region Constructors

        /// <summary>
        /// Fields are copied without going through the setters, so no range check repeats here.
        /// </summary>
        internal BinaryDeskew(BinaryDeskew other)
            : base(other)
        {
            m_Mode = other.m_Mode;
            m_Direction = other.m_Direction;
            m_MinAngle = other.m_MinAngle;
            m_MaxAngle = other.m_MaxAngle;
            m_AreaPercent = other.m_AreaPercent;
            m_RemoveShear = other.m_RemoveShear;
            m_FixedAngle = other.m_FixedAngle;
            m_FillColor = other.m_FillColor;

            // The permission check follows the copy. If it throws, Clone's finally still unlocks
            // the source.
            PixIpPermissions.Check(PixIpPermissions.Flags.Standard);
        }

        public
            BinaryDeskew()
        {
            // Defaults are Text mode, Horizontal direction, angle limits of 15 and 250, an area of
            // 20, shear removal off, a fixed angle of 0 and a white fill.
            m_Mode = BinaryDeskewMode.Text;
            m_Direction = BinaryDeskew.BinaryDeskewDirection.Horizontal;
            // The angle limits are plain integers in the range 0..449. Their unit is not stated
            // here.
            m_MinAngle = 15;
            m_MaxAngle = 250;
            m_AreaPercent = 20;
            m_RemoveShear = false;
            m_FixedAngle = 0;
            // White is a named color distinct from Black, so IsFillColorBlack starts out false.
            m_FillColor = System.Drawing.Color.White;

            PixIpPermissions.Check(PixIpPermissions.Flags.Standard);
        }

        #endregion

        #region BinaryDeskewMode enum

        /// <summary>
        /// Only Text (16) and Graphic (32) pass the Mode setter, including when ReadXml assigns
        /// through it.
        /// </summary>
        public
            enum BinaryDeskewMode
        {
            /// <summary>
            /// Mode values are shifted left by four bits, so they never overlap the Direction
            /// values 1 to 3.
            /// </summary>
            Text = (1 << 4),
            Graphic = (2 << 4),
        } ;

        #endregion

        #region BinaryDeskewDirection enum

        /// <summary>
        /// There is no Flags attribute, yet Both is numerically Vertical | Horizontal. The setter
        /// accepts only 1, 2 and 3.
        /// </summary>
        public
            enum BinaryDeskewDirection
        {
            Vertical = 1,
            Horizontal = 2,
            Both = 3,
        } ;

        #endregion

        #region Properties

        public BinaryDeskewMode
            Mode
        {
            get
            {
                Lock();
                try
                {
                    return m_Mode;
                }
                finally       { Unlock(); }
            }

            set
            {
                // Validation runs inside the lock. A rejected value leaves m_Mode as it was, and
                // finally still unlocks.
                Lock();
                try
                {
                    // A cast such as (BinaryDeskewMode)48 reaches the default branch and throws.
                    switch (value)
                    {
                    case BinaryDeskewMode.Text:
                    case BinaryDeskewMode.Graphic:
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                    }

                    m_Mode = value;
                }
                finally       { Unlock(); }
            }
        }

        public BinaryDeskewDirection
            Direction
        {
            get
            {
                Lock();
                try
                {
                    return m_Direction;
                }
                finally       { Unlock(); }
            }
            set
            {
                Lock();
                try
                {
                    // 0 and any value above 3 throw here, and the stored direction stays
                    // unchanged.
                    switch (value)
                    {
                    case BinaryDeskewDirection.Vertical:
                    case BinaryDeskewDirection.Horizontal:
                    case BinaryDeskewDirection.Both:
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                    }

                    m_Direction = value;
                }
                finally  { Unlock(); }
            }
        }

        public int
            MinAngle
        {
            get
            {
                Lock();
                try
                {
                    return m_MinAngle;
                }
                finally       { Unlock(); }
            }
            set
            {
                Lock();
                try
                {
                    // The unsigned cast makes negative values wrap to large numbers, so this
                    // single test keeps the value within 0..449 inclusive.
                    if ((uint)value > (uint)449)
                    {
                        throw new ArgumentOutOfRangeException();
                    }

                    m_MinAngle = value;
                }
                finally       { Unlock(); }
            }
        }

        public int
            MaxAngle
        {
            get
            {
                Lock();
                try
                {
                    return m_MaxAngle;
                }
                finally       { Unlock(); }
            }
            set
            {
                Lock();
                try
                {
                    // Same single unsigned test as MinAngle: -1 becomes 4294967295 and throws, 449
                    // passes and 450 throws.
                    if ((uint)value > (uint)449)
                    {
                        throw new ArgumentOutOfRangeException();
                    }

                    m_MaxAngle = value;
                }
                finally       { Unlock(); }
            }
        }

        public int
            AreaPercent
        {
            get
            {
                Lock();
                try
                {
                    return m_AreaPercent;
                }
                finally       { Unlock(); }
            }
            set
            {
                Lock();
                try
                {
                    // Subtracting one then casting to unsigned accepts only 1..100. Zero and
                    // negatives wrap around and throw.
                    if ((uint)(value - 1) > (uint)99)
                    {
                        // For example, 0 - 1 wraps to 4294967295 and throws, 100 - 1 = 99 passes,
                        // and 101 - 1 = 100 throws.
                        throw new ArgumentOutOfRangeException();
                    }

                    m_AreaPercent = value;
                }
                finally       { Unlock(); }
            }
        }

        public bool
            RemoveShear
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                Lock();
                try
                {
                    return m_RemoveShear;
                }
                finally       { Unlock(); }
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                Lock();
                try
                {
                    m_RemoveShear = value;
                }
                finally       { Unlock(); }
            }
        }

        public double
            FixedAngle
        {
            get
            {
                Lock();
                try
                {
                    return m_FixedAngle;
                }
                finally       { Unlock(); }
            }
            set
            {
                Lock();
                try
                {
                    // Written as a double negative so that NaN passes, because every comparison
                    // with NaN is false. Only finite values beyond ±449 throw.
                    if (!(value < -449.0) && !(value > 449.0))
                    {
                        m_FixedAngle = value;
                    }
                    else
                    {
                        // This exception carries the parameter name "value", while the other
                        // setters in this class pass none.
                        throw
                            new ArgumentOutOfRangeException(
                                "value");
                    }
                }
                finally       { Unlock(); }
            }
        }

        public System.Drawing.Color
            FillColor
        {
            get
            {
                Lock();
                try
                {
                    return m_FillColor;
                }
                finally       { Unlock(); }
            }
            set
            {
                Lock();
                try
                {
                    // There is no check, so any Color is stored, transparent ones included.
                    m_FillColor = value;
                }
                finally       { Unlock(); }
            }
        }

        /// <summary>
        /// Equality on Color also compares the name, so a color built from black's ARGB value alone
        /// does not count as Black.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        bool
            IsFillColorBlack()
        {
            // Reads FillColor through its getter, which takes the lock.
            return (FillColor == System.Drawing.Color.Black);
        }

        public override PixIpRegion
            Region
        {
            set
            {
                // Any region assignment throws, so no region can be set on this filter.
                throw
                    new NotSupportedException(
                        PixIpStrings.String(
                            "FilterDoesnotSupportRegions"));
            }
        }

        #endregion

        #region Methods

        public sealed override PixIpFilter
            Clone()
        {
            Lock();
            try
            {
                // The lock spans the copy, and finally releases it even if the copy constructor's
                // permission check throws.
                return new BinaryDeskew(this);
            }
            finally       { Unlock(); }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal sealed override bool
            CanProcessColorFormat(ColorFormat colorFormat)
        {
            // True only when all three tests hold, so a two-bit or RGB format returns false.
            if ((colorFormat.BitsPerSample == 1)
                && (colorFormat.SamplesPerPixel == 1)
                && (colorFormat.Photometric == PixPhotometric.MINISBLACK))
            {
                return true;
            }

            return false;
        }

        internal sealed override ColorFormat
            GetPreferredColorFormat(ColorFormat colorFormat)
        {
            // Ignores the argument and returns the only format CanProcessColorFormat accepts.
            ColorFormat convertColorFormat = new ColorFormat(1, 1, PixPhotometric.MINISBLACK);
            return convertColorFormat;
        }

        #endregion

        internal override Type
            UsedImageType
        {
            // Names InliteImage as the image class for this filter.
            get { return typeof(InliteImage); }
        }

        #region IXmlSerializable Members

        /// <summary>
        /// These element names are shared by WriteXml and ReadXml, so both sides read and write the
        /// same tags.
        /// </summary>
        private static string XmlNameMode = "Mode";
        private static string XmlNameDirection = "Direction";
        private static string XmlNameMinAngle = "MinAngle";
        private static string XmlNameMaxAngle = "MaxAngle";
        private static string XmlNameAreaPercent = "AreaPercent";
        private static string XmlNameRemoveShear = "RemoveShear";
        private static string XmlNameFixedAngle = "FixedAngle";
        private static string XmlNameFillColor = "FillColor";

        /// <summary>
        /// Elements are written in a fixed order: FillColor, FixedAngle, RemoveShear, AreaPercent,
        /// MaxAngle, MinAngle, Direction, Mode. ReadXml reads them in exactly this order.
        /// </summary>
        public void
            WriteXml(System.Xml.XmlWriter writer)
        {
            {
                // ARGB is written as unsigned hex, so opaque white comes out as "ffffffff".
                // ReadXml parses it back through int.Parse with HexNumber.
                int fillColor = FillColor.ToArgb();
                writer.WriteElementString(XmlNameFillColor, fillColor.ToString("x"));
            }
            {
                // Each value is read through its public getter, which locks and unlocks separately
                // for every element.
                double fixedAngle = FixedAngle;
                // The invariant culture keeps "." as the decimal separator on any machine locale.
                writer.WriteElementString(XmlNameFixedAngle, fixedAngle.ToString(CultureInfo.InvariantCulture));
            }
            {
                bool removeShear = RemoveShear;
                // Lower-cased to "true" or "false". bool.Parse accepts these regardless of case.
                writer.WriteElementString(XmlNameRemoveShear, removeShear.ToString().ToLower());
            }
            {
                int areaPercent = AreaPercent;
                // The setters keep this value and both angles non-negative, so the text is plain
                // digits such as 20, which int.Parse reads back.
                writer.WriteElementString(XmlNameAreaPercent, areaPercent.ToString());
            }
            {
                int maxAngle = MaxAngle;
                writer.WriteElementString(XmlNameMaxAngle, maxAngle.ToString());
            }
            {
                int minAngle = MinAngle;
                writer.WriteElementString(XmlNameMinAngle, minAngle.ToString());
            }
            {
                // Enums are written by name, and Enum.Parse reads them back by name, so renaming a
                // member breaks saved XML.
                writer.WriteElementString(XmlNameDirection, Direction.ToString());
            }
            {
                // Mode comes last, and ReadXml expects it just before the closing tag.
                writer.WriteElementString(XmlNameMode, Mode.ToString());
            }
        }

        /// <summary>
        /// Each value goes through its public setter, so out-of-range data throws partway through
        /// and leaves the earlier values already applied. A missing or reordered element also
        /// throws.
        /// </summary>
        public void
            ReadXml(System.Xml.XmlReader reader)
        {
            // Steps into the wrapping element. ReadElementString then throws if the next child
            // does not carry the expected name.
            reader.ReadStartElement();

            {
                // HexNumber lets "ffffffff" parse to -1, and FromArgb(-1) is opaque white by value
                // but carries no color name.
                System.Drawing.Color fillColor = System.Drawing.Color.FromArgb(int.Parse(reader.ReadElementString(XmlNameFillColor), NumberStyles.HexNumber));
                FillColor = fillColor;
            }
            {
                // The invariant culture matches the writer, so "12.5" parses to 12.5 whatever the
                // machine's locale.
                double fixedAngle = double.Parse(reader.ReadElementString(XmlNameFixedAngle), CultureInfo.InvariantCulture);
                FixedAngle = fixedAngle;
            }
            {
                // bool.Parse ignores case and surrounding white space, and any other text throws
                // FormatException.
                bool removeShear = bool.Parse(reader.ReadElementString(XmlNameRemoveShear));
                RemoveShear = removeShear;
            }
            {
                // An AreaPercent of 0 parses, then the setter throws, leaving FillColor,
                // FixedAngle and RemoveShear already changed.
                int areaPercent = int.Parse(reader.ReadElementString(XmlNameAreaPercent));
                AreaPercent = areaPercent;
            }
            {
                int maxAngle = int.Parse(reader.ReadElementString(XmlNameMaxAngle));
                MaxAngle = maxAngle;
            }
            {
                int minAngle = int.Parse(reader.ReadElementString(XmlNameMinAngle));
                MinAngle = minAngle;
            }
            {
                // Enum.Parse also takes numbers and comma lists. "Vertical, Horizontal" gives 3
                // and is stored as Both, while "4" parses and then the setter throws.
                BinaryDeskewDirection direction = (BinaryDeskewDirection)Enum.Parse(typeof(BinaryDeskewDirection), reader.ReadElementString(XmlNameDirection));
                Direction = direction;
            }
            {
                // Enum.Parse is case-sensitive here, so "text" throws rather than matching Text.
                BinaryDeskewMode mode = (BinaryDeskewMode)Enum.Parse(typeof(BinaryDeskewMode), reader.ReadElementString(XmlNameMode));
                Mode = mode;
            }
            // Consumes the wrapper's end tag. Any extra child element before it makes this call
            // throw.
            reader.ReadEndElement();
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            // No schema is supplied.
            return null;
        }

        #endregion
    }
}
