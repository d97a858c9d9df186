/*
 * Wraps an image placed in an annotation together with its orientation and an optional dropout
 * color, which defaults to light gray and starts switched off. Orientation is checked by
 * Transformation.CheckOrientation in the setter and in Validate. Transform combines it with the
 * transform's orientation rather than changing any pixels.
 */
using System;
using System.Drawing;
using System.ComponentModel;

using ZaldeRix.Annotation.PropertyGridSupport;
using ZaldeRix.PixCore;

namespace ZaldeRix.Annotation
{
	[Serializable()]
	[TypeConverter(typeof(ItemImageConverter))]
	public struct ItemImage
	{
		private PixOrientation m_Orientation;
		private Color m_DropoutColor;
        private bool m_UseDropout;

		private Image m_Image;

		public ItemImage(Image image)
		{
			m_Orientation = PixOrientation.Identity;
			m_DropoutColor = Color.LightGray;
			m_UseDropout = false;
			m_Image = image;
		}

		public ItemImage(ItemImage source)
		{
		    // The source is validated before anything is copied, so a source with a bad
		    // orientation throws here.
		    source.Validate();

		    m_Orientation = source.m_Orientation;
		    m_DropoutColor = source.m_DropoutColor;
		    m_UseDropout = source.m_UseDropout;
		    if (source.m_Image != null) {
		        // The image is cloned so the copy and the source do not share one Image object;
		        // the Image setter, by contrast, stores the reference it is given.
		        m_Image = (Image) source.m_Image.Clone();
		    } else {
		        m_Image = null;
		    }
		}

        #region Properties
        [PixAnnDisplayName("PropOrientation"), TypeConverter(typeof(LocalizedEnumConverter))]
        public PixOrientation Orientation
        {
            get { return m_Orientation; }
            set
            {
                Transformation.CheckOrientation(value);
                
                m_Orientation = value;
            }
        }

        [PixAnnDisplayName("PropUseDropout")]
        public bool UseDropout
        {
            get { return m_UseDropout; }
            set { m_UseDropout = value; }
        }

        [PixAnnDisplayName("PropDropoutColor")]
        public Color DropoutColor
        {
            get { return m_DropoutColor; }
            set { m_DropoutColor = value; }
        }

        [PixAnnDisplayName("PropImage"), TypeConverter(typeof(FilteredImageConverter))]
        public Image Image
        {
            get { return m_Image; }
            set { m_Image = value; }
        }
        #endregion

        #region Operations
        [Browsable(false)]
        public bool IsBlackAndWhite
        {
            get
            {
                // No image counts as black and white, as does a 1-bit indexed bitmap; every other
                // pixel format does not.
                return (m_Image == null
                    || m_Image.PixelFormat == System.Drawing.Imaging.PixelFormat.Format1bppIndexed);
            }
        }

        public void Transform(AnnotationTransform factors)
        {
            m_Orientation = Transformation.SumOrientation(m_Orientation, factors.Orientation);
        }

        /// <summary>
        /// Returns a copy of this item.
        /// </summary>
        public ItemImage Clone()
        {
            return new ItemImage(this);
        }

        public void Validate()
        {
            Transformation.CheckOrientation(m_Orientation);
        }
        #endregion
    }
}
