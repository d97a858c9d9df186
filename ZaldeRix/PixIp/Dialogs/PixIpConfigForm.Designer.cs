using System;
using System.Windows.Forms;

namespace ZaldeRix.PixIp.Dialogs
{
    public partial class PixIpConfigForm : Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose ( bool disposing )
        {
            if ( disposing )
            {
                if ( components != null )
                {
                    components.Dispose();
                    components = null;
                }
				if ( m_ToolTipListFilters != null )
				{
					m_ToolTipListFilters.RemoveAll();
					m_ToolTipListFilters.Dispose();
				}
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent ()
        {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PixIpConfigForm));
			this.labelAvailebleFilters = new System.Windows.Forms.Label();
			this.labelSelectedFilters = new System.Windows.Forms.Label();
			this.listFiltersSrc = new System.Windows.Forms.ListBox();
			this.listFiltersDest = new System.Windows.Forms.ListBox();
			this.buttonAdd = new System.Windows.Forms.Button();
			this.buttonRemove = new System.Windows.Forms.Button();
			this.buttonRemoveAll = new System.Windows.Forms.Button();
			this.buttonConfigure = new System.Windows.Forms.Button();
			this.buttonOk = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.toolTipIPConfig = new System.Windows.Forms.ToolTip(this.components);
			this.moveUpButton = new System.Windows.Forms.Button();
			this.moveDownButton = new System.Windows.Forms.Button();
			this.buttonPreview = new System.Windows.Forms.Button();
			this.groupBoxFilterList = new System.Windows.Forms.GroupBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.m_PreviewAllFilters = new ZaldeRix.PixIp.Dialogs.PreviewControl();
			this.filterListPanel = new System.Windows.Forms.Panel();
			this.previewPanel = new System.Windows.Forms.Panel();
			this.groupBoxFilterList.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.filterListPanel.SuspendLayout();
			this.previewPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// labelAvailebleFilters
			// 
			resources.ApplyResources(this.labelAvailebleFilters, "labelAvailebleFilters");
			this.labelAvailebleFilters.ForeColor = System.Drawing.SystemColors.ControlText;
			this.labelAvailebleFilters.Name = "labelAvailebleFilters";
			// 
			// labelSelectedFilters
			// 
			resources.ApplyResources(this.labelSelectedFilters, "labelSelectedFilters");
			this.labelSelectedFilters.ForeColor = System.Drawing.SystemColors.ControlText;
			this.labelSelectedFilters.Name = "labelSelectedFilters";
			// 
			// listFiltersSrc
			// 
			this.listFiltersSrc.AllowDrop = true;
			resources.ApplyResources(this.listFiltersSrc, "listFiltersSrc");
			this.listFiltersSrc.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.listFiltersSrc.ForeColor = System.Drawing.SystemColors.ControlText;
			this.listFiltersSrc.FormattingEnabled = true;
			this.listFiltersSrc.Name = "listFiltersSrc";
			this.listFiltersSrc.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.listFiltersSrc.Sorted = true;
			this.listFiltersSrc.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listFilters_MouseUp);
			this.listFiltersSrc.SelectedIndexChanged += new System.EventHandler(this.listFiltersSrc_SelectedIndexChanged);
			this.listFiltersSrc.DoubleClick += new System.EventHandler(this.listFiltersSrc_DoubleClick);
			this.listFiltersSrc.MouseMove += new System.Windows.Forms.MouseEventHandler(this.listFilters_MouseMove);
			this.listFiltersSrc.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listFiltersSrc_MouseDown);
			// 
			// listFiltersDest
			// 
			this.listFiltersDest.AllowDrop = true;
			resources.ApplyResources(this.listFiltersDest, "listFiltersDest");
			this.listFiltersDest.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.listFiltersDest.ForeColor = System.Drawing.SystemColors.ControlText;
			this.listFiltersDest.FormattingEnabled = true;
			this.listFiltersDest.Name = "listFiltersDest";
			this.listFiltersDest.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.listFiltersDest.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listFilters_MouseUp);
			this.listFiltersDest.DragOver += new System.Windows.Forms.DragEventHandler(this.listFiltersDest_DragOver);
			this.listFiltersDest.SelectedIndexChanged += new System.EventHandler(this.listFiltersDest_SelectedIndexChanged);
			this.listFiltersDest.DragDrop += new System.Windows.Forms.DragEventHandler(this.listFiltersDest_DragDrop);
			this.listFiltersDest.DoubleClick += new System.EventHandler(this.listFiltersDest_DoubleClick);
			this.listFiltersDest.MouseMove += new System.Windows.Forms.MouseEventHandler(this.listFilters_MouseMove);
			this.listFiltersDest.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listFiltersDest_MouseDown);
			this.listFiltersDest.DragLeave += new System.EventHandler(this.listFiltersDest_DragLeave);
			// 
			// buttonAdd
			// 
			this.buttonAdd.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this.buttonAdd, "buttonAdd");
			this.buttonAdd.ForeColor = System.Drawing.SystemColors.ControlText;
			this.buttonAdd.Name = "buttonAdd";
			this.toolTipIPConfig.SetToolTip(this.buttonAdd, resources.GetString("buttonAdd.ToolTip"));
			this.buttonAdd.UseVisualStyleBackColor = true;
			this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
			// 
			// buttonRemove
			// 
			this.buttonRemove.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this.buttonRemove, "buttonRemove");
			this.buttonRemove.ForeColor = System.Drawing.SystemColors.ControlText;
			this.buttonRemove.Name = "buttonRemove";
			this.toolTipIPConfig.SetToolTip(this.buttonRemove, resources.GetString("buttonRemove.ToolTip"));
			this.buttonRemove.UseVisualStyleBackColor = true;
			this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
			// 
			// buttonRemoveAll
			// 
			this.buttonRemoveAll.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this.buttonRemoveAll, "buttonRemoveAll");
			this.buttonRemoveAll.ForeColor = System.Drawing.SystemColors.ControlText;
			this.buttonRemoveAll.Name = "buttonRemoveAll";
			this.toolTipIPConfig.SetToolTip(this.buttonRemoveAll, resources.GetString("buttonRemoveAll.ToolTip"));
			this.buttonRemoveAll.UseVisualStyleBackColor = true;
			this.buttonRemoveAll.Click += new System.EventHandler(this.buttonRemoveAll_Click);
			// 
			// buttonConfigure
			// 
			this.buttonConfigure.BackColor = System.Drawing.SystemColors.Control;
			this.buttonConfigure.ForeColor = System.Drawing.SystemColors.ControlText;
			resources.ApplyResources(this.buttonConfigure, "buttonConfigure");
			this.buttonConfigure.Name = "buttonConfigure";
			this.toolTipIPConfig.SetToolTip(this.buttonConfigure, resources.GetString("buttonConfigure.ToolTip"));
			this.buttonConfigure.UseVisualStyleBackColor = true;
			this.buttonConfigure.Click += new System.EventHandler(this.buttonConfigure_Click);
			// 
			// buttonOk
			// 
			resources.ApplyResources(this.buttonOk, "buttonOk");
			this.buttonOk.BackColor = System.Drawing.SystemColors.Control;
			this.buttonOk.ForeColor = System.Drawing.SystemColors.ControlText;
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.UseVisualStyleBackColor = false;
			this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
			// 
			// buttonCancel
			// 
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.BackColor = System.Drawing.SystemColors.Control;
			this.buttonCancel.ForeColor = System.Drawing.SystemColors.ControlText;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.UseVisualStyleBackColor = false;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// toolTipIPConfig
			// 
			this.toolTipIPConfig.ShowAlways = true;
			// 
			// moveUpButton
			// 
			this.moveUpButton.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this.moveUpButton, "moveUpButton");
			this.moveUpButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.moveUpButton.Name = "moveUpButton";
			this.toolTipIPConfig.SetToolTip(this.moveUpButton, resources.GetString("moveUpButton.ToolTip"));
			this.moveUpButton.UseVisualStyleBackColor = true;
			this.moveUpButton.Click += new System.EventHandler(this.moveUpButton_Click);
			// 
			// moveDownButton
			// 
			this.moveDownButton.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this.moveDownButton, "moveDownButton");
			this.moveDownButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.moveDownButton.Name = "moveDownButton";
			this.toolTipIPConfig.SetToolTip(this.moveDownButton, resources.GetString("moveDownButton.ToolTip"));
			this.moveDownButton.UseVisualStyleBackColor = true;
			this.moveDownButton.Click += new System.EventHandler(this.moveDownButton_Click);
			// 
			// buttonPreview
			// 
			resources.ApplyResources(this.buttonPreview, "buttonPreview");
			this.buttonPreview.BackColor = System.Drawing.SystemColors.Control;
			this.buttonPreview.ForeColor = System.Drawing.SystemColors.ControlText;
			this.buttonPreview.Name = "buttonPreview";
			this.toolTipIPConfig.SetToolTip(this.buttonPreview, resources.GetString("buttonPreview.ToolTip"));
			this.buttonPreview.UseVisualStyleBackColor = false;
			this.buttonPreview.Click += new System.EventHandler(this.buttonPreview_Click);
			// 
			// groupBoxFilterList
			// 
			resources.ApplyResources(this.groupBoxFilterList, "groupBoxFilterList");
			this.groupBoxFilterList.Controls.Add(this.moveDownButton);
			this.groupBoxFilterList.Controls.Add(this.moveUpButton);
			this.groupBoxFilterList.Controls.Add(this.listFiltersSrc);
			this.groupBoxFilterList.Controls.Add(this.labelSelectedFilters);
			this.groupBoxFilterList.Controls.Add(this.labelAvailebleFilters);
			this.groupBoxFilterList.Controls.Add(this.listFiltersDest);
			this.groupBoxFilterList.Controls.Add(this.buttonConfigure);
			this.groupBoxFilterList.Controls.Add(this.buttonAdd);
			this.groupBoxFilterList.Controls.Add(this.buttonRemove);
			this.groupBoxFilterList.Controls.Add(this.buttonRemoveAll);
			this.groupBoxFilterList.Name = "groupBoxFilterList";
			this.groupBoxFilterList.TabStop = false;
			// 
			// groupBox1
			// 
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Controls.Add(this.m_PreviewAllFilters);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// m_PreviewAllFilters
			// 
			resources.ApplyResources(this.m_PreviewAllFilters, "m_PreviewAllFilters");
			this.m_PreviewAllFilters.ApplyFilterChanging = true;
			this.m_PreviewAllFilters.BackColor = System.Drawing.SystemColors.Control;
			this.m_PreviewAllFilters.Image = null;
			this.m_PreviewAllFilters.Name = "m_PreviewAllFilters";
			this.m_PreviewAllFilters.RegionSupport = false;
			// 
			// filterListPanel
			// 
			resources.ApplyResources(this.filterListPanel, "filterListPanel");
			this.filterListPanel.Controls.Add(this.groupBoxFilterList);
			this.filterListPanel.Name = "filterListPanel";
			// 
			// previewPanel
			// 
			resources.ApplyResources(this.previewPanel, "previewPanel");
			this.previewPanel.Controls.Add(this.groupBox1);
			this.previewPanel.MinimumSize = new System.Drawing.Size(267, 398);
			this.previewPanel.Name = "previewPanel";
			// 
			// PixIpConfigForm
			// 
			this.AcceptButton = this.buttonOk;
			this.AllowDrop = true;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.buttonPreview);
			this.Controls.Add(this.buttonOk);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.previewPanel);
			this.Controls.Add(this.filterListPanel);
			this.KeyPreview = true;
			this.Name = "PixIpConfigForm";
			this.ShowInTaskbar = false;
			this.Shown += new System.EventHandler(this.PixIpConfigForm_Shown);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.PixIpConfigForm_KeyDown);
			this.groupBoxFilterList.ResumeLayout(false);
			this.groupBoxFilterList.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.filterListPanel.ResumeLayout(false);
			this.previewPanel.ResumeLayout(false);
			this.ResumeLayout(false);

        }
        #endregion

		private System.Windows.Forms.Label labelAvailebleFilters;
		private System.Windows.Forms.Label labelSelectedFilters;
		private System.Windows.Forms.ListBox listFiltersSrc;
		private System.Windows.Forms.ListBox listFiltersDest;
		private System.Windows.Forms.Button buttonAdd;
		private System.Windows.Forms.Button buttonRemove;
		private System.Windows.Forms.Button buttonRemoveAll;
		private System.Windows.Forms.Button buttonConfigure;
		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.Button buttonCancel;
		private PreviewControl m_PreviewAllFilters;
		private System.Windows.Forms.ToolTip toolTipIPConfig;
		private GroupBox groupBoxFilterList;
        private Button buttonPreview;
        private GroupBox groupBox1;
        private Panel filterListPanel;
        private Panel previewPanel;
        private Button moveDownButton;
        private Button moveUpButton;
    }
}
