using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Matrix=System.Windows.Media.Matrix;
using Pen=System.Windows.Media.Pen;

namespace ZaldeRix.Annotation.Controls
{
    using System.Windows.Controls.Primitives;
	using Annotation;
	using Visualization;

    /// <summary>
    /// A custom control to display a image annotation.
    /// </summary>
    public class WpfAnnotationControl : CanvasChild
    {

        #region Fields

        /// <summary>
        /// A value indicating whether this item is selected.
        /// </summary>
        private bool _selected;

        /// <summary>
        /// The drawing transform.
        /// </summary>
        private WpfAnnotationTransform _drawingTransform;

        /// <summary>
        /// The actual annotation visualizer.
        /// </summary>
        private WpfAnnotationVisualizer _visualizer;

        /// <summary>
        /// A value indicating whether the left mouse button was pressed together with shift.
        /// </summary>
        private bool _selectionButtonDown;

        /// <summary>
        /// The item.
        /// </summary>
        private AnnotationItem _item;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WpfAnnotationControl"/> class.
        /// </summary>
        /// <param name="item">The item.</param>
        public WpfAnnotationControl(AnnotationItem item)
        {
            if(item == null)
            {
                throw new ArgumentNullException("item");
            }

            this.Focusable = true;
            // A 100 by 100 horizontal transform is a placeholder until DrawingTransform is set;
            // ReverseTransform must be kept in step with it.
            this._drawingTransform = new WpfAnnotationTransform(PixOrientation.Horizontal, new Size(100, 100));
            ReverseTransform = WpfTransformer.GetReverseTransformation(this._drawingTransform);
            this.DpiRatio = new Point(1, 1);

            // Must be set after the transforms, since the setter runs UpdateFromItem which uses
            // them.
            this.Item = item;

            // Initial bounds come from the untransformed item and are replaced by UpdateFromItem.
            this.Bounds = new Rect(ColorHelper.ToSWPoint(item.Location), ColorHelper.ToSWSize(item.Size));

            this.Cursor = Cursors.Hand;
        }

        #endregion

        #region Public Events

        /// <summary>
        /// The selected changed event.
        /// </summary>
        public event EventHandler SelectedChanged;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the annotation item.
        /// </summary>
        public AnnotationItem Item
        {
            get
            {
                return this._item;
            }

            private set
            {
                if(value == null)
                {
                    throw new ArgumentNullException(@"Item");
                }

                // Re-assigning the same item is a no-op, so it is neither disposed nor subscribed
                // twice.
                if(this._item == value)
                {
                    return;
                }

                if(this._item != null)
                {
                    // The previous item is owned by this control: it is unsubscribed and disposed
                    // when replaced.
                    this._item.Changed -= this.ItemChanged;
                    this._item.Dispose();
                }

                this._item = value;
                this._item.Changed += this.ItemChanged;

                // A new visualizer is created per item, so visualizer settings applied before are
                // not carried over.
                this._visualizer = WpfAnnotationVisualizationFactory.GetVisualizer(this._item, this);

                this.UpdateFromItem();
            }
        }

        /// <summary>
        /// Gets TransformedItem.
        /// </summary>
        public AnnotationItem TransformedItem { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        public bool Selected
        {
            get
            {
                return this._selected;
            }

            set
            {
                if(this._selected != value)
                {
                    this._selected = value;

                    // Resize boxes are rebuilt from the view-space copy, not the original item.
                    this._visualizer.UpdateResizeBoxes(TransformedItem);
                    this.InvalidateVisual();

                    this.Cursor = this._selected ? Cursors.SizeAll : Cursors.Hand;

                    // Fires only on an actual change, after the cursor and visuals are updated.
                    if(SelectedChanged != null)
                    {
                        SelectedChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is in editable mode.
        /// </summary>
        public bool IsInEditableMode
        {
            get
            {
                return this._visualizer != null && this._visualizer.TextBox != null
                       && this._visualizer.TextBox.Visibility == Visibility.Visible;
            }
        }

        /// <summary>
        /// Gets or sets DrawingTransform.
        /// </summary>
        public WpfAnnotationTransform DrawingTransform
        {
            get
            {
                return this._drawingTransform;
            }

            set
            {
                // An equal transform skips recomputing, so redraw only happens on real view
                // changes.
                if(this._drawingTransform.Equals(value))
                {
                    return;
                }

                this._drawingTransform = value;
                // The reverse transform must be renewed before the redraw, since resizing maps
                // view bounds back through it.
                ReverseTransform = WpfTransformer.GetReverseTransformation(this._drawingTransform);
                this.UpdateFromItem();
            }
        }

        /// <summary>
        /// Gets ReverseTransform.
        /// </summary>
        public WpfAnnotationTransform ReverseTransform { get; private set; }

        /// <summary>
        /// Sets CreationMouseButton.
        /// </summary>
        public MouseButton CreationMouseButton
        {
            set
            {
                if(this._visualizer != null)
                {
                    this._visualizer.CreationMouseButton = value;
                }
            }
        }

        /// <summary>
        /// Sets UseInlineEditor.
        /// </summary>
        public bool UseInlineEditor
        {
            set
            {
                if(this._visualizer != null)
                {
                    this._visualizer.UseInlineEditor = value;
                }
            }
        }

        /// <summary>
        /// Sets ResizeAreaPadding
        /// </summary>
        public double ResizeAreaPadding
        {
            set
            {
                if(this._visualizer != null)
                {
                    this._visualizer.ResizeAreaPadding = value;
                }
            }
        }

        /// <summary>
        /// Sets value for ResizeAreaBorderColor.
        /// </summary>
        public Brush ResizeAreaBorderColor
        {
            set
            {
                if(this._visualizer != null)
                {
                    this._visualizer.ResizeAreaBorderColor = value;
                }
            }
        }

        /// <summary>
        /// Sets value for ResizeAreaBorderWidth.
        /// </summary>
        public double ResizeAreaBorderWidth
        {
            set
            {
                if(this._visualizer != null)
                {
                    this._visualizer.ResizeAreaBorderWidth = value;
                }
            }
        }

        /// <summary>
        /// Sets value for ResizeAreaBorderStyle.
        /// </summary>
        public DashStyle ResizeAreaBorderStyle
        {
            set
            {
                if(this._visualizer != null)
                {
                    this._visualizer.ResizeAreaBorderStyle = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets DpiRatio.
        /// </summary>
        public Point DpiRatio
        {
            get;
            set;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Focusses the after create.
        /// </summary>
        /// <param name="hostMode">The host mode.</param>
        internal virtual void FocusAfterCreate(AnnotationHost.HostModeType hostMode)
        {
            this._visualizer.FocusAfterCreate(hostMode);
        }

        /// <summary>
        /// Handle the mouse down event while creating annotation.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        /// <returns>
        /// The result of the visualizer.
        /// </returns>
        internal virtual bool DoCreationMouseDown(MouseButtonEventArgs e)
        {
            return this._visualizer.DoCreationMouseDown(e);
        }

        /// <summary>
        /// The do creation mouse up.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        /// <returns>
        /// The result of the visualizer.
        /// </returns>
        internal virtual bool DoCreationMouseUp(MouseButtonEventArgs e)
        {
            return this._visualizer.DoCreationMouseUp(e);
        }

        /// <summary>
        /// The do creation mouse move.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        /// <returns>
        /// True if the interaction continues.
        /// </returns>
        internal virtual bool DoCreationMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            return this._visualizer.DoCreationMouseMove(e);
        }

        /// <summary>
        /// Do the mouse double click while annotating.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        /// <returns>
        /// True if the interaction continues.
        /// </returns>
        internal virtual bool DoCreationMouseDoubleClick(MouseButtonEventArgs e)
        {
            return this._visualizer.DoCreationMouseDoubleClick(e);
        }

        /// <summary>
        /// The do creation mouse capture changed.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        /// <returns>
        /// True if the interaction continues.
        /// </returns>
        internal virtual bool DoCreationMouseCaptureChanged(DependencyPropertyChangedEventArgs e)
        {
            return this._visualizer.DoCreationMouseCaptureChanged(e);
        }

        /// <summary>
        /// End the annotation creation.
        /// </summary>
        internal virtual void DoCreationEnd()
        {
            this._visualizer.DoCreationEnd();
        }

        /// <summary>
        /// Externals the resize box moved.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="e:System.Windows.Input.MouseEventArgs" /> instance containing the event data.</param>
        internal void ExternalResizeBoxMoved(object sender, DragDeltaEventArgs e)
        {
            this._visualizer.ExternalResizeBoxMoved(sender, e);
        }

        protected internal void DoOnMouseDoubleClick(MouseButtonEventArgs e)
        {
            this._visualizer.OnMouseDoubleClick(e);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if(!this._item.Visible)
            {
                return;
            }

            this._visualizer.DrawItem(drawingContext, TransformedItem);
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            WpfAnnotationHost host = this.Parent as WpfAnnotationHost;
            if(host != null)
            {
                // Clears the other selections first so gaining focus leaves a single selected
                // annotation.
                host.DropSelection();
            }

            this.Selected = true;
            base.OnGotFocus(e);
            this.UpdateFromItem();
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // Outside a host, focus loss is swallowed and the base handler is not called.
            if(!(this.Parent is WpfAnnotationHost))
            {
                return;
            }

            base.OnLostFocus(e);
            this.UpdateFromItem();
        }

        /// <summary>Raises the <see cref="E:System.Windows.FrameworkElement.MouseEnter" /> event.</summary>
        /// <param name="e">The <see cref="T:System.Windows.Input.MouseEventArgs" /> that contains the event data.</param>
        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            
            // A shift-press only counts if the button goes up without the pointer leaving or
            // re-entering.
            this._selectionButtonDown = false;
        }

        /// <summary>Raises the <see cref="E:System.Windows.FrameworkElement.MouseLeave" /> event.</summary>
        /// <param name="e">The <see cref="T:System.Windows.Input.MouseEventArgs" /> that contains the event data.</param>
        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            this._selectionButtonDown = false;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // Shift defers the toggle to button-up; a plain click selects at once, and other
            // modifiers do nothing.
            if((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
            {
                this._selectionButtonDown = true;
            }
            else if(Keyboard.Modifiers == 0 && !this.Selected)
            {
                WpfAnnotationHost host = this.Parent as WpfAnnotationHost;
                if (host != null)
                {
                    host.DropSelection();
                }

                this.Focus();
                this.Selected = true;
            }

            // Marked handled so the host beneath does not also react to the click.
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            if(this._selectionButtonDown)
            {
                this._selectionButtonDown = false;
                this.Selected = !this.Selected;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Updates this item from AnnotationItem.
        /// </summary>
        protected virtual void UpdateFromItem()
        {
            // Cloning is done under the item's lock so a concurrent change cannot be copied
            // half-applied.
            lock(this._item.SyncRoot)
            {
                if(this._item.IsDisposed)
                {
                    throw new ObjectDisposedException(this._item.GetType().FullName);
                }

                if (TransformedItem != null)
                {
                    // The previous view copy is owned here and disposed before being replaced.
                    TransformedItem.Dispose();
                }
                TransformedItem = this._item.Clone();
            }

            //// If transform factors metadata is required.
            if(TransformedItem.IsPreprocessTransformFactorsRequired)
            {
                WpfAnnotationTransform transform = this._drawingTransform;
                // The transform is passed by reference so preprocessing can adjust a local copy
                // without altering the stored drawing transform.
                TransformedItem.PreprocessTransformFactors(ref transform);
                TransformedItem.Transform(transform);
            }
            else
            {
                TransformedItem.Transform(this._drawingTransform);
            }

            // Bounds are taken from the transformed copy, i.e. view coordinates.
            this.Bounds = new Rect(ColorHelper.ToSWPoint(TransformedItem.Location), ColorHelper.ToSWSize(TransformedItem.Size));

            // The view copy refuses edits; changes must go through Item so they raise Changed and
            // rebuild this copy.
            TransformedItem.Changing += (sender, e) =>
            {
                e.AllowChange = false;
            };

            this.InvalidateVisual();
        }

        /// <summary>
        /// The item changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void ItemChanged(object sender, ChangeEventArgs e)
        {
            // Rebuilds the view copy before telling the visualizer, so it sees the updated state.
            this.UpdateFromItem();
            this._visualizer.OnItemChanged(sender, e);
        }
        #endregion
    }
}
