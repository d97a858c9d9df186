namespace ZaldeRix.PixIp.Dialogs
{
	partial class BlankPageForm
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

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BlankPageForm));
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.m_SimpleModeGroupBox = new System.Windows.Forms.GroupBox();
			this.m_RatioTextBox = new System.Windows.Forms.MaskedTextBox();
			this.labelRatioMax = new System.Windows.Forms.Label();
			this.labelRatioMin = new System.Windows.Forms.Label();
			this.trackRatio = new System.Windows.Forms.TrackBar();
			this.radioBlackAreaRatio = new System.Windows.Forms.RadioButton();
			this.comboPreset = new System.Windows.Forms.ComboBox();
			this.radioPreset = new System.Windows.Forms.RadioButton();
			this.m_MarginsGroupBox = new System.Windows.Forms.GroupBox();
			this.previewPanel = new System.Windows.Forms.Panel();
			this.previewGroupBox = new System.Windows.Forms.GroupBox();
			this.m_BlankPageSettingsGroupBox = new System.Windows.Forms.GroupBox();
			this.m_AdvancedSettingsRadio = new System.Windows.Forms.RadioButton();
			this.m_SimpleSettingsRadio = new System.Windows.Forms.RadioButton();
			this.m_AdvancedModePanel = new System.Windows.Forms.Panel();
			this.m_AdvancedModeGroupBox = new System.Windows.Forms.GroupBox();
			this.m_BlackAreaRatioVaueTextBox = new System.Windows.Forms.MaskedTextBox();
			this.m_BlackAreaRatioLabel = new System.Windows.Forms.Label();
			this.m_MaxTransitionsLabel = new System.Windows.Forms.Label();
			this.m_MaxTransitionsNumeric = new System.Windows.Forms.NumericUpDown();
			this.m_LineNoiseLevelNumeric = new System.Windows.Forms.NumericUpDown();
			this.m_LineNoiseLevelLabel = new System.Windows.Forms.Label();
			this.m_MaxClumpsNumeric = new System.Windows.Forms.NumericUpDown();
			this.m_MaxClumpsLabel = new System.Windows.Forms.Label();
			this.m_MinClumpLengthLabel = new System.Windows.Forms.Label();
			this.m_MinClumpLengthNumeric = new System.Windows.Forms.NumericUpDown();
			this.m_BlackAreaRatioTrackBarMax = new System.Windows.Forms.Label();
			this.m_BlackAreaRatioTrackBarMin = new System.Windows.Forms.Label();
			this.m_BlackAreaRatioTrackBar = new System.Windows.Forms.TrackBar();
			this.m_MaxBlackRunLabel = new System.Windows.Forms.Label();
			this.m_MaxBlackRunNumeric = new System.Windows.Forms.NumericUpDown();
			this.m_BlackRunRejectCheckBox = new System.Windows.Forms.CheckBox();
			this.m_NoiseSizeLabel = new System.Windows.Forms.Label();
			this.m_NoiseSizeNumeric = new System.Windows.Forms.NumericUpDown();
			this.m_AutoDespeckleCheckBox = new System.Windows.Forms.CheckBox();
			this.m_SimpleModePanel = new System.Windows.Forms.Panel();
			this.m_BlankPageFormToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.m_CustomCoordinate = new CustomCoordinatesControl();
			this.m_PreviewBlankPage = new PreviewControl();
			this.m_SimpleModeGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.trackRatio)).BeginInit();
			this.m_MarginsGroupBox.SuspendLayout();
			this.previewPanel.SuspendLayout();
			this.previewGroupBox.SuspendLayout();
			this.m_BlankPageSettingsGroupBox.SuspendLayout();
			this.m_AdvancedModePanel.SuspendLayout();
			this.m_AdvancedModeGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_MaxTransitionsNumeric)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_LineNoiseLevelNumeric)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_MaxClumpsNumeric)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_MinClumpLengthNumeric)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_BlackAreaRatioTrackBar)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_MaxBlackRunNumeric)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_NoiseSizeNumeric)).BeginInit();
			this.m_SimpleModePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			resources.ApplyResources(this.buttonOK, "buttonOK");
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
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
			// m_SimpleModeGroupBox
			// 
			this.m_SimpleModeGroupBox.Controls.Add(this.m_RatioTextBox);
			this.m_SimpleModeGroupBox.Controls.Add(this.labelRatioMax);
			this.m_SimpleModeGroupBox.Controls.Add(this.labelRatioMin);
			this.m_SimpleModeGroupBox.Controls.Add(this.trackRatio);
			this.m_SimpleModeGroupBox.Controls.Add(this.radioBlackAreaRatio);
			this.m_SimpleModeGroupBox.Controls.Add(this.comboPreset);
			this.m_SimpleModeGroupBox.Controls.Add(this.radioPreset);
			resources.ApplyResources(this.m_SimpleModeGroupBox, "m_SimpleModeGroupBox");
			this.m_SimpleModeGroupBox.Name = "m_SimpleModeGroupBox";
			this.m_SimpleModeGroupBox.TabStop = false;
			// 
			// m_RatioTextBox
			// 
			this.m_RatioTextBox.BackColor = System.Drawing.SystemColors.Control;
			this.m_RatioTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			resources.ApplyResources(this.m_RatioTextBox, "m_RatioTextBox");
			this.m_RatioTextBox.Name = "m_RatioTextBox";
			// 
			// labelRatioMax
			// 
			resources.ApplyResources(this.labelRatioMax, "labelRatioMax");
			this.labelRatioMax.Name = "labelRatioMax";
			// 
			// labelRatioMin
			// 
			resources.ApplyResources(this.labelRatioMin, "labelRatioMin");
			this.labelRatioMin.Name = "labelRatioMin";
			// 
			// trackRatio
			// 
			resources.ApplyResources(this.trackRatio, "trackRatio");
			this.trackRatio.Maximum = 1000;
			this.trackRatio.Name = "trackRatio";
			this.trackRatio.TickFrequency = 20;
			this.trackRatio.MouseCaptureChanged += new System.EventHandler(this.FilterSettingsChanged);
			this.trackRatio.ValueChanged += new System.EventHandler(this.trackRatio_ValueChanged);
			this.trackRatio.KeyUp += new System.Windows.Forms.KeyEventHandler(this.trackRatio_KeyUp);
			// 
			// radioBlackAreaRatio
			// 
			resources.ApplyResources(this.radioBlackAreaRatio, "radioBlackAreaRatio");
			this.radioBlackAreaRatio.Name = "radioBlackAreaRatio";
			this.radioBlackAreaRatio.TabStop = true;
			this.radioBlackAreaRatio.UseVisualStyleBackColor = true;
			this.radioBlackAreaRatio.CheckedChanged += new System.EventHandler(this.radioBlackAreaRatio_CheckedChanged);
			// 
			// comboPreset
			// 
			this.comboPreset.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboPreset.FormattingEnabled = true;
			resources.ApplyResources(this.comboPreset, "comboPreset");
			this.comboPreset.Name = "comboPreset";
			this.comboPreset.SelectedIndexChanged += new System.EventHandler(this.comboPreset_SelectedIndexChanged);
			// 
			// radioPreset
			// 
			resources.ApplyResources(this.radioPreset, "radioPreset");
			this.radioPreset.Name = "radioPreset";
			this.radioPreset.TabStop = true;
			this.radioPreset.UseVisualStyleBackColor = true;
			this.radioPreset.CheckedChanged += new System.EventHandler(this.radioPreset_CheckedChanged);
			// 
			// m_MarginsGroupBox
			// 
			this.m_MarginsGroupBox.Controls.Add(this.m_CustomCoordinate);
			resources.ApplyResources(this.m_MarginsGroupBox, "m_MarginsGroupBox");
			this.m_MarginsGroupBox.Name = "m_MarginsGroupBox";
			this.m_MarginsGroupBox.TabStop = false;
			// 
			// previewPanel
			// 
			resources.ApplyResources(this.previewPanel, "previewPanel");
			this.previewPanel.Controls.Add(this.previewGroupBox);
			this.previewPanel.MinimumSize = new System.Drawing.Size(271, 350);
			this.previewPanel.Name = "previewPanel";
			// 
			// previewGroupBox
			// 
			resources.ApplyResources(this.previewGroupBox, "previewGroupBox");
			this.previewGroupBox.Controls.Add(this.m_PreviewBlankPage);
			this.previewGroupBox.Name = "previewGroupBox";
			this.previewGroupBox.TabStop = false;
			// 
			// m_BlankPageSettingsGroupBox
			// 
			this.m_BlankPageSettingsGroupBox.Controls.Add(this.m_AdvancedSettingsRadio);
			this.m_BlankPageSettingsGroupBox.Controls.Add(this.m_SimpleSettingsRadio);
			this.m_BlankPageSettingsGroupBox.Controls.Add(this.m_MarginsGroupBox);
			this.m_BlankPageSettingsGroupBox.Controls.Add(this.m_AdvancedModePanel);
			this.m_BlankPageSettingsGroupBox.Controls.Add(this.m_SimpleModePanel);
			resources.ApplyResources(this.m_BlankPageSettingsGroupBox, "m_BlankPageSettingsGroupBox");
			this.m_BlankPageSettingsGroupBox.Name = "m_BlankPageSettingsGroupBox";
			this.m_BlankPageSettingsGroupBox.TabStop = false;
			// 
			// m_AdvancedSettingsRadio
			// 
			resources.ApplyResources(this.m_AdvancedSettingsRadio, "m_AdvancedSettingsRadio");
			this.m_AdvancedSettingsRadio.Name = "m_AdvancedSettingsRadio";
			this.m_AdvancedSettingsRadio.UseVisualStyleBackColor = true;
			this.m_AdvancedSettingsRadio.CheckedChanged += new System.EventHandler(this.SettingsRadioCheckedChanged);
			// 
			// m_SimpleSettingsRadio
			// 
			resources.ApplyResources(this.m_SimpleSettingsRadio, "m_SimpleSettingsRadio");
			this.m_SimpleSettingsRadio.Checked = true;
			this.m_SimpleSettingsRadio.Name = "m_SimpleSettingsRadio";
			this.m_SimpleSettingsRadio.TabStop = true;
			this.m_SimpleSettingsRadio.UseVisualStyleBackColor = true;
			this.m_SimpleSettingsRadio.CheckedChanged += new System.EventHandler(this.SettingsRadioCheckedChanged);
			// 
			// m_AdvancedModePanel
			// 
			this.m_AdvancedModePanel.Controls.Add(this.m_AdvancedModeGroupBox);
			resources.ApplyResources(this.m_AdvancedModePanel, "m_AdvancedModePanel");
			this.m_AdvancedModePanel.Name = "m_AdvancedModePanel";
			// 
			// m_AdvancedModeGroupBox
			// 
			this.m_AdvancedModeGroupBox.Controls.Add(this.m_BlackAreaRatioVaueTextBox);
			this.m_AdvancedModeGroupBox.Controls.Add(this.m_BlackAreaRatioLabel);
			this.m_AdvancedModeGroupBox.Controls.Add(this.m_MaxTransitionsLabel);
			this.m_AdvancedModeGroupBox.Controls.Add(this.m_MaxTransitionsNumeric);
			this.m_AdvancedModeGroupBox.Controls.Add(this.m_LineNoiseLevelNumeric);
			this.m_AdvancedModeGroupBox.Controls.Add(this.m_LineNoiseLevelLabel);
			this.m_AdvancedModeGroupBox.Controls.Add(this.m_MaxClumpsNumeric);
			this.m_AdvancedModeGroupBox.Controls.Add(this.m_MaxClumpsLabel);
			this.m_AdvancedModeGroupBox.Controls.Add(this.m_MinClumpLengthLabel);
			this.m_AdvancedModeGroupBox.Controls.Add(this.m_MinClumpLengthNumeric);
			this.m_AdvancedModeGroupBox.Controls.Add(this.m_BlackAreaRatioTrackBarMax);
			this.m_AdvancedModeGroupBox.Controls.Add(this.m_BlackAreaRatioTrackBarMin);
			this.m_AdvancedModeGroupBox.Controls.Add(this.m_BlackAreaRatioTrackBar);
			this.m_AdvancedModeGroupBox.Controls.Add(this.m_MaxBlackRunLabel);
			this.m_AdvancedModeGroupBox.Controls.Add(this.m_MaxBlackRunNumeric);
			this.m_AdvancedModeGroupBox.Controls.Add(this.m_BlackRunRejectCheckBox);
			this.m_AdvancedModeGroupBox.Controls.Add(this.m_NoiseSizeLabel);
			this.m_AdvancedModeGroupBox.Controls.Add(this.m_NoiseSizeNumeric);
			this.m_AdvancedModeGroupBox.Controls.Add(this.m_AutoDespeckleCheckBox);
			resources.ApplyResources(this.m_AdvancedModeGroupBox, "m_AdvancedModeGroupBox");
			this.m_AdvancedModeGroupBox.Name = "m_AdvancedModeGroupBox";
			this.m_AdvancedModeGroupBox.TabStop = false;
			// 
			// m_BlackAreaRatioVaueTextBox
			// 
			this.m_BlackAreaRatioVaueTextBox.BackColor = System.Drawing.SystemColors.Control;
			this.m_BlackAreaRatioVaueTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			resources.ApplyResources(this.m_BlackAreaRatioVaueTextBox, "m_BlackAreaRatioVaueTextBox");
			this.m_BlackAreaRatioVaueTextBox.Name = "m_BlackAreaRatioVaueTextBox";
			this.m_BlackAreaRatioVaueTextBox.ReadOnly = true;
			// 
			// m_BlackAreaRatioLabel
			// 
			resources.ApplyResources(this.m_BlackAreaRatioLabel, "m_BlackAreaRatioLabel");
			this.m_BlackAreaRatioLabel.Name = "m_BlackAreaRatioLabel";
			// 
			// m_MaxTransitionsLabel
			// 
			resources.ApplyResources(this.m_MaxTransitionsLabel, "m_MaxTransitionsLabel");
			this.m_MaxTransitionsLabel.Name = "m_MaxTransitionsLabel";
			// 
			// m_MaxTransitionsNumeric
			// 
			this.m_MaxTransitionsNumeric.DecimalPlaces = 1;
			this.m_MaxTransitionsNumeric.Increment = new decimal(new int[] { 5, 0, 0, 65536 });
			resources.ApplyResources(this.m_MaxTransitionsNumeric, "m_MaxTransitionsNumeric");
			this.m_MaxTransitionsNumeric.Name = "m_MaxTransitionsNumeric";
			this.m_BlankPageFormToolTip.SetToolTip(this.m_MaxTransitionsNumeric, resources.GetString("m_MaxTransitionsNumeric.ToolTip"));
			this.m_MaxTransitionsNumeric.ValueChanged += new System.EventHandler(this.FilterSettingsChanged);
			// 
			// m_LineNoiseLevelNumeric
			// 
			resources.ApplyResources(this.m_LineNoiseLevelNumeric, "m_LineNoiseLevelNumeric");
			this.m_LineNoiseLevelNumeric.Maximum = new decimal(new int[] { 2000, 0, 0, 0 });
			this.m_LineNoiseLevelNumeric.Name = "m_LineNoiseLevelNumeric";
			this.m_BlankPageFormToolTip.SetToolTip(this.m_LineNoiseLevelNumeric, resources.GetString("m_LineNoiseLevelNumeric.ToolTip"));
			this.m_LineNoiseLevelNumeric.Value = new decimal(new int[] { 4, 0, 0, 0 });
			this.m_LineNoiseLevelNumeric.ValueChanged += new System.EventHandler(this.FilterSettingsChanged);
			// 
			// m_LineNoiseLevelLabel
			// 
			resources.ApplyResources(this.m_LineNoiseLevelLabel, "m_LineNoiseLevelLabel");
			this.m_LineNoiseLevelLabel.Name = "m_LineNoiseLevelLabel";
			// 
			// m_MaxClumpsNumeric
			// 
			resources.ApplyResources(this.m_MaxClumpsNumeric, "m_MaxClumpsNumeric");
			this.m_MaxClumpsNumeric.Maximum = new decimal(new int[] { 10, 0, 0, 0 });
			this.m_MaxClumpsNumeric.Name = "m_MaxClumpsNumeric";
			this.m_BlankPageFormToolTip.SetToolTip(this.m_MaxClumpsNumeric, resources.GetString("m_MaxClumpsNumeric.ToolTip"));
			this.m_MaxClumpsNumeric.ValueChanged += new System.EventHandler(this.FilterSettingsChanged);
			// 
			// m_MaxClumpsLabel
			// 
			resources.ApplyResources(this.m_MaxClumpsLabel, "m_MaxClumpsLabel");
			this.m_MaxClumpsLabel.Name = "m_MaxClumpsLabel";
			// 
			// m_MinClumpLengthLabel
			// 
			resources.ApplyResources(this.m_MinClumpLengthLabel, "m_MinClumpLengthLabel");
			this.m_MinClumpLengthLabel.Name = "m_MinClumpLengthLabel";
			// 
			// m_MinClumpLengthNumeric
			// 
			resources.ApplyResources(this.m_MinClumpLengthNumeric, "m_MinClumpLengthNumeric");
			this.m_MinClumpLengthNumeric.Maximum = new decimal(new int[] { 2000, 0, 0, 0 });
			this.m_MinClumpLengthNumeric.Name = "m_MinClumpLengthNumeric";
			this.m_BlankPageFormToolTip.SetToolTip(this.m_MinClumpLengthNumeric, resources.GetString("m_MinClumpLengthNumeric.ToolTip"));
			this.m_MinClumpLengthNumeric.Value = new decimal(new int[] { 4, 0, 0, 0 });
			this.m_MinClumpLengthNumeric.ValueChanged += new System.EventHandler(this.FilterSettingsChanged);
			// 
			// m_BlackAreaRatioTrackBarMax
			// 
			resources.ApplyResources(this.m_BlackAreaRatioTrackBarMax, "m_BlackAreaRatioTrackBarMax");
			this.m_BlackAreaRatioTrackBarMax.Name = "m_BlackAreaRatioTrackBarMax";
			// 
			// m_BlackAreaRatioTrackBarMin
			// 
			resources.ApplyResources(this.m_BlackAreaRatioTrackBarMin, "m_BlackAreaRatioTrackBarMin");
			this.m_BlackAreaRatioTrackBarMin.Name = "m_BlackAreaRatioTrackBarMin";
			// 
			// m_BlackAreaRatioTrackBar
			// 
			resources.ApplyResources(this.m_BlackAreaRatioTrackBar, "m_BlackAreaRatioTrackBar");
			this.m_BlackAreaRatioTrackBar.Maximum = 1000;
			this.m_BlackAreaRatioTrackBar.Name = "m_BlackAreaRatioTrackBar";
			this.m_BlackAreaRatioTrackBar.TickFrequency = 20;
			this.m_BlankPageFormToolTip.SetToolTip(this.m_BlackAreaRatioTrackBar, resources.GetString("m_BlackAreaRatioTrackBar.ToolTip"));
			this.m_BlackAreaRatioTrackBar.ValueChanged += new System.EventHandler(this.BlackAreaRatioTrackBarValueChanged);
			// 
			// m_MaxBlackRunLabel
			// 
			resources.ApplyResources(this.m_MaxBlackRunLabel, "m_MaxBlackRunLabel");
			this.m_MaxBlackRunLabel.Name = "m_MaxBlackRunLabel";
			// 
			// m_MaxBlackRunNumeric
			// 
			resources.ApplyResources(this.m_MaxBlackRunNumeric, "m_MaxBlackRunNumeric");
			this.m_MaxBlackRunNumeric.Maximum = new decimal(new int[] { 2000, 0, 0, 0 });
			this.m_MaxBlackRunNumeric.Name = "m_MaxBlackRunNumeric";
			this.m_BlankPageFormToolTip.SetToolTip(this.m_MaxBlackRunNumeric, resources.GetString("m_MaxBlackRunNumeric.ToolTip"));
			this.m_MaxBlackRunNumeric.Value = new decimal(new int[] { 50, 0, 0, 0 });
			this.m_MaxBlackRunNumeric.ValueChanged += new System.EventHandler(this.MaxBlackRunNumericValueChanged);
			// 
			// m_BlackRunRejectCheckBox
			// 
			resources.ApplyResources(this.m_BlackRunRejectCheckBox, "m_BlackRunRejectCheckBox");
			this.m_BlackRunRejectCheckBox.Checked = true;
			this.m_BlackRunRejectCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_BlackRunRejectCheckBox.Name = "m_BlackRunRejectCheckBox";
			this.m_BlankPageFormToolTip.SetToolTip(this.m_BlackRunRejectCheckBox, resources.GetString("m_BlackRunRejectCheckBox.ToolTip"));
			this.m_BlackRunRejectCheckBox.UseVisualStyleBackColor = true;
			this.m_BlackRunRejectCheckBox.CheckedChanged += new System.EventHandler(this.BlackRunRejectCheckBoxCheckedChanged);
			// 
			// m_NoiseSizeLabel
			// 
			resources.ApplyResources(this.m_NoiseSizeLabel, "m_NoiseSizeLabel");
			this.m_NoiseSizeLabel.Name = "m_NoiseSizeLabel";
			// 
			// m_NoiseSizeNumeric
			// 
			resources.ApplyResources(this.m_NoiseSizeNumeric, "m_NoiseSizeNumeric");
			this.m_NoiseSizeNumeric.Maximum = new decimal(new int[] { 2000, 0, 0, 0 });
			this.m_NoiseSizeNumeric.Name = "m_NoiseSizeNumeric";
			this.m_BlankPageFormToolTip.SetToolTip(this.m_NoiseSizeNumeric, resources.GetString("m_NoiseSizeNumeric.ToolTip"));
			this.m_NoiseSizeNumeric.Value = new decimal(new int[] { 1, 0, 0, 0 });
			this.m_NoiseSizeNumeric.ValueChanged += new System.EventHandler(this.NoiseSizeNumericValueChanged);
			// 
			// m_AutoDespeckleCheckBox
			// 
			resources.ApplyResources(this.m_AutoDespeckleCheckBox, "m_AutoDespeckleCheckBox");
			this.m_AutoDespeckleCheckBox.Checked = true;
			this.m_AutoDespeckleCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_AutoDespeckleCheckBox.Name = "m_AutoDespeckleCheckBox";
			this.m_BlankPageFormToolTip.SetToolTip(this.m_AutoDespeckleCheckBox, resources.GetString("m_AutoDespeckleCheckBox.ToolTip"));
			this.m_AutoDespeckleCheckBox.UseVisualStyleBackColor = true;
			this.m_AutoDespeckleCheckBox.CheckedChanged += new System.EventHandler(this.AutoDespeckleCheckedChanged);
			// 
			// m_SimpleModePanel
			// 
			this.m_SimpleModePanel.Controls.Add(this.m_SimpleModeGroupBox);
			resources.ApplyResources(this.m_SimpleModePanel, "m_SimpleModePanel");
			this.m_SimpleModePanel.Name = "m_SimpleModePanel";
			// 
			// m_CustomCoordinate
			// 
			this.m_CustomCoordinate.Distance1MinimumValueState = UpDownMinimumValueState.NegativeNotAllowed;
			this.m_CustomCoordinate.Distance2MinimumValueState = UpDownMinimumValueState.NegativeNotAllowed;
			this.m_CustomCoordinate.Distance3MinimumValueState = UpDownMinimumValueState.NegativeNotAllowed;
			this.m_CustomCoordinate.Distance4MinimumValueState = UpDownMinimumValueState.NegativeNotAllowed;
			this.m_CustomCoordinate.EnableDistance1 = true;
			this.m_CustomCoordinate.EnableDistance2 = true;
			this.m_CustomCoordinate.EnableDistance3 = true;
			this.m_CustomCoordinate.EnableDistance4 = true;
			this.m_CustomCoordinate.ExpandedForm = true;
			resources.ApplyResources(this.m_CustomCoordinate, "m_CustomCoordinate");
			this.m_CustomCoordinate.Name = "m_CustomCoordinate";
			this.m_CustomCoordinate.XResolution = 0D;
			// 
			// m_PreviewBlankPage
			// 
			resources.ApplyResources(this.m_PreviewBlankPage, "m_PreviewBlankPage");
			this.m_PreviewBlankPage.ApplyFilterChanging = true;
			this.m_PreviewBlankPage.BackColor = System.Drawing.SystemColors.Control;
			this.m_PreviewBlankPage.Image = null;
			this.m_PreviewBlankPage.Name = "m_PreviewBlankPage";
			this.m_PreviewBlankPage.RegionSupport = false;
			// 
			// BlankPageForm
			// 
			this.AcceptButton = this.buttonOK;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.m_BlankPageSettingsGroupBox);
			this.Controls.Add(this.previewPanel);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.KeyPreview = true;
			this.MinimizeBox = false;
			this.Name = "BlankPageForm";
			this.ShowInTaskbar = false;
			this.Shown += new System.EventHandler(this.BlankPageForm_Shown);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.BlankPageForm_KeyDown);
			this.m_SimpleModeGroupBox.ResumeLayout(false);
			this.m_SimpleModeGroupBox.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.trackRatio)).EndInit();
			this.m_MarginsGroupBox.ResumeLayout(false);
			this.previewPanel.ResumeLayout(false);
			this.previewGroupBox.ResumeLayout(false);
			this.m_BlankPageSettingsGroupBox.ResumeLayout(false);
			this.m_BlankPageSettingsGroupBox.PerformLayout();
			this.m_AdvancedModePanel.ResumeLayout(false);
			this.m_AdvancedModeGroupBox.ResumeLayout(false);
			this.m_AdvancedModeGroupBox.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_MaxTransitionsNumeric)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_LineNoiseLevelNumeric)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_MaxClumpsNumeric)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_MinClumpLengthNumeric)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_BlackAreaRatioTrackBar)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_MaxBlackRunNumeric)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_NoiseSizeNumeric)).EndInit();
			this.m_SimpleModePanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.GroupBox m_SimpleModeGroupBox;
		private System.Windows.Forms.RadioButton radioPreset;
		private System.Windows.Forms.TrackBar trackRatio;
		private System.Windows.Forms.RadioButton radioBlackAreaRatio;
		private System.Windows.Forms.ComboBox comboPreset;
		private System.Windows.Forms.Label labelRatioMax;
		private System.Windows.Forms.Label labelRatioMin;
		private System.Windows.Forms.GroupBox m_MarginsGroupBox;
		private PreviewControl m_PreviewBlankPage;
		private CustomCoordinatesControl m_CustomCoordinate;
		private System.Windows.Forms.Panel previewPanel;
		private System.Windows.Forms.GroupBox previewGroupBox;
		private System.Windows.Forms.GroupBox m_BlankPageSettingsGroupBox;
		private System.Windows.Forms.RadioButton m_AdvancedSettingsRadio;
		private System.Windows.Forms.RadioButton m_SimpleSettingsRadio;
		private System.Windows.Forms.GroupBox m_AdvancedModeGroupBox;
		private System.Windows.Forms.Panel m_SimpleModePanel;
		private System.Windows.Forms.Panel m_AdvancedModePanel;
		private System.Windows.Forms.CheckBox m_AutoDespeckleCheckBox;
		private System.Windows.Forms.NumericUpDown m_NoiseSizeNumeric;
		private System.Windows.Forms.Label m_NoiseSizeLabel;
		private System.Windows.Forms.ToolTip m_BlankPageFormToolTip;
		private System.Windows.Forms.CheckBox m_BlackRunRejectCheckBox;
		private System.Windows.Forms.Label m_MaxBlackRunLabel;
		private System.Windows.Forms.NumericUpDown m_MaxBlackRunNumeric;
		private System.Windows.Forms.TrackBar m_BlackAreaRatioTrackBar;
		private System.Windows.Forms.Label m_BlackAreaRatioTrackBarMax;
		private System.Windows.Forms.Label m_BlackAreaRatioTrackBarMin;
		private System.Windows.Forms.Label m_MinClumpLengthLabel;
		private System.Windows.Forms.NumericUpDown m_MinClumpLengthNumeric;
		private System.Windows.Forms.Label m_MaxClumpsLabel;
		private System.Windows.Forms.NumericUpDown m_MaxClumpsNumeric;
		private System.Windows.Forms.Label m_LineNoiseLevelLabel;
		private System.Windows.Forms.NumericUpDown m_LineNoiseLevelNumeric;
		private System.Windows.Forms.NumericUpDown m_MaxTransitionsNumeric;
		private System.Windows.Forms.Label m_MaxTransitionsLabel;
		private System.Windows.Forms.Label m_BlackAreaRatioLabel;
		private System.Windows.Forms.MaskedTextBox m_BlackAreaRatioVaueTextBox;
		private System.Windows.Forms.MaskedTextBox m_RatioTextBox;
	}
}
