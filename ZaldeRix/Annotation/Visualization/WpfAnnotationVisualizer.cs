using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ZaldeRix.Annotation.Controls;
using ZaldeRix.PixCore;
using WinCanvas = System.Windows.Controls.Canvas;
using WinPoint = System.Windows.Point;
using WinSize = System.Windows.Size;
using WinRect = System.Windows.Rect;
using WinFlowDirection = System.Windows.FlowDirection;

namespace ZaldeRix.Annotation.Visualization
{
   /// <summary>
   /// Base class for all item visualizers. This class is responsible for handling visualization and edition of annotation items.
   /// </summary>
   public abstract class WpfAnnotationVisualizer
   {
      /// <summary>
      /// Indicates the default height for all tool textboxes.
      /// </summary>
      private const double DefaultTextboxHeight = 32;

      /// <summary>
      /// Paints the item itself on the drawing context.
      /// </summary>
      /// <param name="context">Drawing context where the item is drawn.</param>
      /// <param name="item">Item to be drawn.</param>
      protected abstract void InternalDrawItem(DrawingContext context, AnnotationItem item);

      /// <summary>
      /// WpfAnnotationVisualizer constructor.
      /// </summary>
      /// <param name="control">WpfAnnotationControl to be associated with the this WpfAnnotationVisualizer.</param>
      protected WpfAnnotationVisualizer(WpfAnnotationControl control)
      {
         // When no control is passed, Control stays null, and nearly every other member here
         // dereferences it, so this visualizer is only usable when a control is given.
         if (control != null)
            Control = control;
      }

      #region Public properties

      /// <summary>
      /// Gets or sets the mouse button used to create new items.
      /// </summary>
      public MouseButton CreationMouseButton { get; set; }

      /// <summary>
      /// Gets or sets whether to use the inline editor in the visualizer or in the associated WpfAnnotationControl.
      /// </summary>
      public bool UseInlineEditor { get; set; }

      /// <summary>
      /// Padding for the resize area.
      /// </summary>
      public double ResizeAreaPadding { get; set; }

      /// <summary>
      /// Border color for the resize area.
      /// </summary>
      public Brush ResizeAreaBorderColor { get; set; }

      /// <summary>
      /// Border width for the resize area.
      /// </summary>
      public double ResizeAreaBorderWidth { get; set; }

      /// <summary>
      /// Border style for the resize area.
      /// </summary>
      public DashStyle ResizeAreaBorderStyle { get; set; }

      #endregion

      #region Internal objects
      //This textbox is used by the inline editor in WpfAnnotationVisualizer.
      internal TextBox TextBox { get; private set; }
      #endregion

      #region Protected properties
      /// <summary>
      /// Gets the WpfAnnotationControl that contains the visualizer
      /// </summary>
      protected WpfAnnotationControl Control { get; set; }

      /// <summary>
      /// Indicates whether a new item is being created.
      /// </summary>
      protected bool CreationMode { get; set; }

      /// <summary>
      /// Indicates the point where the item creation starts.
      /// </summary>
      protected WinPoint CreationStartPoint { get; set; }

      /// <summary>
      /// Indicates the adorner layer applied to this WpfAnnotationVisualizer.
      /// </summary>
      protected AdornerLayer AdornerLayer { get; set; }
      #endregion

      /// <summary>
      /// Gets a new System.Window.Media.Brush based on a color.
      /// </summary>
      /// <param name="color">Color to be used to create a brush.</param>
      /// <returns>The brush.</returns>
      public static Brush GetBrush(System.Windows.Media.Color color)
      {
         return new SolidColorBrush(color);
      }

      /// <summary>
      /// Paints the item on the drawing context.
      /// </summary>
      /// <param name="context">Drawin context where the item is drawn.</param>
      /// <param name="item">Item to be drawn.</param>
      public virtual void DrawItem(DrawingContext context, AnnotationItem item)
      {
         // Drawing holds the item's SyncRoot, so deleting the item or changing its caption cannot
         // interleave with painting it. Hidden items are skipped inside the lock.
         lock (item.SyncRoot) // Avoid delete or change caption when draw the item.
         {
            if (item.Visible == false)
               return;

            InternalDrawItem(context, item);
            DrawCaption(context, item);
         }
      }

      /// <summary>
      /// Paints the resize boxes for the item when is selected
      /// </summary>
      /// <param name="item"></param>
      public virtual void UpdateResizeBoxes(AnnotationItem item)
      {
         // While the control is selected, an adorner is added to the control's adorner layer.
         // Otherwise, the adorner previously added is removed.
         if (Control.Selected == true)
         {
            AdornerLayer = AdornerLayer.GetAdornerLayer(Control);
            if (AdornerLayer != null)
            {
               MoveBoxAdorner adorner;

               // Once creation is finished, the adorner has resize handles (ResizeBoxAdorner).
               // While an item is still being created, it gets a MoveBoxAdorner that is passed
               // false.
               if (CreationMode == false)
                  adorner = new ResizeBoxAdorner(Control);
               else
                  adorner = new MoveBoxAdorner(Control, false);

               adorner.Padding = ResizeAreaPadding;
               adorner.BorderBrush = ResizeAreaBorderColor;
               adorner.BorderWidth = ResizeAreaBorderWidth;
               adorner.BorderStyle = ResizeAreaBorderStyle;
               // This subscription is paired with the unsubscription in the deselected branch
               // below. Removing the adorner without unsubscribing would leave the event tied to
               // this visualizer.
               adorner.OnResizeBoxMoved += ResizeBoxMoved;

               AdornerLayer.Add(adorner);
            }
         }
         else
         {
            if (AdornerLayer != null)
            {
               Adorner[] adorners = AdornerLayer.GetAdorners(Control);

               // Only the first adorner on the control is looked at, and only when it is a
               // MoveBoxAdorner. ResizeBoxAdorner is assigned to a MoveBoxAdorner variable above,
               // so it also matches here.
               if ((adorners != null) && (adorners.Length > 0))
                  if (adorners[0] is MoveBoxAdorner)
                  {
                     MoveBoxAdorner adorner = adorners[0] as MoveBoxAdorner;
                     adorner.OnResizeBoxMoved -= ResizeBoxMoved;

                     AdornerLayer.Remove(adorner);
                  }
            }
         }
      }

      /// <summary>
      /// Event that is fired when an item changes status.
      /// </summary>
      /// <param name="sender">Sender of the event.</param>
      /// <param name="e">Event arguments.</param>
      public virtual void OnItemChanged(object sender, ChangeEventArgs e)
      {
         // Changes raised by the Text property setter keep the inline editor open while the user
         // types. Any other change to the item closes the editor.
         if (e.Method != "set_Text")
            HideEditor();
      }

      /// <summary>
      /// Event that is fired when the user double clicks the WpfAnnotationControl.
      /// </summary>
      /// <param name="e">Event arguments.</param>
      public virtual void OnMouseDoubleClick(MouseButtonEventArgs e)
      {
      }

      /// <summary>
      /// Event that is fired when the selection state of the WpfAnnotationControl changes.
      /// </summary>
      public virtual void OnSelectionChanged()
      {
         HideEditor();
      }

      /// <summary>
      /// Hides the inline editor.
      /// </summary>
      public virtual void HideEditor()
      {
         if (TextBox == null) return;
         TextBox.Visibility = Visibility.Collapsed;
      }

      /// <summary>
      /// Gives focus to the item after creation.
      /// </summary>
      /// <param name="hostMode">Mode of the WpfAnnotationHost that contains it.</param>
      public virtual void FocusAfterCreate(AnnotationHost.HostModeType hostMode)
      {
         if (hostMode == AnnotationHost.HostModeType.Edition)
            Control.Focus();
      }
      #region Item creation/resize event handling functions

      /// <summary>
      /// Returns true only when a button other than the creation button is pressed outside creation
      /// mode. A double click goes through DoCreationMouseDoubleClick. Every other case returns
      /// false.
      /// </summary>
      internal virtual bool DoCreationMouseDown(MouseButtonEventArgs e)
      {
         if (e.ChangedButton == CreationMouseButton)
         {
            // Start collecting mouse move events
            if (e.ClickCount == 1)
            {
               if (CreationMode == false)
               {
                  CreationMode = true;
                  WinPoint point = e.GetPosition(Control.Parent as WpfAnnotationHost);
                  CreationStartPoint = point;
                  // The item starts as a 1x1 rectangle at the press point, mapped back into item
                  // coordinates through ReverseTransform. This gives it non-zero bounds before the
                  // first mouse move arrives.
                  Control.Item.Bounds = WpfTransformer.TransformRectangle(new WinRect(point, new WinSize(1, 1)), Control.ReverseTransform).ToRectangleF();
               }
            }
            else if (e.ClickCount == 2)
            {
               return DoCreationMouseDoubleClick(e);
            }
         }
         else if (CreationMode == false)
            return true;
         return false;
      }

      internal virtual bool DoCreationMouseUp(MouseButtonEventArgs e)
      {
         if (CreationMode == false)
            return true;

         if (e.ChangedButton == CreationMouseButton)
         {
            // Make sure that we have the correct point after the creation.
            DoCreationMouseMove(e);
            return true;
         }
         return false;
      }

      internal virtual bool DoCreationMouseDoubleClick(MouseButtonEventArgs e)
      {
         if (CreationMode == false)
            return true;
         // Make sure that we have the correct point after creation.
         DoCreationMouseMove(e);

         return true;
      }

      internal virtual bool DoCreationMouseCaptureChanged(DependencyPropertyChangedEventArgs e)
      {
         return true;
      }

      internal virtual bool DoCreationMouseMove(MouseEventArgs e)
      {
         if (CreationMode == false)
            return true;

         var p = e.GetPosition(Control.Parent as WpfAnnotationHost);

         // A Rect built from two points is normalized, so dragging up or left still gives a
         // positive width and height.
         var rect = new WinRect(CreationStartPoint, p);

         // The left and top edges are clamped to the image origin, which is the drawing offset.
         // The lines below shrink the size by the same amount. Example: offset X 10, rect.Left 4,
         // width 50 gives Left 10 and width 44.
         WinRect r = new WinRect(rect.Left < Control.DrawingTransform.Offset.X ? Control.DrawingTransform.Offset.X : rect.Left,
                                          rect.Top < Control.DrawingTransform.Offset.Y ? Control.DrawingTransform.Offset.Y : rect.Top,
                                   rect.Width,
                                   rect.Height);


         // Compensate the size if the mouse cursor is outside the image.

         if (rect.Left < Control.DrawingTransform.Offset.X)
            r.Width += (rect.Left - Control.DrawingTransform.Offset.X);

         // Any overflow past the image's right edge is cut from the width. Example: offset 10,
         // image width 200, rect.Right 230 removes 20.
         if (rect.Right > Control.TransformedItem.ReferencedImageSize.Width + Control.DrawingTransform.Offset.X)
            r.Width -= (rect.Right - Control.DrawingTransform.Offset.X - Control.TransformedItem.ReferencedImageSize.Width);

         if (rect.Top < Control.DrawingTransform.Offset.Y)
            r.Height += (rect.Top - Control.DrawingTransform.Offset.Y);

         if (rect.Bottom > Control.TransformedItem.ReferencedImageSize.Height + Control.DrawingTransform.Offset.Y)
            r.Height -= (rect.Bottom - Control.DrawingTransform.Offset.Y - Control.TransformedItem.ReferencedImageSize.Height);

         // The clamped rectangle is stored in item coordinates, not screen coordinates.
         Control.Item.Bounds = WpfTransformer.TransformRectangle(r, Control.ReverseTransform).ToRectangleF();

         return false;
      }

      internal virtual void DoCreationEnd()
      {
         CreationMode = false;

      }
      #endregion

      #region Inline editor handling functions

      /// <summary>
      /// Shows the WpfAnnotationControl's inline editor.
      /// </summary>
      /// <param name="text">Text to be edited.</param>
      protected virtual void ShowEditor(string text)
      {
         // The editor is placed on the parent WpfAnnotationHost's canvas, so the control must be
         // hosted there when the editor is shown.
         WpfAnnotationHost container = Control.Parent as WpfAnnotationHost;

         HideEditor();

         // The TextBox is created and its handlers attached only once. Later calls reuse it and
         // only reset its text, size and position.
         if (TextBox == null)
         {
            TextBox = new TextBox
            {
               AcceptsReturn = true,
               AcceptsTab = true,
               AllowDrop = true,
               TextWrapping = TextWrapping.Wrap,
               Visibility = Visibility.Collapsed,
               Height = DefaultTextboxHeight
            };
            TextBox.LostFocus += TextBoxLostFocus;
            TextBox.TextChanged += TextBoxTextChanged;
            TextBox.KeyDown += TextBoxKeyDown;

            ScrollViewer.SetHorizontalScrollBarVisibility(TextBox, ScrollBarVisibility.Auto);
            ScrollViewer.SetVerticalScrollBarVisibility(TextBox, ScrollBarVisibility.Auto);

            container.Children.Add(TextBox);
         }
         TextBox.Text = text;

         // The item's transformed bounds are rounded to whole pixels before the editor is
         // positioned against them.
         WinRect bounds = Transformer.RoundRectangle(Control.TransformedItem.Bounds).ToRect();
         // If the calculated size of the textbox is greater than the dimension of the container, then it makes sense to fix the textbox dimension to be the container width/height.
         TextBox.Height = System.Math.Min(container.ActualHeight, TextBox.Height);
         // The width is at least 100 and never wider than the container. Example: a 40-wide item
         // gives 100, but an 80-wide container caps it at 80.
         TextBox.Width = System.Math.Min(container.ActualWidth, System.Math.Max(100, bounds.Width));

         // I make sure that the textbox is inside the container using Math.Min/Math.Max to set the canvas top/left
         WinCanvas.SetTop(TextBox, System.Math.Max(0, System.Math.Min(bounds.Bottom + 1, container.ActualHeight - TextBox.Height)));
         // The left edge follows the item's left edge. It is clamped the same way so the editor
         // stays inside the container horizontally.
         WinCanvas.SetLeft(TextBox, System.Math.Max(0, System.Math.Min(bounds.Left, container.ActualWidth - TextBox.Width)));
         // A z-index of 99 keeps the editor above the other children of the host.
         Panel.SetZIndex(TextBox, 99);

         TextBox.Visibility = Visibility.Visible;
         // Focus is required here because losing focus is what hides the editor again.
         TextBox.Focus();
      }

      protected virtual void TextBoxKeyDown(object sender, KeyEventArgs e)
      {
         // Escape closes the editor and gives focus back to the annotation control.
         if (e.Key == Key.Escape)
         {
            HideEditor();
            Control.Focus();
         }
      }

      protected virtual void TextBoxTextChanged(object sender, EventArgs e)
      {
      }

      protected virtual void TextBoxLostFocus(object sender, EventArgs e)
      {
         HideEditor();
      }
      #endregion

      /// <summary>
      /// Draws the caption of the item in a drawing context.
      /// </summary>
      /// <param name="context">Item's drawing context.</param>
      /// <param name="item">Item to be drawn in the drawing context.</param>
      protected virtual void DrawCaption(DrawingContext context, AnnotationItem item)
      {
         var caption = item.Caption;
         // No caption is drawn when it is hidden or its text is null or empty.
         if (!caption.Visible || string.IsNullOrEmpty(caption.Text.Text))
            return;

         FormattedText formattedText;
         // Caption bounds are relative to the item's own origin, not to the page.
         var bounds = CaptionBounds(item, ItemExtend(item), out formattedText);

         // A fully transparent back color draws no background rectangle.
         if (caption.BackColor.A > 0)
         {
            var brush = GetBrush(caption.BackColor.ToSWMColor());
            context.DrawRectangle(brush, null, bounds);
         }

         // Normal orientation at unit width scale needs no transforms, so the text is drawn
         // directly.
         if (caption.Text.Orientation == PixOrientation.Normal &&
             caption.Text.FontInfo.WidthScale == 1.0)
         {
            DrawCaptionText(context, formattedText, bounds.Location);
            return;
         }

         var rotatedBounds = bounds;
         RotateGraphics(context, caption.Text.Orientation, ref rotatedBounds);
         var scaleTransform = new ScaleTransform(caption.Text.FontInfo.WidthScale, 1);
         context.PushTransform(scaleTransform);

         var matrixTransform = new MatrixTransform();
         matrixTransform.Matrix.Scale(caption.Text.FontInfo.WidthScale, 1);
         rotatedBounds.Width = rotatedBounds.Width/caption.Text.FontInfo.WidthScale;
         rotatedBounds.X = rotatedBounds.X/caption.Text.FontInfo.WidthScale;
         context.PushTransform(matrixTransform);
         DrawCaptionText(context, formattedText, rotatedBounds.Location);
      }

      protected virtual Thickness ItemExtend(AnnotationItem item)
      {
         return new Thickness(2);
      }

      /// <summary>
      /// This pushes a mirror/rotate/translate group onto the context. For landscaped orientations
      /// it also swaps the caller's bounds through the ref parameter, turning X,Y,W,H into Y,X,H,W.
      /// </summary>
      protected virtual void RotateGraphics(System.Windows.Media.DrawingContext context, PixOrientation orientation, ref WinRect bounds)
      {
         var transform = new TransformGroup();

         if (orientation.IsOrientationMirrored())
            transform.Children.Add(new ScaleTransform(-1, 1));

         var tTransform = new TranslateTransform();
         var rTransform = new RotateTransform();

         // Each translation moves the mirrored or rotated output back into the positive area,
         // using the width and height of the unswapped bounds.
         switch (orientation)
         {
            case PixOrientation.MirroredTopLeft:
               tTransform.X = bounds.Width;
               break;
            case PixOrientation.MirroredTopRight:
               rTransform.Angle = 90;
               tTransform.X = bounds.Width;
               break;
            case PixOrientation.MirroredBottomRight:
               rTransform.Angle = 90;
               tTransform.X = bounds.Width;
               tTransform.Y = bounds.Height;
               break;
            case PixOrientation.MirroredBottomLeft:
               rTransform.Angle = 180;
               tTransform.X = bounds.Width;
               tTransform.Y = bounds.Height;
               break;
            case PixOrientation.MirroredLeftTop:
               rTransform.Angle = 180;
               tTransform.Y = bounds.Height;
               break;
            case PixOrientation.MirroredRightTop:
               rTransform.Angle = 270;
               tTransform.Y = bounds.Height;
               break;
            case PixOrientation.MirroredRightBottom:
               rTransform.Angle = 270;
               break;
            case PixOrientation.Normal:
               break;
         }
         transform.Children.Add(rTransform);
         transform.Children.Add(tTransform);

         if (orientation.IsOrientationLandscaped())
            bounds = new WinRect(bounds.Y, bounds.X, bounds.Height, bounds.Width);

         context.PushTransform(transform);
      }
      /// <summary>
      /// Draws the caption text of the item in a drawing context.
      /// </summary>
      /// <param name="context">Drawing context the item is drawn onto.</param>
      /// <param name="ft">Formatted text ready for render onto the drawing context.</param>
      /// <param name="location">Calculated location were the draw must start.</param>
      private static void DrawCaptionText(DrawingContext context, FormattedText ft, WinPoint location)
      {
         context.DrawText(ft, location);
      }

      /// <summary>
      /// Calculates the bounds of the caption's text for a given item.
      /// </summary>
      /// <param name="item">Item which caption we are calculating</param>
      /// <param name="margins">Indicates the item's margin.</param>
      /// <param name="ft">Formatted text obtained in the calculation process.</param>
      /// <returns>The calculated bounds.</returns>
      private Rect CaptionBounds(AnnotationItem item, Thickness margins, out FormattedText ft)
      {
         var ic = item.Caption;
         System.Windows.Media.Brush brush = GetBrush(ic.Text.Color.ToSWMColor());

         // The font size is given in points and converted to pixels at the item's DPI. Example: 12
         // pt at 300 dpi gives 12 × 300 / 72 = 50.
         float fontSize = ic.Text.FontInfo.Size * item.ReferencedDpi.Y / 72f;
      
         ft = new FormattedText(ic.Text.Text, CultureInfo.CurrentUICulture, WinFlowDirection.LeftToRight,
                                new Typeface(ic.Text.FontInfo.Name), fontSize, brush);

         if ((ic.Text.FontInfo.Style & System.Drawing.FontStyle.Bold) != 0)
            ft.SetFontWeight(System.Windows.FontWeights.Bold);
         if ((ic.Text.FontInfo.Style & System.Drawing.FontStyle.Italic) != 0)
            ft.SetFontStyle(System.Windows.FontStyles.Italic);
         if ((ic.Text.FontInfo.Style & System.Drawing.FontStyle.Underline) != 0)
            ft.SetTextDecorations(System.Windows.TextDecorations.Underline);
         if ((ic.Text.FontInfo.Style & System.Drawing.FontStyle.Strikeout) != 0)
            ft.SetTextDecorations(System.Windows.TextDecorations.Strikethrough);

         WinPoint point1 = new WinPoint();
         // Top anchoring puts the caption above the item with the top margin between them. Bottom
         // anchoring puts it below with the bottom margin. Any other value centers it vertically.
         // Example: item height 100 and text height 20 give Y 40.
         switch (ic.VerticalAnchor)
         {
            case System.Windows.Forms.VisualStyles.VerticalAlignment.Top:
               point1.Y = -ft.Height - margins.Top;
               break;
            case System.Windows.Forms.VisualStyles.VerticalAlignment.Bottom:
               point1.Y = item.Bounds.Height + margins.Bottom;
               break;
            default:
               point1.Y = (item.Bounds.Height)/2 - ft.Height/2;
               break;
         }

         // Left anchoring puts the caption outside the item's left edge, Right anchoring outside
         // its right edge, and any other value centers it. Example: item width 100 and text width
         // 30 give X 35.
         switch (ic.HorizontalAnchor)
         {
            case System.Windows.Forms.HorizontalAlignment.Left:
               point1.X = -ft.Width - margins.Left;
               break;
            case System.Windows.Forms.HorizontalAlignment.Right:
               point1.X = item.Bounds.Width + margins.Right;
               break;
            default:
               point1.X = (item.Bounds.Width)/2 - ft.Width/2;
               break;
         }

         // The caption's own offset is added after anchoring, so it moves the caption relative to
         // its anchored position.
         point1.X += ic.Offset.X;
         point1.Y += ic.Offset.Y;

         return new Rect(point1, new WinSize(ft.Width, ft.Height));
      }

      /// <summary>
      /// A drag that starts elsewhere is passed on to the first adorner, but only while the control
      /// is selected and an adorner layer has been found.
      /// </summary>
      public void ExternalResizeBoxMoved(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
      {
         if (Control.Selected == true && AdornerLayer != null)
         {
            Adorner[] adorners = AdornerLayer.GetAdorners(Control);

            if ((adorners != null) && (adorners.Length > 0))
               if (adorners[0] is MoveBoxAdorner)
               {
                  var adorner = adorners[0] as MoveBoxAdorner;
                  adorner.HandleThumbMove(sender, e);
               }
         }
      }

      /// <summary>
      /// Handle drags are passed to the host. This cast throws when the control's parent is not a
      /// WpfAnnotationHost.
      /// </summary>
      private void ResizeBoxMoved(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
      {
         ((WpfAnnotationHost)Control.Parent).ResizeBoxMoved(Control, sender, e);
      }
   }
}
