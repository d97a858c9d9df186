/*
 * Event data pairing a thumbnail node with a read-only Visible flag; the node goes to the base
 * class and the flag is fixed at construction.
 */
namespace ZaldeRix.WinControls
{
    internal class NodeVisibilityChangedEventArgs : NodeEventArgs
    {
        readonly bool m_Visible;

        public NodeVisibilityChangedEventArgs(PixThumbnailNode node, bool visible)
            : base(node)
        {
            m_Visible = visible;
        }

        public bool Visible { get { return m_Visible; } }
    }
}
