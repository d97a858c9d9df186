/*
 * Draws a highlight annotation like a box for ellipses and rounded rectangles, but a plain
 * rectangle tints the host's pixels instead of filling them. It fetches a bitmap of the box area
 * from the WpfAnnotationHost and masks each pixel's colour channels with the fill colour. It then
 * gives every pixel the fill colour's alpha and draws the result over the box. This path uses no
 * pen, and it draws nothing for a zero-sized box, a parent that is not a WpfAnnotationHost, or a
 * null bitmap.
 */
using System;
using System.Windows;
using System.Windows.Media;
using ZaldeRix.Annotation.Controls;

namespace ZaldeRix.Annotation.Visualization
{
   /// <summary>
   /// A visualizer for the WpfAnnotationControl that draws a highlight.
   /// </summary>
   internal class WpfHighlightVisualizer : WpfBoxVisualizer
   {
      public WpfHighlightVisualizer(WpfAnnotationControl control)
          : base(control)
      {
      }

      #region Painting

      protected override void InternalDrawItem(DrawingContext context, AnnotationItem item)
      {
         var box = (BoxAnnotation)item;
         Rect bounds = new Rect(box.Size.ToSWSize());

         Size round;
         bool isEllipse;
         System.Windows.Media.Color fillColor;
         bool needLine;
         bool rounded;
         double penWidth;

         PrepareBoxData(box, out round, out isEllipse, out fillColor, out needLine, out rounded, out penWidth);

         Brush brush = (fillColor.A > 0) ? GetBrushInternal(fillColor) : null;

         Pen pen = (needLine) ? new Pen(new SolidColorBrush(box.Border.Color.ToSWMColor()), penWidth) { DashStyle = box.Border.DashStyle.ToSWDashStyle() } : null;

         // Deflate for drawing line
         if (needLine)
            bounds.Inflate(-penWidth / 2, -penWidth / 2);

         if (rounded == false || isEllipse)
         {
            if (isEllipse)
            {
               double width = bounds.Width / 2;
               double height = bounds.Height / 2;
               Point center = new Point(bounds.Location.X + width, bounds.Location.Y + height);
               context.DrawEllipse(brush, pen, center, width, height);
            }
            else
            {
                if (box.Width == 0 || box.Height == 0)
                    return;

                var container = this.Control.Parent as WpfAnnotationHost;
                if (container != null)
                {
                    var source = container.GetControlBitmapSource(new Rect(box.Left, box.Top, box.Width, box.Height));
                    if (source != null)
                    {
                        //change the bitmap with highlight color

                        byte[] b = new byte[source.PixelWidth * source.PixelHeight * 4];
                        // Int32Rect.Empty copies the whole bitmap. The buffer and stride assume
                        // four bytes per pixel, in the B, G, R, A order that Pbgra32 uses below.
                        source.CopyPixels(System.Windows.Int32Rect.Empty, b, source.PixelWidth * 4, 0);

                        // Make it transparent
                        for (int i = 0; i < b.Length; i += 4)
                        {
                            // The AND keeps only the channels the fill colour has. A white pixel
                            // under a yellow fill (R 255, G 255, B 0) becomes yellow, and black
                            // text stays black.
                            b[i] = (byte)(b[i] & fillColor.B);
                            b[i + 1] = (byte)(b[i + 1] & fillColor.G);
                            b[i + 2] = (byte)(b[i + 2] & fillColor.R);
                            b[i + 3] = fillColor.A;
                        }

                        // At 96 DPI the image's Width and Height equal its pixel size.
                        var image = System.Windows.Media.Imaging.BitmapSource.Create(source.PixelWidth, source.PixelHeight, 96, 96, PixelFormats.Pbgra32, null, b, source.PixelWidth*4);

                        int x = 0; int y = 0;
                        // A box that starts left of or above zero moves the image right or down by
                        // that amount: Left = -10 gives x = 10.
                        x = box.Left < 0 ? Math.Abs(box.Left) : 0;
                        y = box.Top < 0 ? Math.Abs(box.Top) : 0;

                        // draw the image with the transparency
                        context.DrawImage(image, new Rect(x, y, image.Width, image.Height));

                    }
                }
            }
         }
         else
         {
            context.DrawRoundedRectangle(brush, pen, bounds, round.Width, round.Height);
         }
      }
      #endregion
   }
}
