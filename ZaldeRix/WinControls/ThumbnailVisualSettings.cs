/*
 * Holds the thumbnail image size, the margins around the image and its caption, the indent between
 * thumbnails and the drawing quality for thumbnail nodes of a ThumbnailView. From the size, the
 * margins and the measured caption height it derives ThumbnailPlaceSize, the outer size of one
 * thumbnail cell, and raises PlaceSizeChanged each time it recomputes it. Setters lock SyncRoot
 * only while storing. After a change they recompute the place size outside the lock where needed
 * and raise RefreshNeeded. The obsolete BorderMargins property maps an older four-number layout
 * onto the two Padding values.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZaldeRix.WinControls.Properties;

namespace ZaldeRix.WinControls
{
    /// <summary>
    /// Defines visual settings of <see cref="PixThumbnailNode"/> if the node is <see cref="PixThumbnailNode.NodeType"/> is NodeType.Thumbnail.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public sealed class ThumbnailVisualSettings : NodeVisualSettings
    {
        Size m_ThumbnailSize;
        int m_ItemIndent;
        /// <summary>
        /// The setter for this quality raises no event and does not redraw the view.
        /// </summary>
        ThumbnailQuality m_ThumbnailQuality = ThumbnailQuality.Good;
        Size m_ThumbnailPlaceSize;
        Padding m_ThumbnailMargins;
        Padding m_CaptionMargins;

        /// <summary>
        /// The ThumbnailSize setter raises each dimension to at least 10 pixels.
        /// </summary>
        private static readonly Size MinThumbnailSize = new Size(10, 10);

        /// <summary>
        /// Constructor.
        /// </summary>
        internal ThumbnailVisualSettings(ThumbnailView view) : base(view)
        {
            m_ThumbnailSize = new Size(100, 100);
            m_ItemIndent = 3;
            // Padding takes left, top, right, bottom: 3 pixels at each side, 2 above the image and
            // 1 below it.
            m_ThumbnailMargins = new Padding(3, 2, 3, 1);
            // No space above the caption, 6 pixels below it.
            m_CaptionMargins = new Padding(3, 0, 3, 6);
            // The base constructor has already set the caption fonts, so the caption height can be
            // measured here.
            UpdateNodePlaceSize();
        }

        /// <summary>
        /// Gets or sets thumbnail quality. This parameter redefines <see cref="ThumbnailView.DefaultThumbnailQuality"/> for this
        /// settings set. By default, this property is initialized by <see cref="ThumbnailQuality.Good"/> setting.
        /// </summary>
        public ThumbnailQuality ThumbnailQuality
        {
            get
            {
                lock (SyncRoot)
                    return m_ThumbnailQuality;
            }
            set
            {
                lock (SyncRoot)
                    m_ThumbnailQuality = value;
            }
        }

        /// <summary>
        /// Gets or sets border margins of item thumbnail.
        /// </summary>
        [Obsolete("Use ThumbnailMargins and CaptionMargins properties instead", true)]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public BorderMargins BorderMargins
        {
            get
            {
                // Top and Side come from the image margins, and BottomToCaption adds the image's
                // bottom margin to the caption's top margin; the defaults give (2, 3, 1, 6).
                lock (SyncRoot)
                    return new BorderMargins(m_ThumbnailMargins.Top, m_ThumbnailMargins.Left,
                        m_ThumbnailMargins.Bottom + m_CaptionMargins.Top, m_CaptionMargins.Bottom);
            }
            set
            {
                bool ok = false;
                lock (SyncRoot)
                {
                    if (value != this.BorderMargins)
                    {
                        ok = true;
                        // Side goes to both left and right, and all space between image and
                        // caption goes to the image's bottom margin; the caption's top margin is
                        // 0, so reading the property back returns the same four numbers.
                        m_ThumbnailMargins = new Padding(value.Side, value.Top, value.Side, value.BottomToCaption);
                        m_CaptionMargins = new Padding(value.Side, 0, value.Side, value.Bottom);
                    }
                }
                if (ok)
                {
                    UpdateNodePlaceSize();
                    OnRefreshNeeded();
                }
            }
        }

        /// <summary>
        /// Gets or sets border margins of item thumbnail.
        /// </summary>
        public Padding ThumbnailMargins
        {
            get
            {
                lock (SyncRoot)
                    return m_ThumbnailMargins;
            }
            set
            {
                bool ok = false;
                // Checked before the lock, so a negative side throws and leaves the stored margins
                // unchanged.
                ValidateMargins(value);
                lock (SyncRoot)
                {
                    if (value != m_ThumbnailMargins)
                    {
                        ok = true;
                        m_ThumbnailMargins = value;
                    }
                }
                if (ok)
                {
                    UpdateNodePlaceSize();
                    OnRefreshNeeded();
                }
            }
        }

        /// <summary>
        /// Gets or sets margins of item caption.
        /// </summary>
        public Padding CaptionMargins
        {
            get
            {
                lock (SyncRoot)
                    return m_CaptionMargins;
            }
            set
            {
                bool ok = false;
                // Same check as ThumbnailMargins, done before anything is stored.
                ValidateMargins(value);
                lock (SyncRoot)
                {
                    if (value != m_CaptionMargins)
                    {
                        ok = true;
                        m_CaptionMargins = value;
                    }
                }
                if (ok)
                {
                    UpdateNodePlaceSize();
                    OnRefreshNeeded();
                }
            }
        }

        /// <summary>
        /// Gets or sets size of thumbnail image.
        /// </summary>
        public Size ThumbnailSize
        {
            get
            {
                lock (SyncRoot)
                    return m_ThumbnailSize;
            }
            set
            {
                bool ok = false;
                lock (SyncRoot)
                {
                    // The comparison uses the requested size before it is clamped; e.g. (5, 200)
                    // is stored as (10, 200).
                    if (value != m_ThumbnailSize)
                    {
                        ok = true;
                        Size s = new Size(value.Width >= MinThumbnailSize.Width ? value.Width : MinThumbnailSize.Width,
                            value.Height >= MinThumbnailSize.Height ? value.Height : MinThumbnailSize.Height);
                        m_ThumbnailSize = s;
                    }
                }
                if (ok)
                {
                    UpdateNodePlaceSize();
                    OnRefreshNeeded();
                }
            }
        }

        /// <summary>
        /// Gets or sets vertical indent between thumbnails.
        /// </summary>
        public int ThumbnailIndent
        {
            get
            {
                lock (SyncRoot)
                    return m_ItemIndent;
            }
            set
            {
                bool ok = false;
                lock (SyncRoot)
                {
                    if (value != m_ItemIndent)
                    {
                        ok = true;
                        m_ItemIndent = value;
                    }
                }
                // The indent is not part of the place size, so only a refresh is requested.
                if (ok)
                    OnRefreshNeeded();
            }
        }

        /// <summary>
        /// Outer size of one thumbnail cell, set only by UpdateNodePlaceSize.
        /// </summary>
        internal Size ThumbnailPlaceSize
        {
            get { return m_ThumbnailPlaceSize; }
        }

        /// <summary>
        /// A method that updates the size of the place to draw a thumbnail with its caption.
        /// </summary>
        /// <remarks>This method should be called when caption fonts, thumbnail size or margins are changed.</remarks>
        protected override void UpdateNodePlaceSize()
        {
            int thumbHigh = ThumbnailSize.Height;
            int thumbWidth = ThumbnailSize.Width;
            int captionHigh = CalculateCaptionHeight();
            // The width adds only the image's horizontal margins, while the caption margins count
            // only vertically. With the defaults and a 15-pixel caption this gives 100+6 = 106
            // wide and 100+3+15+6 = 124 high.
            Size newSize = new Size(thumbWidth + ThumbnailMargins.Horizontal,
                thumbHigh + ThumbnailMargins.Vertical + captionHigh + CaptionMargins.Vertical);
            m_ThumbnailPlaceSize = newSize;
            // Raised on every call, even when the size is unchanged.
            OnPlaceSizeChanged();
        }

        private void ValidateMargins(Padding margins)
        {
            // Zero is allowed; any negative side throws.
            if (margins.Left < 0 || margins.Right < 0 || margins.Top < 0 || margins.Bottom < 0)
                throw new ArgumentException(Resources.InvalidMarginsValue);
        }
    }
}
