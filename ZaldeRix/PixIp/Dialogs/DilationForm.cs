/*
 * Lets the user set the direction flags and pass count of a binary dilation filter and see the
 * result in an embedded preview. The form edits its own clone of the filter. Shown subscribes to
 * the preview's FilterChanged, fills the controls from the filter and sends it to the preview.
 * Check box and pass-count edits write the controls back into the filter and send it again, while
 * m_RestoreState mutes those writes during refills. OK and Cancel both unsubscribe from the
 * preview, and Cancel also drops the filter and asks the filter manager to undo reported changes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

using ZaldeRix.PixCore;
using ZaldeRix.PixIp;
using ZaldeRix.PixIp.Dialogs.Properties;

namespace ZaldeRix.PixIp.Dialogs
{
    /// <summary>
    /// Displays a form for customizing and applying a Dilation filter to an image.
    /// </summary>
	[PixIpPropertyFrame("BinaryDilation")]
    public partial class DilationForm : Form, IPixIpFilterForm
	{
		/// <summary>
		/// Working copy of the filter: null until assigned, created on demand by Filter, and
		/// cleared again by Cancel so FilterObject then returns null.
		/// </summary>
		private BinaryDilation m_Filter;
		private PreviewControl m_PreviewDilation;
		/// <summary>
		/// Detemines if the preview is visible
		/// </summary>
		private bool m_Expanded = true;

		/// <summary>
		/// Suppresses settings changes while the controls are filled from the filter
		/// </summary>
		private bool m_RestoreState = true;

		/// <summary>
		/// Keeps track of number of passes
		/// </summary>
		private int m_PrevPasses;

		/// <summary>
		/// Initializes a new instance of the <see cref="DilationForm"/> class.
		/// </summary>
		public DilationForm()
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
				// Cloning keeps edits here off the caller's filter; a filter of another type makes
				// the cast yield null and raises the exception below.
				m_Filter = value.Clone() as BinaryDilation;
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
					// The preview panel's minimum width (271 in the designer) is added when
					// expanding and removed when collapsing, so a minimum width of 600 becomes 329
					// when collapsed.
					MinimumSize = new Size(MinimumSize.Width + (value ? 1 : -1)*previewPanel.MinimumSize.Width, MinimumSize.Height);
					Size = new Size(MinimumSize.Width, Size.Height);
					// A zero maximum means no limit; when collapsed, the form is pinned to its
					// current width and height.
					MaximumSize = value ? new Size(0, 0) : new Size(MinimumSize.Width, Size.Height);
					ApplySettings();
				}
			}
		}

		private BinaryDilation Filter
		{
			get
			{
				// Creates a default filter on first use so the control helpers never see null.
				if (m_Filter==null)
				{
					m_Filter = new BinaryDilation();
				}
				return m_Filter;
			}
		}

        /// <summary>
        /// Gets the preview image or sets a copy of it to refer to when calculating the result.
        /// </summary>
		public PixImage Image
		{
			get
			{
				return m_PreviewDilation.Image;
			}
			set
			{
				if (value != null)
				{
					m_PreviewDilation.Image = value.Clone();
				}
			}
		}

        /// <summary>
        /// Sets the absolute path of the image used by the preview
        /// </summary>
		public string ImagePath
		{
			set { m_PreviewDilation.ImagePath = value; }
		}

		#region Setting and Retrieving State

		private void GetStateFromFilter()
		{
			// Setting Checked raises CheckedChanged, which would write half-filled state back into
			// the filter; the flag makes FilterSettingsChanged ignore those events.
			m_RestoreState = true;
			checkDiagonal.Checked = (Filter.Direction & BinaryDilation.DilateDirection.Diagonal) == BinaryDilation.DilateDirection.Diagonal;
			checkHorizontal.Checked = (Filter.Direction & BinaryDilation.DilateDirection.Horizontal) == BinaryDilation.DilateDirection.Horizontal;
			checkVertical.Checked = (Filter.Direction & BinaryDilation.DilateDirection.Vertical) == BinaryDilation.DilateDirection.Vertical;
			// NumericUpDown throws if Amount lies outside the control's Minimum and Maximum.
			numericUpDownPasses.Value = Filter.Amount;
			m_RestoreState = false;
		}

		private bool SetStateToFilter()
		{
			Filter.Amount = (int)numericUpDownPasses.Value;

			// Direction is rebuilt from zero so unchecked boxes clear their bit; Horizontal and
			// Diagonal checked gives Horizontal | Diagonal.
			Filter.Direction = 0;
			if (checkHorizontal.Checked)
				Filter.Direction |= BinaryDilation.DilateDirection.Horizontal;
			if (checkVertical.Checked)
				Filter.Direction |= BinaryDilation.DilateDirection.Vertical;
			if (checkDiagonal.Checked)
				Filter.Direction |= BinaryDilation.DilateDirection.Diagonal;

			// Always returns true, so the OK handler's check never blocks closing.
			return true;
		}
		#endregion

		#region Events
		private void FilterStateChanged(object sender, FilterChangedEventArgs e)
		{
			// Adopts a clone of the filter the preview reports and refills the controls;
			// m_PrevPasses is resynced so the next release on the pass box does not re-apply the
			// same count.
			FilterObject = e.Filter;
			GetStateFromFilter();
			m_PrevPasses = Filter.Amount;

		}

		private void ApplySettings()
		{
			// FilterObject is null after Cancel; the stored pass count becomes the baseline that
			// KeyUp and MouseUp compare against.
			if(FilterObject != null)
			{
                m_PreviewDilation.SetFilter(FilterObject);
				m_PrevPasses = Filter.Amount;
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
				m_PreviewDilation.FilterChanged-= FilterStateChanged;
				// Cancel only when the preview is shown and reported no filter change; with the
				// preview collapsed the result is always OK.
				DialogResult = (!m_PreviewDilation.FilterStateChanged && Expanded)
					? DialogResult.Cancel
					: DialogResult.OK;
			}
		}

        private void numericUpDownPasses_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				// A rejection by the Amount setter is caught below; cancelling validation keeps
				// focus in the box, while the Cancel button skips validation so the dialog can
				// still close.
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

        private void DilationForm_KeyDown(object sender, KeyEventArgs e)
		{
			// KeyPreview lets the form see keys before the focused control: Escape takes the full
			// cancel path and Delete removes the preview's region.
			if(e.KeyCode == Keys.Escape)
			{
				buttonCancel_Click(this, new EventArgs());
			}
			else if (e.KeyCode == Keys.Delete)
			{
				m_PreviewDilation.RemoveRegion();
			}
		}

        private void DilationForm_Shown(object sender, EventArgs e)
		{
			m_PreviewDilation.Text = Text;
			m_PreviewDilation.FilterChanged+= FilterStateChanged;
			GetStateFromFilter();
			ApplySettings();
		}

        private void buttonCancel_Click(object sender, EventArgs e)
		{
			// Dropping the working copy makes FilterObject return null to the caller.
			m_Filter=null;
			m_PreviewDilation.FilterChanged-= FilterStateChanged;
			if (m_PreviewDilation.FilterStateChanged)
			{
				// The filter manager is asked to undo only when the preview reported changes.
				PixIpFilterManager.FilterChanged(null, FilterState.UndoChanges);
			}
			DialogResult = DialogResult.Cancel;
		}
		#endregion

        private void numericUpDownPasses_KeyUp(object sender, KeyEventArgs e)
        {
			// KeyUp and MouseUp fire on every release, so comparing with the last applied count
			// re-runs the filter only when the value changed.
			if (m_PrevPasses!=(int)numericUpDownPasses.Value)
                FilterSettingsChanged(sender, e);
        }

        private void numericUpDownPasses_MouseUp(object sender, MouseEventArgs e)
        {
			if (m_PrevPasses != (int)numericUpDownPasses.Value)
                FilterSettingsChanged(sender, e);
        }
	}

}
