namespace ZaldeRix.PixIp.Dialogs
{
    partial class PreviewControl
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
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PreviewControl));
            this.PreviewSplitContainer = new System.Windows.Forms.SplitContainer();
            this.pixView = new ZaldeRix.WinControls.PixView();
            this.listViewResults = new System.Windows.Forms.ListBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.fileOpenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zoomInToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zoomOutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.actualSizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fitToPageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.undoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.redoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setRegionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.PreviewSplitContainer.Panel1.SuspendLayout();
            this.PreviewSplitContainer.Panel2.SuspendLayout();
            this.PreviewSplitContainer.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // PreviewSplitContainer
            // 
            resources.ApplyResources(this.PreviewSplitContainer, "PreviewSplitContainer");
            this.PreviewSplitContainer.Name = "PreviewSplitContainer";
            // 
            // PreviewSplitContainer.Panel1
            // 
            this.PreviewSplitContainer.Panel1.Controls.Add(this.pixView);
            // 
            // PreviewSplitContainer.Panel2
            // 
            this.PreviewSplitContainer.Panel2.Controls.Add(this.listViewResults);
            this.PreviewSplitContainer.Panel2Collapsed = true;
            this.PreviewSplitContainer.TabStop = false;
            // 
            // pixView
            // 
            this.pixView.AnnotationMode = ZaldeRix.WinControls.AnnotationMode.None;
            resources.ApplyResources(this.pixView, "pixView");
            this.pixView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pixView.Dither = true;
            this.pixView.Image = null;
            this.pixView.Invert = false;
            this.pixView.Name = "pixView";
            this.pixView.Orientation = ZaldeRix.PixOrientation.TopLeft;
            this.pixView.PrintCenterImage = false;
            this.pixView.PrintScaleMode = ZaldeRix.WinControls.PixPrintScaleMode.ActualSize;
            this.pixView.ScaleMode = ZaldeRix.WinControls.PixScaleMode.FitToView;
            this.pixView.Smoothing = true;
            this.pixView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pixView_MouseUp);
            // 
            // listViewResults
            // 
            resources.ApplyResources(this.listViewResults, "listViewResults");
            this.listViewResults.FormattingEnabled = true;
            this.listViewResults.Name = "listViewResults";
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileOpenToolStripMenuItem,
            this.zoomInToolStripMenuItem,
            this.zoomOutToolStripMenuItem,
            this.actualSizeToolStripMenuItem,
            this.fitToPageToolStripMenuItem,
            this.undoToolStripMenuItem,
            this.redoToolStripMenuItem,
            this.setRegionToolStripMenuItem});
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.TabStop = true;
            // 
            // fileOpenToolStripMenuItem
            // 
            resources.ApplyResources(this.fileOpenToolStripMenuItem, "fileOpenToolStripMenuItem");
            this.fileOpenToolStripMenuItem.Name = "fileOpenToolStripMenuItem";
            this.fileOpenToolStripMenuItem.Click += new System.EventHandler(this.fileOpenToolStripMenuItem_Click);
            // 
            // zoomInToolStripMenuItem
            // 
            resources.ApplyResources(this.zoomInToolStripMenuItem, "zoomInToolStripMenuItem");
            this.zoomInToolStripMenuItem.Name = "zoomInToolStripMenuItem";
            this.zoomInToolStripMenuItem.Click += new System.EventHandler(this.zoomInToolStripMenuItem_Click);
            // 
            // zoomOutToolStripMenuItem
            // 
            resources.ApplyResources(this.zoomOutToolStripMenuItem, "zoomOutToolStripMenuItem");
            this.zoomOutToolStripMenuItem.Name = "zoomOutToolStripMenuItem";
            this.zoomOutToolStripMenuItem.Click += new System.EventHandler(this.zoomOutToolStripMenuItem_Click);
            // 
            // actualSizeToolStripMenuItem
            // 
            resources.ApplyResources(this.actualSizeToolStripMenuItem, "actualSizeToolStripMenuItem");
            this.actualSizeToolStripMenuItem.Name = "actualSizeToolStripMenuItem";
            this.actualSizeToolStripMenuItem.Click += new System.EventHandler(this.actualSizeToolStripMenuItem_Click);
            // 
            // fitToPageToolStripMenuItem
            // 
            resources.ApplyResources(this.fitToPageToolStripMenuItem, "fitToPageToolStripMenuItem");
            this.fitToPageToolStripMenuItem.Name = "fitToPageToolStripMenuItem";
            this.fitToPageToolStripMenuItem.Click += new System.EventHandler(this.fitToPageToolStripMenuItem_Click);
            // 
            // undoToolStripMenuItem
            // 
            resources.ApplyResources(this.undoToolStripMenuItem, "undoToolStripMenuItem");
            this.undoToolStripMenuItem.Name = "undoToolStripMenuItem";
            this.undoToolStripMenuItem.Click += new System.EventHandler(this.undoToolStripMenuItem_Click);
            // 
            // redoToolStripMenuItem
            // 
            resources.ApplyResources(this.redoToolStripMenuItem, "redoToolStripMenuItem");
            this.redoToolStripMenuItem.Name = "redoToolStripMenuItem";
            this.redoToolStripMenuItem.Click += new System.EventHandler(this.redoToolStripMenuItem_Click);
            // 
            // setRegionToolStripMenuItem
            // 
            resources.ApplyResources(this.setRegionToolStripMenuItem, "setRegionToolStripMenuItem");
            this.setRegionToolStripMenuItem.Name = "setRegionToolStripMenuItem";
            this.setRegionToolStripMenuItem.Click += new System.EventHandler(this.setRegionToolStripMenuItem_Click);
            // 
            // PreviewControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.PreviewSplitContainer);
            this.Name = "PreviewControl";
            resources.ApplyResources(this, "$this");
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.PreviewControl_KeyDown);
            this.PreviewSplitContainer.Panel1.ResumeLayout(false);
            this.PreviewSplitContainer.Panel2.ResumeLayout(false);
            this.PreviewSplitContainer.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ListBox listViewResults;
        private ZaldeRix.WinControls.PixView pixView;
        private System.Windows.Forms.SplitContainer PreviewSplitContainer;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileOpenToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zoomInToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zoomOutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem actualSizeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fitToPageToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem undoToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem redoToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem setRegionToolStripMenuItem;
    }
}
