/*
 * Holds a serializable font description of name, point size, style and a horizontal width scale.
 * It checks its values on construction and in its setters, builds a GDI+ Font scaled for a target
 * resolution, and rescales itself under an annotation transform. Validate is the shared check: the
 * name must not be empty, and size and width scale must be above zero.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.ComponentModel;

using ZaldeRix.Annotation.PropertyGridSupport;

namespace ZaldeRix.Annotation
{
	[Serializable()]
	[TypeConverter(typeof(FontInfoConverter))]
	public struct FontInfo
	{
        internal const int VersionFlagCurrent = 3;
        internal const int VersionFlagDefault = 0;

        private string m_Name;
		private float m_Size;
		private FontStyle m_Style;
		private float m_WidthScale;
        /// <summary>
        /// Not serialized, so a deserialized value comes back with 0 (VersionFlagDefault), while
        /// both constructors set VersionFlagCurrent.
        /// </summary>
        [NonSerialized]
        private int m_versionFlag;

		public FontInfo(string name, float size, FontStyle style)
		{
		    m_Name = name;
		    m_Size = size;
		    m_Style = style;
		    m_WidthScale = 1.0f;
		    m_versionFlag = VersionFlagCurrent;

			Validate();
		}

		public FontInfo(Font font)
		{
            if (font == null) {
                throw new ArgumentNullException("font");
            }

            m_Name = font.Name;
            m_Size = font.SizeInPoints;
            m_Style = font.Style;
            m_WidthScale = 1.0f;
            m_versionFlag = VersionFlagCurrent;

			Validate();
		}

		#region Properties
        [PixAnnDisplayName("PropName")]
		public string Name
		{
			get { return m_Name; }
			set
			{
			    // An empty name keeps the current one and logs a warning; it throws only when
			    // there is no current name to fall back on.
			    if (value == "") {
					Trace.TraceWarning("Font name is empty. Using default font '{0}'", m_Name);
				    if (String.IsNullOrEmpty(m_Name)) {
				        throw new ArgumentException(AnnStrings.InvalidArgument, "Name");
				    }
			    }
			    else {
			        m_Name = value;
			    }
			}
		}

        [PixAnnDisplayName("PropSize")]
		public float Size
		{
			get { return m_Size; }
			set
			{
			    if (value <= 0) {
                    throw new ArgumentException(AnnStrings.InvalidArgument, "Size");
                }

			    m_Size = value;
			}
		}

        [PixAnnDisplayName("PropStyle")]
		public FontStyle Style
		{
			get { return m_Style; }
			set { m_Style = value; }
		}

        [PixAnnDisplayName("PropWidthScale")]
		public float WidthScale
		{
			get { return m_WidthScale; }
			set
			{
			    if (value <= 0) {
                    throw new ArgumentException(AnnStrings.InvalidArgument, "WidthScale");
                }

			    m_WidthScale = value;
			}
		}

        internal int VersionFlag
        {
            get { return m_versionFlag; }
            set {
                // Only the two known flags, 0 and 3, are accepted; any other value throws.
                if (value != VersionFlagCurrent && value != VersionFlagDefault)
                    throw new ArgumentException(AnnStrings.InvalidArgument,"VersionFlag" );
                m_versionFlag = value;
            }
        }

        #endregion

        #region Operations
        public Font CreateFont()
        {
            return new Font(m_Name, m_Size, m_Style);
        }

        public Font CreateFont(float vDpi)
        {
            return CreateFont(vDpi, 96f);
        }

        public Font CreateFont(float vDpi, float resolution)
        {
            // Scales the point size from the given resolution to vDpi, so size 12 with vDpi 192
            // and resolution 96 gives a 24-point font; the one-argument overload assumes a
            // resolution of 96.
            return new Font(m_Name, m_Size * vDpi / resolution, m_Style);
        }

		public void Transform(AnnotationTransform factors)
		{
			PointF scale = factors.Scale;
			if (factors.HasScale)
			{
				// Height follows Scale.Y and the width scale takes the ratio X/Y. Scale (2, 1)
				// keeps size 12 at 12 and doubles WidthScale, while (1, 2) makes it 24 and halves
				// WidthScale.
				m_Size *= scale.Y;
				m_WidthScale *= scale.X / scale.Y;
			}
		}

		public void Validate()
		{
			if (m_Name == "")
			{
				throw new ArgumentException(AnnStrings.InvalidArgument, "Name");
			}

			if (m_WidthScale <= 0)
			{
				throw new ArgumentException(AnnStrings.InvalidArgument, "WidthScale");
			}

            if (m_Size <= 0) {
                throw new ArgumentException(AnnStrings.InvalidArgument, "Size");
            }
        }
		#endregion
    }
}
