using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using ZaldeRix.WinControls.Properties;

namespace ZaldeRix.WinControls
{
   /// <summary>
   /// Describes ThumbNail view control
   /// </summary>
   [ToolboxBitmap(typeof(ThumbnailView))]
   public sealed class ThumbnailView : Control,
      ITreeModelSubscriber, IThumbnailsGeneratorSubscriber, IDrawEngineSubscriber
   {
      private const int MouseWheelScrollMultiplier = 3;
      private ControlBuilder m_Builder;
      private bool m_Linked;
      private ThumbnailViewFlags m_Flags;
      private bool m_PairedView;
      private readonly DrawEngine m_DrawEngine;
      private readonly TreeEngine m_TreeEngine;
      private PixImage m_ErrorImage;
      private System.Drawing.Image m_PlusImage;
      private System.Drawing.Image m_MinusImage;
      private ToolTip m_Tooltip;
      private readonly ThumbnailViewInsertionMark m_InsertionMark;
      private Rectangle m_DragBoxFromMouseDown;
      private PixThumbnailNode m_NodeToDrag;
      private PixThumbnailNode m_TooltipNode;
      private IContainer components;

      internal static void InvokeInGuiThread(Control window, Action routine)
      {
         if(window.InvokeRequired)
         {
            // Execution context flow is suppressed so the marshalled delegate does not carry the
            // caller's context to the GUI thread; Undo in finally restores flow even when Invoke
            // throws.
            var flowControl = ExecutionContext.SuppressFlow();
            try
            {
               window.Invoke(routine);
            }
            catch(InvalidOperationException)
            {
               if(ThumbnailViewTracer.Trace.Enabled())
               {
                  ThumbnailViewTracer.Trace.Info("Invalid operation exception occurred in InvokeInGuiThread method");
               }
            }
            finally
            {
               flowControl.Undo();
            }
         }
         else
         {
            // On the GUI thread the routine runs directly and synchronously, and any exception it
            // throws reaches the caller.
            routine.DynamicInvoke();
         }
      }

      internal static void BeginInvokeInGuiThread(Control window, Action routine)
      {
         if(window.InvokeRequired)
         {
            var flowControl = ExecutionContext.SuppressFlow();
            try
            {
               // BeginInvoke returns at once; the routine runs later on the GUI thread, so the
               // caller must not rely on its effects after this line.
               window.BeginInvoke(routine);
            }
            catch(InvalidOperationException)
            {
               if(ThumbnailViewTracer.Trace.Enabled())
               {
                  ThumbnailViewTracer.Trace.Info("Invalid operation exception occurred in BeginInvokeInGuiThread method");
               }
            }
            finally
            {
               flowControl.Undo();
            }
         }
         else
         {
            routine.DynamicInvoke();
         }
      }

      public ThumbnailView()
      {
         // 0. Create builder and link it with view
         m_Builder = new ControlBuilder(this);
         // Linking happens before the engines are read from the builder, and m_Linked records it
         // so OnHandleCreated does not link a second time.
         ControlBinder.Link(m_Builder);
         m_Linked = true;
         // 1. Assign tree engine
         m_TreeEngine = m_Builder.TreeEngine;
         // 2. Assign draw engine
         m_DrawEngine = m_Builder.DrawEngine;
         // 3. Assign insertion mark
         m_InsertionMark = m_Builder.InsertionMark;
         // 4. Initialize component
         InitializeComponent();
         // 5. Set control style
         InitializeControlStyle();
         // 6. Initialize images
         InitializeImages();
      }
      protected override void OnHandleDestroyed(EventArgs e)
      {
         if(m_Builder != null)
         {
            ControlBinder.Unlink(m_Builder);
            m_Linked = false;
            // Pending messages are pumped after unlinking so queued work for this view is
            // processed while the handle is going away.
            Application.DoEvents();
         }
         base.OnHandleDestroyed(e);
      }
      protected override void OnHandleCreated(EventArgs e)
      {
         // The handle can be recreated after being destroyed; relinking happens only if a destroy
         // unlinked the builder and Dispose has not cleared it.
         if(m_Builder != null && (false == m_Linked))
         {
            ControlBinder.Link(m_Builder);
            m_Linked = true;
         }
         base.OnHandleCreated(e);
      }

      protected override void Dispose(bool disposing)
      {
         if(disposing)
         {
            // Before disposing check builder
            if(m_Builder != null)
            {
               // The builder is unlinked before it is disposed and set to null, so later handle
               // events skip both relinking and unlinking.
               ControlBinder.Unlink(m_Builder);
               m_Linked = false;
               m_Builder.Dispose();
               m_Builder = null;
            }
            if(components != null)
            {
               components.Dispose();
               components = null;
            }
         }
         base.Dispose(disposing);
      }
      /// <summary>
      /// Initialize images
      /// </summary>
      private void InitializeImages()
      {
         m_ErrorImage = new PixImage();
         m_ErrorImage.Import(Resources.TVErrorTempImage);

         m_PlusImage = Resources.ModernPlusImage;
         m_MinusImage = Resources.ModernMinusImage;
      }
      /// <summary>
      /// Initialize control style 
      /// </summary>
      private void InitializeControlStyle()
      {
         SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
         SetStyle(ControlStyles.ResizeRedraw, true);
         SetStyle(ControlStyles.Selectable, true);
      }

      [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public ThumbnailViewFlags Flags
      {
         get { return m_Flags; }
         set
         {
            // Bit value 4 is tested by raw number: only a change in that bit between the old and
            // new flags forces a full redraw, and setting every other flag bit leaves the drawn
            // contents alone.
            var invalidateTheContents = (4 & ((int)m_Flags ^ (int)value)) != 0;

            m_Flags = value;

            if(invalidateTheContents)
               m_DrawEngine.UpdateAll();

            // Disposing here only drops a tooltip already shown; m_Tooltip keeps pointing at the
            // disposed object, so later code must not reuse it without making a new one.
            if(CheckThumbnailViewFlags(ThumbnailViewFlags.DisableThumbnailsToolTips) && m_Tooltip != null)
               m_Tooltip.Dispose();
         }
      }
      [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public PixThumbnailNode RootThumbnailNode
      {
         get { return m_TreeEngine.RootThumbnailNode; }
      }
      [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public PixThumbnailNode FirstVisibleNode
      {
         get { return m_DrawEngine.FirstVisibleNode; }
      }
      [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public PixThumbnailNode LastVisibleNode
      {
         get { return m_DrawEngine.LastVisibleNode; }
      }
      /// <summary>
      /// Gets or sets document node
      /// </summary>
      [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public ZaldeRix.PixDoc.PixNode Document
      {
         get { return m_TreeEngine.RootDocumentNode; }
         set
         {
            // The generator is cleared before the new document is set, so pending thumbnail work
            // for the old document is dropped; assigning the same document does nothing.
            if(value != m_TreeEngine.RootDocumentNode)
            {
               m_Builder.ThumbnailsGenerator.Clear();
               m_TreeEngine.RootDocumentNode = value;
            }
         }
      }
      /// <summary>
      /// Gets thumbnails cache settings
      /// </summary>
      [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      public CacheSettings CacheSettings
      {
         get { return m_Builder.ThumbnailsCache; }
      }
      /// <summary>
      /// Gets or sets paired view mode
      /// </summary>
      public bool PairedView
      {
         get { return m_PairedView; }
         set
         {
            if(value != m_PairedView)
            {
               m_PairedView = value;
               Invalidate();
            }
         }
      }
      /// <summary>
      /// Gets or sets minimal number of thumbnails required to create a row
      /// </summary>
      public int MinimalThumbnailsInRow
      {
         get { return m_DrawEngine.MinimalThumbnailsInRow; }
         set { m_DrawEngine.MinimalThumbnailsInRow = value; }
      }

      /// <summary>
      /// Current node
      /// </summary>
      [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public PixThumbnailNode CurrentNode
      {
         get { return m_TreeEngine.CurrentNode; }
         set
         {
            // The old node is captured first so both the previous and the new current node are
            // repainted; a null node on either side is passed through to InvalidateOneNode.
            var oldNode = m_TreeEngine.CurrentNode;
            var newNode = value;
            m_TreeEngine.CurrentNode = value;
            if(newNode != oldNode)
            {
               m_DrawEngine.InvalidateOneNode(oldNode);
               m_DrawEngine.InvalidateOneNode(newNode);
            }
         }
      }
      /// <summary>
      /// Gets selected nodes
      /// </summary>
      [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public PixThumbnailNodes SelectedNodes
      {
         get
         {
            // A new list is built on each read, so callers may change it without affecting the
            // tree's selection.
            PixThumbnailNodes list = new PixThumbnailNodes();
            foreach(PixThumbnailNode node in m_TreeEngine.SelectedNodes)
            {
               list.Add(node);
            }
            return list;
         }
      }

      /// <summary>
      /// Gets or sets error image
      /// </summary>
      [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public PixImage ErrorImage
      {
         get { return m_ErrorImage; }
         set { m_ErrorImage = value; }
      }

      /// <summary>
      /// Gets or sets plus image associated with container node
      /// </summary>
      [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
      public System.Drawing.Image PlusImage
      {
         get { return m_PlusImage; }
         set
         {
            // Null is refused because PrepareContainerImage reads Width and Height.
            if(value == null)
               throw new ArgumentNullException("value");

            if(value != m_PlusImage)
            {
               m_PlusImage = PrepareContainerImage(value);
               Invalidate();
            }
         }
      }

      static private System.Drawing.Image PrepareContainerImage(System.Drawing.Image image)
      {
         // Images up to 16 by 16 are used as given; larger ones are scaled to exactly 16 by 16, so
         // a 32 by 24 image becomes 16 by 16 with its aspect ratio lost.
         if(image.Width <= 16 && image.Height <= 16)
            return image;
         return CompressImage(image);
      }
      static private System.Drawing.Image CompressImage(System.Drawing.Image sourceImage)
      {
         // The scaled bitmap is a new object owned by this view; the caller's image is not kept.
         Bitmap resultImage = new Bitmap(sourceImage, 16, 16);
         return resultImage;
      }

      /// <summary>
      /// Gets or sets minus image associated with container node
      /// </summary>
      [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
      public System.Drawing.Image MinusImage
      {
         get { return m_MinusImage; }
         set
         {
            if(value == null)
               throw new ArgumentNullException("value");

            if(value != m_MinusImage)
            {
               m_MinusImage = PrepareContainerImage(value);
               Invalidate();
            }
         }
      }

      /// <summary>
      /// Gets or set color used for selected node borders etc.
      /// </summary>
      public Color SelectedColor
      {
         get { return m_DrawEngine.SelectedColor; }
         set { m_DrawEngine.SelectedColor = value; }
      }
      /// <summary>
      /// Gets or sets pen used to show border to selected node. Property SelectedColor is mutually exclusive with property
      /// SelectionPen. Specifying non-null value for SelectionPen shifts color to visual settings and vice versa.
      /// </summary>
      [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public Pen CurrentNodeBorderPen
      {
         get { return m_DrawEngine.CurrentNodeBorderPen; }
         set { m_DrawEngine.CurrentNodeBorderPen = value; }
      }

      /// <summary>
      /// Gets or sets appearance associated with container node
      /// </summary>
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      public ContainerVisualSettings ContainerSettings
      {
         get { return m_Builder.ContainerSettings; }
      }
      /// <summary>
      /// Gets or sets appearance associated with thumbnail node
      /// </summary>
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      public ThumbnailVisualSettings ThumbnailSettings
      {
         get { return m_Builder.ThumbnailSettings; }
      }
      /// <summary>
      /// Gets insertion mark associated to thumbnail view
      /// </summary>
      [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public ThumbnailViewInsertionMark InsertionMark
      {
         get
         {
            return m_InsertionMark;
         }
      }
      internal DrawEngine DrawEngineInstance
      {
         get
         {
            return m_DrawEngine;
         }
      }

      internal TreeEngine TreeEngineInstance
      {
         get
         {
            return m_TreeEngine;
         }
      }

      private PixThumbnailNode TooltipNode
      {
         set
         {
            // With tooltips disabled the node is not tracked at all; otherwise a new tooltip is
            // built only when the hovered node changes, and null just drops the old one.
            if(!CheckThumbnailViewFlags(ThumbnailViewFlags.DisableThumbnailsToolTips) && m_TooltipNode != value)
            {
               m_TooltipNode = value;
               if(m_Tooltip != null)
                  m_Tooltip.Dispose();
               ShowTooltip(m_TooltipNode);
            }
         }
      }

      private void ShowTooltip(PixThumbnailNode tooltipNode)
      {
         if(tooltipNode != null)
         {
            m_Tooltip = new ToolTip();
            m_Tooltip.UseFading = true;

            // The caption is the default text; a NodeToolTipPopup handler may replace it or cancel
            // the popup.
            NodeToolTipPopupEventArgs e = new NodeToolTipPopupEventArgs(tooltipNode, tooltipNode.Caption);
            OnNodeToolTipPopup(e);

            if(!e.CancelPopup)
               m_Tooltip.SetToolTip(this, e.TooltipText);
         }
      }

      /// <summary>
      /// Gets thumbnail node associated with document node
      /// </summary>
      /// <param name="docNode">Document node</param>
      /// <returns>Thumbnail node or null</returns>
      public PixThumbnailNode GetThumbnailNodeFromDocNode(ZaldeRix.PixDoc.PixNode docNode)
      {
         return m_TreeEngine.GetThumbnailNodeFromDocNode(docNode);
      }
      /// <summary>
      /// Gets neighbors of given node
      /// </summary>
      /// <param name="thumbnailNode">Node, which neighbors are to be calculated</param>
      /// <returns>Structure of thumbnail neighbors</returns>
      public ThumbnailNeighbors GetThumbnailNeighbors(PixThumbnailNode thumbnailNode)
      {
         return m_DrawEngine.GetThumbnailNeighbors(thumbnailNode);
      }
      /// <summary>
      /// Ensures that the node is visible and scrolls to if necessesry
      /// </summary>
      /// <param name="thumbnailNode">Node to be sholwn</param>
      public void ScrollTo(PixThumbnailNode thumbnailNode)
      {
         m_DrawEngine.ScrollTo(thumbnailNode, null);
      }
      /// <summary>
      /// Ensures that the node is visible and scrolls to if necessary
      /// </summary>
      /// <param name="thumbnailNode">Node to be shown</param>
      /// <param name="style">Vertical scroll alignment style</param>
      public void ScrollTo(PixThumbnailNode thumbnailNode, ScrollVerticalAlign style)
      {
         m_DrawEngine.ScrollTo(thumbnailNode, style);
      }

      public void ScrollTo(ScrollOrientation scrollOrientation, ScrollType scrollType)
      {
         ScrollTo(scrollOrientation, scrollType, 1);
      }
      public void ScrollTo(ScrollOrientation scrollOrientation, ScrollType scrollType, int multiplier)
      {
         m_DrawEngine.ScrollTo(scrollOrientation, scrollType, multiplier);
      }
      /// <summary>
      /// Scrolls, if mouse pointer is deeply in scrolling area
      /// </summary>
      /// <param name="mouseLocation">Mouse location</param>
      /// <returns>true, if scrolling was done, otherwise false</returns>
      public bool ScrollIfNeeded(Point mouseLocation)
      {
         return m_DrawEngine.ScrollIfNeeded(mouseLocation);
      }
      /// <summary>
      /// Gets node, that is one page up from given one
      /// </summary>
      /// <param name="node">Source node</param>
      /// <returns>Node at one page up from source node</returns>
      public PixThumbnailNode GetPageUpNode(PixThumbnailNode node)
      {
         return m_DrawEngine.MoveNodeTo(node, ScrollType.LargeDecrement);
      }

      public PixThumbnailNode GetPageDownNode(PixThumbnailNode node)
      {
         return m_DrawEngine.MoveNodeTo(node, ScrollType.LargeIncrement);
      }

      /// <summary>
      ///  Expands all containers.
      /// </summary>
      public void ExpandAll()
      {
         ExpandNode(RootThumbnailNode, true);
      }
      /// <summary>
      /// Collapses all containers.
      /// </summary>
      public void CollapseAll()
      {
         ExpandNode(RootThumbnailNode, false);
      }
      /// <summary>
      /// Recurses through ContainerChildren only, so every nested container, starting at the root,
      /// takes the same state.
      /// </summary>
      private static void ExpandNode(PixThumbnailNode container, bool expand)
      {
         // Expanded is assigned only when it differs, so nodes already in the wanted state raise
         // no change.
         if(container.Expanded != expand)
            container.Expanded = expand;

         foreach(PixThumbnailNode node in container.ContainerChildren)
            ExpandNode(node, expand);
      }
      /// <summary>
      /// Marks beginning of data updating. This improves updating time of large data models.
      /// </summary>
      public void BeginUpdate()
      {
         m_DrawEngine.BeginUpdate();
      }
      /// <summary>
      /// Marks ending of data updateing
      /// </summary>
      public void EndUpdate()
      {
         m_DrawEngine.EndUpdate();
      }
      /// <summary>
      /// Gets node that is located at given point
      /// </summary>
      /// <param name="pt">Point specifies location</param>
      /// <returns>Node that is located at point specified</returns>
      /// <remarks>Can return null</remarks>
      public PixThumbnailNode GetNodeAt(Point pt)
      {
         return m_DrawEngine.GetNodeAt(pt);
      }
      public Rectangle GetNodeRect(PixThumbnailNode node)
      {
         return node.CurrentRectangle;

      }
      protected override void OnPaint(PaintEventArgs e)
      {
         try
         {
            m_DrawEngine.OnPaint(e.Graphics, e.ClipRectangle);
         }
         catch(InvalidOperationException)
         {
            if(ThumbnailViewTracer.Trace.Enabled())
            {
               ThumbnailViewTracer.Trace.Info("Invalid operation exception occurred in OnPaint method");
            }
         }
         finally
         {
            base.OnPaint(e);
         }
      }
      protected override void OnMouseDown(MouseEventArgs e)
      {
         // Focus is taken first so arrow keys reach this control after any click, even one outside
         // a node.
         Focus();
         try
         {
            PixThumbnailNode node = ClientRectangle.Contains(e.Location) ? m_DrawEngine.GetNodeAt(e.Location) : null;

            if(e.Button == MouseButtons.Left && node != null)
            {
               if(node.IsContainer)
               {
                  // A click on a container's plus or minus image only toggles it; selection and
                  // drag setup are skipped.
                  if(m_DrawEngine.IsContainerImageClick(node, e.Location))
                  {
                     node.Expanded = !node.Expanded;
                     return;
                  }
               }
               if(!CheckThumbnailViewFlags(ThumbnailViewFlags.DisableAutomaticSelection))
               {
                  // The modifier tests use equality, so Ctrl or Shift held together with another
                  // modifier fall through to the plain click branch.
                  if(Control.ModifierKeys == Keys.Control)
                  {
                     if(ThumbnailViewTracer.Trace.Enabled())
                     {
                        ThumbnailViewTracer.Trace.Info("Begin OnMouseDown : x=" + e.X.ToString() + " y=" + e.Y.ToString());
                     }
                     if(m_TreeEngine.ChangeNodeSelection(node))
                     {
                        m_DrawEngine.InvalidateOneNode(node);
                     }
                  }
                  else if(Control.ModifierKeys == Keys.Shift)
                  {
                     // Shift-click selects a range only when there is a current node; the range is
                     // passed in top-to-bottom order.
                     if(m_TreeEngine.CurrentNode != null)
                     {
                        if(TreeEngine.IsUpperNode(node, m_TreeEngine.CurrentNode))
                           m_TreeEngine.SelectRange(node, m_TreeEngine.CurrentNode);
                        else
                           m_TreeEngine.SelectRange(m_TreeEngine.CurrentNode, node);
                     }
                  }
                  else
                  {
                     this.CurrentNode = node;
                  }
               }
               // Remember the point where the mouse down occurred.
               // The DragSize indicates the size that the mouse can move 
               // before a drag event should be started.                
               Size dragSize = SystemInformation.DragSize;

               // Create a rectangle using the DragSize, with the mouse position being
               // at the center of the rectangle.
               m_DragBoxFromMouseDown = new Rectangle(new Point(e.X - (dragSize.Width / 2), e.Y - (dragSize.Height / 2)),
                                                      dragSize);
               // The drag box and node are kept until the mouse leaves the box with the left
               // button held or the button is released; OnMouseMove or OnMouseUp clears them.
               m_NodeToDrag = node;
            }
            if(node != null)
               OnNodeMouseDown(new NodeMouseEventArgs(node, e));
         }
         catch(InvalidOperationException)
         {
            if(ThumbnailViewTracer.Trace.Enabled())
            {
               ThumbnailViewTracer.Trace.Info("Invalid operation exception occurred in OnMouseDown method");
            }
         }
         finally
         {
            base.OnMouseDown(e);
         }
      }
      protected override void OnMouseUp(MouseEventArgs e)
      {
         try
         {
            m_NodeToDrag = null;
            m_DragBoxFromMouseDown = Rectangle.Empty;
            var node = ClientRectangle.Contains(e.Location) ? m_DrawEngine.GetNodeAt(e.Location) : null;
            if(node != null)
               OnNodeMouseUp(new NodeMouseEventArgs(node, e));
         }
         catch(InvalidOperationException)
         {
            if(ThumbnailViewTracer.Trace.Enabled())
            {
               ThumbnailViewTracer.Trace.Info("Invalid operation exception occurred in OnMouseUp method");
            }
         }
         finally
         {
            base.OnMouseUp(e);
         }
      }
      protected override void OnMouseMove(MouseEventArgs e)
      {
         try
         {
            var node = ClientRectangle.Contains(e.Location) ? m_DrawEngine.GetNodeAt(e.Location) : null;
            // A drag starts only after the pointer leaves the box around the mouse-down point; an
            // empty box means no pending drag.
            if((e.Button & MouseButtons.Left) == MouseButtons.Left &&
               !m_DragBoxFromMouseDown.Equals(Rectangle.Empty) &&
               !m_DragBoxFromMouseDown.Contains(e.X, e.Y))
            {
               try
               {
                  OnNodeDrag(new NodeEventArgs(m_NodeToDrag));
               }
               finally
               {
                  // The pending drag is cleared even if a NodeDrag handler throws, so one press
                  // raises at most one NodeDrag.
                  m_NodeToDrag = null;
                  m_DragBoxFromMouseDown = Rectangle.Empty;
               }
            }
            if(node != null)
               OnNodeMouseMove(new NodeMouseEventArgs(node, e));
            // Set on every move, including null when over empty space, so the tooltip follows the
            // node under the pointer.
            TooltipNode = node;
         }
         catch(InvalidOperationException)
         {
            if(ThumbnailViewTracer.Trace.Enabled())
            {
               ThumbnailViewTracer.Trace.Info("Invalid operation exception occurred in OnMouseMove method");
            }
         }
         finally
         {
            base.OnMouseMove(e);
         }
      }
      protected override void OnMouseWheel(MouseEventArgs e)
      {
         // Positive delta, a wheel turn away from the user, maps to SmallDecrement and scrolls up;
         // each notch scrolls three small steps whatever its size.
         ScrollType scrollType = e.Delta > 0 ? ScrollType.SmallDecrement : ScrollType.SmallIncrement;
         int multiplier = MouseWheelScrollMultiplier;
         m_DrawEngine.ScrollTo(scrollType, multiplier);
         base.OnMouseWheel(e);
      }
      protected override void OnDoubleClick(EventArgs e)
      {
         try
         {
            // Double-click arguments are MouseEventArgs in practice; otherwise nothing is done.
            var args = e as MouseEventArgs;
            if(args != null)
            {
               if(ThumbnailViewTracer.Trace.Enabled())
               {
                  ThumbnailViewTracer.Trace.Info("Begin OnDoubleClick : x=" + args.X.ToString() + " y=" + args.Y.ToString());
               }
               var node = ClientRectangle.Contains(args.Location) ? m_DrawEngine.GetNodeAt(args.Location) : null;
               // A double-click on the plus or minus image is ignored here because OnMouseDown has
               // already toggled that container.
               if(node != null && node.IsContainer && !m_DrawEngine.IsContainerImageClick(node, args.Location))
               {
                  node.Expanded = !node.Expanded;
                  if(ThumbnailViewTracer.Trace.Enabled())
                  {
                     ThumbnailViewTracer.Trace.Info("End OnDoubleClick Find node : " + node.CurrentRectangle.ToString());
                  }
               }
            }
         }
         catch(InvalidOperationException)
         {
            if(ThumbnailViewTracer.Trace.Enabled())
            {
               ThumbnailViewTracer.Trace.Info("Invalid operation exception occurred in OnDoubleClick method");
            }
         }
         finally
         {
            base.OnDoubleClick(e);
         }
      }

      internal bool CheckThumbnailViewFlags(ThumbnailViewFlags flags)
      {
         // True only when every bit in flags is set, so passing combined flags requires all of
         // them.
         return (m_Flags & flags) == flags;
      }

      /// <summary>
      /// Invokes when control is resized
      /// </summary>
      /// <param name="e">Event arguments</param>
      protected override void OnResize(EventArgs e)
      {
         try
         {
            // Under Mono, measuring captions while the view is built creates its handle and resizes it
            // before the draw engine exists.
            m_DrawEngine?.UpdateAll();
         }
         catch(InvalidOperationException)
         {
            if(ThumbnailViewTracer.Trace.Enabled())
            {
               ThumbnailViewTracer.Trace.Info("Invalid operation exception occurred in OnResize method");
            }
         }
         finally
         {
            base.OnResize(e);
         }
      }

      protected override bool IsInputKey(Keys keyData)
      {
         // Allow KeyDown events for all the arrow keys to be processed 
         bool bResult = true;
         // The arrow keys are always input keys so they reach KeyDown rather than moving focus;
         // other keys use the base rule.
         switch(keyData & Keys.KeyCode)
         {
            case Keys.Left:
               break;
            case Keys.Right:
               break;
            case Keys.Up:
               break;
            case Keys.Down:
               break;
            default:
               bResult = base.IsInputKey(keyData);
               break;
         }
         return bResult;
      }

      /// <summary>
      /// Gets tree layer for given node
      /// </summary>
      /// <param name="thumb">Node</param>
      /// <returns>Tree layer associated with given node</returns>
      public ThumbnailTreeLevel GetTreeLevel(PixThumbnailNode thumb)
      {
         return m_TreeEngine.GetTreeLevel(thumb);
      }

      /// <summary>
      /// Retutns tree layer at given level
      /// </summary>
      /// <param name="levelNumber">Level number (0..)</param>
      /// <returns>Tree layer at given alvel, null is not found</returns>
      public ThumbnailTreeLevel GetTreeLevel(int levelNumber)
      {
         return m_TreeEngine.GetTreeLevel(levelNumber);
      }

      /// <summary>
      /// Gets readonly collection of invisible levels
      /// </summary>
      [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public ReadOnlyCollection<ThumbnailTreeLevel> InvisibleLevels
      {
         get { return m_TreeEngine.InvisibleLevels; }
      }

      private void InitializeComponent()
      {
         SuspendLayout();
         //
         // ThumbnailView
         //
         this.BackColor = System.Drawing.Color.White;
         this.Margin = new System.Windows.Forms.Padding(4);
         this.Size = new System.Drawing.Size(200, 185);
         this.ResumeLayout(false);
      }

      /// <summary>
      /// Occurs when node selection is to be changed. Event can be handled (canceled).
      /// </summary>
      /// <seealso cref="NodeSelected"/>
      public event EventHandler<NodeOperationEventArgs> NodeSelecting;
      /// <summary>
      /// Occurs when node selection is changed. The event is not handled (canceled).
      /// </summary>
      /// <seealso cref="NodeSelecting"/>
      public event EventHandler<NodeEventArgs> NodeSelected;

      /// <summary>
      /// Occurs when current node is to be changed. Event can be handled (canceled).
      /// </summary>
      /// <seealso cref="CursorPositionChanged"/>
      public event EventHandler<NodeOperationEventArgs> CursorPositionChanging;
      /// <summary>
      /// Occurs when current node is changed. The event is not handled (canceled).
      /// </summary>
      /// <seealso cref="CursorPositionChanging"/>
      public event EventHandler<NodeEventArgs> CursorPositionChanged;

      /// <summary>
      /// Occurs when node is to be added. Event can be handled (canceled).
      /// </summary>
      /// <seealso cref="NodeAdded"/>
      public event EventHandler<NodeOperationEventArgs> NodeAdding;
      /// <summary>
      /// Occurs when node is added. The event is not handled (canceled).
      /// </summary>
      /// <seealso cref="NodeAdding"/>
      public event EventHandler<NodeEventArgs> NodeAdded;
      /// <summary>
      /// Occurs when node is removed. The event is not handled (canceled).
      /// </summary>
      public event EventHandler<NodeEventArgs> NodeRemoved;

      /// <summary>
      /// Occurs when thumbnail its generated for node.
      /// </summary>
      /// <seealso cref="NodeThumbnailRequestEventArgs"/>
      public event EventHandler<NodeThumbnailRequestEventArgs> ThumbnailRequest;

      /// <summary>
      /// Invoked when user drags thumnail
      /// </summary>
      public event EventHandler<NodeEventArgs> NodeDrag;

      /// <summary>
      /// Occurs when the mouse down is issued
      /// </summary>
      public event EventHandler<NodeMouseEventArgs> NodeMouseDown;
      /// <summary>
      /// Occurs when the tooltip is activated
      /// </summary>
      public event EventHandler<NodeToolTipPopupEventArgs> NodeToolTipPopup;
      /// <summary>
      /// Occurs when the mouse up is issued
      /// </summary>
      public event EventHandler<NodeMouseEventArgs> NodeMouseUp;
      /// <summary>
      /// Occurs when the mouse is moved
      /// </summary>
      public event EventHandler<NodeMouseEventArgs> NodeMouseMove;
      /// <summary>
      /// Occurs before node is drawn.
      /// </summary>
      public event EventHandler<NodeDrawEventArgs> ThumbnailDrawing;
      #region Event Dispatchers
      private void OnNodeDrag(NodeEventArgs e)
      {
         EventHandler<NodeEventArgs> hr = NodeDrag;
         if(hr != null)
            hr(this, e);
      }
      private void OnNodeMouseDown(NodeMouseEventArgs e)
      {
         EventHandler<NodeMouseEventArgs> hr = NodeMouseDown;
         if(hr != null)
            hr(this, e);
      }
      private void OnNodeMouseUp(NodeMouseEventArgs e)
      {
         EventHandler<NodeMouseEventArgs> hr = NodeMouseUp;
         if(hr != null)
            hr(this, e);
      }
      private void OnNodeMouseMove(NodeMouseEventArgs e)
      {
         EventHandler<NodeMouseEventArgs> hr = NodeMouseMove;
         if(hr != null)
            hr(this, e);
      }
      private void OnNodeToolTipPopup(NodeToolTipPopupEventArgs e)
      {
         EventHandler<NodeToolTipPopupEventArgs> hr = NodeToolTipPopup;
         if(hr != null)
            hr(this, e);
      }
      #endregion

      #region ITreeModelSubscriber Members

      void ITreeModelSubscriber.NodeAdding(object sender, NodeOperationEventArgs e)
      {
         EventHandler<NodeOperationEventArgs> hr = NodeAdding;
         if(hr != null)
            hr(this, e);
      }

      void ITreeModelSubscriber.NodeAdded(object sender, NodeAddedEventArgs e)
      {
         EventHandler<NodeEventArgs> hr = NodeAdded;
         if(hr != null)
            hr(this, e);
      }

      void ITreeModelSubscriber.NodeRemoved(object sender, NodeEventArgs e)
      {
         EventHandler<NodeEventArgs> hr = NodeRemoved;
         if(hr != null)
            hr(this, e);
      }

      void ITreeModelSubscriber.NodeSelecting(object sender, NodeOperationEventArgs e)
      {
         EventHandler<NodeOperationEventArgs> hr = NodeSelecting;
         if(hr != null)
            hr(this, e);
      }

      void ITreeModelSubscriber.NodeSelected(object sender, NodeEventArgs e)
      {
         EventHandler<NodeEventArgs> hr = NodeSelected;
         if(hr != null)
            hr(this, e);
      }

      void ITreeModelSubscriber.CurrentNodeChanging(object sender, NodeOperationEventArgs e)
      {
         EventHandler<NodeOperationEventArgs> hr = CursorPositionChanging;
         if(hr != null)
            hr(this, e);
      }

      void ITreeModelSubscriber.CurrentNodeChanged(object sender, NodeEventArgs e)
      {
         EventHandler<NodeEventArgs> hr = CursorPositionChanged;
         if(hr != null)
            hr(this, e);
      }

      void ITreeModelSubscriber.RootNodeChanged(object sender, EventArgs e)
      {
      }

      void ITreeModelSubscriber.NodeRemoving(object sender, NodeEventArgs e)
      {
      }

      void ITreeModelSubscriber.NodeExpanded(object sender, NodeExpandedEventArgs e)
      {
      }

      void ITreeModelSubscriber.LevelVisibilityChanged(object sender, EventArgs e)
      {
      }

      void ITreeModelSubscriber.NodeVisibilityChanged(object sender, NodeVisibilityChangedEventArgs e)
      {
      }
      #endregion

      #region IThumbnailsGeneratorSubscriber Members

      void IThumbnailsGeneratorSubscriber.ThumbnailRequest(object sender, NodeThumbnailRequestEventArgs e)
      {
         Action preprocessedRoutine = () =>
                                         {
                                            // Disposed nodes are skipped because the request can
                                            // arrive after the node was removed.
                                            if(e.ThumbnailNode.IsDisposed == false)
                                            {
                                               if(ThumbnailViewTracer.Trace.Enabled())
                                               {
                                                  ThumbnailViewTracer.Trace.Info("ThumbNailsCalculateThread - fire ThumbnailRequest");
                                               }
                                               EventHandler<NodeThumbnailRequestEventArgs> hr = ThumbnailRequest;
                                               if(hr != null)
                                                  hr(this, e);
                                            }
                                         };

         // With async requests the handler runs on the calling generator thread and must marshal
         // any UI work itself; otherwise the call blocks until the GUI thread runs it.
         if(CheckThumbnailViewFlags(ThumbnailViewFlags.UseAsyncThumbnailRequests))
            preprocessedRoutine();
         else
            InvokeInGuiThread(this, preprocessedRoutine);
      }

      void IThumbnailsGeneratorSubscriber.ThumbnailUpdateRequest(object sender, NodeEventArgs e)
      {
      }

      #endregion

      #region IDrawEngineSubscriber Members

      void IDrawEngineSubscriber.ThumbnailDrawing(object sender, NodeDrawEventArgs e)
      {
         EventHandler<NodeDrawEventArgs> hr = ThumbnailDrawing;
         if(hr != null)
            hr(this, e);
      }

      #endregion
   }

   internal sealed class ThumbnailViewTracer
   {
      private static ZaldeRix.PixCore.ZaldeRixTracer m_Tracer;
      public static ZaldeRix.PixCore.ZaldeRixTracer Trace
      {
         get
         {
            // Created lazily and without locking, so two threads may each create a tracer; the
            // name comes from the calling assembly.
            if(m_Tracer == null)
               m_Tracer = new ZaldeRix.PixCore.ZaldeRixTracer(System.Reflection.Assembly.GetCallingAssembly().GetName().Name);
            return m_Tracer;
         }
      }
   }
}
