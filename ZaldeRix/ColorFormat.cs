using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ZaldeRix
{
    /// <summary>
    /// This structure is designed to describe color format of an image.
    /// </summary>
    [Serializable]
    public struct ColorFormat : IEquatable<ColorFormat>, IXmlSerializable
    {
        /// <summary>
        /// Default instance with all fields zero. Because PixPhotometric.White0 is the value used
        /// in IsEmpty, this is the value IsEmpty treats as empty.
        /// </summary>
        public static readonly ColorFormat Empty = new ColorFormat();
        /// <summary>
        /// The presets differ only in samples per pixel, bits per sample and photometric. For
        /// example, Rgb is 3 samples of 8 bits, which is 24 bits per pixel.
        /// </summary>
        public static readonly ColorFormat BlackWhite0 = new ColorFormat(1, 1, PixPhotometric.White0);
        public static readonly ColorFormat BlackWhite1 = new ColorFormat(1, 1, PixPhotometric.White1);
        public static readonly ColorFormat Gray8White0 = new ColorFormat(1, 8, PixPhotometric.White0);
        public static readonly ColorFormat Gray8White1 = new ColorFormat(1, 8, PixPhotometric.White1);
        public static readonly ColorFormat Gray4White0 = new ColorFormat(1, 4, PixPhotometric.White0);
        public static readonly ColorFormat Gray4White1 = new ColorFormat(1, 4, PixPhotometric.White1);
        public static readonly ColorFormat Rgb = new ColorFormat(3, 8, PixPhotometric.Rgb);
        public static readonly ColorFormat Bgr = new ColorFormat(3, 8, PixPhotometric.Bgr);
        public static readonly ColorFormat Palette4 = new ColorFormat(1, 4, PixPhotometric.Palette);
        public static readonly ColorFormat Palette8 = new ColorFormat(1, 8, PixPhotometric.Palette);
        public static readonly ColorFormat ARgb = new ColorFormat(4, 8, PixPhotometric.ARgb);
        public static readonly ColorFormat ABgr = new ColorFormat(4, 8, PixPhotometric.ABgr);

        private Int32 m_SamplesPerPixel;
        private Int32 m_BitsPerSample;
        private PixPhotometric m_Photometric;

        /// <summary>
        /// Create a new instance of the ColorFormat class with the selected information.
        /// </summary>
        /// <param name="samplesPerPixel"></param>
        /// <param name="bitsPerSample"></param>
        /// <param name="photometric"></param>
        public ColorFormat(Int32 samplesPerPixel, Int32 bitsPerSample, PixPhotometric photometric)
        {
            m_SamplesPerPixel = samplesPerPixel;
            m_BitsPerSample = bitsPerSample;
            m_Photometric = photometric;
        }

        /// <summary>
        /// Creates a clone of the ColorFormat class 
        /// </summary>
        /// <returns></returns>
        public ColorFormat Clone()
        {
            // Because this is a struct, plain assignment already copies it. Clone builds the same
            // value through the constructor.
            return new ColorFormat(SamplesPerPixel, BitsPerSample, Photometric);
        }

        /// <summary>
        /// Generate Hash Code based on the bits per sample, samples per pixel, and photometric.
        /// </summary>
        /// <returns>Returns a Hash Code.</returns>
        public override Int32 GetHashCode()
        {
            // XOR of the three members. Different formats can collide, for example (1, 8) and (8,
            // 1) with the same photometric, while equal formats always hash the same.
            return SamplesPerPixel ^ BitsPerSample ^ (Int32)Photometric;
        }

        /// <summary>
        /// Check equivalence of this ColorFormat object with another.
        /// </summary>
        /// <param name="obj">The object to compare with this ColorFormat object.</param>
        /// <returns>Returns True if all 3 members are equal. Otherwise False</returns>
        public override Boolean Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Exact type check. Since ColorFormat is a struct, only a boxed ColorFormat passes and
            // reaches the typed Equals.
            if (GetType() != obj.GetType())
            {
                return false;
            }

            return Equals((ColorFormat)obj);
        }

        #region IXmlSerializable Members

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            // Attributes are read by position, not by name: samples per pixel, then bits per
            // sample, then photometric, which is the order WriteXml writes them. Reordering either
            // method breaks round-tripping.
            if (reader.MoveToFirstAttribute())
            {
                m_SamplesPerPixel = reader.ReadContentAsInt();
                if (reader.MoveToNextAttribute())
                {
                    m_BitsPerSample = reader.ReadContentAsInt();
                }
                else
                {
                    // Any missing attribute throws, so a partially read value is never returned
                    // silently.
                    throw new ArgumentException();
                }
                if (reader.MoveToNextAttribute())
                {
                    // The photometric is written as its enum name, so renaming a PixPhotometric
                    // member breaks reading XML written earlier.
                    m_Photometric = (PixPhotometric)Enum.Parse(typeof(PixPhotometric), reader.ReadContentAsString());
                }
                else
                {
                    throw new ArgumentException();
                }
            }
            else
            {
                throw new ArgumentException();
            }
            reader.MoveToElement();
            reader.Skip();
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            // Numbers are written with the current culture's ToString, while ReadXml parses them
            // with ReadContentAsInt.
            writer.WriteAttributeString("SamplesPerPixel", SamplesPerPixel.ToString());
            writer.WriteAttributeString("BitsPerSample", BitsPerSample.ToString());
            writer.WriteAttributeString("Photometric", Photometric.ToString());
        }

        #endregion


        #region IEquatable<ColorFormat> Members

        /// <summary>
        /// Checks if all attributes of this objects are the same.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>True if all attributes are equal, false otherwise.</returns>
        public Boolean Equals(ColorFormat obj)
        {
            // All three members must match. Photometric alone does not make two formats equal.
            if (obj.SamplesPerPixel.Equals(SamplesPerPixel))
            {
                if (obj.BitsPerSample.Equals(BitsPerSample))
                {
                    if (obj.Photometric.Equals(Photometric))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion


        public static Boolean operator ==(ColorFormat left, ColorFormat right)
        {
            if (((Object)left == null) && ((Object)right == null))
            {
                return true;
            }

            if ((Object)left == null)
            {
                return false;
            }

            return left.Equals(right);
        }

        public static Boolean operator !=(ColorFormat left, ColorFormat right)
        {
            // Defined as the negation of == so the two operators can never disagree.
            return !(left == right);
        }

        public override string ToString()
        {
            // For example, Rgb gives "SPP3BPS8PhotoRgb".
            return String.Format("SPP{0}BPS{1}Photo{2}", SamplesPerPixel, BitsPerSample, Photometric);
        }

        #region ColorFormat Members

        /// <summary>
        /// Represents the number of samples per pixel.
        /// </summary>
        public Int32 SamplesPerPixel
        {
            get
            {
                return m_SamplesPerPixel;
            }
        }

        /// <summary>
        /// Represents the number of bits for a single color sample.
        /// </summary>
        public Int32 BitsPerSample
        {
            get
            {
                return m_BitsPerSample;
            }
        }

        /// <summary>
        /// Represents the photometric format.
        /// </summary>
        public PixPhotometric Photometric
        {
            get
            {
                return m_Photometric;
            }
        }

        /// <summary>
        /// Returns indicator based on the value of members of the ColorFormat Class.
        /// </summary>
        /// <returns>true when all three members has value 0. Otherwise false, even if one of the members is 0.
        /// </returns>
        [Browsable(false)]
        public Boolean IsEmpty
        {
            get
            {
                // All three checks are needed. For example, (0, 0, Rgb) is not empty.
                return (BitsPerSample == 0) && (SamplesPerPixel == 0) && (Photometric == PixPhotometric.White0);
            }
        }

        #endregion
    }
}
