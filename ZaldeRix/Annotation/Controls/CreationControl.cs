using System;
using System.Security;
using System.Drawing;
using System.Windows.Forms;
using ZaldeRix.PixCore;

namespace ZaldeRix.Annotation.Controls
{
	/// <summary>
	/// A control to be inserted over the AnnotationHost window.  Intercepts mouse inputs to create annotations.
	/// </summary>
	internal class CreationControl : TransparentControl
	{
		/// <summary>
		/// Tracks the buttons held down over this control, so moves can be forwarded with those
		/// buttons.
		/// </summary>
		protected MouseButtons m_Buttons;
		/// <summary>
		/// The annotation control being created; null when no creation is in progress.
		/// </summary>
		protected AnnotationControl m_Control;

		/// <summary>
		/// Occurs when an item finished being created
		/// </summary>
		public event EventHandler<ChangeEventArgs> ItemCreated;	// Needed to warn the document controller about the inserted item

		/// <summary>
		/// Constructrs a new instance of this class
		/// </summary>
		public CreationControl() : base()
		{
			// Make this control selectable!
			SetStyle(ControlStyles.Selectable, true);
		}

		/// <summary>
		/// Use this method to stop the creation process and the insertion of a new item into the document
		/// </summary>
		public void BreakCreating()
		{
			if (m_Control != null)
			{
				// Event args are built before the control is cleared, because they need its item
				// and document.
				ChangeEventArgs cea = new ChangeEventArgs(this, m_Control.Item.Document, m_Control.Item,
					System.Reflection.MethodBase.GetCurrentMethod().Name, m_Control);
				m_Control.DoCreationEnd();
				// Don't dispose control!! it is conected with the annotation!!
				m_Control = null;
                if (ItemCreated != null)
                    ItemCreated(this, cea);
			}
		}

		#region Events

		/// <summary>
		/// Occurs when the mouse enters in the control.
		/// </summary>
		/// <param name="pe">An EventArgs that contains the event data.</param>
		protected override void OnMouseEnter(EventArgs pe)
		{
			// Clear the mouse button states
			m_Buttons = MouseButtons.None;
		
			// Invoke the base event
			base.OnMouseEnter (pe);
		}

		/// <summary>
		/// Occurs when the mouse leaves the control.
		/// </summary>
		/// <param name="pe">An EventArgs that contains the event data.</param>
		protected override void OnMouseLeave(EventArgs pe)
		{
			// Clear the mouse button states
			m_Buttons = MouseButtons.None;
		
			// Invoke the base event
			base.OnMouseLeave (pe);
		}

		/// <summary>
		/// Occurs when the control loses focus.
		/// </summary>
		/// <param name="pe">An EventArgs that contains the event data.</param>
		protected override void OnLeave(EventArgs pe)
		{
			// Losing focus ends any creation in progress, so a half-made item is finished rather
			// than left in creation.
			BreakCreating();
			base.OnLeave (pe);
		}

		/// <summary>
		/// Occurs when the mouse capture changes.
		/// </summary>
		/// <param name="pe">An EventArgs that contains the event data.</param>
		protected override void OnMouseCaptureChanged(EventArgs pe)
		{
			// The annotation control can be disposed meanwhile; the reference is dropped so no
			// call reaches a disposed control.
			if (m_Control != null && m_Control.IsDisposed)
				 m_Control = null;

			if (m_Control != null)
				try {
                    // A true return from the annotation control means creation is complete and
                    // must be ended here.
                    if (m_Control.DoCreationMouseCaptureChanged(pe))
                        BreakCreating();
                }
                catch (SecurityException) {
                    // A security failure while creating ends the creation instead of letting the
                    // exception escape the message loop.
                    BreakCreating();
                }

			// Invoke the base event
			base.OnMouseCaptureChanged (pe);
		}

		/// <summary>
		/// Called when the MouseDown event is inherited in a derived class.
		/// </summary>
		/// <param name="pe"></param>
		protected override void DoOnMouseDown(MouseEventArgs pe)
		{
			// Remember which buttons are down
			m_Buttons |= pe.Button;
		
			// See if the left mouse button is down
			if ((pe.Button == MouseButtons.Left) && (ModifierKeys == Keys.None) && m_Control == null
				&& ((AnnotationHost)this.Parent).Document != null)
			{
				// We are trying to create a new annotation
				// Take focus
                Focus();

                // Get the 'parent' window
                AnnotationHost host = (AnnotationHost)this.Parent;

                // Request a new annotation instance
                AnnotationItem item = host.ItemToCreate.Clone();

                // Maps the new item from the view into document space: reversed view orientation,
                // scaled by the ratio of document DPI to item DPI. For example, document 300 dpi
                // and item 96 dpi give a factor of 3.125.
                AnnotationTransform transform = new AnnotationTransform(
                    Transformation.ReverseOrientation(host.DrawingTransform.Orientation),
                    new PointF((host.Document.ReferencedDpi.X / item.ReferencedDpi.X),
                    (host.Document.ReferencedDpi.Y / item.ReferencedDpi.Y)),
                    new PointF(0, 0),
                    host.Document.ReferencedImageSize);

                // The item may adjust the factors before they are applied, so this call must come
                // before Transform.
                item.PreprocessTransformFactors(ref transform);
                item.Transform(transform);

                // Add new annotation to the top of the list  (this is expensive, SORRY)
                try {
                    // Index 0 puts the new item on top; if the insert is refused, no creation
                    // starts.
                    host.Document.Items.Insert(0, item);
                }
                catch (System.Security.SecurityException) {
                    return;
                }

				// Clear any existing selection
				host.DropSelection();

				// Find visible control that contains the new annotation
				m_Control = host.ControlOfItem(item);
			}

			// Checked again because the control found above, or one kept from before, may already
			// be disposed.
			if (m_Control != null && m_Control.IsDisposed)
				 m_Control = null;

			if (m_Control != null)
				try {
                    // A first left click both creates the item and forwards this same press to it,
                    // so it can anchor its first point.
                    if (m_Control.DoCreationMouseDown(pe))
					    BreakCreating();
                }
                catch (SecurityException){
                    BreakCreating();
                }
				
			// Invoke the base event
			base.DoOnMouseDown (pe);
		}

		/// <summary>
		/// Called when the MouseUp event is inherited in a derived class.
		/// </summary>
		/// <param name="pe"></param>
		protected override void DoOnMouseUp(MouseEventArgs pe)
		{
			// Remember which buttons are up
			m_Buttons &= ~pe.Button;
		
			// Continue the creation
			if (m_Control != null && m_Control.IsDisposed)
				 m_Control = null;

			// MouseUp is forwarded after the button bits are cleared, so m_Buttons already lacks
			// the released button.
			if (m_Control != null)
				try {
                    if (m_Control.DoCreationMouseUp(pe))
					    BreakCreating();
                }
                catch (SecurityException){
                    BreakCreating();
                }

			// Invoke the base event
			base.DoOnMouseUp (pe);
		}

		/// <summary>
		/// Called when the MouseMove event is inherited in a derived class.
		/// </summary>
		/// <param name="pe"></param>
		protected override void DoOnMouseMove(MouseEventArgs pe)
		{
			// The move is forwarded with the tracked buttons instead of pe.Button, so a drag
			// started on the first click still reads as a drag.
			if (m_Control != null && m_Control.IsDisposed)
				 m_Control = null;

			if (m_Control != null)
				try {
					// Make sure we route this event as no-buttons, but with buttons down
					if (m_Control.DoCreationMouseMove(new MouseEventArgs(m_Buttons, pe.Clicks, pe.X, pe.Y, pe.Delta)))
                        BreakCreating();
                }
                catch (SecurityException){
                    BreakCreating();
                }

			// Invoke the base event
			base.DoOnMouseMove (pe);
		}

		/// <summary>
		/// Called when the MouseDoubleClick event is inherited in a derived class.
		/// </summary>
		/// <param name="pe"></param>
		protected override void DoOnMouseDoubleClick(MouseEventArgs pe)
		{
			// Continue the creation
			if (m_Control != null && m_Control.IsDisposed)
				 m_Control = null;

			if (m_Control != null)
				try {
					// The double click is forwarded with the tracked buttons too, the same as
					// moves.
					if (m_Control.DoCreationMouseDoubleClick(new MouseEventArgs(m_Buttons, pe.Clicks, pe.X, pe.Y, pe.Delta)))
                        BreakCreating();
                }
                catch (SecurityException){
                    BreakCreating();
                }

			// Invoke the base event
			base.DoOnMouseDoubleClick (pe);
		}
		#endregion

		#region ITransparentControl implementation

		/// <summary>
		/// Overrides IsTransparentPoint to determine if a point on the control is intercepted.
		/// </summary>
		/// <param name="location">A Point that represents the client coordinates to check.</param>
		/// <returns>True if the point is intercepted, false if it is transparent.</returns>
		public override bool IsTransparentPoint(Point location)
		{
			// Catches every point, so all mouse input over the host comes here while creating.
			return false;
		}
		#endregion
	}
}
