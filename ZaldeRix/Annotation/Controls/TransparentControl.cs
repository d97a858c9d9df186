/*
 * Lets a Windows Forms control work without its own window handle. It creates a handle only when
 * its parent is not another transparent control. The nearest ancestor that has a handle (the
 * windowful parent) does the painting, invalidation and coordinate mapping for its windowless
 * descendants. Mouse events reaching a windowful instance are hit-tested with GetChildAtPoint and
 * raised again on the windowless child through IInvokableControl, with points shifted into the
 * child's coordinates. Focus, capture, the hovered control and the last cursor position are static
 * fields shared by all instances, so only one windowless control holds each of them at a time.
 */
using System;
using System.Security.Permissions;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using ZaldeRix.WinControls;

namespace ZaldeRix.Annotation.Controls
{
    /// <summary>
    /// Hidden from the designer toolbox. The internal static helpers take an IInvokableControl
    /// rather than this type, and each override calls its helper with this. They return true when
    /// the caller should run the normal base behaviour, and false when the event was handled or
    /// handed to a windowless control.
    /// </summary>
    [ToolboxItem(false)]
    public class TransparentControl : Control, ITransparentControl, IInvokableControl
    {
        #region Variables

        /// <summary>
        /// The control the mouse has entered
        /// </summary>
        static IInvokableControl ms_ControlMouseHasEntered = null;
        /// <summary>
        /// The control with the capture
        /// </summary>
        static IInvokableControl ms_ControlWithMouseCapture = null;
        /// <summary>
        /// The control with the capture with a handle
        /// </summary>
        static IInvokableControl ms_ControlWithMouseCaptureWithHandle = null;
        /// <summary>
        /// The control with the input focus
        /// </summary>
        static IInvokableControl ms_FocusedControl = null;
        /// <summary>
        /// The windowful control with the input focus
        /// </summary>
        static IInvokableControl ms_FocusedControlWindofulParent = null;
        /// <summary>
        /// The flag indicating whether ProcessCmdKey are locked for the focused control
        /// </summary>
        static bool ms_LockProcessCmdKeyForFocusedControl = false;
        /// <summary>
        /// The flag indicating whether ProcessDialogChar are locked for the focused control
        /// </summary>
        static bool ms_LockProcessDialogCharForFocusedControl = false;
        /// <summary>
        /// The flag indicating whether ProcessDialogKey are locked for the focused control
        /// </summary>
        static bool ms_LockProcessDialogKeyForFocusedControl = false;

        /// <summary>
        /// The cursor position
        /// </summary>
        static Point ms_CursorPosition = default(Point);
        /// <summary>
        /// The flag whether <see cref="ms_CursorPosition" /> is initialized
        /// </summary>
        static bool ms_HasCursorPosition = false;

        /// <summary>
        /// default cursor of this control if control does not have handle
        /// </summary>
        Cursor m_ControlCursor = Cursors.Default; // default cursor
        /// <summary>
        /// the flag of a mouse entered the control
        /// </summary>
        bool m_MouseOver = false;

        #endregion

        /// <summary>
        /// Sets the paint and click styles, the default cursor and a transparent back colour. No
        /// handle is made here: CreateHandle decides that later from the parent.
        /// </summary>
        public TransparentControl()
        {
            // ResizeRedraw and the three paint styles make a windowful instance repaint on resize
            // and do all its painting in WM_PAINT through a double buffer.
            // SupportsTransparentBackColor must be on before BackColor is set to Transparent,
            // which Windows Forms otherwise rejects.
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            // The routing helpers below also check StandardClick and StandardDoubleClick on the
            // target child before forwarding click and double-click events to it.
            SetStyle(ControlStyles.StandardClick, true);
            SetStyle(ControlStyles.StandardDoubleClick, true);

            // m_ControlCursor is the cursor that RestoreControlCursor puts back on this control's
            // window. The Cursor setter just below also records it while no handle exists.
            m_ControlCursor = Cursors.Default;
            this.Cursor = Cursors.Default;
            // Assigning through base skips any BackColor override in a derived class.
            base.BackColor = Color.Transparent;
        }

        #region Static Properties

        /// <summary>
        /// Last known cursor position in screen coordinates, set by the mouse helpers from each
        /// event on a windowful control. When nothing is stored, the getter reads
        /// Control.MousePosition and stores it. That value then stays until a helper overwrites it
        /// or HasCursorPosition is cleared.
        /// </summary>
        public static Point CursorPosition
        {
            get
            {
                if (!ms_HasCursorPosition)
                {
                    // Goes through the setter so that ms_HasCursorPosition is set as well.
                    CursorPosition = MousePosition;
                }
                return ms_CursorPosition;
            }
            set
            {
                ms_CursorPosition = value;
                ms_HasCursorPosition = true;
            }
        }

        /// <summary>
        /// OnMouseLeave clears this, so the next CursorPosition read fetches a fresh MousePosition
        /// instead of the stale stored point.
        /// </summary>
        public static bool HasCursorPosition
        {
            get { return ms_HasCursorPosition; }
            set { ms_HasCursorPosition = value; }
        }

        #endregion

        #region Focused

        /// <summary>
        /// A windowless instance cannot hold Win32 focus. It counts as focused when it is the
        /// shared ms_FocusedControl that Focus(IInvokableControl) stored.
        /// </summary>
        public override bool Focused
        {
            get
            {
                if (IsHandleCreated)
                    return base.Focused;
                return ms_FocusedControl == this;
            }
        }

        /// <summary>
        /// A real window is wanted only when there is a parent and that parent is not an
        /// ITransparentControl. A control with no parent, or one placed directly inside another
        /// transparent control, stays windowless. CreateHandle and OnParentChanged both consult
        /// this.
        /// </summary>
        [Browsable(false)]
        public virtual bool ShouldCreateHandle
        {
            get { return (Parent != null && !(Parent is ITransparentControl)); }
        }

        /// <summary>
        /// Declared without override or new, so it hides Control.CanFocus: callers holding a plain
        /// Control reference get the base property instead.
        /// </summary>
        [Browsable(false)]
        public bool CanFocus
        {
            get
            {
                if (IsHandleCreated)
                    return base.CanFocus;
                // Without a handle, only this control's own Visible and Enabled flags are checked;
                // the state of its ancestors is not.
                return (Visible && Enabled);
            }
        }

        /// <summary>
        /// Hides Control.Capture. Reads and writes go through GetCapture and SetCapture. A
        /// windowless control that holds capture through its windowful parent therefore reads true
        /// here, even though the Win32 capture belongs to that parent.
        /// </summary>
        [Browsable(false)]
        public bool Capture
        {
            get { return GetCapture(this); }
            set { SetCapture(this, value); }
        }

        #region Cursor handling

        /// <summary>
        /// The getter and setter keep the windowful control's own cursor apart from a child's
        /// cursor that ControlMouseHasEntered copies onto the window.
        /// </summary>
        public override Cursor Cursor
        {
            get { return base.Cursor; }
            set
            {
                // m_ControlCursor is updated only while there is no handle, or while no windowless
                // child is marked as entered. A child's cursor shown on this window is therefore
                // not recorded as this control's own.
                if (!IsHandleCreated)
                    m_ControlCursor = value;
                else if (ControlMouseHasEntered == null)
                    m_ControlCursor = value;
                // base.Cursor is always set. When a child is entered, m_ControlCursor keeps the
                // earlier cursor for RestoreControlCursor.
                base.Cursor = value;
            }
        }

        #endregion

        #region Paint

        /// <summary>
        /// Paints a background only for a windowful instance; windowless ones show whatever their
        /// host drew beneath them. Transparency is imitated by first drawing the parent and the
        /// siblings behind this control into this Graphics, then filling with BackColor.
        /// </summary>
        protected virtual void DoPaintBackground(PaintEventArgs pe)
        {
            if (IsHandleCreated)
            {
                // With alpha below 255 what lies behind shows through. The parent is drawn with
                // offset (-Left, -Top), so parent coordinates land in this control's client space.
                // For example, with Left 10 and Top 20, parent point (10,20) maps to (0,0).
                // Without a parent, the system window colour stands in.
                if (BackColor.A < 255)
                {
                    if (Parent != null)
                        PaintControlsOnBackground(Parent, pe.Graphics, pe.ClipRectangle, new Point(-Left, -Top));
                    else
                        pe.Graphics.FillRectangle(SystemBrushes.Window, this.ClientRectangle);
                }

                // Alpha 0, as with Transparent, skips the fill. A partial alpha blends over the
                // background copied above.
                if (BackColor.A > 0)
                {
                    using (Brush backBrush = new SolidBrush(this.BackColor))
                    {
                        pe.Graphics.FillRectangle(backBrush, this.ClientRectangle);
                    }
                }
            }
        }

        /// <summary>
        /// Paints the controls onto the background of the TransparentControl in a clipped area
        /// </summary>
        /// <param name="control">The control</param>
        /// <param name="surface">The surface to draw onto</param>
        /// <param name="clip">The clipped area to paint in</param>
        /// <param name="offset">The offset of the surface</param>
        protected virtual void PaintControlsOnBackground(Control control, Graphics surface, Rectangle clip, Point offset)
        {
            // The clip arrives in the surface's current coordinates. Shifting it by -offset puts
            // it in the painted control's coordinates, matching the transform on the next line.
            // For example, offset (-10,-20) moves a clip at (0,0) to (10,20) in the parent.
            clip.Offset(-offset.X, -offset.Y);
            // InvokePaintBackground and InvokePaint are the protected Control methods that run
            // another control's paint methods with given arguments.
            surface.TranslateTransform(offset.X, offset.Y);
            try
            {
                using (PaintEventArgs pe = new PaintEventArgs(surface, clip))
                {
                    InvokePaintBackground(control, pe);
                    InvokePaint(control, pe);
                }

                // Walks from the last index down. In Windows Forms z-order that is back to front,
                // so controls behind this one are drawn first. Reaching this control stops the
                // walk, so siblings in front of it are not copied into its background.
                for (int i = control.Controls.Count - 1; i >= 0; i--)
                {
                    Control child = control.Controls[i];
                    if (child == this)
                        break;
                    // The clip is now in the same space as child.Bounds, so the intersection test
                    // is valid. The child's Location becomes the offset for the next level.
                    if (child.Bounds.IntersectsWith(clip))
                        PaintControlsOnBackground(child, surface, clip, child.Location);
                }
            }
            finally
            {
                // Undoes the translation even when a paint handler throws, so the caller's
                // Graphics keeps its transform.
                surface.TranslateTransform(-offset.X, -offset.Y);
            }
        }

        #endregion

        #endregion
        #region Invalidation

        /// <summary>
        /// These overloads hide Control.Invalidate, so calls through a plain Control reference
        /// bypass them. They all end in the rectangle or region form below.
        /// </summary>
        public new void Invalidate()
        {
            Invalidate(false);
        }
        public new void Invalidate(bool invalidateChildren)
        {
            Invalidate(this.ClientRectangle, invalidateChildren);
        }
        public new void Invalidate(Rectangle rect)
        {
            Invalidate(rect, false);
        }
        public new void Invalidate(Region region)
        {
            Invalidate(region, false);
        }
        /// <summary>
        /// With a handle this is a normal invalidate. Without one, only the nearest windowful
        /// ancestor can repaint, so rect is shifted by this control's offset in that ancestor and
        /// the ancestor is invalidated; invalidateChildren is not passed on. For example, a child
        /// at (5,5) in a windowless panel at (10,10) on a form turns rect (0,0,20,20) into
        /// (15,15,20,20).
        /// </summary>
        public new void Invalidate(Rectangle rect, bool invalidateChildren)
        {
            if (IsHandleCreated)
            {
                base.Invalidate(rect, invalidateChildren);
            }
            else
            {
                Size offset;
                Control parent = GetWindowfulParent(this, out offset);
                IInvokableControl iparent = parent as IInvokableControl;
                // Nothing is invalidated when no ancestor has a handle, or when that ancestor is
                // not an IInvokableControl.
                if (iparent != null)
                {
                    // r is a copy of rect. rect stays in this control's coordinates for the
                    // Invalidated event that is raised on this control just after.
                    Rectangle r = rect;
                    r.Offset(offset.Width, offset.Height);
                    iparent.Control.Invalidate(r);

                    ((IInvokableControl)this).InvokeInvalidated(new InvalidateEventArgs(rect));
                }
            }
        }
        /// <summary>
        /// Routes through the static helper so that other IInvokableControl classes can share the
        /// region logic.
        /// </summary>
        public new void Invalidate(Region region, bool invalidateChildren)
        {
            Invalidate((IInvokableControl)this, region, invalidateChildren);
        }
        /// <summary>
        /// Same scheme as the rectangle form. The region is rebuilt from its region data before it
        /// is translated, so the caller's Region is not moved, and the copy is disposed after use.
        /// </summary>
        internal static void Invalidate(IInvokableControl control, Region region, bool invalidateChildren)
        {
            if (control.Control.IsHandleCreated)
            {
                control.Control.Invalidate(region, invalidateChildren);
            }
            else
            {
                Size offset;
                Control parent = GetWindowfulParent(control.Control, out offset);
                IInvokableControl iparent = parent as IInvokableControl;
                if (iparent != null)
                {
                    using (Region r = new Region(region.GetRegionData()))
                    {
                        r.Translate(offset.Width, offset.Height);
                        iparent.Control.Invalidate(r);

                        // A Graphics from the ancestor is needed only because Region.GetBounds
                        // takes one. The bounds come from the untranslated region, so the
                        // Invalidated event gets this control's own coordinates.
                        using (Graphics g = iparent.Control.CreateGraphics())
                        {
                            // Ensure that the reactangle is integral (i.e. no partial pixels at the edges)
                            control.InvokeInvalidated(new InvalidateEventArgs(Transformer.RoundRectangle(region.GetBounds(g))));
                        }
                    }
                }
            }
        }

        #endregion

        #region Matrix functions

        /// <summary>
        /// Turns a point in parent's client coordinates into child's coordinates by subtracting the
        /// Location of windowless controls from child upward. With child directly inside parent,
        /// (30,40) and a child at (10,15) give (20,25). Equal parent and child return pt unchanged,
        /// and so does a walk that runs out of IInvokableControl ancestors without reaching parent.
        /// </summary>
        internal static Point PointToChild(Point pt, IInvokableControl parent, IInvokableControl child)
        {
            if (parent != child)
            {
                Point p = pt;
                IInvokableControl c = child;
                IInvokableControl current = child.Control.Parent as IInvokableControl;
                while (current != null)
                {
                    // A control with its own handle ends the walk, and the point converted up to
                    // there is returned.
                    if (c.Control.IsHandleCreated)
                        return p;
                    Rectangle r = c.Control.Bounds;
                    p.X -= r.X;
                    p.Y -= r.Y;
                    if (current == parent)
                        return p;
                    current = c.Control.Parent as IInvokableControl;
                    c = current;
                }
            }
            return pt;
        }

        #region PointTo...

        /// <summary>
        /// Hides Control.PointToClient so that a windowless instance converts through its windowful
        /// ancestor.
        /// </summary>
        public Point PointToClient(Point point)
        {
            return PointToClient((IInvokableControl)this, point);
        }
        /// <summary>
        /// Without a handle, the screen point is first converted into the windowful ancestor's
        /// client space. It is then shifted back by this control's offset in that ancestor. For
        /// example, ancestor point (50,60) with offset (15,15) gives (35,45). When no
        /// IInvokableControl ancestor exists, the point is returned as given.
        /// </summary>
        internal static Point PointToClient(IInvokableControl control, Point point)
        {
            if (control.Control.IsHandleCreated)
                return control.Control.PointToClient(point);
            else
            {
                Size offset;
                Control parent = GetWindowfulParent(control.Control, out offset);
                IInvokableControl iparent = parent as IInvokableControl;
                if (iparent != null)
                {
                    point = iparent.Control.PointToClient(point);
                    point.Offset(-offset.Width, -offset.Height);
                }
                return point;
            }
        }
        /// <summary>
        /// Entry point for code holding a plain Control. IInvokableControl instances take the
        /// windowless-aware path; other controls use the standard conversion.
        /// </summary>
        public static Point PointToClient(Control control, Point point)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            if (control is IInvokableControl)
                return PointToClient((IInvokableControl)control, point);
            else
                return control.PointToClient(point);
        }
        public Point PointToScreen(Point point)
        {
            return PointToScreen((IInvokableControl)this, point);
        }
        /// <summary>
        /// The reverse of PointToClient: adds the offset, then lets the windowful ancestor map to
        /// the screen.
        /// </summary>
        internal static Point PointToScreen(IInvokableControl control, Point point)
        {
            if (control.Control.IsHandleCreated)
            {
                return control.Control.PointToScreen(point);
            }
            else
            {
                Size offset;
                Control parent = GetWindowfulParent(control.Control, out offset);
                // The offset is empty when no ancestor has a handle. With a windowful ancestor
                // that is not an IInvokableControl, the result is left in that ancestor's client
                // coordinates.
                point.Offset(offset.Width, offset.Height);
                IInvokableControl iparent = parent as IInvokableControl;
                if (iparent != null)
                {
                    return iparent.Control.PointToScreen(point);
                }
                return point;
            }
        }
        public static Point PointToScreen(Control control, Point point)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            if (control is IInvokableControl)
                return PointToScreen((IInvokableControl)control, point);
            else
                return control.PointToScreen(point);
        }

        /// <summary>
        /// Maps a point in control's coordinates to its nearest windowful ancestor by adding
        /// Locations. For example, (0,0) in a control at (5,5) inside a windowless panel at (10,10)
        /// on a form gives (15,15). A control that already has a handle gets the point back
        /// unchanged.
        /// </summary>
        public static Point PointToWindowfulParent(Control control, Point pt)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            if (!control.IsHandleCreated)
            {
                // Stops at the first control with a handle, whose Location is not added. It also
                // stops at a windowless control with no parent, whose Location is likewise not
                // added.
                for (Control current = control; !current.IsHandleCreated && current.Parent != null; current = current.Parent)
                {
                    pt.Offset(current.Location);
                }
            }

            return pt;
        }

        #endregion

        #region RectangleTo...

        public Rectangle RectangleToClient(Rectangle rectangle)
        {
            return RectangleToClient((IInvokableControl)this, rectangle);
        }
        /// <summary>
        /// Rectangle version of PointToClient: converts to the windowful ancestor's client space,
        /// then subtracts the offset. It returns the rectangle unchanged when no IInvokableControl
        /// ancestor exists.
        /// </summary>
        internal static Rectangle RectangleToClient(IInvokableControl control, Rectangle rectangle)
        {
            if (control.Control.IsHandleCreated)
                return control.Control.RectangleToClient(rectangle);
            else
            {
                Size offset;
                Control parent = GetWindowfulParent(control.Control, out offset);
                IInvokableControl iparent = parent as IInvokableControl;
                if (iparent != null)
                {
                    rectangle = iparent.Control.RectangleToClient(rectangle);
                    rectangle.Offset(-offset.Width, -offset.Height);
                }
                return rectangle;
            }
        }
        /// <summary>
        /// Chooses between the windowless-aware and the standard conversion, as
        /// PointToClient(Control, Point) does.
        /// </summary>
        public static Rectangle RectangleToClient(Control control, Rectangle rectangle)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            if (control is IInvokableControl)
                return RectangleToClient((IInvokableControl)control, rectangle);
            else
                return control.RectangleToClient(rectangle);
        }
        public Rectangle RectangleToScreen(Rectangle rectangle)
        {
            return RectangleToScreen((IInvokableControl)this, rectangle);
        }
        /// <summary>
        /// Rectangle version of PointToScreen: the offset is added first, then the ancestor maps to
        /// the screen.
        /// </summary>
        internal static Rectangle RectangleToScreen(IInvokableControl control, Rectangle rectangle)
        {
            if (control.Control.IsHandleCreated)
            {
                return control.Control.RectangleToScreen(rectangle);
            }
            else
            {
                Size offset;
                Control parent = GetWindowfulParent(control.Control, out offset);
                // The size of the rectangle is kept; only its location is moved by the offset.
                rectangle.Offset(offset.Width, offset.Height);
                IInvokableControl iparent = parent as IInvokableControl;
                if (iparent != null)
                {
                    return iparent.Control.RectangleToScreen(rectangle);
                }
                return rectangle;
            }
        }
        public static Rectangle RectangleToScreen(Control control, Rectangle rectangle)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            if (control is IInvokableControl)
                return RectangleToScreen((IInvokableControl)control, rectangle);
            else
                return control.RectangleToScreen(rectangle);
        }

        #endregion

        #endregion

        #region GetChildAtPoint

        /// <summary>
        /// These overloads hide Control.GetChildAtPoint. The public forms throw away the adjusted
        /// point that the ref overload produces.
        /// </summary>
        public Control GetChildAtPoint(Point point)
        {
            return GetChildAtPoint(point, GetChildAtPointSkip.None);
        }
        public Control GetChildAtPoint(Point point, GetChildAtPointSkip skip)
        {
            return GetChildAtPoint(ref point, skip);
        }
        /// <summary>
        /// point is in this control's coordinates. Points outside its size give null; the test
        /// includes the right and bottom edges, so a point exactly at Width or Height still passes.
        /// On a hit, point is left in the returned control's coordinates.
        /// </summary>
        internal virtual Control GetChildAtPoint(ref Point point, GetChildAtPointSkip skip)
        {
            if (point.X < 0 || point.Y < 0 || point.X > Bounds.Size.Width || point.Y > Bounds.Size.Height)
                return null;

            return GetChildAtPoint(this.Controls, ref point, skip);
        }

        /// <summary>
        /// Walks the collection in index order. In Windows Forms that is front to back, so the
        /// topmost hit wins.
        /// </summary>
        internal virtual Control GetChildAtPoint(Control.ControlCollection controls, ref Point point, GetChildAtPointSkip skip)
        {
            foreach (object it in controls)
            {
                Control itControl = it as Control;
                if (itControl != null)
                {
                    if (itControl.Bounds.Contains(point))
                    {
                        // With skip None every hit counts. Otherwise an invisible child is passed
                        // over only when skip has Invisible, and a disabled child only when skip
                        // has Disabled. The Transparent flag is not tested here.
                        if (skip == GetChildAtPointSkip.None ||
                            ((itControl.Visible || (skip & GetChildAtPointSkip.Invisible) == 0) &&
                             (itControl.Enabled || (skip & GetChildAtPointSkip.Disabled) == 0)))
                        {
                            Control result;
                            // ptOriginal lets the search go on with later siblings in the parent's
                            // coordinates if this child proves transparent. ptChild keeps the
                            // point in the child's coordinates for that test.
                            Point ptOriginal = point;
                            point.X -= itControl.Bounds.X;
                            point.Y -= itControl.Bounds.Y;
                            Point ptChild = point;
                            IInvokableControl iitControl = itControl as IInvokableControl;
                            if (iitControl != null)
                            {
                                result = iitControl.GetChildAtPoint(ref point, skip);
                            }
                            else
                            {
                                // A standard control's GetChildAtPoint does not adjust the point.
                                // The point is therefore taken through screen coordinates to get
                                // it into the found grandchild's client space.
                                Point ptWindowful = itControl.PointToScreen(point);
                                result = itControl.GetChildAtPoint(point, skip);
                                if (result != null)
                                {
                                    point = result.PointToClient(ptWindowful);
                                }
                            }
                            // With no deeper hit, the child itself is the answer, unless it is an
                            // IInvokableControl that reports the point as transparent. In that
                            // case the controls beneath it get a chance.
                            if (result == null)
                            {
                                if (iitControl != null && iitControl.IsTransparentPoint(ptChild))
                                {
                                    point = ptOriginal;
                                    continue;
                                }
                                else
                                    return itControl;
                            }
                            else
                                return result;
                        }
                    }
                }
            }

            return null;
        }

        #endregion

        #region Focus Handling

        /// <summary>
        /// Hooked onto the windowful parent of the focused windowless control. Disabling that
        /// parent drops the windowless focus.
        /// </summary>
        private static void Control_EnabledChanged(object sender, EventArgs e)
        {
            if (!(((Control)sender).Enabled))
            {
                ResetFocusInternal();
            }
        }

        /// <summary>
        /// Hiding the windowful parent drops the windowless focus in the same way.
        /// </summary>
        private static void Control_VisibleChanged(object sender, EventArgs e)
        {
            if (!(((Control)sender).Visible))
            {
                ResetFocusInternal();
            }
        }

        /// <summary>
        /// Hides Control.Focus. A windowless instance moves the shared focus state to itself, and
        /// its windowful parent takes the real focus.
        /// </summary>
        public new void Focus()
        {
            if (IsHandleCreated)
            {
                base.Focus();
            }
            else
            {
                Focus((IInvokableControl)this);
            }
        }
        /// <summary>
        /// Returns true when focus was cleared, moved, or already on control. It returns false for
        /// a control with a handle, or when the windowful parent is missing, not an
        /// IInvokableControl, or unable to focus. A null control clears the windowless focus.
        /// </summary>
        internal static bool Focus(IInvokableControl control)
        {
            if (control == null)
            {
                ResetFocusInternal();
                return true;
            }
            if (control.Control.IsHandleCreated)
                return false;

            // Asking to focus the control that already has the windowless focus changes nothing
            // and returns true.
            if (ms_FocusedControl != control)
            {
                IInvokableControl parent = GetWindowfulParent(control.Control) as IInvokableControl;
                if (parent == null || !parent.CanFocus)
                {
                    return false;
                }
                // The handlers are removed from the old parent before
                // ms_FocusedControlWindofulParent is replaced, and attached to the new one
                // afterwards, so they follow the current parent.
                UnsubscribeFromFocusedControlEvents();
                IInvokableControl temp = ms_FocusedControl;
                ms_FocusedControl = control;
                ms_FocusedControlWindofulParent = parent;

                // The old control's LostFocus is raised after the switch, so its handlers already
                // see the new control as focused.
                if (temp != null)
                {
                    temp.InvokeLostFocus(EventArgs.Empty);
                }
                // A LostFocus handler could call Focus or clear focus again. The fields are
                // therefore checked again before the handlers are attached.
                if (ms_FocusedControl == null || ms_FocusedControlWindofulParent == null)
                    return false;
                SubscribeToFocusedControlEvents();

                // If the parent lacks Win32 focus, focusing it raises its GotFocus, which this
                // class's OnGotFocus forwards to the windowless control. Otherwise no window
                // message will come, so GotFocus is raised here directly.
                if (!ms_FocusedControlWindofulParent.Control.Focused)
                    ms_FocusedControlWindofulParent.Control.Focus();
                else
                {
                    ms_FocusedControl.InvokeGotFocus(EventArgs.Empty);
                }
            }

            return true;
        }
        /// <summary>
        /// null is ignored here, while Focus(IInvokableControl) treats null as clearing focus. A
        /// windowless control that is not an IInvokableControl is cast to null and so clears the
        /// windowless focus.
        /// </summary>
        public static void Focus(Control control)
        {
            if (control != null)
            {
                if (control.IsHandleCreated)
                    control.Focus();
                else
                    Focus(control as IInvokableControl);
            }
        }

        /// <summary>
        /// Does nothing when no windowless control is focused. The fields are cleared before the
        /// Focused check, so a windowless control now reads false and gets LostFocus. A windowful
        /// one that still holds Win32 focus does not.
        /// </summary>
        private static void ResetFocusInternal()
        {
            if (ms_FocusedControl != null)
            {
                UnsubscribeFromFocusedControlEvents();
                IInvokableControl previous = ms_FocusedControl;
                ms_FocusedControl = null;
                ms_FocusedControlWindofulParent = null;

                if (!previous.Control.Focused)
                    previous.InvokeLostFocus(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Both this method and UnsubscribeFromFocusedControlEvents act on the parent stored at
        /// call time. Callers must pair them around any change of ms_FocusedControlWindofulParent.
        /// </summary>
        private static void SubscribeToFocusedControlEvents()
        {
            if (ms_FocusedControlWindofulParent != null)
            {
                ms_FocusedControlWindofulParent.Control.EnabledChanged += Control_EnabledChanged;
                ms_FocusedControlWindofulParent.Control.VisibleChanged += Control_VisibleChanged;
            }
        }

        private static void UnsubscribeFromFocusedControlEvents()
        {
            if (ms_FocusedControlWindofulParent != null)
            {
                ms_FocusedControlWindofulParent.Control.EnabledChanged -= Control_EnabledChanged;
                ms_FocusedControlWindofulParent.Control.VisibleChanged -= Control_VisibleChanged;
            }
        }

        /// <summary>
        /// When this control is the focus host of a windowless control, GotFocus goes to that
        /// control and this control's own GotFocus event is not raised.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            if (OnGotFocus(this, e))
                base.OnGotFocus(e);
        }
        internal static bool OnGotFocus(IInvokableControl control, EventArgs e)
        {
            if (control == ms_FocusedControlWindofulParent && ms_FocusedControl != null)
            {
                ms_FocusedControl.InvokeGotFocus(e);
                return false;
            }

            return true;
        }
        protected override void OnLostFocus(EventArgs e)
        {
            if (OnLostFocus(this, e))
                base.OnLostFocus(e);
        }
        /// <summary>
        /// The host losing Win32 focus also ends the windowless focus. ResetFocusInternal then
        /// raises LostFocus on the windowless control, and the host's own LostFocus is suppressed.
        /// </summary>
        internal static bool OnLostFocus(IInvokableControl control, EventArgs e)
        {
            if (control == ms_FocusedControlWindofulParent)
            {
                ResetFocusInternal();
                return false;
            }

            return true;
        }

        /// <summary>
        /// result carries the windowless control's answer back whenever the helper returns false.
        /// </summary>
        protected override bool IsInputChar(char charCode)
        {
            bool result = false;
            if (IsInputChar(this, charCode, ref result))
                return base.IsInputChar(charCode);
            else
                return result;
        }
        /// <summary>
        /// Applies only to the focus host of a focused windowless control; any other control
        /// answers through the base method.
        /// </summary>
        internal static bool IsInputChar(IInvokableControl control, char charCode, ref bool result)
        {
            if (control == ms_FocusedControlWindofulParent && ms_FocusedControl != null)
            {
                result = ms_FocusedControl.InvokeIsInputChar(charCode);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Same forwarding as IsInputChar, for keys, so the windowless control decides which keys
        /// reach its KeyDown.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            bool result = false;
            if (IsInputKey(this, keyData, ref result))
                return base.IsInputKey(keyData);
            else
                return result;
        }
        internal static bool IsInputKey(IInvokableControl control, Keys keyData, ref bool result)
        {
            if (control == ms_FocusedControlWindofulParent && ms_FocusedControl != null)
            {
                result = ms_FocusedControl.InvokeIsInputKey(keyData);
                return false;
            }

            return true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (OnKeyDown(this, e))
                base.OnKeyDown(e);
        }
        /// <summary>
        /// Key events reaching the focus host are raised only on the focused windowless control;
        /// the host's own key handlers do not run. KeyPress and KeyUp below follow the same rule.
        /// </summary>
        internal static bool OnKeyDown(IInvokableControl control, KeyEventArgs e)
        {
            if (control == ms_FocusedControlWindofulParent && ms_FocusedControl != null)
            {
                ms_FocusedControl.InvokeKeyDown(e);
                return false;
            }

            return true;
        }
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (OnKeyPress(this, e))
                base.OnKeyPress(e);
        }
        internal static bool OnKeyPress(IInvokableControl control, KeyPressEventArgs e)
        {
            if (control == ms_FocusedControlWindofulParent && ms_FocusedControl != null)
            {
                ms_FocusedControl.InvokeKeyPress(e);
                return false;
            }

            return true;
        }
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (OnKeyUp(this, e))
                base.OnKeyUp(e);
        }
        internal static bool OnKeyUp(IInvokableControl control, KeyEventArgs e)
        {
            if (control == ms_FocusedControlWindofulParent && ms_FocusedControl != null)
            {
                ms_FocusedControl.InvokeKeyUp(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The LinkDemand attribute matches the one on Control.ProcessCmdKey, which this overrides.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            bool result = false;
            if (ProcessCmdKey(this, ref msg, keyData, ref result))
                return base.ProcessCmdKey(ref msg, keyData);
            else
                return result;
        }
        /// <summary>
        /// Control.ProcessCmdKey passes unhandled keys on to the parent's ProcessCmdKey, so the
        /// windowless control's call can come back to the host. While the lock flag is set, that
        /// call takes the normal base path instead of forwarding again.
        /// </summary>
        internal static bool ProcessCmdKey(IInvokableControl control, ref Message msg, Keys keyData, ref bool result)
        {
            if (control != ms_FocusedControlWindofulParent)
                return true;

            if (ms_LockProcessCmdKeyForFocusedControl)
                return true;
            ms_LockProcessCmdKeyForFocusedControl = true;

            if (ms_FocusedControl != null)
            {
                // With no focused windowless control, result stays false and the host still skips
                // its base processing.
                result = ms_FocusedControl.InvokeProcessCmdKey(ref msg, keyData);
            }

            ms_LockProcessCmdKeyForFocusedControl = false;
            return false;
        }
        [UIPermission(SecurityAction.LinkDemand, Window = UIPermissionWindow.AllWindows)]
        protected override bool ProcessDialogChar(char charCode)
        {
            bool result = false;
            if (ProcessDialogChar(this, charCode, ref result))
                return base.ProcessDialogChar(charCode);
            else
                return result;
        }
        /// <summary>
        /// Same forwarding and re-entry lock as ProcessCmdKey, with its own flag.
        /// </summary>
        internal static bool ProcessDialogChar(IInvokableControl control, char charCode, ref bool result)
        {
            if (control != ms_FocusedControlWindofulParent)
                return true;

            if (ms_LockProcessDialogCharForFocusedControl)
                return true;
            ms_LockProcessDialogCharForFocusedControl = true;

            if (ms_FocusedControl != null)
            {
                result = ms_FocusedControl.InvokeProcessDialogChar(charCode);
            }

            ms_LockProcessDialogCharForFocusedControl = false;
            return false;
        }
        [UIPermission(SecurityAction.LinkDemand, Window = UIPermissionWindow.AllWindows)]
        protected override bool ProcessDialogKey(Keys keyData)
        {
            bool result = false;
            if (ProcessDialogKey(this, keyData, ref result))
                return base.ProcessDialogKey(keyData);
            else
                return result;
        }
        /// <summary>
        /// Same forwarding and re-entry lock as ProcessCmdKey, for dialog keys, with its own flag.
        /// </summary>
        internal static bool ProcessDialogKey(IInvokableControl control, Keys keyData, ref bool result)
        {
            if (control != ms_FocusedControlWindofulParent)
                return true;

            if (ms_LockProcessDialogKeyForFocusedControl)
                return true;
            ms_LockProcessDialogKeyForFocusedControl = true;

            if (ms_FocusedControl != null)
            {
                result = ms_FocusedControl.InvokeProcessDialogKey(keyData);
            }

            ms_LockProcessDialogKeyForFocusedControl = false;
            return false;
        }

        #endregion

        #region Processible Event Args

        /// <summary>
        /// EventArgs that a handler can mark as Processed. The click overrides pass one to the base
        /// handlers of a windowful instance and stop routing once a handler sets it.
        /// </summary>
        internal class ProcessibleEventArgs : EventArgs, IProcessableEventArgs
        {
            private bool m_Processed = false;

            public bool Processed
            {
                get { return m_Processed; }
                set { m_Processed = value; }
            }
        }

        /// <summary>
        /// Mouse version that copies the button, click count, position and wheel delta from the
        /// original event. Handlers receive this copy, so Processed set on it is seen by the
        /// override.
        /// </summary>
        internal class ProcessibleMouseEventArgs : MouseEventArgs, IProcessableEventArgs
        {
            private bool m_Processed = false;

            public ProcessibleMouseEventArgs(MouseButtons button, int clicks, int x, int y, int delta)
                : base(button, clicks, x, y, delta)
            { }
            public ProcessibleMouseEventArgs(MouseEventArgs args)
                : this(args.Button, args.Clicks, args.X, args.Y, args.Delta)
            { }

            public bool Processed
            {
                get { return m_Processed; }
                set { m_Processed = value; }
            }
        }


        #endregion

        #region On...

        #region Click

        /// <summary>
        /// Sealed: derived classes override DoOnClick instead. A windowful instance first raises
        /// its own Click. If no handler marks it Processed, the click is routed to a windowless
        /// child, and DoOnClick runs only when nothing took it.
        /// </summary>
        protected sealed override void OnClick(EventArgs e)
        {
            if (IsHandleCreated)
            {
                ProcessibleEventArgs pArgs = new ProcessibleEventArgs();
                // Click handlers of a windowful instance receive this ProcessibleEventArgs, not
                // the original MouseEventArgs.
                base.OnClick(pArgs);
                if (pArgs.Processed)
                    return;
            }

            if (OnClick(this, e))
                DoOnClick(e);
        }
        /// <summary>
        /// A windowful instance already raised Click above, so it is not raised again. A windowless
        /// instance, whose click arrives forwarded from its host, raises Click here.
        /// </summary>
        protected virtual void DoOnClick(EventArgs e)
        {
            if (!IsHandleCreated)
                base.OnClick(e);
        }
        /// <summary>
        /// Only a MouseEventArgs on a windowful control is routed, since a position is needed.
        /// </summary>
        internal static bool OnClick(IInvokableControl control, EventArgs e)
        {
            MouseEventArgs args = e as MouseEventArgs;
            if (args != null && control.Control.IsHandleCreated)
            {
                // When the host holds capture for itself rather than for a windowless child,
                // routing is skipped and the host handles the click.
                if (ControlWithMouseCapture != null || !control.Capture)
                {
                    Point cur = new Point(args.X, args.Y);

                    // A windowless control with capture gets the click even outside its bounds.
                    // The host's own click is suppressed even when the style or transparency check
                    // stops the forward.
                    if (ControlWithMouseCapture != null)
                    {
                        if (ControlWithMouseCapture.GetStyle(ControlStyles.StandardClick))
                        {
                            cur = PointToChild(cur, control, ControlWithMouseCapture);
                            if (!ControlWithMouseCapture.IsTransparentPoint(cur))
                                ControlWithMouseCapture.InvokeClick(new MouseEventArgs(args.Button, args.Clicks, cur.X, cur.Y, args.Delta));
                        }
                        return false;
                    }

                    // cur comes back in the found child's coordinates.
                    Control child = control.GetChildAtPoint(ref cur, GetChildAtPointSkip.Invisible | GetChildAtPointSkip.Disabled);

                    if (child != null)
                    {
                        IInvokableControl icontrol = child as IInvokableControl;
                        if (icontrol != null && icontrol.GetStyle(ControlStyles.StandardClick))
                            icontrol.InvokeClick(new MouseEventArgs(args.Button, args.Clicks, cur.X, cur.Y, args.Delta));

                        // A hit on a standard windowed child also returns false, so the host
                        // raises no click for that point.
                        return false;
                    }
                }
            }

            return true;
        }

        #endregion

        #region DoubleClick

        /// <summary>
        /// Sealed, with the same flow as OnClick; derived classes override DoOnDoubleClick.
        /// </summary>
        protected sealed override void OnDoubleClick(EventArgs e)
        {
            if (IsHandleCreated)
            {
                ProcessibleEventArgs pArgs = new ProcessibleEventArgs();
                base.OnDoubleClick(pArgs);
                if (pArgs.Processed)
                    return;
            }

            if (OnDoubleClick(this, e))
                DoOnDoubleClick(e);
        }
        protected virtual void DoOnDoubleClick(EventArgs e)
        {
            if (!IsHandleCreated)
                base.OnDoubleClick(e);
        }
        /// <summary>
        /// Same routing as OnClick. GetStyle with both flags requires the target to have
        /// StandardClick and StandardDoubleClick together.
        /// </summary>
        internal static bool OnDoubleClick(IInvokableControl control, EventArgs e)
        {
            MouseEventArgs args = e as MouseEventArgs;
            if (args != null && control.Control.IsHandleCreated)
            {
                if (ControlWithMouseCapture != null || !control.Capture)
                {
                    Point cur = new Point(args.X, args.Y);

                    if (ControlWithMouseCapture != null)
                    {
                        if (ControlWithMouseCapture.GetStyle(ControlStyles.StandardClick | ControlStyles.StandardDoubleClick))
                        {
                            cur = PointToChild(cur, control, ControlWithMouseCapture);
                            if (!ControlWithMouseCapture.IsTransparentPoint(cur))
                                ControlWithMouseCapture.InvokeDoubleClick(new MouseEventArgs(args.Button, args.Clicks, cur.X, cur.Y, args.Delta));
                        }
                        return false;
                    }

                    Control child = control.GetChildAtPoint(ref cur, GetChildAtPointSkip.Invisible | GetChildAtPointSkip.Disabled);

                    if (child != null)
                    {
                        IInvokableControl icontrol = child as IInvokableControl;
                        if (icontrol != null && icontrol.GetStyle(ControlStyles.StandardClick | ControlStyles.StandardDoubleClick))
                            icontrol.InvokeDoubleClick(new MouseEventArgs(args.Button, args.Clicks, cur.X, cur.Y, args.Delta));

                        return false;
                    }
                }
            }

            return true;
        }

        #endregion

        #region MouseClick

        /// <summary>
        /// Sealed, with the same flow as OnClick; derived classes override DoOnMouseClick.
        /// </summary>
        protected sealed override void OnMouseClick(MouseEventArgs e)
        {
            if (IsHandleCreated)
            {
                ProcessibleMouseEventArgs pArgs = new ProcessibleMouseEventArgs(e);
                base.OnMouseClick(pArgs);
                if (pArgs.Processed)
                    return;
            }

            if (OnMouseClick(this, e))
                DoOnMouseClick(e);
        }
        protected virtual void DoOnMouseClick(MouseEventArgs e)
        {
            if (!IsHandleCreated)
                base.OnMouseClick(e);
        }
        /// <summary>
        /// Same routing as OnClick, with the MouseEventArgs passed on directly.
        /// </summary>
        internal static bool OnMouseClick(IInvokableControl control, MouseEventArgs e)
        {
            // Every mouse helper records the event's screen position here. OnControlRemoved later
            // uses it to replay a move.
            if (control.Control.IsHandleCreated)
                CursorPosition = control.Control.PointToScreen(new Point(e.X, e.Y));

            if (control.Control.IsHandleCreated)
            {
                if (ControlWithMouseCapture != null || !control.Capture)
                {
                    Point cur = new Point(e.X, e.Y);

                    if (ControlWithMouseCapture != null)
                    {
                        if (ControlWithMouseCapture.GetStyle(ControlStyles.StandardClick))
                        {
                            cur = PointToChild(cur, control, ControlWithMouseCapture);
                            if (!ControlWithMouseCapture.IsTransparentPoint(cur))
                                ControlWithMouseCapture.InvokeMouseClick(new MouseEventArgs(e.Button, e.Clicks, cur.X, cur.Y, e.Delta));
                        }
                        return false;
                    }

                    Control child = control.GetChildAtPoint(ref cur, GetChildAtPointSkip.Invisible | GetChildAtPointSkip.Disabled);

                    if (child != null)
                    {
                        IInvokableControl icontrol = child as IInvokableControl;
                        if (icontrol != null && icontrol.GetStyle(ControlStyles.StandardClick))
                            icontrol.InvokeMouseClick(new MouseEventArgs(e.Button, e.Clicks, cur.X, cur.Y, e.Delta));

                        return false;
                    }
                }
            }

            return true;
        }

        #endregion

        #region MouseDoubleClick

        /// <summary>
        /// Sealed, with the same flow as OnClick; derived classes override DoOnMouseDoubleClick.
        /// </summary>
        protected sealed override void OnMouseDoubleClick(MouseEventArgs e)
        {
            if (IsHandleCreated)
            {
                ProcessibleMouseEventArgs pArgs = new ProcessibleMouseEventArgs(e);
                base.OnMouseDoubleClick(pArgs);
                if (pArgs.Processed)
                    return;
            }

            if (OnMouseDoubleClick(this, e))
                DoOnMouseDoubleClick(e);
        }
        protected virtual void DoOnMouseDoubleClick(MouseEventArgs e)
        {
            if (!IsHandleCreated)
                base.OnMouseDoubleClick(e);
        }
        /// <summary>
        /// Same routing as OnDoubleClick, including the two-style check, for MouseDoubleClick.
        /// </summary>
        internal static bool OnMouseDoubleClick(IInvokableControl control, MouseEventArgs e)
        {
            if (control.Control.IsHandleCreated)
                CursorPosition = control.Control.PointToScreen(new Point(e.X, e.Y));

            if (control.Control.IsHandleCreated)
            {
                if (ControlWithMouseCapture != null || !control.Capture)
                {
                    Point cur = new Point(e.X, e.Y);

                    if (ControlWithMouseCapture != null)
                    {
                        if (ControlWithMouseCapture.GetStyle(ControlStyles.StandardClick | ControlStyles.StandardDoubleClick))
                        {
                            cur = PointToChild(cur, control, ControlWithMouseCapture);
                            if (!ControlWithMouseCapture.IsTransparentPoint(cur))
                                ControlWithMouseCapture.InvokeMouseDoubleClick(new MouseEventArgs(e.Button, e.Clicks, cur.X, cur.Y, e.Delta));
                        }
                        return false;
                    }

                    Control child = control.GetChildAtPoint(ref cur, GetChildAtPointSkip.Invisible | GetChildAtPointSkip.Disabled);

                    if (child != null)
                    {
                        IInvokableControl icontrol = child as IInvokableControl;
                        if (icontrol != null && icontrol.GetStyle(ControlStyles.StandardClick | ControlStyles.StandardDoubleClick))
                            icontrol.InvokeMouseDoubleClick(new MouseEventArgs(e.Button, e.Clicks, cur.X, cur.Y, e.Delta));

                        return false;
                    }
                }
            }

            return true;
        }

        #endregion

        #region MouseEnter

        /// <summary>
        /// m_MouseOver is also set when a windowless instance gets a forwarded enter. It is set
        /// before routing, so IsMouseInControl is true even when the enter goes to a child.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e)
        {
            m_MouseOver = true;
            if (OnMouseEnter(this, e))
                base.OnMouseEnter(e);
        }

        /// <summary>
        /// MouseEnter carries no point, so the live cursor position is used. A windowless child
        /// under it becomes ControlMouseHasEntered, whose setter raises the child's MouseEnter and
        /// copies its cursor onto the host. The host's own MouseEnter is then suppressed.
        /// </summary>
        internal static bool OnMouseEnter(IInvokableControl control, EventArgs e)
        {
            if (control.Control.IsHandleCreated)
            {
                Point cur = control.Control.PointToClient(Cursor.Position);
                Control child = control.GetChildAtPoint(ref cur, GetChildAtPointSkip.Invisible | GetChildAtPointSkip.Disabled);
                if (child != null)
                {
                    IInvokableControl icontrol = child as IInvokableControl;
                    if (icontrol != null)
                    {
                        ControlMouseHasEntered = icontrol;
                        return false;
                    }
                }
            }

            return true;
        }

        #endregion

        #region MouseHover

        /// <summary>
        /// Not sealed against routing but sealed to derived classes; hover is always handled
        /// through the helper.
        /// </summary>
        protected sealed override void OnMouseHover(EventArgs e)
        {
            if (OnMouseHover(this, e))
                base.OnMouseHover(e);
        }

        /// <summary>
        /// Hover goes straight to the windowless child under the cursor, without changing
        /// ControlMouseHasEntered.
        /// </summary>
        internal static bool OnMouseHover(IInvokableControl control, EventArgs e)
        {
            if (control.Control.IsHandleCreated)
            {
                Point cur = control.Control.PointToClient(Cursor.Position);
                Control child = control.GetChildAtPoint(ref cur, GetChildAtPointSkip.Invisible | GetChildAtPointSkip.Disabled);
                if (child != null)
                {
                    IInvokableControl icontrol = child as IInvokableControl;
                    if (icontrol != null)
                    {
                        icontrol.InvokeMouseHover(e);
                        return false;
                    }
                }
            }

            return true;
        }

        #endregion

        #region MouseLeave

        /// <summary>
        /// m_MouseOver is cleared after routing, so MouseLeave handlers still see true.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            if (OnMouseLeave(this, e))
                base.OnMouseLeave(e);
            m_MouseOver = false;
        }

        /// <summary>
        /// Leaving the host while a windowless child is marked as entered clears that mark. The
        /// child gets MouseLeave, the host's own MouseLeave is suppressed, and the cached cursor
        /// position is dropped.
        /// </summary>
        internal static bool OnMouseLeave(IInvokableControl control, EventArgs e)
        {
            if (control.Control.IsHandleCreated && ControlMouseHasEntered != null && ControlMouseHasEntered != control)
            {
                // A child already taken off its parent may have no reachable windowful parent, so
                // the setter could not restore the cursor. It is restored on this control
                // directly.
                if (ControlMouseHasEntered != null && ControlMouseHasEntered.Control.Parent == null)
                {
                    ControlMouseHasEntered = null;
                    control.RestoreControlCursor();
                }
                else
                    ControlMouseHasEntered = null;
                HasCursorPosition = false;
                return false;
            }

            return true;
        }

        #endregion

        #region MouseMove

        /// <summary>
        /// Sealed, with the same flow as OnClick; derived classes override DoOnMouseMove.
        /// </summary>
        protected sealed override void OnMouseMove(MouseEventArgs e)
        {
            if (IsHandleCreated)
            {
                ProcessibleMouseEventArgs pArgs = new ProcessibleMouseEventArgs(e);
                base.OnMouseMove(pArgs);
                if (pArgs.Processed)
                    return;
            }

            if (OnMouseMove(this, e))
                DoOnMouseMove(e);
        }
        protected virtual void DoOnMouseMove(MouseEventArgs e)
        {
            if (!IsHandleCreated)
                base.OnMouseMove(e);
        }
        /// <summary>
        /// Moves drive hover tracking: the child under the point becomes ControlMouseHasEntered and
        /// receives the move. When the child changes, its setter raises MouseLeave and MouseEnter.
        /// </summary>
        internal static bool OnMouseMove(IInvokableControl control, MouseEventArgs e)
        {
            if (control.Control.IsHandleCreated)
                CursorPosition = control.Control.PointToScreen(new Point(e.X, e.Y));

            if (control.Control.IsHandleCreated)
            {
                if (ControlWithMouseCapture != null || !control.Capture)
                {
                    Point cur = new Point(e.X, e.Y);

                    // A capturing windowless child gets every move in its own coordinates, even
                    // outside its bounds, and hover tracking pauses.
                    if (ControlWithMouseCapture != null)
                    {
                        cur = PointToChild(cur, control, ControlWithMouseCapture);
                        ControlWithMouseCapture.InvokeMouseMove(new MouseEventArgs(e.Button, e.Clicks, cur.X, cur.Y, e.Delta));
                        return false;
                    }

                    // The as-cast makes a standard windowed child count as no child, so the host
                    // clears the entered mark and handles the move itself.
                    IInvokableControl icontrol = control.GetChildAtPoint(ref cur, GetChildAtPointSkip.Invisible | GetChildAtPointSkip.Disabled) as IInvokableControl;

                    if (icontrol != null)
                    {
                        ControlMouseHasEntered = icontrol;
                        ControlMouseHasEntered.InvokeMouseMove(new MouseEventArgs(e.Button, e.Clicks, cur.X, cur.Y, e.Delta));
                        return false;
                    }
                    else
                    {
                        // Same handling of a detached entered child as in OnMouseLeave.
                        if (ControlMouseHasEntered != null && ControlMouseHasEntered.Control.Parent == null)
                        {
                            ControlMouseHasEntered = null;
                            control.RestoreControlCursor();
                        }
                        else
                            ControlMouseHasEntered = null;
                    }
                }
            }

            return true;
        }

        #endregion

        #region MouseDown

        /// <summary>
        /// Sealed, with the same flow as OnClick; derived classes override DoOnMouseDown.
        /// </summary>
        protected sealed override void OnMouseDown(MouseEventArgs e)
        {
            if (IsHandleCreated)
            {
                ProcessibleMouseEventArgs pArgs = new ProcessibleMouseEventArgs(e);
                base.OnMouseDown(pArgs);
                if (pArgs.Processed)
                    return;
            }

            if (OnMouseDown(this, e))
                DoOnMouseDown(e);
        }
        protected virtual void DoOnMouseDown(MouseEventArgs e)
        {
            if (!IsHandleCreated)
                base.OnMouseDown(e);
        }
        /// <summary>
        /// Unlike the other mouse helpers, this one runs even when the host holds capture for
        /// itself.
        /// </summary>
        internal static bool OnMouseDown(IInvokableControl control, MouseEventArgs e)
        {
            if (control.Control.IsHandleCreated)
                CursorPosition = control.Control.PointToScreen(new Point(e.X, e.Y));

            if (control.Control.IsHandleCreated)
            {
                Point cur = new Point(e.X, e.Y);

                // A press while a windowless child holds capture goes to that child in its
                // coordinates.
                if (ControlWithMouseCapture != null)
                {
                    cur = PointToChild(cur, control, ControlWithMouseCapture);
                    ControlWithMouseCapture.InvokeMouseDown(new MouseEventArgs(e.Button, e.Clicks, cur.X, cur.Y, e.Delta));
                    return false;
                }

                Control child = control.GetChildAtPoint(ref cur, GetChildAtPointSkip.Invisible | GetChildAtPointSkip.Disabled);

                if (child != null)
                {
                    IInvokableControl icontrol = child as IInvokableControl;
                    if (icontrol != null)
                    {
                        icontrol.InvokeMouseDown(new MouseEventArgs(e.Button, e.Clicks, cur.X, cur.Y, e.Delta));
                        // Capture is handed to the child after its MouseDown handlers run, so
                        // later moves and the release go to it until capture ends.
                        icontrol.Capture = true;
                        return false;
                    }
                }
            }

            return true;
        }

        #endregion

        #region MouseUp

        /// <summary>
        /// Sealed, with the same flow as OnClick; derived classes override DoOnMouseUp.
        /// </summary>
        protected sealed override void OnMouseUp(MouseEventArgs e)
        {
            if (IsHandleCreated)
            {
                ProcessibleMouseEventArgs pArgs = new ProcessibleMouseEventArgs(e);
                base.OnMouseUp(pArgs);
                if (pArgs.Processed)
                    return;
            }

            if (OnMouseUp(this, e))
                DoOnMouseUp(e);
        }
        protected virtual void DoOnMouseUp(MouseEventArgs e)
        {
            if (!IsHandleCreated)
                base.OnMouseUp(e);
        }
        /// <summary>
        /// Releases are routed like moves, except as noted below.
        /// </summary>
        internal static bool OnMouseUp(IInvokableControl control, MouseEventArgs e)
        {
            if (control.Control.IsHandleCreated)
                CursorPosition = control.Control.PointToScreen(new Point(e.X, e.Y));

            if (control.Control.IsHandleCreated)
            {
                if (ControlWithMouseCapture != null || !control.Capture)
                {
                    Point cur = new Point(e.X, e.Y);

                    if (ControlWithMouseCapture != null)
                    {
                        cur = PointToChild(cur, control, ControlWithMouseCapture);
                        ControlWithMouseCapture.InvokeMouseUp(new MouseEventArgs(e.Button, e.Clicks, cur.X, cur.Y, e.Delta));
                        return false;
                    }

                    IInvokableControl icontrol = control.GetChildAtPoint(ref cur, GetChildAtPointSkip.Invisible | GetChildAtPointSkip.Disabled) as IInvokableControl;

                    if (icontrol != null)
                    {
                        // A release over a child other than the entered one makes that child
                        // entered and sends it a MouseMove instead of a MouseUp. It therefore gets
                        // no MouseUp for a press it never saw.
                        if (icontrol != ControlMouseHasEntered)
                        {
                            ControlMouseHasEntered = icontrol;
                            ControlMouseHasEntered.InvokeMouseMove(new MouseEventArgs(e.Button, e.Clicks, cur.X, cur.Y, e.Delta));
                        }
                        else
                            ControlMouseHasEntered.InvokeMouseUp(new MouseEventArgs(e.Button, e.Clicks, cur.X, cur.Y, e.Delta));

                        return false;
                    }
                    else
                    {
                        // Same handling of a detached entered child as in OnMouseLeave.
                        if (ControlMouseHasEntered != null && ControlMouseHasEntered.Control.Parent == null)
                        {
                            ControlMouseHasEntered = null;
                            control.RestoreControlCursor();
                        }
                        else
                            ControlMouseHasEntered = null;
                    }
                }
            }

            return true;
        }

        #endregion

        #region MouseWheel

        /// <summary>
        /// Sealed to derived classes; wheel events are always passed through the helper.
        /// </summary>
        protected sealed override void OnMouseWheel(MouseEventArgs e)
        {
            if (OnMouseWheel(this, e))
                base.OnMouseWheel(e);
        }

        /// <summary>
        /// Routed like hover, but with the point converted into the child's coordinates, and a
        /// capturing child takes precedence.
        /// </summary>
        internal static bool OnMouseWheel(IInvokableControl control, MouseEventArgs e)
        {
            if (control.Control.IsHandleCreated)
                CursorPosition = control.Control.PointToScreen(new Point(e.X, e.Y));

            if (control.Control.IsHandleCreated)
            {
                if (ControlWithMouseCapture != null || !control.Capture)
                {
                    Point cur = new Point(e.X, e.Y);

                    if (ControlWithMouseCapture != null)
                    {
                        cur = PointToChild(cur, control, ControlWithMouseCapture);
                        ControlWithMouseCapture.InvokeMouseWheel(new MouseEventArgs(e.Button, e.Clicks, cur.X, cur.Y, e.Delta));
                        return false;
                    }

                    Control child = control.GetChildAtPoint(ref cur, GetChildAtPointSkip.Invisible | GetChildAtPointSkip.Disabled);

                    if (child != null)
                    {
                        IInvokableControl icontrol = child as IInvokableControl;
                        if (icontrol != null)
                        {
                            icontrol.InvokeMouseWheel(new MouseEventArgs(e.Button, e.Clicks, cur.X, cur.Y, e.Delta));
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        #endregion

        #endregion

        #region Capture

        /// <summary>
        /// Win32 capture is taken or released on the nearest windowful ancestor, which may be the
        /// control itself. In design mode, or with no such ancestor, nothing changes.
        /// </summary>
        internal static void SetCapture(IInvokableControl control, bool capture)
        {
            IInvokableControl wab = GetWindowfulParent(control.Control) as IInvokableControl;
            if (wab != null)
            {
                // A null Site means the control is not sited in a designer, so capture is applied.
                if (wab.Control.Site == null || !wab.Control.Site.DesignMode)
                {
                    wab.Control.Capture = capture;
                    // When the ancestor is a different control, both the windowless control and
                    // the host are recorded, and routing forwards to the former. Capture false
                    // clears both records. A windowful control capturing for itself leaves them
                    // untouched.
                    if (wab.Control != control.Control)
                    {
                        ControlWithMouseCapture = capture ? control : null;
                        ControlWithMouseCaptureWithHandle = capture ? wab : null;
                    }
                }
            }
        }

        /// <summary>
        /// Setting the same value does nothing. Otherwise the old control gets MouseLeave and its
        /// host's own cursor is restored. The new control's cursor is then copied onto its host,
        /// and it gets MouseEnter.
        /// </summary>
        internal static IInvokableControl ControlMouseHasEntered
        {
            get { return ms_ControlMouseHasEntered; }
            set
            {
                if (ms_ControlMouseHasEntered == value)
                    return;

                if (ms_ControlMouseHasEntered != null)
                {
                    ms_ControlMouseHasEntered.InvokeMouseLeave(EventArgs.Empty);

                    // RestoreControlCursor puts back the cursor recorded in the host's
                    // m_ControlCursor, undoing the copy made when the child was entered.
                    IInvokableControl wab = GetWindowfulParent((Control)ms_ControlMouseHasEntered) as IInvokableControl;
                    if (wab != null)
                        wab.RestoreControlCursor();
                }

                ms_ControlMouseHasEntered = value;

                // Both casts to Control assume that every IInvokableControl stored here is a
                // Control.
                if (ms_ControlMouseHasEntered != null)
                {
                    IInvokableControl wab = GetWindowfulParent((Control)ms_ControlMouseHasEntered) as IInvokableControl;
                    if (wab != null)
                    {
                        // The copy goes through the host's Cursor setter. A child is now entered,
                        // so the host's m_ControlCursor keeps its own cursor.
                        wab.Control.Cursor = ms_ControlMouseHasEntered.Control.Cursor;
                    }

                    ms_ControlMouseHasEntered.InvokeMouseEnter(EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Watching EnabledChanged on the capturing control releases capture from its host when the
        /// control is enabled or disabled. The handler moves with each new value.
        /// </summary>
        internal static IInvokableControl ControlWithMouseCapture
        {
            get { return ms_ControlWithMouseCapture; }
            set
            {
                if (ms_ControlWithMouseCapture != value)
                {
                    if (ms_ControlWithMouseCapture != null)
                    {
                        ms_ControlWithMouseCapture.Control.EnabledChanged -= ControlWithMouseCapture_EnabledChanged;
                    }
                    ms_ControlWithMouseCapture = value;
                    if (ms_ControlWithMouseCapture != null)
                    {
                        ms_ControlWithMouseCapture.Control.EnabledChanged += ControlWithMouseCapture_EnabledChanged;
                    }
                }
            }
        }
        /// <summary>
        /// Watching MouseCaptureChanged on the host ties the windowless capture record to the
        /// host's Win32 capture. When the host loses it, the record is cleared.
        /// </summary>
        private static IInvokableControl ControlWithMouseCaptureWithHandle
        {
            get { return ms_ControlWithMouseCaptureWithHandle; }
            set
            {
                if (ms_ControlWithMouseCaptureWithHandle != value)
                {
                    if (ms_ControlWithMouseCaptureWithHandle != null)
                    {
                        ms_ControlWithMouseCaptureWithHandle.Control.MouseCaptureChanged -= ControlWithMouseCaptureWithHandlel_MouseCaptureChanged;
                    }
                    ms_ControlWithMouseCaptureWithHandle = value;
                    if (ms_ControlWithMouseCaptureWithHandle != null)
                    {
                        ms_ControlWithMouseCaptureWithHandle.Control.MouseCaptureChanged += ControlWithMouseCaptureWithHandlel_MouseCaptureChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Asks the host to drop capture. The resulting capture change on the host is handled below
        /// and clears both records.
        /// </summary>
        private static void ControlWithMouseCapture_EnabledChanged(object sender, EventArgs e)
        {
            if (ControlWithMouseCaptureWithHandle != null)
                ControlWithMouseCaptureWithHandle.Capture = false;
        }
        /// <summary>
        /// Both records are cleared before the windowless control is told, so its
        /// MouseCaptureChanged handlers already see it without capture.
        /// </summary>
        private static void ControlWithMouseCaptureWithHandlel_MouseCaptureChanged(object sender, EventArgs e)
        {
            if (ControlWithMouseCapture != null)
            {
                IInvokableControl con = ControlWithMouseCapture;

                ControlWithMouseCapture = null;
                ControlWithMouseCaptureWithHandle = null;

                con.InvokeMouseCaptureChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// A windowless control holding capture through its host reports true; any other control
        /// gets Control.Capture.
        /// </summary>
        internal static bool GetCapture(IInvokableControl control)
        {
            if (ControlWithMouseCapture == control)
                return true;
            return control.Control.Capture;
        }

        #endregion

        #region EventArgs

        #region Paint

        /// <summary>
        /// Order: the control's own foreground first, then windowless children over it, then
        /// base.OnPaint raising Paint handlers, which draw on top of both.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            OnPaintForeground(e);
            OnPaintChildren(e);
            base.OnPaint(e);
        }
        /// <summary>
        /// A windowless instance paints no background, so whatever its host already drew shows
        /// through.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            if (IsHandleCreated)
                DoPaintBackground(pevent);
        }

        /// <summary>
        /// Windowless children are drawn into this control's Graphics, since they have no window to
        /// paint themselves.
        /// </summary>
        protected virtual void OnPaintChildren(PaintEventArgs e)
        {
            PaintChildren(this, e);
        }
        /// <summary>
        /// Empty hook for derived classes; it runs before the children are drawn.
        /// </summary>
        protected virtual void OnPaintForeground(PaintEventArgs e)
        {
        }

        /// <summary>
        /// Carries extra options through nested painting. PaintChildren copies them into each
        /// child's arguments, so they pass down to nested windowless children.
        /// </summary>
        internal class PaintOnGraphicsEventArgs : PaintEventArgs
        {
            private bool m_IgnoreVisibility = false;
            private Bitmap m_Bitmap = null;
            private bool m_UsePatternedBrush = false;

            public PaintOnGraphicsEventArgs(Graphics graphics, Rectangle clipRect, bool ignoreVisibility, Bitmap bitmap, bool usePatternedBrush)
                : base(graphics, clipRect)
            {
                m_IgnoreVisibility = ignoreVisibility;
                m_Bitmap = bitmap;
                m_UsePatternedBrush = usePatternedBrush;
            }

            public bool IgnoreVisibility
            {
                get { return m_IgnoreVisibility; }
            }
            public Bitmap Bitmap
            {
                get { return m_Bitmap; }
            }
            public bool UsePatternedBrush
            {
                get { return m_UsePatternedBrush; }
            }
        }

        /// <summary>
        /// Draws only windowless IInvokableControl children onto e.Graphics; children with their
        /// own window paint themselves.
        /// </summary>
        internal static void PaintChildren(Control parent, PaintEventArgs e)
        {
            PaintChildren(parent.Controls, e);
        }
        internal static void PaintChildren(Control.ControlCollection children, PaintEventArgs e)
        {
            // Plain PaintEventArgs give the defaults: visibility respected, no bitmap, no
            // patterned brush.
            bool ignoreVisibility = e is PaintOnGraphicsEventArgs && ((PaintOnGraphicsEventArgs)e).IgnoreVisibility;
            Bitmap bitmap = e is PaintOnGraphicsEventArgs ? ((PaintOnGraphicsEventArgs)e).Bitmap : null;
            bool usePatternedBrush = (e is PaintOnGraphicsEventArgs) && ((PaintOnGraphicsEventArgs)e).UsePatternedBrush;
            Rectangle parentRect = children.Owner.ClientRectangle;
            // Loop through the children backwards and draw them in reverse order.
            for (int i = children.Count - 1; i >= 0; i--)
            {
                IInvokableControl it = children[i] as IInvokableControl;
                if (it != null && !it.Control.IsHandleCreated)
                {
                    // When IgnoreVisibility is requested, hidden children are painted too.
                    if (ignoreVisibility || it.Control.Visible)
                    {
                        Rectangle itRect = it.Control.Bounds;
                        // Children outside the clip are skipped, and each painted child gets only
                        // the overlapping part as its clip.
                        Rectangle intersect = Rectangle.Intersect(e.ClipRectangle, itRect);
                        if (!intersect.IsEmpty)
                        {
                            // The Graphics is shifted so the child paints in its own coordinates,
                            // and the clip is shifted the opposite way. ClientRectangle's origin
                            // is (0,0), so only the child's location counts. For example, a child
                            // at (10,20) with clip (0,0,100,100) turns intersect (10,20,90,80)
                            // into (0,0,90,80).
                            Size translation = new Size(parentRect.Left + itRect.Left, parentRect.Top + itRect.Top);
                            intersect.Offset(-translation.Width, -translation.Height);
                            e.Graphics.TranslateTransform(translation.Width, translation.Height);
                            try
                            {
                                PaintEventArgs itPE = new PaintOnGraphicsEventArgs(e.Graphics, intersect, (bool)ignoreVisibility, bitmap, usePatternedBrush);
                                it.InvokePaintBackground(itPE);
                                it.InvokePaint(itPE);
                            }
                            finally
                            {
                                // Restores the transform even if a child's paint throws, so later
                                // siblings draw in the right place.
                                e.Graphics.TranslateTransform(-translation.Width, -translation.Height);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the control is transparent at the given point
        /// </summary>
        public virtual bool IsTransparentPoint(Point location)
        {
            // Returning true everywhere means a windowless control with no child under the point
            // is never a hit-test result, unless a derived class overrides this. It then receives
            // no routed mouse events there, and a capturing control receives no forwarded clicks.
            return true;
        }

        #endregion

        #endregion

        #region FindParent

        /// <summary>
        /// Starts at the parent, so the result is never control itself. It returns the nearest
        /// ancestor with a handle, or null.
        /// </summary>
        public static Control GetHostControl(Control control)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            Control host = control.Parent;
            while (host != null)
            {
                if (host.IsHandleCreated)
                    break;
                host = host.Parent;
            }
            return host;
        }

        /// <summary>
        /// Unlike GetHostControl, control itself is returned when it has a handle. A null control
        /// gives null.
        /// </summary>
        public static Control GetWindowfulParent(Control control)
        {
            Control result = control;
            while (result != null)
            {
                if (result.IsHandleCreated)
                    break;
                result = result.Parent;
            }
            return result;
        }

        /// <summary>
        /// offsetFromParent sums the Locations of control and of each windowless ancestor below the
        /// result, giving control's origin in the result's client space. For example, a control at
        /// (5,5) in a windowless panel at (10,10) on a form gives (15,15).
        /// </summary>
        public static Control GetWindowfulParent(Control control, out Size offsetFromParent)
        {
            Point offset = Point.Empty;
            offsetFromParent = Size.Empty;
            Control current = control;
            while (current != null)
            {
                if (current.IsHandleCreated)
                    break;
                offset.Offset(current.Bounds.Location);
                current = current.Parent;
            }
            // With no windowful ancestor, the offset stays empty even though Locations were
            // summed.
            if (current != null)
            {
                offsetFromParent = new Size(offset.X, offset.Y);
            }

            return current;
        }

        #endregion

        #region Index handling

        #region Events

        /// <summary>
        /// Repaints the area the removed child covered. It also clears any focus, capture or hover
        /// state that points at the child, so the static fields stop routing to it.
        /// </summary>
        protected override void OnControlRemoved(ControlEventArgs e)
        {
            // Uses this class's Invalidate, so a windowless instance invalidates through its host.
            Invalidate(e.Control.Bounds);
            // Focused is virtual, so a TransparentControl child reports its windowless focus here.
            if (e.Control.Focused)
                Focus((IInvokableControl)null);
            // Clearing through the property also removes the EnabledChanged handler from the
            // removed control.
            if (e.Control == ControlWithMouseCapture)
                ControlWithMouseCapture = null;
            // If the removed child was under the mouse, capture is dropped and a move with no
            // buttons is replayed at the last cursor position, so routing finds the control now
            // beneath it.
            if (e.Control == ControlMouseHasEntered)
            {
                if (IsHandleCreated)
                {
                    Capture = false;
                    // The replay happens only with a cached position. Otherwise the CursorPosition
                    // getter would read and store the live one.
                    if (HasCursorPosition)
                    {
                        Point cur = PointToClient(CursorPosition);
                        OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, cur.X, cur.Y, 0));
                    }
                }
                else
                {
                    // A windowless instance releases capture on its host and replays the move on
                    // itself and on the host.
                    Control parent = GetWindowfulParent(this);
                    if (parent != null && parent is IInvokableControl)
                    {
                        parent.Capture = false;

                        Point cur = PointToClient(CursorPosition);
                        OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, cur.X, cur.Y, 0));
                        ((IInvokableControl)parent).InvokeMouseMove(new MouseEventArgs(MouseButtons.None, 0, cur.X, cur.Y, 0));
                    }
                }
            }
            // Runs after the cleanup, so ControlRemoved handlers see the shared state already
            // reset.
            base.OnControlRemoved(e);
        }

        /// <summary>
        /// Runs after Parent has changed, so the invalidation goes through the new windowful
        /// ancestor.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            if (!IsHandleCreated)
            {
                Invalidate();
            }
            // If the new parent changes whether a handle is wanted, RecreateHandle is called.
            // CreateHandle's ShouldCreateHandle check then decides whether a window is made.
            if (IsHandleCreated && !ShouldCreateHandle)
            {
                RecreateHandle();
            }
            else if (!IsHandleCreated && ShouldCreateHandle)
            {
                RecreateHandle();
            }
            base.OnParentChanged(e);
        }

        #endregion

        #region Handle handling

        /// <summary>
        /// A windowless control is invalidated through its host before and after the change, so
        /// both the old and new areas repaint. A windowful one relies on its own window.
        /// </summary>
        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            if (!IsHandleCreated)
            {
                Invalidate();
            }
            base.SetBoundsCore(x, y, width, height, specified);
            if (!IsHandleCreated)
            {
                Invalidate();
            }
        }
        /// <summary>
        /// Skipping base.CreateHandle leaves IsHandleCreated false, so every branch above takes the
        /// windowless path.
        /// </summary>
        protected override void CreateHandle()
        {
            if (ShouldCreateHandle)
            {
                base.CreateHandle();
            }
        }

        #endregion

        #endregion

        #region IInvokableControl Members

        /// <summary>
        /// These explicit implementations let the static routing code reach protected members of
        /// this control through the interface.
        /// </summary>
        bool IInvokableControl.GetStyle(ControlStyles flag) { return GetStyle(flag); }
        /// <summary>
        /// Sets base.Cursor directly, bypassing the Cursor override, so m_ControlCursor itself is
        /// left as it is.
        /// </summary>
        void IInvokableControl.RestoreControlCursor() { base.Cursor = m_ControlCursor; }

        /// <summary>
        /// Reports m_MouseOver, which OnMouseEnter sets and OnMouseLeave clears.
        /// </summary>
        public bool IsMouseInControl()
        {
            return m_MouseOver;
        }

        /// <summary>
        /// Hit testing through the interface uses this class's GetChildAtPoint, including any
        /// override in a derived class.
        /// </summary>
        Control IInvokableControl.GetChildAtPoint(ref Point point, GetChildAtPointSkip skip) { return GetChildAtPoint(ref point, skip); }
        /// <summary>
        /// Forwarded mouse events enter the sealed overrides, so the same routing runs again one
        /// level down.
        /// </summary>
        void IInvokableControl.InvokeClick(MouseEventArgs e) { OnClick(e); }
        void IInvokableControl.InvokeDoubleClick(MouseEventArgs e) { OnDoubleClick(e); }
        /// <summary>
        /// Control.InvokeGotFocus and InvokeLostFocus call this control's OnGotFocus and
        /// OnLostFocus. For a windowless instance those fall through to the base events.
        /// </summary>
        void IInvokableControl.InvokeGotFocus(EventArgs e) { InvokeGotFocus(this, e); }
        /// <summary>
        /// Raises Invalidated on this control without any window message, as the Invalidate
        /// overloads need.
        /// </summary>
        void IInvokableControl.InvokeInvalidated(InvalidateEventArgs e) { OnInvalidated(e); }
        bool IInvokableControl.InvokeIsInputChar(char charCode) { return IsInputChar(charCode); }
        bool IInvokableControl.InvokeIsInputKey(Keys keyData) { return IsInputKey(keyData); }
        void IInvokableControl.InvokeKeyDown(KeyEventArgs e) { OnKeyDown(e); }
        void IInvokableControl.InvokeKeyPress(KeyPressEventArgs e) { OnKeyPress(e); }
        void IInvokableControl.InvokeKeyUp(KeyEventArgs e) { OnKeyUp(e); }
        void IInvokableControl.InvokeLostFocus(EventArgs e) { InvokeLostFocus(this, e); }
        void IInvokableControl.InvokeMouseCaptureChanged(EventArgs e) { OnMouseCaptureChanged(e); }
        void IInvokableControl.InvokeMouseClick(MouseEventArgs e) { OnMouseClick(e); }
        void IInvokableControl.InvokeMouseDoubleClick(MouseEventArgs e) { OnMouseDoubleClick(e); }
        void IInvokableControl.InvokeMouseDown(MouseEventArgs e) { OnMouseDown(e); }
        void IInvokableControl.InvokeMouseEnter(EventArgs e) { OnMouseEnter(e); }
        void IInvokableControl.InvokeMouseHover(EventArgs e) { OnMouseHover(e); }
        void IInvokableControl.InvokeMouseLeave(EventArgs e) { OnMouseLeave(e); }
        void IInvokableControl.InvokeMouseMove(MouseEventArgs e) { OnMouseMove(e); }
        void IInvokableControl.InvokeMouseUp(MouseEventArgs e) { OnMouseUp(e); }
        void IInvokableControl.InvokeMouseWheel(MouseEventArgs e) { OnMouseWheel(e); }
        /// <summary>
        /// Control.InvokePaint and InvokePaintBackground run this control's OnPaint and
        /// OnPaintBackground. PaintChildren draws a windowless control this way.
        /// </summary>
        void IInvokableControl.InvokePaint(PaintEventArgs e) { InvokePaint(this, e); }
        void IInvokableControl.InvokePaintBackground(PaintEventArgs e) { InvokePaintBackground(this, e); }
        void IInvokableControl.InvokeParentEnabledChanged(EventArgs e) { OnParentEnabledChanged(e); }
        /// <summary>
        /// Calls the overrides above, so a windowless control's unhandled keys pass up to the host,
        /// where the lock flags stop a second forward.
        /// </summary>
        bool IInvokableControl.InvokeProcessCmdKey(ref Message msg, Keys keyData) { return ProcessCmdKey(ref msg, keyData); }
        bool IInvokableControl.InvokeProcessDialogChar(char charCode) { return ProcessDialogChar(charCode); }
        bool IInvokableControl.InvokeProcessDialogKey(Keys keyData) { return ProcessDialogKey(keyData); }

        #endregion
        #region ITransparentControl Members

        /// <summary>
        /// Returns this instance as the Control behind the interface.
        /// </summary>
        Control ITransparentControl.Control
        {
            get { return this; }
        }

        #endregion
    }
}
