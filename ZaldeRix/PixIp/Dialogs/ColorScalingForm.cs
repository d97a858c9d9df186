/*
 * A Windows Forms dialog that edits a private copy of a scaling filter and shows its effect in a
 * live preview. Filter values are loaded into the controls by GetStateFromFilter, while
 * m_RestoreState keeps the change handlers quiet. Edits travel back through FilterSettingsChanged
 * and SetStateToFilter into the filter, and ApplySettings pushes it to the preview control. Event
 * subscriptions to the preview and coordinate controls are added when the form is shown and
 * removed again on OK, Cancel or Escape. Collapsing the preview panel also changes the form's size
 * limits.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms;
using ZaldeRix.PixCore;
using ZaldeRix.PixIp.Dialogs.Properties;

namespace ZaldeRix.PixIp.Dialogs
{
    /// <summary>
    /// Provides functionality for configuring a scaling filter object.
    /// </summary>
    [PixIpPropertyFrame("ScalingFilter")]
    public class ColorScalingForm : Form, IPixIpFilterForm
    {
        /// <summary>
        /// Holds the clone made in the FilterObject setter, so the caller reads the edited copy
        /// back through the getter.
        /// </summary>
        private ScalingFilter m_Filter;
        private IContainer components;
        private Button buttonOK;
        private Button buttonCancel;
        private GroupBox groupBoxScaleSettings;
        private Label labelMode;
        private ComboBox comboBoxMode;
        private Label labelScaleFactor;
        private GroupBox groupBoxPageSize;
        private Label labelResolution;
        private CustomCoordinatesControl m_CustomCoordinate;
        private Panel previewPanel;
        private GroupBox previewGroupBox;
        private PreviewControl m_PreviewScaling;
        private NumericUpDown numericResolution;
        private NumericUpDown numericScaleFactor;
        private CheckBox checkBoxSmoothing;
        /// <summary>
        /// Starts true so that ValueChanged events raised during InitializeComponent are ignored by
        /// FilterSettingsChanged. It is cleared only at the end of GetStateFromFilter.
        /// </summary>
        private bool m_RestoreState = true;
        private bool m_Expanded = true;
       
        /// <summary>
        /// Initializes a new instance of ColorScalingForm.
        /// </summary>
        public ColorScalingForm()
        {
            InitializeComponent();
            // Only the first two distances are enabled in InitializeComponent, so only Width and
            // Height get names and the last two stay blank.
            m_CustomCoordinate.SetCoordinateNames(new Collection<string>(new string[] {Resources.Width, Resources.Height, "", ""}));
            m_PreviewScaling.ImageResolutionChanged += RefImageChanged;
        }
     
        /// <summary>
        /// Gets or sets the object of the current filter, and configures the dialog accordingly.
        /// </summary>
        public PixIpFilter FilterObject
        {
            get 
            { 
                return m_Filter; 
            }
            set
            {
                // A filter of any other type turns into null through the "as" cast and is rejected
                // with PixException.
                m_Filter = value.Clone() as ScalingFilter;
                if (m_Filter == null)
                    throw new PixException(Resources.IncorrectFilterTypeException);
            }
        }

        /// <summary>
        /// Gets or sets whether or not the preview portion of the dialog is expanded. 
        /// </summary>
        public bool Expanded
        {
            get
            {
                return m_Expanded;
            }
            set
            {
                if (m_Expanded != value)
                {
                    m_Expanded = value;
                    // Show or hide the preview form.
                    previewPanel.Visible = value;
                    // Adjust the form width and the allowable minimum/maximum.
                    this.MinimumSize = new System.Drawing.Size(this.MinimumSize.Width + (value ? 1 : -1) * previewPanel.MinimumSize.Width, this.MinimumSize.Height);
                    // Toggling adds or subtracts the preview panel's minimum width, 276 in
                    // InitializeComponent. For example, a form with minimum width 700 collapses to
                    // 424 and snaps to that width.
                    Size = new System.Drawing.Size(this.MinimumSize.Width, Size.Height);

                    // A MaximumSize of (0,0) removes the limit. When collapsed, the maximum equals
                    // the minimum width, so the narrow form cannot be widened.
                    if (value)
                        this.MaximumSize = new System.Drawing.Size(0, 0);
                    else
                        this.MaximumSize = new System.Drawing.Size(this.MinimumSize.Width, Size.Height);
                    
                    // Refresh the preview after the layout change.
                    ApplySettings();
                }
            }
        }
        
        /// <summary>
        /// Gets the image object displayed in the dialog's preview image.
        /// </summary>
        public PixImage Image
        {
            get { return m_PreviewScaling.Image; }
            set
            {
                // A null value is ignored, and the preview keeps its current image.
                if (value != null)
                    m_PreviewScaling.Image = value.Clone();
            }
        }

        /// <summary>
        /// Sets the image file location of the preview image.
        /// </summary>
        public string ImagePath
        {
            set { m_PreviewScaling.ImagePath = value; }
        }

        // Retrieves the current filter, or creates a default filter object if none exists.
        private ScalingFilter Filter
        {
            get
            {
                // Lazily creates a default filter, so SetStateToFilter and CoordinatesChanged have
                // something to write to before FilterObject is assigned.
                if (m_Filter == null)
                     m_Filter = new ScalingFilter();
                return m_Filter;
            }
        }

        //  Sets the state of the dialog controls based on the current filter.
        private void GetStateFromFilter()
        {
            m_RestoreState = true;
            // Relies on the combo box items, indices 0 to 4, being in the same order as the
            // ScalingMode values.
            comboBoxMode.SelectedIndex = (int)Filter.Mode;
            numericScaleFactor.Value = (decimal)Filter.ScaleFactor;
            // NumericUpDown.Value throws ArgumentOutOfRangeException outside its limits: 1 to 1200
            // for resolution, and 0.01 to 10 for the scale factor.
            numericResolution.Value = (decimal)Filter.PageResolution;
            m_CustomCoordinate.SetCoordinates(Filter.PageWidth, Filter.PageHeight);
            checkBoxSmoothing.Checked = Filter.Smoothing;
            // Cleared before UpdateControls, which only toggles Enabled states and does not write
            // to the filter.
            m_RestoreState = false;
            UpdateControls();
        }

        // Sets the state of the current filter based on the values of the dialog controls.
        // Returns false if the datavalidation is unsuccessful.
        private bool SetStateToFilter()
        {
            Filter.Mode = (ScalingMode)comboBoxMode.SelectedIndex;
            Filter.ScaleFactor = (float)numericScaleFactor.Value;
            Filter.PageResolution = (int)numericResolution.Value;
            // Distance1 and Distance2 are the Width and Height fields named in the constructor.
            Filter.PageWidth = m_CustomCoordinate.Distance1;
            Filter.PageHeight = m_CustomCoordinate.Distance2;
            Filter.Smoothing = checkBoxSmoothing.Checked;

            return true;
        }

        //  Updates the controls with the current status based on the selected scale value.
        private void UpdateControls()
        {
            // Mode 0 uses the page size, modes 1 and 4 use the resolution, and mode 2 uses the
            // scale factor. Mode 3 enables none of these and keeps only smoothing, which mode 4
            // disables.
            groupBoxPageSize.Enabled = (comboBoxMode.SelectedIndex == 0);
            numericResolution.Enabled = (comboBoxMode.SelectedIndex == 1) || (comboBoxMode.SelectedIndex == 4);
            numericScaleFactor.Enabled = (comboBoxMode.SelectedIndex == 2);
            checkBoxSmoothing.Enabled = !(comboBoxMode.SelectedIndex == 4);
        }

        // Handler for changes made to a scaled version of the filter.  Updates the current filter to the new scaling filter.
        private void FilterStateChanged(object sender, FilterChangedEventArgs e)
        {
            // The setter clones e.Filter. GetStateFromFilter then raises control events, but its
            // flag stops them from writing back or reapplying the filter.
            FilterObject = e.Filter;
            GetStateFromFilter();
        }
     
        // Forces a reapplication of the same filter to the preview.
        private void ApplySettings()
        {
            // Uses FilterObject rather than Filter, so no default filter is created just to
            // refresh the preview.
            if (FilterObject != null)
                m_PreviewScaling.SetFilter(FilterObject);
        }

        // Handles changes made to the sizing control.  The new values may or may not be valid.  If the new values
        // are invalid, an error dialog pops up and a revert is performed.
        private void CoordinatesChanged(object sender, System.EventArgs e)
        {
            try
            {
                // If either setter throws, the message is shown. The controls are then reset to
                // whatever the filter holds after the failed assignment.
                Filter.PageWidth = m_CustomCoordinate.Distance1;
                Filter.PageHeight = m_CustomCoordinate.Distance2;
                FilterSettingsChanged();
            }
            catch (System.ArgumentOutOfRangeException ex)
            {
                MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK);
                m_CustomCoordinate.SetCoordinates(Filter.PageWidth, Filter.PageHeight);
            }	
            
        }

        //  If the image resolution is changed, we update the control for resolution in the event that it corresponds to the 
        //  rendered resolution.
        private void RefImageChanged(object sender, ImageChangedEventArgs e)
        {
            // Forwards the preview image's horizontal resolution to the coordinate control as a
            // double.
            m_CustomCoordinate.XResolution = (double)e.XResolution;
        }

        // Handles changes made to the filter.  This function is generally called from an event.
        private void FilterSettingsChanged()
        {
            // Skips writes while GetStateFromFilter is filling the controls, since a half-filled
            // set of controls would overwrite the filter.
            if (m_RestoreState == false)
            {
                SetStateToFilter();
                ApplySettings();
            }
        }


		//  Stores the settings in the filter and closes the dialog.
        private void buttonOK_Click(object sender, System.EventArgs e)
        {
            if (SetStateToFilter() == true)
            {
                //  We free up the sizing control's callback to ensure that this dialog does not crash when the subsequent tabbed
                //  dialog is opened.
                m_PreviewScaling.ImageResolutionChanged -= RefImageChanged;
                m_CustomCoordinate.CoordinatesChanged -= CoordinatesChanged;
                m_PreviewScaling.FilterChanged -= FilterStateChanged;
                // Setting DialogResult closes the modal form. It returns OK only if the preview
                // reports a changed filter or the preview is collapsed, and Cancel otherwise.
                DialogResult = (m_PreviewScaling.FilterStateChanged || !Expanded) ? DialogResult.OK : DialogResult.Cancel;
            }

        }

		//  Cancels the form if Escape is hit.
        private void ScalingForm_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview lets the form see Escape first, and routing it through buttonCancel_Click
            // detaches the handlers and undoes any changes.
            if (e.KeyCode == Keys.Escape)
                buttonCancel_Click(this, new System.EventArgs());
        
        }

        private void ColorScalingForm_Shown(object sender, EventArgs e)
        {
            m_PreviewScaling.Text = this.Text;
            m_CustomCoordinate.Text = this.Text;
            // FilterChanged is attached before GetStateFromFilter. CoordinatesChanged is attached
            // after it, because that handler does not check m_RestoreState and would otherwise
            // fire on SetCoordinates.
            m_PreviewScaling.FilterChanged += FilterStateChanged;
            GetStateFromFilter();
            m_CustomCoordinate.CoordinatesChanged += CoordinatesChanged;
            ApplySettings();
        }

        //  Cancels the dialog, and forces a revert of the filter to its original state if necessary.
        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            m_PreviewScaling.ImageResolutionChanged -= RefImageChanged;
            m_PreviewScaling.FilterChanged -= FilterStateChanged;
            m_CustomCoordinate.CoordinatesChanged -= CoordinatesChanged;

			// If the preview applied changes, the filter manager is told to undo them before the
			// dialog closes.
			if (m_PreviewScaling.FilterStateChanged)
				PixIpFilterManager.FilterChanged(null, FilterState.UndoChanges);
           
            DialogResult = DialogResult.Cancel;
        }
     
        //  Control change handler.
        private void comboBoxMode_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Enabled states are refreshed before the filter is rewritten for the new mode.
            UpdateControls();
            FilterSettingsChanged(); 
        }


        //  Control change handler.
        private void numericScaleFactor_ValueChanged(object sender, System.EventArgs e)
        {
            FilterSettingsChanged();        
        }

        //  Control change handler.
        private void numericResolution_ValueChanged(object sender, System.EventArgs e)
        {
            FilterSettingsChanged();        

        }

        private void checkBoxSmoothing_CheckedChanged(object sender, EventArgs e)
        {
            FilterSettingsChanged();        
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// The decimal constructors give the scale factor an increment of 0.1 and a minimum of 0.01
        /// with two decimal places. All four coordinate distances must be greater than zero.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ColorScalingForm));
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.groupBoxScaleSettings = new GroupBox();
            this.numericResolution = new NumericUpDown();
            this.labelResolution = new Label();
            this.numericScaleFactor = new NumericUpDown();
            this.groupBoxPageSize = new GroupBox();
            this.labelScaleFactor = new Label();
            this.labelMode = new Label();
            this.comboBoxMode = new ComboBox();
            this.previewPanel = new Panel();
            this.previewGroupBox = new GroupBox();
            this.m_PreviewScaling = new PreviewControl();
            this.m_CustomCoordinate = new CustomCoordinatesControl();
            this.checkBoxSmoothing = new CheckBox();
            this.groupBoxScaleSettings.SuspendLayout();
            ((ISupportInitialize)(this.numericResolution)).BeginInit();
            ((ISupportInitialize)(this.numericScaleFactor)).BeginInit();
            this.groupBoxPageSize.SuspendLayout();
            this.previewPanel.SuspendLayout();
            this.previewGroupBox.SuspendLayout();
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
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // groupBoxScaleSettings
            // 
            this.groupBoxScaleSettings.Controls.Add(this.checkBoxSmoothing);
            this.groupBoxScaleSettings.Controls.Add(this.numericResolution);
            this.groupBoxScaleSettings.Controls.Add(this.labelResolution);
            this.groupBoxScaleSettings.Controls.Add(this.numericScaleFactor);
            this.groupBoxScaleSettings.Controls.Add(this.groupBoxPageSize);
            this.groupBoxScaleSettings.Controls.Add(this.labelScaleFactor);
            this.groupBoxScaleSettings.Controls.Add(this.labelMode);
            this.groupBoxScaleSettings.Controls.Add(this.comboBoxMode);
            resources.ApplyResources(this.groupBoxScaleSettings, "groupBoxScaleSettings");
            this.groupBoxScaleSettings.Name = "groupBoxScaleSettings";
            this.groupBoxScaleSettings.TabStop = false;
            // 
            // numericResolution
            // 
            resources.ApplyResources(this.numericResolution, "numericResolution");
            this.numericResolution.Maximum = new decimal(new int[] { 1200, 0, 0, 0 });
            this.numericResolution.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericResolution.Name = "numericResolution";
            this.numericResolution.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericResolution.ValueChanged += new System.EventHandler(this.numericResolution_ValueChanged);
            // 
            // labelResolution
            // 
            resources.ApplyResources(this.labelResolution, "labelResolution");
            this.labelResolution.Name = "labelResolution";
            // 
            // numericScaleFactor
            // 
            this.numericScaleFactor.DecimalPlaces = 2;
            this.numericScaleFactor.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
            resources.ApplyResources(this.numericScaleFactor, "numericScaleFactor");
            this.numericScaleFactor.Maximum = new decimal(new int[] { 10, 0, 0, 0 });
            this.numericScaleFactor.Minimum = new decimal(new int[] { 1, 0, 0, 131072 });
            this.numericScaleFactor.Name = "numericScaleFactor";
            this.numericScaleFactor.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericScaleFactor.ValueChanged += new System.EventHandler(this.numericScaleFactor_ValueChanged);
            // 
            // groupBoxPageSize
            // 
            this.groupBoxPageSize.Controls.Add(this.m_CustomCoordinate);
            resources.ApplyResources(this.groupBoxPageSize, "groupBoxPageSize");
            this.groupBoxPageSize.Name = "groupBoxPageSize";
            this.groupBoxPageSize.TabStop = false;
            // 
            // labelScaleFactor
            // 
            resources.ApplyResources(this.labelScaleFactor, "labelScaleFactor");
            this.labelScaleFactor.Name = "labelScaleFactor";
            // 
            // labelMode
            // 
            resources.ApplyResources(this.labelMode, "labelMode");
            this.labelMode.Name = "labelMode";
            // 
            // comboBoxMode
            // 
            this.comboBoxMode.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxMode.FormattingEnabled = true;
            this.comboBoxMode.Items.AddRange(new object[] {
                resources.GetString("comboBoxMode.Items"),
                resources.GetString("comboBoxMode.Items1"),
                resources.GetString("comboBoxMode.Items2"),
                resources.GetString("comboBoxMode.Items3"),
                resources.GetString("comboBoxMode.Items4")});
            resources.ApplyResources(this.comboBoxMode, "comboBoxMode");
            this.comboBoxMode.Name = "comboBoxMode";
            this.comboBoxMode.SelectedIndexChanged += new System.EventHandler(this.comboBoxMode_SelectedIndexChanged);
            // 
            // previewPanel
            // 
            resources.ApplyResources(this.previewPanel, "previewPanel");
            this.previewPanel.Controls.Add(this.previewGroupBox);
            this.previewPanel.MinimumSize = new System.Drawing.Size(276, 378);
            this.previewPanel.Name = "previewPanel";
            // 
            // previewGroupBox
            // 
            resources.ApplyResources(this.previewGroupBox, "previewGroupBox");
            this.previewGroupBox.Controls.Add(this.m_PreviewScaling);
            this.previewGroupBox.Name = "previewGroupBox";
            this.previewGroupBox.TabStop = false;
            // 
            // m_PreviewScaling
            // 
            this.m_PreviewScaling.ApplyFilterChanging = true;
            resources.ApplyResources(this.m_PreviewScaling, "m_PreviewScaling");
            this.m_PreviewScaling.BackColor = System.Drawing.SystemColors.Control;
            this.m_PreviewScaling.Image = null;
            this.m_PreviewScaling.Name = "m_PreviewScaling";
            this.m_PreviewScaling.RegionSupport = false;
            // 
            // m_CustomCoordinate
            // 
            this.m_CustomCoordinate.Distance1MinimumValueState = UpDownMinimumValueState.GreaterThanZero;
            this.m_CustomCoordinate.Distance2MinimumValueState = UpDownMinimumValueState.GreaterThanZero;
            this.m_CustomCoordinate.Distance3MinimumValueState = UpDownMinimumValueState.GreaterThanZero;
            this.m_CustomCoordinate.Distance4MinimumValueState = UpDownMinimumValueState.GreaterThanZero;
            this.m_CustomCoordinate.EnableDistance1 = true;
            this.m_CustomCoordinate.EnableDistance2 = true;
            this.m_CustomCoordinate.EnableDistance3 = false;
            this.m_CustomCoordinate.EnableDistance4 = false;
            this.m_CustomCoordinate.ExpandedForm = false;
            resources.ApplyResources(this.m_CustomCoordinate, "m_CustomCoordinate");
            this.m_CustomCoordinate.Name = "m_CustomCoordinate";
            this.m_CustomCoordinate.XResolution = 0D;
            // 
            // checkBoxSmoothing
            // 
            resources.ApplyResources(this.checkBoxSmoothing, "checkBoxSmoothing");
            this.checkBoxSmoothing.Name = "checkBoxSmoothing";
            this.checkBoxSmoothing.UseVisualStyleBackColor = true;
            this.checkBoxSmoothing.CheckedChanged += new System.EventHandler(this.checkBoxSmoothing_CheckedChanged);
            // 
            // ColorScalingForm
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.previewPanel);
            this.Controls.Add(this.groupBoxScaleSettings);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.KeyPreview = true;
            this.MinimizeBox = false;
            this.Name = "ColorScalingForm";
            this.ShowInTaskbar = false;
            this.Shown += new System.EventHandler(this.ColorScalingForm_Shown);
            this.KeyDown += new KeyEventHandler(this.ScalingForm_KeyDown);
            this.groupBoxScaleSettings.ResumeLayout(false);
            this.groupBoxScaleSettings.PerformLayout();
            ((ISupportInitialize)(this.numericResolution)).EndInit();
            ((ISupportInitialize)(this.numericScaleFactor)).EndInit();
            this.groupBoxPageSize.ResumeLayout(false);
            this.previewPanel.ResumeLayout(false);
            this.previewPanel.PerformLayout();
            this.previewGroupBox.ResumeLayout(false);
            this.previewGroupBox.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
