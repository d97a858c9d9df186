#region Using directives

using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using ZaldeRix.Annotation.Controls;
using System.Windows.Forms;
using System.Security;

#endregion

namespace ZaldeRix.Annotation
{

	/// <summary>
	/// Host control to display and manage annotation controls.
	/// </summary>
	[
	PixAnnDescriptionAttribute("DescAnnotationHostControl"),
	ToolboxBitmap(typeof(ColorDialog)),
	ToolboxItem(true)
	]
	public sealed class AnnotationHost : TransparentControl
	{
		#region Events

		/// <summary>
		/// Occurs when document is changed.
		/// </summary>
		[Browsable(true)]
		public event EventHandler<EventArgs> DocumentChanged;

		/// <summary>
		/// Occurs when document content is changed.
		/// </summary>
		[Browsable(true)]
		public event EventHandler<ChangeEventArgs> DocumentContentChanged;

		/// <summary>
		/// Occurs when new annotation item has been drawn.
		/// </summary>
		[Browsable(true)]
		public event EventHandler<ChangeEventArgs> ItemCreated;

		/// <summary>
		/// Occurs when current annotation item focus is changed.
		/// </summary>
		[Browsable(true)]
		public event EventHandler<EventArgs> AnnotationFocusChanged;

		/// <summary>
		/// Occurs when current selection state is changed for any annotation item.
		/// <para>To get array of selected controls use <see cref="SelectedControls"/> property.</para>
		/// </summary>
		[Browsable(true)]
		public event EventHandler<EventArgs> SelectionChanged;

		/// <summary>
		/// Occurs when the <see cref="HostMode"/> property value has been changed.
		/// </summary>
		[Browsable(true)]
		public event EventHandler<EventArgs> HostModeChanged;
		#endregion

		#region Nested Types

		/// <summary>
		/// Enumerates possible work modes of the control.
		/// </summary>
		public enum HostModeType
		{
			/// <summary>
			/// Edit annotation items.
			/// </summary>
			Edit = 0,

			/// <summary>
			/// Creation of new annotation items.
			/// </summary>
			Create = 1,

			/// <summary>
			/// Select and edit annotation items; the same as <see cref="Edit"/>.
			/// </summary>
			Selection = Edit
		}
		#endregion

		#region Fields

		private AnnotationItem m_ItemToCreate;
		private AnnotationDocument m_Document;
		private AnnotationTransform m_DrawingTransform;
		private HostModeType m_HostMode;
		private bool m_SelectingFrame;
		private SelectionFrame m_FrameControl;
		private Point m_SelectionFrameStart;
		private bool m_AllowPartialSelection;
		private CreationControl m_CreationControl;
		private HostModeType m_HostModeAfterCreate;
		private bool m_ChangingHostMode;

		#endregion

		#region Component designer generated code

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.ToolTip m_ToolTip;

		/// <summary>
		/// Cleans up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.m_ToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// m_ToolTip
			// 
			this.m_ToolTip.AutoPopDelay = 1000000;
			this.m_ToolTip.InitialDelay = 500;
			this.m_ToolTip.IsBalloon = false;
			this.m_ToolTip.ReshowDelay = 100;
			this.m_ToolTip.ShowAlways = true;
			this.m_ToolTip.StripAmpersands = true;
			// 
			// AnnotationHost
			// 
			this.ResumeLayout(false);

		}
		#endregion

		#region Constructors

		/// <summary>
		/// Default constructor.
		/// </summary>
		public AnnotationHost()
		{
			// The host itself is not selectable; focus belongs to the annotation children.
			SetStyle(ControlStyles.Selectable, false);
			// The DrawingTransform setter calls Equals on this field, so it must hold a value
			// before any assignment.
			this.m_DrawingTransform = new AnnotationTransform(PixOrientation.TopLeft, new PointF(1, 1), new PointF(0, 0), new Size(100, 100));
			InitializeComponent();

			// Only the KeyValidated flag is tested, and any other flags are ignored. Without it
			// the constructor throws, so no instance exists.
			if ((PixRegister.CheckRegister("PIXANNOT") & KeyRegisterValues.KeyValidated) != KeyRegisterValues.KeyValidated)
			{
				throw new SecurityException(AnnStrings.InsufficientPermissions);
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets inner tool tip of the host.
		/// </summary>		
		[Browsable(false)]
		public ToolTip ToolTip
		{
			get { return this.m_ToolTip; }
		}
		/// <summary>
		/// Gets and sets control background color.
		/// </summary>		
		[Browsable(false)]
		public override Color BackColor
		{
			get  { return base.BackColor; }
			set  { base.BackColor = value; }
		}
		/// <summary>
		/// Gets and sets control background image.
		/// </summary>		
		[Browsable(false)]
		public override Image BackgroundImage
		{
			// Assignments are ignored, so the host never shows a background image.
			get  { return base.BackgroundImage; }
			set  { /* do nothing */ }
		}
		/// <summary>
		/// Gets and sets how back ground image would be fitted into.
		/// </summary>		
		[Browsable(false)]
		public override ImageLayout BackgroundImageLayout
		{
			get  { return base.BackgroundImageLayout; }
			set  { /* do nothing */ }
		}
		/// <summary>
		/// Gets and sets document witch hosts should drow.
		/// </summary>		
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public AnnotationDocument Document
		{
			get { return this.m_Document; }
			set
			{
				// Assigning the same document raises no events and does not rebuild the controls.
				if (this.m_Document == value)
				{
					return;
				}

				// Leaving Create mode falls back to HostModeAfterCreate, and to Edit if that is
				// also Create. The field is written directly, so HostModeChanged is not raised and
				// the HostMode setter's checks do not run.
				if (m_HostMode == AnnotationHost.HostModeType.Create)
				{
					this.FinishItemCreation();
					m_HostMode = m_HostModeAfterCreate;
				}
				if (m_HostMode == AnnotationHost.HostModeType.Create)
				{
					m_HostMode = AnnotationHost.HostModeType.Edit;
				}

				this.SuspendLayout();
				try
				{
					if (this.m_Document != null)
					{
						// Unhook the old document first, so its later changes no longer rebuild
						// this host's controls.
						this.m_Document.Changed -= OnDocumentContentChanged;
					}
					this.m_Document = value;
					if (this.m_Document != null)
					{
						this.m_Document.Changed += OnDocumentContentChanged;
					}
					// Tooltips registered on the old controls are dropped before those controls
					// are disposed.
					this.m_ToolTip.RemoveAll();
					this.UpdateControlsList(true);
					this.OnDocumentChanged();
				}
				finally
				{
					// Runs even when UpdateControlsList throws ObjectDisposedException, so layout
					// is never left suspended.
					this.ResumeLayout(false);
				}
			}
		}
		/// <summary>
		/// Gets and sets array of discrete transform operations for the child controls.
		/// </summary>
		public AnnotationTransform DrawingTransform
		{
			get { return this.m_DrawingTransform; }
			set
			{
				if (this.m_DrawingTransform.Equals(value))
				{
					return;
				}
				this.m_DrawingTransform = value;
				// Children take the new transform first, then Invalidate(true) repaints them along
				// with the host.
				this.UpdateControlsDrawingParameters();
				this.Invalidate(true);
			}
		}
		/// <summary>
		/// Gets and sets instance of annotation item which should be drawn by user.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public AnnotationItem ItemToCreate
		{
			get { return this.m_ItemToCreate; }
			set
			{
				// Null is accepted only outside Create mode, because Create needs an item's cursor
				// and template.
				if (value == null && HostMode == AnnotationHost.HostModeType.Create)
				{
					throw new ArgumentNullException("ItemToCreate");
				}
				// The host owns only its clone: the previous clone is disposed, and the caller's
				// instance is never stored.
				if (this.m_ItemToCreate != null)
				{
					this.m_ItemToCreate.Dispose();
					this.m_ItemToCreate = null;
				}
				if (value != null)
				{
					this.m_ItemToCreate = value.Clone();
					if (this.m_CreationControl != null)
					{
						this.m_CreationControl.Cursor = this.m_ItemToCreate.DefaultCursor;
					}
				}
			}
		}
		/// <summary>
		/// Gets and sets current work mode of the control.
		/// </summary>
		[
		PixAnnDescriptionAttribute("DescControlWorkingMode"),
		PixAnnCategoryAttribute("CatBehavior")
		]
		public HostModeType HostMode
		{
			get { return this.m_HostMode; }
			set
			{
				if (this.m_HostMode == value)
				{
					return;
				}

				// While this flag is set, OnItemCreated does not start a nested HostMode change.
				this.m_ChangingHostMode = true;
				try
				{
					// Any running frame and creation control are torn down before validation. If a
					// Create check throws, they stay torn down and m_HostMode keeps its old value,
					// because it is assigned only after StartItemCreation.
					this.CancelSelectionFrame();
					this.FinishItemCreation();
					if (value == HostModeType.Create)
					{
						if (this.m_Document == null)
						{
							throw new InvalidOperationException(AnnStrings.DocumentNotAssigned);
						}
						if (this.m_ItemToCreate == null)
						{
							throw new InvalidOperationException(AnnStrings.ItemToCreateNotAssigned);
						}
						this.StartItemCreation();
					}
					this.m_HostMode = value;

					if (HostModeChanged != null)
					{
						HostModeChanged(this, new EventArgs());
					}
				}
				finally
				{
					this.m_ChangingHostMode = false;
				}
			}
		}
		/// <summary>
		/// Gets and sets work mode which should replace <see cref="HostModeType.Create"/> mode when new item has been drown.
		/// </summary>
		[
		PixAnnDescriptionAttribute("DescControlWorkingModeToSwitchAfterItemCreated"),
		PixAnnCategoryAttribute("CatBehavior")
		]
		public HostModeType HostModeAfterCreate
		{
			get { return this.m_HostModeAfterCreate; }
			set
			{
				if (this.m_HostModeAfterCreate == value)
				{
					return;
				}
				this.m_HostModeAfterCreate = value;
			}
		}
		/// <summary>
		/// Gets selecting status of the selection frame.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal bool SelectingFrame
		{
			get { return this.m_SelectingFrame; }
		}
		/// <summary>
		/// Gets the array of currently selected annotation controls.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public AnnotationControl[] SelectedControls
		{
			get
			{
				List<AnnotationControl> selList = new List<AnnotationControl>(this.Controls.Count);

				foreach (Control control in this.Controls)
				{
					if (control is AnnotationControl && ((AnnotationControl)control).Selected)
					{
						selList.Add((AnnotationControl)control);
					}
				}

				return selList.ToArray();
			}
		}
		/// <summary>
		/// Gets the array of currently selected annotation items.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public AnnotationItem[] SelectedItems
		{
			get
			{
				List<AnnotationItem> selList = new List<AnnotationItem>(this.Controls.Count);

				foreach (Control control in this.Controls)
				{
					if (control is AnnotationControl && ((AnnotationControl)control).Selected &&
						((AnnotationControl) control).Item != null)
					{
						selList.Add(((AnnotationControl)control).Item);
					}
				}
				return selList.ToArray();
			}
		}
		/// <summary>
		/// Gets the control of currently focused annotation control; null if no control focused.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public AnnotationControl ActiveControl
		{
			get
			{
				foreach (Control control in this.Controls)
				{
					if (control is AnnotationControl && control.Focused)
					{
						return (AnnotationControl)control;
					}
				}
				return null;
			}
		}
		/// <summary>
		/// Gets the <see cref="AnnotationItem"/> of currently focused <see cref="AnnotationControl"/> of this control; null if no control focused.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public AnnotationItem ActiveItem
		{
			get
			{
				foreach (Control control in this.Controls)
				{
					AnnotationControl ctrl = control as AnnotationControl;
					if (ctrl != null && ctrl.Focused)
					{
						return ctrl.Item;
					}
				}
				return null;
			}
		}
		/// <summary>
		/// Gets of sets the boolean value that indicates whether controls which partially overlap the selection frame would be selected.
		/// </summary>
		[
		PixAnnDescriptionAttribute("DescAllowsToSelectionFrame"),
		PixAnnCategoryAttribute("CatBehavior")
		]
		public bool AllowPartialSelection
		{
			get { return this.m_AllowPartialSelection; }
			set { this.m_AllowPartialSelection = value; }
		}
		#endregion

		#region Methods

		/// <summary>
		/// Unselect all selected items.
		/// </summary>
		public void DropSelection()
		{
			foreach (Control control in this.Controls)
			{
				if (control is AnnotationControl && ((AnnotationControl)control).Selected)
				{
					((AnnotationControl)control).Selected = false;
				}
			}
		}

		/// <summary>
		///  Gets hosted <see cref="AnnotationItem"/>'s control by the target control.
		/// </summary>
		/// <param name="item">The target annotation item.</param>
		/// <returns>Hosted annotation control.</returns>
		/// <exception cref="ArgumentException">Control hosting target item has not been found</exception>
		public AnnotationControl ControlOfItem(AnnotationItem item)
		{
			for (int i = 0; i < this.Controls.Count; i++)
			{
				// Matches by reference and throws when no hosted control carries the item.
				if (this.Controls[i] is AnnotationControl && ((AnnotationControl)this.Controls[i]).Item == item)
				{
					return (AnnotationControl)this.Controls[i];
				}
			}
			throw new ArgumentException(AnnStrings.InvalidArgumentItem, "item");
		}
		/// <summary>
		/// Gets target item control index.
		/// </summary>
		/// <param name="item">The target item to find its index.</param>
		/// <returns>The target item control index; or -1 if target control is not found.</returns>
		private int IndexOfItem(AnnotationItem item)
		{
			for (int i = 0; i < this.Controls.Count; i++)
			{
				if (this.Controls[i] is AnnotationControl && ((AnnotationControl)this.Controls[i]).Item == item)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Updates hosted annotation items controls.
		/// </summary>
		/// <param name="cleanup">if set to <c>true</c> remove all controls.</param>
		internal void UpdateControlsList(Boolean cleanup)
		{
			for (int i = this.Controls.Count - 1; i >= 0; i--)
			{
				if (this.Controls[i] is AnnotationControl)
				{
					AnnotationControl ctrl = (AnnotationControl)this.Controls[i];
					// With cleanup false this reads m_Document.Items, so a document must be
					// assigned.
					if (cleanup || !this.m_Document.Items.Contains(ctrl.Item))
					{
						// Deselecting before unhooking lets the SelectedChanged of a removed
						// control still reach this host's SelectionChanged listeners.
						ctrl.Selected = false;
						this.Controls.Remove(ctrl);
						ctrl.GotFocus -= OnAnnotationControlGotFocus;
						ctrl.SelectedChanged -= OnSelectionChanged;
						ctrl.BoundingResizeBoxMoved -= OnBoundingResizeBoxMoved;
						this.m_ToolTip.RemoveAll();
						ctrl.Dispose();
						// After a removal the scan restarts from the last child, because the loop
						// decrements i. Index shifts caused by Remove and Dispose therefore cannot
						// make it skip a control.
						i = this.Controls.Count;
					}
				}
			}

			if (this.m_Document == null)
			{
				return;
			}

			if (this.m_Document.IsDisposed)
			{
				throw new ObjectDisposedException(this.m_Document.GetType().FullName);
			}

			if (this.m_Document.Items.Count == 0)
			{
				this.m_ToolTip.RemoveAll();
			}

			for (int i = 0; i < this.m_Document.Items.Count; i++)
			{
				// A disposed item throws here, and the items before it have already been
				// reconciled.
				if (this.m_Document.Items[i].IsDisposed)
				{
					throw new ObjectDisposedException(this.m_Document.Items[i].GetType().FullName);
				}

				// Reconciles z-order with document order: the control for item i ends at child
				// index i. Index 0 is the topmost child, so the first document item is drawn on
				// top.
				int ind = this.IndexOfItem(this.m_Document.Items[i]);

				if (ind >= 0)
				{
					if (ind != i)
					{
						this.Controls.SetChildIndex(this.Controls[ind], i);
						// Transparent children repaint through their
						// ITransparentControl.Invalidate.
						if (this.Controls[i] is ITransparentControl)
						{
							((ITransparentControl)this.Controls[i]).Invalidate();
						}
						else
						{
							this.Controls[i].Invalidate();
						}
					}

				}
				else
				{
					AnnotationControl insrt = AnnotationControlFactory.GetControl(this.m_Document.Items[i]);
					insrt.DrawingTransform = this.m_DrawingTransform;
					this.Controls.Add(insrt);

					insrt.GotFocus += OnAnnotationControlGotFocus;
					insrt.SelectedChanged += OnSelectionChanged;
					insrt.BoundingResizeBoxMoved += OnBoundingResizeBoxMoved;

					// Add appends at the end, so the new control is then moved to its document
					// position.
					this.Controls.SetChildIndex(insrt, i);

					this.m_ToolTip.RemoveAll();
				}
			}

			// These run after the loop because its SetChildIndex calls can push the frame and
			// creation control down. They must stay topmost to receive the mouse input.
			if (this.m_SelectingFrame && this.m_FrameControl != null)
			{
				this.Controls.SetChildIndex(this.m_FrameControl, 0);
			}

			if (this.m_CreationControl != null)
			{
				this.Controls.SetChildIndex(this.m_CreationControl, 0);
			}
		}

		/// <summary>
		/// Adds the item to the host control list.
		/// </summary>
		/// <param name="item">The item to add.</param>
		internal void AddToControlList(AnnotationItem item)
		{
			if (this.m_Document == null)
			{
				return;
			}

			if (this.m_Document.IsDisposed)
			{
				throw new ObjectDisposedException(this.m_Document.GetType().FullName);
			}

			if (this.m_Document.Items.Count == 0)
			{
				this.m_ToolTip.RemoveAll();
			}

			// Fast path: the control for the last document item can simply be appended. Otherwise
			// it is placed at the item's document index, and an item not found in the document
			// adds nothing.
			if (this.m_Document.Items[this.m_Document.Items.Count - 1] == item)
			{
				AnnotationControl insrt = AnnotationControlFactory.GetControl(item);
				insrt.DrawingTransform = this.m_DrawingTransform;
				this.Controls.Add(insrt);

				insrt.GotFocus += OnAnnotationControlGotFocus;
				insrt.SelectedChanged += OnSelectionChanged;
				insrt.BoundingResizeBoxMoved += OnBoundingResizeBoxMoved;
				this.m_ToolTip.RemoveAll();
			}
			else
			{
				for (int i = 0; i < this.m_Document.Items.Count; i++)
				{
					if (this.m_Document.Items[i] == item)
					{
						AnnotationControl insrt = AnnotationControlFactory.GetControl(item);
						insrt.DrawingTransform = this.m_DrawingTransform;
						this.Controls.Add(insrt);

						insrt.GotFocus += OnAnnotationControlGotFocus;
						insrt.SelectedChanged += OnSelectionChanged;
						insrt.BoundingResizeBoxMoved += OnBoundingResizeBoxMoved;

						this.Controls.SetChildIndex(insrt, i);

						this.m_ToolTip.RemoveAll();
						break;
					}
				}
			}

			if (this.m_SelectingFrame && this.m_FrameControl != null)
			{
				this.Controls.SetChildIndex(this.m_FrameControl, 0);
			}

			if (this.m_CreationControl != null)
			{
				this.Controls.SetChildIndex(this.m_CreationControl, 0);
			}
		}

		/// <summary>
		/// Updates the drawing parameters of all annotation list hosted controls.
		/// </summary>
		internal void UpdateControlsDrawingParameters()
		{
			if (this.m_Document == null)
			{
				return;
			}
			for (int i = 0; i < this.Controls.Count; i++)
			{
				if (this.Controls[i] is AnnotationControl)
				{
					((AnnotationControl)this.Controls[i]).DrawingTransform = this.m_DrawingTransform;
				}
			}
		}

		/// <summary>
		/// Closes the selection frame (when selection by frame is in process).
		/// </summary>
		internal void CancelSelectionFrame()
		{
			if (this.m_SelectingFrame)
			{
				// Removed from Controls before disposal, and the flag is cleared so later mouse
				// events skip the frame.
				this.Controls.Remove(this.m_FrameControl);
				this.m_SelectingFrame = false;
				this.m_FrameControl.Dispose();
				this.m_FrameControl = null;
			}
		}
		/// <summary>
		/// Starts the selection frame with specified start location and false inner selection.
		/// </summary>
		/// <param name="location">The location of the selection frame start corner.</param>
		internal void StartSelectionFrame(Point location)
		{
			// A second start while a frame is active is ignored. Shift keeps the current
			// selection; any other modifier state clears it.
			if (!this.m_SelectingFrame)
			{
				this.m_FrameControl = new SelectionFrame();
				this.m_FrameControl.Location = location;
				// The frame starts at 1x1 and MoveSelectionFrame sizes it.
				this.m_FrameControl.Width = 1;
				this.m_FrameControl.Height = 1;

				this.Controls.Add(this.m_FrameControl);
				this.Controls.SetChildIndex(this.m_FrameControl, 0);

				this.m_SelectingFrame = true;
				this.m_SelectionFrameStart = location;

				if (ModifierKeys != Keys.Shift)
				{
					this.DropSelection();
				}
			}
		}
		/// <summary>
		/// Ends the selection frame. Selects intersected controls and closes the selection frame.
		/// </summary>
		internal void FinishSelectionFrame()
		{
			if (this.m_SelectingFrame)
			{
				// The frame is mapped into item coordinates before CancelSelectionFrame disposes
				// it. Item.Bounds is compared in those coordinates.
				RectangleF boundFrame = ZaldeRix.Annotation.Transformer.TransformRectangle(m_FrameControl.Bounds, Transformer.GetReverseTransformation(this.m_DrawingTransform));
				this.CancelSelectionFrame();
				foreach (Control control in this.Controls)
				{
					if (control is AnnotationControl)
					{
						RectangleF boundControl = ((AnnotationControl)control).Item.Bounds;
						// Selection needs full containment unless AllowPartialSelection allows an
						// intersection. Existing selections are never cleared here.
						if (boundFrame.Contains(boundControl) || (m_AllowPartialSelection && boundFrame.IntersectsWith(boundControl)))
						{
							((AnnotationControl)control).Selected = true;
						}
					}
				}
				if (!this.Focused)
				{
					this.Focus();
				}
			}
		}

		/// <summary>
		/// Moves selection frame to specified point.
		/// </summary>
		/// <param name="location">New location of the selection frame.</param>
		internal void MoveSelectionFrame(Point location)
		{
			if (this.m_SelectingFrame)
			{
				// The frame is normalized for drags up or left. Start (50,40) and pointer (20,60)
				// give size (-30,20), so X becomes 20 and width 30.
				Rectangle newBounds = new Rectangle(this.m_SelectionFrameStart, (Size)location - (Size)this.m_SelectionFrameStart);
				if (newBounds.Width < 0)
				{
					newBounds.X = newBounds.Right;
					newBounds.Width = -newBounds.Width;
				}
				if (newBounds.Height < 0)
				{
					newBounds.Y = newBounds.Bottom;
					newBounds.Height = -newBounds.Height;
				}

				this.m_FrameControl.Bounds = newBounds;
			}
		}

		/// <summary>
		/// Starts the new annotation item creation.
		/// </summary>
		internal void StartItemCreation()
		{
			this.DropSelection();
			this.m_CreationControl = new CreationControl();
			this.m_CreationControl.Location = new Point(0, 0);
			// The creation control covers the whole host at the top of the z-order, so it gets the
			// mouse input over existing items.
			this.m_CreationControl.Size = Size;
			this.m_CreationControl.Cursor = this.m_ItemToCreate.DefaultCursor;
			this.m_CreationControl.ItemCreated += OnItemCreated;
			this.Controls.Add(this.m_CreationControl);
			this.Controls.SetChildIndex(this.m_CreationControl, 0);
		}
		
		/// <summary>
		/// Closes inner creation control.
		/// </summary>
		internal void FinishItemCreation()
		{
			if (this.m_CreationControl != null)
			{
				// Any unfinished drawing is broken off before the control is removed and disposed.
				this.m_CreationControl.BreakCreating();
				this.Controls.Remove(this.m_CreationControl);
				this.m_CreationControl.Dispose();
				this.m_CreationControl = null;
			}
		}
		
		#endregion

		#region Transparency and Paint

		/// <summary>
		/// Determines whether the given screen point over a transparent area of the control.
		/// </summary>
		/// <param name="location">The point to check.</param>
		/// <returns>
		/// 	<c>true</c> if the given point is transparent; otherwise, <c>false</c>.
		/// </returns>
		public override Boolean IsTransparentPoint(Point location)
		{
			// The whole host counts as opaque for hit-testing.
			return false;
		}

		/// <summary>
		/// Paints current <see cref="AnnotationHost"/> content (annotation items) on specified <see cref="System.Drawing.Graphics"/> within specified draw area.
		/// </summary>
		/// <param name="graphics">The target graphics.</param>
		/// <param name="clipRect">Area of the target graphics on which content should be drawn.</param>
		public void PaintOnGraphics(Graphics graphics, Rectangle clipRect)
		{
			if (this.m_Document == null)
			{
				return;
			}
			// Holding the document's SyncRoot keeps code that takes the same lock from changing
			// the items during the paint.
			lock (this.m_Document.SyncRoot)
			{
				InvokePaint(this, new PaintOnGraphicsEventArgs(graphics, clipRect, true, null, false));
			}
		}

		public void PaintOnGraphicsForMerge(Graphics graphics, Rectangle clipRect, Bitmap bitmap, bool usePatternedBrush)
		{
			if (this.m_Document == null)
			{
				return;
			}
			lock (this.m_Document.SyncRoot)
			{
				InvokePaint(this, new PaintOnGraphicsEventArgs(graphics, clipRect, true, bitmap, usePatternedBrush));
			}
		}
		#endregion

		#region Inner events handlers

		/// <summary>
		/// Occurs when annotation document's content has been changes.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="args">The instance containing the event data.</param>
		internal void OnDocumentContentChanged(Object sender, ChangeEventArgs args)
		{
			// Only changes to the Items collection touch controls. "Insert" adds one control; any
			// other method resynchronizes without clearing.
			if (args.Sender == this.m_Document.Items)
			{
				if (args.Method == "Insert")
				{
					this.AddToControlList(args.Item);
				}
				else
				{
					this.UpdateControlsList(false);
				}
			}

			if (DocumentContentChanged != null)
			{
				DocumentContentChanged(this, args);
			}
		}
		/// <summary>
		/// Occurs when annotation document of this annotation host has been changed.
		/// </summary>
		internal void OnDocumentChanged()
		{
			if (DocumentChanged != null)
			{
				DocumentChanged(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// Occurs when focus entered in one of annotation control.
		/// </summary>
		/// <param name="source">The source of the event.</param>
		/// <param name="args">The instance containing the event data.</param>
		internal void OnAnnotationControlGotFocus(Object source, EventArgs args)
		{
			if (this.AnnotationFocusChanged != null)
			{
				this.AnnotationFocusChanged(this, args);
			}
		}
		/// <summary>
		/// Occurs when selection of one of annotation controls is changable.
		/// </summary>
		/// <param name="source">The source of the event.</param>
		/// <param name="args">The instance containing the event data.</param>
		internal void OnSelectionChanged(Object source, EventArgs args)
		{
			if (this.SelectionChanged != null)
			{
				this.SelectionChanged(this, args);
			}
		}
		/// <summary>
		///  Handles the MouseLeave event: closes unclosed selection frame box control if nessesary.
		/// </summary>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		protected sealed override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			// Leaving the control drops the frame without selecting anything.
			this.CancelSelectionFrame();
		}

		/// <summary>
		/// Raises the <see cref="AnnotationHost.MouseDown"/> event. Custom control behavior can be implemented here.
		/// </summary>
		/// <param name="e">An <see cref="System.Windows.Forms.MouseEventArgs"/> that contains the event data.</param>
		protected sealed override void DoOnMouseDown(MouseEventArgs e)
		{
			// Only a plain left press in Edit mode starts a frame.
			if (e.Button == MouseButtons.Left && ModifierKeys == 0 && m_HostMode == HostModeType.Edit)
			{
				StartSelectionFrame(e.Location);
			}
			base.DoOnMouseDown(e);
		}
		/// <summary>
		/// Raises the <see cref="AnnotationHost.MouseUp"/> event. Custom control behavior can be implemented here.
		/// </summary>
		/// <param name="e">A <see cref="System.Windows.Forms.MouseEventArgs"/> that contains the event data.</param>
		protected sealed override void DoOnMouseUp(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left && this.m_HostMode == HostModeType.Edit)
			{
				// The frame is moved to the release point first, so the last pointer position
				// counts in the selection.
				this.MoveSelectionFrame(e.Location);
				this.FinishSelectionFrame();
			}
			base.DoOnMouseUp(e);
		}
		/// <summary>
		/// Moves selection frame (when it is running) while mouse POINTER is moving.
		/// </summary>
		/// <param name="e">An <see cref="System.Windows.Forms.MouseEventArgs"/> that contains the event data.</param>
		protected sealed override void DoOnMouseMove(MouseEventArgs e)
		{
			if (this.SelectingFrame)
			{
				this.MoveSelectionFrame(e.Location);
			}
			base.DoOnMouseMove(e);
		}

		/// <summary>
		/// Occurs when new annotation item has been created.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="ea">The <see cref="ChangeEventArgs"/> instance containing the event data.</param>
		internal void OnItemCreated(Object sender, ChangeEventArgs ea)
		{
			// Switches mode only when an item is finished in Create mode outside a HostMode
			// change. FocusAfterCreate then receives the resulting mode.
			if (this.m_HostMode == HostModeType.Create && !this.m_ChangingHostMode)
			{
				this.HostMode = this.m_HostModeAfterCreate;
			}

			// ControlOfItem throws ArgumentException if the created item has no hosted control
			// yet.
			this.ControlOfItem(ea.Item).FocusAfterCreate(m_HostMode);

			if (ItemCreated != null)
			{
				ItemCreated(this, ea);
			}
		}

		/// <summary>
		/// Occurs when bounding resize box has been moved in one of the control of selected items.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="ea">The <see cref="ResizeBoxMovedEventArgs"/> instance containing the event data.</param>
		internal void OnBoundingResizeBoxMoved(Object sender, ResizeBoxMovedEventArgs ea)
		{
			AnnotationControl ctrl = (AnnotationControl)sender;
			RectangleF selRect = ctrl.TransformedItem.Bounds;

			// A zero-width or zero-height item is given an extent of 1, so the union below and the
			// later divisions by selection size never work on an empty rectangle.
			if (selRect.Width <= 0)
			{
				selRect.Width = 1;
			}

			if (selRect.Height <= 0)
			{
				selRect.Height = 1;
			}

			RectangleF selectionBounds = selRect;

			bool moveExternalSelectionItems = false;

			// The union starts from the sender's own bounds, so the sender counts even when it is
			// not selected; any other selected control switches to the group path.
			foreach (Control control in this.Controls)
			{
				AnnotationControl itemControl = control as AnnotationControl;

				if (itemControl != null && itemControl.Selected)
				{
					selectionBounds = RectangleF.Union(selectionBounds, itemControl.TransformedItem.Bounds);
					moveExternalSelectionItems |= (itemControl != ctrl);
				}
			}
			// The offset is clamped against the union of every selected item, not only the dragged
			// one, so a move or resize stops as soon as any part of the selection would leave the
			// image.
			PointF relativeMainOffset = this.FixOffset(ea.Offset, selectionBounds, ea.Anchor, ctrl.DrawingTransform.Offset, ctrl.TransformedItem.ReferencedImageSizeF);
			if(!moveExternalSelectionItems)
			{
				/// <Comments>
				/// Action just for resized item
				/// </Comments>
				ctrl.ResizeBoxMoved(ea.Anchor, relativeMainOffset, PointF.Empty, false);
			}
			else
			{
				// AnchorStyles.None means a move, so every selected item gets the same clamped
				// offset.
				if (ea.Anchor == AnchorStyles.None)
				{
					/// <Comments>
					/// Move all selected items
					/// </Comments>
					foreach (Control control in this.Controls)
					{
						AnnotationControl itemControl = control as AnnotationControl;

						if (itemControl != null && itemControl.Selected)
						{
							itemControl.ResizeBoxMoved(ea.Anchor, relativeMainOffset, PointF.Empty, true);
						}
					}
				}
				else
				{
					/// <Comments>
					/// Prepare absolute type offset
					/// </Comments>
					float absX = 0;
					float absY = 0;

					// absX and absY are the growth of the whole selection. Dragging the left or
					// top edge outward gives a negative offset, so it is negated. The clamp keeps
					// the selection at least 1 wide: width 40 with absX -50 becomes -39, leaving
					// width 1.
					if ((ea.Anchor & AnchorStyles.Left) == AnchorStyles.Left)
					{
						absX = -relativeMainOffset.X; 
						if (selectionBounds.Width + absX < 1)
						{
							absX = -selectionBounds.Width + 1;
						}
					}
					if ((ea.Anchor & AnchorStyles.Right) == AnchorStyles.Right)
					{
						absX = relativeMainOffset.X;
						if (selectionBounds.Width + absX < 1)
						{
							absX = -selectionBounds.Width + 1;
						}
					}
					if ((ea.Anchor & AnchorStyles.Top) == AnchorStyles.Top)
					{
						absY = -relativeMainOffset.Y;
						if (selectionBounds.Height + absY < 1)
						{
							absY = -selectionBounds.Height + 1;
						}
					}
					if ((ea.Anchor & AnchorStyles.Bottom) == AnchorStyles.Bottom)
					{
						absY = relativeMainOffset.Y;
						if (selectionBounds.Height + absY < 1)
						{
							absY = -selectionBounds.Height + 1;
						}
					}
					/// <Comments>
					/// Now move all selected items
					/// </Comments>
					foreach (Control control in this.Controls)
					{
						AnnotationControl itemControl = control as AnnotationControl;

						if (itemControl != null && itemControl.Selected)
						{
							RectangleF bounds = itemControl.TransformedItem.Bounds;

							PointF prepedOffset = PointF.Empty;	// px offset
							PointF prepedRelOffset = PointF.Empty;	// rel offset

							if ((ea.Anchor & AnchorStyles.Left) == AnchorStyles.Left && selectionBounds.Width > 0)
							{
								// Each item grows in proportion to its share of the selection, and
								// shifts in proportion to its distance from the fixed opposite
								// edge. Selection width 40, item width 10 whose right edge is 30
								// from the selection's right, absX 20: the size offset is -5 and
								// the position offset is -15.
								prepedOffset.X = bounds.Width / selectionBounds.Width * -absX;
								prepedRelOffset.X = (selectionBounds.Right - bounds.Right) / selectionBounds.Width * -absX;
							}
							if ((ea.Anchor & AnchorStyles.Right) == AnchorStyles.Right && selectionBounds.Width > 0)
							{
								prepedOffset.X = bounds.Width / selectionBounds.Width * absX;
								prepedRelOffset.X = (bounds.Left - selectionBounds.Left) / selectionBounds.Width * absX;
							}
							if ((ea.Anchor & AnchorStyles.Top) == AnchorStyles.Top && selectionBounds.Height > 0)
							{
								prepedOffset.Y = bounds.Height / selectionBounds.Height * -absY;
								prepedRelOffset.Y = (selectionBounds.Bottom - bounds.Bottom) / selectionBounds.Height * -absY;
							}
							if ((ea.Anchor & AnchorStyles.Bottom) == AnchorStyles.Bottom && selectionBounds.Height > 0)
							{
								prepedOffset.Y = bounds.Height / selectionBounds.Height * absY;
								prepedRelOffset.Y = (bounds.Top - selectionBounds.Top) / selectionBounds.Height * absY;
							}
							itemControl.ResizeBoxMoved(ea.Anchor, prepedOffset, prepedRelOffset, true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Checks if new bounds if the selection frame is correct. If not, fixes offset.
		/// </summary>
		/// <param name="offset">Old offset.</param>
		/// <param name="selectionBounds">The selection bounds.</param>
		/// <param name="anchor">The resize type.</param>
		/// <param name="relativeMainOffset">The relative main offset.</param>
		/// <param name="relativeMainSize">The relative main size.</param>
		/// <returns></returns>
		private PointF FixOffset(Point offset, RectangleF selectionBounds, AnchorStyles anchor, PointF relativeMainOffset, SizeF relativeMainSize)
		{
			// Returns the offset with each violating edge pulled back to the limit. Left and top
			// are limited at 0, right and bottom at relativeMainSize. For a resize, an edge is
			// corrected only when it is the dragged edge moving outward; for a move, any edge is.
			// Example: left at 5 and offset -12 gives -7, so X becomes -5 and the edge stops at 0.
			PointF fixedOffset = (PointF)offset;
			RectangleF area = new RectangleF(PointF.Empty, relativeMainSize);
			RectangleF selRect = selectionBounds;

			/// <Comments>
			/// Transport offset from relative to absolute
			/// </Comments>
			selRect.Offset(-relativeMainOffset.X, - relativeMainOffset.Y);
			selRect.Offset(offset);

			if (!area.Contains(selRect))
			{
				if (selRect.Left < 0)
				{
					if (anchor == AnchorStyles.None || 
						((anchor & AnchorStyles.Left) == AnchorStyles.Left && offset.X < 0))
					{
						fixedOffset.X -= selRect.Left;
					}
				}
				if (selRect.Right > relativeMainSize.Width)
				{
					if (anchor == AnchorStyles.None || 
						((anchor & AnchorStyles.Right) == AnchorStyles.Right && offset.X > 0))
					{
						fixedOffset.X += relativeMainSize.Width - selRect.Right;
					}
				}
				if (selRect.Top < 0)
				{
					if (anchor == AnchorStyles.None || 
						((anchor & AnchorStyles.Top) == AnchorStyles.Top && offset.Y < 0))
					{
						fixedOffset.Y -= selRect.Top;
					}
				}
				if (selRect.Bottom > relativeMainSize.Height)
				{
					if (anchor == AnchorStyles.None || 
						((anchor & AnchorStyles.Bottom) == AnchorStyles.Bottom && offset.Y > 0))
					{
						fixedOffset.Y += relativeMainSize.Height - selRect.Bottom;
					}
				}
			}
			return fixedOffset;
		}
		#endregion
	}
}
