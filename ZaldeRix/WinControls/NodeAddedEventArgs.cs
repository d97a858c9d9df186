/*
 * Event data carrying a thumbnail node and an integer index, both fixed at construction and
 * read-only.
 */
namespace ZaldeRix.WinControls
{
    internal class NodeAddedEventArgs : NodeEventArgs
    {
        readonly int m_Index;

        public NodeAddedEventArgs(PixThumbnailNode node, int index)
            : base(node)
        {
            m_Index = index;
        }

        public int Index { get { return m_Index; } }
    }
}
