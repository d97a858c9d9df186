/*
 * Edits the Threshold and SampleSize of a ColorContentDetection filter through two spinners and
 * shows the result in a preview control. When the form is shown, it subscribes to the preview's
 * FilterChanged event, loads the spinner values from the filter and sends the filter to the
 * preview. After a key-up or mouse-up on either spinner, if a value differs from the last one
 * applied, it is written into the filter and the filter is sent to the preview again. Changes made
 * inside the preview come back through FilterStateChanged and are copied into the spinners. OK and
 * Cancel both unsubscribe from the preview before the dialog closes.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

using ZaldeRix.PixCore;
using ZaldeRix.PixIp.Dialogs.Properties;

namespace ZaldeRix.PixIp.Dialogs
{
    /// <summary>
    /// ColorContent form class
    /// </summary>
    [PixIpPropertyFrame("ColorContentDetection")]
    public partial class ColorContentForm : Form, IPixIpFilterForm
    {
        /// <summary>
        /// Holds the result of Clone on the assigned filter, so spinner edits change this object
        /// and not the caller's.
        /// </summary>
        private ColorContentDetection m_Filter;
        /// <summary>
        /// The last Threshold and SampleSize sent to the preview; the KeyUp and MouseUp handlers
        /// compare against them so unchanged values cause no refresh.
        /// </summary>
        private int m_PrevFilterThreshold;
        private int m_PrevSampleSize;
        /// <summary>
        /// Stays true until GetStateFromFilter first finishes, and is true again while it fills the
        /// spinners; while it is true, FilterSettingsChanged writes nothing back.
        /// </summary>
        private bool m_RestoreState = true;
        /// <summary>
        /// Starts true to match the designer layout, where the preview panel is visible.
        /// </summary>
        private bool m_Expanded = true;

        /// <summary>
        /// ColorContentForm constructor.
        /// </summary>
        public ColorContentForm()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets filter object associated with this form
        /// </summary>
        public PixIpFilter FilterObject
        {
            get { return this.m_Filter; }
            set
            {
                // A filter of another type makes the as-cast yield null, so the setter throws; the
                // Filter getter then builds a default filter on the next access.
                this.m_Filter = value.Clone() as ColorContentDetection;
                if (this.m_Filter == null)
                {
                    throw new PixException(Resources.IncorrectFilterTypeException);
                }
            }
        }

        /// <summary>
        /// Gets or sets if this property frame is expanded or not.
        /// </summary>
        public bool Expanded
        {
            get { return this.m_Expanded; }
            set
            {
                if (this.m_Expanded != value)
                {
                    this.m_Expanded = value;
                    this.previewPanel.Visible = value;
                    // The form's minimum width grows or shrinks by the preview panel's minimum
                    // width of 271, so collapsing removes 271 and expanding adds it back.
                    this.MinimumSize = new System.Drawing.Size(this.MinimumSize.Width + (value ? 1 : -1) * this.previewPanel.MinimumSize.Width, this.MinimumSize.Height);
                    this.Size = new System.Drawing.Size(this.MinimumSize.Width, this.Size.Height);
                    // A maximum of 0,0 lifts the size limit when expanded; when collapsed, width
                    // and height are fixed at their current values.
                    this.MaximumSize = value ? new System.Drawing.Size(0, 0) : new System.Drawing.Size(this.MinimumSize.Width, this.Size.Height);
                    this.ApplySettings();
                }
            }
        }

        /// <summary>
        /// Gets or sets image to preview
        /// </summary>
        public PixImage Image
        {
            get { return this.m_PreviewColorContent.Image; }
            // A null image is ignored and the preview keeps its current image.
            set { if (value != null) this.m_PreviewColorContent.Image = value.Clone(); }
        }
       
        /// <summary>
        /// Sets image path
        /// </summary>
        public String ImagePath
        {
            set { this.m_PreviewColorContent.ImagePath = value; }
        }

        /// <summary>
        /// Creates a default filter when none has been assigned, so the spinners can still load
        /// values.
        /// </summary>
        private ColorContentDetection Filter
        {
            get
            {
                if (this.m_Filter == null)
                {
                    this.m_Filter = new ColorContentDetection();
                }
                return this.m_Filter;
            }
        }

        /// <summary>
        /// Assigning a NumericUpDown value outside its range (Threshold 0 to 256, SampleSize 1 to
        /// 7) throws ArgumentOutOfRangeException.
        /// </summary>
        private void GetStateFromFilter()
        {
            this.m_RestoreState = true;
            this.numericUpDownThreshold.Value = this.Filter.Threshold;
            this.numericUpDownSampleSize.Value = this.Filter.SampleSize;
            this.m_RestoreState = false;
        }

        /// <summary>
        /// Always returns true; the OK handler depends on that to close the dialog.
        /// </summary>
        private bool SetStateToFilter()
        {
            this.Filter.Threshold = (int)this.numericUpDownThreshold.Value;
            this.Filter.SampleSize = (int)this.numericUpDownSampleSize.Value;
            return true;
        }

        /// <summary>
        /// Handles changes of the filter settings made in the preview.
        /// </summary>
        private void FilterStateChanged(object sender, FilterChangedEventArgs e)
        {
            // Goes through the FilterObject setter, so the form keeps a cloned copy of the
            // preview's filter.
            this.FilterObject = e.Filter;
            this.GetStateFromFilter();
            this.m_PrevFilterThreshold = this.Filter.Threshold;
            this.m_PrevSampleSize = this.Filter.SampleSize;
        }

        /// <summary>
        /// Reads m_Filter directly and does not create one, so nothing is sent before a filter
        /// exists.
        /// </summary>
        private void ApplySettings()
        {
            if (this.FilterObject != null)
            {
                this.m_PrevFilterThreshold = this.Filter.Threshold;
                this.m_PrevSampleSize = this.Filter.SampleSize;
                this.m_PreviewColorContent.SetFilter(this.FilterObject);
            }
        }

        private void FilterSettingsChanged(object sender, EventArgs e)
        {
            if (!m_RestoreState)
            {
                this.SetStateToFilter();
                this.ApplySettings();
            }
        }

        /// <summary>
        /// 'OK' - button event handler.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            if (this.SetStateToFilter())
            {
                this.m_PreviewColorContent.FilterChanged -= this.FilterStateChanged;
                // The result is Cancel only when the preview reports no state change and the form
                // is expanded; for example, a collapsed form always returns OK.
                this.DialogResult = this.m_PreviewColorContent.FilterStateChanged == false && this.Expanded == true ? DialogResult.Cancel : DialogResult.OK;
            }
        }

        private void numericUpDownSampleSize_Validating(object sender, CancelEventArgs e)
        {
            try
            {
                // The filter's setter is what may reject the value; the message shows the
                // spinner's own range, and cancelling keeps focus on the spinner.
                this.Filter.SampleSize = (int)this.numericUpDownSampleSize.Value;
            }
            catch (ArgumentOutOfRangeException)
            {
                MessageBox.Show(string.Format(CultureInfo.CurrentCulture, Resources.SizeValueException,
                        this.numericUpDownSampleSize.Minimum, this.numericUpDownSampleSize.Maximum),
                        this.Text);
                e.Cancel = true;
            }
        }

        private void numericUpDownThreshold_Validating(object sender, CancelEventArgs e)
        {
            try
            {
                this.Filter.Threshold = (int)this.numericUpDownThreshold.Value;
            }
            catch (ArgumentOutOfRangeException)
            {
                MessageBox.Show(string.Format(CultureInfo.CurrentCulture, Resources.ThresholdValueException,
                        this.numericUpDownThreshold.Minimum, this.numericUpDownThreshold.Maximum),
                        this.Text);
                e.Cancel = true;
            }
        }

        private void ColorContentForm_KeyDown(object sender, KeyEventArgs e)
        {
            // Routes Escape through the Cancel handler so that its undo step also runs.
            if (e.KeyCode == Keys.Escape)
                this.buttonCancel_Click(this, new System.EventArgs());
        }

        private void ColorContentForm_Shown(object sender, System.EventArgs e)
        {
            this.m_PreviewColorContent.Text = this.Text;
            // register event handlers
            this.m_PreviewColorContent.FilterChanged += this.FilterStateChanged;
            // get state from filter
            this.GetStateFromFilter();
            // Runs after GetStateFromFilter, which has already created the filter through the
            // Filter getter, so the preview always receives one.
            this.ApplySettings();
        }

        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            this.m_PreviewColorContent.FilterChanged -= this.FilterStateChanged;
            // restore filter state
            if (this.m_PreviewColorContent.FilterStateChanged)
            {
                // Asks the filter manager to undo the changes the preview applied during this
                // session.
                PixIpFilterManager.FilterChanged(null, FilterState.UndoChanges);
            }
            this.DialogResult = DialogResult.Cancel;
        }

        private void numericUpDown_KeyUp(object sender, KeyEventArgs e)
        {
            // Shared by both spinners; a refresh happens only when either value differs from the
            // last applied pair.
            if (this.m_PrevFilterThreshold != (int)this.numericUpDownThreshold.Value ||
                this.m_PrevSampleSize != (int)this.numericUpDownSampleSize.Value)
            {
                this.FilterSettingsChanged(sender, e);
            }
        }

        private void numericUpDown_MouseUp(object sender, MouseEventArgs e)
        {
            // Catches changes made with the mouse, such as clicks on the spinner arrows.
            if (this.m_PrevFilterThreshold != (int)this.numericUpDownThreshold.Value ||
                this.m_PrevSampleSize != (int)this.numericUpDownSampleSize.Value)
            {
                this.FilterSettingsChanged(sender, e);
            }
        }
    }
}
