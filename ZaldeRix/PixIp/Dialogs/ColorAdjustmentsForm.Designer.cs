namespace ZaldeRix.PixIp.Dialogs
{
    partial class ColorAdjustmentsForm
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ColorAdjustmentsForm));
            this.m_PreviewBox = new System.Windows.Forms.GroupBox();
            this.m_PreviewColorAdjustments = new ZaldeRix.PixIp.Dialogs.PreviewControl();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.m_LinearModeGroupBox = new System.Windows.Forms.GroupBox();
            this.m_PercentilesRadioButton = new System.Windows.Forms.RadioButton();
            this.m_CutoffFractionRadioButton = new System.Windows.Forms.RadioButton();
            this.m_ApplyModeGroupBox = new System.Windows.Forms.GroupBox();
            this.m_ByLuminosityRadioButton = new System.Windows.Forms.RadioButton();
            this.m_ByChannelRadioButton = new System.Windows.Forms.RadioButton();
            this.m_AlgorithmGroupBox = new System.Windows.Forms.GroupBox();
            this.m_NonLinearRadioButton = new System.Windows.Forms.RadioButton();
            this.m_LinearRadioButton = new System.Windows.Forms.RadioButton();
            this.m_AutoPanel = new System.Windows.Forms.Panel();
            this.m_AdvancedOptionsGroupBox = new System.Windows.Forms.GroupBox();
            this.m_AdvancedOptionsBox = new System.Windows.Forms.CheckBox();
            this.m_ManualRadioButton = new System.Windows.Forms.RadioButton();
            this.m_AutomaticRadioButton = new System.Windows.Forms.RadioButton();
            this.m_ManualPanel = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.m_ChannelBox = new System.Windows.Forms.ComboBox();
            this.m_PresetsBox = new System.Windows.Forms.ComboBox();
            this.m_CurvesControl = new ZaldeRix.PixIp.Dialogs.CurvesControl();
            this.label1 = new System.Windows.Forms.Label();
            this.m_PreviewBox.SuspendLayout();
            this.m_LinearModeGroupBox.SuspendLayout();
            this.m_ApplyModeGroupBox.SuspendLayout();
            this.m_AlgorithmGroupBox.SuspendLayout();
            this.m_AutoPanel.SuspendLayout();
            this.m_AdvancedOptionsGroupBox.SuspendLayout();
            this.m_ManualPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_PreviewBox
            // 
            this.m_PreviewBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_PreviewBox.Controls.Add(this.m_PreviewColorAdjustments);
            this.m_PreviewBox.Location = new System.Drawing.Point(283, 12);
            this.m_PreviewBox.Name = "m_PreviewBox";
            this.m_PreviewBox.Size = new System.Drawing.Size(275, 383);
            this.m_PreviewBox.TabIndex = 1;
            this.m_PreviewBox.TabStop = false;
            this.m_PreviewBox.Text = "Preview";
            // 
            // m_PreviewColorAdjustments
            // 
            this.m_PreviewColorAdjustments.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_PreviewColorAdjustments.ApplyFilterChanging = true;
            this.m_PreviewColorAdjustments.BackColor = System.Drawing.Color.Transparent;
            this.m_PreviewColorAdjustments.Image = null;
            this.m_PreviewColorAdjustments.Location = new System.Drawing.Point(6, 12);
            this.m_PreviewColorAdjustments.Name = "m_PreviewColorAdjustments";
            this.m_PreviewColorAdjustments.RegionSupport = true;
            this.m_PreviewColorAdjustments.Size = new System.Drawing.Size(263, 365);
            this.m_PreviewColorAdjustments.TabIndex = 0;
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.CausesValidation = false;
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.ButtonCancelClick);
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.ButtonOkClick);
            // 
            // m_LinearModeGroupBox
            // 
            this.m_LinearModeGroupBox.Controls.Add(this.m_PercentilesRadioButton);
            this.m_LinearModeGroupBox.Controls.Add(this.m_CutoffFractionRadioButton);
            resources.ApplyResources(this.m_LinearModeGroupBox, "m_LinearModeGroupBox");
            this.m_LinearModeGroupBox.Name = "m_LinearModeGroupBox";
            this.m_LinearModeGroupBox.TabStop = false;
            // 
            // m_PercentilesRadioButton
            // 
            resources.ApplyResources(this.m_PercentilesRadioButton, "m_PercentilesRadioButton");
            this.m_PercentilesRadioButton.Name = "m_PercentilesRadioButton";
            this.m_PercentilesRadioButton.TabStop = true;
            this.m_PercentilesRadioButton.UseVisualStyleBackColor = true;
            this.m_PercentilesRadioButton.CheckedChanged += new System.EventHandler(this.RadioButtonModeChanged);
            // 
            // m_CutoffFractionRadioButton
            // 
            resources.ApplyResources(this.m_CutoffFractionRadioButton, "m_CutoffFractionRadioButton");
            this.m_CutoffFractionRadioButton.Checked = true;
            this.m_CutoffFractionRadioButton.Name = "m_CutoffFractionRadioButton";
            this.m_CutoffFractionRadioButton.TabStop = true;
            this.m_CutoffFractionRadioButton.UseVisualStyleBackColor = true;
            this.m_CutoffFractionRadioButton.CheckedChanged += new System.EventHandler(this.RadioButtonModeChanged);
            // 
            // m_ApplyModeGroupBox
            // 
            this.m_ApplyModeGroupBox.Controls.Add(this.m_ByLuminosityRadioButton);
            this.m_ApplyModeGroupBox.Controls.Add(this.m_ByChannelRadioButton);
            resources.ApplyResources(this.m_ApplyModeGroupBox, "m_ApplyModeGroupBox");
            this.m_ApplyModeGroupBox.Name = "m_ApplyModeGroupBox";
            this.m_ApplyModeGroupBox.TabStop = false;
            // 
            // m_ByLuminosityRadioButton
            // 
            resources.ApplyResources(this.m_ByLuminosityRadioButton, "m_ByLuminosityRadioButton");
            this.m_ByLuminosityRadioButton.Name = "m_ByLuminosityRadioButton";
            this.m_ByLuminosityRadioButton.UseVisualStyleBackColor = true;
            this.m_ByLuminosityRadioButton.CheckedChanged += new System.EventHandler(this.RadioButtonModeChanged);
            // 
            // m_ByChannelRadioButton
            // 
            resources.ApplyResources(this.m_ByChannelRadioButton, "m_ByChannelRadioButton");
            this.m_ByChannelRadioButton.Checked = true;
            this.m_ByChannelRadioButton.Name = "m_ByChannelRadioButton";
            this.m_ByChannelRadioButton.TabStop = true;
            this.m_ByChannelRadioButton.UseVisualStyleBackColor = true;
            this.m_ByChannelRadioButton.CheckedChanged += new System.EventHandler(this.RadioButtonModeChanged);
            // 
            // m_AlgorithmGroupBox
            // 
            this.m_AlgorithmGroupBox.Controls.Add(this.m_NonLinearRadioButton);
            this.m_AlgorithmGroupBox.Controls.Add(this.m_LinearRadioButton);
            resources.ApplyResources(this.m_AlgorithmGroupBox, "m_AlgorithmGroupBox");
            this.m_AlgorithmGroupBox.Name = "m_AlgorithmGroupBox";
            this.m_AlgorithmGroupBox.TabStop = false;
            // 
            // m_NonLinearRadioButton
            // 
            resources.ApplyResources(this.m_NonLinearRadioButton, "m_NonLinearRadioButton");
            this.m_NonLinearRadioButton.Name = "m_NonLinearRadioButton";
            this.m_NonLinearRadioButton.TabStop = true;
            this.m_NonLinearRadioButton.UseVisualStyleBackColor = true;
            this.m_NonLinearRadioButton.CheckedChanged += new System.EventHandler(this.LinearNonLinearRadioButtonCheckedChanged);
            // 
            // m_LinearRadioButton
            // 
            resources.ApplyResources(this.m_LinearRadioButton, "m_LinearRadioButton");
            this.m_LinearRadioButton.Checked = true;
            this.m_LinearRadioButton.Name = "m_LinearRadioButton";
            this.m_LinearRadioButton.TabStop = true;
            this.m_LinearRadioButton.UseVisualStyleBackColor = true;
            this.m_LinearRadioButton.CheckedChanged += new System.EventHandler(this.LinearNonLinearRadioButtonCheckedChanged);
            // 
            // m_AutoPanel
            // 
            this.m_AutoPanel.Controls.Add(this.m_AdvancedOptionsGroupBox);
            this.m_AutoPanel.Controls.Add(this.m_AdvancedOptionsBox);
            this.m_AutoPanel.Controls.Add(this.m_AlgorithmGroupBox);
            resources.ApplyResources(this.m_AutoPanel, "m_AutoPanel");
            this.m_AutoPanel.Name = "m_AutoPanel";
            // 
            // m_AdvancedOptionsGroupBox
            // 
            this.m_AdvancedOptionsGroupBox.Controls.Add(this.m_ApplyModeGroupBox);
            this.m_AdvancedOptionsGroupBox.Controls.Add(this.m_LinearModeGroupBox);
            resources.ApplyResources(this.m_AdvancedOptionsGroupBox, "m_AdvancedOptionsGroupBox");
            this.m_AdvancedOptionsGroupBox.Name = "m_AdvancedOptionsGroupBox";
            this.m_AdvancedOptionsGroupBox.TabStop = false;
            // 
            // m_AdvancedOptionsBox
            // 
            resources.ApplyResources(this.m_AdvancedOptionsBox, "m_AdvancedOptionsBox");
            this.m_AdvancedOptionsBox.Name = "m_AdvancedOptionsBox";
            this.m_AdvancedOptionsBox.UseVisualStyleBackColor = true;
            this.m_AdvancedOptionsBox.CheckedChanged += new System.EventHandler(this.AdvancedOptionsBoxCheckedChanged);
            // 
            // m_ManualRadioButton
            // 
            resources.ApplyResources(this.m_ManualRadioButton, "m_ManualRadioButton");
            this.m_ManualRadioButton.Name = "m_ManualRadioButton";
            this.m_ManualRadioButton.UseVisualStyleBackColor = true;
            this.m_ManualRadioButton.CheckedChanged += new System.EventHandler(this.AutomaticManualRadioButtonCheckedChanged);
            // 
            // m_AutomaticRadioButton
            // 
            resources.ApplyResources(this.m_AutomaticRadioButton, "m_AutomaticRadioButton");
            this.m_AutomaticRadioButton.Checked = true;
            this.m_AutomaticRadioButton.Name = "m_AutomaticRadioButton";
            this.m_AutomaticRadioButton.TabStop = true;
            this.m_AutomaticRadioButton.UseVisualStyleBackColor = true;
            this.m_AutomaticRadioButton.CheckedChanged += new System.EventHandler(this.AutomaticManualRadioButtonCheckedChanged);
            // 
            // m_ManualPanel
            // 
            this.m_ManualPanel.Controls.Add(this.label2);
            this.m_ManualPanel.Controls.Add(this.m_ChannelBox);
            this.m_ManualPanel.Controls.Add(this.m_PresetsBox);
            this.m_ManualPanel.Controls.Add(this.m_CurvesControl);
            this.m_ManualPanel.Controls.Add(this.label1);
            resources.ApplyResources(this.m_ManualPanel, "m_ManualPanel");
            this.m_ManualPanel.Name = "m_ManualPanel";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // m_ChannelBox
            // 
            this.m_ChannelBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_ChannelBox.FormattingEnabled = true;
            resources.ApplyResources(this.m_ChannelBox, "m_ChannelBox");
            this.m_ChannelBox.Name = "m_ChannelBox";
            this.m_ChannelBox.Sorted = true;
            this.m_ChannelBox.SelectedIndexChanged += new System.EventHandler(this.ChannelBoxSelectedIndexChanged);
            // 
            // m_PresetsBox
            // 
            resources.ApplyResources(this.m_PresetsBox, "m_PresetsBox");
            this.m_PresetsBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_PresetsBox.FormattingEnabled = true;
            this.m_PresetsBox.Name = "m_PresetsBox";
            this.m_PresetsBox.Sorted = true;
            this.m_PresetsBox.SelectedIndexChanged += new System.EventHandler(this.PresetsBoxSelectedIndexChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // m_PreviewColorAdjustments
            // 
            resources.ApplyResources(this.m_PreviewColorAdjustments, "m_PreviewColorAdjustments");
            this.m_PreviewColorAdjustments.ApplyFilterChanging = true;
            this.m_PreviewColorAdjustments.BackColor = System.Drawing.Color.Transparent;
            this.m_PreviewColorAdjustments.Image = null;
            this.m_PreviewColorAdjustments.Name = "m_PreviewColorAdjustments";
            this.m_PreviewColorAdjustments.RegionSupport = true;
            // 
            // m_CurvesControl
            // 
            resources.ApplyResources(this.m_CurvesControl, "m_CurvesControl");
            this.m_CurvesControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_CurvesControl.Name = "m_CurvesControl";
            // 
            // ColorAdjustmentsForm
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.m_ManualRadioButton);
            this.Controls.Add(this.m_AutomaticRadioButton);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.m_PreviewBox);
            this.Controls.Add(this.m_ManualPanel);
            this.Controls.Add(this.m_AutoPanel);
            this.KeyPreview = true;
            this.MinimizeBox = false;
            this.Name = "ColorAdjustmentsForm";
            this.ShowInTaskbar = false;
            this.Shown += new System.EventHandler(this.ColorAdjustmentsFormShown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ColorAdjustmentsFormFormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ColorAdjustmentsFormKeyDown);
            this.m_PreviewBox.ResumeLayout(false);
            this.m_LinearModeGroupBox.ResumeLayout(false);
            this.m_LinearModeGroupBox.PerformLayout();
            this.m_ApplyModeGroupBox.ResumeLayout(false);
            this.m_ApplyModeGroupBox.PerformLayout();
            this.m_AlgorithmGroupBox.ResumeLayout(false);
            this.m_AlgorithmGroupBox.PerformLayout();
            this.m_AutoPanel.ResumeLayout(false);
            this.m_AutoPanel.PerformLayout();
            this.m_AdvancedOptionsGroupBox.ResumeLayout(false);
            this.m_ManualPanel.ResumeLayout(false);
            this.m_ManualPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox m_PreviewBox;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.GroupBox m_LinearModeGroupBox;
        private System.Windows.Forms.RadioButton m_PercentilesRadioButton;
        private System.Windows.Forms.RadioButton m_CutoffFractionRadioButton;
        private System.Windows.Forms.GroupBox m_ApplyModeGroupBox;
        private System.Windows.Forms.RadioButton m_ByLuminosityRadioButton;
        private System.Windows.Forms.RadioButton m_ByChannelRadioButton;
        private System.Windows.Forms.GroupBox m_AlgorithmGroupBox;
        private System.Windows.Forms.RadioButton m_NonLinearRadioButton;
        private System.Windows.Forms.RadioButton m_LinearRadioButton;
        private System.Windows.Forms.Panel m_AutoPanel;
        private System.Windows.Forms.CheckBox m_AdvancedOptionsBox;
        private System.Windows.Forms.Panel m_ManualPanel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox m_ChannelBox;
        private System.Windows.Forms.ComboBox m_PresetsBox;
        private CurvesControl m_CurvesControl;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton m_ManualRadioButton;
        private System.Windows.Forms.RadioButton m_AutomaticRadioButton;
        private System.Windows.Forms.GroupBox m_AdvancedOptionsGroupBox;
        private PreviewControl m_PreviewColorAdjustments;
    }
}
