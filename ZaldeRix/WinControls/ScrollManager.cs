/*
 * Owns a vertical and a horizontal scrollbar docked to the owner control's right and bottom edges
 * and keeps them in step with the content size the owner sets through ContentHeight and
 * ContentWidth. Setting a content dimension decides the bar's visibility, resets or clamps its
 * value, sizes Maximum and LargeChange, and raises VisibilityChanged when a bar appears or
 * disappears. ScrollTo, ScrollIfNeeded and the two Set...Position methods reach
 * ChangeScrollbarValue, which raises Scroll only when the value really changes. The vertical range
 * also includes extra space supplied by the EmptySpaceRequest handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZaldeRix.PixCore;

namespace ZaldeRix.WinControls
{
    internal sealed class ScrollManager
    {
        #region Private fields

        private readonly Control m_Owner;
        private readonly VScrollBar m_VScroll;
        private readonly HScrollBar m_HScroll;

        /// <summary>
        /// Only Height drives the vertical bar and only Width drives the horizontal bar.
        /// </summary>
        private Size m_Content = Size.Empty;

        #endregion

        #region Constructor

        /// <summary>
        /// Both bars are added to the owner's Controls hidden and stay hidden until content exceeds
        /// the available space.
        /// </summary>
        public ScrollManager(Control owner)
        {
            m_Owner = owner;
            m_VScroll = new VScrollBar();
            m_HScroll = new HScrollBar();
            InitializeScrollBar(m_VScroll, DockStyle.Right);
            InitializeScrollBar(m_HScroll, DockStyle.Bottom);
        }

        #endregion

        #region Properties

        public int Vertical
        {
            get { return m_VScroll.Value; }
        }

        public int Horizontal
        {
            get { return m_HScroll.Value; }
        }

        public bool VerticalVisible
        {
            get { return m_VScroll.Visible; }
        }

        public bool HorizontalVisible
        {
            get { return m_HScroll.Visible; }
        }

        /// <summary>
        /// The vertical bar's width is subtracted only while it is visible, and the result is
        /// clamped to 0.
        /// </summary>
        public int AvailableWidth
        {
            get
            {
                int availableWidth = m_Owner.ClientSize.Width;
                if (m_VScroll.Visible)
                {
                    availableWidth -= m_VScroll.Width;
                }
                return availableWidth < 0 ? 0 : availableWidth;
            }
        }

        public int AvailableHeight
        {
            get
            {
                int availableHeight = m_Owner.ClientSize.Height;
                if (m_HScroll.Visible)
                {
                    availableHeight -= m_HScroll.Height;
                }
                return availableHeight < 0 ? 0 : availableHeight;
            }
        }

        public int ContentHeight
        {
            get
            {
                return m_Content.Height;
            }
            set
            {
                SetContentHeight(value);
            }
        }

        public int ContentWidth
        {
            get
            {
                return m_Content.Width;
            }
            set
            {
                SetContentWidth(value);
            }
        }

        #endregion

        #region Events

        public event EventHandler Scroll;
        public event EventHandler VisibilityChanged;
        /// <summary>
        /// Supplies an extra amount added to the vertical range below the content; with no handler
        /// it counts as 0.
        /// </summary>
        public event Func<int> EmptySpaceRequest;

        #endregion

        #region Public methods

        public void ScrollTo(ScrollOrientation scrollOrientation, ScrollType scrollType, int multiplier)
        {
            ScrollBar scroll = scrollOrientation == ScrollOrientation.HorizontalScroll ? m_HScroll : m_VScroll;
            // A hidden bar is left alone, so no Scroll is raised.
            if (!scroll.Visible)
            {
                return;
            }
            int newScrollValue = 0;
            switch (scrollType)
            {
                case ScrollType.First:
                    newScrollValue = scroll.Minimum;
                    break;
                case ScrollType.Last:
                    newScrollValue = scroll.Maximum;
                    break;
                case ScrollType.SmallDecrement:
                    newScrollValue = scroll.Value - (scroll.SmallChange * multiplier);
                    break;
                case ScrollType.SmallIncrement:
                    newScrollValue = scroll.Value + (scroll.SmallChange * multiplier);
                    break;
                case ScrollType.LargeDecrement:
                    newScrollValue = scroll.Value - (scroll.LargeChange * multiplier);
                    break;
                case ScrollType.LargeIncrement:
                    newScrollValue = scroll.Value + (scroll.LargeChange * multiplier);
                    break;
                default:
                    break;
            }
            // fitting value
            newScrollValue = Math.Max(scroll.Minimum, Math.Min(newScrollValue, (scroll.Maximum - scroll.LargeChange) + 1));
            ChangeScrollbarValue(scroll, newScrollValue);
        }

        /// <summary>
        /// Returns true whenever the point is outside the client area, even if neither bar moved.
        /// </summary>
        public bool ScrollIfNeeded(Point mouseLocation)
        {
            int dx = 0;
            int dy = 0;

            // hope client rectangle == visible rectangle
            Rectangle clientRect = m_Owner.ClientRectangle;

            if (clientRect.Contains(mouseLocation) == false)
            {
                if (m_HScroll.Visible)
                {
                    if (mouseLocation.X > clientRect.Width)
                    {
                        dx = mouseLocation.X - clientRect.Width;
                    }
                    else
                    {
                        if (mouseLocation.X <= 0)
                        {
                            dx = mouseLocation.X;
                        }
                    }
                }

                if (m_VScroll.Visible)
                {
                    if (mouseLocation.Y > clientRect.Height)
                    {
                        dy = mouseLocation.Y - clientRect.Height;
                    }
                    else
                    {
                        if (mouseLocation.Y <= 0)
                        {
                            dy = mouseLocation.Y;
                        }
                    }
                }

                if (ThumbnailViewTracer.Trace.Enabled())
                {
                    ThumbnailViewTracer.Trace.Info("Scroll ThumbnailView control to dx={0}, dy={1}", dx, dy);
                }

                if (dx != 0)
                {
                    // Always at least 1 step. Example: dy 25 with SmallChange 10 gives 25/10+1 = 3
                    // steps, a 30-unit scroll.
                    int multiplier = Math.Abs(dx) / m_HScroll.SmallChange + 1;
                    ScrollTo(ScrollOrientation.HorizontalScroll, dx >= 0 ? ScrollType.SmallIncrement : ScrollType.SmallDecrement, multiplier);
                }
                if (dy != 0)
                {
                    int multiplier = Math.Abs(dy) / m_VScroll.SmallChange + 1;
                    ScrollTo(ScrollOrientation.VerticalScroll, dy >= 0 ? ScrollType.SmallIncrement : ScrollType.SmallDecrement, multiplier);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// With no alignment, it scrolls only if rect is not fully inside the view. A value of -1
        /// means no change, because ChangeScrollbarValue rejects negatives.
        /// </summary>
        public void SetVerticalPosition(Rectangle rect, Nullable<ScrollVerticalAlign> vAlign)
        {
            int newScrollValue = -1;

            if (m_VScroll.Visible)
            {
                int availableHeight = AvailableHeight;
                int contentHeight = m_Content.Height;
                int extraEmptySpace = OnEmptySpaceRequest();
                // Since SetContentHeight set Maximum to content plus extra, this equals rect.Top
                // while those are unchanged. Example: content 1000, extra 200, Maximum 1200,
                // rect.Top 400 gives 1200 - 600 - 200 = 400.
                int base_positon = (m_VScroll.Maximum - (contentHeight - rect.Top)) - extraEmptySpace;
                if (base_positon < 0)
                {
                    base_positon += availableHeight;
                }
                // The room left under rect when its top is at the view's top; subtracting all of
                // it aligns rect's bottom with the view's bottom, and half of it centers rect.
                int dx = availableHeight - rect.Height;

                if (!vAlign.HasValue)
                {
                    int clientTop    = m_Owner.ClientRectangle.Top    + m_VScroll.Value;
                    int clientBottom = m_Owner.ClientRectangle.Bottom + m_VScroll.Value;
                    // The comparisons use <= and >=, so a rect touching an edge still counts as
                    // outside.
                    if (rect.Top <= clientTop || rect.Bottom >= clientBottom)
                    {
                        // When the view is above the target, rect's bottom is aligned to the
                        // view's bottom; otherwise rect's top is aligned to the view's top.
                        if (m_VScroll.Value <= (base_positon - dx))
                        {
                            base_positon -= dx;
                        }
                        newScrollValue = base_positon;
                    }
                }
                else
                {
                    switch (vAlign.Value)
                    {
                        case ScrollVerticalAlign.Center:
                            base_positon -= dx / 2;
                            if (base_positon < 0)
                            {
                                base_positon = 0;
                            }
                            break;
                        case ScrollVerticalAlign.Bottom:
                            base_positon -= dx;
                            if (base_positon < 0)
                            {
                                base_positon = 0;
                            }
                            break;
                        // Any other alignment keeps rect's top at the view's top.
                        default:
                            break;
                    }
                    newScrollValue = base_positon;
                }
            }

            ChangeScrollbarValue(m_VScroll, newScrollValue);
        }

        public void SetHorisontalPosition(Rectangle rect, Nullable<ScrollHorizontalAlign> hAlign)
        {
            int newScrollValue = -1;

            if (m_HScroll.Visible)
            {
                int availableWidth = AvailableWidth;
                int right = m_HScroll.Value + availableWidth;
                int left = m_HScroll.Value;
                if (!hAlign.HasValue)
                {
                    // When rect lies outside the view, the base target is its left edge. When the
                    // view is left of rect, it shifts so that rect's right edge meets the view's
                    // right edge.
                    if (rect.Left < left || rect.Right > right)
                    {
                        newScrollValue = rect.Left;
                        int worldWidth = availableWidth - rect.Width;
                        if (m_HScroll.Value < (rect.Left - worldWidth))
                        {
                            newScrollValue -= worldWidth;
                        }
                    }
                }
                else
                {
                    switch (hAlign.Value)
                    {
                        default:
                            if (rect.Left < left || rect.Right > right)
                            {
                                // Every alignment value takes this branch. A rect reaching past
                                // Maximum scrolls to the last full view instead of to its left
                                // edge.
                                if (rect.Right > m_HScroll.Maximum)
                                {
                                    newScrollValue = m_HScroll.Maximum - availableWidth;
                                }
                                else
                                {
                                    newScrollValue = rect.Left;
                                }
                            }
                            break;
                    }
                }
            }
            ChangeScrollbarValue(m_HScroll, newScrollValue);
        }
        #endregion

        #region Private methods

        private void SetContentHeight(int contentHeight)
        {
            m_Content.Height = contentHeight;
            bool newVisibilityState = false;
            // AvailableHeight depends on whether the horizontal bar is visible at that moment, so
            // the result can differ with the order in which width and height are set. The extra
            // empty space is not part of this test.
            int availableHeight = AvailableHeight;
            if (availableHeight < contentHeight)
            {
                newVisibilityState = true;
            }
            else
            {
                // Content that fits resets the bar to 0 and hides it.
                m_VScroll.Value = 0;
            }
            if (newVisibilityState)
            {
                int extraEmptySpace = OnEmptySpaceRequest();
                int totalContentHeight = contentHeight + extraEmptySpace;
                // Example: content 1000, no extra space and 400 available give Maximum 1000,
                // LargeChange 400 and a top value of 600; a value of 800 is clamped to 600.
                int maximum = totalContentHeight - availableHeight;
                int oldValue = m_VScroll.Value;
                m_VScroll.Maximum = totalContentHeight;
                m_VScroll.LargeChange = availableHeight;

                if (m_VScroll.Value > maximum)
                {
                    m_VScroll.Value = maximum;
                }

                // A clamped value only invalidates the owner; Scroll is not raised here.
                if (m_VScroll.Value != oldValue)
                {
                    m_Owner.Invalidate();
                }
            }
            ChangeScrollbarVisibility(m_VScroll, newVisibilityState);
        }

        private void SetContentWidth(int contentWidth)
        {
            m_Content.Width = contentWidth;
            bool newVisibilityState = false;
            int availableWidth = AvailableWidth;
            if (availableWidth < contentWidth)
            {
                newVisibilityState = true;
            }
            else
            {
                m_HScroll.Value = 0;
            }
            if (newVisibilityState)
            {
                // Same as SetContentHeight, but without extra empty space.
                int maximum = contentWidth - availableWidth;
                int oldValue = m_HScroll.Value;
                m_HScroll.Maximum = contentWidth;
                m_HScroll.LargeChange = availableWidth;

                if (m_HScroll.Value > maximum)
                {
                    m_HScroll.Value = maximum;
                }

                if (m_HScroll.Value != oldValue)
                {
                    m_Owner.Invalidate();
                }
            }
            ChangeScrollbarVisibility(m_HScroll, newVisibilityState);
        }

        private void InitializeScrollBar(ScrollBar scroll, DockStyle dockStyle)
        {
            scroll.Visible = false;
            scroll.Dock = dockStyle;
            // Forwards user drags and clicks as this manager's Scroll event.
            scroll.Scroll += (s, args) => OnScroll();
            // This step size drives the small steps of ScrollTo and the multiplier in
            // ScrollIfNeeded.
            scroll.SmallChange = 10;
            scroll.Minimum = 0;
            m_Owner.Controls.Add(scroll);
        }

        private void ChangeScrollbarValue(ScrollBar scroll, int scrollValue)
        {
            // Accepts 0..Maximum, which is wider than ScrollTo's clamp. Negative values such as
            // the -1 "no change" from the positioning methods are ignored.
            if (   scroll.Value != scrollValue
                && scrollValue >= 0
                && scrollValue <= scroll.Maximum)
            {
                scroll.Value = scrollValue;
                OnScroll();
            }
        }

        private void ChangeScrollbarVisibility(ScrollBar scroll, bool newVisibilityState)
        {
            if (scroll.Visible != newVisibilityState)
            {
                scroll.Visible = newVisibilityState;
                OnVisibilityChanged();
            }
        }

        private void OnVisibilityChanged()
        {
            var notify = VisibilityChanged;
            if (notify != null)
            {
                notify(this, EventArgs.Empty);
            }
        }

        private void OnScroll()
        {
            var notify = Scroll;
            if (notify != null)
            {
                notify(this, EventArgs.Empty);
            }
        }

        private int OnEmptySpaceRequest()
        {
            var request = EmptySpaceRequest;
            if (request == null)
            {
                return 0;
            }
            // With several handlers attached, the delegate returns the last handler's result.
            return request();
        }
        #endregion
    }
}
