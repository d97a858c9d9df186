using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using ZaldeRix.Annotation.Controls;

namespace ZaldeRix.Annotation.Visualization
{
    /// <summary>
    /// A visualizer for the AnnotationControl that draws a highlight. Merged into an image, a
    /// square highlight tints the pixels under it: white areas take the highlight color and
    /// black areas stay black. On screen, and for rounded shapes, it is drawn as a box.
    /// </summary>
    internal class HighlightVisualizer : BoxVisualizer
    {
        public HighlightVisualizer(AnnotationControl control)
            : base(control)
        {
        }

        #region Painting

        protected override void InternalDrawItem(Graphics graphics, AnnotationItem item, bool usePatternedBrush, Bitmap bitmap)
        {
            BoxAnnotation box = (BoxAnnotation)item;

            Size round;
            bool isEllipse;
            Color fillColor;
            bool needLine;
            bool rounded;
            int penWidth;

            PrepareBoxData(box, out round, out isEllipse, out fillColor, out needLine, out rounded, out penWidth);

            // Only the plain rectangle is tinted, and only when the pixels under it are known.
            Rectangle bounds = Rectangle.Intersect(Transformer.RoundRectangle(box.Bounds), new Rectangle(Point.Empty, bitmap == null ? Size.Empty : bitmap.Size));
            if (bitmap == null || rounded || isEllipse || needLine || fillColor.A == 0 || bounds.Width <= 0 || bounds.Height <= 0)
            {
                base.InternalDrawItem(graphics, item, usePatternedBrush, bitmap);
                return;
            }

            // The pixels currently under the item's rectangle are copied so they can be tinted.
            graphics.Flush();
            using (Bitmap source = bitmap.Clone(bounds, PixelFormat.Format32bppArgb))
            {
                BitmapData data = source.LockBits(new Rectangle(Point.Empty, source.Size), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
                try
                {
                    byte[] b = new byte[data.Stride * data.Height];
                    Marshal.Copy(data.Scan0, b, 0, b.Length);
                    for (int i = 0; i < b.Length; i += 4)
                    {
                        // The B, G and R bytes are each ANDed with the highlight color. Every pixel
                        // gets the fill color's alpha, which sets how strongly the tinted copy
                        // covers the page.
                        b[i] = (byte)(b[i] & fillColor.B);
                        b[i + 1] = (byte)(b[i + 1] & fillColor.G);
                        b[i + 2] = (byte)(b[i + 2] & fillColor.R);
                        b[i + 3] = fillColor.A;
                    }
                    Marshal.Copy(b, 0, data.Scan0, b.Length);
                }
                finally
                {
                    source.UnlockBits(data);
                }

                // draw the image with the transparency
                graphics.DrawImage(source, bounds);
            }
        }

        #endregion
    }
}
