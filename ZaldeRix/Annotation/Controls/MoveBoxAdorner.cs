/*
 * Covers an annotation control with a transparent, full-size drag surface and can draw a padded
 * border around it. The constructor creates that surface as the adorner's visual child. Its drags
 * are relayed unchanged through OnResizeBoxMoved, and its double-clicks go to the control's own
 * double-click handling. HandleThumbMove shifts the control by a drag delta and writes the new
 * bounds back into the annotation item in item coordinates. EnforceSize, shared with subclasses,
 * gives the control concrete Width and Height values before any size arithmetic.
 */
namespace ZaldeRix.Annotation.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Automation.Provider;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Forms;

    using Point = System.Windows.Point;
    using Shapes = System.Windows.Shapes;
    using Cursors = System.Windows.Input.Cursors;

    /// <summary>
    /// The Move thumb adorner.
    /// </summary>
    public class MoveBoxAdorner : Adorner
    {
        #region Static Fields

        #endregion

        #region Constructors

        static MoveBoxAdorner()
        {
            // This is the default handle diameter. It is read when handle templates are built, so
            // a change affects only adorners created afterwards.
            ThumbSize = 8;
        }
        #endregion

        #region Public Properties

        public static double ThumbSize { get; set; }
        #endregion

        public event EventHandler<DragDeltaEventArgs> OnResizeBoxMoved;

        public MoveBoxAdorner(FrameworkElement adornedElement, bool isHitTestVisible = true)
            : base(adornedElement)
        {
            IsClipEnabled = true;

            this.VisualChildren = new VisualCollection(this);

                ControlTemplate template = new ControlTemplate(typeof(Thumb));

                FrameworkElementFactory circle = new FrameworkElementFactory(typeof(Shapes.Ellipse));
                circle.SetValue(HeightProperty, ThumbSize);
                circle.SetValue(WidthProperty, ThumbSize);
                circle.SetValue(Shapes.Ellipse.StrokeProperty, System.Windows.Media.Brushes.Black);
                circle.SetValue(Shapes.Ellipse.StrokeThicknessProperty, 1.0);
                circle.SetValue(Shapes.Ellipse.FillProperty, System.Windows.Media.Brushes.White);

                template.VisualTree = circle;

            // The thumb is invisible but can be hit-tested unless isHitTestVisible is false.
            // ArrangeOverride sizes it to cover the element, so a press anywhere on the control
            // starts a drag.
            this.MoveThumb = new WpfResizeBox(
                AnchorStyles.None,
                Cursors.SizeAll,
                adornedElement.Width,
                adornedElement.Height)
            {
                Opacity = 0, IsHitTestVisible = isHitTestVisible
            };
            // This handler expects the adorned element to be a WpfAnnotationControl; the direct
            // cast throws for any other element type.
            this.MoveThumb.MouseDoubleClick +=
                delegate(object sender, MouseButtonEventArgs e)
                    {
                        var control = (WpfAnnotationControl)this.AdornedElement;
                        control.DoOnMouseDoubleClick(e);
                    };
            // Drag deltas are not applied here; they are only relayed through OnResizeBoxMoved.
            this.MoveThumb.DragDelta += ThumbOnDragDelta;

            // add the thumbs to the visual children to be rendered/arranged
            this.VisualChildren.Add(this.MoveThumb);
        }

        #region LayerProperties

        public double Padding
        {
            get
            {
                return this._padding;
            }

            set
            {
                // The setters skip invalidation when the value is unchanged. Each real change
                // requests a repaint because OnRender reads these values.
                if (!this._padding.Equals(value))
                {
                    this._padding = value;
                    InvalidateVisual();
                }
            }
        }

        public Brush BorderBrush
        {
            get
            {
                return this._borderBrush;
            }

            set
            {
                // While the stored brush is null, every assignment counts as a change, even
                // assigning null again.
                if (this._borderBrush == null || !this._borderBrush.Equals(value))
                {
                    this._borderBrush = value;
                    InvalidateVisual();
                }
            }
        }

        public double BorderWidth
        {
            get
            {
                return this._borderWidth;
            }

            set
            {
                if (!this._borderWidth.Equals(value))
                {
                    this._borderWidth = value;
                    InvalidateVisual();
                }
            }
        }

        public DashStyle BorderStyle
        {
            get
            {
                return this._borderStyle;
            }

            set
            {
                if (this._borderStyle == null || !this._borderStyle.Equals(value))
                {
                    this._borderStyle = value;
                    InvalidateVisual();
                }
            }
        }
        #endregion

        /// <summary>
        /// The _padding.
        /// </summary>
        private double _padding;

        /// <summary>
        /// The _border brush.
        /// </summary>
        private Brush _borderBrush;

        /// <summary>
        /// The _border width.
        /// </summary>
        private double _borderWidth;

        /// <summary>
        /// The _border style.
        /// </summary>
        private DashStyle _borderStyle;

        /// <summary>
        /// The _visual children.
        /// </summary>
        protected readonly VisualCollection VisualChildren;

        /// <summary>
        /// the Move thumb.
        /// </summary>
        protected readonly WpfResizeBox MoveThumb;

        #region Protected Property

        /// <summary>
        ///     Gets the number of visual child elements within this element.
        /// </summary>
        protected override int VisualChildrenCount
        {
            // This count and GetVisualChild both read VisualChildren, which is how WPF finds the
            // thumb to render and hit-test.
            get
            {
                return this.VisualChildren.Count;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// A thumb with an anchor other than None does not move the control, but it still refreshes
        /// the item's bounds.
        /// </summary>
        internal virtual void HandleThumbMove(object sender, DragDeltaEventArgs e)
        {
            WpfAnnotationControl adornedElement = this.AdornedElement as WpfAnnotationControl;
            WpfResizeBox mvThumb = sender as WpfResizeBox;

            if (adornedElement == null || mvThumb == null)
            {
                return;
            }

            this.EnforceSize(adornedElement);

            if (mvThumb.Anchor == AnchorStyles.None)
            {
                adornedElement.Location += new Vector(e.HorizontalChange, e.VerticalChange);
            }

            // The control's bounds are mapped through ReverseTransform into the item's coordinate
            // space and stored on the item, so the model stays in step with the moved control.
            adornedElement.Item.Bounds = ColorHelper.ToRectangleF(WpfTransformer.TransformRectangle(adornedElement.Bounds, adornedElement.ReverseTransform));
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Only CanvasChild elements get a border, since their Bounds supply the size.
            CanvasChild canvasChild = this.AdornedElement as CanvasChild;
            if (canvasChild == null)
            {
                return;
            }

            // For example, a 100 by 50 element with Padding 4 gives a rectangle at (-4,-4) sized
            // 108 by 58. Inflating by -2 turns it into a rectangle at (-2,-2) sized 104 by 54.
            Rect adornerRect = new Rect(-this.Padding, -this.Padding, canvasChild.Bounds.Width + this.Padding * 2, canvasChild.Bounds.Height + this.Padding * 2);
            Pen renderPen = new Pen(this.BorderBrush, this.BorderWidth) { DashStyle = this.BorderStyle };
            adornerRect.Inflate(-2, -2);

            drawingContext.DrawRectangle(null, renderPen, adornerRect);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double desiredWidth = this.DesiredSize.Width;
            double desiredHeight = this.DesiredSize.Height;

            // arrange the main thumb to meet size of element
            MoveThumb.Width = desiredWidth;
            MoveThumb.Height = desiredHeight;
            // The thumb takes the adorner's desired size and sits at the adorned element's origin,
            // so it covers the element's area.
            MoveThumb.Arrange(new Rect(0, 0, desiredWidth, desiredHeight));

            return finalSize;
        }

        // Provide a required override for the GetVisualChild method.
        protected override Visual GetVisualChild(int index)
        {
            // The index covers VisualChildren only, in insertion order.
            return this.VisualChildren[index];
        }

        protected void EnforceSize(FrameworkElement adornedElement)
        {
            // Double.Equals treats NaN as equal to NaN, unlike ==, so this check finds an unset
            // Width or Height and replaces it with the measured size.
            if (adornedElement.Width.Equals(Double.NaN))
            {
                adornedElement.Width = adornedElement.DesiredSize.Width;
            }

            if (adornedElement.Height.Equals(Double.NaN))
            {
                adornedElement.Height = adornedElement.DesiredSize.Height;
            }

            FrameworkElement parent = adornedElement.Parent as FrameworkElement;
            if (parent != null)
            {
                // The maximum sizes are capped to the parent's current rendered size. Without a
                // FrameworkElement parent they are left as they are.
                adornedElement.MaxHeight = parent.ActualHeight;
                adornedElement.MaxWidth = parent.ActualWidth;
            }
        }

        protected void ThumbOnDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (this.OnResizeBoxMoved != null)
            {
                // The original sender is passed on so listeners can tell which thumb moved.
                this.OnResizeBoxMoved(sender, e);
            }
        }
        #endregion
    }
}
