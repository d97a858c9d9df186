using System;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;

using ZaldeRix.Annotation.PropertyGridSupport;
using ZaldeRix.PixCore;

namespace ZaldeRix.Annotation
{
	[Serializable()]
	[TypeConverter(typeof(ItemTextConverter))]
	public struct ItemText
	{
		/// <summary>
		/// Foreground color of the text.
		/// </summary>
        private Color m_Color;

		/// <summary>
		/// Text formatting parameters.
		/// </summary>
        private FontInfo m_FontInfo;

		/// <summary>
		/// Text content.
		/// </summary>
        private String m_Text;

		/// <summary>
		/// Orientation of the text.
		/// </summary>
        private PixOrientation m_Orientation;

		/// <summary>
		/// Horizontal alignment of text outside the outline.
		/// </summary> 
		private HorizontalAlignment m_HorizontalAlignment;

		/// <summary>
		/// Vertical alignment of text outside the outline.
		/// </summary> 
		private System.Windows.Forms.VisualStyles.VerticalAlignment m_VerticalAlignment;

		/// <summary>
		/// Copies the dialog font's name, size and style into FontInfo, then disposes the Font so
		/// no GDI handle is kept.
		/// </summary>
		public ItemText(string text)
		{
            m_Color = Color.Black;
            using (var dlgFont = SystemFonts.DialogFont)
            {
                m_FontInfo = new FontInfo(dlgFont);
            }
            m_Text = text;
			m_Orientation = PixOrientation.Identity;
			m_HorizontalAlignment = HorizontalAlignment.Left;
            m_VerticalAlignment = System.Windows.Forms.VisualStyles.VerticalAlignment.Top;
        }

        #region Properties
        /// <summary>
		/// Gets or sets the foreground color.
		/// </summary>
        [PixAnnDisplayName("PropColor")]
        public Color Color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

		/// <summary>
		/// Gets or sets the text formatting information.
		/// </summary>
        [PixAnnDisplayName("PropFontInfo")]
        public FontInfo FontInfo
        {
            get { return m_FontInfo; }
            set {
                // Validated before storing because FontInfo is a value type and could arrive with
                // an empty name or zero size.
                value.Validate();
                m_FontInfo = value;
            }
        }

		/// <summary>
		/// Gets or sets the text content.
		/// </summary>
        [PixAnnDisplayName("PropText"), Editor(typeof(MultilineStringEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public String Text
        {
            get { return m_Text; }
            set { m_Text = value; }
        }
		/// <summary>
		/// Gets or sets the orientation of the text.
		/// </summary>
		/// <value>One of the <see cref="Orientation"/> values.</value>
        [PixAnnDisplayName("PropOrientation"), TypeConverter(typeof(LocalizedEnumConverter))]
        public PixOrientation Orientation
        {
            get { return m_Orientation; }
            set {
                // Rejects orientations that CheckOrientation does not accept before storing.
                Transformation.CheckOrientation(value);
                m_Orientation = value;
            }
        }

		/// <summary>
		/// Gets or sets the horizontal alignment of text outside the <see cref="AnnotationItem.Outline"/>.
		/// </summary>
		/// <value>One of the <see cref="HorizontalAlignment"/> values.</value>
        [PixAnnDisplayName("PropHorizontalAlignment"), TypeConverter(typeof(LocalizedEnumConverter))]
        public HorizontalAlignment HorizontalAlignment
        {
            get { return m_HorizontalAlignment; }
            set { m_HorizontalAlignment = value; }
        }

		/// <summary>
		/// Gets or sets the vertical alignment of text outside the <see cref="AnnotationItem.Outline"/>.
		/// </summary>
		/// <value>One of the <see cref="System.Windows.Forms.VisualStyles.VerticalAlignment"/> values.</value>
        [PixAnnDisplayName("PropVerticalAlignment"), TypeConverter(typeof(LocalizedEnumConverter))]
        public System.Windows.Forms.VisualStyles.VerticalAlignment VerticalAlignment
        {
            get { return m_VerticalAlignment; }
            set { m_VerticalAlignment = value; }
        }
        #endregion

        #region Operations
        [Browsable(false)]
        public bool IsBlackAndWhite
        {
            // Only the text color matters; there is no visibility flag here.
            get { return AnnotationItem.IsBW(m_Color); }
        }

        public void Transform(AnnotationTransform factors)
        {
            // Orientation is updated first because the axis swap below depends on the resulting
            // orientation.
            m_Orientation = Transformation.SumOrientation(m_Orientation, factors.Orientation);
            if (Transformation.IsOrientationLandscaped(m_Orientation)) {
                // Swap the scale axes if the text is rotated
                var landscaped = factors;
                landscaped.Scale = new PointF(factors.Scale.Y, factors.Scale.X);
                m_FontInfo.Transform(landscaped);
            }
            else {
                m_FontInfo.Transform(factors);
            }
        }

        public void Validate()
        {
            m_FontInfo.Validate();
            Transformation.CheckOrientation(m_Orientation);
        }
        #endregion
    }
}
