/*
 * Adds one round drag handle for each point of a polyline annotation and turns handle drags into
 * point moves. The constructor builds the handles, and ArrangeOverride places the i-th handle
 * whose Anchor is None at point i of the transformed item. HandleLineThumbMove resizes and
 * repositions the adorned control around the dragged point. It then passes the point index and the
 * deltas on through OnLineBoxMoved and invalidates arrangement, so the handles follow.
 */
namespace ZaldeRix.Annotation.Controls
{
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Windows;
    using System.Windows.Automation.Provider;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Forms;
    using System.Windows.Input;
    using System.Windows.Media;

    using Point = System.Windows.Point;
    using Size = System.Windows.Size;
    using Cursors = System.Windows.Input.Cursors;

    public class LineResizeBoxAdorner : ResizeBoxAdorner
    {
        #region Constructors

        public LineResizeBoxAdorner(FrameworkElement adornedElement)
            : base(adornedElement)
        {
            InitializeBoxes();
        }

        /// <summary>
        /// Raised only after a handle drag passes the page check; Index is the polyline point
        /// index, not the handle's position in Thumbs.
        /// </summary>
        public event EventHandler<PointDragDeltaEventArgs> OnLineBoxMoved;

        #endregion

        #region Methods

        protected override Size ArrangeOverride(Size finalSize)
        {
            base.ArrangeOverride(finalSize);
            double elementWidth = this.AdornedElement.DesiredSize.Width;
            double elementHeight = this.AdornedElement.DesiredSize.Height;
            double thumbWidth = this.DesiredSize.Width;
            double thumbHeight = this.DesiredSize.Height;
            int i = 0;
            // Handles are matched to points by order, so this enumeration must keep the order in
            // which InitializeBoxes added them.
            foreach (WpfResizeBox lineBox in this.Thumbs.Where(x => x.Anchor == AnchorStyles.None))
            {
                PointF point = ((PolylineAnnotation)((WpfAnnotationControl)this.AdornedElement).TransformedItem).Points.Points[i];
                point.X = point.X - ((WpfAnnotationControl)this.AdornedElement).Location.ToPointF().X;
                point.Y = point.Y - ((WpfAnnotationControl)this.AdornedElement).Location.ToPointF().Y;
                // Point coordinates are first shifted by the control's Location. Each handle's
                // rectangle then starts half the adorned element's desired size left of and above
                // that point, and takes the adorner's desired size.
                lineBox.Arrange(new Rect(point.X - (elementWidth / 2.0), point.Y - (elementHeight / 2.0), thumbWidth, thumbHeight));
                i++;
            }

            return finalSize;
        }

        private void InitializeBoxes()
        {
            var item = ((WpfAnnotationControl)this.AdornedElement).TransformedItem as PolylineAnnotation;
            // Items that are not polylines get no line handles.
            if (item == null)
            {
                return;
            }

                ControlTemplate template = new ControlTemplate(typeof(Thumb));

                FrameworkElementFactory circle = new FrameworkElementFactory(typeof(System.Windows.Shapes.Ellipse));
                circle.SetValue(HeightProperty, ThumbSize);
                circle.SetValue(WidthProperty, ThumbSize);
                circle.SetValue(System.Windows.Shapes.Ellipse.StrokeProperty, System.Windows.Media.Brushes.Black);
                circle.SetValue(System.Windows.Shapes.Ellipse.StrokeThicknessProperty, 1.0);
                circle.SetValue(System.Windows.Shapes.Ellipse.FillProperty, System.Windows.Media.Brushes.White);

                template.VisualTree = circle;

                // This loop creates one handle per point. Every handle shares the same circle
                // template and the same drag handler.
                for (int i = 0; i < item.Points.Points.Count; i++)
                {
                    // generate thumb point
                    var thumb = new WpfResizeBox(AnchorStyles.None, Cursors.SizeNESW, ThumbSize) { Template = template };

                    thumb.DragDelta += this.HandleLineThumbMove;

                    this.Thumbs.Add(thumb);
                    this.VisualChildren.Add(thumb);
                }
        }

        private void HandleLineThumbMove(object sender, DragDeltaEventArgs e)
        {
            WpfAnnotationControl adornedElement = this.AdornedElement as WpfAnnotationControl;
            WpfResizeBox shapeBox = sender as WpfResizeBox;

            if (adornedElement == null || shapeBox == null)
            {
                return;
            }

            this.ViewArea = adornedElement.Bounds;
            this.EnforceSize(adornedElement);
            // The point index is the handle's position in Thumbs minus 8, which matches only while
            // eight thumbs come before the line handles in that list.
            int index = this.Thumbs.IndexOf(shapeBox) - 8;
            PolylineAnnotation line = (PolylineAnnotation)adornedElement.Item;
            PointF currentPoint = line.Points.Points[index];
            // These flags tell whether the dragged point lies on the left, top, right or bottom
            // edge of the polyline's extent. A point on no edge leaves the control's size and
            // position unchanged.
            bool minX = currentPoint.X <= line.Points.Points.Min(point => point.X);
            bool minY = currentPoint.Y <= line.Points.Points.Min(point => point.Y);
            bool maxX = currentPoint.X >= line.Points.Points.Max(point => point.X);
            bool maxY = currentPoint.Y >= line.Points.Points.Max(point => point.Y);
            double attemptedWidth = adornedElement.Width;
            double attemptedHeight = adornedElement.Height;
            double newLeft = Canvas.GetLeft(adornedElement);
            double newTop = Canvas.GetTop(adornedElement);

            if (minX && e.HorizontalChange != 0)
            {
                newLeft += e.HorizontalChange;
                // A leftmost point moves the control's left side. For example, with points at X 0,
                // 50 and 100 and a change of -10, newLeft drops by 10 and the width becomes 100 -
                // 0 + 10 = 110.
                attemptedWidth = line.Points.Points.Max(x => x.X) - line.Points.Points.Min(point => point.X) - e.HorizontalChange;
            }

            if (minY && e.VerticalChange != 0)
            {
                newTop += e.VerticalChange;
                attemptedHeight = line.Points.Points.Max(x => x.Y) - line.Points.Points.Min(point => point.Y) - e.VerticalChange;
            }

            if (maxX && e.HorizontalChange != 0)
            {
                // A rightmost point keeps the left side fixed: the same points dragged by +10 give
                // a width of 110. When a point is both the minimum and the maximum, this later
                // assignment wins.
                attemptedWidth = line.Points.Points.Max(x => x.X) - line.Points.Points.Min(point => point.X) + e.HorizontalChange;
            }

            if (maxY && e.VerticalChange != 0)
            {
                attemptedHeight = line.Points.Points.Max(x => x.Y) - line.Points.Points.Min(point => point.Y) + e.VerticalChange;
            }

            Rect attemptedBounds = new Rect(newLeft, newTop, adornedElement.Width + e.HorizontalChange, adornedElement.Height + e.VerticalChange);
            // The proposed box is built from the current size plus the deltas, and all four of its
            // corners must lie inside the page rectangle at the origin. Otherwise the drag step is
            // dropped without moving anything or raising the event.
            this.ImageArea = new Rect(adornedElement.DrawingTransform.PageSize);

            // enforce the resize to keep it inside the container
            if (!this.ImageArea.Contains(attemptedBounds.TopLeft)
                || !this.ImageArea.Contains(attemptedBounds.TopRight)
                || !this.ImageArea.Contains(attemptedBounds.BottomLeft)
                || !this.ImageArea.Contains(attemptedBounds.BottomRight))
            {
                return;
            }

            adornedElement.Location = new Point(newLeft, newTop);
            adornedElement.Size = new System.Windows.Size(attemptedWidth, attemptedHeight);

            var handler = this.OnLineBoxMoved;
            if (handler != null)
            {
                handler(this, new PointDragDeltaEventArgs(index, e.HorizontalChange, e.VerticalChange));
            }

            // Arrangement is run again so the handles follow the new layout.
            this.InvalidateArrange();
        }
        #endregion
    }
}
