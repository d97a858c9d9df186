using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Runtime.Serialization;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// Represents a region of interest
	/// </summary>
	[Serializable]
	public class PixIpRegion
	{
		// Member variables
		private PixIpDistance m_X;
		private PixIpDistance m_Y;
		private PixIpDistance m_Width;
		private PixIpDistance m_Height;
		/// <summary>
		/// Added later than the other fields, so streams written without it still deserialize and
		/// leave the type at its default value.
		/// </summary>
		[OptionalField]
		private PixIpRegionType m_RegionType;

		/// <summary>
		///  Initializes a new instance of the PixIpRegion class
		/// </summary>
		/// <param name="x">The x-coordinate of the upper-left corner of the region measured in pixels (1/300 of inch).</param>
		/// <param name="y">The y-coordinate of the upper-left corner of the region measured in pixels (1/300 of inch).</param>
		/// <param name="width">The width of the region measured in pixels (1/300 of inch).</param>
		/// <param name="height">The height of the region measured in pixels (1/300 of inch).</param>
		/// <param name="regionType">Region type</param>
		public PixIpRegion(PixIpDistance x, PixIpDistance y, PixIpDistance width, PixIpDistance height, PixIpRegionType regionType)
		{
			m_X = x;
			m_Y = y;
			m_Width = width;
			m_Height = height;
			m_RegionType = regionType;
		} // PixIpRegion

		/// <summary>
		///  Initializes a new instance of the PixIpRegion class
		/// </summary>
		/// <param name="x">The x-coordinate of the upper-left corner of the region measured in pixels (1/300 of inch).</param>
		/// <param name="y">The y-coordinate of the upper-left corner of the region measured in pixels (1/300 of inch).</param>
		/// <param name="width">The width of the region measured in pixels (1/300 of inch).</param>
		/// <param name="height">The height of the region measured in pixels (1/300 of inch).</param>
		public PixIpRegion(PixIpDistance x, PixIpDistance y, PixIpDistance width, PixIpDistance height) :
			this(x, y, width, height, PixIpRegionType.RegionOfInterest)
		{
		} // PixIpRegion

		/// <summary>
		///  Initializes a new instance of the PixIpRegion class from a rectangle in pixels.
		/// </summary>
		public PixIpRegion(Rectangle rect) :
			this(new PixIpDistance(rect.X, PixIpDistanceUnit.Pixel), new PixIpDistance(rect.Y, PixIpDistanceUnit.Pixel),
				new PixIpDistance(rect.Width, PixIpDistanceUnit.Pixel), new PixIpDistance(rect.Height, PixIpDistanceUnit.Pixel))
		{
		} // PixIpRegion

		/// <summary>
		/// Default PixIpRegion constructor
		/// </summary>
		public PixIpRegion()
		{
		} // PixIpRegion

		/// <summary>
		/// Gets or sets the x-coordinate of the upper-left corner of the region.
		/// </summary>
		public PixIpDistance X
		{
			get { return m_X; }
			set { m_X = value; }
		} // X

		/// <summary>
		/// Gets or sets the y-coordinate of the upper-left corner of the region.
		/// </summary>
		public PixIpDistance Y
		{
			get { return m_Y; }
			set { m_Y = value; }
		} // Y

		/// <summary>
		/// The width of the region.
		/// </summary>
		public PixIpDistance Width
		{
			get { return m_Width; }
			set { m_Width = value; }
		} // Width

		/// <summary>
		/// The hight of the region.
		/// </summary>
		public PixIpDistance Height
		{
			get { return m_Height; }
			set { m_Height = value; }
		} // Height

		/// <summary>
		/// Gets or sets the region type.
		/// </summary>
		public virtual PixIpRegionType RegionType
		{
			get { return m_RegionType; }
			set { m_RegionType = value; }
		} // RegionType

		/// <summary>
		/// Gets the rectangle region.
		/// </summary>
		/// <param name="xResDpi">Horizontal dpi</param>
		/// <param name="yResDpi">Vertical dpi</param>
		/// <returns>Rectangle region</returns>
		public Rectangle GetRectangle(Rational xResDpi, Rational yResDpi)
		{
			Rectangle rect = new Rectangle();

			// Each axis converts with its own resolution, so on a 200x100 dpi page a one-inch
			// square comes out 200 pixels wide and 100 pixels high.
			rect.X = m_X.ToPixels(xResDpi);
			rect.Y = m_Y.ToPixels(yResDpi);
			rect.Width = m_Width.ToPixels(xResDpi);
			rect.Height = m_Height.ToPixels(yResDpi);

			return rect;
		} // GetRectangle

		/// <summary>
		/// Performs actual correction of the specified rectangle if it is necessary.
		/// </summary>
		internal static void DoRectangleCorrection(ref Rectangle rect)
		{
			// A negative width means X is the right edge; swap it so X is the left edge. For X=10,
			// Width=-4 the result is X=6, Width=4.
			if (rect.Width < 0)
			{
				int x = rect.X;
				rect.X += rect.Width;
				rect.Width = x - rect.X;
			}

			// The same normalisation on the vertical axis, leaving Y as the top edge and Height
			// non-negative.
			if (rect.Height < 0)
			{
				int y = rect.Y;
				rect.Y += rect.Height;
				rect.Height = y - rect.Y;
			}
		} // DoRectangleCorrection

		/// <summary>
		/// Returns the intersection of two rectangles, or an empty rectangle if they do not intersect
		/// </summary>
		public static Rectangle Intersect(Rectangle a, Rectangle b)
		{
			// Both inputs are normalised first so the min/max arithmetic below can assume positive
			// extents; the arguments are copies, so the caller's rectangles stay as they were.
			PixIpRegion.DoRectangleCorrection(ref a);
			PixIpRegion.DoRectangleCorrection(ref b);

			int x = Math.Max(a.X, b.X);
			int x2 = Math.Min(a.X + a.Width, b.X + b.Width);
			int y = Math.Max(a.Y, b.Y);
			int y2 = Math.Min(a.Y + a.Height, b.Y + b.Height);

			Rectangle result = new Rectangle(x, y, x2 - x, y2 - y);

			// Rectangles that only touch along an edge give a zero width or height and are
			// reported as empty, the same as disjoint ones.
			if (result.Width <= 0 || result.Height <= 0)
				result = Rectangle.Empty;

			return result;
		}

	}; //PixIpRegion
} // namespace ZaldeRix.PixIp
