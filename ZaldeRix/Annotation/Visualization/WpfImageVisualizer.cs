using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZaldeRix.Annotation.Controls;

namespace ZaldeRix.Annotation.Visualization {

   /// <summary>
   /// Gives an image annotation an interactive placement step and draws it: pressing the creation
   /// button drops the item at the cursor, dragging moves it within the page, and drawing paints
   /// the bitmap inside its margins, optionally with one colour turned transparent.
   /// </summary>
   internal class WpfImageVisualizer : WpfAnnotationVisualizer {
      #region Constructor
      public WpfImageVisualizer(WpfAnnotationControl control) : base(control) {
      }
      #endregion

      #region CreationVirtual & ChangeableVirtual Implementation
      //**************************
      // CreationVirtual & ChangeableVirtual Implementation
      //**************************
      internal override bool DoCreationMouseDown(MouseButtonEventArgs e) {
         // Only the first press of the creation button starts creation. The item keeps its current
         // size and is moved so that its top-left corner is at the press point. The host-space
         // rectangle is mapped back through ReverseTransform so that Item.Bounds is stored in item
         // coordinates. A press of another button outside creation mode returns true. Every other
         // case returns false.
         if (e.ChangedButton == CreationMouseButton && !CreationMode) {
            CreationMode = true;
            System.Windows.Point p = e.GetPosition(Control.Parent as WpfAnnotationHost);
            CreationStartPoint = p;
            Rect bounds = new Rect(p, Control.Item.Bounds.Size.ToSWSize());
            Control.Item.Bounds = WpfTransformer.TransformRectangle(bounds, Control.ReverseTransform).ToRectangleF();
         } else if (!CreationMode) {
            return true;
         }
         return false;
      }

      internal override bool DoCreationMouseUp(MouseButtonEventArgs e) {
         if (!CreationMode)
            return true;
         if (e.ChangedButton == CreationMouseButton) {
            DoCreationMouseMove(e);
            return true;
         }
         return false;
      }

      /// <summary>
      /// Moves the control by the cursor delta since the last accepted position. The delta is
      /// incremental because CreationStartPoint is advanced only after a move succeeds. For
      /// example, a start at (10,10) and a cursor at (15,12) shift the bounds by (5,2), and the
      /// next delta is measured from (15,12).
      /// </summary>
      internal override bool DoCreationMouseMove(MouseEventArgs e) {
         if (!CreationMode)
            return true;
         System.Windows.Point p = e.GetPosition(Control.Parent as WpfAnnotationHost);
         double x = p.X - CreationStartPoint.X;
         double y = p.Y - CreationStartPoint.Y;
         Rect bounds = Control.Bounds;
         Rect pageBounds = new Rect(Control.ReverseTransform.PageSize);
         // PositionChangePrecalc receives the deltas by ref and may change them before they are
         // applied. A false result cancels the move and leaves CreationStartPoint unchanged, so
         // the rejected distance is added to the next attempt.
         if (!ResizeBoxAdorner.PositionChangePrecalc(
            bounds, pageBounds,
            ref x, ref y)) {
            return false;
         }
         Rect result = bounds;
         result.X += x;
         result.Y += y;

         // The move is applied only if all four corners of the shifted rectangle lie inside the
         // page rectangle. Rect.Contains counts points on the edge as inside, so the item may
         // touch the page border but not cross it.
         if (!pageBounds.Contains(result.TopLeft) ||
            !pageBounds.Contains(result.TopRight) ||
            !pageBounds.Contains(result.BottomLeft) ||
            !pageBounds.Contains(result.BottomRight)) {
            return false;
         }
         // Control.Bounds and Item.Bounds are both updated, host-space and item-space
         // respectively, so the displayed rectangle and the stored item stay in step.
         Control.Bounds = result;
         Control.Item.Bounds = WpfTransformer.TransformRectangle(Control.Bounds, Control.ReverseTransform).ToRectangleF();
         CreationStartPoint = p;
         return false;
      }

      internal override void DoCreationEnd() {
         CreationMode = false;
         Control.Selected = true;
      }

      /// <summary>
      /// Draws in item-local coordinates with the origin at (0,0) and the item's size. The
      /// background rectangle is painted only when BackColor has a nonzero alpha. When there is no
      /// image, a red cross is drawn in its place.
      /// </summary>
      protected override void InternalDrawItem(DrawingContext context, AnnotationItem item) {
         ImageAnnotation image = (ImageAnnotation) item;
         Rect result = new Rect(new System.Windows.Point(), image.Size.ToSWSize());
         if (item.BackColor.A > 0) {
            Brush backColor = GetBrush(item.BackColor.ToSWMColor());
            context.DrawRectangle(backColor, null, result);
         }
         if (image.Image.Image != null) {
            Rect imageRect = new Rect(new System.Windows.Point(), image.Size.ToSWSize());
            // The image is drawn only if the margins leave a positive width and height. For a
            // 100x50 item, margins of 10 and 5 shrink the rectangle to (10,5,80,40). Margins of 20
            // and 30 fail the height test (60 < 50 is false), so only the background is drawn.
            if (image.Margin.X * 2 < imageRect.Width && image.Margin.Y * 2 < imageRect.Height) {
               imageRect.Inflate(-image.Margin.X, -image.Margin.Y);
               ItemImage itemImage = image.Image;
               if (itemImage.Orientation != PixOrientation.Normal) {
                  // RotateGraphics receives the target rectangle by ref, so the rectangle it
                  // leaves behind is the one passed to DrawImage.
                  RotateGraphics(context, itemImage.Orientation, ref imageRect);
                  DrawImage(context, itemImage.Image.ToBitmapSource(), imageRect, itemImage.UseDropout, itemImage.DropoutColor.ToSWMColor());
               } else {
                  DrawImage(context, itemImage.Image.ToBitmapSource(), imageRect, itemImage.UseDropout, itemImage.DropoutColor.ToSWMColor());
               }
            }
         } else {
            Pen cross = new Pen(Brushes.Red, 2);
            context.DrawLine(cross, result.TopLeft, result.BottomRight);
            context.DrawLine(cross, result.BottomLeft, result.TopRight);
            // In WPF a Transparent brush is hit-testable and a null brush is not, so this fill
            // lets the whole placeholder area receive mouse input.
            context.DrawRectangle(Brushes.Transparent, null, result);
         }
      }


      private static void DrawImage(DrawingContext context, BitmapSource image, Rect bounds, bool useDropout, System.Windows.Media.Color dropoutColor) {
         if (useDropout) {
            // When dropout is on, a recoloured copy of the bitmap is built on every call before
            // drawing.
            image = CreateTransparency(image, dropoutColor);
            context.DrawImage(image, bounds);
         } else {
            context.DrawImage(image, bounds);
         }
      }

      /// <summary>
      /// Returns a new Bgra32 bitmap in which each pixel exactly equal to dropoutColor has its
      /// alpha set to zero. The RGB bytes of those pixels are left as they were.
      /// </summary>
      private static BitmapSource CreateTransparency(BitmapSource source, System.Windows.Media.Color dropoutColor) {
         // Bytes per pixel, rounded up; the loop reads four bytes per pixel and writes the result
         // as Bgra32, so the source is first converted to a 32-bit BGRA layout. For a 32 bpp source,
         // pixelSize = (32 + 7) / 8 = 4 and a 100-pixel row gives stride 400.
         if (source.Format != PixelFormats.Bgra32) {
            source = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
         }
         int pixelSize = (source.Format.BitsPerPixel + 7) / 8;
         int stride = pixelSize * source.PixelWidth;
         byte[] pixels = new byte[stride * source.PixelHeight];
         source.CopyPixels(pixels, stride, 0);
         for (int y = 0; y < source.PixelHeight; y++) {
            for (int x = 0; x < source.PixelWidth; x++) {
               int pos = stride * y + pixelSize * x;
               byte b = pixels[pos];
               byte g = pixels[pos + 1];
               byte r = pixels[pos + 2];
               // The comparison covers all four channels, alpha included. An opaque white dropout
               // colour therefore matches only fully opaque white pixels, not semi-transparent
               // ones.
               System.Windows.Media.Color color = System.Windows.Media.Color.FromArgb(pixels[pos + 3], r, g, b);
               if (color == dropoutColor) {
                  pixels[pos + 3] = (byte) 0;
               }
            }
         }
         // No palette is passed because Bgra32 is not an indexed format. The source's DPI is kept
         // so that the result maps to the same physical size.
         return BitmapSource.Create(
            source.PixelWidth,
            source.PixelHeight,
            source.DpiX,
            source.DpiY,
            PixelFormats.Bgra32,
            null,
            pixels,
            stride);
      }

      #endregion
   }
   //***********************************************************************
   internal class WpfPopupVisualizer : WpfImageVisualizer {
      #region Constructor
      /// <summary>
      /// The tooltip shows the popup text. Empty or null text is turned into a null ToolTip, so no
      /// empty tooltip appears.
      /// </summary>
      public WpfPopupVisualizer(WpfAnnotationControl control) : base(control) {
         PopupAnnotation popup = (PopupAnnotation) (control.Item);
         Control.ToolTip = (string.IsNullOrEmpty(popup.Text.Text) ? null : popup.Text.Text);
      }
      #endregion

      #region CreationVirtual & ChangeableVirtual Implementation
      //**************************
      // CreationVirtual & ChangeableVirtual Implementation
      //**************************
      public override void OnItemChanged(object sender, ChangeEventArgs e) {
         // Only a change raised by a PopupAnnotation through its Text property setter updates the
         // tooltip. The text is read from e.Item. The base handler runs for every change
         // afterwards.
         if (e.Sender is PopupAnnotation && e.Method == "set_Text") {
            PopupAnnotation popup = (PopupAnnotation) e.Item;
            Control.ToolTip = (string.IsNullOrEmpty(popup.Text.Text) ? null : popup.Text.Text);
         }
         base.OnItemChanged(sender, e);
      }

      /// <summary>
      /// With the inline editor enabled, a newly created popup opens the editor with its current
      /// text instead of taking the base focus behaviour.
      /// </summary>
      public override void FocusAfterCreate(AnnotationHost.HostModeType hostMode) {
         if (UseInlineEditor) {
            ShowEditor(((PopupAnnotation) (Control.Item)).Text.Text);
         } else {
            base.FocusAfterCreate(hostMode);
         }
      }

      /// <summary>
      /// With the inline editor enabled, only a double-click of the creation button with no
      /// modifier keys opens the editor. Other double-clicks do nothing, and the base handler is
      /// skipped.
      /// </summary>
      public override void OnMouseDoubleClick(MouseButtonEventArgs e) {
         if (UseInlineEditor) {
            if (e.ChangedButton == CreationMouseButton) {
               if (Keyboard.Modifiers == 0) {
                  ShowEditor(((PopupAnnotation)(Control.Item)).Text.Text);
               }
            }
         } else {
            base.OnMouseDoubleClick(e);
         }
      }

      /// <summary>
      /// Copies the text box content into the item's ItemText and assigns it back through the Text
      /// setter. If the setter throws SecurityException, the box becomes read-only and shows the
      /// item's text again, so the editor cannot drift from the stored value.
      /// </summary>
      protected override void TextBoxTextChanged(object sender, EventArgs e) {
         PopupAnnotation item = (PopupAnnotation) Control.Item;
         ItemText text = item.Text;
         text.Text = ((System.Windows.Controls.TextBox) sender).Text;
         try {
            item.Text = text;
         } catch (System.Security.SecurityException) {
            ((System.Windows.Controls.TextBox) sender).IsReadOnly = true;
            ((System.Windows.Controls.TextBox) sender).Text = item.Text.Text;
         }
      }
      #endregion
   }
   //***********************************************************************
   internal class WpfFreehandVisualizer : WpfAnnotationVisualizer {

      #region Constructor
      public WpfFreehandVisualizer(WpfAnnotationControl control) : base(control) {
      }
      #endregion

      #region CreationVirtual & ChangeableVirtual Implementation
      //**************************
      // CreationVirtual & ChangeableVirtual Implementation
      //**************************
      internal override bool DoCreationMouseDown(MouseButtonEventArgs e) {
         // The button other than the creation button, chosen between Left and Right, is always
         // reported as true. A third button, such as Middle, returns true only outside creation
         // mode.
         MouseButton secondButton = CreationMouseButton == MouseButton.Left ? MouseButton.Right : MouseButton.Left;
         if (e.ChangedButton == CreationMouseButton) {
            // A new stroke clears any old points and stores the press position in item coordinates
            // as its first point. Reassigning line.Points runs the property setter so the item
            // sees the change.
            if (!CreationMode) {
               PolylineAnnotation line = (PolylineAnnotation) Control.Item;
               ItemPoints points = line.Points;
               CreationMode = true;
               points.Points.Clear();
               System.Windows.Point p = e.GetPosition(Control.Parent as WpfAnnotationHost);
               points.Points.Add(WpfTransformer.TransformPoint(p, Control.ReverseTransform).ToPointF());
               line.Points = points;
            }
         } else if (e.ChangedButton == secondButton) {
            return true;
         } else if (!CreationMode) {
            return true;
         }
         return false;
      }

      /// <summary>
      /// On release of the creation button the final cursor position is recorded through
      /// DoCreationMouseMove, and true is returned.
      /// </summary>
      internal override bool DoCreationMouseUp(MouseButtonEventArgs e) {
         if (!CreationMode)
            return true;
         if (e.ChangedButton == CreationMouseButton) {
            DoCreationMouseMove(e);
            return true;
         }
         return false;
      }

      /// <summary>
      /// Appends the cursor position, in item coordinates, to the stroke. A position equal to the
      /// last stored point is skipped, so holding the mouse still adds no duplicates. This relies
      /// on mouse-down having stored at least one point.
      /// </summary>
      internal override bool DoCreationMouseMove(MouseEventArgs e) {
         if (!CreationMode)
            return true;
         PolylineAnnotation line = (PolylineAnnotation) Control.Item;
         ItemPoints points = line.Points;
         System.Drawing.PointF p = WpfTransformer.TransformPoint(e.GetPosition(Control.Parent as WpfAnnotationHost), Control.ReverseTransform).ToPointF();
         if (points.Points[points.Points.Count-1] != p) {
            points.Points.Add(p);
         }
         line.Points = points;
         return false;
      }

      internal override void DoCreationEnd() {
         CreationMode = false;
      }
      #endregion

      /// <summary>
      /// Grows the item's extent on every side by enough room for the pen and any arrow tips. The
      /// line part is Round(Round(width)/2 + 1), for example width 4 gives 3. For an open line,
      /// each visible tip can raise it through TipMargin.
      /// </summary>
      protected override Thickness ItemExtend(AnnotationItem item) {
         PolylineAnnotation line = (PolylineAnnotation) item;
         Thickness thickness = base.ItemExtend(item);
         int margin = Transformer.Round(Transformer.Round(line.Line.Width) / 2f + 1f);
         if (!line.Points.Closed) {
            if (IsTipVisible(line.HeadTip)) {
               margin = Math.Max(margin, TipMargin(line.HeadTip));
            }
            if (IsTipVisible(line.TailTip)) {
               margin = Math.Max(margin, TipMargin(line.TailTip));
            }
         }
         thickness.Bottom += margin;
         thickness.Top += margin;
         thickness.Right += margin;
         thickness.Left += margin;
         return thickness;
      }

      /// <summary>
      /// Shifts the stored points by the item's Left and Top into local coordinates, strokes and
      /// fills them as one path, and then draws the arrow tips over the ends.
      /// </summary>
      protected override void InternalDrawItem(DrawingContext context, AnnotationItem item) {
         PolylineAnnotation line = (PolylineAnnotation) item;
         WpfItemPoints points = new WpfItemPoints(line.Points);
         //move points
         for (int i = 0; i < points.Points.Count; i++) {
            points.Points[i] -= new System.Windows.Vector(line.Left, line.Top);
         }
         int penWidth;
         Point[] linePoints = PrepareLineData(line, out penWidth);
         if (linePoints.Length > 1) {
            // A fill is used only for a closed shape of at least three points with a visible
            // BackColor.
            Brush fillBrush = item.BackColor.A > 0 && points.Closed && points.Points.Count > 2
               ? GetBrush(item.BackColor.ToSWMColor()) : null;
            Pen pen = line.Line.Visible ? new Pen(new SolidColorBrush(line.Line.Color.ToSWMColor()), penWidth) : null;
            if (line.Line.Visible && pen != null) {
               // For an open line, linePoints and points have the same length, and more than one
               // entry is guaranteed above, so indices Count-2 and Count-1 are valid. Closed tips
               // pull the end of the stroke back so that it stops at the tip's base rather than
               // running to its point.
               if (!points.Closed) {
                  if (IsTipVisible(line.HeadTip)) {
                     if (line.HeadTip.Closed) {
                        linePoints[linePoints.Length - 1] = CorrectLine(line.HeadTip, points.Points[points.Points.Count - 2], points.Points[points.Points.Count - 1]);
                     }
                  }
                  if (IsTipVisible(line.TailTip)) {
                     if (line.TailTip.Closed) {
                        linePoints[0] = CorrectLine(line.TailTip, points.Points[1], points.Points[0]);
                     }
                  }
               }
               pen.DashStyle = line.Line.DashStyle.ToSWDashStyle();
               pen.LineJoin = PenLineJoin.Bevel;
            }
            List<LineSegment> list = new List<LineSegment>();
            for (int i = 1; i < linePoints.Length; i++) {
               list.Add(new LineSegment(linePoints[i], true));
            }
            // The closed flag makes WPF join the last segment back to the start. For closed lines,
            // PrepareLineData has already appended the first point again.
            PathFigure pathFigure = new PathFigure(linePoints[0], list, points.Closed);
            PathGeometry pathGeometry = new PathGeometry(new[] { pathFigure });
            context.DrawGeometry(fillBrush, pen, pathGeometry);
            if (!points.Closed && IsTipVisible(line.HeadTip)) {
               DrawTip(
                  context,
                  line.HeadTip,
                  points.Points[points.Points.Count - 2],
                  points.Points[points.Points.Count - 1]);
            }
            if (!points.Closed && IsTipVisible(line.TailTip)) {
               DrawTip(context, line.TailTip, points.Points[1], points.Points[0]);
            }
         }
      }


      /// <summary>
      /// Computes the angle a from pointTo back toward pointFrom and places the two wing points at
      /// tip.Length, rotated by plus and minus tip.Angle degrees. For a line from (0,0) to (10,0)
      /// with a 30° tip, a is π, and the wings land at (10-0.866L, ∓0.5L). A closed tip repeats p1
      /// so the outline returns to its start.
      /// </summary>
      protected virtual void DrawTip(DrawingContext context, ItemArrowTip tip, Point pointFrom, Point pointTo) {
         double a = Math.Atan2(pointFrom.Y - pointTo.Y, pointFrom.X - pointTo.X);
         double tipRadAngle = (tip.Angle * Math.PI) / 180;
         Point p = pointTo;
         Point p1 = pointTo + new System.Windows.Vector((Math.Cos(a + tipRadAngle)) * tip.Length, (Math.Sin(a + tipRadAngle)) * tip.Length);
         Point p2 = pointTo + new System.Windows.Vector((Math.Cos(a - tipRadAngle)) * tip.Length, (Math.Sin(a - tipRadAngle)) * tip.Length);
         Brush tipFillBrush = tip.FillColor.A > 0 && tip.Closed ? GetBrush(tip.FillColor.ToSWMColor()) : null;
         Pen tipPen = new Pen(new SolidColorBrush(tip.FrameColor.ToSWMColor()), Transformer.Round(tip.FrameWidth));
         List<Point> points = new List<Point>() { p1, p, p2 };
         if (tip.Closed) {
            points.Add(p1);
         }
         List<LineSegment> list = new List<LineSegment>();
         for (int i = 1; i < points.Count; i++) {
            list.Add(new LineSegment(points[i], true));
         }
         PathFigure pathFigure = new PathFigure(points[0], list, tip.Closed);
         PathGeometry pathGeometry = new PathGeometry(new[] { pathFigure });
         context.DrawGeometry(tipFillBrush, tipPen, pathGeometry);
      }

      /// <summary>
      /// Returns the point on the segment at distance cos(Angle)*Length from pointTo, measured
      /// toward pointFrom, which is where a closed tip's base crosses the line. For from (0,0), to
      /// (10,0), a 60° angle and length 4, that distance is 2, t is 0.8, and the result is (8,0).
      /// If the tip is longer than the segment, pointFrom is returned unchanged.
      /// </summary>
      protected virtual System.Windows.Point CorrectLine(ItemArrowTip tip, Point pointFrom, Point pointTo) {
         System.Windows.Point lineVect = pointFrom - new System.Windows.Vector(pointTo.X, pointTo.Y);
         double tip0lenx = Math.Cos(tip.Angle * Math.PI / 180) * tip.Length;
         if (tip0lenx * tip0lenx > lineVect.Y * lineVect.Y + lineVect.X * lineVect.X) {
            return pointFrom;
         } else {
            double t = 1 - tip0lenx / Math.Sqrt(lineVect.Y * lineVect.Y + lineVect.X * lineVect.X);
            lineVect.X *= t;
            lineVect.Y *= t;
            return pointFrom - new System.Windows.Vector(lineVect.X, lineVect.Y);
         }
      }

      /// <summary>
      /// The pen width is rounded and held to at least 1. Points are shifted into local
      /// coordinates. A closed line gets one extra entry that copies the first point, so three
      /// closed points give four entries ending where they began.
      /// </summary>
      protected virtual Point[] PrepareLineData(PolylineAnnotation line, out int penWidth) {
         penWidth = Transformer.Round(line.Line.Width);
         penWidth = Math.Max(1, penWidth);
         System.Collections.ObjectModel.Collection<Point> points = new WpfItemPoints(line.Points).Points;
         Point[] linePoints = new Point[points.Count + (line.Points.Closed ? 1 : 0)];
         for (int i = 0; i < points.Count; i++) {
            linePoints[i] = points[i] - new System.Windows.Vector(line.Left, line.Top);
         }
         if (points.Count < linePoints.Length) {
            linePoints[points.Count] = linePoints[0];
         }
         return linePoints;
      }

      /// <summary>
      /// A tip counts as visible only when it is switched on and has something to paint: either a
      /// frame with nonzero alpha, or a closed shape with a nonzero fill alpha.
      /// </summary>
      private static bool IsTipVisible(ItemArrowTip tip) {
         return tip.Visible && (tip.FrameColor.A > 0 || (tip.Closed && tip.FillColor.A > 0));
      }

      /// <summary>
      /// With a visible frame, the margin is the larger of FrameWidth+1 and Length+FrameWidth+1, so
      /// length 10 with frame 2 gives 13. Without a frame it is Length+1.
      /// </summary>
      private static int TipMargin(ItemArrowTip tip) {
         return tip.FrameColor.A > 0
            ? Transformer.Round(Math.Max(tip.FrameWidth + 1, tip.Length + tip.FrameWidth + 1))
            : Transformer.Round((float) (tip.Length + 1));
      }
   }
   //***********************************************************************
   internal class WpfPolylineVisualizer : WpfFreehandVisualizer {

      #region Constructor
      public WpfPolylineVisualizer(WpfAnnotationControl control)
         : base(control) {
      }
      #endregion


      #region CreationVirtual & ChangeableVirtual Implementation
      //**************************
      // CreationVirtual & ChangeableVirtual Implementation
      //**************************
      public override void UpdateResizeBoxes(AnnotationItem item) {
         // When the control is selected, a new LineResizeBoxAdorner is added to the control's
         // adorner layer, with handlers for whole-box and single-vertex drags. When it is
         // deselected, the first adorner on the control is unhooked and removed, but only if it is
         // a LineResizeBoxAdorner.
         if (Control.Selected) {
            //Add resize boxes
            AdornerLayer = AdornerLayer.GetAdornerLayer(Control);
            LineResizeBoxAdorner box = new LineResizeBoxAdorner(Control) {
               Padding = ResizeAreaPadding,
               BorderBrush = ResizeAreaBorderColor,
               BorderWidth = ResizeAreaBorderWidth,
               BorderStyle = ResizeAreaBorderStyle
            };
            box.OnResizeBoxMoved += ResizeBoxMoved;
            box.OnLineBoxMoved += LineBoxMoved;
            AdornerLayer.Add(box);
         } else if (AdornerLayer != null) {
            Adorner[] resizeBoxes = AdornerLayer.GetAdorners(Control);
            if (resizeBoxes != null && resizeBoxes.Length > 0) {
               LineResizeBoxAdorner box = resizeBoxes[0] as LineResizeBoxAdorner;
               if (box != null) {
                  box.OnLineBoxMoved -= LineBoxMoved;
                  box.OnResizeBoxMoved -= ResizeBoxMoved;
                  AdornerLayer.Remove(box);
               }
            }
         }
      }

      internal override bool DoCreationMouseDown(MouseButtonEventArgs e) {
         MouseButton secondButton = CreationMouseButton == MouseButton.Left ? MouseButton.Right : MouseButton.Left;
         // Each click of the creation button fixes a vertex and adds a trailing point that mouse
         // moves drag around. The first click stores two copies of the press point: the anchor and
         // that trailing point. A later click moves the trailing point to the click position and
         // then appends a new one. Clicks at A then B give [A,A] and then [A,B,B].
         if (e.ChangedButton == CreationMouseButton) {
            PolylineAnnotation line = (PolylineAnnotation) Control.Item;
            ItemPoints points = line.Points;
            System.Windows.Point p = e.GetPosition(Control.Parent as WpfAnnotationHost);
            if (!CreationMode) {
               CreationMode = true;
               points.Points.Clear();
               points.Points.Add(WpfTransformer.TransformPoint(p, Control.ReverseTransform).ToPointF());
               points.Points.Add(WpfTransformer.TransformPoint(p, Control.ReverseTransform).ToPointF());
            } else {
               DoCreationMouseMove(e);
               points.Points.Add(WpfTransformer.TransformPoint(p, Control.ReverseTransform).ToPointF());
            }
            line.Points = points;
         } else if (e.ChangedButton == secondButton) {
            return true;
         } else if (!CreationMode) {
            return true;
         }
         return false;
      }

      /// <summary>
      /// Release only updates the trailing point and returns false, so creation continues across
      /// clicks until DoCreationEnd.
      /// </summary>
      internal override bool DoCreationMouseUp(MouseButtonEventArgs e) {
         if (!CreationMode)
            return true;
         if (e.ChangedButton == CreationMouseButton) {
            DoCreationMouseMove(e);
         }
         return false;
      }

      /// <summary>
      /// Replaces the last point with the cursor position in item coordinates. It depends on
      /// mouse-down having stored at least two points.
      /// </summary>
      internal override bool DoCreationMouseMove(MouseEventArgs e) {
         if (!CreationMode)
            return true;
         PolylineAnnotation line = (PolylineAnnotation) Control.Item;
         ItemPoints points = line.Points;
         System.Windows.Point p = e.GetPosition(Control.Parent as WpfAnnotationHost);
         points.Points[points.Points.Count - 1] = WpfTransformer.TransformPoint(p, Control.ReverseTransform).ToPointF();
         line.Points = points;
         return false;
      }

      /// <summary>
      /// A change in mouse capture never returns true here, so multi-click creation is not
      /// interrupted by it.
      /// </summary>
      internal override bool DoCreationMouseCaptureChanged(DependencyPropertyChangedEventArgs e) {
         return false;
      }

      internal override void DoCreationEnd() {
         CreationMode = false;
      }

      /// <summary>
      /// A drag of the whole box is handed to the host, which receives the control, the adorner and
      /// the drag delta.
      /// </summary>
      void ResizeBoxMoved(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e) {
         ((WpfAnnotationHost) Control.Parent).ResizeBoxMoved(Control, sender, e);
      }

      /// <summary>
      /// Moves one vertex by the drag delta. The vertex is read from TransformedItem in display
      /// coordinates, and the result is clamped to the displayed image area. With an offset of
      /// (20,10) and a 200x100 image, x stays within [20,220] and y within [10,110]. The point is
      /// then mapped back through ReverseTransform. A SecurityException from the setter leaves the
      /// item's points unchanged.
      /// </summary>
      void LineBoxMoved(object sender, PointDragDeltaEventArgs e) {
         if (sender is LineResizeBoxAdorner && e.Index >= 0) {
            double offsetX = e.HorizontalChange;
            double offsetY = e.VerticalChange;
            if (offsetX != 0 || offsetY != 0) {
               ItemPoints points = ((PolylineAnnotation) Control.Item).Points;
               System.Windows.Point p = ((PolylineAnnotation) Control.TransformedItem).Points.Points[e.Index].ToSWPoint();
               p.X += (float) offsetX;
               p.Y += (float) offsetY;
               if (p.X < Control.DrawingTransform.Offset.X)
                  p.X = Control.DrawingTransform.Offset.X;
               if (p.X > Control.TransformedItem.ReferencedImageSize.Width + Control.DrawingTransform.Offset.X)
                  p.X = Control.TransformedItem.ReferencedImageSize.Width + Control.DrawingTransform.Offset.X;
               if (p.Y < Control.DrawingTransform.Offset.Y)
                  p.Y = Control.DrawingTransform.Offset.Y;
               if (p.Y > Control.TransformedItem.ReferencedImageSize.Height + Control.DrawingTransform.Offset.Y)
                  p.Y = Control.TransformedItem.ReferencedImageSize.Height + Control.DrawingTransform.Offset.Y;
               points.Points[e.Index] = WpfTransformer.TransformPoint(p, Control.ReverseTransform).ToPointF();
               try {
                  ((PolylineAnnotation) Control.Item).Points = points;
               } catch (System.Security.SecurityException) {
               }
            }
         }
      }
      #endregion
   }
}
