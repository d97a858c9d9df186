using System;
using System.Windows.Forms;

using ZaldeRix.PixCore;
using ZaldeRix.PixImaging;

namespace ZaldeRix.PixIp.Dialogs {

    /// <summary>
    /// Summary description for SmoothingForm.
    /// </summary>
    [PixIpPropertyFrame("BinarySmoothing")]
    public class SmoothingForm : Form, IPixIpFilterForm {

        #region Construction and Destruction

        /// <summary>
        /// m_RestoreState starts true, so CheckedChanged events raised while InitializeComponent
        /// applies designer values are not written into the filter. It turns false only after
        /// GetStateFromFilter runs on Shown.
        /// </summary>
        public SmoothingForm() {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        #endregion

        #region Public interfaces

        /// <summary>
        /// Gets or sets <see cref="Filter"/>'s object.
        /// </summary>
        /// <exception cref="PixException">Thrown when IFilter.Clone doesn't return required Filter's object.</exception>
        public PixIpFilter FilterObject {
            set {
                // The dialog edits a clone, so the caller's filter stays untouched until it reads
                // FilterObject back. A null value throws on Clone, and a filter of another type
                // throws PixException.
                m_Filter = value.Clone() as BinarySmoothing;
                if (m_Filter==null)
                    throw new PixException(Properties.Resources.IncorrectFilterTypeException);
            }
            // This stays null until a filter is assigned or a user edit creates one through
            // Filter. Cancel resets it to null.
            get {return m_Filter;}
        }

        /// <summary>
        /// Gets or sets a value that indicates whether preview panel is visible.
        /// </summary>
        public bool Expanded {
            set {
                // Changed the state?
                if (m_Expanded!=value) {
                    m_Expanded = value;
                    previewPanel.Visible = value;
                    
                    // Resize the dialog box
                    MinimumSize = new System.Drawing.Size(
                                        MinimumSize.Width + (value?1:-1) * previewPanel.MinimumSize.Width, 
                                        MinimumSize.Height);
                    // Size is clamped to MinimumSize, so the minimum moves first and the width
                    // then snaps to it. For example, with the panel's minimum width of 271, a
                    // minimum of 600 drops to 329 when the preview is hidden and returns to 600
                    // when it is shown.
                    Size = new System.Drawing.Size(MinimumSize.Width, Size.Height);
                    if (value) {
                        // A zero MaximumSize means no upper limit, so the expanded dialog can be
                        // resized freely. Collapsed, it is fixed to its current size.
                        MaximumSize = new System.Drawing.Size(0, 0);
                    }
                    else {
                        MaximumSize = new System.Drawing.Size(
                                        MinimumSize.Width,
                                        Size.Height);
                    }

                    // This re-sends the current filter to the preview after it was hidden or
                    // shown.
                    ApplySettings();
                }
            }
            get {return m_Expanded;}
        }

        /// <summary>
        /// Image being previewed.
        /// </summary>
        public PixImage Image {
            set {
                if (value!=null) {
                    // The preview gets its own copy. A null value is ignored and keeps the image
                    // already shown.
                    m_PreviewSmoothing.Image = value.Clone();
                }
            }
            get {return m_PreviewSmoothing.Image;}
        }

        /// <summary>
        /// Sets path to image being previewed.
        /// </summary>
        public string ImagePath {
            set {
                m_PreviewSmoothing.ImagePath = value;
            }
        }

        #endregion

        #region Private area

        /// <summary>
        /// Member field.
        /// </summary>
        private BinarySmoothing m_Filter;

        /// <summary>
        /// Gets the filter object for the settings.
        /// </summary>
        private BinarySmoothing Filter {
            get {
                // Falls back to a default BinarySmoothing when no filter was assigned.
                if (m_Filter==null)
                    m_Filter = new BinarySmoothing();
                return m_Filter;
            }
        }

        /// <summary>
        /// Get settings state from the <see cref="Filter"/>.
        /// </summary>
        private void GetStateFromFilter() {
            // Restoring state from the filter means changing dialog's state!
            m_RestoreState = true;

            // Each Checked change raises FilterSettingsChanged. Without the guard, the
            // half-restored checkboxes would be written back: CornerBlack would be cleared
            // before checkCornerBlack is even set.
            checkTrimFirst.Checked  = (Filter.Mode & BinarySmoothing.BinarySmoothingMode.TrimFirst) == BinarySmoothing.BinarySmoothingMode.TrimFirst;
            checkCornerBlack.Checked= (Filter.Mode & BinarySmoothing.BinarySmoothingMode.CornerBlack) == BinarySmoothing.BinarySmoothingMode.CornerBlack;
            checkCornerWhite.Checked= (Filter.Mode & BinarySmoothing.BinarySmoothingMode.CornerWhite) == BinarySmoothing.BinarySmoothingMode.CornerWhite;

            // From here on, user clicks are written into the filter.
            m_RestoreState = false;
        }

        /// <summary>
        /// Saves settings state to the <see cref="Filter"/>.
        /// </summary>
        private bool SetStateToFilter() {
            // Starting from None clears flags whose boxes are unchecked. Any Mode bits other than
            // these three are dropped as well.
            Filter.Mode = BinarySmoothing.BinarySmoothingMode.None;
            if (checkTrimFirst.Checked)
                Filter.Mode |= BinarySmoothing.BinarySmoothingMode.TrimFirst;

            if (checkCornerBlack.Checked)
                Filter.Mode |= BinarySmoothing.BinarySmoothingMode.CornerBlack;

            if (checkCornerWhite.Checked)
                Filter.Mode |= BinarySmoothing.BinarySmoothingMode.CornerWhite;

            // This always succeeds, though the OK handler still tests the result.
            return true;
        }

        /// <summary>
        /// Called by event of <see cref="PreviewControl.FilterChanged"/>.
        /// </summary>
        /// <param name="sender">Object that raised event.</param>
        /// <param name="e">Event arguments.</param>
        private void FilterStateChanged(object sender, FilterChangedEventArgs e) {
            // Takes a copy of the preview's filter and refreshes the checkboxes. The guard keeps
            // that refresh from being written back.
            FilterObject = e.Filter;
            GetStateFromFilter();
        }

        /// <summary>
        /// Applies settings from dialog to <see cref="Filter"/> and sets it for image in preview control.
        /// </summary>
        private void ApplySettings() {
            // There is nothing to preview until a filter is assigned or created by an edit.
            if (FilterObject!=null)
                m_PreviewSmoothing.SetFilter(FilterObject);
        }

        /// <summary>
        /// Handles settings changes.
        /// Applies settings, if user changed settings in the dialog.
        /// </summary>
        private void FilterSettingsChanged(object sender, System.EventArgs e) {
            if (!m_RestoreState) {
                SetStateToFilter();
                ApplySettings();
            }
        }
        #region Dialog events

        /// <summary>
        /// Handles OK dialog click event.
        /// </summary>
        private void buttonOK_Click(object sender, System.EventArgs e) {
            // Unsubscribing stops the preview from replacing the filter once the dialog's settings
            // are saved. With the preview hidden, OK is returned without consulting the preview.
            if (SetStateToFilter()) {
                // Unregister event handler
                m_PreviewSmoothing.FilterChanged -= new EventHandler<FilterChangedEventArgs>(FilterStateChanged);

                // If settings weren't changed, button cancel will act as undo for filter, hence return Cancel.
                if (m_PreviewSmoothing.FilterStateChanged || !Expanded)
                    DialogResult = DialogResult.OK;
                else
                    DialogResult = DialogResult.Cancel;
            }
        }

        /// <summary>
        /// Handles events of key pressing.
        /// </summary>
        private void SmoothingForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
            // KeyPreview is on, so the form sees these keys before the focused control. Escape
            // goes through the Cancel handler so that preview changes are undone.
            if (e.KeyCode==Keys.Escape) {
                // Alt+F4, Escape act like Cancel button click.
                buttonCancel_Click(this, new System.EventArgs());
            }
            else if (e.KeyCode==Keys.Delete) {
                // Delete is the shortcur for deleting user-specified region.
                m_PreviewSmoothing.RemoveRegion();
            }
        }

        /// <summary>
        /// Initializes newly created dialog upon being shown.
        /// </summary>
        private void SmoothingForm_Shown(object sender, System.EventArgs e) {
            // Runs after the caller has set FilterObject and Image. The controls are loaded from
            // the filter before the filter is sent to the preview.
            m_PreviewSmoothing.Text = Text;
            // Register event handler
            m_PreviewSmoothing.FilterChanged += new EventHandler<FilterChangedEventArgs>(FilterStateChanged);
            GetStateFromFilter();
            ApplySettings();
        }
        
        /// <summary>
        /// Handles Cancel dialog click event.
        /// </summary>
        private void buttonCancel_Click(object sender, System.EventArgs e) {
            // After Cancel, FilterObject returns null.
            m_Filter = null;
            m_PreviewSmoothing.FilterChanged -= new EventHandler<FilterChangedEventArgs>(FilterStateChanged);
            // Undo is requested only when the preview reported a change.
            if (m_PreviewSmoothing.FilterStateChanged)
                PixIpFilterManager.FilterChanged(null, FilterState.UndoChanges);
            DialogResult = DialogResult.Cancel;
        }
        #endregion

        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }
		
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SmoothingForm));
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.checkCornerWhite = new System.Windows.Forms.CheckBox();
            this.checkCornerBlack = new System.Windows.Forms.CheckBox();
            this.checkTrimFirst = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.m_PreviewSmoothing = new PreviewControl();
            this.previewPanel = new System.Windows.Forms.Panel();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.previewPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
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
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.checkCornerWhite);
            this.groupBox1.Controls.Add(this.checkCornerBlack);
            this.groupBox1.Controls.Add(this.checkTrimFirst);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // checkCornerWhite
            // 
            resources.ApplyResources(this.checkCornerWhite, "checkCornerWhite");
            this.checkCornerWhite.Name = "checkCornerWhite";
            this.checkCornerWhite.UseVisualStyleBackColor = true;
            this.checkCornerWhite.CheckedChanged += new System.EventHandler(this.FilterSettingsChanged);
            // 
            // checkCornerBlack
            // 
            resources.ApplyResources(this.checkCornerBlack, "checkCornerBlack");
            this.checkCornerBlack.Name = "checkCornerBlack";
            this.checkCornerBlack.UseVisualStyleBackColor = true;
            this.checkCornerBlack.CheckedChanged += new System.EventHandler(this.FilterSettingsChanged);
            // 
            // checkTrimFirst
            // 
            resources.ApplyResources(this.checkTrimFirst, "checkTrimFirst");
            this.checkTrimFirst.Name = "checkTrimFirst";
            this.checkTrimFirst.UseVisualStyleBackColor = true;
            this.checkTrimFirst.CheckedChanged += new System.EventHandler(this.FilterSettingsChanged);
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this.m_PreviewSmoothing);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // m_PreviewSmoothing
            // 
            resources.ApplyResources(this.m_PreviewSmoothing, "m_PreviewSmoothing");
            this.m_PreviewSmoothing.ApplyFilterChanging = true;
            this.m_PreviewSmoothing.BackColor = System.Drawing.SystemColors.Control;
            this.m_PreviewSmoothing.Image = null;
            this.m_PreviewSmoothing.Name = "m_PreviewSmoothing";
            this.m_PreviewSmoothing.RegionSupport = true;
            // 
            // previewPanel
            // 
            resources.ApplyResources(this.previewPanel, "previewPanel");
            this.previewPanel.Controls.Add(this.groupBox2);
            this.previewPanel.MinimumSize = new System.Drawing.Size(271, 385);
            this.previewPanel.Name = "previewPanel";
            // 
            // SmoothingForm
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.previewPanel);
            this.KeyPreview = true;
            this.MinimizeBox = false;
            this.Name = "SmoothingForm";
            this.ShowInTaskbar = false;
            this.Shown += new System.EventHandler(this.SmoothingForm_Shown);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SmoothingForm_KeyDown);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.previewPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Designer fields.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox checkCornerWhite;
        private System.Windows.Forms.CheckBox checkCornerBlack;
        private System.Windows.Forms.CheckBox checkTrimFirst;
        private PreviewControl m_PreviewSmoothing;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Panel previewPanel;

        /// <summary>
        /// Indicates whether preview panel is expanded.
        /// </summary>
        private bool m_Expanded = true;

        /// <summary>
        /// Indicates whether to restore state from filter or not.
        /// </summary>
        /// <remarks>If user changes something in the dialog, then state needn't to be restored from filter!</remarks>
        private bool m_RestoreState = true;
    }
}
