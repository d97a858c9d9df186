using System;

namespace ZaldeRix.WinControls
{
    /// <summary>
    /// Information about thumbnails at specific level. Thumbnails of the same level are put in the same row.
    /// </summary>
    public class ThumbnailTreeLevel
    {
        /// <summary>
        /// Raised only when Visible really changes, and raised while the lock on this instance is
        /// held.
        /// </summary>
        internal event EventHandler VisibleChanged;
        readonly int m_Number;
        bool m_Visible = true;

        internal ThumbnailTreeLevel(int levelNumber)
        {
            m_Number = levelNumber;
        }

        void OnVisibleChanged(EventArgs e)
        {
            // The delegate is copied first, so a handler removed on another thread after the check
            // cannot cause a null call.
            EventHandler handler = VisibleChanged;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Gets or sets if the thumbnails on this level are visible in <see cref="ThumbnailView"/> control.
        /// </summary>
        public bool Visible
        {
            get { return m_Visible; }
            set
            {
                // Compare, store and event share one lock, so two threads setting the same value
                // raise the event once.
                lock (this)
                {
                    if (m_Visible != value)
                    {
                        m_Visible = value;
                        OnVisibleChanged(EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets level number. This number can be used to search this level in nodes (<see cref="PixThumbnailNode.DrawLevel"/> property).
        /// </summary>
        public int Number { get { return m_Number; } }
    }
}
