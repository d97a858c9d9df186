using System.Drawing;
using System.Windows.Forms;

namespace ZaldeRix.Annotation.Controls
{
	/// <summary>
	/// The common surface of controls that may be drawn without a window handle; members mirror the
	/// Control members of the same name.
	/// </summary>
	internal interface ITransparentControl
	{
		/// <summary>
		/// Retrieves the child control located at the given point.
		/// </summary>
		/// <param name="point">The point to retrieve the child control from, in client coordinates</param>
		/// <returns>The child control, or a null reference (Nothing in VB.NET) if no child control is found.</returns>
		Control GetChildAtPoint(Point point);

		/// <summary>
		/// Retrieves the child control that falls under the specified client coordinate, searching
		///     beneath the control immediately descending the parent-child hierarchy from the current control.
		/// </summary>
		/// <param name="point">The point to search for a child control at, in client coordinates</param>
		/// <param name="skip">One of the <see cref="GetChildAtPointSkip"/> values.</param>
		/// <returns>Returns the child Control that is located at the specified position, or
		///     a null reference (Nothing in VB.NET) if no child control exists at that point.</returns>
		Control GetChildAtPoint(Point point, GetChildAtPointSkip skip);

		/// <summary>
		/// Invokes repainting of the control.
		/// </summary>
		void Invalidate();

		/// <summary>Invalidates the entire surface of the control including updating child snapshots.</summary>
		void Invalidate(bool invalidateChildren);

		/// <summary>Invalidates the specified region of the control.</summary>
		void Invalidate(Rectangle rect);

		/// <summary>Invalidates the specified region of the control.</summary>
		void Invalidate(Region region);

		/// <summary>
		/// Invalidates the specified region of the control and the child controls if specified.
		/// </summary>
		void Invalidate(Rectangle rect, bool invalidateChildren);

		/// <summary>
		/// Invalidates the specified region of the control and the child controls if specified.
		/// </summary>
		void Invalidate(Region region, bool invalidateChildren);

		/// <summary>
		/// Converts the coordinates of a specified point on the screen to client coordinates.
		/// </summary>
		/// <param name="point">The screen coordinate <see cref="Point"/>
		///     to convert.</param>
		Point PointToClient(Point point);

		/// <summary>
		/// Computes the location of the specified client point into screen coordinates.
		/// </summary>
		/// <param name="point">The client coordinate <see cref="Point"/>
		///     to convert.</param>
		Point PointToScreen(Point point);

		/// <summary>
		/// Computes the size and location of the specified client rectangle in screen coordinates.
		/// </summary>
		Rectangle RectangleToClient(Rectangle rectangle);

		/// <summary>
		/// Computes the size and location of the specified screen rectangle in client coordinates.
		/// </summary>
		Rectangle RectangleToScreen(Rectangle rectangle);

		/// <summary>
		/// Returns a value indicating whether the control area at the given client point is transparent.
		/// </summary>
		bool IsTransparentPoint(Point location);

		/// <summary>
		/// Returns whether the control can receive focus.
		/// </summary>
		bool CanFocus { get; }

		/// <summary>
		/// Attempts to set the input focus to the control.
		/// </summary>
		void Focus();

		/// <summary>
		/// Gets or sets a value indicating whether the moust input is directed to the control.
		/// </summary>
		bool Capture
		{
			get;
			set;
		}

		/// <summary>
		/// Returns the underlying Windows Forms control for members not covered by this interface.
		/// </summary>
		Control Control
		{
			get;
		}

		/// <summary>
		/// Gets the value indicating whether a handle is going to be created. This is false as long
		/// as the control is hosted by a <see cref="TransparentControlContainer"/>.
		/// </summary>
		bool ShouldCreateHandle
		{
			get;
		}
	}
}
