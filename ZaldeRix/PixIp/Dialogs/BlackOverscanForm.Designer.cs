using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZaldeRix.PixIp.Dialogs
{
	partial class BlackOverscanForm
	{
		private IContainer components = null;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.CheckBox checkProcessInvertedImages;
		private PreviewControl m_PreviewBlackOverscan;
		private System.Windows.Forms.Panel previewPanel;
		private System.Windows.Forms.GroupBox previewGroupBox;
		private CustomCoordinatesControl m_CustomCoordinate;
		private System.Windows.Forms.RadioButton radioModeClear;
		private System.Windows.Forms.RadioButton radioModeRemove;

		/// <summary>
		/// Releases the components of the form.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose( bool disposing )
		{
			if ( disposing && ( null != components ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( BlackOverscanForm ) );
			radioModeClear = new System.Windows.Forms.RadioButton();
			radioModeRemove = new System.Windows.Forms.RadioButton();
			checkProcessInvertedImages = new System.Windows.Forms.CheckBox();
			buttonOK = new System.Windows.Forms.Button();
			buttonCancel = new System.Windows.Forms.Button();
			previewPanel = new System.Windows.Forms.Panel();
			previewGroupBox = new System.Windows.Forms.GroupBox();
			m_CustomCoordinate = new CustomCoordinatesControl();
			m_PreviewBlackOverscan = new PreviewControl();
			System.Windows.Forms.GroupBox groupBox1 = new System.Windows.Forms.GroupBox();
			System.Windows.Forms.GroupBox groupBox3 = new System.Windows.Forms.GroupBox();
			System.Windows.Forms.GroupBox groupBox2 = new System.Windows.Forms.GroupBox();
			groupBox1.SuspendLayout();
			groupBox3.SuspendLayout();
			groupBox2.SuspendLayout();
			previewPanel.SuspendLayout();
			previewGroupBox.SuspendLayout();
			SuspendLayout();
			// 
			// groupBox1
			// 
			groupBox1.Controls.Add( groupBox3 );
			groupBox1.Controls.Add( groupBox2 );
			groupBox1.Controls.Add( checkProcessInvertedImages );
			resources.ApplyResources( groupBox1, "groupBox1" );
			groupBox1.Name = "groupBox1";
			groupBox1.TabStop = false;
			// 
			// groupBox3
			// 
			groupBox3.Controls.Add( radioModeClear );
			groupBox3.Controls.Add( radioModeRemove );
			resources.ApplyResources( groupBox3, "groupBox3" );
			groupBox3.Name = "groupBox3";
			groupBox3.TabStop = false;
			// 
			// radioModeClear
			// 
			resources.ApplyResources( radioModeClear, "radioModeClear" );
			radioModeClear.Name = "radioModeClear";
			radioModeClear.TabStop = true;
			radioModeClear.UseVisualStyleBackColor = true;
			radioModeClear.CheckedChanged += new EventHandler( RadioModeStateChanged );
			// 
			// radioModeRemove
			// 
			resources.ApplyResources( radioModeRemove, "radioModeRemove" );
			radioModeRemove.Name = "radioModeRemove";
			radioModeRemove.TabStop = true;
			radioModeRemove.UseVisualStyleBackColor = true;
			radioModeRemove.CheckedChanged += new EventHandler( RadioModeStateChanged );
			// 
			// groupBox2
			// 
			groupBox2.CausesValidation = false;
			groupBox2.Controls.Add( m_CustomCoordinate );
			groupBox2.Cursor = Cursors.Default;
			resources.ApplyResources( groupBox2, "groupBox2" );
			groupBox2.Name = "groupBox2";
			groupBox2.TabStop = false;
			// 
			// checkProcessInvertedImages
			// 
			resources.ApplyResources( checkProcessInvertedImages, "checkProcessInvertedImages" );
			checkProcessInvertedImages.Name = "checkProcessInvertedImages";
			checkProcessInvertedImages.UseVisualStyleBackColor = true;
			checkProcessInvertedImages.CheckedChanged += new EventHandler( checkProcessInvertedImages_CheckedChanged );
			// 
			// buttonOK
			// 
			resources.ApplyResources( buttonOK, "buttonOK" );
			buttonOK.Name = "buttonOK";
			buttonOK.UseVisualStyleBackColor = true;
			buttonOK.Click += new EventHandler( buttonOK_Click );
			// 
			// buttonCancel
			// 
			resources.ApplyResources( buttonCancel, "buttonCancel" );
			buttonCancel.CausesValidation = false;
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonCancel.Name = "buttonCancel";
			buttonCancel.UseVisualStyleBackColor = true;
			buttonCancel.Click += new EventHandler( buttonCancel_Click );
			// 
			// previewPanel
			// 
			resources.ApplyResources( previewPanel, "previewPanel" );
			previewPanel.Controls.Add( previewGroupBox );
			previewPanel.MinimumSize = new System.Drawing.Size( 271, 383 );
			previewPanel.Name = "previewPanel";
			// 
			// previewGroupBox
			// 
			resources.ApplyResources( previewGroupBox, "previewGroupBox" );
			previewGroupBox.Controls.Add( m_PreviewBlackOverscan );
			previewGroupBox.Name = "previewGroupBox";
			previewGroupBox.TabStop = false;
			// 
			// m_CustomCoordinate
			// 
			m_CustomCoordinate.Distance1MinimumValueState = UpDownMinimumValueState.NegativeNotAllowed;
			m_CustomCoordinate.Distance2MinimumValueState = UpDownMinimumValueState.NegativeNotAllowed;
			m_CustomCoordinate.Distance3MinimumValueState = UpDownMinimumValueState.NegativeNotAllowed;
			m_CustomCoordinate.Distance4MinimumValueState = UpDownMinimumValueState.NegativeNotAllowed;
			m_CustomCoordinate.EnableDistance1 = true;
			m_CustomCoordinate.EnableDistance2 = true;
			m_CustomCoordinate.EnableDistance3 = true;
			m_CustomCoordinate.EnableDistance4 = true;
			m_CustomCoordinate.ExpandedForm = true;
			resources.ApplyResources( m_CustomCoordinate, "m_CustomCoordinate" );
			m_CustomCoordinate.Name = "m_CustomCoordinate";
			m_CustomCoordinate.XResolution = 0D;
			// 
			// m_PreviewBlackOverscan
			// 
			resources.ApplyResources( m_PreviewBlackOverscan, "m_PreviewBlackOverscan" );
			m_PreviewBlackOverscan.ApplyFilterChanging = true;
			m_PreviewBlackOverscan.BackColor = SystemColors.Control;
			m_PreviewBlackOverscan.Image = null;
			m_PreviewBlackOverscan.Name = "m_PreviewBlackOverscan";
			m_PreviewBlackOverscan.RegionSupport = false;
			// 
			// BlackOverscanForm
			// 
			AcceptButton = buttonOK;
			resources.ApplyResources( this, "$this" );
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add( groupBox1 );
			Controls.Add( buttonCancel );
			Controls.Add( buttonOK );
			Controls.Add( previewPanel );
			KeyPreview = true;
			MinimizeBox = false;
			Name = "BlackOverscanForm";
			ShowInTaskbar = false;
			Shown += new EventHandler( BlackOverscanForm_Shown );
			KeyDown += new KeyEventHandler( BlackOverscanForm_KeyDown );
			groupBox1.ResumeLayout( false );
			groupBox1.PerformLayout();
			groupBox3.ResumeLayout( false );
			groupBox3.PerformLayout();
			groupBox2.ResumeLayout( false );
			previewPanel.ResumeLayout( false );
			previewGroupBox.ResumeLayout( false );
			ResumeLayout( false );
		}
	}
}
