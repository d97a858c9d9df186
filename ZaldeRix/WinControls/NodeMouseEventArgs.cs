namespace ZaldeRix.WinControls
{
    /// <summary>
    /// Defines mouse event data for thumbnail node.
    /// </summary>
    public class NodeMouseEventArgs : NodeEventArgs
    {
        /// <summary>
        /// Gives handlers button, position and click data with the node; the reference is stored,
        /// not a copy.
        /// </summary>
        readonly System.Windows.Forms.MouseEventArgs m_MouseEventArgs;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="node">Thumbnail node.</param>
        /// <param name="me">Mouse event data.</param>
        public NodeMouseEventArgs(PixThumbnailNode node, System.Windows.Forms.MouseEventArgs me)
            : base(node)
        {
            m_MouseEventArgs = me;
        }

        /// <summary>
        /// Gets mouse event data.
        /// </summary>
        public System.Windows.Forms.MouseEventArgs CurrentMouseEventArgs { get { return m_MouseEventArgs; } }
    }
}
