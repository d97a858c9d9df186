using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Security;
using System.Windows.Forms;
using ZaldeRix.Annotation.Controls;
using ZaldeRix.PixCore;

namespace ZaldeRix.Annotation.Visualization
{
    /// <summary>
    /// Base class for all item visualizers. It draws an item and its caption, hit-tests them,
    /// shows the resize boxes and the inline editor of its <see cref="AnnotationControl"/>, and
    /// creates an item with the mouse. Coordinates are those of the host, in which the transformed
    /// item lies.
    /// </summary>
    public abstract class AnnotationVisualizer : IDisposable
    {
        /// <summary>
        /// Indicates the default height for all tool textboxes.
        /// </summary>
        private const int DefaultTextboxHeight = 32;

        /// <summary>
        /// The eight bounding boxes, in the order they are created.
        /// </summary>
        private static readonly AnchorStyles[] ms_ResizeAnchors = new AnchorStyles[]
        {
            AnchorStyles.Top | AnchorStyles.Left, AnchorStyles.Top, AnchorStyles.Top | AnchorStyles.Right,
            AnchorStyles.Right, AnchorStyles.Bottom | AnchorStyles.Right, AnchorStyles.Bottom,
            AnchorStyles.Bottom | AnchorStyles.Left, AnchorStyles.Left
        };

        private AnnotationControl m_Control;
        private bool m_CreationMode;
        private Point m_CreationStartPoint;
        private int m_ResizeBoxSize = 7;
        private ResizeBox[] m_ResizeBoxes;
        private TextBox m_TextBox;

        /// <summary>
        /// Paints the item itself on the graphics.
        /// </summary>
        /// <param name="graphics">Graphics where the item is drawn.</param>
        /// <param name="item">Item to be drawn.</param>
        /// <param name="usePatternedBrush">true to fill with patterns instead of colors (monochrome merge).</param>
        /// <param name="bitmap">The image under the item when it is merged into it; otherwise null.</param>
        protected abstract void InternalDrawItem(Graphics graphics, AnnotationItem item, bool usePatternedBrush, Bitmap bitmap);

        /// <summary>
        /// Determines whether the point lies on the item itself.
        /// </summary>
        protected abstract bool InternalIncludes(Point point, AnnotationItem item, bool selected);

        /// <summary>
        /// AnnotationVisualizer constructor.
        /// </summary>
        /// <param name="control">AnnotationControl to be associated with this AnnotationVisualizer.</param>
        protected AnnotationVisualizer(AnnotationControl control)
        {
            m_Control = control;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the size of the resize boxes shown around a selected item.
        /// </summary>
        public int ResizeBoxSize
        {
            get { return m_ResizeBoxSize; }
            set { m_ResizeBoxSize = value; }
        }

        /// <summary>
        /// Gets the AnnotationControl that contains the visualizer.
        /// </summary>
        protected AnnotationControl Control
        {
            get { return m_Control; }
        }

        /// <summary>
        /// Indicates whether a new item is being created.
        /// </summary>
        protected bool CreationMode
        {
            get { return m_CreationMode; }
            set { m_CreationMode = value; }
        }

        /// <summary>
        /// Indicates the point where the item creation starts.
        /// </summary>
        protected Point CreationStartPoint
        {
            get { return m_CreationStartPoint; }
            set { m_CreationStartPoint = value; }
        }

        #endregion

        #region Painting

        /// <summary>
        /// Gets a brush of the color. A patterned brush (for a monochrome merge) shows a colour as
        /// a black hatch whose density follows its darkness, so it survives the reduction to
        /// black and white; black and white themselves stay solid.
        /// </summary>
        protected static Brush GetBrush(Color color, bool patterned)
        {
            int gray = (color.R * 299 + color.G * 587 + color.B * 114) / 1000;
            if (!patterned || gray == 0 || gray == 255)
            {
                return new SolidBrush(color);
            }

            HatchStyle[] styles = new HatchStyle[]
            {
                HatchStyle.Percent90, HatchStyle.Percent80, HatchStyle.Percent70, HatchStyle.Percent60,
                HatchStyle.Percent50, HatchStyle.Percent40, HatchStyle.Percent30, HatchStyle.Percent20,
                HatchStyle.Percent10, HatchStyle.Percent05
            };
            return new HatchBrush(styles[gray * styles.Length / 256],
                Color.FromArgb(color.A, Color.Black), Color.FromArgb(color.A, Color.White));
        }

        /// <summary>
        /// Paints the item and its caption on the graphics.
        /// </summary>
        public virtual void DrawItem(Graphics graphics, AnnotationItem item, Bitmap bitmap, bool usePatternedBrush)
        {
            // Drawing holds the item's SyncRoot, so deleting the item or changing its caption cannot
            // interleave with painting it. Hidden items are skipped inside the lock.
            lock (item.SyncRoot)
            {
                if (item.Visible == false)
                    return;

                InternalDrawItem(graphics, item, usePatternedBrush, bitmap);
                DrawCaption(graphics, item, usePatternedBrush);
            }
        }

        /// <summary>
        /// Draws the caption of the item beside it, where its anchors and offset place it.
        /// </summary>
        protected virtual void DrawCaption(Graphics graphics, AnnotationItem item, bool usePatternedBrush)
        {
            ItemCaption caption = item.Caption;
            // No caption is drawn when it is hidden or its text is null or empty.
            if (!caption.Visible || string.IsNullOrEmpty(caption.Text.Text))
                return;

            using (Font font = caption.Text.FontInfo.CreateFont(item.ReferencedDpi.Y, graphics.DpiY))
            using (StringFormat format = CaptionFormat(caption))
            {
                RectangleF bounds = CaptionBounds(graphics, item, font, format);

                if (caption.BackColor.A > 0)
                {
                    using (Brush brush = GetBrush(caption.BackColor, usePatternedBrush))
                        graphics.FillRectangle(brush, bounds);
                }

                GraphicsState state = graphics.Save();
                try
                {
                    // The text is drawn upright into the bounds that RotateGraphics gives back,
                    // then narrowed or widened by the width scale as TextVisualizer does.
                    RotateGraphics(graphics, caption.Text.Orientation, ref bounds);
                    float widthScale = caption.Text.FontInfo.WidthScale;
                    graphics.ScaleTransform(widthScale, 1f);
                    bounds.X /= widthScale;
                    bounds.Width /= widthScale;
                    using (Brush brush = GetBrush(caption.Text.Color, usePatternedBrush))
                        graphics.DrawString(caption.Text.Text, font, brush, bounds, format);
                }
                finally
                {
                    graphics.Restore(state);
                }
            }
        }

        /// <summary>
        /// Gives the margins the item needs around its bounds; the control adds them to its size.
        /// </summary>
        protected virtual Margins ItemExtend(AnnotationItem item)
        {
            return new Margins(2, 2, 2, 2);
        }

        /// <summary>
        /// Gives the margins the control needs around the item bounds: the item's own margins,
        /// widened so that the caption fits too.
        /// </summary>
        public virtual Margins ControlExtend(AnnotationItem item)
        {
            Margins margins = ItemExtend(item);
            if (HasCaption(item))
            {
                RectangleF captionBounds = CaptionBounds(item);
                RectangleF bounds = item.Bounds;
                margins.Left = Math.Max(margins.Left, (int)Math.Ceiling(bounds.Left - captionBounds.Left));
                margins.Top = Math.Max(margins.Top, (int)Math.Ceiling(bounds.Top - captionBounds.Top));
                margins.Right = Math.Max(margins.Right, (int)Math.Ceiling(captionBounds.Right - bounds.Right));
                margins.Bottom = Math.Max(margins.Bottom, (int)Math.Ceiling(captionBounds.Bottom - bounds.Bottom));
            }
            return margins;
        }

        /// <summary>
        /// This turns the graphics so that what is drawn upright into the bounds shows in the
        /// orientation inside the original bounds. For landscaped orientations it also swaps the
        /// caller's bounds through the ref parameter around their centre.
        /// </summary>
        protected static void RotateGraphics(Graphics graphics, PixOrientation orientation, ref RectangleF bounds)
        {
            PointF center = new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);

            // The calls prepend, so a drawn point is moved to the centre, turned, mirrored and
            // moved back, which is the order the orientation names.
            graphics.TranslateTransform(center.X, center.Y);
            if ((int)orientation > 4)
                graphics.ScaleTransform(-1f, 1f);
            graphics.RotateTransform((((int)orientation - 1) % 4) * 90f);
            graphics.TranslateTransform(-center.X, -center.Y);

            if (Transformation.IsOrientationLandscaped(orientation))
                bounds = new RectangleF(center.X - bounds.Height / 2, center.Y - bounds.Width / 2, bounds.Height, bounds.Width);
        }

        #endregion

        #region Hit testing

        /// <summary>
        /// Determines whether the point (in host coordinates) lies on the item or its caption.
        /// </summary>
        public virtual bool Includes(Point point, AnnotationItem item, bool selected)
        {
            lock (item.SyncRoot)
            {
                if (InternalIncludes(point, item, selected))
                    return true;
                return HasCaption(item) && CaptionBounds(item).Contains(point);
            }
        }

        /// <summary>
        /// Determines whether the point lies on the selection of the item: its frame, the
        /// rectangle just around its bounds, or one of its resize boxes.
        /// </summary>
        protected bool SelectionIncludes(Point point, AnnotationItem item)
        {
            RectangleF frame = item.Bounds;
            frame.Inflate(1, 1);
            if (frame.Contains(point))
                return true;

            foreach (System.Windows.Forms.Control child in Control.Controls)
            {
                if (child is ResizeBox && child.Visible)
                {
                    Rectangle box = child.Bounds;
                    box.Offset(Control.Location);
                    if (box.Contains(point))
                        return true;
                }
            }
            return false;
        }

        #endregion

        #region Selection and resize boxes

        /// <summary>
        /// Shows eight resize boxes on the corners and edges of a selected item that is not being
        /// created, and removes them otherwise. A box dragged moves the bounding edges it sits on.
        /// </summary>
        public virtual void UpdateResizeBoxes(AnnotationItem item)
        {
            if (!Control.Selected || CreationMode)
            {
                RemoveResizeBoxes();
                return;
            }

            if (m_ResizeBoxes == null)
            {
                m_ResizeBoxes = new ResizeBox[ms_ResizeAnchors.Length];
                for (int i = 0; i < ms_ResizeAnchors.Length; i++)
                {
                    ResizeBox box = new ResizeBox();
                    box.BackColor = SystemColors.Window;
                    box.FillColor = SystemColors.Window;
                    box.ForeColor = SystemColors.WindowText;
                    box.Tag = ms_ResizeAnchors[i];
                    box.Cursor = ResizeCursor(ms_ResizeAnchors[i]);
                    box.ControlMoved += ResizeBoxControlMoved;
                    m_ResizeBoxes[i] = box;
                    Control.Controls.Add(box);
                }
            }

            // Boxes are centred on the corners and edge middles of the item, in control
            // coordinates.
            Rectangle bounds = Transformer.RoundRectangle(item.Bounds);
            bounds.Offset(-Control.Left, -Control.Top);
            foreach (ResizeBox box in m_ResizeBoxes)
            {
                AnchorStyles anchor = (AnchorStyles)box.Tag;
                int x = (anchor & AnchorStyles.Left) != 0 ? bounds.Left :
                    (anchor & AnchorStyles.Right) != 0 ? bounds.Right : bounds.Left + bounds.Width / 2;
                int y = (anchor & AnchorStyles.Top) != 0 ? bounds.Top :
                    (anchor & AnchorStyles.Bottom) != 0 ? bounds.Bottom : bounds.Top + bounds.Height / 2;
                box.Bounds = new Rectangle(x - ResizeBoxSize / 2, y - ResizeBoxSize / 2, ResizeBoxSize, ResizeBoxSize);
            }
        }

        private static Cursor ResizeCursor(AnchorStyles anchor)
        {
            switch (anchor)
            {
                case AnchorStyles.Top | AnchorStyles.Left:
                case AnchorStyles.Bottom | AnchorStyles.Right:
                    return Cursors.SizeNWSE;
                case AnchorStyles.Top | AnchorStyles.Right:
                case AnchorStyles.Bottom | AnchorStyles.Left:
                    return Cursors.SizeNESW;
                case AnchorStyles.Top:
                case AnchorStyles.Bottom:
                    return Cursors.SizeNS;
                default:
                    return Cursors.SizeWE;
            }
        }

        private void RemoveResizeBoxes()
        {
            if (m_ResizeBoxes == null)
                return;
            foreach (ResizeBox box in m_ResizeBoxes)
            {
                box.ControlMoved -= ResizeBoxControlMoved;
                Control.Controls.Remove(box);
                box.Dispose();
            }
            m_ResizeBoxes = null;
        }

        /// <summary>
        /// Drags of a resize box go to the control, which hands them to the host, so a group is
        /// resized together.
        /// </summary>
        private void ResizeBoxControlMoved(object sender, MouseEventArgs e)
        {
            Control.InvokeBoundingResizeBoxMoved(new ResizeBoxMovedEventArgs((AnchorStyles)((ResizeBox)sender).Tag, new Point(e.X, e.Y)));
        }

        /// <summary>
        /// Moves (no anchor) or resizes (the anchored edges) the item by an offset given on the
        /// screen; the group offset shifts it as a member of a resized group. The offsets are
        /// turned back into item units, and the result is kept inside the referenced image.
        /// </summary>
        public virtual void ResizeBoxMoved(AnchorStyles anchor, PointF offset, PointF groupOffset, bool inGroup)
        {
            AnnotationTransform transform = Control.ReverseTransform;
            offset = Transformation.ScalePoint(Transformation.RotateOffset(offset, transform.Orientation), transform.Scale);
            groupOffset = Transformation.ScalePoint(Transformation.RotateOffset(groupOffset, transform.Orientation), transform.Scale);
            anchor = Transformer.RotateAnchor(anchor, transform.Orientation);

            AnnotationItem item = Control.Item;
            RectangleF bounds = item.Bounds;
            if (anchor == AnchorStyles.None)
            {
                bounds.X += offset.X;
                bounds.Y += offset.Y;
            }
            else
            {
                // An edge can be dragged up to the opposite one but never past it.
                if ((anchor & AnchorStyles.Left) == AnchorStyles.Left)
                {
                    float dx = Math.Min(offset.X, bounds.Width);
                    bounds.X += dx;
                    bounds.Width -= dx;
                }
                if ((anchor & AnchorStyles.Right) == AnchorStyles.Right)
                    bounds.Width = Math.Max(0, bounds.Width + offset.X);
                if ((anchor & AnchorStyles.Top) == AnchorStyles.Top)
                {
                    float dy = Math.Min(offset.Y, bounds.Height);
                    bounds.Y += dy;
                    bounds.Height -= dy;
                }
                if ((anchor & AnchorStyles.Bottom) == AnchorStyles.Bottom)
                    bounds.Height = Math.Max(0, bounds.Height + offset.Y);
            }
            bounds.X += groupOffset.X;
            bounds.Y += groupOffset.Y;

            // Pushed back inside the image, right and bottom first, then clamped at 0.
            if (bounds.Right > item.ReferencedImageSize.Width)
                bounds.X -= bounds.Right - item.ReferencedImageSize.Width;
            if (bounds.Bottom > item.ReferencedImageSize.Height)
                bounds.Y -= bounds.Bottom - item.ReferencedImageSize.Height;
            bounds.X = Math.Max(0, bounds.X);
            bounds.Y = Math.Max(0, bounds.Y);

            try
            {
                item.Bounds = bounds;
            }
            catch (SecurityException)
            {
                // the change may be disallowed; it is ignored then
            }
        }

        /// <summary>
        /// Called when the selection state of the AnnotationControl changes.
        /// </summary>
        public virtual void OnSelectionChanged()
        {
            HideEditor();
        }

        /// <summary>
        /// Called when the item changes.
        /// </summary>
        public virtual void OnItemChanged(object sender, ChangeEventArgs e)
        {
            // Changes raised by the Text property setter keep the inline editor open while the user
            // types. Any other change to the item closes the editor.
            if (e.Method != "set_Text")
                HideEditor();
        }

        /// <summary>
        /// Called when the user double clicks the AnnotationControl.
        /// </summary>
        public virtual void OnMouseDoubleClick(MouseEventArgs e)
        {
        }

        /// <summary>
        /// Gives focus to the item after creation.
        /// </summary>
        /// <param name="hostMode">Mode of the AnnotationHost that contains it.</param>
        public virtual void FocusAfterCreate(AnnotationHost.HostModeType hostMode)
        {
            if (hostMode == AnnotationHost.HostModeType.Edit)
                Control.Focus();
        }

        #endregion

        #region Item creation

        /// <summary>
        /// Returns true only when a button other than the left one is pressed outside creation
        /// mode. A double click goes through DoCreationMouseDoubleClick. Every other case returns
        /// false.
        /// </summary>
        internal virtual bool DoCreationMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (e.Clicks == 1)
                {
                    if (CreationMode == false)
                    {
                        CreationMode = true;
                        CreationStartPoint = e.Location;
                        // The item starts as a 1x1 rectangle at the press point, mapped back into
                        // item coordinates, so it has non-zero bounds before the first move.
                        Control.Item.Bounds = Transformer.TransformRectangle(new RectangleF(e.Location, new SizeF(1, 1)), Control.ReverseTransform);
                    }
                }
                else if (e.Clicks == 2)
                {
                    return DoCreationMouseDoubleClick(e);
                }
            }
            else if (CreationMode == false)
                return true;
            return false;
        }

        internal virtual bool DoCreationMouseUp(MouseEventArgs e)
        {
            if (CreationMode == false)
                return true;

            if (e.Button == MouseButtons.Left)
            {
                // Make sure that we have the correct point after the creation.
                DoCreationMouseMove(e);
                return true;
            }
            return false;
        }

        internal virtual bool DoCreationMouseDoubleClick(MouseEventArgs e)
        {
            if (CreationMode == false)
                return true;
            // Make sure that we have the correct point after creation.
            DoCreationMouseMove(e);
            return true;
        }

        /// <summary>
        /// Losing the mouse capture ends a creation.
        /// </summary>
        internal virtual bool DoCreationMouseCaptureChanged(EventArgs e)
        {
            return true;
        }

        /// <summary>
        /// Spans the item between the press point and the mouse, clipped to the image, which
        /// begins at the drawing offset.
        /// </summary>
        internal virtual bool DoCreationMouseMove(MouseEventArgs e)
        {
            if (CreationMode == false)
                return true;

            PointF origin = Control.DrawingTransform.Offset;
            Size image = Control.TransformedItem.ReferencedImageSize;
            float left = Math.Max(Math.Min(CreationStartPoint.X, e.X), origin.X);
            float top = Math.Max(Math.Min(CreationStartPoint.Y, e.Y), origin.Y);
            float right = Math.Min(Math.Max(CreationStartPoint.X, e.X), origin.X + image.Width);
            float bottom = Math.Min(Math.Max(CreationStartPoint.Y, e.Y), origin.Y + image.Height);
            RectangleF r = new RectangleF(left, top, Math.Max(0, right - left), Math.Max(0, bottom - top));

            // The clipped rectangle is stored in item coordinates, not screen coordinates.
            Control.Item.Bounds = Transformer.TransformRectangle(r, Control.ReverseTransform);

            return false;
        }

        internal virtual void DoCreationEnd()
        {
            CreationMode = false;
        }

        #endregion

        #region Inline editor

        /// <summary>
        /// Shows the inline editor below the item, on the host.
        /// </summary>
        /// <param name="text">Text to be edited.</param>
        protected virtual void ShowEditor(string text)
        {
            System.Windows.Forms.Control container = Control.Parent;

            HideEditor();

            // The TextBox is created and its handlers attached only once. Later calls reuse it and
            // only reset its text, size and position.
            if (m_TextBox == null)
            {
                m_TextBox = new TextBox();
                m_TextBox.Multiline = true;
                m_TextBox.AcceptsReturn = true;
                m_TextBox.AcceptsTab = true;
                m_TextBox.AllowDrop = true;
                m_TextBox.WordWrap = true;
                m_TextBox.ScrollBars = ScrollBars.Vertical;
                m_TextBox.Visible = false;
                m_TextBox.Height = DefaultTextboxHeight;
                m_TextBox.LostFocus += TextBoxLostFocus;
                m_TextBox.TextChanged += TextBoxTextChanged;
                m_TextBox.KeyDown += TextBoxKeyDown;
                container.Controls.Add(m_TextBox);
            }
            m_TextBox.Text = text;

            Rectangle bounds = Transformer.RoundRectangle(Control.TransformedItem.Bounds);
            // The editor is at least 100 wide and never larger than the host, and it is kept
            // inside the host.
            m_TextBox.Height = Math.Min(container.ClientSize.Height, DefaultTextboxHeight);
            m_TextBox.Width = Math.Min(container.ClientSize.Width, Math.Max(100, bounds.Width));
            m_TextBox.Top = Math.Max(0, Math.Min(bounds.Bottom + 1, container.ClientSize.Height - m_TextBox.Height));
            m_TextBox.Left = Math.Max(0, Math.Min(bounds.Left, container.ClientSize.Width - m_TextBox.Width));
            m_TextBox.BringToFront();

            m_TextBox.Visible = true;
            // Focus is required here because losing focus is what hides the editor again.
            m_TextBox.Focus();
        }

        /// <summary>
        /// Hides the inline editor.
        /// </summary>
        public virtual void HideEditor()
        {
            if (m_TextBox == null)
                return;
            m_TextBox.Visible = false;
        }

        protected virtual void TextBoxKeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the editor and gives focus back to the annotation control.
            if (e.KeyCode == Keys.Escape)
            {
                HideEditor();
                Control.Focus();
            }
        }

        protected virtual void TextBoxTextChanged(object sender, EventArgs e)
        {
        }

        protected virtual void TextBoxLostFocus(object sender, EventArgs e)
        {
            HideEditor();
        }

        #endregion

        #region Caption layout

        private static bool HasCaption(AnnotationItem item)
        {
            ItemCaption caption = item.Caption;
            return caption.Visible && !string.IsNullOrEmpty(caption.Text.Text);
        }

        private static StringFormat CaptionFormat(ItemCaption caption)
        {
            StringFormat format = new StringFormat(StringFormat.GenericTypographic);
            format.Alignment = caption.Text.HorizontalAlignment == HorizontalAlignment.Left ? StringAlignment.Near :
                caption.Text.HorizontalAlignment == HorizontalAlignment.Right ? StringAlignment.Far : StringAlignment.Center;
            return format;
        }

        /// <summary>
        /// Caption bounds measured without a target graphics; the font is sized by the item's DPI,
        /// so the size does not depend on the resolution of the graphics.
        /// </summary>
        private RectangleF CaptionBounds(AnnotationItem item)
        {
            using (Bitmap bitmap = new Bitmap(1, 1))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (Font font = item.Caption.Text.FontInfo.CreateFont(item.ReferencedDpi.Y, graphics.DpiY))
            using (StringFormat format = CaptionFormat(item.Caption))
            {
                return CaptionBounds(graphics, item, font, format);
            }
        }

        /// <summary>
        /// Calculates the caption box of an item in host coordinates. Top anchoring puts the
        /// caption above the item with the top margin between them, Bottom below it with the bottom
        /// margin, and any other value centres it; likewise Left, Right and centre across. The
        /// caption's own offset is added after anchoring.
        /// </summary>
        private RectangleF CaptionBounds(Graphics graphics, AnnotationItem item, Font font, StringFormat format)
        {
            ItemCaption caption = item.Caption;
            SizeF size = graphics.MeasureString(caption.Text.Text, font, PointF.Empty, format);
            size.Width *= caption.Text.FontInfo.WidthScale;
            // A turned caption takes the turned size.
            if (Transformation.IsOrientationLandscaped(caption.Text.Orientation))
                size = new SizeF(size.Height, size.Width);

            Margins margins = ItemExtend(item);
            RectangleF bounds = item.Bounds;
            PointF location = new PointF();
            switch (caption.VerticalAnchor)
            {
                case System.Windows.Forms.VisualStyles.VerticalAlignment.Top:
                    location.Y = bounds.Top - size.Height - margins.Top;
                    break;
                case System.Windows.Forms.VisualStyles.VerticalAlignment.Bottom:
                    location.Y = bounds.Bottom + margins.Bottom;
                    break;
                default:
                    location.Y = bounds.Top + bounds.Height / 2 - size.Height / 2;
                    break;
            }
            switch (caption.HorizontalAnchor)
            {
                case HorizontalAlignment.Left:
                    location.X = bounds.Left - size.Width - margins.Left;
                    break;
                case HorizontalAlignment.Right:
                    location.X = bounds.Right + margins.Right;
                    break;
                default:
                    location.X = bounds.Left + bounds.Width / 2 - size.Width / 2;
                    break;
            }
            location.X += caption.Offset.X;
            location.Y += caption.Offset.Y;

            return new RectangleF(location, size);
        }

        #endregion

        #region Disposing

        /// <summary>
        /// Removes the resize boxes and the inline editor.
        /// </summary>
        public void Dispose()
        {
            RemoveResizeBoxes();
            if (m_TextBox != null)
            {
                if (m_TextBox.Parent != null)
                    m_TextBox.Parent.Controls.Remove(m_TextBox);
                m_TextBox.Dispose();
                m_TextBox = null;
            }
        }

        #endregion
    }
}
