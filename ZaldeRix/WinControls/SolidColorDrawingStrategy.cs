using System;

using System.Drawing;

namespace ZaldeRix.WinControls
{
	/// <summary>
	/// Draws a region filled with specified color and resize corners on top of it.
	/// </summary>
	public class SolidColorDrawingStrategy : PixRegionDrawingStrategy
	{
		private Rectangle m_OldRegion;
		/// <summary>
		/// Half-transparent yellow (alpha 127 of 255) so the image stays visible under the fill.
		/// </summary>
		private Brush m_RegionBrush = new SolidBrush(Color.FromArgb(127, Color.Yellow));
		private Brush m_CornersBrush = Brushes.Red;
		private Pen m_RegionPen = Pens.Black;
		private int m_CornerRectWidth = 5;
		private Rectangle[] m_ResizeRectangles = new Rectangle[8];

		/// <summary>
		/// Initializer new instance of the class SolidColorDrawingStrategy.
		/// </summary>
		/// <param name="region">Region for which the object is created.</param>
		public SolidColorDrawingStrategy(PixRegion region)
			: base(region)
		{
			RecreateCornerRects();
		}

		/// <summary>
		/// Gets or store a new brush used to fill active region. If it's null, region will have no fill.
		/// </summary>
		public Brush RegionBrush
		{
			get
			{
				return m_RegionBrush;
			}
			set
			{
				if (PixViewTracer.Trace.Enabled())
				{
					PixViewTracer.Trace.Info("Set new region brush: {0}", value);
				}
				// The outgoing brush is disposed when replaced, so a brush passed in must not be
				// shared elsewhere or reused after a later replacement.
				if (m_RegionBrush != null)
				{
					m_RegionBrush.Dispose();
				}
				m_RegionBrush = value;
				OnDrawingStrategyChanged();
			}
		}

		/// <summary>
		/// Gets or stores a new brush used to fill region corners used to resize the region. 
		/// </summary>
		public Brush ResizeCornersBrush
		{
			get
			{
				return m_CornersBrush;
			}
			set
			{
				if (PixViewTracer.Trace.Enabled())
				{
					PixViewTracer.Trace.Info("Set new resize corners brush: {0}", value);
				}
				m_CornersBrush = value;
				OnDrawingStrategyChanged();
			}
		}

		/// <summary>
		/// Gets or stores new pen used to draw border around region.
		/// </summary>
		public Pen RegionPen
		{
			get
			{
				return m_RegionPen;
			}
			set
			{
				if (PixViewTracer.Trace.Enabled())
				{
					PixViewTracer.Trace.Info("Set new region pen: {0}", value);
				}
				m_RegionPen = value;
				OnDrawingStrategyChanged();
			}
		}

		/// <summary>
		/// Gets or stores the length of the corner square. Must be greater than 0.
		/// </summary>
		public int CornerRectSize
		{
			get
			{
				return m_CornerRectWidth;
			}
			set
			{
				if (PixViewTracer.Trace.Enabled())
				{
					PixViewTracer.Trace.Info("Set new resize corners size: {0}", value);
				}
				m_CornerRectWidth = value;
				RecreateCornerRects();
				OnDrawingStrategyChanged();
			}
		}

		/// <summary>
		/// Determine the cursor position according to the mouse pointer coordinates.
		/// </summary>
		/// <param name="view">Current PixView control.</param>
		/// <param name="position">Mouse position in the PixView current zoom mode.</param>
		/// <returns>Position of the mouse pointer</returns>
		public override CursorPosition CheckCursor(PixView view, MousePosition position)
		{
			// Index i is cast straight to CursorPosition, so the slot order (0 top-left, 1
			// top-centre, 2 top-right, 3 right-centre, 4 bottom-right, 5 bottom-centre, 6
			// bottom-left, 7 left-centre) must match that enum's first eight values.
			for (int i = 0; i < 8; i++)
			{
				// Handles are tested before the body, so a handle overlapping the region edge wins
				// over Move.
				if (m_ResizeRectangles[i].Contains(position.ClientCoordinates))
				{
					return (CursorPosition)i;
				}
			}
			if (Region.PageRectangle.Contains(position.PageCoordinates))
			{
				return CursorPosition.Move;
			}
			return CursorPosition.Default;
		}

		/// <summary>
		/// Determines the invalidate rectangle for region.
		/// </summary>
		/// <param name="view">PixView object.</param>
		/// <returns>Invalidate rectangle.</returns>
		public override Rectangle GetInvalidateRect(PixView view)
		{
			if (view == null)
			{
				throw new ArgumentNullException("view");
			}
			Rectangle clientRect = Region.GetClientRectangle(view);
			// Union with the last drawn rectangle so the previous position is repainted too when
			// the region moves or shrinks.
			clientRect = Rectangle.Union(clientRect, m_OldRegion);
			// Handle positions are taken from the union, not the current rectangle, so handles
			// around the old outline are covered as well.
			UpdateCornersLocation(clientRect);
			for (int i = 0; i < 8; i++)
			{
				clientRect = Rectangle.Union(clientRect, m_ResizeRectangles[i]);
			}
			// Client rectangles are in scrolled-content coordinates; subtracting the scroll
			// offsets gives the visible control position.
			clientRect.Offset(-view.HorizontalScroll.Value, -view.VerticalScroll.Value);
			// One extra pixel on every side covers the outline, which DrawRectangle draws one
			// pixel beyond Width and Height.
			clientRect.Inflate(1, 1);
			if (PixViewTracer.Trace.Enabled())
			{
				PixViewTracer.Trace.Info("Return invalidate rect for the region: {0}", clientRect);
			}
			return clientRect;
		}

		protected override void DrawRegion(PixView view, Graphics graphics)
		{
			Rectangle clientRect = Region.GetClientRectangle(view);

			// A null brush means no fill.
			if (m_RegionBrush != null)
				graphics.FillRectangle(m_RegionBrush, 
					clientRect.X - view.HorizontalScroll.Value, 
					clientRect.Y - view.VerticalScroll.Value, 
					clientRect.Width, 
					clientRect.Height);
			graphics.DrawRectangle(m_RegionPen, 
				clientRect.X - view.HorizontalScroll.Value, 
				clientRect.Y - view.VerticalScroll.Value, 
				clientRect.Width, 
				clientRect.Height);
			// Stored unscrolled so GetInvalidateRect can union it with the next client rectangle
			// before applying the current scroll.
			m_OldRegion = clientRect;
		}

		protected override void DrawCorners(PixView view, Graphics graphics)
		{
			Rectangle clientRect = Region.GetClientRectangle(view);
			// Positions are recomputed on every draw, so CheckCursor hit-tests against the handles
			// as last drawn or invalidated.
			UpdateCornersLocation(clientRect);
			for (int i = 0; i < 8; i++)
			{
				graphics.FillRectangle(m_CornersBrush,
					m_ResizeRectangles[i].X - view.HorizontalScroll.Value,
					m_ResizeRectangles[i].Y - view.VerticalScroll.Value, 
					m_ResizeRectangles[i].Height, 
					m_ResizeRectangles[i].Width);
			}
		}

		/// <summary>
		/// Only sizes are set here; locations are filled in by UpdateCornersLocation before each
		/// use.
		/// </summary>
		private void RecreateCornerRects()
		{
			for (int i = 0; i < 8; i++)
				m_ResizeRectangles[i].Width = m_ResizeRectangles[i].Height = m_CornerRectWidth;
		}

		private void UpdateCornersLocation(Rectangle clientRect)
		{
			// Each handle is centred on its point by subtracting half the size; with size 5 and
			// integer division, a left edge at 100 gives a handle spanning x 98 to 102.
			m_ResizeRectangles[7].Location = new Point(clientRect.Left - m_CornerRectWidth / 2, clientRect.Top + (clientRect.Bottom - clientRect.Top) / 2 - m_CornerRectWidth / 2);
			m_ResizeRectangles[3].Location = new Point(clientRect.Right - m_CornerRectWidth / 2, clientRect.Top + (clientRect.Bottom - clientRect.Top) / 2 - m_CornerRectWidth / 2);
			// Midpoints use integer division; a width of 11 from x 100 puts the centre at 105.
			m_ResizeRectangles[1].Location = new Point(clientRect.Left + (clientRect.Right - clientRect.Left) / 2 - m_CornerRectWidth / 2, clientRect.Top - m_CornerRectWidth / 2);
			m_ResizeRectangles[5].Location = new Point(clientRect.Left + (clientRect.Right - clientRect.Left) / 2 - m_CornerRectWidth / 2, clientRect.Bottom - m_CornerRectWidth / 2);
			m_ResizeRectangles[0].Location = new Point(clientRect.Left - m_CornerRectWidth / 2, clientRect.Top - m_CornerRectWidth / 2);
			m_ResizeRectangles[2].Location = new Point(clientRect.Right - m_CornerRectWidth / 2, clientRect.Top - m_CornerRectWidth / 2);
			m_ResizeRectangles[6].Location = new Point(clientRect.Left - m_CornerRectWidth / 2, clientRect.Bottom - m_CornerRectWidth / 2);
			m_ResizeRectangles[4].Location = new Point(clientRect.Right - m_CornerRectWidth / 2, clientRect.Bottom - m_CornerRectWidth / 2);
		}
	}
}
