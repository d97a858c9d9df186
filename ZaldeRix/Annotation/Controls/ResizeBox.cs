using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZaldeRix.Annotation.Controls
{
	/// <summary>
	/// A visible control intended to resize an AnnotationItem.
	/// </summary>
	internal class ResizeBox : TransparentControl
	{
		/// <summary>
		/// Gets or sets the color to use to fill the background of the control
		/// </summary>
		public Color FillColor
		{
			get { return m_FillColor;  }
			set 
			{ 
				// Redraws only on a real change, to avoid needless repaints.
				if (!m_FillColor.Equals(value))
				{
					m_FillColor = value;
					Invalidate();
				}	
			}
		}

		// The foreground color for the control
		protected Color m_FillColor = SystemColors.Window;

		// Mouse state bookkeeping
		protected bool m_buttonDown = false;	// The button of the mouse is down
		/// <summary>
		/// In client coordinates; later moves are measured from this point.
		/// </summary>
		protected Point m_clickPoint = new Point(0, 0);	// Where the click occured

		/// <summary>
		/// Occurs when one of the controls is moved to a new location.
		/// </summary>
		public event MouseEventHandler ControlMoved;	// Occurs when the control changes position

		/// <summary>
		/// Constructs a new instance of the control.
		/// </summary>
		public ResizeBox() : base()
		{
			// Make this control not selectable!
			SetStyle(ControlStyles.Selectable, false);
			// Not a container, so it never takes focus from the annotation.
			SetStyle(ControlStyles.ContainerControl, false);
		}

		
		/// <summary>
		/// Overrides the base paint event to draw the circle used to resize an annotation.
		/// </summary>
		/// <param name="pe">Contains information about the paint request</param>
		protected override void OnPaintForeground(PaintEventArgs pe)
		{
			// Invoke the base class first
			base.OnPaintForeground(pe);

			// Create a variable to store the size of the control
			Rectangle rect = ClientRectangle;
			// Shrunk by one pixel because the outline is drawn inside width plus one; without it
			// the right and bottom edges are cut off. A 9x9 box draws an 8x8 ellipse.
			rect.Width--;
			rect.Height--;

			// Create a brush to fill in the control
			using (Brush brush = new SolidBrush(FillColor))
			{
				// Fill before outline so the border stays visible on top.
				pe.Graphics.FillEllipse(brush, rect);
			}

			// Create a pen to outline in the control
			using (Pen pen = new Pen(ForeColor))
			{
				pe.Graphics.DrawEllipse(pen, rect);
			}
		}

		#region Mouse Events

		/// <summary>
		/// Occurs when the mouse pointer enters the control.
		/// </summary>
		/// <param name="pe">Event arguments for this event.</param>
		protected override void OnMouseEnter(EventArgs pe)
		{
			// Keeps the drag state if the left button is still held on re-entry, so a fast drag
			// that briefly left the box goes on.
			if ((Control.MouseButtons & MouseButtons.Left)==0)
				m_buttonDown = false;
		
			// Invoke the base event
			base.OnMouseEnter (pe);
		}

		/// <summary>
		/// Occurs when the mouse leaves the control.
		/// </summary>
		/// <param name="pe">Event arguments for this event.</param>
		protected override void OnMouseLeave(EventArgs pe)
		{
			// Reset state
			m_buttonDown = false;

			// Invoke the base event
			base.OnMouseLeave (pe);
		}

		/// <summary>
		/// Called when the mouse capture has changed.
		/// </summary>
		/// <param name="pe">Event arguments for this event.</param>
		protected override void OnMouseCaptureChanged(EventArgs pe)
		{
			// Are we still captured?
			if (!Capture)
				m_buttonDown = false;

			// Invoke the base event
			base.OnMouseCaptureChanged (pe);
		}

		/// <summary>
		/// Called when the Mouse Down event is inherited in a derived class.
		/// </summary>
		/// <param name="pe">The received MouseEventArgs object.</param>
		protected override void DoOnMouseDown(MouseEventArgs pe)
		{
			// Make sure the left button is down
			if ((pe.Button == MouseButtons.Left) && (Control.ModifierKeys == Keys.None))
			{
				// Save the current state
				m_buttonDown = true;
				// Only a plain left press starts a drag; a press with modifier keys is only passed
				// to the base.
				m_clickPoint = pe.Location;
			}
		
			// Invoke the base event
			base.DoOnMouseDown (pe);
		}

		/// <summary>
		/// Called when the Mouse Up event is inherited in a derived class.
		/// </summary>
		/// <param name="pe">The received MouseEventArgs object.</param>
		protected override void DoOnMouseUp(MouseEventArgs pe)
		{
			// Left up?
			if (pe.Button == MouseButtons.Left)
			{
				// Clear state
				m_buttonDown = false;
			}
		
			// Invoke the base event
			base.DoOnMouseUp (pe);
		}

		/// <summary>
		/// Called when the Mouse Move event is inherited in a derived class.
		/// </summary>
		/// <param name="pe">The received MouseEventArgs object.</param>
		protected override void DoOnMouseMove(MouseEventArgs pe)
		{
			// Moving while button down?
			if (m_buttonDown)
			{
				// Calculate the delta since the last time, asummed to be small!!
				int deltaX = pe.Location.X - m_clickPoint.X;
				// The offset is from the original click point, not from the last move. The box is
				// expected to move with it, so the offset stays small.
				int deltaY = pe.Location.Y - m_clickPoint.Y;
						
				// Fire the notification event
				if (ControlMoved != null)
					ControlMoved(this, new MouseEventArgs(MouseButtons.None, 0, deltaX, deltaY, 0));
			}

			// Invoke the base event
			base.DoOnMouseMove (pe);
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
			return false;
		}

		#endregion
	}
}
