/*
 * Runs a dialog that edits a Deskew filter and shows its effect live in an embedded preview.
 * FilterObject is set first (as a clone); when the form is shown, it subscribes to the preview's
 * FilterChanged event, copies the filter into the controls and pushes it to the preview. After
 * that, each control event goes through FilterSettingsChanged: the controls are copied back into
 * the filter, which is sent to the preview again. The m_RestoreState flag blocks that round trip
 * while the controls are being filled from the filter. OK and Cancel detach the preview handler,
 * and Cancel asks the filter manager to undo changes the preview applied.
 */
using System;
using System.Windows.Forms;
using ZaldeRix.PixCore;
using ZaldeRix.PixScan;
using ZaldeRix.Annotation;
using ZaldeRix.PixIp.Dialogs.Properties;
using System.Drawing;
using System.ComponentModel;

namespace ZaldeRix.PixIp.Dialogs
{
    [PixIpPropertyFrame("Deskew")]
    public partial class DeskewForm : Form, IPixIpFilterForm
    {
        /// <summary>
        /// Holds the dialog's own copy of the filter. It stays null until FilterObject is set; the
        /// Filter property creates a default one on demand.
        /// </summary>
        private Deskew m_Filter;
        /// <summary>
        /// Starts true so that ValueChanged and CheckedChanged events fired during
        /// InitializeComponent (such as numericArea getting 80) do not write to the filter before
        /// the form is shown.
        /// </summary>
        private bool m_RestoreState = true;
        private bool m_Expanded = true;
        /// <summary>
        /// Last fixed angle sent to or received from the preview; the key-up and mouse-up handlers
        /// compare against it to skip pushes that change nothing.
        /// </summary>
        private double m_PrevFilterFixedAngle;
        /// <summary>
        /// Bounds that CorrectFixedAngle and the key-up check enforce on the fixed angle, narrower
        /// than the control's own Minimum and Maximum.
        /// </summary>
        private const int MaxFixedAngle = 360;
        private const int MinFixedAngle = -360;

        #region Constructor

        public DeskewForm()
        {
            InitializeComponent();
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// The getter returns null until a filter has been assigned. The setter stores a clone and
        /// throws PixException if that clone is not a Deskew.
        /// </summary>
        public PixIpFilter FilterObject
        {
            get
            {
                return m_Filter;
            }
            set
            {
                m_Filter = value.Clone() as Deskew;
                if (m_Filter == null)
                {
                    throw new PixException(Resources.IncorrectFilterTypeException);
                }
            }
        }
        /// <summary>
        /// Collapsing hides the preview and narrows MinimumSize by the preview panel's minimum
        /// width (271 px), and expanding widens it by the same amount. The window width is then set
        /// to the new minimum. When collapsed, MaximumSize is pinned so the window cannot be
        /// resized; a size of 0,0 removes the limit again.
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
                    MinimumSize = new System.Drawing.Size(MinimumSize.Width + (value ? 1 : -1) * previewPanel.MinimumSize.Width, MinimumSize.Height);
                    Size = new System.Drawing.Size(MinimumSize.Width, Size.Height);

                    if (value)
                    {
                        MaximumSize = new System.Drawing.Size(0, 0);

                    }
                    else
                    {
                        MaximumSize = new System.Drawing.Size(MinimumSize.Width, Size.Height);
                    }

                    ApplySettings();
                }
            }
        }

        /// <summary>
        /// A null assignment is ignored, so the previous preview image stays; otherwise the preview
        /// receives a clone.
        /// </summary>
        public PixImage Image
        {
            get
            {
                return m_PreviewDeskew.Image;
            }
            set
            {
                if (value != null)
                {
                    m_PreviewDeskew.Image = value.Clone() as PixImage;
                }
            }
        }
        public string ImagePath
        {
            set
            {
                m_PreviewDeskew.ImagePath = value;
            }
        }
        #endregion

        #region PrivateProperties
        /// <summary>
        /// Creates a default Deskew lazily, so reading or writing state works even before
        /// FilterObject is set.
        /// </summary>
        private Deskew Filter
        {
            get
            {
                if (m_Filter == null)
                {
                    m_Filter = new Deskew();
                }

                return m_Filter;
            }
        }

        #endregion

        #region Initial Instances
        /// <summary>
        /// Gets controls's state from the descendant filter object
        /// </summary>
        private void GetStateFromFilter()
        {
            // Setting Checked and Value below fires the control handlers; this flag makes
            // FilterSettingsChanged ignore them.
            m_RestoreState = true;

            radioText.Checked = Filter.Features == Deskew.DeskewFeatures.Text;
            radioGraphic.Checked = Filter.Features == Deskew.DeskewFeatures.Graphic;
            radioDetectAndDeskew.Checked = Filter.Mode == Deskew.DeskewMode.DetectAndDeskew;
            radioFixedAngle.Checked = Filter.Mode == Deskew.DeskewMode.FixedAngle;
            radioDetectAngle.Checked = Filter.Mode == Deskew.DeskewMode.DetectAngle;

            numericFixedAngle.Value = (decimal)Filter.FixedAngle;
            // The fill colour is compared channel by channel; if it matches neither black nor
            // white, both radio buttons end up unchecked.
            radioBlack.Checked = Filter.FillColor.A == Color.Black.A 
                && Filter.FillColor.B == Color.Black.B 
                && Filter.FillColor.R == Color.Black.R 
                && Filter.FillColor.G == Color.Black.G;
            radioWhite.Checked = Filter.FillColor.A == Color.White.A 
                && Filter.FillColor.B == Color.White.B 
                && Filter.FillColor.R == Color.White.R 
                && Filter.FillColor.G == Color.White.G;

            radioHorizontal.Checked = Filter.Direction == Deskew.DeskewDirection.Horizontal;
            radioVertical.Checked = Filter.Direction == Deskew.DeskewDirection.Vertical;
            radioBoth.Checked = Filter.Direction == Deskew.DeskewDirection.Both;

            radioFast.Checked = Filter.Quality == Deskew.DeskewQuality.Fast;
            radioGood.Checked = Filter.Quality == Deskew.DeskewQuality.Good;

            checkBoxShear.Checked = Filter.RemoveShear;

            numericArea.Value = (decimal)Filter.AreaPercent;
            numericMinAngle.Value = (decimal)Filter.MinAngle;
            numericMaxAngle.Value = (decimal)Filter.MaxAngle;

            // Brings the enabled state in line with the loaded mode before events are allowed
            // through again.
            UpdateControls();
            m_RestoreState = false;
        }

        /// <summary>
        /// Trasfers controls's state to the descendant filter object
        /// </summary>
        private bool SetStateToFilter()
        {
           
            // In each group, if no radio button is checked, the filter keeps its previous value.
            // The method always returns true, so the OK handler's early return is never taken.
            if (radioText.Checked)
            {
                Filter.Features = Deskew.DeskewFeatures.Text;
            }
            else if (radioGraphic.Checked)
            {
                Filter.Features = Deskew.DeskewFeatures.Graphic;
            }

            if (radioDetectAndDeskew.Checked == true)
            {
                Filter.Mode = Deskew.DeskewMode.DetectAndDeskew;
            }
            else if (radioFixedAngle.Checked == true)
            {
                Filter.Mode = Deskew.DeskewMode.FixedAngle;
            }
            else if (radioDetectAngle.Checked == true)
            {
                Filter.Mode = Deskew.DeskewMode.DetectAngle;
            }

            Filter.FixedAngle = (double)numericFixedAngle.Value;

            if (radioBlack.Checked == true)
            {
                Filter.FillColor = Color.Black;
            }
            else if (radioWhite.Checked == true)
            {
                Filter.FillColor = Color.White;
            }

            if (radioHorizontal.Checked == true)
            {
                Filter.Direction = Deskew.DeskewDirection.Horizontal;
            }
            else if (radioVertical.Checked == true)
            {
                Filter.Direction = Deskew.DeskewDirection.Vertical;
            }
            else if (radioBoth.Checked == true)
            {
                Filter.Direction = Deskew.DeskewDirection.Both;
            }

            if (radioFast.Checked == true)
            {
                Filter.Quality = Deskew.DeskewQuality.Fast;
            }
            else if (radioGood.Checked == true)
            {
                Filter.Quality = Deskew.DeskewQuality.Good;
            }

            Filter.RemoveShear = checkBoxShear.Checked;
            // The decimal control values are truncated to int.
            Filter.AreaPercent = (int)numericArea.Value;
            Filter.MinAngle = (int)numericMinAngle.Value;
            Filter.MaxAngle = (int)numericMaxAngle.Value;
            return true;
        }

        private void UpdateControls()
        {
            // Detect-and-deskew enables every group except the fixed angle. Detect-angle leaves
            // fill colour, shear and minimum angle disabled. Fixed-angle enables only fill colour
            // and the fixed angle.
            groupBoxMode.Enabled = radioDetectAndDeskew.Checked || radioDetectAngle.Checked;
            groupBoxQuality.Enabled = radioDetectAndDeskew.Checked || radioDetectAngle.Checked;
            groupBoxFillColor.Enabled = radioDetectAndDeskew.Checked || radioFixedAngle.Checked;
            groupBoxDirection.Enabled = radioDetectAndDeskew.Checked || radioDetectAngle.Checked;
            checkBoxShear.Enabled = radioDetectAndDeskew.Checked;
            labelIgnoreAngle.Enabled = radioDetectAndDeskew.Checked;
            numericMinAngle.Enabled = radioDetectAndDeskew.Checked;
            labelFixedAngle.Enabled = radioFixedAngle.Checked;
            numericFixedAngle.Enabled = radioFixedAngle.Checked;

            panelAnalyzeArea.Enabled = radioDetectAndDeskew.Checked || radioDetectAngle.Checked;

        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles the preview's FilterChanged event: adopts a clone of the event's filter and
        /// refreshes the controls without sending the filter back to the preview.
        /// </summary>
        private void FilterStateChanged(object sender, FilterChangedEventArgs e)
        {
            FilterObject = e.Filter;
            GetStateFromFilter();

            m_PrevFilterFixedAngle = Filter.FixedAngle;
        }
        /// <summary>
        /// Does nothing until FilterObject has been set; otherwise records the angle being applied
        /// and hands the filter to the preview.
        /// </summary>
        private void ApplySettings()
        {
            if (FilterObject != null)
            {
                m_PrevFilterFixedAngle = Filter.FixedAngle;
                m_PreviewDeskew.SetFilter(FilterObject);
            }
        }
        private void FilterSettingsChanged()
        {
            if (m_RestoreState == false)
            {
                SetStateToFilter();
                ApplySettings();
            }
        }
        #endregion

        #region Control Event Handlers

        /// <summary>
        /// Called when "OK" button clicked
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Copies the controls into the filter, then detaches the handler so later preview
            // events cannot overwrite the result.
            if (SetStateToFilter() == false)
            {
                return;
            }

            m_PreviewDeskew.FilterChanged -= FilterStateChanged;

            // When expanded and the preview reports no applied change, OK is reported as Cancel; a
            // collapsed dialog always returns OK.
            if (!m_PreviewDeskew.FilterStateChanged && Expanded)
            {
                DialogResult = DialogResult.Cancel;
            }
            else
            {
                DialogResult = DialogResult.OK;
            }
        }

        private void numericUpDownDeskew_Validating(object sender, CancelEventArgs e)
        {
            // Clamps a typed value to ±360 with no step margin, then stores it in the filter
            // directly, without sending it to the preview.
            CorrectFixedAngle(false, true, false);
            Filter.FixedAngle = (double)numericFixedAngle.Value; // to invalidate preview on invalid ranging
        }

        private void DeskewForm_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview lets the form see Escape before its child controls do.
            if (e.KeyCode == Keys.Escape)
            {
                // calling a click event handler to correct FilterState before closing and deleting ViewPanel on MainForm
                buttonCancel_Click(this, new EventArgs());
            }
        }

        private void DeskewForm_Shown(object sender, EventArgs e)
        {
            m_PreviewDeskew.Text = Text;

            // Subscribing here instead of in the constructor means preview events reach the form
            // only once it is on screen.
            m_PreviewDeskew.FilterChanged += FilterStateChanged;

            GetStateFromFilter();
            ApplySettings();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            m_PreviewDeskew.FilterChanged -= FilterStateChanged;

            // Undo is requested only if the preview has applied changes.
            if (m_PreviewDeskew.FilterStateChanged == true)
            {
                PixIpFilterManager.FilterChanged(null, FilterState.UndoChanges);
            }

            DialogResult = DialogResult.Cancel;
        }
        private void RadioModeStateChanged(object sender, System.EventArgs e)
        {
            // CheckedChanged fires for both the button being cleared and the one being set;
            // reacting only to the checked one gives a single update per switch.
            if (((RadioButton)sender).Checked == true)
            {
                FilterSettingsChanged();
            }
        }

        private void RadioOperationModeStateChanged(object sender, System.EventArgs e)
        {
            if (((RadioButton)sender).Checked == true)
            {
                // Runs even while m_RestoreState is set, so the enabled state always follows the
                // selected mode.
                UpdateControls();
                FilterSettingsChanged();
            }
        }

        private void RadioFillColorStateChanged(object sender, System.EventArgs e)
        {
            if (((RadioButton)sender).Checked == true)
            {
                FilterSettingsChanged();
            }
        }

        private void RadioDirectionStateChanged(object sender, System.EventArgs e)
        {
            if (((RadioButton)sender).Checked == true)
            {
                FilterSettingsChanged();
            }
        }

        private void RadioQualityStateChanged(object sender, System.EventArgs e)
        {
            if (((RadioButton)sender).Checked == true)
            {
                FilterSettingsChanged();
            }
        }

        /// <summary>
        /// Changes a fixed angle value by keyboard pressing
        /// </summary>
        private void numericUpDownDeskew_KeyUp(object sender, KeyEventArgs e)
        {
            // Typed values outside ±360, or equal to the last applied angle, are not pushed to the
            // preview.
            if (numericFixedAngle.Value >= MinFixedAngle && numericFixedAngle.Value <= MaxFixedAngle
                && (double)numericFixedAngle.Value != m_PrevFilterFixedAngle)
            {
                FilterSettingsChanged();
            }
        }

        /// <summary>
        /// Changes a fixed angle value by numericFixedAngle pressing
        /// </summary>
        private void numericUpDownDeskew_MouseUp(object sender, MouseEventArgs e)
        {
            // No range check here; MouseDown has already clamped the value.
            if ((double)numericFixedAngle.Value != m_PrevFilterFixedAngle)
            {
                FilterSettingsChanged();
            }
        }

        private void numericUpDownDeskew_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
            {
                // Adjusts the value before the control applies its own arrow-key step. For
                // example, with an increment of 1, pressing Up at 360 first sets 359, so the step
                // lands on 360.
                CorrectFixedAngle(true, true, e.KeyCode == Keys.Up);
            }
        }

        private void numericUpDownDeskew_MouseDown(object sender, MouseEventArgs e)
        {
            CorrectFixedAngle(true, false, false);
        }

        private void checkBoxShear_CheckedChanged(object sender, EventArgs e)
        {
            FilterSettingsChanged();
        }

        private void numericArea_ValueChanged(object sender, EventArgs e)
        {
            FilterSettingsChanged();
        }

        private void numericMaxAngle_ValueChanged(object sender, EventArgs e)
        {
            FilterSettingsChanged();
        }

        private void numericMinAngle_ValueChanged(object sender, EventArgs e)
        {
            FilterSettingsChanged();
        }

        /// <summary>
        /// With increment i (zero unless beforeIncrement is set), values below −360+i or above
        /// 360−i are moved to a limit. If a step in the matching direction is about to happen, the
        /// value goes to the limit minus i, otherwise to the limit itself. Example, i=1: pressing
        /// Down at −360 sets −359, and the step returns it to −360. Pressing Down at 359.5 sets
        /// 360, and the step gives 359.
        /// </summary>
        private void CorrectFixedAngle(bool beforeIncrement, bool beforeChanging, bool increase)
        {
            decimal increment = beforeIncrement ? numericFixedAngle.Increment : 0; // the next value after increment
            if (numericFixedAngle.Value < MinFixedAngle + increment)
            {
                numericFixedAngle.Value = beforeChanging && !increase ? MinFixedAngle + increment : MinFixedAngle;
            }
            if (numericFixedAngle.Value > MaxFixedAngle - increment)
            {
                numericFixedAngle.Value = beforeChanging && increase ? MaxFixedAngle - increment : MaxFixedAngle;
            }
        }
        #endregion
    }
}
