/*
 * Describes the arrowhead drawn at a line end: visibility, frame color and width, fill color, tip
 * angle, length and whether it is closed. The constructor sets a black frame and fill, frame width
 * 1, angle 15, length 20 and an open tip. The setters and Validate keep the angle strictly between
 * 0 and 90 and the length above zero. Transform resizes the tip, and IsBlackAndWhite reports
 * whether drawing it needs color.
 */
using System;
using System.Drawing;
using System.ComponentModel;

using ZaldeRix.Annotation.PropertyGridSupport;


namespace ZaldeRix.Annotation
{
	[Serializable()]
	[TypeConverter(typeof(ItemArrowTipConverter))]
	public struct ItemArrowTip
	{
		private bool m_Visible;
		private Color m_FrameColor;
		private float m_FrameWidth;
		private Color m_FillColor;

		private int m_Angle;
		private float m_Length;
		private bool m_Closed;

		public ItemArrowTip(bool visibility)
		{
			m_Visible = visibility;

			m_FrameColor = Color.Black;
			m_FrameWidth = 1.0f;
			m_FillColor = Color.Black;

			m_Angle = 15;
			m_Length = 20.0f;
			m_Closed = false;
		}

		#region Properties
        [PixAnnDisplayName("PropVisible")]
        public bool Visible
        {
            get { return m_Visible; }
            set { m_Visible = value; }
        }

        [PixAnnDisplayName("PropFrameColor")]
        public Color FrameColor
        {
            get { return m_FrameColor; }
            set { m_FrameColor = value; }
        }

        [PixAnnDisplayName("PropFrameWidth")]
        public float FrameWidth
        {
            get { return m_FrameWidth; }
            set { m_FrameWidth = value; }
        }

        [PixAnnDisplayName("PropFillColor")]
        public Color FillColor
        {
            get { return m_FillColor; }
            set { m_FillColor = value; }
        }

        [PixAnnDisplayName("PropAngle")]
        public int Angle
        {
            get { return m_Angle; }
            set
            {
                // Both ends are excluded, so the accepted values run from 1 to 89.
                if (value <= 0 || value >= 90)
                {
                    throw new ArgumentException(AnnStrings.InvalidArgument, "Angle");
                }

                m_Angle = value;
            }
        }

        [PixAnnDisplayName("PropLength")]
        public float Length
        {
            get { return m_Length; }
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentException(AnnStrings.InvalidArgument, "Length");
                }

                m_Length = value;
            }
        }

        [PixAnnDisplayName("PropClosed")]
        public bool Closed
        {
            get { return m_Closed; }
            set { m_Closed = value; }
        }
        #endregion

        #region Operations
        [Browsable(false)]
        public bool IsBlackAndWhite
        {
            // Because && binds tighter than ||, this reads (frame is BW and (fill is BW or the tip
            // is open)) or the tip is invisible. The fill color only counts for a closed tip, and
            // a hidden tip always counts as black and white.
            get { return AnnotationItem.IsBW(m_FrameColor) && (AnnotationItem.IsBW(m_FillColor) || !m_Closed) || !m_Visible; }
        }

        /// <summary>
        /// Transforms all of the annotation elements affected by size.
        /// </summary>
        /// <param name="factors">The transformation factors.</param>
        public void Transform(AnnotationTransform factors)
        {
            // Width and length both take the mean of the two axis scales and are applied whether
            // or not HasScale is set. Scale (2, 1) gives a factor of 1.5, turning frame width 1
            // into 1.5 and length 20 into 30 before Transformer.Round.
            m_FrameWidth *= (factors.Scale.X + factors.Scale.Y) / 2;
            m_Length = Transformer.Round((factors.Scale.X + factors.Scale.Y) / 2 * m_Length);
        }

        /// <summary>
        /// Validates property values.
        /// </summary>
        public void Validate()
        {
            if (m_Angle <= 0 || m_Angle >= 90)
            {
                throw new ArgumentException(AnnStrings.InvalidArgument, "Angle");
            }

            if (m_Length <= 0)
            {
                throw new ArgumentException(AnnStrings.InvalidArgument, "Length");
            }
        }
        #endregion
	}
}
