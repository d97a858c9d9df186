/*
 * Places eight ellipse-shaped drag boxes around an annotation control and turns their drags into
 * changes of the control's bounds. HandleThumbMove maps the dragged box's anchor to a position
 * offset and a size offset. MoveBox rejects a result under 5 units wide or high, and refreshes the
 * shared ViewArea and ImageArea. It then clamps the offsets to the page rectangle, using
 * PositionChangePrecalc for pure moves (anchor None) or SizeChangePrecalc for resizes. Finally it
 * writes the new view bounds, and their reverse-transformed image bounds, back to the annotation.
 */
namespace ZaldeRix.Annotation.Controls
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using Annotation.Controls;
	using System;
    using AnchorStyles = System.Windows.Forms.AnchorStyles;

    /// <summary>
    /// An adorner that displays resize boxes in all the four corners of an element.
    /// </summary>
    public class ResizeBoxAdorner : MoveBoxAdorner
    {
        #region Fields

        /// <summary>
        /// The thumbs (resize boxes).
        /// </summary>
        protected readonly List<WpfResizeBox> Thumbs = new List<WpfResizeBox>
                                                           {
                                                               new WpfResizeBox(AnchorStyles.Left | AnchorStyles.Top,
                                                                                Cursors.SizeNWSE,
                                                                                ThumbSize),
                                                               new WpfResizeBox(AnchorStyles.Top, Cursors.SizeNS, ThumbSize),
                                                               new WpfResizeBox(
                                                                   AnchorStyles.Top | AnchorStyles.Right,
                                                                   Cursors.SizeNESW,
                                                                   ThumbSize),
                                                               new WpfResizeBox(
                                                                   AnchorStyles.Left,
                                                                   Cursors.SizeWE,
                                                                   ThumbSize),
                                                               new WpfResizeBox(
                                                                   AnchorStyles.Right,
                                                                   Cursors.SizeWE,
                                                                   ThumbSize),
                                                               new WpfResizeBox(
                                                                   AnchorStyles.Left | AnchorStyles.Bottom,
                                                                   Cursors.SizeNESW,
                                                                   ThumbSize),
                                                               new WpfResizeBox(
                                                                   AnchorStyles.Bottom,
                                                                   Cursors.SizeNS,
                                                                   ThumbSize),
                                                               new WpfResizeBox(
                                                                   AnchorStyles.Right | AnchorStyles.Bottom,
                                                                   Cursors.SizeNWSE,
                                                                   ThumbSize),
                                                           };

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes static members of the <see cref="ResizeBoxAdorner"/> class.
        /// </summary>
        static ResizeBoxAdorner()
        {
            // The static constructor runs before any instance field initializer, so the Thumbs
            // list above is always built with ThumbSize already set to 8.
            ThumbSize = 8;
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="ResizeBoxAdorner"/> class.
        /// </summary>
        /// <param name="adornedElement">
        /// The adorned element.
        /// </param>
        public ResizeBoxAdorner(FrameworkElement adornedElement)
            : base(adornedElement, true)
        {
            // One template is built and assigned to every box: an ellipse with ThumbSize as its
            // diameter, a 1-unit black outline and a white fill. Each Thumb builds its own visual
            // tree from the shared factory.
            ControlTemplate thumbTemplate = new ControlTemplate(typeof(Thumb));
            FrameworkElementFactory ellipse = new FrameworkElementFactory(typeof(Ellipse));
            ellipse.SetValue(HeightProperty, ThumbSize);
            ellipse.SetValue(WidthProperty, ThumbSize);
            ellipse.SetValue(Shape.StrokeProperty, Brushes.Black);
            ellipse.SetValue(Shape.StrokeThicknessProperty, 1D);
            ellipse.SetValue(Shape.FillProperty, Brushes.White);
            thumbTemplate.VisualTree = ellipse;

            // Each box needs the template, the drag handler and membership in VisualChildren.
            // Without that membership it is neither rendered nor hit-tested, so it could not be
            // dragged.
            foreach(WpfResizeBox thumb in this.Thumbs)
            {
                thumb.Template = thumbTemplate;
                thumb.DragDelta += this.ThumbOnDragDelta;
                this.VisualChildren.Add(thumb);
            }
        }
        #endregion

        #region Protected Properties

        /// <summary>
        /// Gets or sets the image area.
        /// </summary>
        protected Rect ImageArea { get; set; }

        /// <summary>
        /// Gets or sets the view area.
        /// </summary>
        protected Rect ViewArea { get; set; }

        #endregion

        #region Methods
        /// <summary>
        /// Position changes with precalculations.
        /// </summary>
        /// <param name="viewArea">The view area.</param>
        /// <param name="imageArea">The image area.</param>
        /// <param name="changeX">The change x.</param>
        /// <param name="changeY">The change y.</param>
        /// <returns>False, if there is no change needed to perform.</returns>
        internal static bool PositionChangePrecalc(
            Rect viewArea,
            Rect imageArea,
            ref double changeX,
            ref double changeY)
        {
            // Rect is a struct, so tmp is an independent copy; viewArea keeps the original edges
            // as the reference for every clamp below.
            Rect tmp = viewArea;

            // Moving right: if the shifted right edge passes the image's right edge, the move is
            // cut to the room left. Example: view 10..30, image right 100, changeX 80 gives tmp
            // right 110, so changeX becomes 70.
            if (changeX > 0)
            {
                tmp.X += changeX;
                if (imageArea.Right < tmp.Right)
                {
                    changeX = imageArea.Right - viewArea.Right;
                }

                // Keeps the shifted left edge at least 5 units short of the old right edge.
                // Example: view 10..30, changeX 28 gives 30 - 38 < 5, so changeX becomes 20 - 5 =
                // 15.
                if (viewArea.Right - tmp.X < 5)
                {
                    changeX = viewArea.Right - viewArea.Left - 5;
                }
            }
            else if (changeX < 0)
            {
                // Moving left: the move is cut at the image's left edge. Example: view 10..30,
                // image left 0, changeX -15 puts tmp at -5, so changeX becomes -10.
                tmp.X += changeX;
                if (imageArea.Left > tmp.Left)
                {
                    changeX = imageArea.Left - viewArea.Left;
                }

                // If the shifted right edge would fall below 5, the move is set so that the right
                // edge lands exactly at 5.
                if (tmp.Right < 5)
                {
                    changeX = -(viewArea.Right - 5);
                }
            }

            // The vertical axis follows the same two rules as the horizontal one, using Top and
            // Bottom in place of Left and Right.
            if (changeY > 0)
            {
                tmp.Y += changeY;
                if (imageArea.Bottom < tmp.Bottom)
                {
                    changeY = imageArea.Bottom - viewArea.Bottom;
                }

                if (viewArea.Bottom - tmp.Y < 5)
                {
                    changeY = viewArea.Bottom - viewArea.Top - 5;
                }
            }
            else if (changeY < 0)
            {
                tmp.Y += changeY;
                if (imageArea.Top > tmp.Top)
                {
                    changeY = imageArea.Top - viewArea.Top;
                }

                if (tmp.Bottom < 5)
                {
                    changeY = -(viewArea.Bottom - 5);
                }
            }

            // After clamping, any movement under 0.001 counts as none. If both axes are under that
            // threshold, the method returns false and MoveBox leaves the bounds unchanged.
            double cx = Math.Abs(changeX);
            double cy = Math.Abs(changeY);

            if (cx > 0 && cy > 0)
            {
                if (cx < 0.001 && cy < 0.001)
                {
                    return false;
                }

                // Both axes tiny was rejected above, so at most one axis is zeroed here and the
                // other keeps its real movement.
                if (cx < 0.001)
                {
                    changeX = 0;
                }
                else if (cy < 0.001)
                {
                    changeY = 0;
                }
            }
            else if (cx > 0)
            {
                if (cx < 0.001)
                {
                    return false;
                }
            }
            else if (cy > 0)
            {
                if (cy < 0.001)
                {
                    return false;
                }
            }
            else
            {
                // Neither axis moves at all, including the case where both offsets arrived as
                // zero.
                return false;
            }

            return true;
        }
        /// <summary>
        /// Positions are relative to the adorned element's top-left corner, and the adorner's own
        /// DesiredSize is used as the extent of each box. If the adorned element is not a
        /// CanvasChild, nothing is arranged.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            CanvasChild selection = this.AdornedElement as CanvasChild;
            if (selection == null)
            {
                return finalSize;
            }

            double width = selection.Bounds.Width;
            double height = selection.Bounds.Height;
            double thumbHeight = this.DesiredSize.Height;
            double thumbWidth = this.DesiredSize.Width;

            // Resize boxes.
            foreach(WpfResizeBox thumb in this.Thumbs)
            {
                Rect thumbWindowPos = new Rect();

                // The corner boxes are centred on the corners of Bounds and pushed outward by
                // Padding. Example: width 100, height 50, an 8x8 size and Padding 2 put the
                // top-left box at (-6,-6) and the bottom-right box at (98,48).
                switch(thumb.Anchor)
                {
                    case AnchorStyles.Top
                    | AnchorStyles.Left:
                        thumbWindowPos = new Rect(
                            -thumbWidth / 2 - Padding,
                            -thumbHeight / 2 - Padding,
                            thumbWidth,
                            thumbHeight);
                        break;
                    case AnchorStyles.Top:
                        thumbWindowPos = new Rect(width / 2 - thumbWidth / 2 - Padding,
                                                  -thumbHeight / 2 - Padding,
                                                  thumbWidth,
                                                  thumbHeight);
                        break;
                    case AnchorStyles.Top
                    | AnchorStyles.Right:
                        thumbWindowPos = new Rect(
                            width - thumbWidth / 2 + Padding,
                            -thumbHeight / 2 - Padding,
                            thumbWidth,
                            thumbHeight);
                        break;
                    // The left and right boxes are centred vertically on height / 2 and get no
                    // vertical Padding shift.
                    case AnchorStyles.Left:
                        thumbWindowPos = new Rect(-thumbWidth / 2 - Padding,
                                                  height / 2 - thumbHeight / 2,
                                                  thumbWidth,
                                                  thumbHeight);
                        break;
                    case AnchorStyles.Right:
                        thumbWindowPos = new Rect(
                            width - thumbWidth / 2 + Padding,
                            height / 2 - thumbHeight / 2,
                            thumbWidth,
                            thumbHeight);
                        break;
                    case AnchorStyles.Bottom
                    | AnchorStyles.Left:
                        thumbWindowPos = new Rect(
                            -thumbWidth / 2 - Padding,
                            height - thumbHeight / 2 + Padding,
                            thumbWidth,
                            thumbHeight);
                        break;
                    case AnchorStyles.Bottom:
                        // This box is centred on width / 2 with no horizontal Padding shift; only
                        // its y is pushed down by Padding.
                        thumbWindowPos = new Rect(width / 2 - thumbWidth / 2,
                                                  height - thumbHeight / 2 + Padding,
                                                  thumbWidth,
                                                  thumbHeight);
                        break;
                    case AnchorStyles.Bottom
                    | AnchorStyles.Right:
                        thumbWindowPos = new Rect(
                            width - thumbWidth / 2 + Padding,
                            height - thumbHeight / 2 + Padding,
                            thumbWidth,
                            thumbHeight);
                        break;
                }

                // An anchor matching no case keeps the default empty Rect at the origin; all eight
                // anchors in Thumbs are matched.
                thumb.Arrange(thumbWindowPos);
            }

            // Move area.
            this.MoveThumb.Width = thumbWidth;
            // The move area takes the same size as the boxes and is arranged at the element's
            // origin.
            this.MoveThumb.Height = thumbHeight;
            this.MoveThumb.Arrange(new Rect(0, 0, thumbWidth, thumbHeight));

            return finalSize;
        }

        /// <summary>
        /// Moves the box.
        /// </summary>
        /// <param name="anchor">The anchor.</param>
        /// <param name="changeX">The change x.</param>
        /// <param name="changeY">The change y.</param>
        /// <param name="changeWidth">Width of the change.</param>
        /// <param name="changeHeight">Height of the change.</param>
        private void MoveBox(AnchorStyles anchor, double changeX, double changeY, double changeWidth, double changeHeight)
        {
            // This is a hard cast; HandleThumbMove has already checked the type with an 'as' cast
            // before calling this method.
            WpfAnnotationControl annotation = (WpfAnnotationControl)this.AdornedElement;

            // ViewArea and ImageArea are refreshed on every call, because SizeChangePrecalc reads
            // them instead of taking them as parameters.
            this.ViewArea = annotation.Bounds;
            double newWidth = this.ViewArea.Width + changeWidth;
            double newHeight = this.ViewArea.Height + changeHeight;

            // If width or height will become too small, do nothing.
            if (newWidth < 5 || newHeight < 5)
            {
                return;
            }

            // The page rectangle has its origin at (0,0) and takes the reverse transform's
            // PageSize as its extent.
            this.ImageArea = new Rect(annotation.ReverseTransform.PageSize);

            // A pure move can be vetoed when PositionChangePrecalc finds no real movement, whereas
            // a resize is only clamped and always applied.
            if (anchor == AnchorStyles.None)
            {
                if (!PositionChangePrecalc(this.ViewArea, this.ImageArea, ref changeX, ref changeY))
                {
                    return;
                }
            }
            else
            {
                this.SizeChangePrecalc(anchor, ref changeX, ref changeY, ref changeWidth, ref changeHeight);
            }

            // The final offsets are applied to a copy of the old view bounds. The result is
            // assigned as a whole, so the Bounds setter runs once.
            Rect tmp = this.ViewArea;
            tmp.X += changeX;
            tmp.Y += changeY;
            tmp.Width += changeWidth;
            tmp.Height += changeHeight;
            annotation.Bounds = tmp;

            //// Transform to original image coordinates.
            annotation.Item.Bounds = ColorHelper.ToRectangleF(WpfTransformer.TransformRectangle(annotation.Bounds, annotation.ReverseTransform));
        }

        /// <summary>
        /// Size changes with precalculations.
        /// </summary>
        /// <param name="corner">The corner.</param>
        /// <param name="changeX">The change x.</param>
        /// <param name="changeY">The change y.</param>
        /// <param name="changeWidth">Width of the change.</param>
        /// <param name="changeHeight">Height of the change.</param>
        private void SizeChangePrecalc(
            AnchorStyles corner,
            ref double changeX,
            ref double changeY,
            ref double changeWidth,
            ref double changeHeight)
        {
            // selectionHypo is the view area with the proposed size applied; its X or Y is shifted
            // only when a left or top edge is dragged outward. Only outward drags are clamped
            // here, while shrinking is limited by the 5-unit check in MoveBox.
            Rect selectionHypo = this.ViewArea;
            selectionHypo.Width += changeWidth;
            selectionHypo.Height += changeHeight;

            switch(corner)
            {
                // Dragging a left edge past the image's left edge sets changeX to the distance to
                // it and the width growth to the same amount, so the right edge stays put.
                // Example: view X 10, W 40, changeX -15 puts the left edge at -5, so changeX
                // becomes -10 and changeWidth becomes 10.
                case AnchorStyles.Left
                | AnchorStyles.Top:
                    if (changeX < 0)
                    {
                        selectionHypo.X += changeX;
                        if (ImageArea.Left > selectionHypo.Left)
                        {
                            changeX = this.ImageArea.Left - this.ViewArea.Left;
                            changeWidth = Math.Abs(changeX);
                        }
                    }

                    // The top edge is clamped the same way as the left edge: changeY is cut to
                    // reach the image's top exactly, and the height grows by that amount.
                    if (changeY < 0)
                    {
                        selectionHypo.Y += changeY;
                        if (ImageArea.Top > selectionHypo.Top)
                        {
                            changeY = this.ImageArea.Top - this.ViewArea.Top;
                            changeHeight = Math.Abs(changeY);
                        }
                    }

                    break;
                case AnchorStyles.Left:
                    if (changeX < 0)
                    {
                        selectionHypo.X += changeX;
                        if (ImageArea.Left > selectionHypo.Left)
                        {
                            changeX = this.ImageArea.Left - this.ViewArea.Left;
                            changeWidth = Math.Abs(changeX);
                        }
                    }

                    break;
                // Right edges only grow the width. Example: view 10..50, image right 60,
                // changeWidth 20 gives a right edge of 70, so changeWidth becomes 10.
                case AnchorStyles.Top
                | AnchorStyles.Right:
                    if (ImageArea.Right < selectionHypo.Right)
                    {
                        changeWidth = this.ImageArea.Right - this.ViewArea.Right;
                    }

                    if (changeY < 0)
                    {
                        selectionHypo.Y += changeY;
                        if (ImageArea.Top > selectionHypo.Top)
                        {
                            changeY = this.ImageArea.Top - this.ViewArea.Top;
                            changeHeight = Math.Abs(changeY);
                        }
                    }

                    break;
                case AnchorStyles.Top:
                    if (changeY < 0)
                    {
                        selectionHypo.Y += changeY;
                        if (ImageArea.Top > selectionHypo.Top)
                        {
                            changeY = this.ImageArea.Top - this.ViewArea.Top;
                            changeHeight = Math.Abs(changeY);
                        }
                    }

                    break;
                // This has no direction test: any proposed right edge beyond the image's right
                // edge is pulled back onto it.
                case AnchorStyles.Right:
                    if (this.ImageArea.Right < selectionHypo.Right)
                    {
                        changeWidth = this.ImageArea.Right - this.ViewArea.Right;
                    }

                    break;
                case AnchorStyles.Bottom
                | AnchorStyles.Left:
                    if (changeX < 0)
                    {
                        selectionHypo.X += changeX;
                        if (ImageArea.Left > selectionHypo.Left)
                        {
                            changeX = this.ImageArea.Left - this.ViewArea.Left;
                            changeWidth = Math.Abs(changeX);
                        }
                    }

                    // Bottom edges are limited like right edges: changeHeight is cut so that the
                    // bottom edge meets the image's bottom edge.
                    if (ImageArea.Bottom < selectionHypo.Bottom)
                    {
                        changeHeight = this.ImageArea.Bottom - this.ViewArea.Bottom;
                    }

                    break;
                case AnchorStyles.Bottom:
                    if (ImageArea.Bottom < selectionHypo.Bottom)
                    {
                        changeHeight = this.ImageArea.Bottom - this.ViewArea.Bottom;
                    }

                    break;
                case AnchorStyles.Bottom
                | AnchorStyles.Right:
                    if (ImageArea.Right < selectionHypo.Right)
                    {
                        changeWidth = this.ImageArea.Right - this.ViewArea.Right;
                    }

                    if (ImageArea.Bottom < selectionHypo.Bottom)
                    {
                        changeHeight = this.ImageArea.Bottom - this.ViewArea.Bottom;
                    }

                    break;
            }
        }

        /// <summary>
        /// Handles the thumb move.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        internal override void HandleThumbMove(object sender, DragDeltaEventArgs e)
        {
            // Either cast failing, for an element that is not an annotation control or a sender
            // that is not a WpfResizeBox, ends the drag step with no change.
            WpfAnnotationControl annotationControl = this.AdornedElement as WpfAnnotationControl;
            WpfResizeBox thumb = sender as WpfResizeBox;

            if(annotationControl == null || thumb == null)
            {
                return;
            }


            // EnforceSize is invoked before each move or resize is computed.
            this.EnforceSize(annotationControl);

            // Dragging a left or top edge shifts the origin by the drag and changes the size by
            // its negative, so the opposite edge stays fixed. Right and bottom edges change only
            // the size. Example: a top-left drag of (+3,-4) passes X +3, Y -4, width -3 and height
            // +4.
            switch(thumb.Anchor)
            {
                case AnchorStyles.Left
                | AnchorStyles.Top:
                    this.MoveBox(
                        thumb.Anchor,
                        e.HorizontalChange,
                        e.VerticalChange,
                        -e.HorizontalChange,
                        -e.VerticalChange);
                    break;
                case AnchorStyles.Top:
                    // The top-middle box ignores horizontal drag and moves only the top edge.
                    this.MoveBox(thumb.Anchor, 0, e.VerticalChange, 0, -e.VerticalChange);
                    break;
                case AnchorStyles.Top
                | AnchorStyles.Right:
                    this.MoveBox(
                        thumb.Anchor,
                        0,
                        e.VerticalChange,
                        e.HorizontalChange,
                        -e.VerticalChange);
                    break;
                case AnchorStyles.Left:
                    this.MoveBox(
                        thumb.Anchor,
                        e.HorizontalChange,
                        0,
                        -e.HorizontalChange,
                        0);
                    break;
                case AnchorStyles.Right:
                    // The right-middle box changes only the width; its origin and height stay
                    // fixed.
                    this.MoveBox(thumb.Anchor, 0, 0, e.HorizontalChange, 0);
                    break;
                case AnchorStyles.Bottom
                | AnchorStyles.Left:
                    this.MoveBox(
                        thumb.Anchor,
                        e.HorizontalChange,
                        0,
                        -e.HorizontalChange,
                        e.VerticalChange);
                    break;
                case AnchorStyles.Bottom:
                    // The bottom-middle box changes only the height, from the vertical drag.
                    this.MoveBox(thumb.Anchor, 0, 0, 0, e.VerticalChange);
                    break;
                case AnchorStyles.Bottom
                | AnchorStyles.Right:
                    this.MoveBox(thumb.Anchor, 0, 0, e.HorizontalChange, e.VerticalChange);
                    break;
                // An anchor of None is handled as a pure move: both deltas become position changes
                // with no size change, so MoveBox sends them to PositionChangePrecalc.
                case AnchorStyles.None:
                    this.MoveBox(thumb.Anchor, e.HorizontalChange, e.VerticalChange, 0, 0);
                    break;
            }
        }
        #endregion
    }
}
