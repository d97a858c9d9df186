using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace ZaldeRix.Dialogs
{
	/// <summary>
	/// The common dialog and window calls the save dialog makes.
	/// </summary>
	internal static class NativeMethods
	{
		[DllImport( "comdlg32.dll", EntryPoint = "GetSaveFileNameW", CharSet = CharSet.Unicode, SetLastError = true )]
		[return: MarshalAs( UnmanagedType.Bool )]
		public static extern bool GetSaveFileName( ref OpenFileName ofn );

		[DllImport( "user32.dll" )]
		public static extern IntPtr GetParent( IntPtr hWnd );

		[DllImport( "user32.dll" )]
		public static extern IntPtr SetParent( IntPtr hWndChild, IntPtr hWndNewParent );

		[DllImport( "user32.dll" )]
		public static extern IntPtr GetDlgItem( IntPtr hDlg, int nIDDlgItem );

		[DllImport( "user32.dll" )]
		[return: MarshalAs( UnmanagedType.Bool )]
		public static extern bool GetWindowRect( IntPtr hWnd, ref RECT rect );

		[DllImport( "user32.dll" )]
		[return: MarshalAs( UnmanagedType.Bool )]
		public static extern bool GetClientRect( IntPtr hWnd, ref RECT rect );

		[DllImport( "user32.dll" )]
		[return: MarshalAs( UnmanagedType.Bool )]
		public static extern bool ScreenToClient( IntPtr hWnd, ref Point point );

		[DllImport( "user32.dll" )]
		[return: MarshalAs( UnmanagedType.Bool )]
		public static extern bool MoveWindow( IntPtr hWnd, int x, int y, int width, int height, [MarshalAs( UnmanagedType.Bool )] bool repaint );

		[DllImport( "user32.dll", EntryPoint = "SendMessageW", CharSet = CharSet.Unicode )]
		public static extern IntPtr SendMessage( IntPtr hWnd, uint msg, int wParam, StringBuilder lParam );
	}

	/// <summary>
	/// Hook procedure of the common dialog (OFNHookProc).
	/// </summary>
	internal delegate IntPtr OfnHookProc( IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam );

	/// <summary>
	/// OPENFILENAMEW. The string members are native pointers, owned by the caller.
	/// </summary>
	[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode )]
	internal struct OpenFileName
	{
		public int lStructSize;
		public IntPtr hwndOwner;
		public IntPtr hInstance;
		public IntPtr lpstrFilter;
		public IntPtr lpstrCustomFilter;
		public int nMaxCustFilter;
		public int nFilterIndex;
		public IntPtr lpstrFile;
		public int nMaxFile;
		public IntPtr lpstrFileTitle;
		public int nMaxFileTitle;
		public IntPtr lpstrInitialDir;
		public IntPtr lpstrTitle;
		public int Flags;
		public short nFileOffset;
		public short nFileExtension;
		public IntPtr lpstrDefExt;
		public IntPtr lCustData;
		public IntPtr lpfnHook;
		public IntPtr lpTemplateName;
		public IntPtr pvReserved;
		public int dwReserved;
		public int FlagsEx;
	}

	/// <summary>
	/// NMHDR, the header of a WM_NOTIFY message.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	internal struct NmHdr
	{
		public IntPtr hwndFrom;
		public IntPtr idFrom;
		public uint code;
	}

	/// <summary>
	/// OFNOTIFY, sent with the CDN_ notifications.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	internal struct OfNotify
	{
		public NmHdr hdr;
		public IntPtr ipOfn;
		public IntPtr ipFile;
	}

	/// <summary>
	/// RECT in window coordinates.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	internal struct RECT
	{
		public int left;
		public int top;
		public int right;
		public int bottom;
	}
}
