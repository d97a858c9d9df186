namespace ZaldeRix.WinControls
{
    /// <summary>
    /// Defines data for thumbnail node operation that may be canceled.
    /// </summary>
    public class NodeOperationEventArgs : NodeEventArgs
    {
        /// <summary>
        /// Starts false, so the operation goes ahead unless a handler sets CancelOperation to true.
        /// </summary>
        bool m_CancelOperation;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="node">Thumbnail node.</param>
        public NodeOperationEventArgs(PixThumbnailNode node)
            : base(node)
        {
        }

        /// <summary>
        /// Gets or sets if this operation should be canceled.
        /// </summary>
        public bool CancelOperation { get { return m_CancelOperation; } set { m_CancelOperation = value; } }
    }
}
