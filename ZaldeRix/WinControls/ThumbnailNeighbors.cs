/*
 * An immutable set of the four thumbnail nodes around a node, fixed by the internal constructor
 * and exposed through read-only properties. The constructor does no checking, so any side may be
 * null.
 */
namespace ZaldeRix.WinControls
{
    public class ThumbnailNeighbors
    {
        readonly PixThumbnailNode m_Left;
        readonly PixThumbnailNode m_Right;
        readonly PixThumbnailNode m_Top;
        readonly PixThumbnailNode m_Bottom;

        internal ThumbnailNeighbors(PixThumbnailNode left,
                                    PixThumbnailNode right,
                                    PixThumbnailNode top,
                                    PixThumbnailNode bottom)
        {
            m_Left   = left;
            m_Right  = right;
            m_Top    = top;
            m_Bottom = bottom;
        }

        public PixThumbnailNode Left
        {
            get { return m_Left; }
        }

        public PixThumbnailNode Right
        {
            get { return m_Right; }
        }

        public PixThumbnailNode Top
        {
            get { return m_Top; }
        }

        public PixThumbnailNode Bottom
        {
            get { return m_Bottom; }
        }
    }
}
