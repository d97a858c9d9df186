using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ZaldeRix.Annotation.Controls
{
	/// <summary>
	/// A control used to draw the boundary box for an AnnotationItem.
	/// </summary>
	internal class SelectionFrame : TransparentControl
	{
		/// <summary>
		/// Gets or sets the color to use to fill the background of the control
		/// </summary>
		public Color FillColor
		{
			get { return m_FillColor;  }
			set 
			{ 
				// Redraws only on a real change.
				if (!m_FillColor.Equals(value))
				{
					m_FillColor = value;
					Invalidate();
				}	
			}
		}

		// The foreground color for the control
		protected Color m_FillColor = Color.FromArgb(64, Color.LightGray);
	
		/// <summary>
		/// Constructs a new instance of this class.
		/// </summary>
		public SelectionFrame() : base()
		{
			// Make this control not selectable!
			SetStyle(ControlStyles.Selectable, false);
			SetStyle(ControlStyles.ContainerControl, false);
		}

		/// <summary>
		/// Overrides the base paint event to draw the dotted frame around a selected annotation.
		/// </summary>
		/// <param name="pe">Contains information about the paint request</param>
		protected override void OnPaintForeground(PaintEventArgs pe)
		{
			// Invoke the base class first
			base.OnPaintForeground(pe);

			// Create a variable to store the size of the control
			Rectangle rect = ClientRectangle;
			
			// Create a brush to fill in the control
			using (Brush brush = new SolidBrush(FillColor))
			{
				// The fill covers the full client area, before the rectangle is shrunk for the
				// outline.
				pe.Graphics.FillRectangle(brush, rect);
			}
			// Shrunk by one so the right and bottom edges of the dotted outline fall inside the
			// control.
			rect.Width --;
			rect.Height --;
			using (Pen pen = new Pen(SystemColors.Window))
			{
				// Two dotted passes offset by one pixel, in window color then text color, give
				// alternating dots that show on both light and dark backgrounds.
				pen.DashStyle = DashStyle.Dot;
				pe.Graphics.DrawRectangle(pen, rect);
				pen.DashOffset = 1;
				pen.Color = SystemColors.WindowText;
				pe.Graphics.DrawRectangle(pen, rect);
			}
		}

		#region ITransparentControl implementation

		/// <summary>
		/// Overrides IsTransparentPoint to determine if a point on the control is intercepted.
		/// </summary>
		/// <param name="location">A Point that represents the client coordinates to check.</param>
		/// <returns>True if the point is intercepted, false if it is transparent.</returns>
		public override bool IsTransparentPoint(Point location)
		{
			// Lets every point through, so clicks reach the annotation under the frame.
			return true;
		}

		#endregion
	}
}
