/*
 * Paints a text annotation, hit-tests it, and runs its mouse-driven creation and text editing.
 * InternalDrawItem gets border data from PrepareBorderData, fills the background, draws the border
 * inside the bounds, insets the text area by the pen width and hands it to DrawText. DrawText
 * builds a StringFormat and a TextFormatFlags set side by side, then draws with TextRenderer or
 * Graphics.DrawString. During creation, mouse down, move and up share CreationMode,
 * CreationStartPoint, m_SavedSize and m_Dragged, so they are meant to run in that order until
 * DoCreationEnd clears the mode.
 */
using System;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Windows.Forms;
using ZaldeRix.Annotation;
using ZaldeRix.Annotation.Controls;
using ZaldeRix.Annotation.Visualization;
using System.Drawing.Text;

namespace ZaldeRix.Annotation.Visualization
{
    /// <summary>
    /// Visualizer class providing the painting for the text annotation item
    /// </summary>
    class TextVisualizer : AnnotationVisualizer
    {
        public TextVisualizer(AnnotationControl control)
            : base(control)
        {
        }

        /// <summary>
        /// Order matters: the fill comes first so the border and text paint over it. The text is
        /// skipped when its string is empty or no text area is left.
        /// </summary>
        protected override void InternalDrawItem(Graphics graphics, AnnotationItem item, bool usePatternedBrush, Bitmap bitmap)
        {
            // extract annotation info
            TextAnnotation textAnnotation = (TextAnnotation)item;

            // prepare temporary graphics objects
            Rectangle bounds = Transformer.RoundRectangle(textAnnotation.Bounds);
            // Besides reading the border, this can turn needLine off for a border too thick for
            // the bounds, and then fillColor becomes the border color.
            PrepareBorderData(textAnnotation, out Color fillColor, out bool needLine, out int penWidth);

            // fill text space with its background
            if (fillColor.A > 0)
            {
                // A fully transparent fill (alpha 0) is skipped. usePatternedBrush is handed to
                // GetBrush, which decides the brush kind.
                using (Brush fillBrush = GetBrush(fillColor, usePatternedBrush))
                {
                    graphics.FillRectangle(fillBrush, bounds);
                }
            }

            // border line drawing
            if (needLine)
            {
                // The pen is disposed in finally so it is released even if drawing throws.
                Pen borderPen = new Pen(textAnnotation.Border.Color, (float)(penWidth));
                try
                {
                    Rectangle borderBounds = bounds;
                    borderPen.DashStyle = textAnnotation.Border.DashStyle;
                    // DrawRectangle centers the stroke on the rectangle's edge, and the outline
                    // reaches one pixel past Width and Height. Trimming by one for odd widths and
                    // insetting by half the width keeps the stroke inside bounds. Example: width
                    // 3, bounds 0,0,100,50 gives 1,1,97,47.
                    if (penWidth % 2 > 0)
                    {
                        borderBounds.Size -= new Size(1, 1);
                    }
                    borderBounds.Inflate(-(penWidth / 2), -(penWidth / 2));
                    graphics.DrawRectangle(borderPen, borderBounds);
                }
                finally
                {
                    borderPen?.Dispose();
                }
            }

            // prepare text bounds
            RectangleF textBounds = (RectangleF)bounds;
            // With a visible border but no line, the whole area was filled with the border color,
            // so the empty rectangle suppresses the text. Otherwise the text is inset by the full
            // pen width; with no border penWidth is 0, so there is no inset.
            if (textAnnotation.Border.Visible && !needLine)
            {
                textBounds = RectangleF.Empty;
            }
            else
            {
                textBounds.Inflate(-penWidth, -penWidth);
            }

            // text drawing
            if ("" != textAnnotation.Text.Text && !textBounds.IsEmpty)
            {
                ItemText text = textAnnotation.Text;

                // Only rotated or width-scaled text needs a changed transform. The saved state is
                // restored in finally so later drawing on this Graphics is not left transformed.
                if (text.Orientation != PixOrientation.RotateNoneFlipNone ||
                    text.FontInfo.WidthScale != 1)  // default is 1, use that for speed of render
                {
                    GraphicsState saveState = graphics.Save();
                    try
                    {
                        // textBounds is passed by ref, so after this call it is used in whatever
                        // coordinates RotateGraphics leaves it.
                        RotateGraphics(graphics, text.Orientation, ref textBounds);
                        // Graphics.Transform returns a copy, so the scaled matrix must be assigned
                        // back to take effect.
                        using (Matrix oldTransform = graphics.Transform)
                        {
                            // change aspect ratio if needed
                            oldTransform.Scale(text.FontInfo.WidthScale, 1f);
                            // adjust bounds to compensate new aspect ratio
                            textBounds.Width = textBounds.Width / text.FontInfo.WidthScale;
                            // X and Width are divided by the scale so the stretched output lands
                            // on the original area. Example: scale 2, X 10, width 100 become X 5,
                            // width 50, which map back to 10 and 100.
                            textBounds.X = textBounds.X / text.FontInfo.WidthScale;
                            graphics.Transform = oldTransform;
                        }
                        DrawText(graphics, text, textAnnotation.Tabs, textBounds, item.ReferencedDpi.Y, usePatternedBrush);
                    }
                    finally
                    {
                        graphics.Restore(saveState);
                    }
                }
                else
                {
                    DrawText(graphics, text, textAnnotation.Tabs, textBounds, item.ReferencedDpi.Y, usePatternedBrush);
                }
            }
        }

        /// <summary>
        /// Builds the font through a LOGFONT so its height follows the item's vertical DPI rather
        /// than the device. Points become pixels as Size / 72 * vDpi, so 12 pt at 96 DPI gives -16.
        /// The negative sign asks for the character height rather than the cell height.
        /// </summary>
        private static Font GetFont(ItemText text, float vDpi)
        {
            DCNativeMethods.LOGFONT lf = new DCNativeMethods.LOGFONT();
            lf.lfFaceName = text.FontInfo.Name;
            lf.lfHeight = (int)-(text.FontInfo.Size / 72F * vDpi);
            lf.lfItalic = (byte)((text.FontInfo.Style & FontStyle.Italic) == FontStyle.Italic ? 1 : 0);
            lf.lfStrikeOut = (byte)((text.FontInfo.Style & FontStyle.Strikeout) == FontStyle.Strikeout ? 1 : 0);
            lf.lfUnderline = (byte)((text.FontInfo.Style & FontStyle.Underline) == FontStyle.Underline ? 1 : 0);
            // 700 is the LOGFONT bold weight and 400 the normal weight.
            lf.lfWeight = (text.FontInfo.Style & FontStyle.Bold) == FontStyle.Bold ? 700 : 400;
            lf.lfQuality = 5;
            lf.lfOutPrecision = 7;

            return Font.FromLogFont(lf);
        }

        /// <summary>
        /// Both the StringFormat and the TextFormatFlags are filled, because which renderer draws
        /// is only decided further down. paintForMerge only affects the brush from GetBrush.
        /// </summary>
        private static void DrawText(Graphics graphics, ItemText text, ItemTabs tabs, RectangleF bounds, float vDpi, bool paintForMerge)
        {
            using (Brush brush = GetBrush(text.Color, paintForMerge))
            {
                using (StringFormat format = StringFormat.GenericTypographic)
                {
                    // These flags make TextRenderer respect the Graphics clip and translation and
                    // add no padding around the text.
                    TextFormatFlags tff = TextFormatFlags.PreserveGraphicsClipping |
                        TextFormatFlags.PreserveGraphicsTranslateTransform | TextFormatFlags.NoPadding;

                    // adjust vertical alignment
                    switch (text.VerticalAlignment)
                    {
                        case System.Windows.Forms.VisualStyles.VerticalAlignment.Top:
                            format.LineAlignment = StringAlignment.Near;
                            // TextFormatFlags.Default is zero, so top and left alignment add no
                            // flag. The same holds for the Left case below.
                            tff |= TextFormatFlags.Default;
                            break;
                        case System.Windows.Forms.VisualStyles.VerticalAlignment.Center:
                            format.LineAlignment = StringAlignment.Center;
                            tff |= TextFormatFlags.VerticalCenter;
                            break;
                        case System.Windows.Forms.VisualStyles.VerticalAlignment.Bottom:
                            format.LineAlignment = StringAlignment.Far;
                            tff |= TextFormatFlags.Bottom;
                            break;
                    }

                    // adjust horizontal alignment
                    switch (text.HorizontalAlignment)
                    {
                        case HorizontalAlignment.Left:
                            format.Alignment = StringAlignment.Near;
                            tff |= TextFormatFlags.Default;
                            break;
                        case HorizontalAlignment.Center:
                            format.Alignment = StringAlignment.Center;
                            tff |= TextFormatFlags.HorizontalCenter;
                            break;
                        case HorizontalAlignment.Right:
                            format.Alignment = StringAlignment.Far;
                            tff |= TextFormatFlags.Right;
                            break;
                    }

                    // create Tab stop chart
                    float tabsLength = bounds.Width;
                    // The explicit tab stops are subtracted from the width, and the leftover width
                    // is then filled with stops spaced by tabs.Default.
                    foreach (float f in tabs.Tabs)
                    {
                        tabsLength -= f;
                    }

                    // The number of default stops is capped at 100. Example: width 300, tabs [50,
                    // 50], default 40 leave 200, giving 5 extra stops: 50, 50, 40, 40, 40, 40, 40.
                    // With no leftover width, only the explicit stops are used.
                    float[] tabStops = new float[tabs.Tabs.Count + ((tabsLength > 0)
                                                                         ? Math.Min(100, (int)(tabsLength / tabs.Default))
                                                                         : 0)];
                    for (int i = 0; i < tabStops.Length; ++i)
                    {
                        if (i < tabs.Tabs.Count)
                        {
                            tabStops[i] = tabs.Tabs[i];
                        }
                        else
                        {
                            tabStops[i] = tabs.Default;
                        }
                    }
                    // GDI+ reads each tab stop as an offset from the previous one, which matches
                    // the per-interval values built above.
                    format.SetTabStops(0, tabStops);
                    // GenericTypographic sets NoClip and LineLimit. Clearing them and NoWrap lets
                    // the text wrap, clips it to the bounds and shows a partially visible last
                    // line.
                    format.FormatFlags &= ~StringFormatFlags.NoClip;
                    format.FormatFlags &= ~StringFormatFlags.LineLimit;
                    format.FormatFlags &= ~StringFormatFlags.NoWrap;

                    graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

                    //preserve text bounds
                    if (text.FontInfo.VersionFlag == 0)
                    {
                        using (Font font = GetFont(text, vDpi))
                        {
                            // Measuring from a point, with no layout width, gives the unwrapped
                            // width of the text.
                            SizeF textSize = graphics.MeasureString(text.Text, font, bounds.Location, format);
                            float overlap = textSize.Width - bounds.Width;
                            if (overlap > 0)
                            {
                                // Guards the per-character width against division by zero.
                                int length = text.Text.Length > 0 ? text.Text.Length : 1;
                                float charWidth = textSize.Width / length;
                                // A slight overflow sets NoWrap instead of pushing the last word
                                // onto a new line. That means up to a quarter of the average
                                // character width, or under 4% of the width. Example: width 200,
                                // measured 205 over 20 characters gives overlap 5 > 2.56, but
                                // 5/200 = 0.025 < 0.04, so NoWrap is set. Only the DrawString path
                                // uses this format.
                                if (overlap <= charWidth / 4 || overlap / bounds.Width < 0.04f)
                                    format.FormatFlags |= StringFormatFlags.NoWrap;
                            }

                            // Unrotated, unscaled black text goes through TextRenderer with word
                            // breaking. All other text goes through GDI+ DrawString.
                            if (text.Orientation == PixOrientation.RotateNoneFlipNone &&
                                text.FontInfo.WidthScale == 1 &&
                                text.Color.ToArgb() == Color.Black.ToArgb())
                            {
                                graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                                // TextRenderer needs an integer rectangle, so the bounds are
                                // rounded outward. It draws with text.Color, so the brush and
                                // paintForMerge are not used on this path.
                                Rectangle textBounds = Rectangle.Ceiling(bounds);
                                tff |= TextFormatFlags.WordBreak;
                                tff |= TextFormatFlags.TextBoxControl;
                                tff |= TextFormatFlags.NoClipping;
                                TextRenderer.DrawText(graphics, text.Text, font, textBounds, text.Color, tff);
                            }
                            else
                            {
                                graphics.DrawString(text.Text, font, brush, bounds, format);
                            }
                        }
                    }
                    else
                    {
                        using (Font font = text.FontInfo.CreateFont(vDpi, graphics.DpiY))
                            graphics.DrawString(text.Text, font, brush, bounds, format);
                    }
                }
            }
        }

        /// <summary>
        /// A point counts as a hit when it lies in the item bounds grown by FocusDistance on every
        /// side, so clicks just outside the edge still select the item.
        /// </summary>
        protected override bool InternalIncludes(Point point, AnnotationItem item, bool selected)
        {
            // extract info
            TextAnnotation textAnnotation = (TextAnnotation)item;

            bool result = false;
            RectangleF bounds = textAnnotation.Bounds;
            bounds.Inflate(AnnotationEnvironment.FocusDistance,
                                    AnnotationEnvironment.FocusDistance);
            if (bounds.Contains(point))
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Prepares the border drawing data of the text area as 'text' object represents it now
        /// </summary>
        /// <param name="text"> text object to use for calculation</param>
        /// <param name="fillColor">Color to fill the text area with</param>
        /// <param name="needLine">True - border line has sense, else false </param>
        /// <param name="penWidth">Pen width for graphics drawing</param>
        protected virtual void PrepareBorderData(TextAnnotation text, out Color fillColor, out bool needLine, out int penWidth)
        {
            // penWidth stays 0 when the border is hidden, so the caller insets nothing.
            penWidth = 0;
            needLine = text.Border.Visible;
            fillColor = text.BackColor;
            if (needLine)                        //drawing border line
            {
                Rectangle bounds = Transformer.RoundRectangle(text.Bounds);
                // The pen is rounded and at least 1 pixel wide. A line is drawn only if two pen
                // widths fit strictly inside both sides. Example: bounds 10x30 with width 5 fail
                // (10 < 10 is false), so the area is filled with the border color instead.
                penWidth = Transformer.Round(text.Border.Width);
                penWidth = Math.Max(1, penWidth);
                needLine = (penWidth * 2 < bounds.Width) && (penWidth * 2 < bounds.Height);
                if (!needLine)
                {
                    fillColor = text.Border.Color;
                }
            }
        }

        /// <summary>
        /// A left press starts creation, unless creation is already running. A non-left press
        /// outside creation returns true; every other case returns false.
        /// </summary>
        internal override bool DoCreationMouseDown(MouseEventArgs pe)
        {
            if (pe.Button == MouseButtons.Left)
            {
                if (!CreationMode)
                {
                    CreationMode = true;
                    // The item's size before creation is kept so a click without a drag can
                    // restore it on mouse up.
                    m_SavedSize = (SizeF)Control.Item.Size;
                    m_Dragged = false;
                    CreationStartPoint = pe.Location;
                    // The item starts as a zero-size rectangle at the click, mapped from control
                    // coordinates with Control.ReverseTransform.
                    Control.Item.Bounds = Transformer.TransformRectangle(new RectangleF((PointF)pe.Location,
                                                     new SizeF(0.0f, 0.0f)), Control.ReverseTransform);
                    Control.Selected = true;
                }
            }
            else if (!CreationMode)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true outside creation mode or after a left release, and false for other buttons
        /// during creation.
        /// </summary>
        internal override bool DoCreationMouseUp(MouseEventArgs pe)
        {
            if (!CreationMode)
            {
                return true;
            }

            if (pe.Button == MouseButtons.Left)
            {
                // Applies the release position as a last move so the final bounds and m_Dragged
                // are current.
                DoCreationMouseMove(pe);
                if (!m_Dragged)
                {
                    // A plain click or a tiny drag places the item at the start point with the
                    // size saved on mouse down.
                    RectangleF creationPreview = new RectangleF((PointF)CreationStartPoint, m_SavedSize);
                    Control.Item.Bounds = Transformer.TransformRectangle(creationPreview, Control.ReverseTransform);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stretches the item from the start point to the pointer while creation mode is on, and
        /// returns true otherwise.
        /// </summary>
        internal override bool DoCreationMouseMove(MouseEventArgs pe)
        {
            if (!CreationMode)
            {
                return true;
            }

            // calculate new bounds
            RectangleF creationPreview = new RectangleF((PointF)CreationStartPoint,
                                             (SizeF)((Size)pe.Location - (Size)CreationStartPoint));
            // Normalizes a drag up or left into a positive size. Example: start (100,100), pointer
            // (60,130) gives width -40, so X becomes 60 and width 40.
            if (creationPreview.Width < 0)
            {
                creationPreview.X = creationPreview.Right;
                creationPreview.Width = -creationPreview.Width;
            }
            if (creationPreview.Height < 0)
            {
                creationPreview.Y = creationPreview.Bottom;
                creationPreview.Height = -creationPreview.Height;
            }
            // The flag is sticky. Once the rectangle exceeds 5 by 5 pixels, shrinking it back does
            // not count as a click.
            m_Dragged |= creationPreview.Width > 5f &&
                         creationPreview.Height > 5f;
            Control.Item.Bounds = Transformer.TransformRectangle(creationPreview, Control.ReverseTransform);

            return false;
        }

        /// <summary>
        /// Clears the creation state, so later mouse calls return true without touching the item.
        /// </summary>
        internal override void DoCreationEnd()
        {
            CreationMode = false;
        }

        /// <summary>
        ///              Focuses the item after its create
        /// </summary>
        public override void FocusAfterCreate(AnnotationHost.HostModeType hostMode)
        {
            // Opens the editor on the new item's current text right after creation.
            ShowEditor(((TextAnnotation)Control.Item).Text.Text);
        }

        #region public

        /// <summary>
        ///      Processes MouseDoubleClick event
        /// </summary>
        public override void OnMouseDoubleClick(MouseEventArgs e)
        {
            // Only a left double-click with no modifier keys opens the editor.
            if (e.Button == MouseButtons.Left && System.Windows.Forms.Control.ModifierKeys == Keys.None)
            {
                ShowEditor(((TextAnnotation)Control.Item).Text.Text);
            }
        }

        #endregion

        #region protected

        /// <summary>
        /// Processes TextChanged event of Control.TextBox
        /// </summary>
        /// <param name="sender"> sender of the event</param>
        /// <param name="e">EventArgs</param>
        protected override void TextBoxTextChanged(object sender, EventArgs e)
        {
            // Runs on every edit in the editor box and copies its text into the item.
            TextAnnotation textAnnotation = (TextAnnotation)Control.Item;
            ItemText itemText = textAnnotation.Text;
            itemText.Text = ((TextBox)sender).Text;

            try
            {
                // The edited ItemText is assigned back through the item's Text property so its
                // setter receives the change. On a SecurityException, the box becomes read-only
                // and shows the item's current text again.
                textAnnotation.Text = itemText;
            }
            catch (System.Security.SecurityException)
            {
                ((TextBox)sender).ReadOnly = true;
                ((TextBox)sender).Text = ((TextAnnotation)Control.Item).Text.Text;
            }
        }

        #endregion

        #region private

        /// <summary>
        /// Item size captured on mouse down, in the units of Control.Item.Size, and reused on mouse
        /// up.
        /// </summary>
        private SizeF m_SavedSize;
        /// <summary>
        /// True once a creation drag has exceeded 5 by 5 pixels. It is reset on each new mouse
        /// down.
        /// </summary>
        private bool m_Dragged;

        #endregion
    }

}
