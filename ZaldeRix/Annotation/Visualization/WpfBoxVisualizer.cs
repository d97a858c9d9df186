/*
 * Draws a box annotation as an ellipse, a plain rectangle or a rounded rectangle. PrepareBoxData
 * works out the corner radii, fill colour, pen width and shape flags from the item's rounded
 * bounds. InternalDrawItem then builds a brush and pen from those values and picks one of three
 * drawing calls. Subclasses can override either method to change those choices.
 */
using System;
using System.Windows;
using System.Windows.Media;
using ZaldeRix.Annotation.Controls;

namespace ZaldeRix.Annotation.Visualization
{
   /// <summary>
   /// A visualizer for the WpfAnnotationControl that draws a Box.
   /// </summary>
   internal class WpfBoxVisualizer : WpfAnnotationVisualizer
   {
      public WpfBoxVisualizer(WpfAnnotationControl control) : base(control)
      {
      }

      protected virtual Brush GetBrushInternal(System.Windows.Media.Color color)
      {
         return GetBrush(color);
      }
      #region Painting

      protected override void InternalDrawItem(DrawingContext context, AnnotationItem item)
      {
         var box = (BoxAnnotation)item;
         // The shape is drawn in a rectangle at the origin sized to the box, not at the box's
         // position.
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

         // The bounds were shrunk above by half the pen width so the centred stroke stays inside
         // the size: a 100x50 box with a 4-wide pen is drawn in (2,2,96,46).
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
               context.DrawRectangle(brush, pen, bounds);
            }
         }
         else
         {
            context.DrawRoundedRectangle(brush, pen, bounds, round.Width, round.Height);
         }
      }


      protected virtual void PrepareBoxData(BoxAnnotation box, out Size round, out bool isEllipse, out System.Windows.Media.Color fillColor, out bool needLine, out bool rounded, out double penWidth)
      {
         Rect bounds = box.Bounds.RoundRectangle().ToRect();

         round = new Size(Transformer.Round(box.Rounded.Width * bounds.Width), Transformer.Round(box.Rounded.Height * bounds.Height));
         // It counts as an ellipse when both ratios are exactly 0.5, or when twice each radius
         // plus one reaches its side: radii 10x5 on a 20x10 box give 21 >= 20 and 11 >= 10.
         isEllipse = (box.Rounded.Width == 0.5 && box.Rounded.Height == 0.5) ||
                     ((round.Width * 2 + 1) >= bounds.Width && (round.Height * 2 + 1) >= bounds.Height);

         penWidth = 0;
         needLine = box.Border.Visible;
         fillColor = box.BackColor.ToSWMColor();

         if (needLine)
         {
            penWidth = box.Border.Width;
            penWidth = System.Math.Max(1, penWidth);

            // The pen is kept only if twice its width is under both sides. A 3-wide border on a
            // box 5 high fails, since 6 < 5 is false, so the box is filled with the border colour
            // instead.
            needLine = ((penWidth*2 < bounds.Width) && (penWidth*2 < bounds.Height));
            if (!needLine)
               fillColor = box.Border.Color.ToSWMColor();
         }

         // Both radii must be positive for rounded corners.
         rounded = round.Height > 0 && round.Width > 0;
      }
      #endregion
   }
}
