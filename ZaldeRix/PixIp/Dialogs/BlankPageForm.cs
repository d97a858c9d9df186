using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Globalization;

using ZaldeRix.PixCore;
using ZaldeRix.PixIp;

namespace ZaldeRix.PixIp.Dialogs
{
	/// <summary>
	/// Dialog form for a blank page detection
	/// </summary>
	[PixIpPropertyFrame("BlankPageDetection")]
	public partial class BlankPageForm : Form, IPixIpFilterForm
	{
		/// <summary>
		/// Starts true so control events raised before Shown never write into the filter.
		/// </summary>
		private bool	m_RestoreState		= true;		// Is it necessary to preserve the current state of calculations
		private bool	m_Expanded			= true;		// Expanded flag
		private BlankPageDetection m_Filter = null;		// Current filter

		/// <summary>
		/// Constructor
		/// </summary>
		public BlankPageForm()
		{
			InitializeComponent();
			m_CustomCoordinate.SetCoordinateNames(new Collection<string>(new string[4] { Properties.Resources.CoordinateTop, Properties.Resources.CoordinateBottom, Properties.Resources.CoordinateLeft, Properties.Resources.CoordinateRight}));
			this.m_PreviewBlankPage.ImageResolutionChanged += new EventHandler<ImageChangedEventArgs>(RefImageChanged);
			ComboBoxesBordersCheck();
		}

		#region Public parameters

		/// <summary>
		/// Object of the blank page detection filter
		/// </summary>
		public PixIpFilter FilterObject
		{
			get { return m_Filter; }
			set 
			{
				// The filter is cloned, so previewed edits do not alter the caller's object. A
				// filter of another type throws PixException, and a null value throws
				// NullReferenceException.
				m_Filter = value.Clone() as BlankPageDetection;
				if (m_Filter == null)
				{
					throw new PixException(Properties.Resources.IncorrectFilterTypeException);
				}
			}
		}

		/// <summary>
		/// Expanded flag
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
					// The width grows or shrinks by the preview panel's minimum width, for example
					// 271.
					MinimumSize = new Size(MinimumSize.Width + (value ? 1 : -1) * previewPanel.MinimumSize.Width,MinimumSize.Height);
					Size = new Size(MinimumSize.Width, Size.Height);
					if(value)
					{
						// A size of 0,0 removes the limit. When collapsed, the size is locked
						// instead.
						MaximumSize = new Size(0, 0);
					}
					else
					{
						MaximumSize = new Size(MinimumSize.Width, Size.Height);
					}
					ApplySettings();
				}
			}
		}
		
		/// <summary>
		/// Source image for preview
		/// </summary>
		public PixImage Image
		{
			get { return m_PreviewBlankPage.Image; }
			set 
			{
				if (value != null)
				{
					// Работаем с копией изображения, т.к. оно передается по ссылке 
					// и не понятно, что с ним могут делать в остальных местах.
					m_PreviewBlankPage.Image = value.Clone();
				}
				
			}
		}

		/// <summary>
		/// Path to image
		/// </summary>
		public string ImagePath
		{
			set { m_PreviewBlankPage.ImagePath = value; }
		}

		#endregion Public parameters

		#region Members

		/// <summary>
		/// Current filter
		/// </summary>
		private BlankPageDetection Filter
		{
			get
			{
				if (m_Filter == null)
				{
					// A default filter is created lazily when none was supplied.
					m_Filter = new BlankPageDetection();
				}
				return m_Filter;
			}
		}

		/// <summary>
		/// Place settings from filter into controls
		/// </summary>
		private void GetStateFromFilter()
		{
			// While this is true, FilterSettingsChanged ignores the events that loading values
			// into the controls raises. Without it, each half-loaded control would be written back
			// into the filter and re-previewed.
			m_RestoreState = true;
			m_CustomCoordinate.SetCoordinates(Filter.MarginTop, Filter.MarginBottom, Filter.MarginLeft, Filter.MarginRight);
			
			// The list is cleared first because this method runs again on every FilterChanged from
			// the preview, and re-adding would duplicate the items.
			comboPreset.Items.Clear();
			comboPreset.Items.Add(Properties.Resources.PristineWhite);
			comboPreset.Items.Add(Properties.Resources.DirtyWhite);
			comboPreset.Items.Add(Properties.Resources.VeryDirtyWhite);
			comboPreset.Items.Add(Properties.Resources.OneLineOK);
			comboPreset.Items.Add(Properties.Resources.TwoLinesOK);

			m_SimpleSettingsRadio.Checked = true;
			radioPreset.Checked = (Filter.Mode == BlankPageDetection.BlankPageDetectionMode.UsePreset);
			// The preset index is the enum value, so the items added above must stay in the same
			// order as BlankPageDetectionPreset.
			comboPreset.SelectedIndex = (int)Filter.Preset;
			radioBlackAreaRatio.Checked = (Filter.Mode == BlankPageDetection.BlankPageDetectionMode.CheckBlackAreaRatio);
			// The ratio is stored in thousandths on a 0..1000 track bar, so 0.025 becomes 25. A
			// ratio above 1 makes TrackBar.Value throw ArgumentOutOfRangeException.
			trackRatio.Value = (int)Math.Round(Filter.BlackAreaRatio * 1000);
			m_BlackAreaRatioTrackBar.Value = (int)Math.Round(Filter.BlackAreaRatio * 1000);
			// A non-null ExtendedSettings is what marks advanced mode, since SetStateToFilter
			// clears it in simple mode.
			if (Filter.ExtendedSettings != null)
			{
				m_AdvancedSettingsRadio.Checked = true;
				m_AutoDespeckleCheckBox.Checked = Filter.ExtendedSettings.AutoDespeckle;
				m_NoiseSizeNumeric.Value = Filter.ExtendedSettings.NoiseSize;
				m_BlackRunRejectCheckBox.Checked = Filter.ExtendedSettings.BlackRunReject;
				m_MaxBlackRunNumeric.Value = Filter.ExtendedSettings.MaxBlackRun;
				m_MinClumpLengthNumeric.Value = Filter.ExtendedSettings.MinClumpLength;
				m_MaxClumpsNumeric.Value = Filter.ExtendedSettings.MaxClumps;
				m_LineNoiseLevelNumeric.Value = Filter.ExtendedSettings.LineNoiseLevel;
				m_MaxTransitionsNumeric.Value = (decimal)Filter.ExtendedSettings.MaxTransitions;
			}
			UpdateControls();

			m_RestoreState = false;
		}

		/// <summary>
		/// Store settings from interface into filter
		/// </summary>
		/// <returns>True if operation completed without exceptions</returns>
		private bool SetStateToFilter()
		{
			Filter.MarginTop = m_CustomCoordinate.Distance1;
			Filter.MarginBottom = m_CustomCoordinate.Distance2;
			Filter.MarginLeft = m_CustomCoordinate.Distance3;
			Filter.MarginRight = m_CustomCoordinate.Distance4;
			
			if (m_SimpleSettingsRadio.Checked)
			{
				if (radioPreset.Checked)
				{
					Filter.Mode = BlankPageDetection.BlankPageDetectionMode.UsePreset;
					Filter.Preset = (BlankPageDetection.BlankPageDetectionPreset)comboPreset.SelectedIndex;
				}
				else if (radioBlackAreaRatio.Checked)
				{
					Filter.Mode = BlankPageDetection.BlankPageDetectionMode.CheckBlackAreaRatio;
					Filter.BlackAreaRatio = (float)(trackRatio.Value * 0.001);
				}

				Filter.ExtendedSettings = null;
			}
			else
			{
				BlankPageDetectionExtendedSettings extendedSettings = new BlankPageDetectionExtendedSettings(
					m_AutoDespeckleCheckBox.Checked,
					(int)m_NoiseSizeNumeric.Value,
					(int)m_MinClumpLengthNumeric.Value,
					(int)m_MaxClumpsNumeric.Value,
					(int)m_LineNoiseLevelNumeric.Value,
					(float)m_MaxTransitionsNumeric.Value,
					m_BlackRunRejectCheckBox.Checked,
					(int)m_MaxBlackRunNumeric.Value);

				Filter.ExtendedSettings = extendedSettings;
				// Advanced mode leaves Mode and Preset as they were and takes the ratio from the
				// advanced track bar. For example, 250 becomes 0.25.
				Filter.BlackAreaRatio = (float)(m_BlackAreaRatioTrackBar.Value * 0.001);
			}
			return true;
		}

		/// <summary>
		/// Control state updating
		/// </summary>
		private void UpdateControls()
		{
			CheckPresetUI();
			CheckBlackAreaRatioUI();
		}

		/// <summary>
		/// Coordinates changed
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">Event argument</param>
		private void CoordinatesChanged(object sender, EventArgs e)
		{
			try
			{
				Filter.MarginTop = m_CustomCoordinate.Distance1;
				Filter.MarginBottom = m_CustomCoordinate.Distance2;
				Filter.MarginLeft = m_CustomCoordinate.Distance3;
				Filter.MarginRight = m_CustomCoordinate.Distance4;
				FilterSettingsChanged(sender, e);
			}
			catch (ArgumentOutOfRangeException ex)
			{
				MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK);
			}
		}

		/// <summary>
		/// Image changed handler
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">Event argument</param>
		private void RefImageChanged(object sender, ImageChangedEventArgs e)
		{
			// Margins depend on the preview image's horizontal resolution, and the designer sets
			// it to 0 until the first image.
			m_CustomCoordinate.XResolution = (double)e.XResolution;
		}

		/// <summary>
		/// Filter State Changed handle
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">Event argument</param>
		private void FilterStateChanged(object sender, FilterChangedEventArgs e)
		{
			FilterObject = e.Filter;
			GetStateFromFilter();
		}

		/// <summary>
		/// Apply settings
		/// </summary>
		private void ApplySettings()
		{
			// This reads m_Filter directly, so nothing is previewed while no filter has been set
			// or created through Filter.
			if (FilterObject != null)
			{
				m_PreviewBlankPage.SetFilter(FilterObject);
			}
		}

		/// <summary>
		/// Update controls
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">Event argument</param>
		private void FilterSettingsChanged(object sender, EventArgs e)
		{
			if (!m_RestoreState)
			{
				SetStateToFilter();
				ApplySettings();
			}
		}

		/// <summary>
		/// Filter parameters preservation routine
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">Event argument</param>
		private void buttonOK_Click(object sender, EventArgs e)
		{
			if (SetStateToFilter())
			{
				m_PreviewBlankPage.FilterChanged -= FilterStateChanged;
				// Removing a new delegate instance works because delegates compare equal by target
				// and method.
				this.m_PreviewBlankPage.ImageResolutionChanged -= new EventHandler<ImageChangedEventArgs>(RefImageChanged);
				m_CustomCoordinate.CoordinatesChanged -= CoordinatesChanged;
				// OK reports Cancel when the form is expanded and the preview has not changed the
				// filter state.
				DialogResult = !m_PreviewBlankPage.FilterStateChanged && Expanded ? DialogResult.Cancel : DialogResult.OK;
			}
		}

		/// <summary>
		/// Preset UI controls check
		/// </summary>
		private void CheckPresetUI()
		{
			comboPreset.Enabled = radioPreset.Checked;
		}
		
		/// <summary>
		/// Black area ratio UI controls check
		/// </summary>
		private void CheckBlackAreaRatioUI()
		{
			bool enabled = radioBlackAreaRatio.Checked;
			trackRatio.Enabled = enabled;
			labelRatioMin.Enabled = enabled;
			labelRatioMax.Enabled = enabled;
			m_RatioTextBox.Enabled = enabled;
		}

		/// <summary>
		/// Preset radiobutton CheckedChanged event handler
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">Event argument</param>
		private void radioPreset_CheckedChanged(object sender, EventArgs e)
		{
			CheckPresetUI();
			RadioButtonsStateChanged(sender, e);
		}

		/// <summary>
		/// Black area ratio radiobutton CheckedChanged event handler
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">Event argument</param>
		private void radioBlackAreaRatio_CheckedChanged(object sender, EventArgs e)
		{
			CheckBlackAreaRatioUI();
			RadioButtonsStateChanged(sender, e);
		}

		/// <summary>
		/// Black area ratio trackbar ValueChanged event handler
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">Event argument</param>
		private void trackRatio_ValueChanged(object sender, EventArgs e)
		{
			double value = trackRatio.Value * 0.001;
			// The current culture decides the separator, so 25 shows as "0.025" or "0,025".
			m_RatioTextBox.Text = value.ToString("F3", CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// KeyDown event handler
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">Event argument</param>
		private void BlankPageForm_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				// Отменить текущие изменения настроек фильтра
				buttonCancel_Click(this, new EventArgs());
			}
		}

		/// <summary>
		/// Form Shown event handler
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">Event argument</param>
		private void BlankPageForm_Shown(object sender, EventArgs e)
		{
			m_PreviewBlankPage.Text = this.Text;
			m_CustomCoordinate.Text = this.Text;
			m_PreviewBlankPage.FilterChanged += FilterStateChanged;
			GetStateFromFilter();
			// This is subscribed only after GetStateFromFilter has loaded the margins, because
			// CoordinatesChanged does not check m_RestoreState and would push every loaded margin
			// to the preview.
			m_CustomCoordinate.CoordinatesChanged += CoordinatesChanged;
			ApplySettings();
		}

		/// <summary>
		/// Cancel button Click event handler
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">Event argument</param>
		private void buttonCancel_Click(object sender, EventArgs e)
		{
			// Unsubscribe before the undo so that the resulting filter notification does not reach
			// FilterStateChanged and reload the controls.
			m_PreviewBlankPage.FilterChanged -= FilterStateChanged;
			if (m_PreviewBlankPage.FilterStateChanged)
			{
				PixIpFilterManager.FilterChanged(null, FilterState.UndoChanges);
			}
			this.m_PreviewBlankPage.ImageResolutionChanged -= new EventHandler<ImageChangedEventArgs>(RefImageChanged);
			m_CustomCoordinate.CoordinatesChanged -= CoordinatesChanged;
			DialogResult = DialogResult.Cancel;
		}

		
		private void RadioButtonsStateChanged(object sender, EventArgs e)
		{
			// CheckedChanged fires for both the radio losing the check and the one gaining it.
			// Acting only on the checked one gives a single update per switch.
			if(((RadioButton)sender).Checked)
			{
				FilterSettingsChanged(sender, e);
			}
		}

		/// <summary>
		/// ComboBox selected value changed event handler
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">Event argument</param>
		private void comboPreset_SelectedIndexChanged(object sender, EventArgs e)
		{
			if ((int)Filter.Preset != comboPreset.SelectedIndex)
			{
				FilterSettingsChanged(sender, e);
			}
		}
		
		/// <summary>
		/// Black area ratio trackbar KeyUp event handler
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">Event argument</param>
		private void trackRatio_KeyUp(object sender, KeyEventArgs e)
		{
			// The filter is updated only on key release or when mouse capture ends, not on each
			// ValueChanged. Skipping keys that did not move the thumb avoids a redundant preview.
			// Both sides use the same float expression, so an unchanged value compares equal.
			if (Filter.BlackAreaRatio != (float)(trackRatio.Value * 0.001))
			{
				FilterSettingsChanged(sender, e);
			}
		}

		/// <summary>
		/// To maintain correct values
		/// </summary>
		private void MaxBlackRunCheck()
		{
			// MaxBlackRun is kept strictly above NoiseSize; for example, a noise size of 50 forces
			// a max black run of 51. Setting Value raises MaxBlackRunNumericValueChanged again,
			// which then finds the rule holding.
			if (m_MaxBlackRunNumeric.Value <= m_NoiseSizeNumeric.Value)
			{
				m_MaxBlackRunNumeric.Value = m_NoiseSizeNumeric.Value + 1;
			}
		}

		/// <summary>
		/// NoiseSize value changed event handler
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">Event argument</param>
		private void NoiseSizeNumericValueChanged(object sender, EventArgs e)
		{
			MaxBlackRunCheck();
			FilterSettingsChanged(sender, e);
		}

		/// <summary>
		/// Max black run value changed event handler
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">Event argument</param>
		private void MaxBlackRunNumericValueChanged(object sender, EventArgs e)
		{
			MaxBlackRunCheck();
			FilterSettingsChanged(sender, e);
		}

		/// <summary>
		/// AutoDespeckle checkbox checked event handler
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">Event argument</param>
		private void AutoDespeckleCheckedChanged(object sender, EventArgs e)
		{
			// Noise size is editable only while auto despeckle is on.
			m_NoiseSizeLabel.Enabled = m_NoiseSizeNumeric.Enabled = this.m_AutoDespeckleCheckBox.Checked;
			FilterSettingsChanged(sender, e);
		}

		/// <summary>
		/// Black run reject checkbox checked event handler
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">Event argument</param>
		private void BlackRunRejectCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			m_MaxBlackRunLabel.Enabled = m_MaxBlackRunNumeric.Enabled = m_BlackRunRejectCheckBox.Checked;
			FilterSettingsChanged(sender, e);
		}

		/// <summary>
		/// Black area ratio trackbar value changed event handler
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">Event argument</param>
		private void BlackAreaRatioTrackBarValueChanged(object sender, EventArgs e)
		{
			m_BlackAreaRatioVaueTextBox.Text = (this.m_BlackAreaRatioTrackBar.Value * 0.001f).ToString("F3", CultureInfo.CurrentCulture);
			FilterSettingsChanged(sender, e);
		}

		/// <summary>
		/// Settings Group Box positioning
		/// </summary>
		private void ComboBoxesBordersCheck()
		{
			if (m_SimpleSettingsRadio.Checked)
			{
				// The margins group sits 6 pixels below whichever mode panel is visible, and the
				// settings group ends 6 pixels below the margins.
				m_MarginsGroupBox.Top = m_SimpleModePanel.Bottom + 6;
			}
			else
			{
				m_MarginsGroupBox.Top = m_AdvancedModePanel.Bottom + 6;
			}
			m_BlankPageSettingsGroupBox.Height = m_MarginsGroupBox.Bottom + 6;
		}

		/// <summary>
		/// Settings radio checked changed event handler
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">Event argument</param>
		private void SettingsRadioCheckedChanged(object sender, EventArgs e)
		{
			if (((RadioButton)sender).Checked)
			{
				m_SimpleModePanel.Visible = m_SimpleSettingsRadio.Checked;
				m_AdvancedModePanel.Visible = m_AdvancedSettingsRadio.Checked;

				if (m_SimpleSettingsRadio.Checked)
				{
					// The ratio is copied between the two track bars so that switching modes keeps
					// the same value.
					trackRatio.Value = m_BlackAreaRatioTrackBar.Value;
				}

				if (m_AdvancedSettingsRadio.Checked)
				{
					m_BlackAreaRatioTrackBar.Value = trackRatio.Value;
				}
				ComboBoxesBordersCheck();
				FilterSettingsChanged(sender, e);
			}
		}

		#endregion Members
	}
}
