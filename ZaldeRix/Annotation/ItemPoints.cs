using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;

using ZaldeRix.Annotation.PropertyGridSupport;

namespace ZaldeRix.Annotation
{
	/// <summary>
	/// Contains information about points collection for line-based annotation element.
	/// </summary>
	[Serializable()]
	[TypeConverter(typeof(ItemPointsConverter))]
	public struct ItemPoints : IEquatable<ItemPoints>
	{
        private bool m_Closed;
		/// <summary>
		/// Null for default(ItemPoints); Validate, the copy constructor and the Bounds and Equals
		/// members rely on the list being set.
		/// </summary>
		private List<PointF> m_Points;

		public ItemPoints(bool closed)
		{
		    m_Closed = closed;
			m_Points = new List<PointF>();
		}

	    /// <summary>
		/// Copies points collection.
		/// </summary>
        public ItemPoints(ItemPoints points)
        {
            points.Validate();

            m_Closed = points.m_Closed;
            m_Points = new List<PointF>(points.m_Points);
        }

        #region Properties
        /// <summary>
		/// Gets or sets whether the shape is closed.
		/// </summary>
        [PixAnnDisplayName("PropClosed")]
        public bool Closed
        {
            get { return m_Closed; }
            set { m_Closed = value; }
        }

		/// <summary>
		/// Gets the read-only collection to which you can add, insert and remove points.
		/// </summary>
        [PixAnnDisplayName("PropPoints"), Editor(typeof(PointsCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public Collection<PointF> Points
		{
            // Wraps the internal list without copying, so adding or removing through this
            // collection edits the stored points directly.
            get { return new Collection<PointF>(m_Points); }
		}
		#endregion

        #region Bounds
        [Browsable(false)]
		public RectangleF Bounds
		{
			get
			{
				// An empty list gives an empty rectangle at the origin rather than throwing.
				if (m_Points.Count <= 0)
				{
					return new Rectangle(0, 0, 0, 0);
				}

				float minX;
                float maxX;
				// Seeding min and max from the first point keeps the result correct when all
				// coordinates are negative.
				minX = maxX = m_Points[0].X;
                float minY;
                float maxY;
				minY = maxY = m_Points[0].Y;

				foreach (PointF point in m_Points)
				{
					if (point.X < minX)
					{
						minX = point.X;
					}
					if (point.Y < minY)
					{
						minY = point.Y;
					}
					if (point.X > maxX)
					{
						maxX = point.X;
					}
					if (point.Y > maxY)
					{
						maxY = point.Y;
					}
				}

				return new RectangleF(minX, minY, maxX - minX, maxY - minY);
			}
		}
        #endregion

        #region Operations
        /// <summary>
        /// Transforms all of the annotation elements affected by size.
        /// </summary>
        /// <param name="factors">The transformation factors.</param>
        public void Transform(AnnotationTransform factors)
        {
            for (var i = 0; i < m_Points.Count; ++i)
            {
                // Each point is transformed through Transformer with the full factors, including
                // rotation, unlike the size-only items.
                m_Points[i] = Transformer.TransformPoint(m_Points[i], factors);
            }
        }

        /// <summary>
        /// Returns a copy of this item.
        /// </summary>
        public ItemPoints Clone()
        {
            return new ItemPoints(this);
        }

        /// <summary>
        /// Validates property values.
        /// </summary>
        public void Validate()
        {
            if (m_Points == null)
            {
                throw new ArgumentNullException("Points");
            }
        }
        #endregion

        #region IEquatable<ItemPoints> Members
        public static bool operator ==(ItemPoints item1, ItemPoints item2)
        {
            return item1.Equals(item2);
        }

        public static bool operator !=(ItemPoints item1, ItemPoints item2)
        {
            return !(item1 == item2);
        }

        /// <summary>
        /// Overloads for equality check for the object type.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        public override bool Equals(object obj)
        {
            if (obj == null) {
                return false;
            }

            if (!(obj is ItemPoints)) {
                return false;
            }

            // Equality compares Closed and every point in order, so the same points in a different
            // order are unequal.
            return ((IEquatable<ItemPoints>)this).Equals((ItemPoints)obj);
        }

        bool IEquatable<ItemPoints>.Equals(ItemPoints other)
        {
            if (other.m_Closed != m_Closed) {
                return false;
            } 
            if (other.m_Points.Count != m_Points.Count) {
                return false;
            }

            for (int i = 0; i < m_Points.Count; ++i) {
                if (m_Points[i] != other.m_Points[i]) {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Hashes the list reference, not its contents.
            return m_Points.GetHashCode();
        }
        #endregion
    }
}
