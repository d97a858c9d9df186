using System.Drawing;

namespace ZaldeRix.WinControls
{
    /// <summary>
    /// Defines data for event to draw thumbnail node.
    /// </summary>
    public class NodeDrawEventArgs : NodeEventArgs
    {
        /// <summary>
        /// The rectangle can be set, so a handler can change the drawn area. These event data never
        /// dispose the Graphics, which stays owned by whoever created it.
        /// </summary>
        Rectangle m_BorderRectangle;
        readonly Graphics m_G;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="dc">Thumbnail view DC data.</param>
        /// <param name="borderRect">Thumbnail border rectangle.</param>
        /// <param name="node">Thumbnail node.</param>
        public NodeDrawEventArgs(Graphics dc, Rectangle borderRect, PixThumbnailNode node)
            : base(node)
        {
            m_G = dc;
            m_BorderRectangle = borderRect;
        }

        /// <summary>
        /// Gets or sets thumbnail border rectangle.
        /// </summary>
        public Rectangle BorderRectangle { get { return m_BorderRectangle; } set { m_BorderRectangle = value; } }

        /// <summary>
        /// Gets thumbnail view DC data.
        /// </summary>
        public Graphics Graphics { get { return m_G; } }
    }
}
