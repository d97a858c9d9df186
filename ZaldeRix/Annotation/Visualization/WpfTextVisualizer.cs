/*
 * Draws text annotations in WPF and handles their creation by mouse and their inline editing.
 * Creation runs as a sequence: DoCreationMouseDown enters creation mode and anchors a zero-size
 * box at the press point. DoCreationMouseMove stretches the box to the pointer, DoCreationMouseUp
 * finishes it, and DoCreationEnd clears the state. The saved size and the dragged flag carry
 * information between these calls. InternalDrawItem uses PrepareBorderData to choose between a
 * border line and a solid fill, and then lays out the text with DrawText.
 */
namespace ZaldeRix.Annotation.Visualization
{
    using System;
using System.Security;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    using Controls;

    internal class WpfTextVisualizer : WpfAnnotationVisualizer
    {
        #region Fields

        /// <summary>
        ///  Saved Size value.
        /// </summary>
        private Size _savedSize;
/// <summary>
/// Dragged state.
/// </summary>
        private bool _dragged;

        #endregion

        #region Constructors

        public WpfTextVisualizer(WpfAnnotationControl control)
            : base(control)
        {
            // _savedSize holds the item's size from the press, which is reused if the gesture
            // turns out to be a click. It is empty outside a gesture.
            _savedSize = Size.Empty;
        }

        #endregion

        #region Methods

        public override void FocusAfterCreate(AnnotationHost.HostModeType hostMode)
        {
            // With the inline editor enabled, a new annotation opens the editor on its current
            // text instead of using the base focus behaviour.
            if (UseInlineEditor)
            {
                ShowEditor(((TextAnnotation)Control.Item).Text.Text);
            }
            else
            {
                base.FocusAfterCreate(hostMode);
            }
        }

        public override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            if (UseInlineEditor)
            {
                // Only a double-click with the creation button and no modifier keys opens the
                // editor. Other double-clicks are ignored and are not passed to the base.
                if (e.ChangedButton != CreationMouseButton || Keyboard.Modifiers != ModifierKeys.None)
                {
                    return;
                }

                ShowEditor(((TextAnnotation) Control.Item).Text.Text);
            }
            else
            {
                base.OnMouseDoubleClick(e);
            }
        }

        internal override bool DoCreationMouseDown(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == CreationMouseButton)
            {
                if (!CreationMode)
                {
                    CreationMode = true;
                    // The size is saved before Bounds collapses to zero size at the press point,
                    // so DoCreationMouseUp can restore it.
                    _savedSize = Control.Item.Size.ToSWSize();
                    _dragged = false;
                    Point point = e.GetPosition(Control.Parent as WpfAnnotationHost);
                    CreationStartPoint = point;
                    // Mouse positions are relative to the host, and ReverseTransform maps the
                    // rectangle into the item's own coordinates before it is stored.
                    Control.Item.Bounds = new Rect(point, new Size()).TransformRectangle(Control.ReverseTransform).ToRectangleF();

                    Control.Selected = true;
                }
            }
            else
            {
                if (!CreationMode)
                {
                    return true;
                }
            }

            return false;
        }

        internal override bool DoCreationMouseUp(MouseButtonEventArgs e)
        {
            if (!CreationMode)
            {
                return true;
            }

            if (e.ChangedButton != CreationMouseButton)
            {
                return false;
            }

            // The final pointer position is applied first, so the release point also counts toward
            // the drag test.
            DoCreationMouseMove(e);
            if (!_dragged)
            {
                // A click with no drag larger than 5 by 5 places the item at the press point with
                // its earlier size, instead of leaving a tiny box.
                Rect rr = new Rect(CreationStartPoint, _savedSize);
                Control.Item.Bounds = rr.TransformRectangle(Control.ReverseTransform).ToRectangleF();
            }

            return true;
        }

        internal override bool DoCreationMouseMove(MouseEventArgs e)
        {
            if (!CreationMode)
            {
                return true;
            }

            Point currentPoint = e.GetPosition(Control.Parent as WpfAnnotationHost);
            Rect rect = new Rect(CreationStartPoint, currentPoint - CreationStartPoint);
            if (rect.Width < 0)
            {
                rect.X = rect.Right;
                rect.Width = -rect.Width;
            }

            if (rect.Height < 0)
            {
                rect.Y = rect.Bottom;
                rect.Height = -rect.Height;
            }

            // Because of the |=, _dragged stays true once both sides have exceeded 5 units, even
            // if the pointer later moves back toward the start. For example, a start of (100,100)
            // and a pointer at (104,120) give a width of 4 and a height of 20, which is not yet a
            // drag.
            _dragged |= (rect.Width > 5 && rect.Height > 5);
            Control.Item.Bounds = rect.TransformRectangle(Control.ReverseTransform).ToRectangleF();

            return false;
        }

        internal override void DoCreationEnd()
        {
            CreationMode = false;
            _savedSize = Size.Empty;
        }

        protected override void TextBoxTextChanged(object sender, System.EventArgs e)
        {
            var textAnnotation = (TextAnnotation)Control.Item;
            ItemText text = textAnnotation.Text;
            // The edited ItemText is assigned back through the Text property, so the annotation's
            // setter runs on every text change.
            text.Text = ((TextBox)sender).Text;
            try
            {
                // If that assignment throws SecurityException, the box becomes read-only and its
                // text is reset to the annotation's stored text, so the edit is refused.
                textAnnotation.Text = text;
            }
            catch (SecurityException)
            {
                ((TextBox)sender).IsReadOnly = true;
                ((TextBox)sender).Text = textAnnotation.Text.Text;
            }
        }

        protected override void InternalDrawItem(DrawingContext context, AnnotationItem item)
        {
            TextAnnotation text = (TextAnnotation)item;
            Color fillColor;
            bool needLine;
            int penWidth;
            Rect r = new Rect(text.Size.ToSWSize());
            PrepareBorderData(text, out fillColor, out needLine, out penWidth);

            Brush background = fillColor.A > 0 ? GetBrush(fillColor) : null;
            context.DrawRectangle(background, null, r);

            Rect textRect = r;

            // A border too thick for the box has already been turned into a solid fill of the
            // border colour. In that case no text rectangle remains and no text is drawn.
            if (text.Border.Visible && !needLine)
            {
                textRect = Rect.Empty;
            }
            else
            {
                // The text area is inset by half the pen width so the stroke, which is centred on
                // the rectangle edge, stays inside the item. With no border, penWidth is 0 and the
                // rectangle is unchanged.
                textRect.Inflate(-penWidth / 2.0, -penWidth / 2.0);

                Pen pen = needLine ? new Pen(new SolidColorBrush(text.Border.Color.ToSWMColor()), penWidth) : null;
                if (pen != null)
                {
                    pen.DashStyle = text.Border.DashStyle.ToSWDashStyle();
                }

                context.DrawRectangle(null, pen, textRect);
            }

            ItemText it = text.Text;

            if (string.IsNullOrEmpty(it.Text) || textRect.IsEmpty)
            {
                return;
            }

            // For example, a WidthScale of 2 turns X 10 and width 100 into 5 and 50. The pushed
            // horizontal scale maps these back to 10 and 100 while it stretches the glyphs.
            if (it.Orientation != PixOrientation.Normal || it.FontInfo.WidthScale != 1)
            {
                RotateGraphics(context, it.Orientation, ref textRect);
                var transform = new ScaleTransform(it.FontInfo.WidthScale, 1);

                textRect.Width /= it.FontInfo.WidthScale;
                textRect.X /= it.FontInfo.WidthScale;
                context.PushTransform(transform);
                DrawText(context, it, textRect, item.ReferencedDpi.Y, Control.DrawingTransform.Scale);
            }
            else
            {
                DrawText(context, it, textRect, item.ReferencedDpi.Y, Control.DrawingTransform.Scale);
            }
        }

        protected virtual void PrepareBorderData(TextAnnotation text, out Color fillColor, out bool needLine, out int penWidth)
        {
            penWidth = 0;
            needLine = text.Border.Visible;
            fillColor = text.BackColor.ToSWMColor();

            if (!needLine)
            {
                return;
            }

            Rect borderRect = text.Bounds.RoundRectangle().ToRect();
            // The pen is at least 1 unit wide. A line is drawn only if twice that width is smaller
            // than both sides of the rounded bounds.
            penWidth = Math.Max(1, ((double)text.Border.Width).Round());
            needLine = penWidth * 2 < borderRect.Width && penWidth * 2 < borderRect.Height;
            if (!needLine)
            {
                // For example, bounds of 10 by 40 with a border width of 6 give 12, which is not
                // less than 10, so the whole box is filled with the border colour.
                fillColor = text.Border.Color.ToSWMColor();
            }
        }

        private static void DrawText(DrawingContext context, ItemText text, Rect bounds, double dpiY, System.Windows.Point scale)
        {
            Brush brush = GetBrush(text.Color.ToSWMColor());

            // Font points are converted to pixels at the item's reference DPI and then zoomed. For
            // example, 12 pt at 96 DPI and scale 1 gives 12 * 96 / 72 = 16.
            double emSize = text.FontInfo.Size * dpiY / 72 * scale.Y;
            var ft = new FormattedText(text.Text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(text.FontInfo.Name), emSize, brush);

            // Width and height limits are set only for a positive area, so the text wraps and is
            // cut off inside the box.
            if (bounds.Width > 0 && bounds.Height > 0)
            {
                ft.MaxTextWidth = bounds.Width;
                ft.MaxTextHeight = bounds.Height;
            }

            if ((text.FontInfo.Style & System.Drawing.FontStyle.Bold) != 0)
            {
                ft.SetFontWeight(FontWeights.Bold);
            }

            if ((text.FontInfo.Style & System.Drawing.FontStyle.Italic) != 0)
            {
                ft.SetFontStyle(FontStyles.Italic);
            }

            if ((text.FontInfo.Style & System.Drawing.FontStyle.Underline) != 0)
            {
                ft.SetTextDecorations(TextDecorations.Underline);
            }

            if ((text.FontInfo.Style & System.Drawing.FontStyle.Strikeout) != 0)
            {
                ft.SetTextDecorations(TextDecorations.Strikethrough);
            }

            // Only X comes from the bounds here; Y stays 0 unless the vertical alignment matches
            // one of the cases below.
            System.Windows.Point origin = new System.Windows.Point { X = bounds.Left };

            // vertical align
            switch (text.VerticalAlignment)
            {
                case System.Windows.Forms.VisualStyles.VerticalAlignment.Center:
                    // Centring uses the em size as the line height. For example, top 0, height 100
                    // and emSize 16 give Y = 50 - 8 = 42.
                    origin.Y = bounds.Top + (bounds.Height / 2.0) - (emSize / 2.0);
                    break;
                case System.Windows.Forms.VisualStyles.VerticalAlignment.Top:
                    origin.Y = bounds.Top;
                    break;
                case System.Windows.Forms.VisualStyles.VerticalAlignment.Bottom:
                    origin.Y = bounds.Bottom - (emSize);
                    break;
            }

            switch (text.HorizontalAlignment)
            {
                case System.Windows.Forms.HorizontalAlignment.Center:
                    ft.TextAlignment = TextAlignment.Center;
                    break;
                case System.Windows.Forms.HorizontalAlignment.Left:
                    ft.TextAlignment = TextAlignment.Left;
                    break;
                case System.Windows.Forms.HorizontalAlignment.Right:
                    ft.TextAlignment = TextAlignment.Right;
                    break;
            }

            context.DrawText(ft, origin);
        }
        #endregion
    }
}
