/*
 * Edits a ColorAdjustments filter through the dialog's controls and a live preview. A cloned
 * filter is held in m_Filter. GetStateFromFilter copies its settings into the radio buttons, check
 * box, channel list and curves control, and SetStateToFilter writes them back. ApplySettings then
 * pushes the filter to the preview control. m_RestoreState is raised while the form sets its own
 * controls, so the events those changes raise do not write half-updated values back. m_CurrentType
 * picks which of the four polynomials (RGB, R, G, B) the curves control shows and edits. Preview
 * and curve handlers are attached on Shown and detached by OK or Cancel, and any other way of
 * closing goes through the Cancel path.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZaldeRix.PixIp.Dialogs
{
    [PixIpPropertyFrame("ColorAdjustments")]
    public partial class ColorAdjustmentsForm : Form, IPixIpFilterForm
    {
        public ColorAdjustmentsForm()
        {
            InitializeComponent();

            // The preset and channel handlers compare combo text against these same resource
            // strings, so the lists and those comparisons must change together; both boxes are
            // Sorted, so the on-screen order may differ from the order here.
            m_PresetsBox.Items.AddRange(new[]{Properties.Resources.SamePreset,
                                              Properties.Resources.InvertPreset,
                                              Properties.Resources.LightenPreset,
                                              Properties.Resources.DarkenPreset,
                                              Properties.Resources.ContrastPreset});
            m_ChannelBox.Items.AddRange(new[]{Properties.Resources.RGBMode,
                                              Properties.Resources.RMode,
                                              Properties.Resources.GMode,
                                              Properties.Resources.BMode});
            // RGB is only the starting channel; Shown may switch to the first single channel whose
            // curve is not the identity.
            m_CurrentType = ChannelType.Rgb;
        }

        /// <summary>
        /// Set once the OK or Cancel logic has run, so FormClosing does not run the Cancel path a
        /// second time.
        /// </summary>
        private bool m_OkCancelClicked;
        /// <summary>
        /// Selects which polynomial the curves control shows and which one SetStateToFilter
        /// overwrites.
        /// </summary>
        private ChannelType m_CurrentType;
        private ColorAdjustments m_Filter;
        /// <summary>
        /// Mirrors the Automatic radio button and is copied into Filter.AutoMode.
        /// </summary>
        private bool m_AutoMode = true;
        /// <summary>
        /// Starts true so that control events raised before the first GetStateFromFilter call do
        /// not write to the filter; GetStateFromFilter clears it when it finishes.
        /// </summary>
        private bool m_RestoreState = true;
        /// <summary>
        /// Starts true to match the visible preview box; the Expanded setter acts only when the
        /// value actually changes.
        /// </summary>
        private bool m_Expanded = true;

        #region Public methods

        /// <summary>
        /// Access to the filter.
        /// </summary>
        public PixIpFilter FilterObject
        {
            get
            {
                return m_Filter;
            }
            set
            {
                // Storing a clone means dialog edits do not touch the caller's object until it
                // reads FilterObject back; a filter of another type makes the as-cast yield null,
                // and the setter then throws.
                m_Filter = value.Clone() as ColorAdjustments;
                if (m_Filter == null)
                    throw new PixCore.PixException(Properties.Resources.IncorrectFilterTypeException);
            }
        }

        /// <summary>
        /// Current image.
        /// </summary>
        public PixImage Image
        {
            get
            {
                return m_PreviewColorAdjustments.Image;
            }
            set
            {
                // A null image is ignored and the preview keeps its current image; any other image
                // is cloned before the preview gets it.
                if (value != null)
                    m_PreviewColorAdjustments.Image = value.Clone();
            }
        }

        /// <summary>
        /// Path to the current image.
        /// Allows to load it directly in the control.
        /// </summary>
        public string ImagePath
        {
            set
            {
                m_PreviewColorAdjustments.ImagePath = value;
            }
        }

        public bool Expanded
        {
            set
            {
                if (m_Expanded != value)
                {
                    m_Expanded = value;
                    m_PreviewBox.Visible = value;
                    
                    // The minimum width grows or shrinks by the preview box's minimum width. For
                    // example, 600 with a 275-wide preview becomes 325 when collapsing and returns
                    // to 600 when expanding, and the form width snaps to the new minimum.
                    MinimumSize = new System.Drawing.Size(MinimumSize.Width + (value ? 1 : -1) * m_PreviewBox.MinimumSize.Width, MinimumSize.Height);
                    Size = new System.Drawing.Size(MinimumSize.Width, Size.Height);

                    // An empty Size removes the size limit when expanded; when collapsed, the
                    // maximum is pinned to the current width and height, so the form cannot be
                    // resized.
                    if (value)
                        MaximumSize = new System.Drawing.Size();
                    else
                        MaximumSize = new System.Drawing.Size(MinimumSize.Width, Size.Height);

                    ApplySettings();
                }
            }

            get
            {
                return m_Expanded;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Incapsulates work with the attribute.
        /// </summary>
        private ColorAdjustments Filter
        {
            // Creates a default filter on first use, so the methods here can read Filter without
            // null checks, while FilterObject returns the raw field, which may be null.
            get
            {
                if (m_Filter == null)
                    m_Filter = new ColorAdjustments();
                return m_Filter;
            }
        }

        /// <summary>
        /// Performs last changes to state variables on form and applies changeg.
        /// </summary>
        private void ApplySettings()
        {
            // Does nothing until a filter exists; otherwise the preview receives the same object
            // the form keeps editing.
            if (FilterObject != null)
                m_PreviewColorAdjustments.SetFilter(FilterObject);
        }

        /// <summary>
        /// Update form/dialog state from the filter attribute.
        /// </summary>
        private void GetStateFromFilter()
        {
            // Setting Checked, SelectedItem and the curve below raises CheckedChanged,
            // SelectedIndexChanged and curve events; the flag makes those handlers skip writing
            // back to the filter.
            m_RestoreState = true;

            m_AutoMode = Filter.AutoMode;
            m_AutomaticRadioButton.Checked = m_AutoMode;
            m_ManualRadioButton.Checked = !m_AutoMode;
            if (m_AutoMode)
                m_AutoPanel.BringToFront();
            else
                m_ManualPanel.BringToFront();

            // update advanced options
            m_AdvancedOptionsBox.Checked = (Filter.ApplyMode == AlgorithmApplyMode.Luminosity) &&
                (Filter.LinearMode == LinearAlgorithmMode.Percentiles) ? false : true;
            // The advanced box is unchecked only for the Luminosity plus Percentiles pair, which
            // is the pair that unchecking it forces; each radio pair then mirrors one of the
            // filter's three enum values.
            m_LinearRadioButton.Checked = Filter.Algorithm == AdjustmentAlgorithm.Linear;
            m_NonLinearRadioButton.Checked = Filter.Algorithm == AdjustmentAlgorithm.NonLinear;
            m_ByChannelRadioButton.Checked = Filter.ApplyMode == AlgorithmApplyMode.Channel;
            m_ByLuminosityRadioButton.Checked = Filter.ApplyMode == AlgorithmApplyMode.Luminosity;
            m_CutoffFractionRadioButton.Checked = Filter.LinearMode == LinearAlgorithmMode.CutoffFraction;
            m_PercentilesRadioButton.Checked = Filter.LinearMode == LinearAlgorithmMode.Percentiles;

            // update curves control
            Polynomial polynom = Filter.PolynomialRgb;
            // The RGB curve assigned above is the fallback if m_CurrentType matches no case.
            switch (m_CurrentType)
            {
                case ChannelType.Rgb:
                    polynom = Filter.PolynomialRgb;
                    break;
                case ChannelType.R:
                    polynom = Filter.PolynomialR;
                    break;
                case ChannelType.G:
                    polynom = Filter.PolynomialG;
                    break;
                case ChannelType.B:
                    polynom = Filter.PolynomialB;
                    break;
            }

            // The curves control gets a LagranzhPolynomial built from a copied coefficient list,
            // and the preset text is cleared because the loaded curve need not match any preset.
            m_CurvesControl.Polynomial = LagranzhPolynomial.FromCoefficients(new List<double>(polynom.Coefficients));
            UpdateChannelType();
            m_PresetsBox.Text = String.Empty;

            m_RestoreState = false;
        }

        /// <summary>
        /// Only the polynomial of the current channel is overwritten; the other three keep their
        /// stored coefficients.
        /// </summary>
        private void SetStateToFilter()
        {
            Filter.AutoMode = m_AutoMode;
            Filter.Algorithm = m_LinearRadioButton.Checked ? AdjustmentAlgorithm.Linear : AdjustmentAlgorithm.NonLinear;
            Filter.ApplyMode = m_ByChannelRadioButton.Checked ? AlgorithmApplyMode.Channel : AlgorithmApplyMode.Luminosity;
            Filter.LinearMode = m_CutoffFractionRadioButton.Checked ? LinearAlgorithmMode.CutoffFraction : LinearAlgorithmMode.Percentiles;

            if (m_CurrentType == ChannelType.Rgb)
                Filter.PolynomialRgb = new Polynomial(m_CurvesControl.Polynomial.GetCoefficients());
            else if (m_CurrentType == ChannelType.R)
                Filter.PolynomialR = new Polynomial(m_CurvesControl.Polynomial.GetCoefficients());
            else if (m_CurrentType == ChannelType.G)
                Filter.PolynomialG = new Polynomial(m_CurvesControl.Polynomial.GetCoefficients());
            else if (m_CurrentType == ChannelType.B)
                Filter.PolynomialB = new Polynomial(m_CurvesControl.Polynomial.GetCoefficients());
        }

        /// <summary>
        /// Called when filter state is changed outside the dialog: was applied to the image, or original image was restored.
        /// </summary>
        /// <param name="sender">Child component.</param>
        /// <param name="e">Event parameters.</param>
        private void FilterStateChanged(object sender, FilterChangedEventArgs e)
        {
            // Assigning through FilterObject clones the event's filter and checks its type before
            // the controls are refreshed from it.
            FilterObject = e.Filter;
            GetStateFromFilter();
        }

        /// <summary>
        /// Selecting the item raises SelectedIndexChanged; its handler returns at once because the
        /// only caller runs under m_RestoreState.
        /// </summary>
        private void UpdateChannelType()
        {
            switch (m_CurrentType)
            {
                case ChannelType.Rgb:
                    m_ChannelBox.SelectedItem = Properties.Resources.RGBMode;
                    break;
                case ChannelType.R:
                    m_ChannelBox.SelectedItem = Properties.Resources.RMode;
                    break;
                case ChannelType.G:
                    m_ChannelBox.SelectedItem = Properties.Resources.GMode;
                    break;
                case ChannelType.B:
                    m_ChannelBox.SelectedItem = Properties.Resources.BMode;
                    break;
            }
        }
        #endregion


        #region User event handlers

        /// <summary>
        /// Called when value is changed on the controls.
        /// </summary>
        private void FilterSettingsChanged(object sender, EventArgs e)
        {
            // Skipped while the form restores its own controls. Otherwise the controls are written
            // to the filter, the preview is updated, and the preset box is blanked.
            if (!m_RestoreState)
            {
                SetStateToFilter();
                ApplySettings();

                m_PresetsBox.Text = String.Empty;	// now this is the custom mode
            }
        }

        private void RadioButtonModeChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires for both buttons of a pair on each switch, so acting only on
            // the newly checked button writes the settings once.
            if (((RadioButton)sender).Checked != false)
                FilterSettingsChanged(sender, e);
        }

        private void LinearNonLinearRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            // The linear-mode choices only apply when the linear algorithm and advanced options
            // are both on.
            m_LinearModeGroupBox.Enabled = m_LinearRadioButton.Checked && m_AdvancedOptionsBox.Checked;
            RadioButtonModeChanged(sender, e);
        }

        private void ColorAdjustmentsFormShown(object sender, EventArgs e)
        {
            // When the RGB curve is the identity, the dialog opens on R, then G, then B, whichever
            // curve is first not the identity; if all four are the identity, it keeps the current
            // channel.
            if (Filter.PolynomialRgb.IsUnity())
            {
                if (!Filter.PolynomialR.IsUnity())
                {
                    m_CurrentType = ChannelType.R;
                }
                else if (!Filter.PolynomialG.IsUnity())
                {
                    m_CurrentType = ChannelType.G;
                }
                else if (!Filter.PolynomialB.IsUnity())
                {
                    m_CurrentType = ChannelType.B;
                }
            }
            
            // fill up preview control
            m_PreviewColorAdjustments.Text = Text;
            // The handlers are attached here rather than in the constructor, and OK or Cancel
            // detaches them again.
            m_PreviewColorAdjustments.FilterChanged += new EventHandler<FilterChangedEventArgs>(FilterStateChanged);
            m_CurvesControl.OnPolynomialChanged += new EventHandler<PolynomialChangedEventArgs>(FilterSettingsChanged);

            // The controls are loaded from the filter before the first preview update, so both
            // show the same state.
            GetStateFromFilter();
            ApplySettings();
        }

        /// <summary>
        /// Called when the user opened the dalog and has clicked OK.
        /// </summary>
        private void ButtonOkClick(object sender, EventArgs e)
        {
            // Marks the dialog as answered so FormClosing does not also run the Cancel path.
            m_OkCancelClicked = true;

            // save current state to the filter
            SetStateToFilter();
            m_PreviewColorAdjustments.FilterChanged -= new EventHandler<FilterChangedEventArgs>(FilterStateChanged);
            m_CurvesControl.OnPolynomialChanged -= new EventHandler<PolynomialChangedEventArgs>(FilterSettingsChanged);

            // The result is Cancel only when the form is expanded and the preview reports no
            // change; a collapsed form always returns OK.
            DialogResult = !m_PreviewColorAdjustments.FilterStateChanged && Expanded ? DialogResult.Cancel : DialogResult.OK;
        }

        /// <summary>
        /// Called when the user clicked Cancel button.
        /// </summary>
        private void ButtonCancelClick(object sender, EventArgs e)
        {
            m_OkCancelClicked = true;
            // Detaching first means any FilterChanged the preview raises afterwards no longer
            // reloads this form.
            m_PreviewColorAdjustments.FilterChanged -= new EventHandler<FilterChangedEventArgs>(FilterStateChanged);
            m_CurvesControl.OnPolynomialChanged -= new EventHandler<PolynomialChangedEventArgs>(FilterSettingsChanged);

            // painting the original image from PreviewControl
            if (m_PreviewColorAdjustments.FilterStateChanged)
                PixIpFilterManager.FilterChanged(null, FilterState.UndoChanges);

            // cancel the dialog
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        /// <summary>
        /// The form's Escape key handler and the X button both reach this point; the flag prevents
        /// a second run of the cancel logic after OK or Cancel.
        /// </summary>
        private void ColorAdjustmentsFormFormClosing(object sender, FormClosingEventArgs e)
        {
            // in the case of aborting dialog by keyboard or clicking X button
            if (!m_OkCancelClicked)
                ButtonCancelClick(sender, e);
        }

        private void PresetsBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            // Text that matches no preset, such as the blank set elsewhere, leaves the filter
            // unchanged but the preview is still refreshed.
            if (m_PresetsBox.Text == Properties.Resources.SamePreset)
                Filter.SetPreset(PolynomialPreset.Same, m_CurrentType);
            else if (m_PresetsBox.Text == Properties.Resources.InvertPreset)
                Filter.SetPreset(PolynomialPreset.Invert, m_CurrentType);
            else if (m_PresetsBox.Text == Properties.Resources.LightenPreset)
                Filter.SetPreset(PolynomialPreset.Lighten, m_CurrentType);
            else if (m_PresetsBox.Text == Properties.Resources.DarkenPreset)
                Filter.SetPreset(PolynomialPreset.Darken, m_CurrentType);
            else if (m_PresetsBox.Text == Properties.Resources.ContrastPreset)
                Filter.SetPreset(PolynomialPreset.Contrast, m_CurrentType);

            ApplySettings();
            // Reloading after the preset puts the preset curve into the curves control and blanks
            // the preset box again.
            GetStateFromFilter();
        }

        private void ChannelBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_RestoreState)  // don't process selection changing, when restoring state
                return;

            // Curve edits were already written on each change, so a channel switch only loads the
            // new channel's polynomial. For example, choosing R while PolynomialR is the identity
            // first applies the Same preset to R.
            if (m_ChannelBox.Text == Properties.Resources.RGBMode)
            {
                m_CurrentType = ChannelType.Rgb;
                // Choosing RGB resets the RGB curve to the Same preset only while it is the identity.
                if (Filter.PolynomialRgb.IsUnity())
                    Filter.SetPreset(PolynomialPreset.Same, m_CurrentType);
            }
            else if (m_ChannelBox.Text == Properties.Resources.RMode)
            {
                m_CurrentType = ChannelType.R;
                if (Filter.PolynomialR.IsUnity())
                    Filter.SetPreset(PolynomialPreset.Same, m_CurrentType);
            }
            else if (m_ChannelBox.Text == Properties.Resources.GMode)
            {
                m_CurrentType = ChannelType.G;
                if (Filter.PolynomialG.IsUnity())
                    Filter.SetPreset(PolynomialPreset.Same, m_CurrentType);
            }
            else if (m_ChannelBox.Text == Properties.Resources.BMode)
            {
                m_CurrentType = ChannelType.B;
                if (Filter.PolynomialB.IsUnity())
                    Filter.SetPreset(PolynomialPreset.Same, m_CurrentType);
            }

            m_PresetsBox.Text = String.Empty;
            ApplySettings();
            GetStateFromFilter();
        }

        private void AdvancedOptionsBoxCheckedChanged(object sender, EventArgs e)
        {
            // The linear-mode group follows the same rule as in
            // LinearNonLinearRadioButtonCheckedChanged, so the two handlers must stay in step.
            m_AdvancedOptionsGroupBox.Enabled = m_AdvancedOptionsBox.Checked;
            m_LinearModeGroupBox.Enabled = m_LinearRadioButton.Checked && m_AdvancedOptionsBox.Checked;

            if (!m_AdvancedOptionsBox.Checked)
            {
                // Unchecking forces Percentiles and Luminosity. GetStateFromFilter reads that pair
                // back as unchecked, so the box stays off after the reload.
                Filter.LinearMode = LinearAlgorithmMode.Percentiles;
                Filter.ApplyMode = AlgorithmApplyMode.Luminosity;
                GetStateFromFilter();
            }
        }

        private void AutomaticManualRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            // As with the mode buttons, only the newly checked button acts; the matching panel is
            // brought to the front and the new mode is written through FilterSettingsChanged.
            if (((RadioButton) sender).Checked != false)
            {
                m_AutoMode = m_AutomaticRadioButton.Checked;
                if (m_AutoMode)
                    m_AutoPanel.BringToFront();
                else
                    m_ManualPanel.BringToFront();
                FilterSettingsChanged(sender, e);
            }
        }

        private void ColorAdjustmentsFormKeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is set on the form, so Escape reaches this handler before the focused
            // control and takes the same path as the Cancel button.
            if (e.KeyCode == Keys.Escape)
                ButtonCancelClick(this, new EventArgs());
        }

        #endregion
    }
}
