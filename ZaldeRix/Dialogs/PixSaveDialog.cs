using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using ZaldeRix.PixScan;
using ZaldeRix.PixImaging;


namespace ZaldeRix.Dialogs
{
	/// <summary>
	/// PixSaveDialog creates a PixSave dialog form which you can save current image with the specific image format, color format and compression
	/// </summary>
	public class PixSaveDialog
	{
		/// <summary>
		/// Every public member forwards to this instance, which owns the native dialog state for
		/// one save operation.
		/// </summary>
		private PixSaveDialogImpl m_SaveDialogImpl;
		///<summary>
		/// Constuct PixSaveDialog with default parentfrom NULL
		/// <seealso cref="System.Windows.Forms.Form"/>
		///</summary>
		public PixSaveDialog()
		{
			m_SaveDialogImpl = new PixSaveDialogImpl();
		}
		///<summary>
		/// Constuct PixSaveDialog with a parentfrom(when use Build settings, you have to set parentfrom)
		/// <seealso cref="System.Windows.Forms.Form"/>
		///</summary>
		/// <param name="parentForm">Parent form for the save dialog.</param>
		public PixSaveDialog( Form parentForm
			)
		{ 
			m_SaveDialogImpl = new PixSaveDialogImpl( parentForm
				);
		}
		///<summary>
		///Shows the save dialog
		/// <see cref="System.Windows.Forms.DialogResult"/>
		///</summary>
		public DialogResult Show()
		{
			return m_SaveDialogImpl.Show();
		}
		///<summary>
		///Get the image format which user selected
		/// <see cref="OpenFileDialog"/>
		///</summary>
		public PixFileType FileType
		{
			get{ return m_SaveDialogImpl.FileType; }
		}
		///<summary>
		///Get the color format which user selected
		/// <see cref="OpenFileDialog"/>
		///</summary>
		public ColorFormat ColorFormat
		{
			get{ return m_SaveDialogImpl.ColorFormat; }
		}
		///<summary>
		///Get the compression which user selected
		/// <see cref="OpenFileDialog"/>
		///</summary>
		public PixCompression Compression
		{
			get{ return m_SaveDialogImpl.Compression; }
		}
		///<summary>
		///Gets the file name which input by user.
		///<seealso cref="System.Windows.Forms.DialogResult"/>
		///</summary>
		public string FileName
		{
			get{ return m_SaveDialogImpl.FileName; }
		}

		/// <summary>
		/// This class can be regard as Platform Invoke
		/// call the native common dialog to open the dialog box
		/// </summary>
		private class PixSaveDialogImpl : FileDialogBase<SaveDialogControl>
		{
			OpenFileName m_Ofn;
			System.Drawing.Rectangle m_OriginalSize = System.Drawing.Rectangle.Empty;
			int m_MaxPath = 260;

			///<summary>
			/// Constuct PixSaveDialog with default parentfrom NULL
			/// <seealso cref="System.Windows.Forms.Form"/>
			///</summary>
			public PixSaveDialogImpl()
				: base()
			{
			}

			///<summary>
			/// Constuct PixSaveDialog with a parentfrom(when use Build settings, you have to set parentfrom)
			/// <seealso cref="System.Windows.Forms.Form"/>
			///</summary>
			/// <param name="parentForm">Parent form for the save dialog.</param>
			public PixSaveDialogImpl( Form parentForm
				) : base( parentForm
				)
			{ 
			}
		
			///<summary>
			///Shows the save dialog
			/// <see cref="System.Windows.Forms.DialogResult"/>
			///</summary>
			public override DialogResult Show()
			{
				// The buffer holds m_MaxPath two-byte characters. It is zero-filled so that the
				// file name box opens empty, and GetSaveFileName writes the chosen path back into
				// it.
				IntPtr buffer = Marshal.AllocCoTaskMem( 2 * m_MaxPath );
				byte[] emptyArray = new byte[2 * (m_MaxPath + 1)];

				for( int i = 0; i < 2 * (m_MaxPath + 1); i++ )
					emptyArray[i] = 0;

				Marshal.Copy( emptyArray, 0, buffer, 2 * m_MaxPath );
				m_Ofn = InitOpenFileName();

				m_Ofn.lpstrFile   = buffer;

				// Create Image Format
				string str = ""; int index = 0;
				// The filter is a list of name and pattern pairs, each part ended by a null, with
				// an extra null at the end. For example, two types give
				// "Name1\0*.ext1\0Name2\0*.ext2\0\0". The position of each pair, counted from 0,
				// is mapped to its PixFileType so that the control can translate the dialog's
				// filter index.
				foreach ( var item in PixImageStorage.SupportedWriteFormats.FileTypes )
				{
					// A separator goes only between entries, so the list never starts with an
					// empty pair.
					if ( str != "" ) str+="\0";
					str += item.Value.Name + "\0*." + item.Value.FileExtension;
					Control.FileTypeValueAdd( index++, item.Key );
				}
				str += "\0\0";
				m_Ofn.lpstrFilter = Marshal.StringToCoTaskMemUni( str );
				m_Ofn.nFilterIndex =  ReadFileDriver.SupportedFileTypes.Count + 2;

				// A false result covers both a user cancel and a dialog failure, and both are
				// reported as Cancel.
				if ( NativeMethods.GetSaveFileName( ref m_Ofn ) )
					return DialogResult.OK;
				else
					return DialogResult.Cancel;
			}
			///<summary>
			///Recalculate the form size when updating the dialog.
			///</summary>
			protected override void UpdateSize()
			{
				// ParentHwnd is the hosted child dialog, and its parent is the native dialog whose
				// controls are measured here.
				IntPtr hWnd0 = NativeMethods.GetParent( ParentHwnd );
				IntPtr hWnd1 = NativeMethods.GetDlgItem( hWnd0, 1136 );
				IntPtr hWnd2 = NativeMethods.GetDlgItem( hWnd0, 1148 );

				System.Drawing.Rectangle pRect = new System.Drawing.Rectangle( 0, 0, 0, 0 );
				RECT rect = new RECT();

				NativeMethods.GetWindowRect( hWnd0, ref rect );
				pRect.X = rect.left;
				pRect.Y = rect.top;
				pRect.Width = rect.right - rect.left;
				pRect.Height = rect.bottom - rect.top;

				System.Drawing.Rectangle r0 = ScreenToClient( hWnd0, rect );

				// The first size is kept, so each call computes the height from the original and
				// does not add to the last result.
				if ( System.Drawing.Rectangle.Empty == m_OriginalSize )
					m_OriginalSize = pRect;

				NativeMethods.GetWindowRect( hWnd1, ref rect );
				System.Drawing.Rectangle r1 =ScreenToClient( hWnd0, rect );
				// A screen-coordinate copy is kept because the next GetWindowRect calls overwrite
				// rect.
				RECT rect1 = rect;

				NativeMethods.GetWindowRect( hWnd2, ref rect );
				System.Drawing.Rectangle r2 =ScreenToClient( hWnd0, rect );

				NativeMethods.GetWindowRect( NativeMethods.GetDlgItem( hWnd0, 1120 ), ref rect );
				System.Drawing.Rectangle r3 = ScreenToClient( hWnd0, rect );

				// This gap between the two native controls is reused as the margin above the added
				// panel. For example, 210 - 200 = 10.
				int space = r1.Top - r2.Bottom;
				// The new height is the original height, trimmed to end at hWnd1's bottom, plus
				// the gap and the panel. For example, 400 + (650 - 700) + 10 + 59 = 419.
				NativeMethods.MoveWindow( hWnd0, pRect.X, pRect.Y,
					m_OriginalSize.Width, m_OriginalSize.Height + Control.Height - m_OriginalSize.Bottom + rect1.bottom + space,
					true );

				System.Drawing.Rectangle r = new System.Drawing.Rectangle( r3.Left,
					r1.Bottom + space,
					r0.Right - r0.Left,
					Control.Height 	);
					
				NativeMethods.MoveWindow( Control.Handle, r.X, r.Y, r.Width, r.Height, true );
			}

			///<summary>
			///Get the image format which user selected
			/// <see cref="OpenFileDialog"/>
			///</summary>
			public PixFileType FileType
			{
				get{ return Control.FileType; }
			}
			///<summary>
			///Get the color format which user selected
			/// <see cref="OpenFileDialog"/>
			///</summary>
			public ColorFormat ColorFormat
			{
				get{ return Control.ColorFormat; }
			}
			///<summary>
			///Get the compression which user selected
			/// <see cref="OpenFileDialog"/>
			///</summary>
			public PixCompression Compression
			{
				get{ return Control.Compression; }
			}
			///<summary>
			///Gets the file name which input by user.
			///<seealso cref="System.Windows.Forms.DialogResult"/>
			///</summary>
			public string FileName
			{
				get
				{
					// The value is empty until the user confirms with OK, because FileType stays
					// Unknown before then.
					if ( FileType != PixFileType.Unknown )
					{
						string fileExtension = ( "." + PixImageStorage.SupportedWriteFormats.FileTypes[FileType].FileExtension );
						// The buffer holds the wide characters written by the dialog.
						string file = Marshal.PtrToStringUni( m_Ofn.lpstrFile );
				        
						// The extension is added only if it is missing, and the check ignores
						// case. "scan" becomes "scan.tif", while "scan.TIF" is returned unchanged.
						if ( file.EndsWith( fileExtension, StringComparison.OrdinalIgnoreCase ) )
							return file;
						else
							return ( file + fileExtension );
					}
					return "";
				}
			}
		}
	}
}
