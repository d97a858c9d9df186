namespace ZaldeRix.PixIp.Dialogs
{
    partial class DeskewForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeskewForm));
            this.groupBoxMode = new System.Windows.Forms.GroupBox();
            this.radioGraphic = new System.Windows.Forms.RadioButton();
            this.radioText = new System.Windows.Forms.RadioButton();
            this.groupBoxFillColor = new System.Windows.Forms.GroupBox();
            this.radioWhite = new System.Windows.Forms.RadioButton();
            this.radioBlack = new System.Windows.Forms.RadioButton();
            this.groupBoxOperatingMode = new System.Windows.Forms.GroupBox();
            this.radioDetectAngle = new System.Windows.Forms.RadioButton();
            this.radioFixedAngle = new System.Windows.Forms.RadioButton();
            this.radioDetectAndDeskew = new System.Windows.Forms.RadioButton();
            this.groupBoxDirection = new System.Windows.Forms.GroupBox();
            this.radioBoth = new System.Windows.Forms.RadioButton();
            this.radioVertical = new System.Windows.Forms.RadioButton();
            this.radioHorizontal = new System.Windows.Forms.RadioButton();
            this.groupBoxQuality = new System.Windows.Forms.GroupBox();
            this.radioGood = new System.Windows.Forms.RadioButton();
            this.radioFast = new System.Windows.Forms.RadioButton();
            this.labelFixedAngle = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.numericFixedAngle = new System.Windows.Forms.NumericUpDown();
            this.previewPanel = new System.Windows.Forms.Panel();
            this.previewGroupBox = new System.Windows.Forms.GroupBox();
            this.groupBoxDeskewSettings = new System.Windows.Forms.GroupBox();
            this.panelSettings = new System.Windows.Forms.Panel();
            this.numericMinAngle = new System.Windows.Forms.NumericUpDown();
            this.labelIgnoreAngle = new System.Windows.Forms.Label();
            this.checkBoxShear = new System.Windows.Forms.CheckBox();
            this.panelAnalyzeArea = new System.Windows.Forms.Panel();
            this.labelArea = new System.Windows.Forms.Label();
            this.numericArea = new System.Windows.Forms.NumericUpDown();
            this.labelMaxAngle = new System.Windows.Forms.Label();
            this.numericMaxAngle = new System.Windows.Forms.NumericUpDown();
            this.m_PreviewDeskew = new PreviewControl();
            this.groupBoxMode.SuspendLayout();
            this.groupBoxFillColor.SuspendLayout();
            this.groupBoxOperatingMode.SuspendLayout();
            this.groupBoxDirection.SuspendLayout();
            this.groupBoxQuality.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericFixedAngle)).BeginInit();
            this.previewPanel.SuspendLayout();
            this.previewGroupBox.SuspendLayout();
            this.groupBoxDeskewSettings.SuspendLayout();
            this.panelSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericMinAngle)).BeginInit();
            this.panelAnalyzeArea.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericArea)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericMaxAngle)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBoxMode
            // 
            this.groupBoxMode.Controls.Add(this.radioGraphic);
            this.groupBoxMode.Controls.Add(this.radioText);
            resources.ApplyResources(this.groupBoxMode, "groupBoxMode");
            this.groupBoxMode.Name = "groupBoxMode";
            this.groupBoxMode.TabStop = false;
            // 
            // radioGraphic
            // 
            resources.ApplyResources(this.radioGraphic, "radioGraphic");
            this.radioGraphic.Name = "radioGraphic";
            this.radioGraphic.TabStop = true;
            this.radioGraphic.UseVisualStyleBackColor = true;
            this.radioGraphic.CheckedChanged += new System.EventHandler(this.RadioModeStateChanged);
            // 
            // radioText
            // 
            resources.ApplyResources(this.radioText, "radioText");
            this.radioText.Name = "radioText";
            this.radioText.TabStop = true;
            this.radioText.UseVisualStyleBackColor = true;
            this.radioText.CheckedChanged += new System.EventHandler(this.RadioModeStateChanged);
            // 
            // groupBoxFillColor
            // 
            this.groupBoxFillColor.Controls.Add(this.radioWhite);
            this.groupBoxFillColor.Controls.Add(this.radioBlack);
            resources.ApplyResources(this.groupBoxFillColor, "groupBoxFillColor");
            this.groupBoxFillColor.Name = "groupBoxFillColor";
            this.groupBoxFillColor.TabStop = false;
            // 
            // radioWhite
            // 
            resources.ApplyResources(this.radioWhite, "radioWhite");
            this.radioWhite.Name = "radioWhite";
            this.radioWhite.TabStop = true;
            this.radioWhite.UseVisualStyleBackColor = true;
            this.radioWhite.CheckedChanged += new System.EventHandler(this.RadioFillColorStateChanged);
            // 
            // radioBlack
            // 
            resources.ApplyResources(this.radioBlack, "radioBlack");
            this.radioBlack.Name = "radioBlack";
            this.radioBlack.TabStop = true;
            this.radioBlack.UseVisualStyleBackColor = true;
            this.radioBlack.CheckedChanged += new System.EventHandler(this.RadioFillColorStateChanged);
            // 
            // groupBoxOperatingMode
            // 
            this.groupBoxOperatingMode.Controls.Add(this.radioDetectAngle);
            this.groupBoxOperatingMode.Controls.Add(this.radioFixedAngle);
            this.groupBoxOperatingMode.Controls.Add(this.radioDetectAndDeskew);
            resources.ApplyResources(this.groupBoxOperatingMode, "groupBoxOperatingMode");
            this.groupBoxOperatingMode.Name = "groupBoxOperatingMode";
            this.groupBoxOperatingMode.TabStop = false;
            // 
            // radioDetectAngle
            // 
            resources.ApplyResources(this.radioDetectAngle, "radioDetectAngle");
            this.radioDetectAngle.Name = "radioDetectAngle";
            this.radioDetectAngle.TabStop = true;
            this.radioDetectAngle.UseVisualStyleBackColor = true;
            this.radioDetectAngle.CheckedChanged += new System.EventHandler(this.RadioOperationModeStateChanged);
            // 
            // radioFixedAngle
            // 
            resources.ApplyResources(this.radioFixedAngle, "radioFixedAngle");
            this.radioFixedAngle.Name = "radioFixedAngle";
            this.radioFixedAngle.TabStop = true;
            this.radioFixedAngle.UseVisualStyleBackColor = true;
            this.radioFixedAngle.CheckedChanged += new System.EventHandler(this.RadioOperationModeStateChanged);
            // 
            // radioDetectAndDeskew
            // 
            resources.ApplyResources(this.radioDetectAndDeskew, "radioDetectAndDeskew");
            this.radioDetectAndDeskew.Name = "radioDetectAndDeskew";
            this.radioDetectAndDeskew.TabStop = true;
            this.radioDetectAndDeskew.UseVisualStyleBackColor = true;
            this.radioDetectAndDeskew.CheckedChanged += new System.EventHandler(this.RadioOperationModeStateChanged);
            // 
            // groupBoxDirection
            // 
            this.groupBoxDirection.Controls.Add(this.radioBoth);
            this.groupBoxDirection.Controls.Add(this.radioVertical);
            this.groupBoxDirection.Controls.Add(this.radioHorizontal);
            resources.ApplyResources(this.groupBoxDirection, "groupBoxDirection");
            this.groupBoxDirection.Name = "groupBoxDirection";
            this.groupBoxDirection.TabStop = false;
            // 
            // radioBoth
            // 
            resources.ApplyResources(this.radioBoth, "radioBoth");
            this.radioBoth.Name = "radioBoth";
            this.radioBoth.TabStop = true;
            this.radioBoth.UseVisualStyleBackColor = true;
            this.radioBoth.CheckedChanged += new System.EventHandler(this.RadioDirectionStateChanged);
            // 
            // radioVertical
            // 
            resources.ApplyResources(this.radioVertical, "radioVertical");
            this.radioVertical.Name = "radioVertical";
            this.radioVertical.TabStop = true;
            this.radioVertical.UseVisualStyleBackColor = true;
            this.radioVertical.CheckedChanged += new System.EventHandler(this.RadioDirectionStateChanged);
            // 
            // radioHorizontal
            // 
            resources.ApplyResources(this.radioHorizontal, "radioHorizontal");
            this.radioHorizontal.Name = "radioHorizontal";
            this.radioHorizontal.TabStop = true;
            this.radioHorizontal.UseVisualStyleBackColor = true;
            this.radioHorizontal.CheckedChanged += new System.EventHandler(this.RadioDirectionStateChanged);
            // 
            // groupBoxQuality
            // 
            this.groupBoxQuality.Controls.Add(this.radioGood);
            this.groupBoxQuality.Controls.Add(this.radioFast);
            resources.ApplyResources(this.groupBoxQuality, "groupBoxQuality");
            this.groupBoxQuality.Name = "groupBoxQuality";
            this.groupBoxQuality.TabStop = false;
            // 
            // radioGood
            // 
            resources.ApplyResources(this.radioGood, "radioGood");
            this.radioGood.Name = "radioGood";
            this.radioGood.TabStop = true;
            this.radioGood.UseVisualStyleBackColor = true;
            this.radioGood.CheckedChanged += new System.EventHandler(this.RadioQualityStateChanged);
            // 
            // radioFast
            // 
            resources.ApplyResources(this.radioFast, "radioFast");
            this.radioFast.Name = "radioFast";
            this.radioFast.TabStop = true;
            this.radioFast.UseVisualStyleBackColor = true;
            this.radioFast.CheckedChanged += new System.EventHandler(this.RadioQualityStateChanged);
            // 
            // labelFixedAngle
            // 
            resources.ApplyResources(this.labelFixedAngle, "labelFixedAngle");
            this.labelFixedAngle.Name = "labelFixedAngle";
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
            // numericFixedAngle
            // 
            this.numericFixedAngle.DecimalPlaces = 2;
            resources.ApplyResources(this.numericFixedAngle, "numericFixedAngle");
            this.numericFixedAngle.Maximum = new decimal(new int[] {
            10000000,
            0,
            0,
            0});
            this.numericFixedAngle.Minimum = new decimal(new int[] {
            10000000,
            0,
            0,
            -2147483648});
            this.numericFixedAngle.Name = "numericFixedAngle";
            this.numericFixedAngle.Validating += new System.ComponentModel.CancelEventHandler(this.numericUpDownDeskew_Validating);
            this.numericFixedAngle.KeyUp += new System.Windows.Forms.KeyEventHandler(this.numericUpDownDeskew_KeyUp);
            this.numericFixedAngle.MouseDown += new System.Windows.Forms.MouseEventHandler(this.numericUpDownDeskew_MouseDown);
            this.numericFixedAngle.MouseUp += new System.Windows.Forms.MouseEventHandler(this.numericUpDownDeskew_MouseUp);
            this.numericFixedAngle.KeyDown += new System.Windows.Forms.KeyEventHandler(this.numericUpDownDeskew_KeyDown);
            // 
            // previewPanel
            // 
            resources.ApplyResources(this.previewPanel, "previewPanel");
            this.previewPanel.Controls.Add(this.previewGroupBox);
            this.previewPanel.MinimumSize = new System.Drawing.Size(271, 385);
            this.previewPanel.Name = "previewPanel";
            // 
            // previewGroupBox
            // 
            resources.ApplyResources(this.previewGroupBox, "previewGroupBox");
            this.previewGroupBox.Controls.Add(this.m_PreviewDeskew);
            this.previewGroupBox.Name = "previewGroupBox";
            this.previewGroupBox.TabStop = false;
            // 
            // groupBoxDeskewSettings
            // 
            resources.ApplyResources(this.groupBoxDeskewSettings, "groupBoxDeskewSettings");
            this.groupBoxDeskewSettings.Controls.Add(this.panelSettings);
            this.groupBoxDeskewSettings.Controls.Add(this.groupBoxOperatingMode);
            this.groupBoxDeskewSettings.Name = "groupBoxDeskewSettings";
            this.groupBoxDeskewSettings.TabStop = false;
            // 
            // panelSettings
            // 
            resources.ApplyResources(this.panelSettings, "panelSettings");
            this.panelSettings.Controls.Add(this.numericFixedAngle);
            this.panelSettings.Controls.Add(this.numericMinAngle);
            this.panelSettings.Controls.Add(this.labelFixedAngle);
            this.panelSettings.Controls.Add(this.labelIgnoreAngle);
            this.panelSettings.Controls.Add(this.groupBoxFillColor);
            this.panelSettings.Controls.Add(this.checkBoxShear);
            this.panelSettings.Controls.Add(this.groupBoxDirection);
            this.panelSettings.Controls.Add(this.groupBoxQuality);
            this.panelSettings.Controls.Add(this.groupBoxMode);
            this.panelSettings.Controls.Add(this.panelAnalyzeArea);
            this.panelSettings.Name = "panelSettings";
            // 
            // numericMinAngle
            // 
            resources.ApplyResources(this.numericMinAngle, "numericMinAngle");
            this.numericMinAngle.Maximum = new decimal(new int[] {
            45,
            0,
            0,
            0});
            this.numericMinAngle.Name = "numericMinAngle";
            this.numericMinAngle.ValueChanged += new System.EventHandler(this.numericMinAngle_ValueChanged);
            // 
            // labelIgnoreAngle
            // 
            resources.ApplyResources(this.labelIgnoreAngle, "labelIgnoreAngle");
            this.labelIgnoreAngle.Name = "labelIgnoreAngle";
            // 
            // checkBoxShear
            // 
            resources.ApplyResources(this.checkBoxShear, "checkBoxShear");
            this.checkBoxShear.Name = "checkBoxShear";
            this.checkBoxShear.UseVisualStyleBackColor = true;
            this.checkBoxShear.CheckedChanged += new System.EventHandler(this.checkBoxShear_CheckedChanged);
            // 
            // panelAnalyzeArea
            // 
            this.panelAnalyzeArea.Controls.Add(this.labelArea);
            this.panelAnalyzeArea.Controls.Add(this.numericArea);
            this.panelAnalyzeArea.Controls.Add(this.labelMaxAngle);
            this.panelAnalyzeArea.Controls.Add(this.numericMaxAngle);
            resources.ApplyResources(this.panelAnalyzeArea, "panelAnalyzeArea");
            this.panelAnalyzeArea.Name = "panelAnalyzeArea";
            // 
            // labelArea
            // 
            resources.ApplyResources(this.labelArea, "labelArea");
            this.labelArea.Name = "labelArea";
            // 
            // numericArea
            // 
            resources.ApplyResources(this.numericArea, "numericArea");
            this.numericArea.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericArea.Name = "numericArea";
            this.numericArea.Value = new decimal(new int[] {
            80,
            0,
            0,
            0});
            this.numericArea.ValueChanged += new System.EventHandler(this.numericArea_ValueChanged);
            // 
            // labelMaxAngle
            // 
            resources.ApplyResources(this.labelMaxAngle, "labelMaxAngle");
            this.labelMaxAngle.Name = "labelMaxAngle";
            // 
            // numericMaxAngle
            // 
            resources.ApplyResources(this.numericMaxAngle, "numericMaxAngle");
            this.numericMaxAngle.Maximum = new decimal(new int[] {
            45,
            0,
            0,
            0});
            this.numericMaxAngle.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericMaxAngle.Name = "numericMaxAngle";
            this.numericMaxAngle.Value = new decimal(new int[] {
            45,
            0,
            0,
            0});
            this.numericMaxAngle.ValueChanged += new System.EventHandler(this.numericMaxAngle_ValueChanged);
            // 
            // m_PreviewDeskew
            // 
            resources.ApplyResources(this.m_PreviewDeskew, "m_PreviewDeskew");
            this.m_PreviewDeskew.ApplyFilterChanging = true;
            this.m_PreviewDeskew.BackColor = System.Drawing.SystemColors.Control;
            this.m_PreviewDeskew.Image = null;
            this.m_PreviewDeskew.Name = "m_PreviewDeskew";
            this.m_PreviewDeskew.RegionSupport = false;
            // 
            // DeskewForm
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxDeskewSettings);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.previewPanel);
            this.KeyPreview = true;
            this.MinimizeBox = false;
            this.Name = "DeskewForm";
            this.ShowInTaskbar = false;
            this.Shown += new System.EventHandler(this.DeskewForm_Shown);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DeskewForm_KeyDown);
            this.groupBoxMode.ResumeLayout(false);
            this.groupBoxMode.PerformLayout();
            this.groupBoxFillColor.ResumeLayout(false);
            this.groupBoxFillColor.PerformLayout();
            this.groupBoxOperatingMode.ResumeLayout(false);
            this.groupBoxOperatingMode.PerformLayout();
            this.groupBoxDirection.ResumeLayout(false);
            this.groupBoxDirection.PerformLayout();
            this.groupBoxQuality.ResumeLayout(false);
            this.groupBoxQuality.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericFixedAngle)).EndInit();
            this.previewPanel.ResumeLayout(false);
            this.previewGroupBox.ResumeLayout(false);
            this.groupBoxDeskewSettings.ResumeLayout(false);
            this.groupBoxDeskewSettings.PerformLayout();
            this.panelSettings.ResumeLayout(false);
            this.panelSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericMinAngle)).EndInit();
            this.panelAnalyzeArea.ResumeLayout(false);
            this.panelAnalyzeArea.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericArea)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericMaxAngle)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.GroupBox groupBoxMode;
        private System.Windows.Forms.RadioButton radioGraphic;
        private System.Windows.Forms.RadioButton radioText;
        private System.Windows.Forms.GroupBox groupBoxFillColor;
        private System.Windows.Forms.GroupBox groupBoxOperatingMode;
        private System.Windows.Forms.RadioButton radioDetectAngle;
        private System.Windows.Forms.RadioButton radioFixedAngle;
        private System.Windows.Forms.RadioButton radioDetectAndDeskew;
        private System.Windows.Forms.GroupBox groupBoxDirection;
        private System.Windows.Forms.GroupBox groupBoxQuality;
        private System.Windows.Forms.Label labelFixedAngle;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.RadioButton radioWhite;
        private System.Windows.Forms.RadioButton radioBlack;
        private System.Windows.Forms.RadioButton radioBoth;
        private System.Windows.Forms.RadioButton radioVertical;
        private System.Windows.Forms.RadioButton radioHorizontal;
        private System.Windows.Forms.RadioButton radioGood;
        private System.Windows.Forms.RadioButton radioFast;
        private PreviewControl m_PreviewDeskew;
        private System.Windows.Forms.NumericUpDown numericFixedAngle;
        private System.Windows.Forms.Panel previewPanel;
        private System.Windows.Forms.GroupBox previewGroupBox;
        private System.Windows.Forms.GroupBox groupBoxDeskewSettings;
        private System.Windows.Forms.CheckBox checkBoxShear;
        private System.Windows.Forms.Panel panelSettings;
        private System.Windows.Forms.Label labelIgnoreAngle;
        private System.Windows.Forms.NumericUpDown numericMinAngle;
        private System.Windows.Forms.NumericUpDown numericMaxAngle;
        private System.Windows.Forms.NumericUpDown numericArea;
        private System.Windows.Forms.Label labelMaxAngle;
        private System.Windows.Forms.Label labelArea;
        private System.Windows.Forms.Panel panelAnalyzeArea;
    }
}
