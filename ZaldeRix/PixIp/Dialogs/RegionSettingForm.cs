/*
 * Shows a dialog for editing a pixel rectangle (top, left, height, width) through a four-field
 * coordinate control. The constructor clamps a negative origin to zero and loads the rectangle
 * into the control. Each edit enables Apply. Apply, and OK, which runs Apply first, converts the
 * fields back to pixels with the X resolution and warns if the rectangle extends past the image.
 * It then passes the rectangle and the checkbox state to the supplied callback. Cancel and Escape
 * unhook the edit handler and close with Cancel.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using ZaldeRix;
using ZaldeRix.PixIp;
using ZaldeRix.PixScan;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixIp.Dialogs
{
	class RegionSettingForm : System.Windows.Forms.Form
	{

		System.Drawing.Rectangle m_CurrentRect;
		readonly double m_XResolution;
        readonly int m_ImageWidth;
        readonly int m_ImageHeight;
		
		/// <summary>
		/// Invoked on every Apply or OK without a null check, so callers must supply it.
		/// </summary>
		readonly RegionApplied m_RegionAppliedDelegate = null;

		private System.ComponentModel.IContainer components;
		#region Form Members
		private System.Windows.Forms.GroupBox regionGroupBox;
		private CustomCoordinatesControl m_CustomCoordinate;
		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonApply;
		private System.Windows.Forms.CheckBox useRegionOfInterestCheckBox;
		#endregion

		public RegionSettingForm(System.Drawing.Rectangle initRect, double xResolution, int width, int height, RegionApplied regionAppliedDelegate)
		{
			InitializeComponent();
			m_RegionAppliedDelegate = regionAppliedDelegate;
			// The name order sets the field order: Distance1 is top, Distance2 left, Distance3
			// height and Distance4 width, which SetCoordinates and SetRegion follow.
			m_CustomCoordinate.SetCoordinateNames(
				new Collection<string>(
           		(new string[] {
								Properties.Resources.CoordinateTop,
								Properties.Resources.CoordinateLeft,
								Properties.Resources.Height,
								Properties.Resources.Width} )));
			m_CurrentRect = initRect;
			m_XResolution = xResolution;
			m_ImageWidth = width;
			m_ImageHeight = height;

			// Only the origin is clamped; width and height are kept as given, so a rectangle at X
			// = -5 keeps its width and shifts right.
			if(m_CurrentRect.Y < 0)
				m_CurrentRect.Y = 0;
			if(m_CurrentRect.X < 0)
				m_CurrentRect.X = 0;

			m_CustomCoordinate.XResolution = xResolution;
			m_CustomCoordinate.SetCoordinates(
				new PixIpDistance(m_CurrentRect.Y, PixIpDistanceUnit.Pixels),
				new PixIpDistance(m_CurrentRect.X, PixIpDistanceUnit.Pixels),
				new PixIpDistance(m_CurrentRect.Height, PixIpDistanceUnit.Pixels),
				new PixIpDistance(m_CurrentRect.Width, PixIpDistanceUnit.Pixels));
		}

        public System.Drawing.Rectangle GetCurrentRect
		{
			get
			{
				return m_CurrentRect;
			}
		}

		private void buttonOk_Click(object sender, System.EventArgs e)
		{
			// Applying first means OK always sends the current fields to the callback, even when
			// Apply was disabled.
			this.buttonApply_Click(sender, e);
			this.DialogResult = DialogResult.OK;
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			m_CustomCoordinate.CoordinatesChanged -= new System.EventHandler(CoordinatesChanged);

			this.DialogResult = DialogResult.Cancel;
		}

		private void RegionSettingForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == Keys.Escape)
				buttonCancel_Click(sender, e);
		}

		private void buttonApply_Click(object sender, System.EventArgs e)
		{
			this.SetRegion();

			// Apply stays disabled until CoordinatesChanged fires again.
			buttonApply.Enabled = false;
			m_RegionAppliedDelegate(this.GetCurrentRect, useRegionOfInterestCheckBox.Checked);
		}

		private void SetRegion()
		{
			// The int cast truncates fractional pixels, so 12.7 becomes 12.
			m_CurrentRect.Y = (int)m_CustomCoordinate.Distance1.ToPixels((Rational)m_XResolution);
			m_CurrentRect.X = (int)m_CustomCoordinate.Distance2.ToPixels((Rational)m_XResolution);
			m_CurrentRect.Height = (int)m_CustomCoordinate.Distance3.ToPixels((Rational)m_XResolution);
			m_CurrentRect.Width = (int)m_CustomCoordinate.Distance4.ToPixels((Rational)m_XResolution);

            // For example, Y = 100 and Height = 450 on a 500-pixel-high image gives 550 > 500 and
            // shows the warning. The rectangle is still kept and passed to the callback.
            if (m_CurrentRect.Y + m_CurrentRect.Height > m_ImageHeight || m_CurrentRect.X + m_CurrentRect.Width > m_ImageWidth)
            {
                MessageBox.Show(Properties.Resources.RegionOutOfImageException, this.Text,
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
		}

		private void useRegionOfInterestCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			// Unchecking only disables the fields; Apply is still enabled so the unchecked state
			// can be sent.
			regionGroupBox.Enabled = useRegionOfInterestCheckBox.Checked;
			this.CoordinatesChanged(sender, e);
		}

		private void RegionSettingForm_Load(object sender, System.EventArgs e)
		{
			m_CustomCoordinate.Text = Text;

			// Subscribing here, after the constructor has filled the fields, and then disabling
			// Apply leaves Apply off until the user edits something.
			m_CustomCoordinate.CoordinatesChanged += 
				new EventHandler(CoordinatesChanged);
			buttonApply.Enabled = false;

		}

		private void CoordinatesChanged(object sender , System.EventArgs e)
		{
			buttonApply.Enabled = true;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Dialogs.RegionSettingForm));
            this.regionGroupBox = new System.Windows.Forms.GroupBox();
            this.m_CustomCoordinate = new ZaldeRix.PixIp.Dialogs.CustomCoordinatesControl();
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonApply = new System.Windows.Forms.Button();
            this.useRegionOfInterestCheckBox = new System.Windows.Forms.CheckBox();
            this.regionGroupBox.SuspendLayout();
            this.SuspendLayout();
            this.regionGroupBox.AccessibleDescription = null;
            this.regionGroupBox.AccessibleName = null;
            resources.ApplyResources(this.regionGroupBox, "regionGroupBox");
            this.regionGroupBox.BackgroundImage = null;
            this.regionGroupBox.Controls.Add(this.m_CustomCoordinate);
            this.regionGroupBox.Font = null;
            this.regionGroupBox.Name = "regionGroupBox";
            this.regionGroupBox.TabStop = false;
            this.m_CustomCoordinate.AccessibleDescription = null;
            this.m_CustomCoordinate.AccessibleName = null;
            resources.ApplyResources(this.m_CustomCoordinate, "m_CustomCoordinate");
            this.m_CustomCoordinate.BackgroundImage = null;
            this.m_CustomCoordinate.Distance1MinimumValueState = ZaldeRix.PixIp.Dialogs.UpDownMinimumValueState.NegativeNotAllowed;
            this.m_CustomCoordinate.Distance2MinimumValueState = ZaldeRix.PixIp.Dialogs.UpDownMinimumValueState.NegativeNotAllowed;
            this.m_CustomCoordinate.Distance3MinimumValueState = ZaldeRix.PixIp.Dialogs.UpDownMinimumValueState.NegativeNotAllowed;
            this.m_CustomCoordinate.Distance4MinimumValueState = ZaldeRix.PixIp.Dialogs.UpDownMinimumValueState.NegativeNotAllowed;
            this.m_CustomCoordinate.EnableDistance1 = true;
            this.m_CustomCoordinate.EnableDistance2 = true;
            this.m_CustomCoordinate.EnableDistance3 = true;
            this.m_CustomCoordinate.EnableDistance4 = true;
            this.m_CustomCoordinate.ExpandedForm = true;
            this.m_CustomCoordinate.Font = null;
            this.m_CustomCoordinate.Name = "m_CustomCoordinate";
            this.m_CustomCoordinate.XResolution = 0;
            this.buttonOk.AccessibleDescription = null;
            this.buttonOk.AccessibleName = null;
            resources.ApplyResources(this.buttonOk, "buttonOk");
            this.buttonOk.BackgroundImage = null;
            this.buttonOk.Font = null;
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            this.buttonCancel.AccessibleDescription = null;
            this.buttonCancel.AccessibleName = null;
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.BackgroundImage = null;
            this.buttonCancel.CausesValidation = false;
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Font = null;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            this.buttonApply.AccessibleDescription = null;
            this.buttonApply.AccessibleName = null;
            resources.ApplyResources(this.buttonApply, "buttonApply");
            this.buttonApply.BackgroundImage = null;
            this.buttonApply.Font = null;
            this.buttonApply.Name = "buttonApply";
            this.buttonApply.UseVisualStyleBackColor = true;
            this.buttonApply.Click += new System.EventHandler(this.buttonApply_Click);
            this.useRegionOfInterestCheckBox.AccessibleDescription = null;
            this.useRegionOfInterestCheckBox.AccessibleName = null;
            resources.ApplyResources(this.useRegionOfInterestCheckBox, "useRegionOfInterestCheckBox");
            this.useRegionOfInterestCheckBox.BackgroundImage = null;
            this.useRegionOfInterestCheckBox.Checked = true;
            this.useRegionOfInterestCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.useRegionOfInterestCheckBox.Font = null;
            this.useRegionOfInterestCheckBox.Name = "useRegionOfInterestCheckBox";
            this.useRegionOfInterestCheckBox.UseVisualStyleBackColor = true;
            this.useRegionOfInterestCheckBox.CheckedChanged += new System.EventHandler(this.useRegionOfInterestCheckBox_CheckedChanged);
            this.AcceptButton = this.buttonOk;
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.useRegionOfInterestCheckBox);
            this.Controls.Add(this.buttonApply);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.regionGroupBox);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = null;
            this.KeyPreview = true;
            this.Name = "RegionSettingForm";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.RegionSettingForm_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.RegionSettingForm_KeyDown);
            this.regionGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion
    }
}
