using System.Windows.Forms;
using System.ComponentModel;
using System;

using ZaldeRix.PixScan;
using ZaldeRix.PixIp;
using ZaldeRix.PixIp.Dialogs.Properties;

namespace ZaldeRix.PixIp.Dialogs
{
    partial class ColorAutoDetectionForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;
        private Button buttonOK;
        private Button buttonCancel;
        private GroupBox groupMainSettings;
        private TrackBar trackThreshold;
        private Label label1;
        private GroupBox groupColorDetectType;
        private RadioButton radioRatio;
        private RadioButton radioAmount;
        private CheckBox checkIgnorePaperColor;
        private PictureBox pictureBox2;
        private PictureBox pictureBox1;
        private Label labelThresholdValue;
        private GroupBox groupThresholdSettings;
        private GroupBox groupAlgorithm;
        private Label labelContrastValue;
        private Label labelBrightnessValue;
        private Label label4;
        private TrackBar trackContrast;
        private TrackBar trackBrightness;
        private Label label3;
        private GroupBox groupMode;
        private RadioButton radioGood;
        private RadioButton radioFast;
        private PreviewControl m_PreviewColorAutoDetection;
        private Panel previewPanel;
        private GroupBox PreviewGroupBox;
        private GroupBox groupBox1;
        private RadioButton m_AdvancedRadio;
        private RadioButton m_SimpleRadio;

        #region Component Designer generated code

        /// <summary>
        /// Perform freeing of unused resources.
        /// </summary>
        /// <param name="disposing"><code>true</code> if managed resources
        /// should be disposed; otherwise, <code>false</code>.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ColorAutoDetectionForm));
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.groupMainSettings = new System.Windows.Forms.GroupBox();
            this.groupColorDetectType = new System.Windows.Forms.GroupBox();
            this.radioRatio = new System.Windows.Forms.RadioButton();
            this.radioAmount = new System.Windows.Forms.RadioButton();
            this.checkIgnorePaperColor = new System.Windows.Forms.CheckBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.labelThresholdValue = new System.Windows.Forms.Label();
            this.trackThreshold = new System.Windows.Forms.TrackBar();
            this.label1 = new System.Windows.Forms.Label();
            this.groupThresholdSettings = new System.Windows.Forms.GroupBox();
            this.groupMode = new System.Windows.Forms.GroupBox();
            this.radioGood = new System.Windows.Forms.RadioButton();
            this.radioFast = new System.Windows.Forms.RadioButton();
            this.groupAlgorithm = new System.Windows.Forms.GroupBox();
            this.m_AdvancedRadio = new System.Windows.Forms.RadioButton();
            this.m_SimpleRadio = new System.Windows.Forms.RadioButton();
            this.labelContrastValue = new System.Windows.Forms.Label();
            this.labelBrightnessValue = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.trackContrast = new System.Windows.Forms.TrackBar();
            this.trackBrightness = new System.Windows.Forms.TrackBar();
            this.label3 = new System.Windows.Forms.Label();
            this.previewPanel = new System.Windows.Forms.Panel();
            this.PreviewGroupBox = new System.Windows.Forms.GroupBox();
            this.m_PreviewColorAutoDetection = new ZaldeRix.PixIp.Dialogs.PreviewControl();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupMainSettings.SuspendLayout();
            this.groupColorDetectType.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackThreshold)).BeginInit();
            this.groupThresholdSettings.SuspendLayout();
            this.groupMode.SuspendLayout();
            this.groupAlgorithm.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackContrast)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBrightness)).BeginInit();
            this.previewPanel.SuspendLayout();
            this.PreviewGroupBox.SuspendLayout();
            this.groupBox1.SuspendLayout();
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
            // groupMainSettings
            // 
            this.groupMainSettings.Controls.Add(this.groupColorDetectType);
            this.groupMainSettings.Controls.Add(this.checkIgnorePaperColor);
            this.groupMainSettings.Controls.Add(this.pictureBox2);
            this.groupMainSettings.Controls.Add(this.pictureBox1);
            this.groupMainSettings.Controls.Add(this.labelThresholdValue);
            this.groupMainSettings.Controls.Add(this.trackThreshold);
            this.groupMainSettings.Controls.Add(this.label1);
            resources.ApplyResources(this.groupMainSettings, "groupMainSettings");
            this.groupMainSettings.Name = "groupMainSettings";
            this.groupMainSettings.TabStop = false;
            // 
            // groupColorDetectType
            // 
            this.groupColorDetectType.Controls.Add(this.radioRatio);
            this.groupColorDetectType.Controls.Add(this.radioAmount);
            resources.ApplyResources(this.groupColorDetectType, "groupColorDetectType");
            this.groupColorDetectType.Name = "groupColorDetectType";
            this.groupColorDetectType.TabStop = false;
            // 
            // radioRatio
            // 
            resources.ApplyResources(this.radioRatio, "radioRatio");
            this.radioRatio.Name = "radioRatio";
            this.radioRatio.TabStop = true;
            this.radioRatio.UseVisualStyleBackColor = true;
            this.radioRatio.CheckedChanged += new System.EventHandler(this.RadioButtonDetectTypeStateChanged);
            // 
            // radioAmount
            // 
            resources.ApplyResources(this.radioAmount, "radioAmount");
            this.radioAmount.Name = "radioAmount";
            this.radioAmount.TabStop = true;
            this.radioAmount.UseVisualStyleBackColor = true;
            this.radioAmount.CheckedChanged += new System.EventHandler(this.RadioButtonDetectTypeStateChanged);
            // 
            // checkIgnorePaperColor
            // 
            resources.ApplyResources(this.checkIgnorePaperColor, "checkIgnorePaperColor");
            this.checkIgnorePaperColor.Name = "checkIgnorePaperColor";
            this.checkIgnorePaperColor.UseVisualStyleBackColor = true;
            this.checkIgnorePaperColor.CheckedChanged += new System.EventHandler(this.FilterSettingsChanged);
            // 
            // pictureBox2
            // 
            resources.ApplyResources(this.pictureBox2, "pictureBox2");
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.TabStop = false;
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // labelThresholdValue
            // 
            resources.ApplyResources(this.labelThresholdValue, "labelThresholdValue");
            this.labelThresholdValue.Name = "labelThresholdValue";
            // 
            // trackThreshold
            // 
            resources.ApplyResources(this.trackThreshold, "trackThreshold");
            this.trackThreshold.Maximum = 100;
            this.trackThreshold.Name = "trackThreshold";
            this.trackThreshold.TickFrequency = 10;
            this.trackThreshold.MouseCaptureChanged += new System.EventHandler(this.FilterSettingsChanged);
            this.trackThreshold.ValueChanged += new System.EventHandler(this.trackThreshold_ValueChanged);
            this.trackThreshold.KeyUp += new System.Windows.Forms.KeyEventHandler(this.track_KeyUp);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // groupThresholdSettings
            // 
            this.groupThresholdSettings.Controls.Add(this.groupMode);
            this.groupThresholdSettings.Controls.Add(this.groupAlgorithm);
            this.groupThresholdSettings.Controls.Add(this.labelContrastValue);
            this.groupThresholdSettings.Controls.Add(this.labelBrightnessValue);
            this.groupThresholdSettings.Controls.Add(this.label4);
            this.groupThresholdSettings.Controls.Add(this.trackContrast);
            this.groupThresholdSettings.Controls.Add(this.trackBrightness);
            this.groupThresholdSettings.Controls.Add(this.label3);
            resources.ApplyResources(this.groupThresholdSettings, "groupThresholdSettings");
            this.groupThresholdSettings.Name = "groupThresholdSettings";
            this.groupThresholdSettings.TabStop = false;
            // 
            // groupMode
            // 
            this.groupMode.Controls.Add(this.radioGood);
            this.groupMode.Controls.Add(this.radioFast);
            resources.ApplyResources(this.groupMode, "groupMode");
            this.groupMode.Name = "groupMode";
            this.groupMode.TabStop = false;
            // 
            // radioGood
            // 
            resources.ApplyResources(this.radioGood, "radioGood");
            this.radioGood.Name = "radioGood";
            this.radioGood.TabStop = true;
            this.radioGood.UseVisualStyleBackColor = true;
            this.radioGood.CheckedChanged += new System.EventHandler(this.RadioButtonQualityStateChanged);
            // 
            // radioFast
            // 
            resources.ApplyResources(this.radioFast, "radioFast");
            this.radioFast.Name = "radioFast";
            this.radioFast.TabStop = true;
            this.radioFast.UseVisualStyleBackColor = true;
            this.radioFast.CheckedChanged += new System.EventHandler(this.RadioButtonQualityStateChanged);
            // 
            // groupAlgorithm
            // 
            this.groupAlgorithm.Controls.Add(this.m_AdvancedRadio);
            this.groupAlgorithm.Controls.Add(this.m_SimpleRadio);
            resources.ApplyResources(this.groupAlgorithm, "groupAlgorithm");
            this.groupAlgorithm.Name = "groupAlgorithm";
            this.groupAlgorithm.TabStop = false;
            // 
            // m_AdvancedRadio
            // 
            resources.ApplyResources(this.m_AdvancedRadio, "m_AdvancedRadio");
            this.m_AdvancedRadio.Name = "m_AdvancedRadio";
            this.m_AdvancedRadio.TabStop = true;
            this.m_AdvancedRadio.UseVisualStyleBackColor = true;
            this.m_AdvancedRadio.CheckedChanged += new System.EventHandler(this.SimpleAdvancedCheckedChanged);
            // 
            // m_SimpleRadio
            // 
            resources.ApplyResources(this.m_SimpleRadio, "m_SimpleRadio");
            this.m_SimpleRadio.Name = "m_SimpleRadio";
            this.m_SimpleRadio.TabStop = true;
            this.m_SimpleRadio.UseVisualStyleBackColor = true;
            this.m_SimpleRadio.CheckedChanged += new System.EventHandler(this.SimpleAdvancedCheckedChanged);
            // 
            // labelContrastValue
            // 
            resources.ApplyResources(this.labelContrastValue, "labelContrastValue");
            this.labelContrastValue.Name = "labelContrastValue";
            // 
            // labelBrightnessValue
            // 
            resources.ApplyResources(this.labelBrightnessValue, "labelBrightnessValue");
            this.labelBrightnessValue.Name = "labelBrightnessValue";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // trackContrast
            // 
            resources.ApplyResources(this.trackContrast, "trackContrast");
            this.trackContrast.Maximum = 100;
            this.trackContrast.Name = "trackContrast";
            this.trackContrast.TickFrequency = 10;
            this.trackContrast.MouseCaptureChanged += new System.EventHandler(this.FilterSettingsChanged);
            this.trackContrast.ValueChanged += new System.EventHandler(this.trackContrast_ValueChanged);
            this.trackContrast.KeyUp += new System.Windows.Forms.KeyEventHandler(this.track_KeyUp);
            // 
            // trackBrightness
            // 
            resources.ApplyResources(this.trackBrightness, "trackBrightness");
            this.trackBrightness.Maximum = 100;
            this.trackBrightness.Name = "trackBrightness";
            this.trackBrightness.TickFrequency = 10;
            this.trackBrightness.MouseCaptureChanged += new System.EventHandler(this.FilterSettingsChanged);
            this.trackBrightness.ValueChanged += new System.EventHandler(this.trackBrightness_ValueChanged);
            this.trackBrightness.KeyUp += new System.Windows.Forms.KeyEventHandler(this.track_KeyUp);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // previewPanel
            // 
            resources.ApplyResources(this.previewPanel, "previewPanel");
            this.previewPanel.Controls.Add(this.PreviewGroupBox);
            this.previewPanel.MinimumSize = new System.Drawing.Size(271, 353);
            this.previewPanel.Name = "previewPanel";
            // 
            // PreviewGroupBox
            // 
            resources.ApplyResources(this.PreviewGroupBox, "PreviewGroupBox");
            this.PreviewGroupBox.Controls.Add(this.m_PreviewColorAutoDetection);
            this.PreviewGroupBox.Name = "PreviewGroupBox";
            this.PreviewGroupBox.TabStop = false;
            // 
            // m_PreviewColorAutoDetection
            // 
            resources.ApplyResources(this.m_PreviewColorAutoDetection, "m_PreviewColorAutoDetection");
            this.m_PreviewColorAutoDetection.ApplyFilterChanging = true;
            this.m_PreviewColorAutoDetection.BackColor = System.Drawing.SystemColors.Control;
            this.m_PreviewColorAutoDetection.Image = null;
            this.m_PreviewColorAutoDetection.Name = "m_PreviewColorAutoDetection";
            this.m_PreviewColorAutoDetection.RegionSupport = false;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.groupMainSettings);
            this.groupBox1.Controls.Add(this.groupThresholdSettings);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // ColorAutoDetectionForm
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CausesValidation = false;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.previewPanel);
            this.KeyPreview = true;
            this.MinimizeBox = false;
            this.Name = "ColorAutoDetectionForm";
            this.ShowInTaskbar = false;
            this.Shown += new System.EventHandler(this.ColorAutoDetectionForm_Shown);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ColorAutoDetectionForm_KeyDown);
            this.groupMainSettings.ResumeLayout(false);
            this.groupMainSettings.PerformLayout();
            this.groupColorDetectType.ResumeLayout(false);
            this.groupColorDetectType.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackThreshold)).EndInit();
            this.groupThresholdSettings.ResumeLayout(false);
            this.groupThresholdSettings.PerformLayout();
            this.groupMode.ResumeLayout(false);
            this.groupMode.PerformLayout();
            this.groupAlgorithm.ResumeLayout(false);
            this.groupAlgorithm.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackContrast)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBrightness)).EndInit();
            this.previewPanel.ResumeLayout(false);
            this.PreviewGroupBox.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
