/*
 * Edits a private clone of a ColorAutoDetection filter through trackbars, radio buttons and a
 * check box, with a live preview. When the form is shown, it subscribes to the preview's
 * FilterChanged event, loads the controls from the filter and sends the filter to the preview.
 * Every later control change goes through FilterSettingsChanged, which copies all controls back
 * into the filter and reapplies it to the preview. The m_RestoreState flag keeps control events
 * raised while loading from writing half-loaded values back. OK and Cancel unsubscribe from the
 * preview before setting DialogResult.
 */
using System;
using System.Windows.Forms;
using System.Globalization;

using ZaldeRix.PixCore;
using ZaldeRix.PixImaging;
using ZaldeRix.PixIp.Dialogs.Properties;

namespace ZaldeRix.PixIp.Dialogs
{
    /// <summary>
    /// Form for editing ColorAutoDetection filter parameters.
    /// </summary>
    [PixIpPropertyFrameAttribute("ColorAutoDetection")]
    public partial class ColorAutoDetectionForm : Form, IPixIpFilterForm
    {
        /// <summary>
        /// Holds the clone being edited; it stays null until FilterObject is set or the Filter
        /// property creates a default.
        /// </summary>
        private ColorAutoDetection m_Filter = null;
        /// <summary>
        /// Starts true so that control events fired before the form is shown do not write into the
        /// filter; GetStateFromFilter clears it at its end.
        /// </summary>
        private bool m_RestoreState = true;
        /// <summary>
        /// The Expanded setter only acts on a change, so setting Expanded to true while this is
        /// still true does nothing.
        /// </summary>
        private bool m_Expanded = true;

        /// <summary>
        /// Create new ColorAutoDetectionForm.
        /// </summary>
        public ColorAutoDetectionForm()
        {
            InitializeComponent();
        }

        #region IPixIpFilterForm members
        /// <summary>
        /// Get set filter object using this dialog form.
        /// </summary>
        public PixIpFilter FilterObject
        {
            get
            {
                return m_Filter;
            }
            set
            {
                // Cloning keeps dialog edits off the caller's filter; the as cast yields null for
                // any other filter type, which raises the exception below.
                m_Filter = value.Clone() as ColorAutoDetection;
                if (m_Filter == null)
                {
                    throw new PixException(Resources.IncorrectFilterTypeException);
                }
            }
        }

        /// <summary>
        /// Draw preview control or do not.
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

                    previewPanel.Visible = value;
                    // The form's minimum width grows or shrinks by the preview panel's minimum
                    // width (271). For example, 600 becomes 329 on collapse and returns to 600 on
                    // expand.
                    MinimumSize = new System.Drawing.Size(MinimumSize.Width + ((value) ? 1 : -1) * previewPanel.MinimumSize.Width, MinimumSize.Height);
                    Size = new System.Drawing.Size(MinimumSize.Width, Size.Height);
                    if (value)
                    {
                        // A zero size lifts the maximum, so the expanded form can be resized
                        // freely.
                        MaximumSize = new System.Drawing.Size(0, 0);
                    }
                    else
                    {
                        // When collapsed, the width is fixed at the minimum and the height can
                        // grow no further than its current value.
                        MaximumSize = new System.Drawing.Size(MinimumSize.Width, Size.Height);
                    }
                    // Resends the filter so the preview matches it once it is visible again.
                    ApplySettings();
                }
            }
        }

        /// <summary>
        /// Get or set preview image. It is assumed, that
        /// filter form must not change actual image.
        /// All changes are local to preview control.
        /// Please use property carefully, because image is
        /// getting copied in this procedure pixel by pixel.
        /// </summary>
        public PixImage Image
        {
            get
            {
                return m_PreviewColorAutoDetection.Image;
            }
            set
            {
                if (value != null)
                {
                    // The clone keeps preview edits off the caller's image; a null value leaves
                    // the current preview image in place.
                    m_PreviewColorAutoDetection.Image = value.Clone();
                }
            }
        }

        /// <summary>
        /// Set path of currently using image.
        /// Path <code>String.Empty</code> means,
        /// that image now is in clipboard.
        /// </summary>
        public string ImagePath
        {
            set
            {
                m_PreviewColorAutoDetection.ImagePath = value;
            }
        }
        #endregion

        #region Control properties
        private ColorAutoDetection Filter
        {
            get
            {
                // Created lazily so that handlers and GetStateFromFilter always have a filter to
                // read and write.
                if (m_Filter == null)
                {
                    m_Filter = new ColorAutoDetection();
                }
                return m_Filter;
            }
        }
        #endregion

        #region State to filter converters
        // Restore state from filter.
        //
        private void GetStateFromFilter()
        {
            m_RestoreState = true;
            trackThreshold.Value = Filter.Threshold;
            // Each radio is set from its own comparison, so a DetectType other than these two
            // leaves both unchecked.
            radioAmount.Checked = (Filter.DetectType == ColorAutoDetection.DetectTypes.Amount);
            radioRatio.Checked = (Filter.DetectType == ColorAutoDetection.DetectTypes.Ratio);
            checkIgnorePaperColor.Checked = Filter.IgnorePaperColor;
            trackBrightness.Value = Filter.Brightness;
            trackContrast.Value = Filter.Contrast;
            m_SimpleRadio.Checked = (Filter.Algorithm == ThresholdAlgorithm.Simple);
            m_AdvancedRadio.Checked = (Filter.Algorithm == ThresholdAlgorithm.SauvolaMethod);
            radioFast.Checked = (Filter.Mode == ThresholdMode.Fast);
            radioGood.Checked = (Filter.Mode == ThresholdMode.Quality);
            m_RestoreState = false;
        }

        // Restore filter from form.
        //
        private bool SetStateToFilter()
        {
            // The trackbars run from 0 to 100, as set in the designer.
            Filter.Threshold = trackThreshold.Value;
            if (radioAmount.Checked)
            {
                Filter.DetectType = ColorAutoDetection.DetectTypes.Amount;
            }
            else if (radioRatio.Checked)
            {
                Filter.DetectType = ColorAutoDetection.DetectTypes.Ratio;
            }
            Filter.IgnorePaperColor = checkIgnorePaperColor.Checked;
            Filter.Brightness = trackBrightness.Value;
            Filter.Contrast = trackContrast.Value;
            // Unlike DetectType and Mode, which keep their old value when neither radio is
            // checked, the algorithm falls back to SauvolaMethod whenever Simple is not checked.
            Filter.Algorithm = m_SimpleRadio.Checked ? ThresholdAlgorithm.Simple : ThresholdAlgorithm.SauvolaMethod;
            if (radioFast.Checked)
            {
                Filter.Mode = ThresholdMode.Fast;
            }
            else if (radioGood.Checked)
            {
                Filter.Mode = ThresholdMode.Quality;
            }
            // Always returns true, so buttonOK_Click always goes on to set DialogResult.
            return true;
        }
        #endregion

        #region Event processing
        private void FilterStateChanged(object sender, FilterChangedEventArgs e)
        {
            // A filter reported by the preview replaces the local one through the FilterObject
            // setter, so it is cloned and type-checked before the controls are reloaded under the
            // m_RestoreState guard.
            FilterObject = e.Filter;
            GetStateFromFilter();
        }

        // Apply filter settings in preview control.
        //
        private void ApplySettings()
        {
            // FilterObject reads m_Filter directly, so the preview is skipped while no filter has
            // been set or created.
            if (FilterObject != null)
            {
                m_PreviewColorAutoDetection.SetFilter(FilterObject);
            }
        }

        // Settings changed - redraw preview control.
        //
        private void FilterSettingsChanged(object sender, EventArgs e)
        {             
            if (!m_RestoreState)
            {
                SetStateToFilter();
                ApplySettings();
            }
        }

        // User press OK.
        //
        private void buttonOK_Click(object sender, EventArgs e)
        {
            if (SetStateToFilter())
            {
                m_PreviewColorAutoDetection.FilterChanged -= new EventHandler<FilterChangedEventArgs>(FilterStateChanged);
                // With the preview shown and no change reported by it, OK returns Cancel; when
                // collapsed, OK always returns OK.
                DialogResult = (!m_PreviewColorAutoDetection.FilterStateChanged && Expanded) ? DialogResult.Cancel : DialogResult.OK;
            }
        }

        // Show actual trackbar value.
        //
        private void trackThreshold_ValueChanged(object sender, EventArgs e)
        {
            // Only updates the label; the filter is changed on mouse-capture change or key-up.
            labelThresholdValue.Text = trackThreshold.Value.ToString(CultureInfo.CurrentCulture);
        }

        private void trackBrightness_ValueChanged(object sender, EventArgs e)
        {
            labelBrightnessValue.Text = trackBrightness.Value.ToString(CultureInfo.CurrentCulture);
        }

        private void trackContrast_ValueChanged(object sender, EventArgs e)
        {
            labelContrastValue.Text = trackContrast.Value.ToString(CultureInfo.CurrentCulture);
        }

        // User pressed ESC.
        //
        private void ColorAutoDetectionForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // Escape runs the same unsubscribe and undo steps as the Cancel button; the
                // designer's KeyPreview lets the form see the key before the focused control does.
                buttonCancel_Click(this, new EventArgs());
            }
        }

        // On show.
        //
        private void ColorAutoDetectionForm_Shown(object sender, EventArgs e)
        {
            // The subscription is made before loading state, and GetStateFromFilter ends with
            // m_RestoreState false, so only later user changes write into the filter.
            m_PreviewColorAutoDetection.Text = Text;
            m_PreviewColorAutoDetection.FilterChanged += new EventHandler<FilterChangedEventArgs>(FilterStateChanged);
            GetStateFromFilter();
            ApplySettings();
        }

        // User press Cancel.
        //
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Unsubscribing first stops later preview events from reloading the controls while the
            // form closes.
            m_PreviewColorAutoDetection.FilterChanged -= new EventHandler<FilterChangedEventArgs>(FilterStateChanged);
            if (m_PreviewColorAutoDetection.FilterStateChanged)
            {
                // Changes the preview reported are rolled back through the filter manager.
                PixIpFilterManager.FilterChanged(null, FilterState.UndoChanges);
            }
            DialogResult = DialogResult.Cancel;
        }

        // State of quality radio button changed.
        //
        private void RadioButtonQualityStateChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires on both the radio being unchecked and the one being checked;
            // acting only on the checked one updates the filter once per switch.
            if (((RadioButton)sender).Checked)
            {
                FilterSettingsChanged(sender, e);
            }
        }

        // State of detect type radio button changed.
        //
        private void RadioButtonDetectTypeStateChanged(object sender, EventArgs e)
        {
            if (((RadioButton)sender).Checked)
            {
                FilterSettingsChanged(sender, e);
            }
        }

        // Track value changed.
        //
        private void track_KeyUp(object sender, KeyEventArgs e)
        {
            // Mouse drags are handled by MouseCaptureChanged; here, keys that did not move any
            // slider, such as an arrow at the end of the range, are skipped by comparing against
            // the filter.
            if (Filter.Threshold != trackThreshold.Value || // to prevent filter changed firing on arrow keys
                Filter.Brightness != trackBrightness.Value ||
                Filter.Contrast != trackContrast.Value)
            {
                FilterSettingsChanged(sender, e);
            }
        }

        // Algorithm changed.
        //
        private void SimpleAdvancedCheckedChanged(object sender, EventArgs e)
        {
            if (((RadioButton)sender).Checked)
            {
                // Mode choices apply only to the Sauvola algorithm. This runs even while state is
                // being restored, so loading the filter also sets the group's enabled state.
                groupMode.Enabled = m_AdvancedRadio.Checked;
                FilterSettingsChanged(sender, e);
            }
        }
        #endregion
    }
}
