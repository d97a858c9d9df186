/*
 * Event data pairing a thumbnail node with a read-only Expanded flag; both values are set once in
 * the constructor.
 */
namespace ZaldeRix.WinControls
{
    internal class NodeExpandedEventArgs : NodeEventArgs
    {
        readonly bool m_Expanded;

        public NodeExpandedEventArgs(PixThumbnailNode node, bool expanded)
            : base(node)
        {
            m_Expanded = expanded;
        }

        public bool Expanded { get { return m_Expanded; } }
    }
}
