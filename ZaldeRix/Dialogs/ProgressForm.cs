using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using ZaldeRix.PixScan;

namespace ZaldeRix.Dialogs
{
	/// <summary>
	/// Gathers the list of scanners with ScanDriversManager.Refresh while it shows the progress of
	/// the refresh, and closes itself when the list is complete.
	/// </summary>
	internal class ProgressForm : Form
	{
		private readonly ScannerType m_ScannerType;
		private ReadOnlyCollection<ScannerInfo> m_ScannerInfos;
		private Exception m_Error;

		private Label m_LabelDriver;
		private ProgressBar m_ProgressBar;

		public ProgressForm( ScannerType scannerType )
		{
			m_ScannerType = scannerType;
			InitializeComponent();
			PixDialogLocalizer.LocalizeForm( this );
		}

		/// <summary>
		/// The scanners of the requested type, once the form has closed. An error of the refresh
		/// is thrown here.
		/// </summary>
		public ReadOnlyCollection<ScannerInfo> ScannerInfos
		{
			get
			{
				if ( m_Error != null )
					throw m_Error;
				return m_ScannerInfos;
			}
		}

		protected override void OnShown( EventArgs e )
		{
			base.OnShown( e );
			// The refresh runs on this thread, so the form is painted before it starts.
			Refresh();

			try
			{
				ScanDriversManager.RefreshProgressChanged += ScanDriversManager_RefreshProgressChanged;
				try
				{
					ScanDriversManager.Refresh( m_ScannerType );
					m_ScannerInfos = m_ScannerType == ScannerType.ConnectedScanners ? ScanDriversManager.ConnectedScanners : ScanDriversManager.AvailableScanners;
				}
				finally
				{
					ScanDriversManager.RefreshProgressChanged -= ScanDriversManager_RefreshProgressChanged;
				}
			}
			catch ( Exception error )
			{
				m_Error = error;
			}
			DialogResult = DialogResult.OK;
		}

		private void ScanDriversManager_RefreshProgressChanged( object sender, RefreshProgressChangedEventArgs e )
		{
			m_LabelDriver.Text = e.DriverPath;
			m_ProgressBar.Value = Math.Max( m_ProgressBar.Minimum, Math.Min( m_ProgressBar.Maximum, e.ProgressPercentage ) );
			Update();
		}

		private void InitializeComponent()
		{
			this.m_LabelDriver = new Label();
			this.m_ProgressBar = new ProgressBar();
			this.SuspendLayout();
			// 
			// m_LabelDriver
			// 
			this.m_LabelDriver.AutoEllipsis = true;
			this.m_LabelDriver.Location = new Point( 12, 12 );
			this.m_LabelDriver.Name = "m_LabelDriver";
			this.m_LabelDriver.Size = new Size( 344, 17 );
			this.m_LabelDriver.TabIndex = 0;
			this.m_LabelDriver.Text = "Searching for scanners...";
			// 
			// m_ProgressBar
			// 
			this.m_ProgressBar.Location = new Point( 12, 36 );
			this.m_ProgressBar.Name = "m_ProgressBar";
			this.m_ProgressBar.Size = new Size( 344, 20 );
			this.m_ProgressBar.TabIndex = 1;
			// 
			// ProgressForm
			// 
			this.AutoScaleDimensions = new SizeF( 6F, 13F );
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size( 368, 68 );
			this.ControlBox = false;
			this.Controls.Add( this.m_LabelDriver );
			this.Controls.Add( this.m_ProgressBar );
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Name = "ProgressForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Scanner Selection";
			this.ResumeLayout( false );
		}
	}
}
