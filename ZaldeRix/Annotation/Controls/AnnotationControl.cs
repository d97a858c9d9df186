#region Using directives
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Windows.Forms;
using ZaldeRix.Annotation.Visualization;
#endregion

namespace ZaldeRix.Annotation.Controls
{
    /// <summary>
    /// Representation of an annotation item on the screen. This control displays and edits the item.
    /// </summary>
    [PixAnnDescription("DescAnnotationItemControl")]
    [ToolboxItem(false)]
    public class AnnotationControl : TransparentControl
    {
        /// <summary>
        /// Constructs an <see cref="AnnotationControl"/> instance belonging to the specified
        /// <paramref name="item"/>.
        /// </summary>
        /// <param name="item">The annotation item this control shows.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="item"/> argument is a null
        /// reference (Nothing in VB.NET).</exception>
        public AnnotationControl(AnnotationItem item)
        {
            // The constructor rejects a null item before any state is set up, so no half-built
            // control ever exists.
            if (item == null)
                throw new ArgumentNullException("item");

            // The control is never a tab stop; focus is given explicitly on mouse down or up,
            // which also drives selection.
            SetStyle(ControlStyles.Selectable, false);
            base.BackColor = Color.Transparent;
            // Starts with an identity-like transform (normal orientation, scale 1, no offset) so
            // UpdateFromItem can run from the Item setter before a real DrawingTransform is
            // assigned.
            m_DrawingTransform = new AnnotationTransform(PixOrientation.Normal, new PointF(1, 1),
                new PointF(0, 0), new Size(100, 100));
            // The reverse transform must be recomputed whenever the drawing transform changes;
            // both are kept in step here and in the DrawingTransform setter.
            m_ReverseTransform = Transformer.GetReverseTransformation(m_DrawingTransform);
            Item = item;
            Cursor = Cursors.Hand;
        }

        #region Item
        private AnnotationItem m_Item;
        private AnnotationVisualizer m_Visualizer;
        /// <summary>
        /// Gets the annotation item this control displays and edits.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public AnnotationItem Item
        {
            get
            {
                return m_Item;
            }
            // Setting the item disposes the previous item and visualizer, so this control owns the
            // item passed in and callers must not reuse it afterwards.
            private set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Item");
                }
                // Assigning the same item again returns early; without this the item would be
                // disposed and then reattached.
                if (m_Item == value)
                    return; // already set
                if (m_Item != null)
                {
                    m_Item.Changed -= ItemChanged;
                    // Because we created the item object(s) with AnnotationItem.CopyFromInternal()
                    // in AnnotationTrawler.GetItemControls(), we need to dispose the item(s) else
                    // they will sustain handles in the GDI#(+) libraries, forcing the runtime eventually
                    // to start to crawl ...
                    m_Item.Dispose();
                }
                
                // The old editor is hidden before disposal so no editor stays open over a
                // visualizer that no longer exists.
                if (m_Visualizer != null)
                {
                    m_Visualizer.HideEditor();
                    m_Visualizer.Dispose();
                }
                m_Item = value;
                m_Item.Changed += ItemChanged;
                // The visualizer is created after m_Item is set because it is built for this
                // specific item and control.
                m_Visualizer = AnnotationVisualizationFactory.GetVisualizer(m_Item, this);
                UpdateFromItem();
            }
        }
        #endregion

        #region TransformedItem

        private AnnotationItem m_TransformedItem;
        /// <summary>
        /// Gets the annotation item, transformed as specified in the <see cref="DrawingTransform"/> property.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public AnnotationItem TransformedItem
        {
            get { return m_TransformedItem; }
        }

        #endregion

        #region Selected

        private bool m_Selected;
        /// <summary>
        /// Gets or sets a value indicating whether the control is currently selected.
        /// </summary>
        [PixAnnDescription("DescControlSelectionState")]
        [PixAnnCategory("CatBehavior")]
        public bool Selected
        {
            get
            {
                return m_Selected;
            }
            set
            {
                if (m_Selected != value)
                {
                    m_Selected = value;
                    // Resize boxes are recalculated before invalidating, since their visibility
                    // depends on the selected state.
                    m_Visualizer.UpdateResizeBoxes(m_TransformedItem);
                    this.Invalidate();
                    m_Visualizer.OnSelectionChanged();
                    if (m_Selected)
                    {
                        Cursor = Cursors.SizeAll;
                    }
                    else
                    {
                        Cursor = Cursors.Hand;
                    }
                    // The host's cursor only follows this control while the mouse is over it;
                    // otherwise another control's cursor would be overwritten.
                    if (Parent != null && Parent is AnnotationHost && this == TransparentControl.ControlMouseHasEntered)
                    {
                        Parent.Cursor = this.Cursor;
                    }
                    if (SelectedChanged != null)
                    {
                        SelectedChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when the <see cref="Selected"/> state of the control has changed.
        /// </summary>
        public event EventHandler SelectedChanged;

        #endregion

        #region ResizeBoxSize

        /// <summary>Gets or sets the size of the resize boxes shown around the control when it is
        /// selected.</summary>
        [PixAnnDescription("DescDragBoxesSize")]
        [PixAnnCategory("CatAppearance")]
        public int ResizeBoxSize
        {
            get
            {
                return m_Visualizer.ResizeBoxSize;
            }
            set
            {
                // Unchanged sizes return early to avoid recalculating the resize boxes.
                if (m_Visualizer.ResizeBoxSize == value)
                    return;
                m_Visualizer.ResizeBoxSize = value;
                m_Visualizer.UpdateResizeBoxes(m_TransformedItem);
            }
        }

        #endregion

        #region ToolTip

        private string m_ToolTip = "";
        /// <summary>
        /// Gets the tool tip text of the control.
        /// </summary>
        public string ToolTip
        {
            get
            {
                return m_ToolTip;
            }
            set
            {
                if (m_ToolTip == value)
                {
                    return;
                }
                m_ToolTip = value;
                // The host shows a single tooltip, so the text is only pushed to it while the
                // mouse is over this control; otherwise OnMouseEnter applies it later.
                if (Parent != null && Parent is AnnotationHost && this == TransparentControl.ControlMouseHasEntered)
                {
                    ((AnnotationHost)Parent).ToolTip.SetToolTip(Parent, m_ToolTip);
                }
            }
        }

        #endregion

        #region Margins

        private Margins m_Margins = new Margins(0, 0, 0, 0);
        /// <summary>
        /// Gets or the margins of the control surrounding the actual annotation item.
        /// </summary>
        [Browsable(false)]
        public Margins Margins
        {
            get
            {
                return m_Margins;
            }
        }
        #endregion

        #region ItemBounds

        /// <summary>
        /// Gets the bounds that define the boundaries of the annotation item visualizer.
        /// </summary>
        [Browsable(false)]
        public Rectangle ItemBounds
        {
            get
            {
                // Client area minus margins; for a 120x80 control with margins of 10 on each side
                // this gives (10, 10, 100, 60).
                return new Rectangle(m_Margins.Left, m_Margins.Top, Width - m_Margins.Left - m_Margins.Right, Height - m_Margins.Top - m_Margins.Bottom);
            }
        }

        #endregion

        #region BackColor

        /// <summary>
        /// Gets the background color for the visualized annotation item.
        /// </summary>
        [Browsable(false)]
        public override Color BackColor
        {
            get { return base.BackColor; }
            // The assigned value is ignored and the current color written back, so the background
            // stays transparent as set in the constructor.
            set { base.BackColor = BackColor; }
        }

        #endregion

        #region BackgroundImage

        /// <summary>
        /// Gets the background image layered on top of the visualized annotation item.
        /// </summary>
        [Browsable(false)]
        public override Image BackgroundImage
        {
            get { return base.BackgroundImage; }
            set { }
        }

        #endregion

        #region BackgroundImageLayout

        /// <summary>
        /// Gets a value indicating how the background image is layered for the visualized control.
        /// </summary>
        [Browsable(false)]
        public override ImageLayout BackgroundImageLayout
        {
            get { return base.BackgroundImageLayout; }
            set { }
        }

        #endregion

        #region DrawingTransform

        private AnnotationTransform m_DrawingTransform;
        /// <summary>
        /// Gets or sets the transform that should be applied when drawing this item.
        /// </summary>
        public AnnotationTransform DrawingTransform
        {
            get
            {
                return m_DrawingTransform;
            }
            set
            {
                // Equal transforms return early, avoiding a full clone and transform of the item
                // in UpdateFromItem.
                if (m_DrawingTransform.Equals(value))
                    return;
                m_DrawingTransform = value;
                m_ReverseTransform = Transformer.GetReverseTransformation(m_DrawingTransform);
                UpdateFromItem();
            }
        }

        #endregion

        #region ReverseTransform

        private AnnotationTransform m_ReverseTransform;
        /// <summary>
        /// Gets the reverse transform of the current <see cref="DrawingTransform"/> transformation.
        /// </summary>
        [Browsable(false)]
        public AnnotationTransform ReverseTransform
        {
            get { return m_ReverseTransform; }
        }

        #endregion

        #region BoundingResizeBoxMoved

        internal event EventHandler<ResizeBoxMovedEventArgs> BoundingResizeBoxMoved;

        #endregion

        #region Interface methods

        private bool m_SelectionButtonDown;
        private bool m_MoveButtonDown;
        private bool m_SelectOnMouseUp;
        private Point? m_LastToolTipPos;
        private Point m_MoveClickPoint = new Point(0, 0);

        protected override void OnPaintForeground(PaintEventArgs e)
        {
            base.OnPaintForeground(e);

            if (m_Item.Visible)
            {
                // Only PaintOnGraphicsEventArgs carry a back bitmap and patterned-brush flag;
                // ordinary paints draw without them.
                Bitmap backbitmap = (e is PaintOnGraphicsEventArgs) ? ((PaintOnGraphicsEventArgs)e).Bitmap : null;
                bool useBrush = (e is PaintOnGraphicsEventArgs) ? ((PaintOnGraphicsEventArgs)e).UsePatternedBrush : false;
                // The transformed item is in parent coordinates, so the graphics are shifted by
                // the control location; the finally block restores the offset even if drawing
                // throws.
                e.Graphics.TranslateTransform(-Left, -Top);
                try
                {
                    m_Visualizer.DrawItem(e.Graphics, m_TransformedItem, backbitmap, useBrush);
                }
                finally
                {
                    e.Graphics.TranslateTransform(Left, Top);
                }
            }

            if (Selected)
            {
                Rectangle r = ClientRectangle;
                // The selection rectangle is drawn one pixel outside the item bounds on every
                // side, then shrunk by one more because DrawRectangle includes the right and
                // bottom edge.
                r.X += m_Margins.Left - 1;
                r.Y += m_Margins.Top - 1;
                r.Width -= m_Margins.Left + m_Margins.Right - 2;
                r.Height -= m_Margins.Top + m_Margins.Bottom - 2;
                r.Width -= 1;
                r.Height -= 1;

                using (Pen pen = new Pen(SystemColors.Window))
                {
                    pen.Color = SystemColors.Window;
                    pen.DashStyle = DashStyle.Dot;
                    e.Graphics.DrawRectangle(pen, r);

                    // A second dotted pass offset by one dash fills the gaps in the other color,
                    // giving a line visible on both light and dark images.
                    pen.DashOffset = 1;
                    pen.Color = SystemColors.WindowText;
                    e.Graphics.DrawRectangle(pen, r);
                }
            }
        }

        protected override void OnGotFocus(EventArgs e)
        {
            // Focusing this control clears the host's other selections first so only this control
            // ends up selected.
            if (Parent != null && Parent is AnnotationHost)
            {
                ((AnnotationHost)Parent).DropSelection();
            }
            Selected = true;
            base.OnGotFocus(e);
            UpdateFromItem();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            UpdateFromItem();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            // Button state is reset on entering, so a press that started outside the control never
            // counts as a click or drag here.
            m_SelectionButtonDown = false;
            m_MoveButtonDown = false;
            m_LastToolTipPos = null;
            if (Parent != null && Parent is AnnotationHost)
            {
                ((AnnotationHost)Parent).ToolTip.SetToolTip(Parent, m_ToolTip);
            }
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            m_SelectionButtonDown = false;
            m_MoveButtonDown = false;
            if (Parent != null && Parent is AnnotationHost)
            {
                ((AnnotationHost)Parent).ToolTip.RemoveAll();
            }
            base.OnMouseLeave(e);
        }

        protected override void DoOnMouseDown(MouseEventArgs e)
        {
            // Clicks on transparent areas are ignored here and only passed on to the base class.
            if (!IsTransparentPoint(e.Location))
            {
                if (e.Button == MouseButtons.Left)
                {
                    if (Control.ModifierKeys == Keys.Shift)
                    {
                        m_SelectionButtonDown = true;
                    }
                    else if (Control.ModifierKeys == Keys.None)
                    {
                        // Bounds are saved before selecting because selecting can change margins
                        // and move the control; the click point is corrected by that shift below.
                        Rectangle prevBounds = Bounds;

                        // Nasty workaround for inconsistent Selected behavior.
                        //  Problem: if the control is not already selected before this, this will set it
                        //  to be selected, which will change it's bounds on the next UpdateFromItem() because
                        //  of the added selection bounding line.
                        //  Fix: Make a special variable for now to check this, then the bounding rect should stay
                        //  the same here, and we can select once the mouse goes up.

                        m_SelectOnMouseUp = true;

                        if (!Selected)
                        {
                            if (Parent != null && Parent is AnnotationHost)
                            {
                                ((AnnotationHost)Parent).DropSelection();
                            }
                            Focus();
                            Selected = true;
                            // The control was just selected on this press, so mouse up does not
                            // need to select it again.
                            m_SelectOnMouseUp = false;
                        }
                        m_MoveButtonDown = true;
                        m_MoveClickPoint = e.Location;
                        // Keeps the drag anchor in the new client coordinates; if the left edge
                        // moved 3 pixels left, X grows by 3.
                        m_MoveClickPoint.X -= (Bounds.Left - prevBounds.Left);
                        m_MoveClickPoint.Y -= (Bounds.Top - prevBounds.Top);
                    }
                }
            }
            base.DoOnMouseDown(e);
        }

        protected override void DoOnMouseUp(MouseEventArgs e)
        {
            if (!IsTransparentPoint(e.Location))
            {
                if (e.Button == MouseButtons.Left)
                {
                    if (m_SelectionButtonDown)
                    {
                        m_SelectionButtonDown = false;
                        // Shift-click toggles selection, and only if the mouse did not move
                        // between down and up.
                        Selected = !Selected;
                    }
                    if (m_MoveButtonDown)
                    {
                        m_MoveButtonDown = false;
                        // A click on an already selected control without dragging reselects it
                        // alone, dropping other selections.
                        if (m_SelectOnMouseUp)
                        {
                            if (Parent != null && Parent is AnnotationHost)
                            {
                                ((AnnotationHost)Parent).DropSelection();
                            }
                            Focus();
                            Selected = true;
                        }
                        // Otherwise, if the user has clicked text or popup, set the focus
                        else if (Parent != null && Parent is AnnotationHost
                            && ((AnnotationHost)Parent).SelectedControls.Length <= 1 &&
                            !(m_Visualizer is TextVisualizer) &&
                            !(m_Visualizer is PopupVisualizer))
                        {
                            // If there are multiple selected, we don't focus this particular control, so
                            // that the group doesn't get destroyed by changing focus.
                            // The text and popup controls are special as well, these don't move together
                            // with the group, so instead of presenting a bounding box, they are selected
                            // individually.
                            Focus();
                        }
                    }
                }
            }
            base.DoOnMouseUp(e);
        }

        protected override void DoOnMouseMove(MouseEventArgs e)
        {
            if (!IsTransparentPoint(e.Location))
            {
                // Any movement cancels a pending shift-click toggle.
                m_SelectionButtonDown = false;
                // Temporarily disable MouseMove-Tooltips when we're dragging, it is really annoying while dragging
                if (Parent != null && Parent is AnnotationHost && !this.Capture
                    && (!m_LastToolTipPos.HasValue || !m_LastToolTipPos.Value.Equals(e.Location)))
                {
                    m_LastToolTipPos = e.Location;
                }
                else
                {
                    m_LastToolTipPos = null;
                }
                if (m_MoveButtonDown)
                {
                    // Dragging cancels the deferred reselect on mouse up.
                    m_SelectOnMouseUp = false;
                    // The offset is the distance from the press point; a press at (5,5) and a move
                    // to (12,9) gives (7,4).
                    Point difPoint = new Point(e.Location.X - m_MoveClickPoint.X,
                                    e.Location.Y - m_MoveClickPoint.Y);

                    OnBoundingResizeBoxMoved(new ResizeBoxMovedEventArgs(AnchorStyles.None,
                                                difPoint));
                }
            }
            base.DoOnMouseMove(e);
        }

        protected override void DoOnMouseDoubleClick(MouseEventArgs e)
        {
            if (!IsTransparentPoint(e.Location))
            {
                try
                {
                    m_SelectOnMouseUp = false;
                    m_Visualizer.OnMouseDoubleClick(e);
                }
                catch (System.Security.SecurityException) { }
            }
            base.DoOnMouseDoubleClick(e);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Updates the control using the underlying item data.
        /// </summary>
        /// <param name="sender">The object which caused the update.</param>
        /// <param name="e">Event arguments for the event.</param>
        private void ItemChanged(object sender, ChangeEventArgs e)
        {
            UpdateFromItem();
            m_Visualizer.OnItemChanged(sender, e);
        }

        protected override void SetBoundsCore(int x, int y, int width, int height,
            BoundsSpecified specified)
        {
            Rectangle oldBounds = Bounds;
            base.SetBoundsCore(x, y, width, height, specified);
            // Any change of bounds closes an open editor, which would otherwise be left at the old
            // position. Mono's layout also passes unchanged bounds here; those keep it open.
            if (Bounds != oldBounds)
                m_Visualizer.HideEditor();
        }

        protected virtual void UpdateFromItem()
        {
            // The item is cloned under its lock and checked for disposal so a consistent snapshot
            // is drawn.
            lock (m_Item.SyncRoot)
            {
                if (m_Item.IsDisposed)
                {
                    throw new ObjectDisposedException(m_Item.GetType().FullName);
                }
                // Each update replaces the previous transformed clone, so the old one is disposed
                // first.
                if (m_TransformedItem != null)
                {
                    m_TransformedItem.Dispose();
                }
                m_TransformedItem = m_Item.Clone();
            }
            if (m_TransformedItem.IsPreprocessTransformFactorsRequired)
            {
                AnnotationTransform transformation = m_DrawingTransform;
                // The transform is passed by ref so the item can adjust a copy; m_DrawingTransform
                // itself stays unchanged.
                m_TransformedItem.PreprocessTransformFactors(ref transformation);
                m_TransformedItem.Transform(transformation);
            }
            else
            {
                m_TransformedItem.Transform(m_DrawingTransform);
            }
            // The transformed clone is display-only; every attempt to change it is refused.
            m_TransformedItem.Changing += (sender, e) => { e.AllowChange = false; };

            m_Margins = m_Visualizer.ControlExtend(m_TransformedItem);
            // Rather than painting over the control margins the ResizeBox, we extend the margins
            // if the selection boxes are larger then the extended margins. However, this
            // automatically causes the margins to be too broad, even if they are not neccessary.
            int minSpacing = Math.Max(AnnotationEnvironment.FocusDistance,
                                m_Visualizer.ResizeBoxSize / 2 + 1);
            m_Margins.Left = Math.Max(m_Margins.Left, minSpacing);
            m_Margins.Top = Math.Max(m_Margins.Top, minSpacing);
            m_Margins.Right = Math.Max(m_Margins.Right, minSpacing);
            m_Margins.Bottom = Math.Max(m_Margins.Bottom, minSpacing);

            // Control bounds are the rounded item bounds grown by the margins on each side.
            Rectangle itemBounds = Transformer.RoundRectangle(m_TransformedItem.Bounds);
            Bounds = new Rectangle(itemBounds.Left - m_Margins.Left, itemBounds.Top - m_Margins.Top,
                        itemBounds.Width + m_Margins.Left + m_Margins.Right,
                        itemBounds.Height + m_Margins.Top + m_Margins.Bottom);
            if (Visible != m_TransformedItem.Visible)
            {
                Visible = m_TransformedItem.Visible;
            }
            m_Visualizer.UpdateResizeBoxes(m_TransformedItem);
            Invalidate();
        }

        public override bool IsTransparentPoint(Point location)
        {
            // While capturing the mouse the whole control counts as opaque, so a drag keeps
            // receiving events when the pointer leaves the item's shape.
            return !Capture && !m_Visualizer.Includes(location + new Size(Location), m_TransformedItem, m_Selected);
        }

        #endregion

        #region Other

        internal virtual void FocusAfterCreate(AnnotationHost.HostModeType hostMode)
        {
            m_Visualizer.FocusAfterCreate(hostMode);
        }

        internal void ResizeBoxMoved(AnchorStyles anchor, PointF offset, PointF groupOffset, bool inGroup)
        {
            m_Visualizer.ResizeBoxMoved(anchor, offset, groupOffset, inGroup);
        }

        internal void InvokeBoundingResizeBoxMoved(ResizeBoxMovedEventArgs args)
        {
            OnBoundingResizeBoxMoved(args);
        }

        internal virtual void OnBoundingResizeBoxMoved(ResizeBoxMovedEventArgs args)
        {
            // With a listener the move is handed on, for example to move a group; otherwise the
            // visualizer moves just this item with no group offset.
            if (BoundingResizeBoxMoved != null)
            {
                BoundingResizeBoxMoved(this, args);
            }
            else
            {
                m_Visualizer.ResizeBoxMoved(args.Anchor, args.Offset, PointF.Empty, false);
            }
        }

        internal virtual bool DoCreationMouseDown(MouseEventArgs pe)
        {
            return m_Visualizer.DoCreationMouseDown(pe);
        }

        internal virtual bool DoCreationMouseUp(MouseEventArgs pe)
        {
            return m_Visualizer.DoCreationMouseUp(pe);
        }

        internal virtual bool DoCreationMouseMove(MouseEventArgs pe)
        {
            return m_Visualizer.DoCreationMouseMove(pe);
        }

        internal virtual bool DoCreationMouseDoubleClick(MouseEventArgs pe)
        {
            return m_Visualizer.DoCreationMouseDoubleClick(pe);
        }

        internal virtual bool DoCreationMouseCaptureChanged(EventArgs pe)
        {
            return m_Visualizer.DoCreationMouseCaptureChanged(pe);
        }

        internal virtual void DoCreationEnd()
        {
            m_Visualizer.DoCreationEnd();
        }

        #endregion

        #region Disposing

        protected override void Dispose(bool disposing)
        {
            // The visualizer and the transformed item are disposed here; the item belongs to the
            // document and is only unhooked.
            if (disposing)
            {
                if (m_Visualizer != null)
                    m_Visualizer.Dispose();
                if (m_Item != null)
                    m_Item.Changed -= ItemChanged;
                if (m_TransformedItem != null)
                    m_TransformedItem.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
