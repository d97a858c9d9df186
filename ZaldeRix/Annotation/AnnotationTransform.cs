/*
 * Describes a page transformation of orientation, per-axis scale, offset and target page size,
 * which the document applies to itself and its items. The constructor validates its arguments. A
 * default value is filled in lazily with scale (1,1), Normal orientation and a 300x300 page on
 * first use of any member that checks initialization. Reversal and option handling are delegated
 * to Transformer, and equality compares all four components after that fill.
 */
using System;
using System.Drawing;
using pix = ZaldeRix;

namespace ZaldeRix.Annotation
{
    public struct AnnotationTransform : IEquatable<AnnotationTransform>
    {
        private PointF m_Offset;
        private PointF m_Scale;
        private SizeF m_PageSize;
        private PixOrientation m_Orientation;
        /// <summary>
        /// False only for a default value; the public constructor sets it.
        /// </summary>
        private Boolean m_Initialized;

        public AnnotationTransform(PixOrientation orientation, PointF scale, PointF offset, SizeF pageSize)
        {
            // Scale factors and page sides must be strictly positive; the offset is not
            // constrained.
            if ((scale.X <= 0) || (scale.Y <= 0))
            {
                throw new ArgumentException(AnnStrings.InvalidArgument, "scale");
            }

            if ((pageSize.Width <= 0) || (pageSize.Height <= 0))
            {
                throw new ArgumentException(AnnStrings.InvalidArgument, "pageSize");
            }

            pix.PixCore.Transformation.CheckOrientation(orientation);

            m_Offset = offset;
            m_Scale = scale;
            m_PageSize = pageSize;
            m_Orientation = orientation;

            m_Initialized = true;
        }

        public PointF Offset
        {
            get
            {
                // No initialization check: the lazy fill never sets the offset, so a default value
                // keeps a zero offset.
                return m_Offset;
            }
            set
            {
                m_Offset = value;
            }
        }

        public PointF Scale
        {
            get
            {
                CheckInitialization();
                return m_Scale;
            }
            set
            {
                CheckInitialization();

                if ((value.X <= 0) || (value.Y <= 0))
                {
                    throw new ArgumentException(AnnStrings.InvalidArgument, "Scale");
                }

                m_Scale = value;
            }
        }

        public Boolean HasScale
        {
            get
            {
                CheckInitialization();

                // Example: scale (1,0.5) reports true; only exactly (1,1) reports false.
                return m_Scale.X != 1 || m_Scale.Y != 1;
            }
        }

        public SizeF PageSize
        {
            get
            {
                CheckInitialization();

                return m_PageSize;
            }
            set
            {
                CheckInitialization();

                if ((value.Width <= 0) || (value.Height <= 0))
                {
                    throw new ArgumentException(AnnStrings.InvalidArgument, "PageSize");
                }

                m_PageSize = value;
            }
        }

        public PixOrientation Orientation
        {
            get
            {
                CheckInitialization();

                return m_Orientation;
            }
            set
            {
                CheckInitialization();

                pix.PixCore.Transformation.CheckOrientation(value);

                m_Orientation = value;
            }
        }

        public Boolean OrientationIsLandscaped
        {
            get
            {
                CheckInitialization();

                return pix.PixCore.Transformation.IsOrientationLandscaped(m_Orientation);
            }
        }

        public AnnotationTransform GetReverseTransformation()
        {
            CheckInitialization();

            return Transformer.GetReverseTransformation(this);
        }
        
        public void ApplyOptions(TransformOptions options, RectangleF itemBounds)
        {
            // Passes this instance by reference, so Transformer may change it in place; called on
            // a copy, only the copy changes.
            Transformer.ApplyOptions(ref this, options, itemBounds);
        }

        private void CheckInitialization()
        {
            // Being a struct, the fill happens on whichever copy the member was called on, such as
            // the parameter copy inside Equals or operator ==.
            if (m_Initialized)
            {
                return;
            }

            m_Scale = new PointF(1, 1);
            m_Orientation = PixOrientation.Normal;
            m_PageSize = new SizeF(300, 300);

            m_Initialized = true;
        }

        #region System.IEquatable<AnnotationTransform>

        public Boolean Equals(AnnotationTransform other)
        {
            CheckInitialization();

            // Reads other through its properties, which fill a default copy first, so a default
            // value equals one built with Normal, scale (1,1), offset (0,0) and page 300x300.
            return (m_Orientation == other.Orientation) &&
                   (m_Offset == other.Offset) &&
                   (m_Scale == other.Scale) &&
                   (m_PageSize == other.PageSize);
        }

        #endregion

        #region System.Object

        public override Boolean Equals(object obj)
        {
            // Only a boxed AnnotationTransform can match; null and other types return false.
            if (!(obj is AnnotationTransform))
            {
                return false;
            }

            return Equals((AnnotationTransform)obj);
        }

        public override Int32 GetHashCode()
        {
            // Initializes first so the hash agrees with Equals for default values.
            CheckInitialization();

            return 0 ^
                m_Offset.GetHashCode() ^
                m_Orientation.GetHashCode() ^
                m_PageSize.GetHashCode() ^
                m_Scale.GetHashCode();
        }

        #endregion
    

        #region Two way operators

        public static Boolean operator ==(AnnotationTransform transform1, AnnotationTransform transform2)
        {
            return transform1.Equals(transform2);
        }

        public static Boolean operator !=(AnnotationTransform transform1, AnnotationTransform transform2)
        {
            return !transform1.Equals(transform2);
        }

        #endregion
    }
}
