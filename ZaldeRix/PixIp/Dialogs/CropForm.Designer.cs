namespace ZaldeRix.PixIp.Dialogs
{
    partial class CropForm
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CropForm));
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.ImageMarginGroupBox = new System.Windows.Forms.GroupBox();
            this.checkSymmetry = new System.Windows.Forms.CheckBox();
            this.m_CustomCoordinate = new ZaldeRix.PixIp.Dialogs.CustomCoordinatesControl();
            this.previewPanel = new System.Windows.Forms.Panel();
            this.previewGroupBox = new System.Windows.Forms.GroupBox();
            this.m_PreviewCrop = new ZaldeRix.PixIp.Dialogs.PreviewControl();
            this.cropSettingsGroupBox = new System.Windows.Forms.GroupBox();
            this.fixedModeGroupBox = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.m_FixedCoordinate = new ZaldeRix.PixIp.Dialogs.CustomCoordinatesControl();
            this.comboHorzAlignment = new System.Windows.Forms.ComboBox();
            this.comboVertAlignment = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.comboMode = new System.Windows.Forms.ComboBox();
            this.ImageMarginGroupBox.SuspendLayout();
            this.previewPanel.SuspendLayout();
            this.previewGroupBox.SuspendLayout();
            this.cropSettingsGroupBox.SuspendLayout();
            this.fixedModeGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.CausesValidation = false;
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // ImageMarginGroupBox
            // 
            this.ImageMarginGroupBox.Controls.Add(this.checkSymmetry);
            this.ImageMarginGroupBox.Controls.Add(this.m_CustomCoordinate);
            resources.ApplyResources(this.ImageMarginGroupBox, "ImageMarginGroupBox");
            this.ImageMarginGroupBox.Name = "ImageMarginGroupBox";
            this.ImageMarginGroupBox.TabStop = false;
            // 
            // checkSymmetry
            // 
            resources.ApplyResources(this.checkSymmetry, "checkSymmetry");
            this.checkSymmetry.Name = "checkSymmetry";
            this.checkSymmetry.UseVisualStyleBackColor = true;
            this.checkSymmetry.CheckedChanged += new System.EventHandler(this.checkSymmetry_CheckedChanged);
            // 
            // m_CustomCoordinate
            // 
            this.m_CustomCoordinate.Distance1MinimumValueState = ZaldeRix.PixIp.Dialogs.UpDownMinimumValueState.NegativeNotAllowed;
            this.m_CustomCoordinate.Distance2MinimumValueState = ZaldeRix.PixIp.Dialogs.UpDownMinimumValueState.NegativeNotAllowed;
            this.m_CustomCoordinate.Distance3MinimumValueState = ZaldeRix.PixIp.Dialogs.UpDownMinimumValueState.NegativeNotAllowed;
            this.m_CustomCoordinate.Distance4MinimumValueState = ZaldeRix.PixIp.Dialogs.UpDownMinimumValueState.NegativeNotAllowed;
            this.m_CustomCoordinate.EnableDistance1 = true;
            this.m_CustomCoordinate.EnableDistance2 = true;
            this.m_CustomCoordinate.EnableDistance3 = true;
            this.m_CustomCoordinate.EnableDistance4 = true;
            this.m_CustomCoordinate.ExpandedForm = true;
            resources.ApplyResources(this.m_CustomCoordinate, "m_CustomCoordinate");
            this.m_CustomCoordinate.Name = "m_CustomCoordinate";
            this.m_CustomCoordinate.XResolution = 0;
            // 
            // previewPanel
            // 
            resources.ApplyResources(this.previewPanel, "previewPanel");
            this.previewPanel.Controls.Add(this.previewGroupBox);
            this.previewPanel.MinimumSize = new System.Drawing.Size(276, 401);
            this.previewPanel.Name = "previewPanel";
            // 
            // previewGroupBox
            // 
            resources.ApplyResources(this.previewGroupBox, "previewGroupBox");
            this.previewGroupBox.Controls.Add(this.m_PreviewCrop);
            this.previewGroupBox.MinimumSize = new System.Drawing.Size(262, 394);
            this.previewGroupBox.Name = "previewGroupBox";
            this.previewGroupBox.TabStop = false;
            // 
            // m_PreviewCrop
            // 
            resources.ApplyResources(this.m_PreviewCrop, "m_PreviewCrop");
            this.m_PreviewCrop.ApplyFilterChanging = true;
            this.m_PreviewCrop.BackColor = System.Drawing.SystemColors.Control;
            this.m_PreviewCrop.Image = null;
            this.m_PreviewCrop.Name = "m_PreviewCrop";
            this.m_PreviewCrop.RegionSupport = false;
            // 
            // cropSettingsGroupBox
            // 
            this.cropSettingsGroupBox.Controls.Add(this.ImageMarginGroupBox);
            this.cropSettingsGroupBox.Controls.Add(this.fixedModeGroupBox);
            this.cropSettingsGroupBox.Controls.Add(this.label1);
            this.cropSettingsGroupBox.Controls.Add(this.comboMode);
            resources.ApplyResources(this.cropSettingsGroupBox, "cropSettingsGroupBox");
            this.cropSettingsGroupBox.Name = "cropSettingsGroupBox";
            this.cropSettingsGroupBox.TabStop = false;
            // 
            // fixedModeGroupBox
            // 
            this.fixedModeGroupBox.Controls.Add(this.label3);
            this.fixedModeGroupBox.Controls.Add(this.label2);
            this.fixedModeGroupBox.Controls.Add(this.m_FixedCoordinate);
            this.fixedModeGroupBox.Controls.Add(this.comboHorzAlignment);
            this.fixedModeGroupBox.Controls.Add(this.comboVertAlignment);
            resources.ApplyResources(this.fixedModeGroupBox, "fixedModeGroupBox");
            this.fixedModeGroupBox.Name = "fixedModeGroupBox";
            this.fixedModeGroupBox.TabStop = false;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // m_FixedCoordinate
            // 
            this.m_FixedCoordinate.Distance1MinimumValueState = ZaldeRix.PixIp.Dialogs.UpDownMinimumValueState.NegativeNotAllowed;
            this.m_FixedCoordinate.Distance2MinimumValueState = ZaldeRix.PixIp.Dialogs.UpDownMinimumValueState.NegativeNotAllowed;
            this.m_FixedCoordinate.Distance3MinimumValueState = ZaldeRix.PixIp.Dialogs.UpDownMinimumValueState.NegativeNotAllowed;
            this.m_FixedCoordinate.Distance4MinimumValueState = ZaldeRix.PixIp.Dialogs.UpDownMinimumValueState.NegativeNotAllowed;
            this.m_FixedCoordinate.EnableDistance1 = true;
            this.m_FixedCoordinate.EnableDistance2 = true;
            this.m_FixedCoordinate.EnableDistance3 = false;
            this.m_FixedCoordinate.EnableDistance4 = false;
            this.m_FixedCoordinate.ExpandedForm = false;
            resources.ApplyResources(this.m_FixedCoordinate, "m_FixedCoordinate");
            this.m_FixedCoordinate.Name = "m_FixedCoordinate";
            this.m_FixedCoordinate.XResolution = 0;
            // 
            // comboHorzAlignment
            // 
            this.comboHorzAlignment.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboHorzAlignment.FormattingEnabled = true;
            resources.ApplyResources(this.comboHorzAlignment, "comboHorzAlignment");
            this.comboHorzAlignment.Name = "comboHorzAlignment";
            this.comboHorzAlignment.SelectedIndexChanged += new System.EventHandler(this.CoordinatesChanged);
            // 
            // comboVertAlignment
            // 
            this.comboVertAlignment.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboVertAlignment.FormattingEnabled = true;
            resources.ApplyResources(this.comboVertAlignment, "comboVertAlignment");
            this.comboVertAlignment.Name = "comboVertAlignment";
            this.comboVertAlignment.SelectedIndexChanged += new System.EventHandler(this.combo_SelectedIndexChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // comboMode
            // 
            this.comboMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboMode.FormattingEnabled = true;
            resources.ApplyResources(this.comboMode, "comboMode");
            this.comboMode.Name = "comboMode";
            this.comboMode.SelectedIndexChanged += new System.EventHandler(this.comboMode_SelectedIndexChanged);
            // 
            // CropForm
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.cropSettingsGroupBox);
            this.Controls.Add(this.previewPanel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.KeyPreview = true;
            this.MinimizeBox = false;
            this.Name = "CropForm";
            this.ShowInTaskbar = false;
            this.Shown += new System.EventHandler(this.CropForm_Shown);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CropForm_KeyDown);
            this.ImageMarginGroupBox.ResumeLayout(false);
            this.ImageMarginGroupBox.PerformLayout();
            this.previewPanel.ResumeLayout(false);
            this.previewGroupBox.ResumeLayout(false);
            this.cropSettingsGroupBox.ResumeLayout(false);
            this.cropSettingsGroupBox.PerformLayout();
            this.fixedModeGroupBox.ResumeLayout(false);
            this.fixedModeGroupBox.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.GroupBox ImageMarginGroupBox;
        private PreviewControl m_PreviewCrop;
        private CustomCoordinatesControl m_CustomCoordinate;
        private System.Windows.Forms.Panel previewPanel;
        private System.Windows.Forms.GroupBox previewGroupBox;
        private System.Windows.Forms.GroupBox cropSettingsGroupBox;
        private System.Windows.Forms.ComboBox comboMode;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox fixedModeGroupBox;
        private CustomCoordinatesControl m_FixedCoordinate;
        private System.Windows.Forms.ComboBox comboHorzAlignment;
        private System.Windows.Forms.ComboBox comboVertAlignment;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox checkSymmetry;

    }
}
