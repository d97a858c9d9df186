namespace ZaldeRix.WinControls
{
    /// <summary>
    /// Defines insertion mark in the thumbnail view.
    /// </summary>
    public sealed class ThumbnailViewInsertionMark
    {
        PixThumbnailNode m_Node;
        bool m_AppearsAfterItem;
        readonly ThumbnailView m_OwnerView;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="ownerView">Owner instance.</param>
        internal ThumbnailViewInsertionMark(ThumbnailView ownerView)
        {
            m_OwnerView = ownerView;
        }

        /// <summary>
        /// Gets or sets the associated thumbnail node.
        /// </summary>
        public PixThumbnailNode Node
        {
            get { return m_Node; }
            set
            {
                // CheckRemoved runs before the store, so if it throws the previous node stays set.
                // Null clears the mark without that check.
                if (value != null) value.CheckRemoved();
                m_Node = value;
                // Every assignment repaints the owner view, even when the node is unchanged.
                m_OwnerView.Invalidate();
            }
        }

        /// <summary>
        /// gets or sets whether mark appears before or after the associated thumbnail node.
        /// </summary>
        public bool AppearsAfterItem
        {
            get { return m_AppearsAfterItem; }
            set
            {
                // Repaints on every assignment, changed or not.
                m_AppearsAfterItem = value;
                m_OwnerView.Invalidate();
            }
        }
    }
}
