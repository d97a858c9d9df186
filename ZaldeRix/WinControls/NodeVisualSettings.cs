using System;
using System.Drawing;
using ZaldeRix.PixCore;

namespace ZaldeRix.WinControls
{
    /// <summary>
    /// The base class for <see cref="PixThumbnailNode"/> visual settings. This class is abstract.
    /// </summary>
    public abstract class NodeVisualSettings : DisposableObject
    {
        /// <summary>
        /// Caption fonts and colours shared by thumbnail and container settings. Brushes are built
        /// on first use from the colours and dropped when a colour changes.
        /// </summary>
        Font m_CaptionFont;
        Color m_CaptionFontColor;

        Font m_SelectedCaptionFont;
        Color m_SelectedCaptionFontColor;

        Brush m_CaptionFontBrush;
        Brush m_SelectedCaptionFontBrush;

        readonly ThumbnailView m_AssociatedView;
        /// <summary>
        /// A tall capital and a letter reaching below the baseline give the full line height for a
        /// caption.
        /// </summary>
        const string m_MeasureString = "gM"; // used in CalculateCaptionHeight

        /// <summary>
        /// PlaceSizeChanged follows a new computed place size; RefreshNeeded is raised by derived
        /// settings when layout values change.
        /// </summary>
        internal event EventHandler PlaceSizeChanged;
        internal event EventHandler RefreshNeeded;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="view"><see cref="ThumbnailView"/> instance.</param>
        protected NodeVisualSettings(ThumbnailView view)
        {
            m_AssociatedView = view;

            // Both caption fonts start as the view's font. These settings never dispose fonts, so
            // that shared font is left alone.
            m_CaptionFont = m_SelectedCaptionFont = view.Font;
            m_CaptionFontColor = System.Drawing.Color.Black;
            m_SelectedCaptionFontColor = SystemColors.HighlightText;
        }

        /// <summary>
        /// Disposer. Override it in a class to dispose resources.
        /// </summary>
        /// <param name="disposing"><b>True</b> if implicit disposal.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Only the cached brushes are disposed here; fonts come from outside and are not
                // owned.
                if (disposing)
                {
                    if (m_CaptionFontBrush != null) m_CaptionFontBrush.Dispose();
                    if (m_SelectedCaptionFontBrush != null) m_SelectedCaptionFontBrush.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Gets <see cref="ThumbnailView"/> instance that uses this <see cref="NodeVisualSettings"/>.
        /// </summary>
        protected ThumbnailView AssociatedView { get { return m_AssociatedView; } }

        /// <summary>
        /// Gets or sets caption font. By default, the font is taken from <see cref="ThumbnailView"/> instance.
        /// </summary>
        public Font CaptionFont
        {
            get
            {
                lock (SyncRoot)
                    return m_CaptionFont;
            }
            set
            {
                lock (SyncRoot)
                {
                    // Null is rejected before the field changes, so the old font stays.
                    if (value == null) throw new ArgumentNullException("value");
                    m_CaptionFont = value;
                }
                // Runs outside the lock. Caption height depends on the font, so the place size is
                // recomputed before the repaint.
                UpdateNodePlaceSize();
                AssociatedView.Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets caption font color.
        /// </summary>
        public Color CaptionFontColor
        {
            get
            {
                lock (SyncRoot)
                    return m_CaptionFontColor;
            }
            set
            {
                lock (SyncRoot)
                {
                    m_CaptionFontColor = value;
                    // Dropping the cached brush makes CaptionFontBrush rebuild it with the new
                    // colour on next use. A colour does not change size, so only a repaint
                    // follows.
                    if (m_CaptionFontBrush != null)
                    {
                        m_CaptionFontBrush.Dispose();
                        m_CaptionFontBrush = null;
                    }
                    AssociatedView.Invalidate();
                }
            }
        }

        internal Brush CaptionFontBrush
        {
            get
            {
                lock (SyncRoot)
                {
                    // Built on first use under the lock, so concurrent readers share one brush. It
                    // stays cached until the colour changes or the settings are disposed, so
                    // callers must not dispose it.
                    if (m_CaptionFontBrush == null)
                        m_CaptionFontBrush = new SolidBrush(CaptionFontColor);
                    return m_CaptionFontBrush;
                }
            }
        }

        /// <summary>
        /// Gets or sets caption font of selected item in <see cref="ThumbnailView"/>. By default,
        /// the font is taken from <see cref="ThumbnailView"/> instance.
        /// </summary>
        public Font SelectedCaptionFont
        {
            get
            {
                lock (SyncRoot)
                    return m_SelectedCaptionFont;
            }
            set
            {
                lock (SyncRoot)
                {
                    if (value == null) throw new ArgumentNullException("value");
                    m_SelectedCaptionFont = value;
                }
                UpdateNodePlaceSize();
                AssociatedView.Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets caption font color of selected item in <see cref="ThumbnailView"/>.
        /// </summary>
        public Color SelectedCaptionFontColor
        {
            get
            {
                lock (SyncRoot)
                    return m_SelectedCaptionFontColor;
            }
            set
            {
                lock (SyncRoot)
                {
                    m_SelectedCaptionFontColor = value;
                    // Same rule as the normal caption colour: the next read of
                    // SelectedCaptionFontBrush builds a new brush.
                    if (m_SelectedCaptionFontBrush != null)
                    {
                        m_SelectedCaptionFontBrush.Dispose();
                        m_SelectedCaptionFontBrush = null;
                    }
                    AssociatedView.Invalidate();
                }
            }
        }

        internal Brush SelectedCaptionFontBrush
        {
            get
            {
                lock (SyncRoot)
                {
                    if (m_SelectedCaptionFontBrush == null)
                        m_SelectedCaptionFontBrush = new SolidBrush(SelectedCaptionFontColor);
                    return m_SelectedCaptionFontBrush;
                }
            }
        }

        /// <summary>
        /// A method that is called when <see cref="PlaceSizeChanged"/> event is raised.
        /// </summary>
        protected virtual void OnPlaceSizeChanged()
        {
            if (PlaceSizeChanged != null) PlaceSizeChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// A method that is called when <see cref="RefreshNeeded"/> event is raised.
        /// </summary>
        protected virtual void OnRefreshNeeded()
        {
            if (RefreshNeeded != null) RefreshNeeded(this, EventArgs.Empty);
        }

        /// <summary>
        /// A method that measures the height of the caption text for the current caption fonts.
        /// </summary>
        /// <remarks>This method should be called when <see cref="SelectedCaptionFont"/> and
        /// <see cref="CaptionFont"/> are changed.</remarks>
        protected int CalculateCaptionHeight()
        {
            // A new Graphics is created from the view on each call and disposed when measuring
            // ends.
            using (Graphics g = m_AssociatedView.CreateGraphics())
            {
                var size = g.MeasureString(m_MeasureString, CaptionFont);
                var selectedSize = g.MeasureString(m_MeasureString, SelectedCaptionFont);
                // Takes the taller of the two fonts, rounded up, so a selected caption in a larger
                // font still fits; heights 14.3 and 15.1 give 16.
                return (int)Math.Ceiling(Math.Max(size.Height, selectedSize.Height));
            }
        }

        /// <summary>
        /// A method that updates the size of the place to draw thumbnail image or subtree node.
        /// </summary>
        /// <remarks>This method should be called when caption fonts or layout settings are changed.</remarks>
        protected abstract void UpdateNodePlaceSize();
    }
}
