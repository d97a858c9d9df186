/*
 * Runs a modal Windows Forms dialog that edits a BinaryLineRemoval filter: the removal mode and,
 * for horizontal and vertical lines, an enable flag, a straight-line flag, a minimum length, a
 * maximum gap and a curvature level, with a live preview beside the settings. FilterObject stores
 * a clone of the caller's filter. When the form is shown, GetStateFromFilter loads that clone into
 * the controls while m_RestoreState blocks the change handlers, and ApplySettings sends the filter
 * to the preview. Later control edits run FilterSettingsChanged, which calls SetStateToFilter and
 * then ApplySettings; a filter raised by the preview's FilterChanged event replaces the clone and
 * reloads the controls. OK and Cancel both unhook the event handlers, and Cancel also drops the
 * filter and asks the filter manager to undo any changes the preview applied.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixIp.Dialogs
{
    /// <summary>
    /// Summary description for LineRemovalForm.
    /// </summary>
    [PixIpPropertyFrame("BinaryLineRemoval")]
    public class LineRemovalForm : Form, IPixIpFilterForm
    {
        /// <summary>
        /// Starts true to match the preview panel, which is visible after designer setup; the
        /// Expanded setter acts only when the value actually changes.
        /// </summary>
        private bool m_Expanded = true;
        /// <summary>
        /// Private clone of the caller's filter; it is null before FilterObject is set and again
        /// after Cancel.
        /// </summary>
        private BinaryLineRemoval m_Filter;
        /// <summary>
        /// While true, FilterSettingsChanged does nothing. It stays true until the first
        /// GetStateFromFilter finishes, so control events raised during construction and loading
        /// are not written back into the filter.
        /// </summary>
        private bool m_RestoreState = true;
        /// <summary>
        /// Curvature combo indices recorded at the last apply or reload;
        /// comboBox_SelectedIndexChanged compares against them to skip events that leave both
        /// selections as they were.
        /// </summary>
        private int m_PrevHorzCurvature;
        private int m_PrevVertCurvature;
        /// <summary>
        /// Designer container; Dispose releases it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        private GroupBox groupBox3;
        private Button buttonOK;
        private Button buttonCancel;
        private CheckBox checkHorzStraightLine;
        private CheckBox checkHorzEnable;
        private Label labelVertCurvature;
        private Label labelHorzCurvature;
        private CheckBox checkVertStraightLine;
        private CheckBox checkVertEnable;
        private ComboBox comboBoxHorzCurvature;
        private ComboBox comboBoxVertCurvature;
        /// <summary>
        /// Preview that shows the filtered image and raises FilterChanged and
        /// ImageResolutionChanged.
        /// </summary>
        private PreviewControl m_PreviewLineRemoval;
        /// <summary>
        /// Distance1 holds the vertical minimum length and Distance2 the vertical maximum gap, as
        /// read back in SetStateToFilter.
        /// </summary>
        private CustomCoordinatesControl m_CustomCoordinateVert;
        private CustomCoordinatesControl m_CustomCoordinateHorz;
        /// <summary>
        /// Its designer MinimumSize width of 271 is the amount Expanded adds to or removes from the
        /// form's minimum width.
        /// </summary>
        private Panel previewPanel;
        private GroupBox previewGroupBox;
        private GroupBox lineRemovalGroupBox;
        private RadioButton radioButtonReconstructForms;
        private RadioButton radioButtonReconstructLines;
        private RadioButton radioButtonRemoveLines;


        /// <summary>
        /// Constructor.
        /// </summary>
        public LineRemovalForm()
        {
            //
            // Required for Windows Form Designer support.
            //
            InitializeComponent();

            //
            // Setup the straight custom coordinate UPDs
            //
            m_CustomCoordinateVert.SetCoordinateNames(new Collection<string>(new string[]
                {
                    Properties.Resources.MinLength,
                    Properties.Resources.MaxGap,
                    "",
                    ""
                }));
            // The horizontal control also receives a units caption as a fifth name.
            m_CustomCoordinateHorz.SetCoordinateNames(new Collection<string>(new string[]
                {
                    Properties.Resources.MinLength1,
                    Properties.Resources.MaxGap1,
                    "",
                    "",
                    Properties.Resources.CustomUnits
                }));

            //
            // Adjust minimum distance values for UPD controls
            //
            m_CustomCoordinateHorz.Distance1MinimumValueState = UpDownMinimumValueState.GreaterThanZero;
            // InitializeComponent runs first and sets every distance minimum to
            // NegativeNotAllowed, so these two lines raise the minimum length fields to require
            // values above zero.
            m_CustomCoordinateVert.Distance1MinimumValueState = UpDownMinimumValueState.GreaterThanZero;

            //
            // Setup events
            //
            m_PreviewLineRemoval.ImageResolutionChanged +=
                new EventHandler<ImageChangedEventArgs>(RefImageChanged);
        }

        /// <summary>
        /// FilterObject Get/Set
        /// </summary>
        public PixIpFilter FilterObject
        {
            get
            {
                return m_Filter;
            }
            set
            {
                // Works on a clone, so edits made in the dialog never reach the caller's object
                // directly.
                m_Filter = value.Clone() as BinaryLineRemoval;
                // A filter of any other type leaves m_Filter null when the exception is thrown.
                if (m_Filter == null)
                {
                    throw new PixException(
                        Properties.Resources.IncorrectFilterTypeException);
                }
            }
        }

        /// <summary>
        /// Expanded property
        /// </summary>
        public bool Expanded
        {
            get
            {
                return m_Expanded;
            }
            set
            {
                // Without this check, a repeated assignment would add or subtract the panel width
                // a second time.
                if (m_Expanded != value)
                {
                    m_Expanded = value;
                    previewPanel.Visible = value;
                    // Adds the preview panel's minimum width when expanding and removes it when
                    // collapsing; for example, a minimum width of 600 becomes 329 on collapse and
                    // returns to 600 on expand.
                    this.MinimumSize = new System.Drawing.Size(
                        this.MinimumSize.Width + (value ? 1 : -1) * previewPanel.MinimumSize.Width,
                        this.MinimumSize.Height);
                    // Snaps the width to the new minimum and keeps the current height.
                    Size = new System.Drawing.Size(this.MinimumSize.Width, Size.Height);
                    if (value)
                    {
                        // A zero size removes the maximum limit, so the expanded form can be
                        // resized freely.
                        this.MaximumSize = new System.Drawing.Size(0, 0);
                    }
                    else
                    {
                        // When collapsed, both the width and the current height become upper
                        // limits, so the form can no longer grow.
                        this.MaximumSize = new System.Drawing.Size(this.MinimumSize.Width, Size.Height);
                    }
                    // Resends the filter to the preview after a change in the layout.
                    ApplySettings();
                }
            }
        }

        /// <summary>
        /// Image property representing current displayed image
        /// If null is passed to this setter, then we leave the displayed image unchanged!
        /// </summary>
        public PixImage Image
        {
            get
            {
                return m_PreviewLineRemoval.Image;
            }
            set
            {
                // A null value leaves the displayed image as it is; any other image is cloned
                // before it reaches the preview.
                if (value != null)
                {
                    m_PreviewLineRemoval.Image = value.Clone();
                }
            }
        }

        /// <summary>
        /// Image path. For preview purpose only.
        /// </summary>
        public string ImagePath
        {
            set
            {
                m_PreviewLineRemoval.ImagePath = value;
            }
        }

        /// <summary>
        /// Filter property, ensures non-null value
        /// </summary>
        private BinaryLineRemoval Filter
        {
            get
            {
                // Lazily creates a default filter, so reading Filter after Cancel or before
                // FilterObject is set yields default settings rather than null.
                if (m_Filter == null)
                {
                    m_Filter = new BinaryLineRemoval();
                }
                return m_Filter;
            }
        }

        /// <summary>
        /// Copies the filter state to the form's state
        /// </summary>
        private void GetStateFromFilter()
        {
            // Setting the controls below raises their CheckedChanged and SelectedIndexChanged
            // handlers, and this flag keeps those handlers from writing half-loaded state back
            // into the filter.
            m_RestoreState = true;

            // Exactly one of these is true when Mode is one of the three listed values.
            radioButtonRemoveLines.Checked = Filter.Mode == BinaryLineRemovalMode.RemoveLines;
            radioButtonReconstructLines.Checked = Filter.Mode == BinaryLineRemovalMode.ReconstructLines;
            radioButtonReconstructForms.Checked = Filter.Mode == BinaryLineRemovalMode.ReconstructForms;

            checkHorzEnable.Checked = Filter.HorzEnable;
            checkHorzStraightLine.Checked = Filter.HorzStraightLine;
            m_CustomCoordinateHorz.SetCoordinates(Filter.HorzMinLength, Filter.HorzMaxGap);
            // The items are rebuilt on every load, so the combo always holds exactly the four
            // levels in index order 0 to 3.
            comboBoxHorzCurvature.Items.Clear();
            comboBoxHorzCurvature.Items.Add(Properties.Resources.Straight);
            comboBoxHorzCurvature.Items.Add(Properties.Resources.Low);
            comboBoxHorzCurvature.Items.Add(Properties.Resources.Medium);
            comboBoxHorzCurvature.Items.Add(Properties.Resources.High);
            // Maps curvature to a level: below 16 is Straight, 16 to 32 is Low, 33 to 99 is
            // Medium, exactly 100 is High, and anything above 100 falls back to Straight. For
            // example, 25 selects Low and is saved back as 16.
            if (Filter.HorzCurvature < 16)
            {
                comboBoxHorzCurvature.SelectedIndex = 0;
            }
            else if (Filter.HorzCurvature < 33)
            {
                comboBoxHorzCurvature.SelectedIndex = 1;
            }
            else if (Filter.HorzCurvature < 100)
            {
                comboBoxHorzCurvature.SelectedIndex = 2;
            }
            else if (Filter.HorzCurvature == 100)
            {
                comboBoxHorzCurvature.SelectedIndex = 3;
            }
            else
            {
                comboBoxHorzCurvature.SelectedIndex = 0;
            }

            checkVertEnable.Checked = Filter.VertEnable;
            checkVertStraightLine.Checked = Filter.VertStraightLine;
            m_CustomCoordinateVert.SetCoordinates(Filter.VertMinLength, Filter.VertMaxGap);
            comboBoxVertCurvature.Items.Clear();
            comboBoxVertCurvature.Items.Add(Properties.Resources.Straight);
            comboBoxVertCurvature.Items.Add(Properties.Resources.Low);
            comboBoxVertCurvature.Items.Add(Properties.Resources.Medium);
            comboBoxVertCurvature.Items.Add(Properties.Resources.High);
            // Uses the same thresholds as the horizontal curvature mapping.
            if (Filter.VertCurvature < 16)
            {
                comboBoxVertCurvature.SelectedIndex = 0;
            }
            else if (Filter.VertCurvature < 33)
            {
                comboBoxVertCurvature.SelectedIndex = 1;
            }
            else if (Filter.VertCurvature < 100)
            {
                comboBoxVertCurvature.SelectedIndex = 2;
            }
            else if (Filter.VertCurvature == 100)
            {
                comboBoxVertCurvature.SelectedIndex = 3;
            }
            else
            {
                comboBoxVertCurvature.SelectedIndex = 0;
            }

            // Brings the enabled states in line with the checkboxes just loaded, since the
            // checkbox handlers may have run before every control was set.
            UpdateControls();

            // From here on, edits made by the user are written to the filter and previewed.
            m_RestoreState = false;
        }

        /// <summary>
        /// Copies the form's state back to the internal filter object
        /// </summary>
        private bool SetStateToFilter()
        {
            // Defaults to RemoveLines when no radio button is checked; otherwise the last checked
            // button in the order below determines the mode.
            Filter.Mode = BinaryLineRemovalMode.RemoveLines;
            if (radioButtonRemoveLines.Checked)
            {
                Filter.Mode = BinaryLineRemovalMode.RemoveLines;
            }
            if (radioButtonReconstructLines.Checked)
            {
                Filter.Mode = BinaryLineRemovalMode.ReconstructLines;
            }
            if (radioButtonReconstructForms.Checked)
            {
                Filter.Mode = BinaryLineRemovalMode.ReconstructForms;
            }

            Filter.HorzEnable = checkHorzEnable.Checked;
            Filter.HorzStraightLine = checkHorzStraightLine.Checked;
            Filter.HorzMinLength = m_CustomCoordinateHorz.Distance1;
            Filter.HorzMaxGap = m_CustomCoordinateHorz.Distance2;
            // Maps the combo index back to the fixed values 0, 16, 33 and 100; an index of -1,
            // with nothing selected, leaves the filter's curvature unchanged.
            if (comboBoxHorzCurvature.SelectedIndex == 0)
            {
                Filter.HorzCurvature = 0;
            }
            else if (comboBoxHorzCurvature.SelectedIndex == 1)
            {
                Filter.HorzCurvature = 16;
            }
            else if (comboBoxHorzCurvature.SelectedIndex == 2)
            {
                Filter.HorzCurvature = 33;
            }
            else if (comboBoxHorzCurvature.SelectedIndex == 3)
            {
                Filter.HorzCurvature = 100;
            }

            Filter.VertEnable = checkVertEnable.Checked;
            Filter.VertStraightLine = checkVertStraightLine.Checked;
            Filter.VertMinLength = m_CustomCoordinateVert.Distance1;
            Filter.VertMaxGap = m_CustomCoordinateVert.Distance2;
            if (comboBoxVertCurvature.SelectedIndex == 0)
            {
                Filter.VertCurvature = 0;
            }
            else if (comboBoxVertCurvature.SelectedIndex == 1)
            {
                Filter.VertCurvature = 16;
            }
            else if (comboBoxVertCurvature.SelectedIndex == 2)
            {
                Filter.VertCurvature = 33;
            }
            else if (comboBoxVertCurvature.SelectedIndex == 3)
            {
                Filter.VertCurvature = 100;
            }
            // No path returns false, so callers always go on to apply or close.
            return true;
        }

        /// <summary>
        /// Updates controls state from <see cref="UpdateHorizontalGroupBox"/> and <see cref="UpdateVerticalGroupBox"/>
        /// </summary>
        private void UpdateControls()
        {
            UpdateHorizontalGroupBox();
            UpdateVerticalGroupBox();
        }

        /// <summary>
        /// Updates horizontal group box
        /// </summary>
        private void UpdateHorizontalGroupBox()
        {
            // Disabling the section greys out everything except the enable checkbox itself.
            bool enabled = checkHorzEnable.Checked;
            bool isStraightLine = checkHorzStraightLine.Checked;
            checkHorzStraightLine.Enabled = enabled;
            m_CustomCoordinateHorz.Enabled = enabled;
            // A straight line has no curvature, so the curvature combo is editable only when the
            // section is enabled and straight line is unchecked.
            comboBoxHorzCurvature.Enabled = enabled && !isStraightLine;

            // The straight-line setting also disables the maximum gap field; this is set whether
            // or not the section is enabled, and the control's own Enabled state still overrides
            // it.
            m_CustomCoordinateHorz.EnableDistance2 = !isStraightLine;
        }

        /// <summary>
        /// Updates vertical group box
        /// </summary>
        private void UpdateVerticalGroupBox()
        {
            // Same rules as UpdateHorizontalGroupBox, applied to the vertical controls.
            bool enabled = checkVertEnable.Checked;
            bool isStraightLine = checkVertStraightLine.Checked;
            checkVertStraightLine.Enabled = enabled;
            m_CustomCoordinateVert.Enabled = enabled;
            comboBoxVertCurvature.Enabled = enabled && !isStraightLine;

            m_CustomCoordinateVert.EnableDistance2 = !isStraightLine;
        }

        /// <summary>
        /// Handler for <see cref="CustomCoordinatesControl.CoordinatesChanged"/>
        /// </summary>
        private void CoordinatesChanged(object sender, EventArgs e)
        {
            // The filter's length and gap setters may throw ArgumentOutOfRangeException; both
            // coordinate controls share this handler, so all four values are copied each time.
            try
            {
                Filter.VertMinLength = m_CustomCoordinateVert.Distance1;
                Filter.VertMaxGap = m_CustomCoordinateVert.Distance2;
                Filter.HorzMinLength = m_CustomCoordinateHorz.Distance1;
                Filter.HorzMaxGap = m_CustomCoordinateHorz.Distance2;

                // Goes on to the common path, which writes the complete form state and refreshes
                // the preview.
                FilterSettingsChanged(sender, e);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                // Shows the message from the rejected value, then resets both controls to whatever
                // the filter now holds, so the values on screen match the values that will be
                // used.
                MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK);
                m_CustomCoordinateHorz.SetCoordinates(Filter.HorzMinLength, Filter.HorzMaxGap);
                m_CustomCoordinateVert.SetCoordinates(Filter.VertMinLength, Filter.VertMaxGap);
            }
        }

        /// <summary>
        /// Handler for preview image resolution changed
        /// </summary>
        private void RefImageChanged(object sender, ImageChangedEventArgs e)
        {
            // Both coordinate controls take the image's X resolution, the vertical one included.
            m_CustomCoordinateVert.XResolution = (double)e.XResolution;
            m_CustomCoordinateHorz.XResolution = (double)e.XResolution;
        }

        /// <summary>
        /// Handler for preview filter changing
        /// </summary>
        private void FilterStateChanged(object sender, FilterChangedEventArgs e)
        {
            // Goes through the FilterObject setter, so the form keeps a clone of the preview's
            // filter and rejects filters of other types.
            FilterObject = e.Filter;
            GetStateFromFilter();
            // Records the reloaded indices as the baseline, so the combo events raised by the
            // reload cause no extra apply.
            m_PrevHorzCurvature = comboBoxHorzCurvature.SelectedIndex;
            m_PrevVertCurvature = comboBoxVertCurvature.SelectedIndex;
        }

        /// <summary>
        /// Apply settings
        /// </summary>
        private void ApplySettings()
        {
            // FilterObject returns the raw field, which is null before it is set and after Cancel;
            // in that case nothing is sent to the preview.
            if (FilterObject != null)
            {
                m_PreviewLineRemoval.SetFilter(FilterObject);
                // Marks the curvature selections as applied, for comparison in
                // comboBox_SelectedIndexChanged.
                m_PrevHorzCurvature = comboBoxHorzCurvature.SelectedIndex;
                m_PrevVertCurvature = comboBoxVertCurvature.SelectedIndex;
            }
        }

        /// <summary>
        /// If this filter changed then apply new settings
        /// </summary>
        private void FilterSettingsChanged(object sender, EventArgs e)
        {
            // Ignores the events raised while GetStateFromFilter is loading the controls.
            if (!m_RestoreState)
            {
                SetStateToFilter();
                ApplySettings();
            }
        }

        /// <summary>
        /// Handler for OK button click
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Writes the final control values into the filter that the caller reads through
            // FilterObject.
            if (SetStateToFilter())
            {
                // Unhooks the handlers so that no late preview or coordinate events change the
                // filter after the dialog is accepted.
                m_PreviewLineRemoval.FilterChanged -= new EventHandler<FilterChangedEventArgs>(FilterStateChanged);
                m_PreviewLineRemoval.ImageResolutionChanged -= new EventHandler<ImageChangedEventArgs>(RefImageChanged);
                m_CustomCoordinateVert.CoordinatesChanged -= new EventHandler(CoordinatesChanged);
                m_CustomCoordinateHorz.CoordinatesChanged -= new EventHandler(CoordinatesChanged);

                // The conditional operator has lower precedence than ||, so this evaluates
                // (FilterStateChanged || !Expanded); the result is OK when the preview reports a
                // state change or when the form is collapsed without a preview, and Cancel
                // otherwise.
                DialogResult = m_PreviewLineRemoval.FilterStateChanged ||
                    !Expanded ? DialogResult.OK : DialogResult.Cancel;
            }
        }

        /// <summary>
        /// Handler for key down
        /// </summary>
        private void LineRemovalForm_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is set in the designer, so the form sees these keys before the focused
            // control; Escape takes the same path as the Cancel button.
            if (e.KeyCode == Keys.Escape)
            {
                buttonCancel_Click(this, new EventArgs());
                return;
            }

            if (e.KeyCode == Keys.Delete)
            {
                // Delete removes a region from the preview, which has RegionSupport enabled.
                m_PreviewLineRemoval.RemoveRegion();
                return;
            }
        }

        /// <summary>
        /// Handler for form shown
        /// </summary>
        private void LineRemovalForm_Shown(object sender, EventArgs e)
        {
            // Passes the dialog title to the child controls.
            m_PreviewLineRemoval.Text = Text;
            m_CustomCoordinateVert.Text = Text;
            m_CustomCoordinateHorz.Text = Text;
            // Hooked before the load, so filter changes coming from the preview are followed from
            // the start.
            m_PreviewLineRemoval.FilterChanged += new EventHandler<FilterChangedEventArgs>(FilterStateChanged);
            // Loading the controls and then applying makes the preview's first render match the
            // caller's filter.
            GetStateFromFilter();
            ApplySettings();
            // Hooked only after the load, so setting the coordinates during GetStateFromFilter
            // does not write into the filter.
            m_CustomCoordinateVert.CoordinatesChanged += new EventHandler(CoordinatesChanged);
            m_CustomCoordinateHorz.CoordinatesChanged += new EventHandler(CoordinatesChanged);
        }

        /// <summary>
        /// Handler for form change event
        /// </summary>
        private void checkHorzEnable_CheckedChanged(object sender, EventArgs e)
        {
            // Refreshes the enabled states first, then applies the setting.
            UpdateHorizontalGroupBox();
            FilterSettingsChanged(sender, e);
        }

        /// <summary>
        /// Handler for form change event
        /// </summary>
        private void checkVertEnable_CheckedChanged(object sender, EventArgs e)
        {
            UpdateVerticalGroupBox();
            FilterSettingsChanged(sender, e);
        }

        /// <summary>
        /// Cancel
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Clears the result, so FilterObject returns null after Cancel.
            m_Filter = null;
            // Unhooked before the undo request, so the preview can no longer push a filter into
            // the form while changes are being undone.
            m_PreviewLineRemoval.FilterChanged -= new EventHandler<FilterChangedEventArgs>(FilterStateChanged);
            // An undo is requested only when the preview reports that the filter state changed.
            if (m_PreviewLineRemoval.FilterStateChanged)
            {
                PixIpFilterManager.FilterChanged(null, FilterState.UndoChanges);
            }
            m_PreviewLineRemoval.ImageResolutionChanged -= new EventHandler<ImageChangedEventArgs>(RefImageChanged);
            m_CustomCoordinateVert.CoordinatesChanged -= new EventHandler(CoordinatesChanged);
            m_CustomCoordinateHorz.CoordinatesChanged -= new EventHandler(CoordinatesChanged);
            // Also closes the dialog when this handler is reached through the Escape key.
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Handler for form change event
        /// </summary>
        private void comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Both curvature combos share this handler; it applies the settings only if either
            // selection differs from the indices recorded at the last apply or reload.
            if (m_PrevHorzCurvature != comboBoxHorzCurvature.SelectedIndex ||
                m_PrevVertCurvature != comboBoxVertCurvature.SelectedIndex)
            {
                FilterSettingsChanged(sender, e);
            }
        }

        /// <summary>
        /// Handler for form change event
        /// </summary>
        private void checkHorzStraightLine_CheckedChanged(object sender, EventArgs e)
        {
            UpdateHorizontalGroupBox();
            FilterSettingsChanged(sender, e);
        }

        /// <summary>
        /// Handler for form change event
        /// </summary>
        private void checkVertStraightLine_CheckedChanged(object sender, EventArgs e)
        {
            UpdateVerticalGroupBox();
            FilterSettingsChanged(sender, e);
        }

        /// <summary>
        /// Handler for form change event
        /// </summary>
        private void radioButtonMode_CheckedChanged(object sender, EventArgs e)
        {
            // Moving the selection raises CheckedChanged on both the old and the new button; only
            // the newly checked one acts, so each mode change is applied once.
            RadioButton radioButton = sender as RadioButton;
            if (radioButton != null && radioButton.Checked)
            {
                FilterSettingsChanged(sender, e);
            }
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit dispose, not during
            // finalization.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LineRemovalForm));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.radioButtonReconstructForms = new System.Windows.Forms.RadioButton();
            this.radioButtonReconstructLines = new System.Windows.Forms.RadioButton();
            this.radioButtonRemoveLines = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.m_CustomCoordinateHorz = new ZaldeRix.PixIp.Dialogs.CustomCoordinatesControl();
            this.comboBoxHorzCurvature = new System.Windows.Forms.ComboBox();
            this.checkHorzStraightLine = new System.Windows.Forms.CheckBox();
            this.checkHorzEnable = new System.Windows.Forms.CheckBox();
            this.labelHorzCurvature = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.m_CustomCoordinateVert = new ZaldeRix.PixIp.Dialogs.CustomCoordinatesControl();
            this.comboBoxVertCurvature = new System.Windows.Forms.ComboBox();
            this.labelVertCurvature = new System.Windows.Forms.Label();
            this.checkVertStraightLine = new System.Windows.Forms.CheckBox();
            this.checkVertEnable = new System.Windows.Forms.CheckBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.previewPanel = new System.Windows.Forms.Panel();
            this.previewGroupBox = new System.Windows.Forms.GroupBox();
            this.m_PreviewLineRemoval = new ZaldeRix.PixIp.Dialogs.PreviewControl();
            this.lineRemovalGroupBox = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.previewPanel.SuspendLayout();
            this.previewGroupBox.SuspendLayout();
            this.lineRemovalGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.radioButtonReconstructForms);
            this.groupBox1.Controls.Add(this.radioButtonReconstructLines);
            this.groupBox1.Controls.Add(this.radioButtonRemoveLines);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // radioButtonReconstructForms
            // 
            resources.ApplyResources(this.radioButtonReconstructForms, "radioButtonReconstructForms");
            this.radioButtonReconstructForms.Name = "radioButtonReconstructForms";
            this.radioButtonReconstructForms.TabStop = true;
            this.radioButtonReconstructForms.UseVisualStyleBackColor = true;
            this.radioButtonReconstructForms.CheckedChanged += new System.EventHandler(this.radioButtonMode_CheckedChanged);
            // 
            // radioButtonReconstructLines
            // 
            resources.ApplyResources(this.radioButtonReconstructLines, "radioButtonReconstructLines");
            this.radioButtonReconstructLines.Name = "radioButtonReconstructLines";
            this.radioButtonReconstructLines.TabStop = true;
            this.radioButtonReconstructLines.UseVisualStyleBackColor = true;
            this.radioButtonReconstructLines.CheckedChanged += new System.EventHandler(this.radioButtonMode_CheckedChanged);
            // 
            // radioButtonRemoveLines
            // 
            resources.ApplyResources(this.radioButtonRemoveLines, "radioButtonRemoveLines");
            this.radioButtonRemoveLines.Name = "radioButtonRemoveLines";
            this.radioButtonRemoveLines.TabStop = true;
            this.radioButtonRemoveLines.UseVisualStyleBackColor = true;
            this.radioButtonRemoveLines.CheckedChanged += new System.EventHandler(this.radioButtonMode_CheckedChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.m_CustomCoordinateHorz);
            this.groupBox2.Controls.Add(this.comboBoxHorzCurvature);
            this.groupBox2.Controls.Add(this.checkHorzStraightLine);
            this.groupBox2.Controls.Add(this.checkHorzEnable);
            this.groupBox2.Controls.Add(this.labelHorzCurvature);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // m_CustomCoordinateHorz
            // 
            this.m_CustomCoordinateHorz.Distance1MinimumValueState = ZaldeRix.PixIp.Dialogs.UpDownMinimumValueState.NegativeNotAllowed;
            this.m_CustomCoordinateHorz.Distance2MinimumValueState = ZaldeRix.PixIp.Dialogs.UpDownMinimumValueState.NegativeNotAllowed;
            this.m_CustomCoordinateHorz.Distance3MinimumValueState = ZaldeRix.PixIp.Dialogs.UpDownMinimumValueState.NegativeNotAllowed;
            this.m_CustomCoordinateHorz.Distance4MinimumValueState = ZaldeRix.PixIp.Dialogs.UpDownMinimumValueState.NegativeNotAllowed;
            this.m_CustomCoordinateHorz.EnableDistance1 = true;
            this.m_CustomCoordinateHorz.EnableDistance2 = true;
            this.m_CustomCoordinateHorz.EnableDistance3 = false;
            this.m_CustomCoordinateHorz.EnableDistance4 = false;
            this.m_CustomCoordinateHorz.ExpandedForm = false;
            resources.ApplyResources(this.m_CustomCoordinateHorz, "m_CustomCoordinateHorz");
            this.m_CustomCoordinateHorz.Name = "m_CustomCoordinateHorz";
            this.m_CustomCoordinateHorz.XResolution = 0;
            // 
            // comboBoxHorzCurvature
            // 
            this.comboBoxHorzCurvature.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxHorzCurvature.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxHorzCurvature, "comboBoxHorzCurvature");
            this.comboBoxHorzCurvature.Name = "comboBoxHorzCurvature";
            this.comboBoxHorzCurvature.SelectedIndexChanged += new System.EventHandler(this.comboBox_SelectedIndexChanged);
            // 
            // checkHorzStraightLine
            // 
            resources.ApplyResources(this.checkHorzStraightLine, "checkHorzStraightLine");
            this.checkHorzStraightLine.Name = "checkHorzStraightLine";
            this.checkHorzStraightLine.UseVisualStyleBackColor = true;
            this.checkHorzStraightLine.CheckedChanged += new System.EventHandler(this.checkHorzStraightLine_CheckedChanged);
            // 
            // checkHorzEnable
            // 
            resources.ApplyResources(this.checkHorzEnable, "checkHorzEnable");
            this.checkHorzEnable.Name = "checkHorzEnable";
            this.checkHorzEnable.UseVisualStyleBackColor = true;
            this.checkHorzEnable.CheckedChanged += new System.EventHandler(this.checkHorzEnable_CheckedChanged);
            // 
            // labelHorzCurvature
            // 
            resources.ApplyResources(this.labelHorzCurvature, "labelHorzCurvature");
            this.labelHorzCurvature.Name = "labelHorzCurvature";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.m_CustomCoordinateVert);
            this.groupBox3.Controls.Add(this.comboBoxVertCurvature);
            this.groupBox3.Controls.Add(this.labelVertCurvature);
            this.groupBox3.Controls.Add(this.checkVertStraightLine);
            this.groupBox3.Controls.Add(this.checkVertEnable);
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // m_CustomCoordinateVert
            // 
            this.m_CustomCoordinateVert.Distance1MinimumValueState = ZaldeRix.PixIp.Dialogs.UpDownMinimumValueState.NegativeNotAllowed;
            this.m_CustomCoordinateVert.Distance2MinimumValueState = ZaldeRix.PixIp.Dialogs.UpDownMinimumValueState.NegativeNotAllowed;
            this.m_CustomCoordinateVert.Distance3MinimumValueState = ZaldeRix.PixIp.Dialogs.UpDownMinimumValueState.NegativeNotAllowed;
            this.m_CustomCoordinateVert.Distance4MinimumValueState = ZaldeRix.PixIp.Dialogs.UpDownMinimumValueState.NegativeNotAllowed;
            this.m_CustomCoordinateVert.EnableDistance1 = true;
            this.m_CustomCoordinateVert.EnableDistance2 = true;
            this.m_CustomCoordinateVert.EnableDistance3 = false;
            this.m_CustomCoordinateVert.EnableDistance4 = false;
            this.m_CustomCoordinateVert.ExpandedForm = false;
            resources.ApplyResources(this.m_CustomCoordinateVert, "m_CustomCoordinateVert");
            this.m_CustomCoordinateVert.Name = "m_CustomCoordinateVert";
            this.m_CustomCoordinateVert.XResolution = 0;
            // 
            // comboBoxVertCurvature
            // 
            this.comboBoxVertCurvature.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxVertCurvature.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxVertCurvature, "comboBoxVertCurvature");
            this.comboBoxVertCurvature.Name = "comboBoxVertCurvature";
            this.comboBoxVertCurvature.SelectedIndexChanged += new System.EventHandler(this.comboBox_SelectedIndexChanged);
            // 
            // labelVertCurvature
            // 
            resources.ApplyResources(this.labelVertCurvature, "labelVertCurvature");
            this.labelVertCurvature.Name = "labelVertCurvature";
            // 
            // checkVertStraightLine
            // 
            resources.ApplyResources(this.checkVertStraightLine, "checkVertStraightLine");
            this.checkVertStraightLine.Name = "checkVertStraightLine";
            this.checkVertStraightLine.UseVisualStyleBackColor = true;
            this.checkVertStraightLine.CheckedChanged += new System.EventHandler(this.checkVertStraightLine_CheckedChanged);
            // 
            // checkVertEnable
            // 
            resources.ApplyResources(this.checkVertEnable, "checkVertEnable");
            this.checkVertEnable.Name = "checkVertEnable";
            this.checkVertEnable.UseVisualStyleBackColor = true;
            this.checkVertEnable.CheckedChanged += new System.EventHandler(this.checkVertEnable_CheckedChanged);
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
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
            this.previewGroupBox.Controls.Add(this.m_PreviewLineRemoval);
            this.previewGroupBox.Name = "previewGroupBox";
            this.previewGroupBox.TabStop = false;
            // 
            // m_PreviewLineRemoval
            // 
            resources.ApplyResources(this.m_PreviewLineRemoval, "m_PreviewLineRemoval");
            this.m_PreviewLineRemoval.ApplyFilterChanging = true;
            this.m_PreviewLineRemoval.BackColor = System.Drawing.SystemColors.Control;
            this.m_PreviewLineRemoval.Image = null;
            this.m_PreviewLineRemoval.Name = "m_PreviewLineRemoval";
            this.m_PreviewLineRemoval.RegionSupport = true;
            // 
            // lineRemovalGroupBox
            // 
            this.lineRemovalGroupBox.Controls.Add(this.groupBox1);
            this.lineRemovalGroupBox.Controls.Add(this.groupBox2);
            this.lineRemovalGroupBox.Controls.Add(this.groupBox3);
            resources.ApplyResources(this.lineRemovalGroupBox, "lineRemovalGroupBox");
            this.lineRemovalGroupBox.Name = "lineRemovalGroupBox";
            this.lineRemovalGroupBox.TabStop = false;
            // 
            // LineRemovalForm
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lineRemovalGroupBox);
            this.Controls.Add(this.previewPanel);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.KeyPreview = true;
            this.MinimizeBox = false;
            this.Name = "LineRemovalForm";
            this.ShowInTaskbar = false;
            this.Shown += new System.EventHandler(this.LineRemovalForm_Shown);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.LineRemovalForm_KeyDown);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.previewPanel.ResumeLayout(false);
            this.previewGroupBox.ResumeLayout(false);
            this.lineRemovalGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
