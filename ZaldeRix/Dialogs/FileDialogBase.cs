using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZaldeRix.Dialogs
{
	/// <summary>
	/// A control hosted in a common dialog receives the dialog's messages through this filter.
	/// </summary>
	internal interface IWindowProcFilter
	{
		/// <summary>
		/// Handles one message of the hook procedure; the result is returned to the dialog.
		/// </summary>
		IntPtr Filter( IntPtr hWnd, ushort msg, IntPtr wParam, IntPtr lParam );
	}

	/// <summary>
	/// Base of a native file dialog that hosts a control of type T below its own controls. The
	/// hook procedure places the control into the dialog when it is created, passes every message
	/// on to the control, and lets the derived class size the dialog once it is laid out.
	/// </summary>
	internal abstract class FileDialogBase<T> where T : UserControl, IWindowProcFilter, new()
	{
		private const int WM_INITDIALOG = 0x0110;
		private const int WM_NOTIFY = 0x004E;
		private const uint CDN_INITDONE = 0xFFFFFDA7;
		private const int OFN_OVERWRITEPROMPT = 0x00000002;
		private const int OFN_HIDEREADONLY = 0x00000004;
		private const int OFN_ENABLEHOOK = 0x00000020;
		private const int OFN_PATHMUSTEXIST = 0x00000800;
		private const int OFN_EXPLORER = 0x00080000;
		private const int MaxPath = 260;

		private readonly Form m_ParentForm;
		private readonly T m_Control = new T();
		/// <summary>
		/// Kept in a field so that the delegate lives as long as the native dialog calls it.
		/// </summary>
		private readonly OfnHookProc m_HookProc;
		private IntPtr m_ParentHwnd = IntPtr.Zero;

		protected FileDialogBase()
			: this( null )
		{
		}

		protected FileDialogBase( Form parentForm )
		{
			m_ParentForm = parentForm;
			m_HookProc = new OfnHookProc( HookProc );
		}

		/// <summary>
		/// Shows the dialog.
		/// </summary>
		public abstract DialogResult Show();

		/// <summary>
		/// Sizes the dialog and the hosted control once the dialog is laid out.
		/// </summary>
		protected abstract void UpdateSize();

		/// <summary>
		/// The hosted control.
		/// </summary>
		protected T Control
		{
			get{ return m_Control; }
		}

		/// <summary>
		/// The child dialog that the hook procedure serves and that hosts the control; zero until
		/// the dialog is created.
		/// </summary>
		protected IntPtr ParentHwnd
		{
			get{ return m_ParentHwnd; }
		}

		/// <summary>
		/// An OPENFILENAME for an Explorer-style dialog with this class's hook, owned by the parent
		/// form. The caller sets the file buffer (MaxPath characters) and the filter.
		/// </summary>
		protected OpenFileName InitOpenFileName()
		{
			OpenFileName ofn = new OpenFileName();
			ofn.lStructSize = Marshal.SizeOf( typeof( OpenFileName ) );
			ofn.hwndOwner = m_ParentForm != null ? m_ParentForm.Handle : IntPtr.Zero;
			ofn.nMaxFile = MaxPath;
			ofn.Flags = OFN_EXPLORER | OFN_ENABLEHOOK | OFN_OVERWRITEPROMPT | OFN_HIDEREADONLY | OFN_PATHMUSTEXIST;
			ofn.lpfnHook = Marshal.GetFunctionPointerForDelegate( m_HookProc );
			return ofn;
		}

		/// <summary>
		/// Converts a rectangle in screen coordinates into the client coordinates of hWnd.
		/// </summary>
		protected Rectangle ScreenToClient( IntPtr hWnd, RECT rect )
		{
			Point topLeft = new Point( rect.left, rect.top );
			Point bottomRight = new Point( rect.right, rect.bottom );
			NativeMethods.ScreenToClient( hWnd, ref topLeft );
			NativeMethods.ScreenToClient( hWnd, ref bottomRight );
			return Rectangle.FromLTRB( topLeft.X, topLeft.Y, bottomRight.X, bottomRight.Y );
		}

		private IntPtr HookProc( IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam )
		{
			switch( msg )
			{
				case WM_INITDIALOG:
					m_ParentHwnd = hWnd;
					NativeMethods.SetParent( m_Control.Handle, hWnd );
					break;

				case WM_NOTIFY:
					OfNotify ofnotify = (OfNotify) Marshal.PtrToStructure( lParam, typeof( OfNotify ) );
					if ( ofnotify.hdr.code == CDN_INITDONE )
						UpdateSize();
					break;
			}
			return m_Control.Filter( hWnd, (ushort)msg, wParam, lParam );
		}
	}
}
