/*
 * Read-only event data with an anchor and an offset; AnnotationControl raises it while dragging,
 * using AnchorStyles.None and the pointer's offset from the press point.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZaldeRix.Annotation.Controls
{
    class ResizeBoxMovedEventArgs : EventArgs
    {
        private Point m_Offset = new Point();
        private AnchorStyles m_Anchor = new AnchorStyles();

        public ResizeBoxMovedEventArgs(AnchorStyles anchor, Point offset)
        {
            m_Anchor = anchor;
            m_Offset = offset;
        }

        public Point Offset { get { return m_Offset; } }

        public AnchorStyles Anchor { get { return m_Anchor; } }
    }
}
