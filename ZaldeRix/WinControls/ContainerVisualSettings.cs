/*
 * Holds the brush, indent and level height used to draw container nodes in a ThumbnailView, and
 * keeps a derived place size that is the larger of the level height and the measured caption
 * height. Every getter and setter locks SyncRoot. Layout setters either recompute the place size,
 * which raises PlaceSizeChanged when it changes, or raise RefreshNeeded, while brush changes only
 * invalidate the view. One brush is owned and reused: setting a color or gradient disposes the old
 * one, and GetContainerBrush stretches a unit-square gradient over each container rectangle at
 * draw time.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using ZaldeRix.WinControls.Properties;

namespace ZaldeRix.WinControls
{
    /// <summary>
    /// Defines the settings to draw container.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public sealed class ContainerVisualSettings : NodeVisualSettings
    {
        Color m_ContainerColor;
        Color[] m_LinearColors;
        /// <summary>
        /// Starts as a horizontal light-gray-to-white gradient; it is owned by this object and
        /// disposed when replaced or in Dispose.
        /// </summary>
        Brush m_ContainerBrush;
        int m_ContainerIndent = 25;
        int m_ContainerLevelHeight = 25;
        /// <summary>
        /// Must be true only while m_ContainerBrush is a LinearGradientBrush, because
        /// GetContainerBrush casts it with as and uses the result without a null check.
        /// </summary>
        bool m_IsGradientBrush = true;
        /// <summary>
        /// The ContainerLevelHeight setter raises any smaller value to this floor, e.g. 10 becomes
        /// 18.
        /// </summary>
        const int MinContainerLevelHeight = 18;

        /// <summary>
        /// Height of one container row; it is zero until the constructor's first
        /// UpdateNodePlaceSize call sets it.
        /// </summary>
        int m_ContainerPlaceSize;

        internal ContainerVisualSettings(ThumbnailView view) : base(view)
        {
            m_ContainerBrush = new LinearGradientBrush(new Rectangle(0, 0, 1, 1), Color.LightGray, Color.White, LinearGradientMode.Horizontal);
            // Runs after the base constructor has set the caption fonts, so the caption can be
            // measured; this first call always raises PlaceSizeChanged because the result is at
            // least 25 and the stored size is still zero.
            UpdateNodePlaceSize();
        }

        /// <summary>
        /// Disposer.
        /// </summary>
        /// <param name="disposing"><b>True</b> if implicit disposal.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (m_ContainerBrush != null) m_ContainerBrush.Dispose();
                }
            }
            finally
            {
                // Placed in finally so the base class still disposes its caption brushes if
                // disposing the container brush throws.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Gets or sets container color.
        /// </summary>
        public Color ContainerColor
        {
            get
            {
                lock (SyncRoot)
                    return m_ContainerColor;
            }
            set
            {
                lock (SyncRoot)
                {
                    m_ContainerColor = value;
                    SetNewBrush(new SolidBrush(m_ContainerColor));
                    // Cleared because the new brush is solid; if it stayed true, the cast in
                    // GetContainerBrush would yield null.
                    m_IsGradientBrush = false;
                    AssociatedView.Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets linear colors to create container background with gradient.
        /// </summary>
        public Color[] LinearColors
        {
            get
            {
                lock (SyncRoot)
                    return m_LinearColors;
            }
            set
            {
                lock (SyncRoot)
                {
                    if (value == null)
                    {
                        // Null only switches off the per-rectangle stretch; the current brush and
                        // m_LinearColors stay as they were.
                        m_IsGradientBrush = false;
                    }
                    else
                    {
                        // Exactly two colors are needed, the start and the end of the horizontal
                        // gradient.
                        if (2 != value.Length)
                            throw new ArgumentException(Resources.InvalidGradientColors);
                        m_LinearColors = value;
                        LinearGradientBrush newBrush = new LinearGradientBrush(new Rectangle(0, 0, 1, 1), m_LinearColors[0], m_LinearColors[1], LinearGradientMode.Horizontal);
                        SetNewBrush(newBrush);
                        m_IsGradientBrush = true;
                    }
                    AssociatedView.Invalidate();
                }
            }
        }

        /// <summary>
        /// Disposes the brush held so far and stores the new one; the constructor always sets a
        /// brush and nothing here resets it to null, so each call replaces it.
        /// </summary>
        void SetNewBrush(Brush newBrush)
        {
            if (m_ContainerBrush != null)
            {
                m_ContainerBrush.Dispose();
                m_ContainerBrush = newBrush;
            }
        }

        internal Brush GetContainerBrush(Rectangle containerRect)
        {
            lock (SyncRoot)
            {
                if (m_IsGradientBrush)
                {
                    LinearGradientBrush brush = m_ContainerBrush as LinearGradientBrush;
                    // The brush is defined on a 1x1 rectangle, and the translate and scale (both
                    // prepended) map that unit square onto containerRect, so for a rectangle at
                    // (10, 20) of size 200x30 the gradient runs from x=10 to x=210. The reset
                    // keeps the previous call's transform from accumulating.
                    brush.ResetTransform();
                    brush.TranslateTransform(containerRect.X, containerRect.Y);
                    brush.ScaleTransform(containerRect.Width, containerRect.Height);
                    return brush;
                }
                // The returned brush stays owned by these settings; disposing it would break later
                // draws.
                return m_ContainerBrush;
            }
        }

        /// <summary>
        /// Gets or sets horizontal indent of container.
        /// </summary>
        public int ContainerIndent
        {
            get
            {
                lock (SyncRoot)
                    return m_ContainerIndent;
            }
            set
            {
                bool ok = false;
                lock (SyncRoot)
                {
                    if (value != m_ContainerIndent)
                    {
                        ok = true;
                        m_ContainerIndent = value;
                    }
                }
                // Raised outside the lock, and only when the value actually changed.
                if (ok)
                {
                    OnRefreshNeeded();
                }
            }
        }

        /// <summary>
        /// Gets or sets container deep level height.
        /// </summary>
        public int ContainerLevelHeight
        {
            get
            {
                lock (SyncRoot)
                    return m_ContainerLevelHeight;
            }
            set
            {
                bool ok = false;
                lock (SyncRoot)
                {
                    // E.g. 30 stays 30, while 12 is stored as 18.
                    int newHigh = value > MinContainerLevelHeight ? value : MinContainerLevelHeight;
                    if (newHigh != m_ContainerLevelHeight)
                    {
                        ok = true;
                        m_ContainerLevelHeight = newHigh;
                    }
                }
                if (ok)
                {
                    // A new level height can change the place size, which raises PlaceSizeChanged
                    // before the view repaints.
                    UpdateNodePlaceSize();
                    AssociatedView.Invalidate();
                }
            }
        }

        internal int ContainerPlaceSize
        { get { lock (SyncRoot) return m_ContainerPlaceSize; } }

        /// <summary>
        /// A method that updates the height of the place to draw a container.
        /// </summary>
        /// <remarks>This method should be called when caption fonts or the container level height are changed.</remarks>
        protected override void UpdateNodePlaceSize()
        {
            int high = ContainerLevelHeight;
            int captionHigh = CalculateCaptionHeight();
            // E.g. a level height of 25 and a caption height of 15 give 25; a 30-pixel caption
            // gives 30.
            int newSize = Math.Max(high, captionHigh);
            // PlaceSizeChanged fires only when the size really changes.
            if (newSize != m_ContainerPlaceSize)
            {
                m_ContainerPlaceSize = newSize;
                OnPlaceSizeChanged();
            }
        }

        internal static class Margins
        {
            public const int ImageMargin = 2;
        } 
    }
}
