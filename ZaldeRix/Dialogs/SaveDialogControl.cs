/*
 * Hosts the extra color-format and compression combo boxes inside a native Save dialog, driven by
 * messages routed to Filter. Before the dialog opens, the owner fills the filter-position map
 * through FileTypeValueAdd, with 0-based keys. WM_INITDIALOG clears the results, keeps the dialog
 * handle, sizes the combos and selects the first filter. Each file-type change rebuilds the color
 * formats, and each color-format change rebuilds the compressions, so the combos always belong to
 * the current type. CDN_OK copies the current choices into the result fields read through the
 * public properties, and WM_DESTROY empties the map, so it must be refilled before every showing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using ZaldeRix.PixScan;
using ZaldeRix.PixImaging;


namespace ZaldeRix.Dialogs
{
	/// <summary>
	/// SaveDialogControl indicates a control which will be used by save dialog
	/// </summary>
	/// 
	internal class SaveDialogControl : UserControl, IWindowProcFilter
	{
		/// <summary>
		/// Window message and common-dialog notification codes, plus IDs of controls in the native
		/// dialog that are looked up with GetDlgItem.
		/// </summary>
		private const int WM_DESTROY = 0x0002;
		private const int WM_NOTIFY = 0x004E;
		private const int WM_INITDIALOG = 0x0110;
		private const uint CDN_TYPECHANGE = 0xFFFFFDA1;
		private const uint CDN_OK = 0xFFFFFDA2;
		private const uint CDM_GETFILEPATH = 0x0465;
		private const int stc3 = 0x0442;
		private const int cmb1 = 0x0470;
		private const int cmb13 = 0x047C;

		public SaveDialogControl()
		{
			InitializeComponent();
			m_LabelColorFormat.Text = PixDialogLocalizer.LocalizeText(Resources.SColorFormat);
			m_LabelCompression.Text = PixDialogLocalizer.LocalizeText(Resources.SCompression);
		}
		private Rectangle GetWindowRect( IntPtr IdControl )
		{
			RECT rect = new RECT();
			NativeMethods.GetWindowRect( IdControl, ref rect );
			return new Rectangle( rect.left, rect.top, rect.right - rect.left, rect.bottom - rect.top );
		}


		private Rectangle GetClientRect( IntPtr IdControl )
		{
			RECT rect = new RECT();
			NativeMethods.GetClientRect( IdControl, ref rect );
			return new Rectangle( rect.left, rect.top, rect.right - rect.left, rect.bottom - rect.top );
		}
		/// <summary>
		/// Only WM_NOTIFY, WM_INITDIALOG and WM_DESTROY are handled. Zero is returned for every
		/// message.
		/// </summary>
		public IntPtr Filter( IntPtr hWnd, ushort msg, IntPtr wParam, IntPtr lParam )
		{
			switch( msg )
			{
				case WM_NOTIFY:

					// For WM_NOTIFY the lParam points to an OFNOTIFY whose header code tells which
					// notification arrived.
					OfNotify ofnotify = (OfNotify) Marshal.PtrToStructure( lParam, typeof(OfNotify) );
				
					switch (ofnotify.hdr.code)
					{
						case CDN_TYPECHANGE:
					
							// nFilterIndex is 1-based, and ComboFileType_SelectedIndex subtracts 1
							// to reach the 0-based map keys.
							OpenFileName ofn = (OpenFileName)Marshal.PtrToStructure(ofnotify.ipOfn, typeof(OpenFileName));
							this.ComboFileType_SelectedIndex( ofn.nFilterIndex );
							break;

						case CDN_OK:
							SetParamrters();
							break;
					}

					break;


				case WM_INITDIALOG:
				
					ControlReset();
					// The parent of hWnd is the handle used for the GetDlgItem lookups here and by
					// FileName.
					m_Handle = NativeMethods.GetParent( hWnd );

					// Size of the file name box
					IntPtr IdControl = NativeMethods.GetDlgItem( m_Handle, cmb13 );
					System.Drawing.Rectangle rectDefBtn = this.GetClientRect( IdControl );
					int myWidth = rectDefBtn.Width;
					int myHeight = rectDefBtn.Height;

					// Place and size the labels and combo boxes
					System.Drawing.Rectangle rect0 = this.GetWindowRect( NativeMethods.GetDlgItem( m_Handle, cmb1 ) );
					System.Drawing.Rectangle rect1 = this.GetWindowRect( NativeMethods.GetDlgItem( m_Handle, stc3 ) );

					// X is the on-screen gap between the two native controls plus 2 plus a quarter
					// of the file-name box width. For example, a gap of 100 and a width of 200
					// give X = 152 and a width of 150. SetControl keeps each control's own Y.
					SetControl( this.m_ComboCompression, new Point( rect0.Left - rect1.Left + 2 + myWidth / 4, 0 ), myWidth * 3 / 4, myHeight );
					SetControl( this.m_LabelCompression, new Point( 0, 0 ), this.m_LabelCompression.Size.Width, this.m_LabelCompression.Size.Height );

					SetControl( this.m_ComboColorFormat, new Point( rect0.Left-rect1.Left + 2 + myWidth/4, 0 ), myWidth*3/4, myHeight );
					SetControl( this.m_LabelColorFormat, new Point(0 , 0 ), this.m_LabelColorFormat.Size.Width, this.m_LabelColorFormat.Size.Height );

					// Fills the combos for the first filter before any type change arrives. This
					// needs map key 0 to exist.
					ComboFileType_SelectedIndex( 1 );
					break;


				case WM_DESTROY:
					// The map is emptied here, so reopening the dialog needs fresh
					// FileTypeValueAdd calls.
					m_FileTypeValue.Clear( );

					break;

			}
			return IntPtr.Zero;
		}
		private void SetControl( Control control, Point pt, int wight, int heigth )
		{
			control.Location = new Point( pt.X, control.Location.Y );
			control.Width = wight;
			control.Height = heigth;
		}
		private void ComboCompression_SelectedIndexChanged(object sender, EventArgs e)
		{
			CompressionValue value = m_ComboCompression.SelectedItem as CompressionValue;
			if ( value != null )
				m_CurrentCompression = value.Compression;

		}

		private void ComboColorFormat_SelectedIndexChanged(object sender, EventArgs e)
		{
			ColorFormatValue value = m_ComboColorFormat.SelectedItem as ColorFormatValue;

			if ( value != null )
			{
				// Compressions depend on both the file type of the current filter and the chosen
				// color format.
				m_ComboCompression.Items.Clear( );
				
				m_CurrentColorFormat = value.ColorFormat;
				foreach ( var item in PixImageStorage.SupportedWriteFormats.GetCompressions( m_FileTypeValue[m_FilterIndex - 1], 
					m_CurrentColorFormat ) )
				{
					m_ComboCompression.Items.Add( new CompressionValue( item.Value.ToString( ), item.Key ) );
				}
				// Setting the index raises ComboCompression_SelectedIndexChanged, which updates
				// m_CurrentCompression. At least one compression must be listed.
				m_ComboCompression.SelectedIndex = 0; //Defualt the first one is uncompress
			}
		}
		public void FileTypeValueAdd( int index, PixFileType fileType )
		{
			m_FileTypeValue.Add( index, fileType );
		}
		private void ComboFileType_SelectedIndex( int SelectedIndex )
		{
			m_FilterIndex = SelectedIndex;
			// Throws KeyNotFoundException if no entry was added for this filter position.
			m_CurrentFileType = m_FileTypeValue[ SelectedIndex - 1];
			ColorFormats colorFormats = PixImageStorage.SupportedWriteFormats.GetColorFormats( m_CurrentFileType );
			this.m_ComboColorFormat.Items.Clear();
			foreach (var item in colorFormats)
			{
				m_ComboColorFormat.Items.Add( new  ColorFormatValue( item.Value.ToString( ), item.Key ) );
			}
			// Raises ComboColorFormat_SelectedIndexChanged, which in turn rebuilds the compression
			// list.
			m_ComboColorFormat.SelectedIndex = 0;

		}
		private void ControlReset()
		{
			// Until CDN_OK arrives, FileType reads Unknown, and PixSaveDialog.FileName then
			// returns an empty string.
			m_FileType = PixFileType.Unknown;
			m_Compression = PixCompression.Uncompressed;
			m_ColorFormat = new ColorFormat( );

		}
		private void SetParamrters()
		{
			// Results are latched only on OK, so a cancelled dialog keeps the values set by
			// ControlReset.
			m_FileType = m_CurrentFileType;
			m_ColorFormat = m_CurrentColorFormat;
			m_Compression = m_CurrentCompression;
		}


		#region Class ColorFormatValue
		/// <summary>
		/// Combo item that shows its title through ToString and carries the color format it stands
		/// for.
		/// </summary>
		private class ColorFormatValue
		{
			public ColorFormatValue( string title, ColorFormat colorFormat )
			{
				m_Title = title;
				m_ColorFormat = colorFormat;
			}

			public override string ToString()
			{
				return m_Title;
			}

			public ColorFormat ColorFormat
			{
				get{ return m_ColorFormat; }
			}
			

			private string m_Title;
			private ColorFormat m_ColorFormat;
		}
		#endregion

		#region Class CompressionValue
		/// <summary>
		/// Combo item that shows its title through ToString and carries the compression it stands
		/// for.
		/// </summary>
		private class CompressionValue
		{
			public CompressionValue( string title, PixCompression compression)
			{
				m_Title = title;
				m_Compression = compression;
			}

			public override string ToString()
			{
				return m_Title;
			}

			public PixCompression Compression
			{
				get{ return m_Compression; }
			}


			private string m_Title;
			private PixCompression m_Compression;
		}
		#endregion

		#region Properties
		public PixFileType FileType
		{
			get{ return m_FileType; }
		}

		public ColorFormat ColorFormat
		{
			get{ return m_ColorFormat; }
		}

		public PixCompression Compression
		{
			get{ return m_Compression; }
		}

		public string FileName
		{
			get 
			{
				// The 260-character capacity is also passed as wParam to CDM_GETFILEPATH, which
				// limits how much path the dialog writes.
				System.Text.StringBuilder fn = new System.Text.StringBuilder( 260 );
				NativeMethods.SendMessage( m_Handle, CDM_GETFILEPATH, 260, fn );
				return fn.ToString(); 
			}
		}

		#endregion
		#region Windows form control
		protected override void Dispose( bool disposing )
		{
			if ( disposing && components != null )
				components.Dispose();

			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.m_LabelColorFormat = new System.Windows.Forms.Label();
			this.m_ComboColorFormat = new System.Windows.Forms.ComboBox();
			this.m_LabelCompression = new System.Windows.Forms.Label();
			this.m_ComboCompression = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// m_LabelColorFormat
			// 
			this.m_LabelColorFormat.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
			this.m_LabelColorFormat.AutoSize = true;
			this.m_LabelColorFormat.Location = new System.Drawing.Point(0, 0);
			this.m_LabelColorFormat.Name = "m_LabelColorFormat";
			this.m_LabelColorFormat.Size = new System.Drawing.Size(69, 13);
			this.m_LabelColorFormat.TabIndex = 0;
			this.m_LabelColorFormat.Text = "Color Format:";
			this.m_LabelColorFormat.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// m_ComboColorFormat
			// 
			this.m_ComboColorFormat.AllowDrop = true;
			this.m_ComboColorFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_ComboColorFormat.FormattingEnabled = true;
			this.m_ComboColorFormat.Location = new System.Drawing.Point(124, 0);
			this.m_ComboColorFormat.Name = "m_ComboColorFormat";
			this.m_ComboColorFormat.Size = new System.Drawing.Size(223, 21);
			this.m_ComboColorFormat.TabIndex = 1;
			this.m_ComboColorFormat.SelectedIndexChanged += new System.EventHandler(this.ComboColorFormat_SelectedIndexChanged);
			// 
			// m_LabelCompression
			// 
			this.m_LabelCompression.AutoSize = true;
			this.m_LabelCompression.Location = new System.Drawing.Point(0, 27);
			this.m_LabelCompression.Name = "m_LabelCompression";
			this.m_LabelCompression.Size = new System.Drawing.Size(70, 13);
			this.m_LabelCompression.TabIndex = 2;
			this.m_LabelCompression.Text = "Compression:";
			this.m_LabelCompression.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// m_ComboCompression
			// 
			this.m_ComboCompression.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_ComboCompression.FormattingEnabled = true;
			this.m_ComboCompression.Location = new System.Drawing.Point(124, 27);
			this.m_ComboCompression.Name = "m_ComboCompression";
			this.m_ComboCompression.Size = new System.Drawing.Size(223, 21);
			this.m_ComboCompression.TabIndex = 3;
			this.m_ComboCompression.SelectedIndexChanged += new System.EventHandler(this.ComboCompression_SelectedIndexChanged);
			// 
			// SaveDialogControl
			// 
			this.Controls.Add(this.m_LabelColorFormat);
			this.Controls.Add(this.m_ComboColorFormat);
			this.Controls.Add(this.m_LabelCompression);
			this.Controls.Add(this.m_ComboCompression);
			this.Name = "SaveDialogControl";
			this.Size = new System.Drawing.Size(386, 59);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion


		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label m_LabelColorFormat;
		private System.Windows.Forms.ComboBox m_ComboColorFormat;
		private System.Windows.Forms.Label m_LabelCompression;
		private System.Windows.Forms.ComboBox m_ComboCompression;

		/// <summary>
		/// Maps each 0-based filter position to its file type, filled before showing and cleared on
		/// WM_DESTROY.
		/// </summary>
		private Dictionary<int, PixFileType> m_FileTypeValue = new Dictionary<int, PixFileType>( );
		private PixFileType m_CurrentFileType;
		private ColorFormat m_CurrentColorFormat;
		private PixCompression m_CurrentCompression;

		private IntPtr m_Handle = IntPtr.Zero;
		private PixFileType m_FileType;
		private ColorFormat m_ColorFormat;
		private PixCompression m_Compression;
		/// <summary>
		/// 1-based filter position of the current file type, used with minus 1 to index
		/// m_FileTypeValue.
		/// </summary>
		private int m_FilterIndex = 1;

	}

}
