using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZaldeRix.PixIp.Dialogs
{
    public partial class BackgroundDropoutForm
    {

        
        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BackgroundDropoutForm));
			this.groupMode = new System.Windows.Forms.GroupBox();
			this.pictureColor = new System.Windows.Forms.PictureBox();
			this.buttonChange = new System.Windows.Forms.Button();
			this.radioReplace = new System.Windows.Forms.RadioButton();
			this.radioSmooth = new System.Windows.Forms.RadioButton();
			this.labelSensitivity = new System.Windows.Forms.Label();
			this.trackSensetivity = new System.Windows.Forms.TrackBar();
			this.labelSensMin = new System.Windows.Forms.Label();
			this.labelSensMax = new System.Windows.Forms.Label();
			this.labelSensCurr = new System.Windows.Forms.Label();
			this.labelSensZero = new System.Windows.Forms.Label();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.groupBoxSensivity = new System.Windows.Forms.GroupBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.m_PreviewBackgroundDropout = new ZaldeRix.PixIp.Dialogs.PreviewControl();
			this.previewPanel = new System.Windows.Forms.Panel();
			this.backgroundDropoutSettingsGroupBox = new System.Windows.Forms.GroupBox();
			this.groupMode.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureColor)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackSensetivity)).BeginInit();
			this.groupBoxSensivity.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.previewPanel.SuspendLayout();
			this.backgroundDropoutSettingsGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupMode
			// 
			this.groupMode.Controls.Add(this.pictureColor);
			this.groupMode.Controls.Add(this.buttonChange);
			this.groupMode.Controls.Add(this.radioReplace);
			this.groupMode.Controls.Add(this.radioSmooth);
			resources.ApplyResources(this.groupMode, "groupMode");
			this.groupMode.Name = "groupMode";
			this.groupMode.TabStop = false;
			// 
			// pictureColor
			// 
			this.pictureColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			resources.ApplyResources(this.pictureColor, "pictureColor");
			this.pictureColor.Name = "pictureColor";
			this.pictureColor.TabStop = false;
			// 
			// buttonChange
			// 
			resources.ApplyResources(this.buttonChange, "buttonChange");
			this.buttonChange.Name = "buttonChange";
			this.buttonChange.UseVisualStyleBackColor = true;
			this.buttonChange.Click += new System.EventHandler(this.buttonChange_Click);
			// 
			// radioReplace
			// 
			resources.ApplyResources(this.radioReplace, "radioReplace");
			this.radioReplace.Name = "radioReplace";
			this.radioReplace.TabStop = true;
			this.radioReplace.UseVisualStyleBackColor = true;
			this.radioReplace.CheckedChanged += new System.EventHandler(this.radioReplace_CheckedChanged);
			// 
			// radioSmooth
			// 
			resources.ApplyResources(this.radioSmooth, "radioSmooth");
			this.radioSmooth.Name = "radioSmooth";
			this.radioSmooth.TabStop = true;
			this.radioSmooth.UseVisualStyleBackColor = true;
			this.radioSmooth.CheckedChanged += new System.EventHandler(this.radioSmooth_CheckedChanged);
			// 
			// labelSensitivity
			// 
			resources.ApplyResources(this.labelSensitivity, "labelSensitivity");
			this.labelSensitivity.Name = "labelSensitivity";
			// 
			// trackSensetivity
			// 
			resources.ApplyResources(this.trackSensetivity, "trackSensetivity");
			this.trackSensetivity.Maximum = 20;
			this.trackSensetivity.Minimum = -20;
			this.trackSensetivity.Name = "trackSensetivity";
			this.trackSensetivity.MouseCaptureChanged += new System.EventHandler(this.FilterSettingsChanged);
			this.trackSensetivity.ValueChanged += new System.EventHandler(this.trackSensetivity_ValueChanged);
			this.trackSensetivity.KeyUp += new System.Windows.Forms.KeyEventHandler(this.trackSensetivity_KeyUp);
			// 
			// labelSensMin
			// 
			resources.ApplyResources(this.labelSensMin, "labelSensMin");
			this.labelSensMin.Name = "labelSensMin";
			// 
			// labelSensMax
			// 
			resources.ApplyResources(this.labelSensMax, "labelSensMax");
			this.labelSensMax.Name = "labelSensMax";
			// 
			// labelSensCurr
			// 
			resources.ApplyResources(this.labelSensCurr, "labelSensCurr");
			this.labelSensCurr.Name = "labelSensCurr";
			// 
			// labelSensZero
			// 
			resources.ApplyResources(this.labelSensZero, "labelSensZero");
			this.labelSensZero.Name = "labelSensZero";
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
			// groupBoxSensivity
			// 
			this.groupBoxSensivity.Controls.Add(this.labelSensitivity);
			this.groupBoxSensivity.Controls.Add(this.trackSensetivity);
			this.groupBoxSensivity.Controls.Add(this.labelSensMin);
			this.groupBoxSensivity.Controls.Add(this.labelSensMax);
			this.groupBoxSensivity.Controls.Add(this.labelSensZero);
			this.groupBoxSensivity.Controls.Add(this.labelSensCurr);
			resources.ApplyResources(this.groupBoxSensivity, "groupBoxSensivity");
			this.groupBoxSensivity.Name = "groupBoxSensivity";
			this.groupBoxSensivity.TabStop = false;
			// 
			// groupBox1
			// 
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Controls.Add(this.m_PreviewBackgroundDropout);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// m_PreviewBackgroundDropout
			// 
			resources.ApplyResources(this.m_PreviewBackgroundDropout, "m_PreviewBackgroundDropout");
			this.m_PreviewBackgroundDropout.ApplyFilterChanging = true;
			this.m_PreviewBackgroundDropout.BackColor = System.Drawing.Color.Transparent;
			this.m_PreviewBackgroundDropout.Image = null;
			this.m_PreviewBackgroundDropout.Name = "m_PreviewBackgroundDropout";
			this.m_PreviewBackgroundDropout.RegionSupport = false;
			// 
			// previewPanel
			// 
			resources.ApplyResources(this.previewPanel, "previewPanel");
			this.previewPanel.Controls.Add(this.groupBox1);
			this.previewPanel.MinimumSize = new System.Drawing.Size(261, 378);
			this.previewPanel.Name = "previewPanel";
			// 
			// backgroundDropoutSettingsGroupBox
			// 
			this.backgroundDropoutSettingsGroupBox.Controls.Add(this.groupMode);
			this.backgroundDropoutSettingsGroupBox.Controls.Add(this.groupBoxSensivity);
			resources.ApplyResources(this.backgroundDropoutSettingsGroupBox, "backgroundDropoutSettingsGroupBox");
			this.backgroundDropoutSettingsGroupBox.Name = "backgroundDropoutSettingsGroupBox";
			this.backgroundDropoutSettingsGroupBox.TabStop = false;
			// 
			// BackgroundDropoutForm
			// 
			this.AcceptButton = this.buttonOK;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.backgroundDropoutSettingsGroupBox);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.previewPanel);
			this.KeyPreview = true;
			this.MinimizeBox = false;
			this.Name = "BackgroundDropoutForm";
			this.ShowInTaskbar = false;
			this.Shown += new System.EventHandler(this.BackgroundDropoutForm_Shown);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.BackgroundDropoutForm_KeyDown);
			this.groupMode.ResumeLayout(false);
			this.groupMode.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureColor)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackSensetivity)).EndInit();
			this.groupBoxSensivity.ResumeLayout(false);
			this.groupBoxSensivity.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.previewPanel.ResumeLayout(false);
			this.backgroundDropoutSettingsGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);

        }
        
        #endregion
        
        #region Private members

        private bool m_RestoreState = true;
		private bool m_Expanded = true;
        
        private IContainer components;
        private GroupBox groupMode;
        private Button buttonChange;
        private RadioButton radioReplace;
        private RadioButton radioSmooth;
        private Label labelSensitivity;
        private TrackBar trackSensetivity;
        private Label labelSensMin;
        private Label labelSensMax;
        private Label labelSensCurr;
        private Label labelSensZero;
        private Button buttonCancel;
        private Button buttonOK;
        private PictureBox pictureColor;
        private GroupBox groupBoxSensivity;
        private BackgroundDropout m_Filter = null;
        private ColorDialog m_ColorChangeDialog = null;
        private GroupBox groupBox1;
		private PreviewControl m_PreviewBackgroundDropout;
		private System.Windows.Forms.Panel previewPanel;
		private System.Windows.Forms.GroupBox backgroundDropoutSettingsGroupBox;

        #endregion
    }
}
