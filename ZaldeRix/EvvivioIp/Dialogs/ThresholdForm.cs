/*
 * Provides a Windows Forms dialog that edits a Threshold filter and shows its effect in a preview
 * control. The caller sets FilterObject, Image and ImagePath; FilterObject and Image each store a
 * clone. When the form is shown, it subscribes to the preview's FilterChanged, copies the filter's
 * values into the controls and sends the filter to the preview. After that, each user edit goes
 * through FilterSettingsChanged, which writes the controls back into the filter and resends it.
 * The m_RestoreState flag stops that write-back while the controls are being filled from the
 * filter. OK and Cancel both unsubscribe from the preview and set DialogResult, and Cancel also
 * asks the filter manager to undo any change the preview made.
 */
using System;
using System.Windows.Forms;
using System.Globalization;

using ZaldeRix.EvvivioCore;
using ZaldeRix.EvvivioImaging;

namespace ZaldeRix.EvvivioIp.Dialogs {
    
    /// <summary>
    /// Interface of the form for configuration of <see cref="Threshold"/> filter.
    /// </summary>
    [EvvivioIpPropertyFrame("Threshold")]
    public class ThresholdForm : Form, IEvvivioIpFilterForm {
        #region Construction and Destruction

        /// <summary>
        /// Field initializers run before this body, so m_RestoreState is already true while
        /// InitializeComponent sets control values, and any settings events raised then are
        /// ignored.
        /// </summary>
        public ThresholdForm() {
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
        /// <exception cref="EvvivioException">Thrown when IFilter.Clone doesn't return required Filter's object.</exception>
        public EvvivioIpFilter FilterObject {
            set {
                // The dialog edits a clone, so the caller's filter stays untouched until it reads
                // FilterObject back. A null value throws on Clone, and a filter of another type
                // throws EvvivioException.
                m_Filter = value.Clone() as Threshold;
                // m_Filter has already been overwritten with null when this throws, so the earlier
                // filter is lost and the private Filter getter will later create a default
                // Threshold.
                if (m_Filter==null)
                    throw new EvvivioException(Properties.Resources.IncorrectFilterTypeException);
            }
            // Returns the raw field, which is null until a filter is set or the private Filter
            // getter creates one; ApplySettings relies on that null.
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
                    // The preview panel is hidden or shown as a block, and its MinimumSize width
                    // of 271 is what the form's width grows or shrinks by.
                    previewPanel.Visible = value;
                    
                    // Resize the dialog box
                    MinimumSize = new System.Drawing.Size(
                                        MinimumSize.Width + (value?1:-1) * previewPanel.MinimumSize.Width, 
                                        MinimumSize.Height);
                    // Example: with a minimum width of 600, collapsing gives a minimum of 329, and
                    // the form's width snaps to 329 while its height stays the same.
                    Size = new System.Drawing.Size(MinimumSize.Width, Size.Height);
                    if (value) {
                        // A maximum size of (0, 0) removes the limit, so the expanded form can be
                        // resized freely.
                        MaximumSize = new System.Drawing.Size(0, 0);
                    }
                    else {
                        // When collapsed, the maximum equals the current size, so the user cannot
                        // enlarge the form back over the hidden panel.
                        MaximumSize = new System.Drawing.Size(
                                        MinimumSize.Width,
                                        Size.Height);
                    }

                    // The preview is sent the filter again after the layout change.
                    ApplySettings();
                }
            }
            get {return m_Expanded;}
        }

        /// <summary>
        /// Image being previewed.
        /// </summary>
        public EvvivioImage Image {
            set {
                if (value!=null) {
                    // The preview works on its own copy of the image. A null value is ignored, so
                    // the previous preview image stays.
                    m_PreviewThreshold.Image = value.Clone();
                }
            }
            // Returns the preview's copy, not the image that was passed in.
            get {return m_PreviewThreshold.Image;}
        }
        /// <summary>
        /// Sets path to image being previewed.
        /// </summary>
        public string ImagePath {
            set {
                m_PreviewThreshold.ImagePath = value;
            }
        }
        #endregion

        #region Private area
        /// <summary>
        /// Member field.
        /// </summary>
        private Threshold m_Filter;

        /// <summary>
        /// Gets the filter object for the settings.
        /// </summary>
        private Threshold Filter {
            get {
                // Creates a default Threshold on first use. After that, FilterObject also returns
                // non-null.
                if (m_Filter==null)
                    m_Filter = new Threshold();
                return m_Filter;
            }
        }

        /// <summary>
        /// Get settings state from the <see cref="Filter"/>.
        /// </summary>
        private void GetStateFromFilter() {
            // Restoring state from the filter means changing dialog's state!
            m_RestoreState = true;

            m_GrayscaleRadio.Checked =  (Filter.Output == ThresholdOutput.Grayscale);
            m_BinaryRadio.Checked =     (Filter.Output == ThresholdOutput.BlackAndWhite);

            // TrackBar.Value throws if the value is outside Minimum..Maximum, so Brightness and
            // Contrast must lie between 0 and 100 here.
            trackBrightness.Value	= Filter.Brightness;
            trackContrast.Value		= Filter.Contrast;

            m_DitherBox.Checked		= Filter.Dither;

            // Depending on algorithm's value changes state of radio buttons
            if (Filter.Algorithm==ThresholdAlgorithm.SauvolaBlackWhiteC) {
                // Only SauvolaBlackWhiteC shows as advanced. Every other algorithm value shows as
                // simple.
                radioAdvanced.Checked = true;
                radioSimple.Checked   = false;
            }
            else {
                radioAdvanced.Checked = false;
                radioSimple.Checked   = true;
            }			

            // Depending on mode's value changes state of radio buttons
            radioFast.Checked = (Filter.Mode == ThresholdMode.Fast);
            // If Mode is neither Fast nor Quality, both quality radios end up unchecked.
            radioGood.Checked = (Filter.Mode == ThresholdMode.Quality);

            // From here on, control changes are written back to the filter.
            m_RestoreState = false;
        }

        /// <summary>
        /// Saves settings state to the <see cref="Filter"/>.
        /// </summary>
        private bool SetStateToFilter() {
            Filter.Brightness = trackBrightness.Value;
            Filter.Contrast   = trackContrast.Value;
            Filter.Dither     = m_DitherBox.Checked;

            Filter.Algorithm = ThresholdAlgorithm.Mean;

            // Any state other than grayscale-checked is stored as BlackAndWhite.
            Filter.Output = m_GrayscaleRadio.Checked ? ThresholdOutput.Grayscale : ThresholdOutput.BlackAndWhite;

            // Depending on algorithm's radio button changes the algorithm's value
            Filter.Algorithm = radioSimple.Checked ? ThresholdAlgorithm.FloydSteinbergBlackAndWhite : ThresholdAlgorithm.SauvolaBlackWhiteC;

            // Depending on mode's radio button changes the mode's value
            if (radioFast.Checked)
                Filter.Mode = ThresholdMode.Fast;
            else if (radioGood.Checked)
                Filter.Mode = ThresholdMode.Quality;

            // Returns true in every case, so the check in buttonOK_Click always passes.
            return true;
        }

        /// <summary>
        /// Called by event of <see cref="PreviewControl.FilterChanged"/>.
        /// </summary>
        /// <param name="sender">Object that raised event.</param>
        /// <param name="e">Event arguments.</param>
        private void FilterStateChanged(object sender, FilterChangedEventArgs e) {
            // Cloned through the FilterObject setter, so the dialog does not share the preview's
            // filter object; a filter that is not a Threshold throws.
            FilterObject = e.Filter;
            // The control updates this triggers are ignored by the m_RestoreState guard, so they
            // do not echo back to the preview.
            GetStateFromFilter();
        }

        /// <summary>
        /// Applies settings from dialog to <see cref="Filter"/> and sets it for image in preview control.
        /// </summary>
        private void ApplySettings() {
            // Skipped only while no filter exists at all.
            if (FilterObject!=null)
                m_PreviewThreshold.SetFilter(FilterObject);
        }

        /// <summary>
        /// Handles settings changes.
        /// Applies settings, if user changed settings in the dialog.
        /// </summary>
        private void FilterSettingsChanged(object sender, System.EventArgs e) {
            // Ignores events raised before the form's first Shown and while GetStateFromFilter is
            // filling the controls.
            if (!m_RestoreState) {
                SetStateToFilter();
                ApplySettings();
            }
        }

        #region Dialog events

        /// <summary>
        /// Handles state changes for dithering algorithm radio buttons.
        /// </summary>
        private void AlgorithmChanged(object sender, System.EventArgs e) {
            // CheckedChanged fires for both the radio that turns off and the one that turns on.
            // Acting only on the checked one handles each switch once.
            if ((sender as RadioButton).Checked) {
                // Update filter of window
                FilterSettingsChanged(sender, e);

                // Depending on algorithm's changes some options change their behavoir
                qualityGroupBox.Enabled = radioAdvanced.Checked;
                // Dithering applies only to the simple algorithm, and the quality mode only to the
                // advanced one.
                m_DitherBox.Enabled			= radioSimple.Checked;
            }
        }

        /// <summary>
        /// Handles OK dialog click event.
        /// </summary>
        private void buttonOK_Click(object sender, System.EventArgs e) {
            // Unsubscribing first keeps later preview events from replacing m_Filter after the
            // dialog has finished.
            if (SetStateToFilter()) {
                // Unregister event handler
                m_PreviewThreshold.FilterChanged -= new EventHandler<FilterChangedEventArgs>(FilterStateChanged);

                // If settings weren't changed, button cancel will act as undo for filter, hence return Cancel.
                if (m_PreviewThreshold.FilterStateChanged || !Expanded)
                    DialogResult = DialogResult.OK;
                else
                    DialogResult = DialogResult.Cancel;
            }
        }

        /// <summary>
        /// Handles events of key pressing.
        /// </summary>
        private void ThresholdForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
            // Escape goes through the Cancel handler so that its undo request and unsubscribe also
            // run.
            if (e.KeyCode==Keys.Escape) {
                // Alt+F4, Escape act like Cancel button click.
                buttonCancel_Click(this, new System.EventArgs());
            }
        }

        /// <summary>
        /// Initializes newly created dialog upon being shown.
        /// </summary>
        private void ThresholdForm_Shown(object sender, System.EventArgs e) {
            // The preview control takes the dialog's title.
            m_PreviewThreshold.Text = Text;
            // Register event handler
            m_PreviewThreshold.FilterChanged += new EventHandler<FilterChangedEventArgs>(FilterStateChanged);
            // Must run before ApplySettings: it reads the private Filter, which creates a default
            // filter when none was set. Without it, FilterObject could still be null and the
            // preview would get nothing.
            GetStateFromFilter();
            ApplySettings();
        }

        /// <summary>
        /// Shows value of brightness save.
        /// </summary>
        private void trackBrightness_ValueChanged(object sender, System.EventArgs e) {
            // This runs during restores too, so the label always matches the slider.
            labelBrightnessValue.Text = trackBrightness.Value.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Shows value of contrast save.
        /// </summary>
        private void trackContrast_ValueChanged(object sender, System.EventArgs e) {
            labelContrastValue.Text = trackContrast.Value.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Handles Cancel dialog click event.
        /// </summary>
        private void buttonCancel_Click(object sender, System.EventArgs e) {
            // Unsubscribes so that no later preview event can replace the filter.
            m_PreviewThreshold.FilterChanged -= new EventHandler<FilterChangedEventArgs>(FilterStateChanged);
            // Undo is requested only when the preview reports that it changed the filter.
            if (m_PreviewThreshold.FilterStateChanged)
                EvvivioIpFilterManager.FilterChanged(null, FilterState.UndoChanges);
            // Set here because the Escape path calls this method directly and no button click
            // supplies a DialogResult.
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Handles events of radiao buttons, that change mode property.
        /// </summary>
        private void RadioQualityStateChanged(object sender, System.EventArgs e) {
            // In this moment both radios save the correct filter value.
            if ((sender as RadioButton).Checked)
                FilterSettingsChanged(sender, e);
        }

        /// <summary>
        /// Handles key actions in order to check whether trackBrightness or trackContrast save was changed without mouse.
        /// </summary>
        private void track_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {
            // Mouse drags are caught by MouseCaptureChanged; this handler covers keyboard moves.
            // Example: with Brightness at 100, pressing the right arrow leaves the value at 100,
            // so nothing is reapplied.
            if (Filter.Brightness != trackBrightness.Value ||
                Filter.Contrast   != trackContrast.Value)
                FilterSettingsChanged(sender, e);
        }

        /// <summary>
        /// Handles settings change, that concerns about grayscale and binary output.
        /// </summary>
        private void GraysacaleBinaryChanged(object sender, System.EventArgs e) {
            // In this moment both radios save the correct filter value.
            if ((sender as RadioButton).Checked) {
                // Brightness, contrast, dither, algorithm and quality sit inside this group, so
                // they can only be edited for binary output.
                m_BinaryGroupBox.Enabled = m_BinaryRadio.Checked;
                FilterSettingsChanged(sender, e);
            }
        }
        #endregion
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            // components is disposed only when disposing is requested and the container was
            // created.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ThresholdForm));
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.trackBrightness = new System.Windows.Forms.TrackBar();
            this.label2 = new System.Windows.Forms.Label();
            this.trackContrast = new System.Windows.Forms.TrackBar();
            this.qualityGroupBox = new System.Windows.Forms.GroupBox();
            this.radioGood = new System.Windows.Forms.RadioButton();
            this.radioFast = new System.Windows.Forms.RadioButton();
            this.labelBrightnessValue = new System.Windows.Forms.Label();
            this.labelContrastValue = new System.Windows.Forms.Label();
            this.previewGroupBox = new System.Windows.Forms.GroupBox();
            this.m_PreviewThreshold = new PreviewControl();
            this.settingsGroupBox = new System.Windows.Forms.GroupBox();
            this.m_BinaryGroupBox = new System.Windows.Forms.GroupBox();
            this.m_DitherBox = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.algorithmsGroupBox = new System.Windows.Forms.GroupBox();
            this.radioAdvanced = new System.Windows.Forms.RadioButton();
            this.radioSimple = new System.Windows.Forms.RadioButton();
            this.m_BinaryRadio = new System.Windows.Forms.RadioButton();
            this.m_GrayscaleRadio = new System.Windows.Forms.RadioButton();
            this.previewPanel = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.trackBrightness)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackContrast)).BeginInit();
            this.qualityGroupBox.SuspendLayout();
            this.previewGroupBox.SuspendLayout();
            this.settingsGroupBox.SuspendLayout();
            this.m_BinaryGroupBox.SuspendLayout();
            this.algorithmsGroupBox.SuspendLayout();
            this.previewPanel.SuspendLayout();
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
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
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
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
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
            // qualityGroupBox
            // 
            this.qualityGroupBox.Controls.Add(this.radioGood);
            this.qualityGroupBox.Controls.Add(this.radioFast);
            resources.ApplyResources(this.qualityGroupBox, "qualityGroupBox");
            this.qualityGroupBox.Name = "qualityGroupBox";
            this.qualityGroupBox.TabStop = false;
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
            // labelBrightnessValue
            // 
            resources.ApplyResources(this.labelBrightnessValue, "labelBrightnessValue");
            this.labelBrightnessValue.Name = "labelBrightnessValue";
            // 
            // labelContrastValue
            // 
            resources.ApplyResources(this.labelContrastValue, "labelContrastValue");
            this.labelContrastValue.Name = "labelContrastValue";
            // 
            // previewGroupBox
            // 
            resources.ApplyResources(this.previewGroupBox, "previewGroupBox");
            this.previewGroupBox.Controls.Add(this.m_PreviewThreshold);
            this.previewGroupBox.MinimumSize = new System.Drawing.Size(263, 371);
            this.previewGroupBox.Name = "previewGroupBox";
            this.previewGroupBox.TabStop = false;
            // 
            // m_PreviewThreshold
            // 
            resources.ApplyResources(this.m_PreviewThreshold, "m_PreviewThreshold");
            this.m_PreviewThreshold.ApplyFilterChanging = true;
            this.m_PreviewThreshold.BackColor = System.Drawing.SystemColors.Control;
            this.m_PreviewThreshold.Image = null;
            this.m_PreviewThreshold.Name = "m_PreviewThreshold";
            this.m_PreviewThreshold.RegionSupport = false;
            // 
            // settingsGroupBox
            // 
            this.settingsGroupBox.Controls.Add(this.m_BinaryGroupBox);
            this.settingsGroupBox.Controls.Add(this.m_BinaryRadio);
            this.settingsGroupBox.Controls.Add(this.m_GrayscaleRadio);
            resources.ApplyResources(this.settingsGroupBox, "settingsGroupBox");
            this.settingsGroupBox.Name = "settingsGroupBox";
            this.settingsGroupBox.TabStop = false;
            // 
            // m_BinaryGroupBox
            // 
            this.m_BinaryGroupBox.Controls.Add(this.m_DitherBox);
            this.m_BinaryGroupBox.Controls.Add(this.label5);
            this.m_BinaryGroupBox.Controls.Add(this.label4);
            this.m_BinaryGroupBox.Controls.Add(this.label6);
            this.m_BinaryGroupBox.Controls.Add(this.label3);
            this.m_BinaryGroupBox.Controls.Add(this.label1);
            this.m_BinaryGroupBox.Controls.Add(this.qualityGroupBox);
            this.m_BinaryGroupBox.Controls.Add(this.labelBrightnessValue);
            this.m_BinaryGroupBox.Controls.Add(this.algorithmsGroupBox);
            this.m_BinaryGroupBox.Controls.Add(this.labelContrastValue);
            this.m_BinaryGroupBox.Controls.Add(this.trackContrast);
            this.m_BinaryGroupBox.Controls.Add(this.trackBrightness);
            this.m_BinaryGroupBox.Controls.Add(this.label2);
            resources.ApplyResources(this.m_BinaryGroupBox, "m_BinaryGroupBox");
            this.m_BinaryGroupBox.Name = "m_BinaryGroupBox";
            this.m_BinaryGroupBox.TabStop = false;
            // 
            // m_DitherBox
            // 
            resources.ApplyResources(this.m_DitherBox, "m_DitherBox");
            this.m_DitherBox.Name = "m_DitherBox";
            this.m_DitherBox.UseVisualStyleBackColor = true;
            this.m_DitherBox.CheckedChanged += new System.EventHandler(this.FilterSettingsChanged);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // algorithmsGroupBox
            // 
            this.algorithmsGroupBox.Controls.Add(this.radioAdvanced);
            this.algorithmsGroupBox.Controls.Add(this.radioSimple);
            resources.ApplyResources(this.algorithmsGroupBox, "algorithmsGroupBox");
            this.algorithmsGroupBox.Name = "algorithmsGroupBox";
            this.algorithmsGroupBox.TabStop = false;
            // 
            // radioAdvanced
            // 
            resources.ApplyResources(this.radioAdvanced, "radioAdvanced");
            this.radioAdvanced.Name = "radioAdvanced";
            this.radioAdvanced.TabStop = true;
            this.radioAdvanced.UseVisualStyleBackColor = true;
            this.radioAdvanced.CheckedChanged += new System.EventHandler(this.AlgorithmChanged);
            // 
            // radioSimple
            // 
            resources.ApplyResources(this.radioSimple, "radioSimple");
            this.radioSimple.Name = "radioSimple";
            this.radioSimple.TabStop = true;
            this.radioSimple.UseVisualStyleBackColor = true;
            this.radioSimple.CheckedChanged += new System.EventHandler(this.AlgorithmChanged);
            // 
            // m_BinaryRadio
            // 
            resources.ApplyResources(this.m_BinaryRadio, "m_BinaryRadio");
            this.m_BinaryRadio.Checked = true;
            this.m_BinaryRadio.Name = "m_BinaryRadio";
            this.m_BinaryRadio.TabStop = true;
            this.m_BinaryRadio.UseVisualStyleBackColor = true;
            this.m_BinaryRadio.CheckedChanged += new System.EventHandler(this.GraysacaleBinaryChanged);
            // 
            // m_GrayscaleRadio
            // 
            resources.ApplyResources(this.m_GrayscaleRadio, "m_GrayscaleRadio");
            this.m_GrayscaleRadio.Name = "m_GrayscaleRadio";
            this.m_GrayscaleRadio.UseVisualStyleBackColor = true;
            this.m_GrayscaleRadio.CheckedChanged += new System.EventHandler(this.GraysacaleBinaryChanged);
            // 
            // previewPanel
            // 
            resources.ApplyResources(this.previewPanel, "previewPanel");
            this.previewPanel.Controls.Add(this.previewGroupBox);
            this.previewPanel.MinimumSize = new System.Drawing.Size(271, 385);
            this.previewPanel.Name = "previewPanel";
            // 
            // ThresholdForm
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.settingsGroupBox);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.previewPanel);
            this.KeyPreview = true;
            this.MinimizeBox = false;
            this.Name = "ThresholdForm";
            this.ShowInTaskbar = false;
            this.Shown += new System.EventHandler(this.ThresholdForm_Shown);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ThresholdForm_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.trackBrightness)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackContrast)).EndInit();
            this.qualityGroupBox.ResumeLayout(false);
            this.qualityGroupBox.PerformLayout();
            this.previewGroupBox.ResumeLayout(false);
            this.settingsGroupBox.ResumeLayout(false);
            this.settingsGroupBox.PerformLayout();
            this.m_BinaryGroupBox.ResumeLayout(false);
            this.m_BinaryGroupBox.PerformLayout();
            this.algorithmsGroupBox.ResumeLayout(false);
            this.algorithmsGroupBox.PerformLayout();
            this.previewPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Designer fields.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TrackBar trackBrightness;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TrackBar trackContrast;
        private System.Windows.Forms.GroupBox qualityGroupBox;
        private System.Windows.Forms.RadioButton radioGood;
        private System.Windows.Forms.RadioButton radioFast;
        private System.Windows.Forms.Label labelBrightnessValue;
        private System.Windows.Forms.Label labelContrastValue;
        /// <summary>
        /// Hosts the preview image and receives the filter through SetFilter. RegionSupport is off
        /// for this dialog.
        /// </summary>
        private PreviewControl m_PreviewThreshold;
        private System.Windows.Forms.GroupBox previewGroupBox;
        private System.Windows.Forms.GroupBox settingsGroupBox;
        /// <summary>
        /// Its MinimumSize width is the amount the Expanded setter adds to or removes from the
        /// form's minimum width.
        /// </summary>
        private System.Windows.Forms.Panel previewPanel;
        private System.Windows.Forms.GroupBox algorithmsGroupBox;
        private System.Windows.Forms.RadioButton radioAdvanced;
        private System.Windows.Forms.RadioButton radioSimple;
        private System.Windows.Forms.GroupBox m_BinaryGroupBox;
        private System.Windows.Forms.RadioButton m_BinaryRadio;
        private System.Windows.Forms.RadioButton m_GrayscaleRadio;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox m_DitherBox;

        /// <summary>
        /// Indicates whether to restore state from filter or not.
        /// </summary>
        /// <remarks>If user changes something in the dialog, then state needn't to be restored from filter!</remarks>
        private bool m_RestoreState = true;

        /// <summary>
        /// Indicates whether preview panel is expanded.
        /// </summary>
        private bool m_Expanded = true;
    }
}
