/*
 * Lets the user choose the direction flags and pass count of a binary erosion filter and watch the
 * result in an embedded preview. The form edits its own clone of the filter. Shown hooks the
 * preview's FilterChanged, copies the filter into the controls and sends it to the preview. Edits
 * to the check boxes or pass count are written back and sent again, except while m_RestoreState is
 * set during a refill. Both OK and Cancel unhook the preview, and Cancel additionally discards the
 * filter and requests an undo from the filter manager.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

using ZaldeRix.PixCore;
using ZaldeRix.PixIp;
using ZaldeRix.PixIp.Dialogs.Properties;

namespace ZaldeRix.PixIp.Dialogs
{

    /// <summary>
    /// Displays a form for customizing and applying an Erosion filter to an image.
    /// </summary>
	[PixIpPropertyFrame("BinaryErosion")]
    public partial class ErosionForm : Form, IPixIpFilterForm
	{
		/// <summary>
		/// Working copy of the filter: null until assigned, created on demand by Filter, and reset
		/// to null by Cancel so FilterObject then yields null.
		/// </summary>
		private BinaryErosion m_Filter;
		private PreviewControl m_PreviewErosion;
        /// <summary>
        /// Detemines if the preview is visible
        /// </summary>
		private bool m_Expanded = true;

		/// <summary>
		/// Suppresses settings changes while the controls are filled from the filter
		/// </summary>
		private bool m_RestoreState = true;

		/// <summary>
		/// Keeps track of Passes
		/// </summary>
		private int m_PrevPasses;

		/// <summary>
		/// Initializes a new instance of the <see cref="ErosionForm"/> class.
		/// </summary>
		public ErosionForm()
		{
			InitializeComponent();
		}

        /// <summary>
        /// Gets or sets the filter object.
        /// </summary>
        /// <value>The filter object.</value>
        public PixIpFilter FilterObject
		{
			get
			{
				return m_Filter;
			}
			set
			{
				// The clone isolates edits from the caller's filter; a non-erosion filter makes
				// the cast give null and raises the exception below.
				m_Filter = value.Clone() as BinaryErosion;

				if(m_Filter == null)
				{
					throw new PixException(Resources.IncorrectFilterTypeException);
				}
			}
		}

		/// <summary>
		/// Sets or returns if the preview is visible/expanded.
		/// </summary>
		public bool Expanded
		{
			get { return m_Expanded; }

			set
			{
				if (m_Expanded!=value)
				{
					m_Expanded = value;
					
					previewPanel.Visible = value;
					// Adds or subtracts the preview panel's minimum width (271 in the designer); a
					// 600-pixel minimum width becomes 329 when the preview is hidden.
					MinimumSize = new Size(MinimumSize.Width + (value ? 1 : -1)*previewPanel.MinimumSize.Width, MinimumSize.Height);
					Size = new Size(MinimumSize.Width, Size.Height);
					// A zero maximum lifts the limit; when collapsed, the form cannot grow past
					// its current width and height.
					MaximumSize = value ? new Size(0, 0) : new Size(MinimumSize.Width, Size.Height);
					ApplySettings();
				}
			}
		}

        /// <summary>
        /// Gets the preview image or sets a copy of it to refer to when calculating the result.
        /// </summary>
		public PixImage Image
		{
			get
			{
				return m_PreviewErosion.Image;
			}
			set
			{
				if (value != null)
				{
					m_PreviewErosion.Image = value.Clone();
				}
			}
		}

        /// <summary>
        /// Sets the absolute path of the image used by the preview
        /// </summary>
        public string ImagePath
		{
			set { m_PreviewErosion.ImagePath = value; }
		}

		private BinaryErosion Filter
		{
			get
			{
				// Builds a default filter on first access so the helpers below never dereference
				// null.
				if (m_Filter==null)
				{
					m_Filter = new BinaryErosion();
				}
				return m_Filter;
			}
		}
		#region Setting and Retrieving State

		private void GetStateFromFilter()
		{
			// Assigning Checked raises CheckedChanged; the flag stops FilterSettingsChanged from
			// copying half-filled control state into the filter.
			m_RestoreState = true;
			checkDiagonal.Checked = (Filter.Direction & BinaryErosion.EroseDirection.Diagonal) == BinaryErosion.EroseDirection.Diagonal;
			checkHorizontal.Checked = (Filter.Direction & BinaryErosion.EroseDirection.Horizontal) == BinaryErosion.EroseDirection.Horizontal;
			checkVertical.Checked = (Filter.Direction & BinaryErosion.EroseDirection.Vertical) == BinaryErosion.EroseDirection.Vertical;
			// NumericUpDown throws if Amount lies outside its Minimum and Maximum.
			numericUpDownPasses.Value = Filter.Amount;
			m_RestoreState = false;
		}

		private bool SetStateToFilter()
		{
			Filter.Amount = (int)numericUpDownPasses.Value;

			// Starting from zero lets unchecked boxes clear their bit; only Vertical checked gives
			// exactly Vertical.
			Filter.Direction = 0;
			if (checkHorizontal.Checked)
				Filter.Direction |= BinaryErosion.EroseDirection.Horizontal;
			if (checkVertical.Checked)
				Filter.Direction |= BinaryErosion.EroseDirection.Vertical;
			if (checkDiagonal.Checked)
				Filter.Direction |= BinaryErosion.EroseDirection.Diagonal;

			// Always returns true, so the OK handler never refuses to close.
			return true;
		}
		#endregion

		#region Events

		private void FilterStateChanged(object sender, FilterChangedEventArgs e)
		{
			// Takes a clone of the filter the preview reports and refills the controls; resyncing
			// m_PrevPasses avoids re-applying the same pass count on the next release.
			FilterObject = e.Filter;
			GetStateFromFilter();
			m_PrevPasses = Filter.Amount;
		}

		private void ApplySettings()
		{
			// FilterObject is null after Cancel; the stored count is the baseline that KeyUp and
			// MouseUp compare against.
			if(FilterObject != null)
			{
				m_PrevPasses = Filter.Amount;
                m_PreviewErosion.SetFilter(FilterObject);
			}
		}

        private void FilterSettingsChanged(object sender, EventArgs e)
		{
			if(!m_RestoreState)
			{
				SetStateToFilter();
				ApplySettings();
			}
		}

        private void buttonOk_Click(object sender, EventArgs e)
		{
			if (SetStateToFilter())
			{
				m_PreviewErosion.FilterChanged-= FilterStateChanged;
				// Cancel only when the preview is visible and reported no filter change; a
				// collapsed preview always yields OK.
				DialogResult = (!m_PreviewErosion.FilterStateChanged && Expanded)
					? DialogResult.Cancel
					: DialogResult.OK;
			}
		}

        private void numericUpDownPasses_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				// An out-of-range rejection from the Amount setter is caught below; cancelling
				// validation keeps focus in the box, while the Cancel button skips validation.
				Filter.Amount = (int)numericUpDownPasses.Value;
			}
			catch(ArgumentOutOfRangeException oor)
			{
				MessageBox.Show(String.Format(CultureInfo.CurrentCulture, oor.Message + "\n\rMinimum: {0} Maximum: {1}", numericUpDownPasses.Minimum, numericUpDownPasses.Maximum), Text, 
					MessageBoxButtons.OK, MessageBoxIcon.None, 
					MessageBoxDefaultButton.Button1, 0);
				e.Cancel=true;
			}
		}

        private void ErosionForm_KeyDown(object sender, KeyEventArgs e)
		{
			// KeyPreview routes keys to the form first: Escape takes the full cancel path and
			// Delete clears the preview's region.
			if(e.KeyCode == Keys.Escape)
			{
				buttonCancel_Click(this, new EventArgs());
			}
			else if (e.KeyCode == Keys.Delete)
			{
				m_PreviewErosion.RemoveRegion();
			}
		}

        private void ErosionForm_Shown(object sender, EventArgs e)
		{
			m_PreviewErosion.Text = Text;
			m_PreviewErosion.FilterChanged+= FilterStateChanged;
			GetStateFromFilter();
			ApplySettings();
		}

        private void buttonCancel_Click(object sender, EventArgs e)
		{
			// Clearing the working copy makes FilterObject return null to the caller.
			m_Filter=null;
			m_PreviewErosion.FilterChanged-= FilterStateChanged;
			if (m_PreviewErosion.FilterStateChanged)
			{
				// An undo is requested only when the preview reported changes.
				PixIpFilterManager.FilterChanged(null, FilterState.UndoChanges);
			}
			DialogResult = DialogResult.Cancel;
		}
		#endregion

        private void numericUpDownPasses_KeyUp(object sender, KeyEventArgs e)
        {
			// Fires on every key release, so the filter is re-sent only when the count differs
			// from the last applied one.
			if (m_PrevPasses!=(int)numericUpDownPasses.Value)
                FilterSettingsChanged(sender, e);
        }

        private void numericUpDownPasses_MouseUp(object sender, MouseEventArgs e)
        {
			// Same check for mouse releases, such as clicks on the spin arrows.
			if (m_PrevPasses != (int)numericUpDownPasses.Value)
                FilterSettingsChanged(sender, e);
        }
	}

}
