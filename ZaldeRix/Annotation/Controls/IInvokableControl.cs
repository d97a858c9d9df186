/*
 * Extends the transparent-control contract with a cursor-restore call, a mouse-in-control check, a
 * style query and one Invoke member per Control input, focus, paint and key handler, so code
 * holding only this interface can drive those handlers on the control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZaldeRix.Annotation.Controls
{
	internal interface IInvokableControl : ITransparentControl
	{
		/// <summary>
		/// Unlike the ITransparentControl overloads, this one takes the point by ref, so the call
		/// can hand back a changed point along with the child it finds.
		/// </summary>
		Control GetChildAtPoint(ref Point point, GetChildAtPointSkip skip);

		void RestoreControlCursor();

		bool IsMouseInControl();

		bool GetStyle(ControlStyles flag);

		void InvokeClick(MouseEventArgs e);
		void InvokeDoubleClick(MouseEventArgs e);
		void InvokeGotFocus(EventArgs e);
		void InvokeInvalidated(InvalidateEventArgs e);
		bool InvokeIsInputChar(char charCode);
		bool InvokeIsInputKey(Keys keyData);
		void InvokeKeyDown(KeyEventArgs e);
		void InvokeKeyPress(KeyPressEventArgs e);
		void InvokeKeyUp(KeyEventArgs e);
		void InvokeLostFocus(EventArgs e);
		void InvokeMouseCaptureChanged(EventArgs e);
		void InvokeMouseClick(MouseEventArgs e);
		void InvokeMouseDoubleClick(MouseEventArgs e);
		void InvokeMouseDown(MouseEventArgs e);
		void InvokeMouseEnter(EventArgs e);
		void InvokeMouseHover(EventArgs e);
		void InvokeMouseLeave(EventArgs e);
		void InvokeMouseMove(MouseEventArgs e);
		void InvokeMouseUp(MouseEventArgs e);
		void InvokeMouseWheel(MouseEventArgs e);
		void InvokePaint(PaintEventArgs e);
		void InvokePaintBackground(PaintEventArgs e);
		void InvokeParentEnabledChanged(EventArgs e);
		/// <summary>
		/// As with Control.ProcessCmdKey, the message is passed by ref; like the dialog members,
		/// this returns whether the key was handled.
		/// </summary>
		bool InvokeProcessCmdKey(ref Message msg, Keys keyData);
		bool InvokeProcessDialogChar(char charCode);
		bool InvokeProcessDialogKey(Keys keyData);
	}
}
