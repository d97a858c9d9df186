/*
 * Describes a stroke style for annotation lines: visibility, color, width and dash style. Both
 * constructors start it hidden and solid, 1 unit wide unless a width is given. Width must stay
 * above zero in the constructor, the setter and Validate, and Transform scales it with the
 * annotation.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;

using ZaldeRix.Annotation.PropertyGridSupport;

namespace ZaldeRix.Annotation
{
	[Serializable()]
	[TypeConverter(typeof(ItemLineConverter))]
	public struct ItemLine
	{
		private bool m_Visible;
		private Color m_Color;
		private float m_Width;
		private DashStyle m_DashStyle;

		public ItemLine(Color color)
		{
			m_Visible = false;
		    m_Color = color;
		    m_Width = 1.0f;
		    m_DashStyle = DashStyle.Solid;
		}

		public ItemLine(Color color, float width)
		{
            // Rejects zero and negative widths before any field is set.
            if (width <= 0)
            {
                throw new ArgumentException(AnnStrings.InvalidArgument, "width");
            }

		    m_Visible = false;
		    m_Color = color;
		    m_Width = width;
		    m_DashStyle = DashStyle.Solid;
		}

        #region Properties
        [PixAnnDisplayName("PropVisible")]
        public bool Visible
        {
            get { return m_Visible; }
            set { m_Visible = value; }
        }

        [PixAnnDisplayName("PropColor")]
        public Color Color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        [PixAnnDisplayName("PropWidth")]
        public float Width
        {
            get { return m_Width; }
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentException(AnnStrings.InvalidArgument, "Width");
                }

                m_Width = value;
            }
        }

        [PixAnnDisplayName("PropDashStyle")]
        public DashStyle DashStyle
        {
            get { return m_DashStyle; }
            set { m_DashStyle = value; }
        }
        #endregion

        #region Operations
        [Browsable(false)]
        public bool IsBlackAndWhite
        {
            // A hidden line counts as black and white whatever its color.
            get { return AnnotationItem.IsBW(m_Color) || !m_Visible; }
        }

        /// <summary>
        /// Transforms all of the annotation elements affected by size.
        /// </summary>
        /// <param name="factors">The transformation factors.</param>
        public void Transform(AnnotationTransform factors)
        {
            if (factors.HasScale)
            {
                // Width takes the mean of the two axis scales, so scale (3, 1) doubles a width of
                // 1 to 2; without HasScale it is left unchanged.
                m_Width *= (factors.Scale.X + factors.Scale.Y) / 2;
            }
        }

        /// <summary>
        /// Validates property values.
        /// </summary>
        public void Validate()
        {
            if (m_Width <= 0)
            {
                throw new ArgumentException(AnnStrings.InvalidArgument, "Width");
            }
        }
        #endregion
    }
}
