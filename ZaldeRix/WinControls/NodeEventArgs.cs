using System;

namespace ZaldeRix.WinControls
{
    /// <summary>
    /// Defines thumbnail node data for events.
    /// </summary>
    public class NodeEventArgs : EventArgs
    {
        /// <summary>
        /// Fixed at construction; every derived event data type passes its node through this
        /// constructor.
        /// </summary>
        readonly PixThumbnailNode m_Node;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="node">Associated thumbnail node.</param>
        public NodeEventArgs(PixThumbnailNode node)
        {
            m_Node = node;
        }

        /// <summary>
        /// Gets associated thumbnail node.
        /// </summary>
        public PixThumbnailNode ThumbnailNode { get { return m_Node; } }
    }
}
