/*
 * Specializes image annotation handling for popups. The control's tooltip mirrors the popup text:
 * it is set in the constructor and refreshed whenever the text setter reports a change. The text
 * editor opens after creation and on a left double-click with no modifier keys, and edits are
 * written back through the Text setter. When the popup is shown with transform options, resize
 * results are shifted so the on-screen edges that are not being dragged stay where they were.
 */
namespace ZaldeRix.Annotation.Visualization {
    using System;
    using System.Drawing;
    using System.Security;
    using System.Windows.Forms;

    using ZaldeRix.Annotation.Controls;
    using ZaldeRix.PixCore;

    internal class PopupVisualizer : ImageVisualizer {
        public PopupVisualizer(AnnotationControl control) : base(control) {
            PopupAnnotation pa = (PopupAnnotation)control.Item;
            Control.ToolTip = pa.Text.Text;
        }

        public override void OnItemChanged(object sender, ChangeEventArgs e) {
            // Only changes made through the Text setter refresh the tooltip; every change still
            // reaches the base handler.
            if (e.Sender is PopupAnnotation && e.Method == "set_Text") {
                PopupAnnotation pa = (PopupAnnotation)e.Item;
                Control.ToolTip = pa.Text.Text;
            }
            base.OnItemChanged(sender, e);
        }

        public override void FocusAfterCreate(AnnotationHost.HostModeType hostMode) {
            ShowEditor(((PopupAnnotation)Control.Item).Text.Text);
        }

        public override void OnMouseDoubleClick(MouseEventArgs e) {
            if (e.Button == MouseButtons.Left && System.Windows.Forms.Control.ModifierKeys == Keys.None) {
                ShowEditor(((PopupAnnotation)Control.Item).Text.Text);
            }
        }

        protected override void TextBoxTextChanged(object sender, EventArgs e) {
            PopupAnnotation popup = (PopupAnnotation)Control.Item;
            ItemText text = popup.Text;
            // The edited text goes back through the Text setter; if that raises SecurityException,
            // the box becomes read-only and shows the stored text again.
            text.Text = ((TextBox)sender).Text;

            try {
                popup.Text = text;
            }
            catch (SecurityException) {
                ((TextBox)sender).ReadOnly = true;
                ((TextBox)sender).Text = ((PopupAnnotation)Control.Item).Text.Text;
            }
        }

        protected override RectangleF GetBoundsOnResizeBoxMoved(AnchorStyles anchor, PointF offset, TransformOptions options, bool correctProporion) {
            // The visible bounds are read before the base computes the new bounds, so they hold
            // the position from before the drag.
            RectangleF visItemBounds = Control.TransformedItem.Bounds;
            RectangleF newBounds = base.GetBoundsOnResizeBoxMoved(anchor, offset, options, correctProporion);
            if (options == TransformOptions.None) {
                return newBounds;
            }
            AnnotationTransform transform = Control.DrawingTransform;
            Transformer.ApplyOptions(ref transform, options, newBounds);
            RectangleF tbounds = Transformer.TransformRectangle(newBounds, transform);

            // Each flag is true for an edge that is NOT being dragged. When neither horizontal
            // edge is dragged, left wins; dragging the bottom-right handle pins the on-screen left
            // and top edges.
            bool left = (anchor & AnchorStyles.Left) != AnchorStyles.Left;
            bool right = (anchor & AnchorStyles.Right) != AnchorStyles.Right;
            bool top = (anchor & AnchorStyles.Top) != AnchorStyles.Top;
            bool bottom = (anchor & AnchorStyles.Bottom) != AnchorStyles.Bottom;

            PointF corrOffset = new PointF(0, 0);

            if (left) {
                corrOffset.X = visItemBounds.X - tbounds.X;
            } else {
                if (right) {
                    corrOffset.X = visItemBounds.Right - tbounds.Right;
                }
            }
            if (top) {
                corrOffset.Y = visItemBounds.Y - tbounds.Y;
            } else {
                if (bottom) {
                    corrOffset.Y = visItemBounds.Bottom - tbounds.Bottom;
                }
            }

            // The correction is measured on screen, so it is converted into item space before it
            // moves the bounds.
            corrOffset = Transformation.RotateOffset(corrOffset, Control.ReverseTransform.Orientation);
            corrOffset = Transformation.ScalePoint(corrOffset, Control.ReverseTransform.Scale);

            newBounds.Offset(corrOffset);

            return newBounds;
        }
    }
}
