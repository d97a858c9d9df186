/*
 * Edits the settings of a BinaryNoiseRemoval filter and shows a live preview. When the form is
 * shown, and whenever the preview reports a new filter, GetStateFromFilter copies a cloned filter
 * into the controls. User edits in the coordinate control, the area text box and its up-down
 * control go back through SetStateToFilter and reach the preview via ApplySettings. The
 * m_RestoreState flag blocks that write-back while the controls are being filled from the filter.
 * OK and Cancel unhook the event handlers before setting DialogResult, and Cancel also asks the
 * filter manager to undo changes the preview applied.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using ZaldeRix.PixCore;
using ZaldeRix.PixIp;
using ZaldeRix.PixIp.Dialogs.Properties;

namespace ZaldeRix.PixIp.Dialogs
{
    [PixIpPropertyFrame("BinaryNoiseRemoval")]
    public class NoiseRemovalForm : Form, IPixIpFilterForm
    {
        /// <summary>
        /// Working copy of the filter. FilterObject stores a clone here, the Filter property
        /// creates a default instance while it is null, and Cancel sets it back to null, after
        /// which FilterObject returns null.
        /// </summary>
        private BinaryNoiseRemoval m_Filter;
        /// <summary>
        /// True while textMaxArea_KeyUp pushes a typed value into upDownMaxArea, so that
        /// upDownMaxArea_ValueChanged leaves alone the text the user is still typing.
        /// </summary>
        private bool m_InternalCalculations;

        private IContainer components;
        private Label label3;
        private TextBox textMaxArea;
        private Button buttonOK;
        private Button buttonCancel;
        private GroupBox groupBox1;
        private CustomCoordinatesControl m_CustomCoordinate;
        private PreviewControl m_NoiseRemoval;
        private GroupBox previewGroupBox;
        private Panel previewPanel;
        private NumericUpDown upDownMaxArea;

        // if true then we are changing from filter to filter frame
        private bool m_RestoreState = true;

        // shows dialog's expended state
        private bool m_Expanded = true;

        /// <summary>
        /// The coordinate names set here are defaults, with the third slot blank. Only the
        /// resolution handler is hooked now; the filter and coordinate handlers are hooked in
        /// NoiseRemovalForm_Shown.
        /// </summary>
        public NoiseRemovalForm()
        {
            InitializeComponent();

            // setting filter coordinate name, just in case refreshing method
            // will not work
            m_CustomCoordinate.SetCoordinateNames(
                new Collection<String>(
                    new[] { Resources.MaxHeight, 
                            Resources.MaxWidth, 
                            "",
                            Resources.MinSeparation }));

            m_NoiseRemoval.ImageResolutionChanged += ImageChanged;
        }

        /// <summary>
        /// The setter stores value.Clone() rather than value itself and throws PixException when
        /// the clone is not a BinaryNoiseRemoval. FilterStateChanged also goes through this setter.
        /// </summary>
        public PixIpFilter FilterObject
        {
            get
            {
                return m_Filter;
            }

            set
            {
                m_Filter = (value.Clone() as BinaryNoiseRemoval);

                if (m_Filter == null)
                {
                    throw new PixException(Resources.IncorrectFilterTypeException);
                }
            }
        }

        public bool Expanded
        {
            get
            {
                return m_Expanded;
            }

            set
            {
                // Collapsing hides the preview and subtracts previewPanel.MinimumSize.Width (271)
                // from the form's minimum width, so 600 becomes 329. It then shrinks the form to
                // that width and pins MaximumSize to the current size. Expanding adds the 271
                // back, and a MaximumSize of (0, 0) lifts the cap. Setting the current value again
                // does nothing.
                if (m_Expanded != value)
                {
                    m_Expanded = value;
                    previewPanel.Visible = value;
                    MinimumSize = new System.Drawing.Size(
                        MinimumSize.Width + (value ? 1 : -1) * previewPanel.MinimumSize.Width,
                        MinimumSize.Height);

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

        public PixImage Image
        {
            set
            {
                // A null image is ignored and the preview keeps its current one; otherwise the
                // preview receives a clone.
                if (value != null)
                {
                    m_NoiseRemoval.Image = value.Clone();
                }
            }

            get
            {
                return m_NoiseRemoval.Image;
            }
        }

        public string ImagePath
        {
            set
            {
                m_NoiseRemoval.ImagePath = value;
            }
        }

        /// <summary>
        /// Creates a default filter on first use, so the control handlers can write to it before
        /// FilterObject has been set. Once created, it is also what FilterObject returns.
        /// </summary>
        private BinaryNoiseRemoval Filter
        {
            get
            {
                if (m_Filter == null)
                {
                    m_Filter = new BinaryNoiseRemoval();
                }

                return m_Filter;
            }
        }

        /// <summary>
        /// m_RestoreState is raised first, so change events fired by SetCoordinates and the up-down
        /// and text updates reach FilterSettingsChanged without writing back or refreshing the
        /// preview. Lowering it at the end enables those paths.
        /// </summary>
        private void GetStateFromFilter()
        {
            m_RestoreState = true;

            m_CustomCoordinate.SetCoordinates(
                Filter.MaxHeight,
                Filter.MaxWidth,
                Filter.MaxWidth,
                Filter.MinDist);

            upDownMaxArea.Value = Filter.MaxAreaPercent;
            textMaxArea.Text = TextAddPercent(Filter.MaxAreaPercent.ToString(CultureInfo.CurrentCulture));

            m_RestoreState = false;
        }

        /// <summary>
        /// Reads distances 1, 2 and 4 of the coordinate control, plus the area text with spaces and
        /// '%' trimmed, so "15%" is parsed as 15 in the current culture.
        /// </summary>
        private bool SetStateToFilter()
        {
            Filter.MaxHeight = m_CustomCoordinate.Distance1;
            Filter.MaxWidth = m_CustomCoordinate.Distance2;
            Filter.MinDist = m_CustomCoordinate.Distance4;

            Filter.MaxAreaPercent = Int32.Parse(TextRemovePercent(textMaxArea.Text), CultureInfo.CurrentCulture);

            return true;
        }

        /// <summary>
        /// Only leading and trailing spaces and percent signs are removed, so " 15 %" becomes "15".
        /// </summary>
        private static string TextRemovePercent(string text)
        {
            return text.Trim(new [] { ' ', '%' });
        }

        /// <summary>
        /// Strips first so an existing sign is not doubled: both "15" and "15%" give "15%".
        /// </summary>
        private static string TextAddPercent(string text)
        {
            return TextRemovePercent(text) + "%";
        }

        /// <summary>
        /// Takes a clone of the filter the preview reports, then refreshes the controls under the
        /// m_RestoreState guard.
        /// </summary>
        private void FilterStateChanged(object sender, FilterChangedEventArgs e)
        {
            FilterObject = e.Filter;
            GetStateFromFilter();
        }

        private void ApplySettings()
        {
            if (FilterObject != null)
            {
                m_NoiseRemoval.SetFilter(FilterObject);
            }
        }

        /// <summary>
        /// Writes the edited distances straight into the filter, then FilterSettingsChanged commits
        /// the full control state and refreshes the preview. An ArgumentOutOfRangeException raised
        /// here is shown in a message box titled with the form's caption.
        /// </summary>
        private void CoordinatesChanged(object sender, EventArgs e)
        {
            try
            {
                Filter.MaxHeight = m_CustomCoordinate.Distance1;
                Filter.MaxWidth = m_CustomCoordinate.Distance2;
                Filter.MinDist = m_CustomCoordinate.Distance4;

                FilterSettingsChanged();
            }
            catch (ArgumentOutOfRangeException ex)
            {
                MessageBox.Show(
                    ex.Message,
                    Text,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.None,
                    MessageBoxDefaultButton.Button1);
            }
        }

        private void ImageChanged(object sender, ImageChangedEventArgs e)
        {
            m_CustomCoordinate.XResolution = (double)e.XResolution;
        }

        /// <summary>
        /// Commits only when the up-down value differs from the filter, so a release that changed
        /// nothing does not refresh the preview.
        /// </summary>
        private void SetPersenatgeFromUpDownControl()
        {
            if (Filter.MaxAreaPercent != (int)upDownMaxArea.Value)
            {
                Filter.MaxAreaPercent = (int)upDownMaxArea.Value;
                textMaxArea.Text = TextAddPercent(Filter.MaxAreaPercent.ToString(CultureInfo.CurrentCulture));

                FilterSettingsChanged();
            }
        }

        /// <summary>
        /// Single commit point for user edits. It is skipped while m_RestoreState is set, which
        /// includes the time before the first show, because the flag starts true.
        /// </summary>
        private void FilterSettingsChanged()
        {
            if (!m_RestoreState)
            {
                SetStateToFilter();

                ApplySettings();
            }
        }

        /// <summary>
        /// Handlers are removed first, so no further preview or coordinate events reach the closing
        /// form. The result is Abort when the form is expanded and the preview has not reported a
        /// filter state change, and OK otherwise, including every collapsed case.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            // check that there is no error
            if (SetStateToFilter())
            {
                m_NoiseRemoval.FilterChanged -= FilterStateChanged;
                m_NoiseRemoval.ImageResolutionChanged -= ImageChanged;
                m_CustomCoordinate.CoordinatesChanged -= CoordinatesChanged;

                if (!m_NoiseRemoval.FilterStateChanged && Expanded)
                {
                    DialogResult = DialogResult = DialogResult.Abort;
                }
                else
                {
                    DialogResult = DialogResult = DialogResult.OK;
                }
            }
        }

        /// <summary>
        /// When focus leaves the text box, a parsed value that differs from the filter goes to
        /// upDownMaxArea. If that control rejects it, the value is clamped to its Minimum or
        /// Maximum, so with a Maximum of 100 an entry of 250 becomes 100.
        /// </summary>
        private void textMaxArea_Validating(object sender, CancelEventArgs e)
        {
            int value;

            if (Int32.TryParse(TextRemovePercent(textMaxArea.Text), out value) && (Filter.MaxAreaPercent != value))
            {
                try
                {
                    upDownMaxArea.Value = value;
                }
                catch (ArgumentOutOfRangeException)
                {
                    if (value < upDownMaxArea.Minimum)
                    {
                        upDownMaxArea.Value = upDownMaxArea.Minimum;
                    }

                    if (value > upDownMaxArea.Maximum)
                    {
                        upDownMaxArea.Value = upDownMaxArea.Maximum;
                    }
                }

                Filter.MaxAreaPercent = (int)upDownMaxArea.Value;
                FilterSettingsChanged();
            }

            // Always rewrites the text from the filter, so input that does not parse, such as
            // "abc", reverts to the last accepted value with its percent sign.
            textMaxArea.Text = TextAddPercent(Filter.MaxAreaPercent.ToString(CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// KeyPreview lets the form see keys before the focused control. Escape runs the Cancel
        /// code, and Delete asks the preview to remove its region.
        /// </summary>
        private void NoiseRemovalForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                buttonCancel_Click(this, new EventArgs());
            }
            else if (e.KeyCode == Keys.Delete)
            {
                m_NoiseRemoval.RemoveRegion();
            }
        }

        /// <summary>
        /// FilterChanged is hooked before the first load, while CoordinatesChanged is hooked only
        /// after GetStateFromFilter has called SetCoordinates, so the initial fill does not run
        /// that handler.
        /// </summary>
        private void NoiseRemovalForm_Shown(object sender, EventArgs e)
        {
            m_NoiseRemoval.Text = Text;
            m_CustomCoordinate.Text = Text;
            m_NoiseRemoval.FilterChanged += FilterStateChanged;

            GetStateFromFilter();
            ApplySettings();

            m_CustomCoordinate.CoordinatesChanged += CoordinatesChanged;
        }

        /// <summary>
        /// FilterChanged is unhooked before the undo request, so a filter report raised afterwards
        /// does not reach FilterStateChanged. The undo is requested only when the preview reports a
        /// changed filter state.
        /// </summary>
        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            m_Filter = null;
            m_NoiseRemoval.FilterChanged -= FilterStateChanged;

            if (m_NoiseRemoval.FilterStateChanged)
            {
                PixIpFilterManager.FilterChanged(null, FilterState.UndoChanges);
            }

            m_NoiseRemoval.ImageResolutionChanged -= ImageChanged;
            m_CustomCoordinate.CoordinatesChanged -= CoordinatesChanged;

            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Arrow keys only step upDownMaxArea, whose ValueChanged handler updates the text; the
        /// filter is updated on KeyUp.
        /// </summary>
        private void textMaxArea_KeyDown(object sender, KeyEventArgs e)
        {
            // up and down keys arrow changes only UpDown control value
            if (e.KeyCode == Keys.Up)
            {
                upDownMaxArea.UpButton();
            }

            if (e.KeyCode == Keys.Down)
            {
                upDownMaxArea.DownButton();
            }
        }

        /// <summary>
        /// After an arrow key, the filter follows the up-down value. For other keys the text is
        /// parsed on each release and, if it differs, goes to the filter and the up-down control.
        /// Typing "2" then "5" sets the filter to 2 and then to 25.
        /// </summary>
        private void textMaxArea_KeyUp(object sender, KeyEventArgs e)
        {
            // if were used arrow keys then text value will be changed according to the 
            // UpDown control value, what will happen in the last key up in KeyUp event
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
            {
                if (Filter.MaxAreaPercent != (int)upDownMaxArea.Value)
                {
                    Filter.MaxAreaPercent = (int)upDownMaxArea.Value;
                    textMaxArea.Text = TextAddPercent(Filter.MaxAreaPercent.ToString(CultureInfo.CurrentCulture));
                    FilterSettingsChanged();
                }
            }
            else
            {
                m_InternalCalculations = true;

                try
                {
                    int value;

                    if (int.TryParse(TextRemovePercent(textMaxArea.Text), out value) && Filter.MaxAreaPercent != value)
                    {
                        Filter.MaxAreaPercent = value;
                        upDownMaxArea.Value = Filter.MaxAreaPercent;
                        FilterSettingsChanged();
                    }
                }
                catch (ArgumentOutOfRangeException)
                {
                    // user can not use more than 3 numbers, so it is safe just ignore this exception
                }

                m_InternalCalculations = false;
            }
        }

        /// <summary>
        /// Skipped while m_InternalCalculations is set; otherwise it shows the up-down value with a
        /// percent sign.
        /// </summary>
        private void upDownMaxArea_ValueChanged(object sender, EventArgs e)
        {
            // just change text, all controls logic will be here
            if (m_InternalCalculations)
            {
                return;
            }

            textMaxArea.Text = TextAddPercent(upDownMaxArea.Value.ToString(CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// Releasing a key or the mouse on the up-down control commits its value.
        /// </summary>
        private void upDownMaxArea_KeyUp(object sender, KeyEventArgs e)
        {
            SetPersenatgeFromUpDownControl();
        }

        private void upDownMaxArea_MouseUp(object sender, MouseEventArgs e)
        {
            SetPersenatgeFromUpDownControl();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and applies their localized layout. buttonCancel has
        /// CausesValidation off, so Cancel skips textMaxArea_Validating. All four distances reject
        /// negatives, and previewPanel's minimum width of 271 is what Expanded adds or removes.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(NoiseRemovalForm));
            this.label3 = new Label();
            this.textMaxArea = new TextBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.groupBox1 = new GroupBox();
            this.upDownMaxArea = new NumericUpDown();
            this.m_CustomCoordinate = new CustomCoordinatesControl();
            this.previewGroupBox = new GroupBox();
            this.m_NoiseRemoval = new PreviewControl();
            this.previewPanel = new Panel();
            this.groupBox1.SuspendLayout();
            ((ISupportInitialize)(this.upDownMaxArea)).BeginInit();
            this.previewGroupBox.SuspendLayout();
            this.previewPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // textMaxArea
            // 
            resources.ApplyResources(this.textMaxArea, "textMaxArea");
            this.textMaxArea.Name = "textMaxArea";
            this.textMaxArea.KeyDown += new KeyEventHandler(this.textMaxArea_KeyDown);
            this.textMaxArea.KeyUp += new KeyEventHandler(this.textMaxArea_KeyUp);
            this.textMaxArea.Validating += new CancelEventHandler(this.textMaxArea_Validating);
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.CausesValidation = false;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.upDownMaxArea);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.textMaxArea);
            this.groupBox1.Controls.Add(this.m_CustomCoordinate);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // upDownMaxArea
            // 
            resources.ApplyResources(this.upDownMaxArea, "upDownMaxArea");
            this.upDownMaxArea.Name = "upDownMaxArea";
            this.upDownMaxArea.ValueChanged += new EventHandler(this.upDownMaxArea_ValueChanged);
            this.upDownMaxArea.KeyUp += new KeyEventHandler(this.upDownMaxArea_KeyUp);
            this.upDownMaxArea.MouseUp += new MouseEventHandler(this.upDownMaxArea_MouseUp);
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
            // previewGroupBox
            // 
            resources.ApplyResources(this.previewGroupBox, "previewGroupBox");
            this.previewGroupBox.Controls.Add(this.m_NoiseRemoval);
            this.previewGroupBox.Name = "previewGroupBox";
            this.previewGroupBox.TabStop = false;
            // 
            // m_NoiseRemoval
            // 
            resources.ApplyResources(this.m_NoiseRemoval, "m_NoiseRemoval");
            this.m_NoiseRemoval.ApplyFilterChanging = true;
            this.m_NoiseRemoval.BackColor = System.Drawing.SystemColors.Control;
            this.m_NoiseRemoval.Image = null;
            this.m_NoiseRemoval.Name = "m_NoiseRemoval";
            this.m_NoiseRemoval.RegionSupport = true;
            // 
            // previewPanel
            // 
            resources.ApplyResources(this.previewPanel, "previewPanel");
            this.previewPanel.Controls.Add(this.previewGroupBox);
            this.previewPanel.MinimumSize = new System.Drawing.Size(271, 382);
            this.previewPanel.Name = "previewPanel";
            // 
            // NoiseRemovalForm
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.previewPanel);
            this.KeyPreview = true;
            this.MinimizeBox = false;
            this.Name = "NoiseRemovalForm";
            this.ShowInTaskbar = false;
            this.Shown += new EventHandler(this.NoiseRemovalForm_Shown);
            this.KeyDown += new KeyEventHandler(this.NoiseRemovalForm_KeyDown);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((ISupportInitialize)(this.upDownMaxArea)).EndInit();
            this.previewGroupBox.ResumeLayout(false);
            this.previewPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
