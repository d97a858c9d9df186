using System;
using System.Windows.Forms;
using ZaldeRix.PixCore;
using ZaldeRix.PixIp.Dialogs.Properties;

namespace ZaldeRix.PixIp.Dialogs
{
    /// <summary>
    /// Dialog window to set properties of BackGroundDropout filter
    /// </summary>
	[PixIpPropertyFrame("BackgroundDropout")]
    public partial class BackgroundDropoutForm : Form, IPixIpFilterForm
    {
		#region Public methods and properties

		/// <summary>
		/// Default constructor
		/// </summary>
        public BackgroundDropoutForm()
        {
            InitializeComponent();
        }
        
		#region IPixIpFilterForm Members

		/// <summary>
		/// IPixIpFilter implementation to acquire and define associated function
		/// </summary>
		public PixIpFilter FilterObject
        {
			get
			{
                return m_Filter;
			}

			set
			{
                // The dialog edits a clone, so the caller's filter is untouched until it reads
                // FilterObject back; a clone of any other filter type yields null and is rejected.
                m_Filter = value.Clone() as BackgroundDropout;
                if(m_Filter == null)
                {
                    throw new PixException(Resources.IncorrectFilterTypeException);
                }
			}
        }

		/// <summary>
		/// Adjust window width depending on expaned state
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

					// The preview panel's minimum width is added on expand and removed on
					// collapse. For example, a 300 minimum becomes 561 with the 261-wide panel.
					// The guard above keeps repeated sets from drifting.
					this.MinimumSize = new System.Drawing.Size(
						this.MinimumSize.Width + (value ? 1 : -1) * previewPanel.MinimumSize.Width,
						this.MinimumSize.Height);

					this.Size = new System.Drawing.Size(this.MinimumSize.Width, this.Size.Height);

					if (value)
					{
						// A zero MaximumSize removes the limit; collapsed, the width is pinned to
						// the minimum.
						this.MaximumSize = new System.Drawing.Size( 0, 0);
					}
					else
					{
						this.MaximumSize = new System.Drawing.Size(this.MinimumSize.Width, this.Size.Height);
					}

					ApplySettings();
				}
			}
		}

		/// <summary>
		/// Preview image
		/// </summary>
		public ZaldeRix.PixImage Image
		{
			get
			{
				return m_PreviewBackgroundDropout.Image;
			}
			set
			{
				if (value != null)
				{
                    // The preview works on a copy; null keeps the current image.
                    m_PreviewBackgroundDropout.Image = (PixImage)value.Clone();
				}
			}
		}

		/// <summary>
		/// Path to image on disk
		/// </summary>
		public string ImagePath
		{
			set
			{
				m_PreviewBackgroundDropout.ImagePath = value;
			}
		}

		#endregion

		#endregion

        #region Private properties

        /// <summary>
        /// Background dropout filter associated to the form
        /// </summary>
        private BackgroundDropout Filter
        {
            get
            {
                if (m_Filter == null)
                {
                    // A default filter lets the controls work even if FilterObject was never
                    // assigned.
                    m_Filter = new BackgroundDropout();
                }
                return m_Filter;
            }
        }

        /// <summary>
        /// Color change dialog from the form window
        /// </summary>
        private ColorDialog ColorChangeDialog
        {
            get
            {
                if (m_ColorChangeDialog == null)
                {
                    m_ColorChangeDialog = new ColorDialog();
                }
                return m_ColorChangeDialog;
            }
        }

		#endregion

		#region Private methods

        /// <summary>
        /// Refresh controls to reflect state of a filter
        /// </summary>
        private void GetStateFromFilter()
        {
            // The flag stays set while controls are loaded, so their change events do not write a
            // half-updated state back to the filter; its field starts true, so events raised
            // during InitializeComponent are ignored until the form is shown.
            m_RestoreState = true;
            pictureColor.BackColor = Filter.NewBackgroundColor;
            radioReplace.Checked = (Filter.ConversionMode == BackgroundDropout.BackgroundDropoutConversionMode.Replace);
            radioSmooth.Checked = (Filter.ConversionMode == BackgroundDropout.BackgroundDropoutConversionMode.Smooth);
            // The track bar accepts only -20 to 20; a Sensitivity outside that range throws here.
            trackSensetivity.Value = Filter.Sensitivity;
            labelSensCurr.Text = Filter.Sensitivity.ToString(System.Globalization.CultureInfo.CurrentCulture);
            m_RestoreState = false;
        }

        /// <summary>
        /// Apply filter settings to filter
        /// </summary>
        /// <returns>True if settings has applied to filter successfully</returns>
        private bool SetStateToFilter()
        {
            Filter.NewBackgroundColor = pictureColor.BackColor;
            Filter.Sensitivity = trackSensetivity.Value;
            if (radioReplace.Checked)
            {
                Filter.ConversionMode = BackgroundDropout.BackgroundDropoutConversionMode.Replace;
            }
            else
            {
                Filter.ConversionMode = BackgroundDropout.BackgroundDropoutConversionMode.Smooth;
            }
            return true;
        }

		/// <summary>
		/// Set filter function to use in the preview
		/// </summary>
		private void ApplySettings()
		{
			// FilterObject, unlike Filter, does not create a default, so nothing is previewed
			// before a filter exists.
			if (this.FilterObject != null)
			{
                m_PreviewBackgroundDropout.SetFilter(this.FilterObject);
			}
		}

		#endregion

		#region Event handlers
        
        /// <summary>
        /// Event handler for the filter change event of the preview
        /// </summary>
        /// <param name="sender">event sender object</param>
        /// <param name="e">event parameters</param>
        private void FilterStateChanged(object sender, FilterChangedEventArgs e)
        {
            // The preview sent its own filter state, so take a clone of it and reload the controls
            // from it.
            this.FilterObject = e.Filter;
            GetStateFromFilter();
        }

		/// <summary>
		/// Handler to catch filter setting changing event and apply current setting to the filter form
		/// </summary>
		/// <param name="sender">event sender object</param>
		/// <param name="e">event parameters</param>
		private void FilterSettingsChanged(object sender, EventArgs e)
		{
			if ( ! m_RestoreState)
			{
				SetStateToFilter();
				ApplySettings();
			}
		}

		/// <summary>
		/// Catch convertion mode change and apply new mode to the filter
		/// </summary>
		/// <param name="sender">event sender</param>
		/// <param name="e">event parameters</param>
		private void RadioConvertionModeChanged(object sender, EventArgs e)
		{
            // Switching mode raises CheckedChanged on both radios; only the newly checked one
            // applies, so the preview is updated once.
            if (((RadioButton)sender).Checked)
			{
				FilterSettingsChanged(sender, e);
			}
		}

		/// <summary>
		/// Toggle enabled state of controls which depends from convertion mode
		/// </summary>
		/// <param name="sender">event sender</param>
		/// <param name="e">event parameters</param>
		private void radioReplace_CheckedChanged(object sender, EventArgs e)
		{
            // The colour controls only apply in Replace mode; radioSmooth uses the same rule.
            pictureColor.Enabled = radioReplace.Checked;
            buttonChange.Enabled = radioReplace.Checked;
			RadioConvertionModeChanged(sender, e);
		}
		
		/// <summary>
		/// Handler for the button OK
		/// </summary>
		/// <param name="sender">event sender object</param>
		/// <param name="e">event parameters</param>
		private void buttonOK_Click(object sender, EventArgs e)
		{
			if (SetStateToFilter())
			{
                m_PreviewBackgroundDropout.FilterChanged -= FilterStateChanged;
				// Unsubscribe first, so the preview cannot overwrite the controls while the dialog
				// closes. The result is Cancel only when the preview is shown and reports no
				// filter state change; otherwise it is OK.
				DialogResult = !m_PreviewBackgroundDropout.FilterStateChanged && this.Expanded ?
                    DialogResult.Cancel : DialogResult.OK;
			}
		}

		/// <summary>
		/// Show the current sensetivity value when the track is changed
		/// </summary>
		/// <param name="sender">event sender</param>
		/// <param name="e">event parameters</param>
		private void trackSensetivity_ValueChanged(object sender, EventArgs e)
		{
			labelSensCurr.Text = trackSensetivity.Value.ToString(System.Globalization.CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Toggle enabled state of controls which depends from convertion mode
		/// </summary>
		/// <param name="sender">event sender</param>
		/// <param name="e">event parameters</param>
		private void radioSmooth_CheckedChanged(object sender, EventArgs e)
		{
            pictureColor.Enabled = radioReplace.Checked;
            buttonChange.Enabled = radioReplace.Checked;
			RadioConvertionModeChanged(sender, e);
		}

		/// <summary>
		/// Perform after-load form initialization (e.g. subscribe to be interested in
		/// event from another objects)
		/// </summary>
		/// <param name="sender">event sender</param>
		/// <param name="e">event parameters</param>
		private void BackgroundDropoutForm_Shown(object sender, EventArgs e)
		{
            m_PreviewBackgroundDropout.Text = this.Text;
            
            m_PreviewBackgroundDropout.FilterChanged += FilterStateChanged;
            
            // Load the controls before the first preview, so the preview shows the filter as
            // received.
            GetStateFromFilter();
			ApplySettings();
		}

		/// <summary>
		/// Clicking on the background color change button perform display of color change dialog
		/// and apply chosen color to the filter
		/// </summary>
		/// <param name="sender">event sender</param>
		/// <param name="e">event parameters</param>
		private void buttonChange_Click(object sender, EventArgs e)
		{
			ColorDialog colorDialog = ColorChangeDialog;
            colorDialog.Color = pictureColor.BackColor;
			if (colorDialog.ShowDialog() == DialogResult.OK)
			{
				// An unchanged colour does not trigger a new preview.
				if (colorDialog.Color != pictureColor.BackColor)
				{
                    pictureColor.BackColor = colorDialog.Color;
					FilterSettingsChanged(sender, e);
				}
			}
		}

		/// <summary>
		/// Cancel filter changes by performing filter undo
		/// </summary>
		/// <param name="sender">event sender</param>
		/// <param name="e">event parameters</param>
		private void buttonCancel_Click(object sender, EventArgs e)
		{
            m_PreviewBackgroundDropout.FilterChanged -= FilterStateChanged;
            // Undo is requested only when the preview has already applied changes.
            if (m_PreviewBackgroundDropout.FilterStateChanged)
			{
				PixIpFilterManager.FilterChanged(null, FilterState.UndoChanges);
			}
			this.DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// Close dialog after hitting <ESC>
		/// </summary>
		/// <param name="sender">event sender</param>
		/// <param name="e">event parameters</param>
        private void BackgroundDropoutForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // Escape goes through the Cancel handler, so preview changes are undone there too;
                // KeyPreview lets the form see the key first.
                buttonCancel_Click(this, new EventArgs());
            }
        }

		/// <summary>
		/// Check filter parameters and save them when sensetivity track is changed
		/// </summary>
		/// <param name="sender">event sender</param>
		/// <param name="e">event parameters</param>
        private void trackSensetivity_KeyUp(object sender, KeyEventArgs e)
        {
			// The key may not have moved the thumb; apply only a real change. Mouse drags are
			// applied on capture release instead, not on every value step.
			if (Filter.Sensitivity != trackSensetivity.Value)
			{
				FilterSettingsChanged(sender, e);
			}
        }

		#endregion
        
    }
}
