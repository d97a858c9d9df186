/*
 * Draws and hit-tests box annotations as plain rectangles, rounded rectangles or ellipses.
 * InternalDrawItem and InternalIncludes both call PrepareBoxData first. It turns the annotation's
 * fractional corner rounding, border and back color into pixel radii, a pen width and flags, so
 * drawing and hit-testing work from the same shape. Drawing fills the interior, then strokes the
 * border inset by half the pen width. Hit-testing checks the filled shape, or only a band around
 * the border when the fill is fully transparent.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using ZaldeRix.Annotation.Controls;


namespace ZaldeRix.Annotation.Visualization
{
	/// <summary>
	/// Rectangular shape visualizer that supports rounded corners.
	/// </summary>
	internal class BoxVisualizer : AnnotationVisualizer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="BoxVisualizer"/> class.
		/// </summary>
		/// <param name="control"><see cref="AnnotationControl"/> control.</param>
		public BoxVisualizer( AnnotationControl control ) : base( control ) { }

		/// <summary>
		/// Gets a brush used for drawing the fill area interior.
		/// </summary>
		/// <param name="color">The target color.</param>
		/// <param name="paintForMerge">true if the brush will be used for drawing the merge-rectangle.</param>
		/// <returns>Returns the brush object.</returns>
		protected virtual Brush GetBrushInternal( Color color, bool paintForMerge )
		{
			return GetBrush( color, paintForMerge );
		}

		protected override void InternalDrawItem( Graphics graphics, AnnotationItem item, bool usePatternedBrush,
			Bitmap bitmap )
		{
			BoxAnnotation box = (BoxAnnotation)item;

			// Bounds are rounded to whole pixels here and again inside PrepareBoxData, so the
			// radii and the drawn rectangle come from the same integer values.
			Rectangle bounds = Transformer.RoundRectangle( box.Bounds );
			Size round;
			bool ellipse, needLine, isRounded;
			Color fillColor;
			int penWidth;

			PrepareBoxData( box, out round, out ellipse, out fillColor, out needLine, out isRounded, out penWidth );

			// Elliptic shapes cannot properly drawn with corners, so draw without them

			if( !isRounded || ellipse )
			{
				// Without corners
				if( fillColor.A > 0 )
				{
					using( Brush b = GetBrushInternal( fillColor, usePatternedBrush ) )
					{
						// The ellipse fill is shrunk by one pixel in each direction, so it matches
						// the stroke rectangle used below for odd pen widths.
						if( ellipse )
							graphics.FillEllipse( b,
								new Rectangle( bounds.Location, bounds.Size - new Size( 1, 1 ) ) );
						else
							graphics.FillRectangle( b, bounds );
					}
				}
				if( needLine )
				{
					using( Pen pen = new Pen( box.Border.Color, penWidth ) )
					{
						pen.DashStyle = box.Border.DashStyle;
						Rectangle pr = bounds;

						// Workaround for DrawEllipse bug
						if( penWidth % 2 > 0 )
							pr.Size -= new Size( 1, 1 );

						// Insetting by half the pen width keeps the centred stroke inside the
						// bounds. For example, bounds 100x50 with pen 3 become 99x49 after the
						// odd-width trim, then 97x47 at an offset of one pixel.
						pr.Inflate( - penWidth / 2, - penWidth / 2 );

						if( ellipse )
							graphics.DrawEllipse( pen, pr );
						else
							graphics.DrawRectangle( pen, pr );
					}
				}
			}
			else
			{
				// With corners

				if( fillColor.A > 0 )
				{
					// Filling
					Rectangle rect = bounds;
					// The fill is pulled in under the stroke so it does not show past the border's
					// outer edge.
					if( needLine )
						rect.Inflate( - penWidth / 2, - penWidth / 2 );

					using( GraphicsPath path = GetRoundedFillPath( rect, round ) )
					{
						// The rounded branch calls GetBrush directly rather than GetBrushInternal,
						// so an override of GetBrushInternal only affects unrounded and elliptic
						// fills.
						using( Brush brush = GetBrush( fillColor, usePatternedBrush ) )
							graphics.FillPath( brush, path );
					}
				}

				if( needLine )
				{
					// Line
					Rectangle rect = bounds;

					// A workaround for a DrawRectangle bug which behave like DrawLine
					if( penWidth % 2 > 0 )
						rect.Size -= new Size( 1, 1 );

					rect.Inflate( - penWidth / 2, - penWidth / 2 );

					using( GraphicsPath path = GetRoundedLinePath( rect, round ) )
					{
						ItemLine annotationPen = box.Border;
						using( Pen pen = new Pen( annotationPen.Color, penWidth ) )
						{
							pen.DashStyle = box.Border.DashStyle;
							graphics.DrawPath( pen, path );
						}
					}
				}
			}
		}

		protected override bool InternalIncludes( Point point, AnnotationItem item, bool selected )
		{
			BoxAnnotation box = (BoxAnnotation)item;

			Rectangle bounds = Transformer.RoundRectangle( box.Bounds );
			Size round;
			bool ellipse, filling, isRounded;
			Color fillColor;
			int penWidth;

			bool result = false;

			// Here the needLine output lands in filling, so it is true only when a visible border
			// actually fits inside the box.
			PrepareBoxData( box, out round, out ellipse, out fillColor, out filling, out isRounded, out penWidth );

			// A box with transparent fill and no drawn border has no hit area, and then the
			// selection check below is skipped too.
			if( fillColor.A > 0 || filling )
			{
				using( GraphicsPath path = new GraphicsPath() )
				{
					// Filling hit-testing
					if( fillColor.A > 0 )
					{
						// Extrude to make alpha channel concealed outside the legal border
						Rectangle filler = bounds;
						// The hit area is grown by FocusDistance on every side, so clicks just
						// outside the painted edge still select the item.
						filler.Inflate( AnnotationEnvironment.FocusDistance, AnnotationEnvironment.FocusDistance );

						// The rectangle test runs before the ellipse test, so a shape flagged as
						// an ellipse but with a zero radius is tested as a rectangle.
						if( !isRounded )
							result = filler.Contains( point );
						else if( ellipse )
						{
							path.AddEllipse( filler );
							result = path.IsVisible( point );
						}
						else
						{
							using( GraphicsPath fillpath = GetRoundedFillPath( filler, round ) )
								result = fillpath.IsVisible( point );
						}
					}

						// Line hit-testing
					else
					{
						// Outer border
						Rectangle outer = bounds;

						// Fail if outside the inflated rectangle
						if( !isRounded )
						{
							outer.Inflate( AnnotationEnvironment.FocusDistance, AnnotationEnvironment.FocusDistance );
							if( outer.Contains( point ) )
							{
								// This shrinks the outer rectangle to the inner edge of the band.
								// With pen 2 and distance d, the outer rectangle is bounds grown
								// by d, and the inner one is bounds shrunk by d+2. A point hits
								// only between the two.
								outer.Inflate( - penWidth - 2 * AnnotationEnvironment.FocusDistance,
									- penWidth - 2 * AnnotationEnvironment.FocusDistance );
								result = !outer.Contains( point );
							}
						}
						else
						{
							// Make outer border path
							outer.Inflate( AnnotationEnvironment.FocusDistance, AnnotationEnvironment.FocusDistance );
							if( ellipse )
								path.AddEllipse( outer );
							else
							{
								using( GraphicsPath outerpath = GetRoundedLinePath( outer, round ) )
									path.AddPath( outerpath, false );
							}

							// Make inner border path
							outer.Inflate( - 2 * AnnotationEnvironment.FocusDistance - penWidth,
								- 2 * AnnotationEnvironment.FocusDistance - penWidth );
							if( ellipse )
								path.AddEllipse( outer );
							else
							{
								using( GraphicsPath innerpath = GetRoundedLinePath( outer, round ) )
									path.AddPath( innerpath, false );
							}

							// Both outlines sit in one path, and GraphicsPath uses the alternate
							// fill mode by default, so IsVisible is true only in the ring between
							// them.
							result = path.IsVisible( point );
						}
					}
					// For a selected item, a miss on the shape falls back to SelectionIncludes, so
					// points on the selection decorations also count as hits.
					if( selected && result == false )
						result = SelectionIncludes( point, box );
				}
			}
			return result;
		}

		/// <summary>
		/// This traces the outline clockwise from the top edge, using arcs whose boxes are twice
		/// the radii. The right and bottom arcs are pulled in by one pixel. For example, with rect
		/// 0,0,100,50 and round 10,5, the top-right arc box is at 79,0 with size 20x10.
		/// </summary>
		protected virtual GraphicsPath GetRoundedFillPath( Rectangle rect, Size round )
		{
			GraphicsPath path = new GraphicsPath();
			path.AddLine( rect.Left + round.Width, rect.Top, rect.Left + rect.Width - round.Width, rect.Top );
			path.AddArc( rect.Left + rect.Width - round.Width * 2 - 1, rect.Top, round.Width * 2, round.Height * 2, 270, 90 );
			path.AddLine( rect.Left + rect.Width, rect.Top + round.Height, rect.Left + rect.Width,
				rect.Top + rect.Height - round.Height );
			path.AddArc( rect.Left + rect.Width - round.Width * 2 - 1, rect.Top + rect.Height - round.Height * 2 - 1,
				round.Width * 2, round.Height * 2, 0, 90 );
			path.AddLine( rect.Left + rect.Width - round.Width, rect.Top + rect.Height, rect.Left + round.Width,
				rect.Top + rect.Height );
			path.AddArc( rect.Left, rect.Top + rect.Height - round.Height * 2 - 1, round.Width * 2, round.Height * 2, 90, 90 );
			path.AddLine( rect.Left, rect.Top + rect.Height - round.Height, rect.Left, rect.Top + round.Height );
			path.AddArc( rect.Left, rect.Top, round.Width * 2, round.Height * 2, 180, 90 );
			path.CloseFigure();
			return path;
		}

		/// <summary>
		/// This builds the same clockwise outline as GetRoundedFillPath, but without the one-pixel
		/// pull-in on the right and bottom arcs.
		/// </summary>
		protected virtual GraphicsPath GetRoundedLinePath( Rectangle rect, Size round )
		{
			GraphicsPath path = new GraphicsPath();
			path.AddLine( rect.Left + round.Width, rect.Top, rect.Left + rect.Width - round.Width, rect.Top );
			path.AddArc( rect.Left + rect.Width - round.Width * 2, rect.Top, round.Width * 2, round.Height * 2, 270, 90 );
			path.AddLine( rect.Left + rect.Width, rect.Top + round.Height, rect.Left + rect.Width,
				rect.Top + rect.Height - round.Height );
			path.AddArc( rect.Left + rect.Width - round.Width * 2, rect.Top + rect.Height - round.Height * 2,
				round.Width * 2, round.Height * 2, 0, 90 );
			path.AddLine( rect.Left + rect.Width - round.Width, rect.Top + rect.Height, rect.Left + round.Width,
				rect.Top + rect.Height );
			path.AddArc( rect.Left, rect.Top + rect.Height - round.Height * 2, round.Width * 2, round.Height * 2, 90, 90 );
			path.AddLine( rect.Left, rect.Top + rect.Height - round.Height, rect.Left, rect.Top + round.Height );
			path.AddArc( rect.Left, rect.Top, round.Width * 2, round.Height * 2, 180, 90 );
			path.CloseFigure();
			return path;
		}

		protected virtual void PrepareBoxData( BoxAnnotation box, out Size round, out bool isEllipse, out Color fillColor,
			out bool needLine, out bool rounded, out int penWidth )
		{
			Rectangle bounds = Transformer.RoundRectangle( box.Bounds );

			// The radii are fractions of the box size. For example, Rounded.Width 0.1 on a
			// 200-pixel-wide box gives a 20-pixel horizontal radius.
			round = new Size( Transformer.Round( box.Rounded.Width * bounds.Width ),
				Transformer.Round( box.Rounded.Height * bounds.Height ) );

			// Because && binds tighter than ||, this is an ellipse when both fractions are exactly
			// 0.5, or when the radii span the whole box on both axes (round*2+1 at least the
			// size).
			isEllipse = box.Rounded.Width == 0.5f && box.Rounded.Height == 0.5f || round.Width * 2 + 1 >= bounds.Width &&
				round.Height * 2 + 1 >= bounds.Height;
			penWidth = 0;

			needLine = box.Border.Visible;
			fillColor = box.BackColor;

			if( needLine )
			{
				penWidth = Transformer.Round( box.Border.Width );
				penWidth = Math.Max( 1, penWidth );

				// The border is kept only if twice the pen width is smaller than both sides. If
				// not, the border color becomes the fill color, so a tiny box draws solid in the
				// border color.
				needLine = penWidth * 2 < bounds.Width && penWidth * 2 < bounds.Height;

				if( !needLine )
				{
					fillColor = box.Border.Color;
				}
			}

			if( needLine )
			{
				// The radii are cut by half the pen width, so the corners match the stroke laid on
				// the inset rectangle. Cutting a radius to zero or below turns rounding off below.
				round = round - new Size( Transformer.Round( penWidth / 2.0f ), Transformer.Round( penWidth / 2.0f ) );
			}

			rounded = round.Height > 0 && round.Width > 0;
		}
	}
}
