namespace ZaldeRix.PixIp.Dialogs
{
	partial class ErosionForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private readonly System.ComponentModel.IContainer components = null;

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

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErosionForm));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.checkDiagonal = new System.Windows.Forms.CheckBox();
			this.checkVertical = new System.Windows.Forms.CheckBox();
			this.checkHorizontal = new System.Windows.Forms.CheckBox();
			this.labelNumberOfPasses = new System.Windows.Forms.Label();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOk = new System.Windows.Forms.Button();
			this.numericUpDownPasses = new System.Windows.Forms.NumericUpDown();
			this.previewPanel = new System.Windows.Forms.Panel();
			this.previewGroupBox = new System.Windows.Forms.GroupBox();
			this.m_PreviewErosion = new PreviewControl();
			this.erosionSettingsGroupBox = new System.Windows.Forms.GroupBox();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownPasses)).BeginInit();
			this.previewPanel.SuspendLayout();
			this.previewGroupBox.SuspendLayout();
			this.erosionSettingsGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.checkDiagonal);
			this.groupBox1.Controls.Add(this.checkVertical);
			this.groupBox1.Controls.Add(this.checkHorizontal);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// checkDiagonal
			// 
			resources.ApplyResources(this.checkDiagonal, "checkDiagonal");
			this.checkDiagonal.Name = "checkDiagonal";
			this.checkDiagonal.UseVisualStyleBackColor = true;
			this.checkDiagonal.CheckedChanged += new System.EventHandler(this.FilterSettingsChanged);
			// 
			// checkVertical
			// 
			resources.ApplyResources(this.checkVertical, "checkVertical");
			this.checkVertical.Name = "checkVertical";
			this.checkVertical.UseVisualStyleBackColor = true;
			this.checkVertical.CheckedChanged += new System.EventHandler(this.FilterSettingsChanged);
			// 
			// checkHorizontal
			// 
			resources.ApplyResources(this.checkHorizontal, "checkHorizontal");
			this.checkHorizontal.Name = "checkHorizontal";
			this.checkHorizontal.UseVisualStyleBackColor = true;
			this.checkHorizontal.CheckedChanged += new System.EventHandler(this.FilterSettingsChanged);
			// 
			// labelNumberOfPasses
			// 
			resources.ApplyResources(this.labelNumberOfPasses, "labelNumberOfPasses");
			this.labelNumberOfPasses.Name = "labelNumberOfPasses";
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
			// buttonOk
			// 
			resources.ApplyResources(this.buttonOk, "buttonOk");
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.UseVisualStyleBackColor = true;
			this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
			// 
			// numericUpDownPasses
			// 
			resources.ApplyResources(this.numericUpDownPasses, "numericUpDownPasses");
			this.numericUpDownPasses.Maximum = new decimal(new int[] {
            1000000000,
            0,
            0,
            0});
			this.numericUpDownPasses.Name = "numericUpDownPasses";
			this.numericUpDownPasses.Validating += new System.ComponentModel.CancelEventHandler(this.numericUpDownPasses_Validating);
			this.numericUpDownPasses.KeyUp += new System.Windows.Forms.KeyEventHandler(this.numericUpDownPasses_KeyUp);
			this.numericUpDownPasses.MouseUp += new System.Windows.Forms.MouseEventHandler(this.numericUpDownPasses_MouseUp);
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
			this.previewGroupBox.Controls.Add(this.m_PreviewErosion);
			this.previewGroupBox.MinimumSize = new System.Drawing.Size(263, 371);
			this.previewGroupBox.Name = "previewGroupBox";
			this.previewGroupBox.TabStop = false;
			// 
			// m_PreviewErosion
			// 
			resources.ApplyResources(this.m_PreviewErosion, "m_PreviewErosion");
			this.m_PreviewErosion.ApplyFilterChanging = true;
			this.m_PreviewErosion.BackColor = System.Drawing.SystemColors.Control;
			this.m_PreviewErosion.Image = null;
			this.m_PreviewErosion.Name = "m_PreviewErosion";
			this.m_PreviewErosion.RegionSupport = true;
			// 
			// erosionSettingsGroupBox
			// 
			this.erosionSettingsGroupBox.Controls.Add(this.groupBox1);
			this.erosionSettingsGroupBox.Controls.Add(this.labelNumberOfPasses);
			this.erosionSettingsGroupBox.Controls.Add(this.numericUpDownPasses);
			resources.ApplyResources(this.erosionSettingsGroupBox, "erosionSettingsGroupBox");
			this.erosionSettingsGroupBox.Name = "erosionSettingsGroupBox";
			this.erosionSettingsGroupBox.TabStop = false;
			// 
			// ErosionForm
			// 
			this.AcceptButton = this.buttonOk;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.erosionSettingsGroupBox);
			this.Controls.Add(this.buttonOk);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.previewPanel);
			this.KeyPreview = true;
			this.MinimizeBox = false;
			this.Name = "ErosionForm";
			this.ShowInTaskbar = false;
			this.Shown += new System.EventHandler(this.ErosionForm_Shown);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ErosionForm_KeyDown);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownPasses)).EndInit();
			this.previewPanel.ResumeLayout(false);
			this.previewGroupBox.ResumeLayout(false);
			this.erosionSettingsGroupBox.ResumeLayout(false);
			this.erosionSettingsGroupBox.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox checkDiagonal;
		private System.Windows.Forms.CheckBox checkVertical;
		private System.Windows.Forms.CheckBox checkHorizontal;
		private System.Windows.Forms.Label labelNumberOfPasses;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.NumericUpDown numericUpDownPasses;
		private System.Windows.Forms.Panel previewPanel;
		private System.Windows.Forms.GroupBox previewGroupBox;
		private System.Windows.Forms.GroupBox erosionSettingsGroupBox;
	}
}
