namespace ZaldeRix.PixIp.Dialogs
{
    using System;
    using System.Windows.Forms;
    using ZaldeRix.PixCore;

    /// <summary>
    /// Represents a configuration frame for the filter that removes a wide black band from the edges of an image.
    /// </summary>
    /// <seealso cref="System.Windows.Forms.Form" />
    [PixIpPropertyFrame("BinaryBorderRemoval")]
    [Obsolete("Corresponding filter is obsolete. All the functionality ican be found in BlackOverscanRemoval filter.")]
    public class BorderRemovalForm : Form, IPixIpFilterForm
    {
        /// <summary>
        /// The filter instance.
        /// </summary>
        private BinaryBorderRemoval m_Filter;

        /// <summary>
        /// A flag indicating whether the dialog is in the middle of restoring its state from a filter.
        /// </summary>
        private bool m_RestoreState = true;

        /// <summary>
        /// This form can be Expanded or collapsed (preview panel is hidden).
        /// </summary>
        private bool m_Expanded = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="BorderRemovalForm"/> class.
        /// </summary>
        public BorderRemovalForm()
        {
            InitializeComponent();
            // The order of these names defines the mapping: Distance1 = left, Distance2 = top,
            // Distance3 = right, Distance4 = bottom.
            m_CustomCoordinate.SetCoordinateNames(new System.Collections.ObjectModel.Collection <string>(
                                                      new string[] { ZaldeRix.PixIp.Dialogs.Properties.Resources.CoordinateLeft,
                                                                     ZaldeRix.PixIp.Dialogs.Properties.Resources.CoordinateTop,
                                                                     ZaldeRix.PixIp.Dialogs.Properties.Resources.CoordinateRight,
                                                                     ZaldeRix.PixIp.Dialogs.Properties.Resources.CoordinateBottom }
                                                      ));
            m_PreviewBorderRemoval.ImageResolutionChanged += new EventHandler <ImageChangedEventArgs>(RefImageChanged);
        }

        #region IPixIpFilterForm Members

        #region Properties

        /// <summary>
        /// Gets or sets the filter.
        /// Do not leave the Filter null. The caller must quarantee that this property gets a valid filter!
        /// </summary>
        /// <value>
        /// Your filter's instance that will be a result of your dialog. The dialog stores a copy of the filter
        /// that is passed at the beginning of your dialog.
        /// </value>
        /// <exception cref="PixCore.PixException">The assigned filter is not a BinaryBorderRemoval filter.</exception>
        public PixIpFilter FilterObject
        {
            get
            {
                return m_Filter;
            }

            set
            {
                // Cloning keeps the caller's instance unchanged until the dialog result is used. A
                // null value throws NullReferenceException before the type check.
                m_Filter = value.Clone() as BinaryBorderRemoval;
                if (null == m_Filter)
                {
                    throw new PixCore.PixException(ZaldeRix.PixIp.Dialogs.Properties.Resources.IncorrectFilterTypeException);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this dialog is expanded or not. If it is not expanded then preview pane is
        /// hidden.
        /// </summary>
        public bool Expanded
        {
            get { return m_Expanded; }
            set
            {
                if (m_Expanded != value)
                {
                    m_Expanded = value;
                    previewPanel.Visible = value;
                    // The preview panel's minimum width (271 in the designer) is added when
                    // expanding and removed when collapsing. This only happens when the value
                    // actually changes, so the two steps stay balanced.
                    MinimumSize = new System.Drawing.Size(
                        MinimumSize.Width + (value ? 1 : -1) * previewPanel.MinimumSize.Width,
                        MinimumSize.Height);
                    Size = new System.Drawing.Size(MinimumSize.Width, Size.Height);
                    // A Size of (0, 0) removes the maximum limit. When collapsed, the width is
                    // pinned to the minimum so the user cannot widen the form.
                    MaximumSize = value ? new System.Drawing.Size(0, 0) : new System.Drawing.Size(MinimumSize.Width, Size.Height);
                    // The preview is refreshed after resizing, because showing or hiding the panel
                    // changes what it displays.
                    ApplySettings();
                }
            }
        }

        /// <summary>
        /// Gets or sets the image that will be used for previewing the user's choices.
        /// </summary>
        public ZaldeRix.PixImage Image
        {
            get
            {
                return m_PreviewBorderRemoval.Image;
            }

            set
            {
                if (null != value)
                {
                    // The preview works on its own copy of the image. A null value is ignored and
                    // keeps the current image.
                    m_PreviewBorderRemoval.Image = value.Clone();
                }
            }
        }

        /// <summary>
        /// Gets or sets the path of the image that will be used for previewing the user's choices. This path will be
        /// used if Image property is null.
        /// </summary>
        public string ImagePath
        {
            set
            {
                m_PreviewBorderRemoval.ImagePath = value;
            }
        }
        #endregion

        #endregion

        #region private Properties

        /// <summary>
        /// Gets the Filter object.
        /// </summary>
        private BinaryBorderRemoval Filter
        {
            get
            {
                if (null == m_Filter)
                {
                    // Created lazily, so the private accessor never returns null. FilterObject,
                    // however, still returns null until a filter is assigned.
                    m_Filter = new BinaryBorderRemoval();
                }
                return m_Filter;
            }
        }

        #endregion private Properties

        #region private Methods

        /// <summary>
        /// Loads the dialog state from the current filter.
        /// </summary>
        private void GetStateFromFilter()
        {
            // Setting the controls below raises CheckedChanged. While this flag is true,
            // FilterSettingsChanged ignores those events, so a half-restored state is never
            // written back to the filter or sent to the preview.
            m_RestoreState = true;
            m_CustomCoordinate.SetCoordinates(Filter.MaxProcessingLeft, Filter.MaxProcessingTop, Filter.MaxProcessingRight, Filter.MaxProcessingBottom);

            checkSameValues.Checked = Filter.SameValuesForAllSides;
            checkDoInvertCheck.Checked = Filter.DoInvertCheck;
            UpdateControls();
            m_RestoreState = false;
        }

        /// <summary>
        /// Updates the filter with current data from the form.
        /// </summary>
        /// <returns>True if information saved successfully to the filter. False if unexpected error occurred and the filter was not updated.</returns>
        private bool SetStateToFilter()
        {
            // Distance2 and Distance3 are deliberately swapped relative to assignment order. They
            // follow the names set in the constructor, not the field order.
            Filter.MaxProcessingLeft = m_CustomCoordinate.Distance1;
            Filter.MaxProcessingRight = m_CustomCoordinate.Distance3;
            Filter.MaxProcessingTop = m_CustomCoordinate.Distance2;
            Filter.MaxProcessingBottom = m_CustomCoordinate.Distance4;

            Filter.SameValuesForAllSides = checkSameValues.Checked;
            Filter.DoInvertCheck = checkDoInvertCheck.Checked;

            return true;
        }

        /// <summary>
        /// Guarantees that form's controls are correctly enabled and disabled.
        /// </summary>
        private void UpdateControls()
        {
            bool sameParameters = checkSameValues.Checked;
            m_CustomCoordinate.SeparateValues = !sameParameters;
        }

        #endregion

        #region Event Handlers

        #region Form Events

        /// <summary>
        /// Fires when user presses "Ok" button.
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event data</param>
        private void buttonOk_Click(object sender, System.EventArgs e)
        {
            if (SetStateToFilter())
            {
                // Handlers are detached before the dialog closes, so a late preview or coordinate
                // event cannot overwrite m_Filter or restore the controls from another filter.
                m_PreviewBorderRemoval.FilterChanged -= new EventHandler<FilterChangedEventArgs>(FilterStateChanged);
                m_PreviewBorderRemoval.ImageResolutionChanged -= new EventHandler <ImageChangedEventArgs>(RefImageChanged);
                m_CustomCoordinate.CoordinatesChanged -= new System.EventHandler(this.CoordinatesChanged);
                // When the dialog is expanded and the preview reports no filter state change, the
                // result is Cancel even though OK was pressed. When collapsed, the result is
                // always OK.
                DialogResult = (!m_PreviewBorderRemoval.FilterStateChanged && Expanded) ? DialogResult.Cancel : DialogResult.OK;
            }
        }

        /// <summary>
        /// Position of the global image has been changed. Refresh values in the controls.
        /// </summary>
        /// <param name="sender">Who fired this event.</param>
        /// <param name="e">The event data.</param>
        private void RefImageChanged(object sender, ImageChangedEventArgs e)
        {
            // Only the X resolution is passed on to the coordinate control.
            m_CustomCoordinate.XResolution = (double)e.XResolution;
        }

        /// <summary>
        /// This method is fired when there is a change in parameters to affect filter resulting.
        /// </summary>
        private void FilterSettingsChanged()
        {
            // Changes are ignored while GetStateFromFilter is running, and until the form is
            // shown, because the flag starts as true.
            if (!m_RestoreState)
            {
               // The result is not checked, since SetStateToFilter always returns true.
               SetStateToFilter();
               ApplySettings();
            }
        }

        #endregion

        #region Form Controls Events

        /// <summary>
        /// Checks input values and fires processing if they are correct.
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event data</param>
        private void checkSameValues_CheckedChanged(object sender, System.EventArgs e)
        {
            UpdateControls();
            FilterSettingsChanged();
        }

        /// <summary>
        /// Checks all keys to respond on them.
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event data</param>
        private void BorderRemovalForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // Escape goes through the cancel handler, so preview changes are undone the same
                // way as with the Cancel button. KeyPreview lets the form see this key first.
                buttonCancel_Click(this, new EventArgs());
            }
        }

        /// <summary>
        /// Sets form state according to initial filter state.
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event data</param>
        private void BorderRemovalForm_Shown(object sender, System.EventArgs e)
        {
            m_PreviewBorderRemoval.Text = this.Text;
            m_CustomCoordinate.Text = this.Text;
            m_PreviewBorderRemoval.FilterChanged += new EventHandler<FilterChangedEventArgs>(this.FilterStateChanged);

            // Restore the controls first, then push the filter to the preview. CoordinatesChanged
            // is attached only after this, so SetCoordinates during the restore does not write the
            // sides into the filter or show range errors.
            GetStateFromFilter();
            ApplySettings();
            m_CustomCoordinate.CoordinatesChanged += new EventHandler(CoordinatesChanged);
        }

        /// <summary>
        /// Updates Filter object.
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event data</param>
        private void checkDoInvertCheck_CheckedChanged(object sender, System.EventArgs e)
        {
            FilterSettingsChanged();
        }

        #endregion

        #region Preview Control events

        /// <summary>
        /// The filter has been successfully changed.
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event data</param>
        private void FilterStateChanged(object sender, FilterChangedEventArgs e)
        {
            // The setter stores a clone of e.Filter. It throws PixException if the preview sends a
            // filter that is not a BinaryBorderRemoval.
            FilterObject = e.Filter;
            GetStateFromFilter();
        }

        #endregion

        #endregion

        /// <summary>
        /// Applies current filter data to the preview control.
        /// </summary>
        private void ApplySettings()
        {
            // FilterObject is null when no filter has been assigned. In that case the preview is
            // left untouched.
            if (null != FilterObject)
            {
                m_PreviewBorderRemoval.SetFilter(FilterObject);
            }
        }

        /// <summary>
        /// Occurs when coordinates changed on form.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void CoordinatesChanged(object sender, System.EventArgs e)
        {
            try
            {
                // A setter may throw ArgumentOutOfRangeException. Sides assigned before the
                // throwing one keep their new values, and FilterSettingsChanged is skipped for
                // this change.
                Filter.MaxProcessingLeft = m_CustomCoordinate.Distance1;
                Filter.MaxProcessingRight = m_CustomCoordinate.Distance3;
                Filter.MaxProcessingTop = m_CustomCoordinate.Distance2;
                Filter.MaxProcessingBottom = m_CustomCoordinate.Distance4;
                FilterSettingsChanged();
            }
            catch (ArgumentOutOfRangeException ex)
            {
                // The message is shown instead of rethrown, so an invalid entry does not end the
                // dialog.
                MessageBox.Show(ex.Message, Text);
            }
        }

        /// <summary>
        /// Fires when user presses "Cancel" button.
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event data</param>
        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            // Detached before the undo call, so a filter change event raised during the undo does
            // not reach FilterStateChanged.
            m_PreviewBorderRemoval.FilterChanged -= new EventHandler<FilterChangedEventArgs>(FilterStateChanged);

            // Undo is requested only when the preview has actually changed the filter state.
            if (m_PreviewBorderRemoval.FilterStateChanged)
            {
                PixIpFilterManager.FilterChanged(null, FilterState.UndoChanges);
            }
            m_PreviewBorderRemoval.ImageResolutionChanged -= new EventHandler <ImageChangedEventArgs>(RefImageChanged);
            m_CustomCoordinate.CoordinatesChanged -= new System.EventHandler(this.CoordinatesChanged);
            DialogResult = DialogResult.Cancel;
        }

        #region Designer

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox checkSameValues;
        private System.Windows.Forms.Button buttonOk;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.CheckBox checkDoInvertCheck;
        private PreviewControl m_PreviewBorderRemoval;
        private CustomCoordinatesControl m_CustomCoordinate;
        private System.Windows.Forms.Panel previewPanel;
        private System.Windows.Forms.GroupBox previewGroupBox;
        private System.Windows.Forms.GroupBox groupBox2;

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

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BorderRemovalForm));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.checkSameValues = new System.Windows.Forms.CheckBox();
            this.m_CustomCoordinate = new CustomCoordinatesControl();
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.checkDoInvertCheck = new System.Windows.Forms.CheckBox();
            this.previewPanel = new System.Windows.Forms.Panel();
            this.previewGroupBox = new System.Windows.Forms.GroupBox();
            this.m_PreviewBorderRemoval = new PreviewControl();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.previewPanel.SuspendLayout();
            this.previewGroupBox.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            //
            // groupBox1
            //
            this.groupBox1.CausesValidation = false;
            this.groupBox1.Controls.Add(this.checkSameValues);
            this.groupBox1.Controls.Add(this.m_CustomCoordinate);
            this.groupBox1.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            //
            // checkSameValues
            //
            resources.ApplyResources(this.checkSameValues, "checkSameValues");
            this.checkSameValues.Name = "checkSameValues";
            this.checkSameValues.UseVisualStyleBackColor = true;
            this.checkSameValues.CheckedChanged += new System.EventHandler(this.checkSameValues_CheckedChanged);
            //
            // m_CustomCoordinate
            //
            this.m_CustomCoordinate.Distance1MinimumValueState = UpDownMinimumValueState.NegativeNotAllowed;
            this.m_CustomCoordinate.Distance2MinimumValueState = UpDownMinimumValueState.NegativeNotAllowed;
            this.m_CustomCoordinate.Distance3MinimumValueState = UpDownMinimumValueState.NegativeNotAllowed;
            this.m_CustomCoordinate.Distance4MinimumValueState = UpDownMinimumValueState.NegativeNotAllowed;
            this.m_CustomCoordinate.EnableDistance1 = true;
            this.m_CustomCoordinate.EnableDistance2 = true;
            this.m_CustomCoordinate.EnableDistance3 = true;
            this.m_CustomCoordinate.EnableDistance4 = true;
            this.m_CustomCoordinate.ExpandedForm = true;
            resources.ApplyResources(this.m_CustomCoordinate, "m_CustomCoordinate");
            this.m_CustomCoordinate.Name = "m_CustomCoordinate";
            this.m_CustomCoordinate.XResolution = 0D;
            //
            // buttonOk
            //
            resources.ApplyResources(this.buttonOk, "buttonOk");
            this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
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
            // checkDoInvertCheck
            //
            resources.ApplyResources(this.checkDoInvertCheck, "checkDoInvertCheck");
            this.checkDoInvertCheck.Name = "checkDoInvertCheck";
            this.checkDoInvertCheck.UseVisualStyleBackColor = true;
            this.checkDoInvertCheck.CheckedChanged += new System.EventHandler(this.checkDoInvertCheck_CheckedChanged);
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
            this.previewGroupBox.Controls.Add(this.m_PreviewBorderRemoval);
            this.previewGroupBox.Name = "previewGroupBox";
            this.previewGroupBox.TabStop = false;
            //
            // m_PreviewBorderRemoval
            //
            resources.ApplyResources(this.m_PreviewBorderRemoval, "m_PreviewBorderRemoval");
            this.m_PreviewBorderRemoval.ApplyFilterChanging = true;
            this.m_PreviewBorderRemoval.BackColor = System.Drawing.SystemColors.Control;
            this.m_PreviewBorderRemoval.Image = null;
            this.m_PreviewBorderRemoval.Name = "m_PreviewBorderRemoval";
            this.m_PreviewBorderRemoval.RegionSupport = false;
            //
            // groupBox2
            //
            this.groupBox2.Controls.Add(this.groupBox1);
            this.groupBox2.Controls.Add(this.checkDoInvertCheck);
            this.groupBox2.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            //
            // BorderRemovalForm
            //
            this.AcceptButton = this.buttonOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CausesValidation = false;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.previewPanel);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.KeyPreview = true;
            this.MinimizeBox = false;
            this.Name = "BorderRemovalForm";
            this.ShowInTaskbar = false;
            this.Shown += new System.EventHandler(this.BorderRemovalForm_Shown);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.BorderRemovalForm_KeyDown);
            this.groupBox1.ResumeLayout(false);
            this.previewPanel.ResumeLayout(false);
            this.previewGroupBox.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
