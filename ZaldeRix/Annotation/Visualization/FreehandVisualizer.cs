/*
 * Draws, hit-tests and interactively creates a freehand polyline annotation with optional arrow
 * tips at both ends of an open line. PrepareLineData rounds the item's points into a pixel array
 * and a pen width. InternalDrawItem and InternalIncludes both start from that array: they fill or
 * test the closed background, then the stroke, then the head and tail tips. DrawTip and
 * TipIncludes share the same wing geometry. Creation runs through the mouse handlers: mouse-down
 * enters CreationMode and seeds the first point, each move appends the cursor position, and
 * DoCreationEnd clears the flag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Windows.Forms;
using ZaldeRix.Annotation.Visualization;
using ZaldeRix.Annotation.Controls;

namespace ZaldeRix.Annotation.Visualization
{
    /// <summary>
    /// Visualizes the freehand
    /// </summary>
    internal class FreehandVisualizer : AnnotationVisualizer
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FreehandVisualizer"/> class.
        /// </summary>
        public FreehandVisualizer( AnnotationControl control )
            : base( control )
        {
        }

        #endregion

        #region Implementation of AnnotationVisualizer

        /// <summary>
        /// Enlarges the bounding box of a video-annotation item to provide correct
        /// drop off shadow.
        /// </summary>
        /// <param name="item">The affected item</param>
        /// <returns>Value that specifies number of pixels to increase/decrease
        /// every border of video-annotation item bounding box. Positive value contract
        /// bounding box</returns>
        protected override Margins ItemExtend( AnnotationItem item )
        {
            // The item must be a PolylineAnnotation; any other type throws InvalidCastException
            // here and in the other overrides that cast the same way.
            PolylineAnnotation PolylineAnnotation = (PolylineAnnotation) item;

            Margins BaseMargins = base.ItemExtend( item );

            // The margin is half the rounded stroke width plus one pixel of slack. For example, a
            // width of 6 gives 6 / 2 + 1 = 4.
            int iLineWidth = Transformer.Round( Transformer.Round( PolylineAnnotation.Line.Width ) / 2f + 1 );
            // Tips are only drawn on open lines, so only open lines can widen the margin beyond
            // the stroke.
            if ( !PolylineAnnotation.Points.Closed )
            {
                // take the lines's arrows into consideration
                if ( IsTipVisible( PolylineAnnotation.HeadTip ) )
                    iLineWidth = Math.Max( iLineWidth, TipMargin( PolylineAnnotation.HeadTip ) );
                // The larger of the stroke margin and each visible tip's margin wins, so a long
                // arrow extends the box further than a thin line does.
                if ( IsTipVisible( PolylineAnnotation.TailTip ) )
                    iLineWidth = Math.Max( iLineWidth, TipMargin( PolylineAnnotation.TailTip ) );
            } // if

            // The same amount is added on every side, because a tip or stroke can point in any
            // direction.
            BaseMargins.Bottom += iLineWidth;
            BaseMargins.Top += iLineWidth;
            BaseMargins.Right += iLineWidth;
            BaseMargins.Left += iLineWidth;
            return BaseMargins;
        }

        /// <summary>
        /// Returns <b>true</b> if the tip is visible (can be seen).
        /// </summary>
        private static bool IsTipVisible( ItemArrowTip tip )
        {
            // && binds tighter than ||, so a tip counts as visible when its frame is
            // non-transparent, or when it is closed and its fill is non-transparent. An open tip
            // is therefore visible only if its frame colour has alpha above zero.
            if ( tip.Visible )
                if ( tip.FrameColor.A > 0 || tip.Closed && tip.FillColor.A > 0 )
                    return true;
            return false;
        }

        /// <summary>
        /// Returns number of size pixels the specified tip occupied.
        /// </summary>
        private static int TipMargin( ItemArrowTip tip )
        {
            // With a visible frame, the margin is the tip length plus frame width plus one (length
            // 10, frame 2 gives 13). Without a frame, only length plus one is reserved.
            return tip.FrameColor.A > 0
                       ? Transformer.Round( Math.Max( tip.FrameWidth + 1, tip.Length + tip.FrameWidth + 1 ) )
                       : Transformer.Round( tip.Length + 1 );
        }

        protected override void InternalDrawItem( Graphics graphics, AnnotationItem item, bool usePatternedBrush, Bitmap bitmap )
        {
            PolylineAnnotation PolylineAnnotation = (PolylineAnnotation) item;

            int iPenWidth;
            ItemPoints points = PolylineAnnotation.Points;
            // aPoints holds rounded copies; for a closed line it carries an extra point equal to
            // the first. The source list stays in float coordinates and is used later for tip
            // directions.
            Point[] aPoints = PrepareLineData( PolylineAnnotation, out iPenWidth );

            // A single point, or an empty list, gives nothing to stroke.
            if ( aPoints.Length <= 1 )
                return;

            // draw background first
            {
                // More than two source points are required because a closed array always repeats
                // its first point. With two source points the polygon would have zero area.
                if ( points.Closed && item.BackColor.A > 0 && points.Points.Count > 2 )
                {
                    using ( Brush brush = GetBrush( item.BackColor, usePatternedBrush ) )
                    {
                        // The background is filled before the stroke and tips so that they paint
                        // over it.
                        graphics.FillPolygon( brush, aPoints );
                    }
                }
            }

            if ( PolylineAnnotation.Line.Visible )
            {
                // correct arrows if necessary
                if ( !points.Closed )
                {
                    // For an open line the array length equals the source count, which is at least
                    // two here, so indexing Count - 2 is in range.
                    if ( IsTipVisible( PolylineAnnotation.HeadTip ) )
                    {
                        // need to correct only when close tip' shape is used
                        if ( PolylineAnnotation.HeadTip.Closed )
                            aPoints[ aPoints.Length - 1 ] = CorrectLine( PolylineAnnotation.HeadTip,
                                                                         points.Points[ points.Points.Count - 2 ],
                                                                         points.Points[ points.Points.Count - 1 ] );
                    }

                    if ( IsTipVisible( PolylineAnnotation.TailTip ) )
                    {
                        // need to correct only when close tip' shape is used
                        if ( PolylineAnnotation.TailTip.Closed )
                            aPoints[ 0 ] = CorrectLine( PolylineAnnotation.TailTip,
                                                        points.Points[ 1 ],
                                                        points.Points[ 0 ] );
                    }
                }

                // draw lines
                {
                    ItemLine tline = PolylineAnnotation.Line;
                    // iPenWidth comes from PrepareLineData and is never below 1.
                    using ( Pen pen = new Pen( tline.Color, iPenWidth ) )
                    {
                        pen.DashStyle = PolylineAnnotation.Line.DashStyle;
                        // A bevel join keeps sharp freehand turns from producing long miter
                        // spikes.
                        pen.LineJoin = LineJoin.Bevel;
                        graphics.DrawLines( pen, aPoints );
                    }
                }
            }

            // draw tips
            {
                // Tips are drawn even when the stroke itself is hidden.
                if ( !points.Closed )
                {
                    if ( IsTipVisible( PolylineAnnotation.HeadTip ) )
                    {
                        // The head tip sits on the last point and points along the last segment;
                        // the tail tip below uses the first segment reversed.
                        DrawTip( graphics, PolylineAnnotation.HeadTip,
                                 points.Points[ points.Points.Count - 2 ],
                                 points.Points[ points.Points.Count - 1 ], usePatternedBrush );
                    }

                    if ( IsTipVisible( PolylineAnnotation.TailTip ) )
                    {
                        DrawTip( graphics, PolylineAnnotation.TailTip,
                                 points.Points[ 1 ],
                                 points.Points[ 0 ], usePatternedBrush );
                    }
                }
            }
        }

        /// <summary>
        /// Draws the tip.
        /// </summary>
        protected virtual void DrawTip( Graphics graphics, ItemArrowTip tip, PointF pointFrom, PointF pointTo, bool usePatternedBrush )
        {
            // fAngle is the direction from the tip point back toward the previous point. For
            // example, from (0,0) to (10,0) it is π, pointing left.
            double fAngle = Math.Atan2( pointFrom.Y - pointTo.Y, pointFrom.X - pointTo.X );
            double dAngle = tip.Angle * Math.PI / 180;
            Point ptEnd = Transformer.RoundPoint( pointTo );
            // Each wing is the back direction rotated by ±tip.Angle and scaled by tip.Length. With
            // the example above, a 30° angle and length 10, the wings land near (1,−5) and (1,5).
            Point ptArrow1 = Transformer.RoundPoint(
                pointTo + new SizeF(
                              (float) Math.Cos( fAngle + dAngle ) * tip.Length
                              , (float) Math.Sin( fAngle + dAngle ) * tip.Length
                          ) );
            Point ptArrow2 = Transformer.RoundPoint(
                pointTo + new SizeF(
                              (float) Math.Cos( fAngle - dAngle ) * tip.Length
                              , (float) Math.Sin( fAngle - dAngle ) * tip.Length
                          ) );

            if ( tip.Closed )
            {
                //internal fill
                if ( tip.FillColor.A > 0 )
                {
                    using ( Brush brush = GetBrush( tip.FillColor, usePatternedBrush ) )
                    {
                        // The triangle is wing, tip point, wing, and the first wing is repeated to
                        // close it.
                        graphics.FillPolygon( brush, new[ ] { ptArrow1, ptEnd, ptArrow2, ptArrow1 } );
                    }
                }

                // frame
                if ( tip.FrameColor.A > 0 )
                {
                    using ( Pen pen = new Pen( tip.FrameColor, Transformer.Round( tip.FrameWidth ) ) )
                    {
                        graphics.DrawPolygon( pen, new[ ] { ptArrow1, ptEnd, ptArrow2, ptArrow1 } );
                    }
                }
            }
            else
            {
                // An open tip is a two-stroke V drawn in the frame colour. IsTipVisible only
                // admits open tips whose frame alpha is above zero.
                using ( Pen pen = new Pen( tip.FrameColor, Transformer.Round( tip.FrameWidth ) ) )
                {
                    pen.LineJoin = LineJoin.Bevel;
                    graphics.DrawLines( pen, new[ ] { ptArrow1, ptEnd, ptArrow2 } );
                }
            }
        }

        /// <summary>
        /// Corrects the line length.
        /// </summary>
        protected virtual Point CorrectLine( ItemArrowTip tip, PointF pointFrom, PointF pointTo )
        {
            // set correct coordinates of the end of line to prevent overlapping
            // the coordinates of the end of arrow
            PointF lineDistance = pointFrom - new SizeF( pointTo );
            // arrowLength is how far the wings reach back along the line axis from the tip point.
            // For example, length 10 at 60° gives 5.
            double arrowLength = Math.Cos( tip.Angle * Math.PI / 180 ) * tip.Length;
            // If the segment is shorter than that reach, the line end is pulled all the way back
            // to pointFrom.
            if ( arrowLength * arrowLength > lineDistance.Y * lineDistance.Y + lineDistance.X * lineDistance.X )
                return Transformer.RoundPoint( pointFrom );
            else
            {
                // The scaling keeps the part of the segment not covered by the arrow. For example,
                // from (0,0) to (20,0) with reach 5, the factor is 1 − 5/20 = 0.75.
                double scaling = 1 - ( arrowLength /
                                       Math.Sqrt( lineDistance.Y * lineDistance.Y +
                                                  lineDistance.X * lineDistance.X )
                                     );
                lineDistance.X = (float) ( lineDistance.X * scaling );
                lineDistance.Y = (float) ( lineDistance.Y * scaling );
                // Continuing the example, the offset (−20,0) × 0.75 = (−15,0), so the new end is
                // (0,0) − (−15,0) = (15,0), five pixels short of the tip.
                return Transformer.RoundPoint( pointFrom - new SizeF( lineDistance ) );
            } // if
        }

        /// <summary>
        /// Determines whether the specified checkpoint is found within some tip.
        /// </summary>
        protected virtual bool TipIncludes( Point checkpoint, ItemArrowTip tip, Point point, double angle, GraphicsPath path )
        {
            double dAngle = tip.Angle * Math.PI / 180;
            // Despite its name, ptEnd is one wing here; point itself is the tip. The triangle
            // matches the one DrawTip builds.
            Point ptEnd = Transformer.RoundPoint(
                (PointF) point + new SizeF(
                            (float) Math.Cos( angle + dAngle ) * tip.Length
                            , (float) Math.Sin( angle + dAngle ) * tip.Length
                        ) );
            Point ptArrow2 = Transformer.RoundPoint(
                (PointF) point + new SizeF(
                            (float) Math.Cos( angle - dAngle ) * tip.Length
                            , (float) Math.Sin( angle - dAngle ) * tip.Length
                        ) );

            // The caller's path is reset and reused, so any figure it held is lost.
            // InternalIncludes therefore checks tips only after the background and stroke tests.
            path.Reset();
            path.AddPolygon( new[ ] { ptEnd, point, ptArrow2, ptEnd } );
            if ( path.IsVisible( checkpoint ) )
                return true;

            // search within frame
            using ( Pen pen = new Pen(
                Color.Black, 2 * AnnotationEnvironment.FocusDistance + Transformer.Round( tip.FrameWidth ) ) )
            {
                return path.IsOutlineVisible( checkpoint, pen );
            }
        }

        /// <summary>
        /// Determines whether the specified checkpoint is within the specified item.
        /// </summary>
        /// <param name="point"></param>
        /// <param name="item"></param>
        /// <param name="selected">Specifies whether selected version of item should be actually questioned</param>
        /// <returns></returns>
        protected override bool InternalIncludes( Point point, AnnotationItem item, bool selected )
        {
            PolylineAnnotation PolylineAnnotation = (PolylineAnnotation) item;

            int iPenWidth;
            ItemPoints points = PolylineAnnotation.Points;
            Point[ ] aPoints;

            bool included = false;

            aPoints = PrepareLineData( PolylineAnnotation, out iPenWidth );

            if ( aPoints.Length <= 1 )
                return false;

            // An item with an empty Size is treated as missing, whatever its points are.
            if ( PolylineAnnotation.Size == Size.Empty )
                return false; // there is nothing inside

            using ( GraphicsPath gp = new GraphicsPath() )
            {
                // The path is built from the uncorrected rounded points, so the stroke is
                // hit-tested to the very tip.
                gp.AddLines( aPoints );

                // search within background first
                if ( points.Closed && item.BackColor.A > 0 && points.Points.Count > 2 )
                {
                    // The figure is closed only for the interior test; for an open line, or a
                    // transparent background, the interior does not count.
                    gp.CloseFigure();
                    included = gp.IsVisible( point );
                }

                // search within line next
                if ( PolylineAnnotation.Line.Visible && !included )
                {
                    // The point is tested against the stroke outline grown by the focus distance
                    // on each side (IsOutlineVisible; libgdiplus has no Widen).
                    using ( Pen pen = new Pen( PolylineAnnotation.Line.Color,
                        iPenWidth + 2 * AnnotationEnvironment.FocusDistance ) )
                    {
                        // The background result is kept if true; otherwise the stroke test
                        // decides.
                        included = gp.IsOutlineVisible( point, pen );
                    }
                }

                // investigate tips next
                if ( aPoints.Length > 1 )
                {
                    // lower end tip
                    if ( !included && IsTipVisible( PolylineAnnotation.HeadTip ) )
                    {
                        // lineVector points from the last point back toward the previous one,
                        // matching the back direction DrawTip uses. The tip position passed on is
                        // the rounded endpoint from aPoints.
                        PointF pointFrom = points.Points[ points.Points.Count - 2 ];
                        PointF pointTo = points.Points[ points.Points.Count - 1 ];
                        PointF lineVector = pointFrom - new SizeF( pointTo );
                        included = TipIncludes( point, PolylineAnnotation.HeadTip,
                                     aPoints[ aPoints.Length - 1 ], Math.Atan2( lineVector.Y, lineVector.X )
                            , gp );
                    }

                    // upper end tip
                    if ( !included && IsTipVisible( PolylineAnnotation.TailTip ) )
                    {
                        // The tail tip uses the first segment reversed: from point 1 back toward
                        // point 0.
                        PointF pointFrom = points.Points[ 1 ];
                        PointF pointTo = points.Points[ 0 ];
                        PointF lineVector = pointFrom - new SizeF( pointTo );
                        included = TipIncludes( point, PolylineAnnotation.TailTip,
                                     aPoints[ 0 ], Math.Atan2( lineVector.Y, lineVector.X )
                            , gp );
                    }
                }

                // search within black box now
                if ( selected && !included )
                {
                    // For a selected item, a point that misses the shape is still accepted if it
                    // falls within the selection frame drawn around it.
                    included = SelectionIncludes( point, item );
                }
            }
            return included;
        }

        /// <summary>
        /// Converts the points of the line to integer coordinates to prepare them for drawing
        /// </summary>
        /// <param name="line"></param>
        /// <param name="penWidth"></param>
        protected virtual Point[ ] PrepareLineData( PolylineAnnotation line, out int penWidth )
        {
            penWidth = Transformer.Round( line.Line.Width );
            // The pen width is raised to at least 1 so that a zero or tiny width still draws a
            // hairline.
            penWidth = Math.Max( 1, penWidth );

            // round points
            IList<PointF> srcPoints = line.Points.Points;
            // insert another point to close the figure if necessary
            Point[ ] points = new Point[ srcPoints.Count + ( line.Points.Closed ? 1 : 0 ) ];
            for ( int i = 0; i < srcPoints.Count; i++ )
            {
                // Each coordinate is rounded separately through Transformer.Round.
                points[ i ] = new Point( Transformer.Round( srcPoints[ i ].X ), Transformer.Round( srcPoints[ i ].Y ) );
            }

            // The array is one longer only for closed lines. For example, 3 closed points give 4
            // entries, with the last equal to the first.
            if ( srcPoints.Count < points.Length )
                points[ srcPoints.Count ] = points[ 0 ];

            return points;
        }

        #endregion

        #region Implementation of item creation
        internal override bool DoCreationMouseDown( MouseEventArgs pe )
        {
            if ( pe.Button == MouseButtons.Left )
            {
                if ( !CreationMode )
                {
                    PolylineAnnotation line = (PolylineAnnotation) Control.Item;
                    ItemPoints points = line.Points;
                    // The first left press starts creation and discards any existing points.
                    CreationMode = true;
                    points.Points.Clear();
                    // The mouse location is mapped back through the reverse transform, so points
                    // are stored in item coordinates rather than screen coordinates.
                    points.Points.Add( Transformer.TransformPoint( pe.Location, Control.ReverseTransform ) );
                    // The same collection is written back through the Points setter after each
                    // edit.
                    line.Points = points;
                }
            }
            else
                if ( pe.Button == MouseButtons.Right )
                    return true;
                else
                    if ( !CreationMode )
                        return true;
            // Any non-left button returns true when it is the right button, or when no creation is
            // in progress; otherwise the result is false.
            return false;
        }

        internal override bool DoCreationMouseUp( MouseEventArgs pe )
        {
            if ( !CreationMode )
                return true;
            if ( pe.Button == MouseButtons.Left )
            {
                // On release, the final mouse position is recorded as the last point before
                // returning true.
                DoCreationMouseMove( pe );
                return true;
            }
            return false;
        }

        internal override bool DoCreationMouseMove( MouseEventArgs pe )
        {
            if ( !CreationMode )
                return true;

            PolylineAnnotation line = (PolylineAnnotation) Control.Item;
            ItemPoints points = line.Points;
            PointF point = Transformer.TransformPoint( pe.Location, Control.ReverseTransform );
            // A point equal to the last one is skipped, so a mouse that stays still adds no
            // duplicates. This relies on mouse-down having seeded at least one point.
            if ( points.Points[ points.Points.Count - 1 ] != point )
                points.Points.Add( point );
            line.Points = points;
            return false;
        }

        internal override void DoCreationEnd()
        {
            // Only the flag is cleared; the collected points remain on the item.
            CreationMode = false;
        }
        #endregion
    }
}
