/*
 * Edits a ScalingFilter's page height, page width and mode, and shows a live preview.
 * GetStateFromFilter fills the coordinate control and the ResAlign check box from a cloned filter
 * when the form is shown or the preview reports a new filter. Edits go back through
 * SetStateToFilter and ApplySettings, except while m_RestoreState is set during that fill.
 * Checking ResAlign disables the coordinate inputs, and unchecking re-enables them with FitPage
 * mode. OK and Cancel unhook the handlers before closing, and Cancel asks the filter manager to
 * undo preview changes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms;
using ZaldeRix.PixCore;
using ZaldeRix.PixIp;
using ZaldeRix.PixIp.Dialogs.Properties;

namespace ZaldeRix.PixIp.Dialogs
{
    [PixIpPropertyFrame("BinaryScaling")]
    public class ScalingForm : Form, IPixIpFilterForm
    {
        /// <summary>
        /// Holds the clone stored by FilterObject, or the default instance the Filter property
        /// creates when it is null.
        /// </summary>
        private ScalingFilter m_Filter;

        private IContainer components;
        private Button buttonOK;
        private Button buttonCancel;
        private GroupBox groupBox1;
        private PreviewControl m_PreviewScaling;
        private CustomCoordinatesControl m_CustomCoordinate;
        private GroupBox previewGroupBox;
        private Panel previewPanel;
        private CheckBox checkResAlignEnable;

        // if true then we are changing from filter to filter frame
        private bool m_RestoreState = true;

        // shows dialog's expended state
        private bool m_Expanded = true;

        public ScalingForm()
        {
            InitializeComponent();

            // setting filter coordinate name, just in case refreshing method
            // will not work
            m_CustomCoordinate.SetCoordinateNames(
                new Collection<String>(
                    new[] { Resources.Height, 
                            Resources.Width,
                            "",
                            ""}));

            m_PreviewScaling.ImageResolutionChanged += RefImageChanged;
        }

        public PixIpFilter FilterObject
        {
            get
            {
                return m_Filter;
            }

            set
            {
                // Stores value.Clone(); a clone that is not a ScalingFilter raises PixException.
                m_Filter = (value.Clone() as ScalingFilter);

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
                // The preview panel's minimum width (270) is added or subtracted, so a 600-wide
                // minimum becomes 330 when collapsed. Collapsing pins MaximumSize to the current
                // size, and expanding sets (0, 0) to remove the cap.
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
                if (value != null)
                {
                    m_PreviewScaling.Image = value.Clone();
                }
            }

            get
            {
                return m_PreviewScaling.Image;
            }
        }

        public string ImagePath
        {
            set
            {
                m_PreviewScaling.ImagePath = value;
            }
        }

        private ScalingFilter Filter
        {
            get
            {
                if (m_Filter == null)
                {
                    m_Filter = new ScalingFilter();
                }

                return m_Filter;
            }
        }

        /// <summary>
        /// Only height and width are loaded into the coordinates. Setting Checked can fire
        /// checkResAlignEnable_CheckedChanged, which updates Filter.Mode and the enabling, but
        /// m_RestoreState keeps that handler from committing.
        /// </summary>
        private void GetStateFromFilter()
        {
            m_RestoreState = true;

            m_CustomCoordinate.SetCoordinates(
                Filter.PageHeight,
                Filter.PageWidth);

            checkResAlignEnable.Checked = (Filter.Mode == ScalingMode.ResAlign);

            m_RestoreState = false;
        }

        /// <summary>
        /// The mode comes from the check box: checked gives ResAlign, unchecked gives FitPage.
        /// </summary>
        private bool SetStateToFilter()
        {
            Filter.PageHeight = m_CustomCoordinate.Distance1;
            Filter.PageWidth = m_CustomCoordinate.Distance2;

            Filter.Mode = checkResAlignEnable.Checked ? 
                ScalingMode.ResAlign : 
                ScalingMode.FitPage;

            return true;
        }

        private void FilterStateChanged(object sender, FilterChangedEventArgs e)
        {
            FilterObject = e.Filter;
            GetStateFromFilter();
        }

        private void ApplySettings()
        {
            if (FilterObject != null)
            {
                m_PreviewScaling.SetFilter(FilterObject);
            }
        }

        /// <summary>
        /// On ArgumentOutOfRangeException the message is shown and the control is reset to the
        /// filter's current height and width, discarding the rejected entry.
        /// </summary>
        private void CoordinatesChanged(object sender, EventArgs e)
        {
            try
            {
                Filter.PageHeight = m_CustomCoordinate.Distance1;
                Filter.PageWidth = m_CustomCoordinate.Distance2;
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

                m_CustomCoordinate.SetCoordinates(
                    Filter.PageHeight,
                    Filter.PageWidth);
            }
        }

        private void RefImageChanged(object sender, ImageChangedEventArgs e)
        {
            m_CustomCoordinate.XResolution = (double)e.XResolution;
        }

        /// <summary>
        /// Single commit point for edits. It is skipped while m_RestoreState is set, including
        /// before the first show, because the flag starts true.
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
        /// Abort is returned when the form is expanded and the preview reports no filter state
        /// change; otherwise the result is OK.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            // check that there is no error
            if (SetStateToFilter())
            {
                m_PreviewScaling.ImageResolutionChanged -= RefImageChanged;
                m_CustomCoordinate.CoordinatesChanged -= CoordinatesChanged;
                m_PreviewScaling.FilterChanged -= FilterStateChanged;

                if (!m_PreviewScaling.FilterStateChanged && Expanded)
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
        /// Escape goes through the Cancel handler, and KeyPreview lets the form see it before the
        /// focused control.
        /// </summary>
        private void ScalingForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                buttonCancel_Click(this, new EventArgs());
            }
        }

        /// <summary>
        /// CoordinatesChanged is hooked after GetStateFromFilter but before ApplySettings, so the
        /// initial SetCoordinates call does not run it.
        /// </summary>
        private void ScalingForm_Shown(object sender, EventArgs e)
        {
            m_PreviewScaling.Text = Text;
            m_CustomCoordinate.Text = Text;
            m_PreviewScaling.FilterChanged += FilterStateChanged;

            GetStateFromFilter();

            m_CustomCoordinate.CoordinatesChanged += CoordinatesChanged;
            ApplySettings();
        }

        /// <summary>
        /// Unlike OK, this does not call SetStateToFilter. The undo request is sent only if the
        /// preview reports that it changed the filter state.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            m_PreviewScaling.ImageResolutionChanged -= RefImageChanged;
            m_PreviewScaling.FilterChanged -= FilterStateChanged;
            m_CustomCoordinate.CoordinatesChanged -= CoordinatesChanged;

            if (m_PreviewScaling.FilterStateChanged)
            {
                PixIpFilterManager.FilterChanged(null, FilterState.UndoChanges);
            }

            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Sets the mode at once and toggles the coordinate control, so checking the box disables
        /// height and width entry. FilterSettingsChanged then commits and refreshes unless the
        /// state is being restored.
        /// </summary>
        private void checkResAlignEnable_CheckedChanged(object sender, EventArgs e)
        {
            Filter.Mode = checkResAlignEnable.Checked ? ScalingMode.ResAlign : ScalingMode.FitPage;
            
            if (checkResAlignEnable.Checked)
            {
                m_CustomCoordinate.Enabled = false;
            }
            else
            {
                m_CustomCoordinate.Enabled = true;
            }

            FilterSettingsChanged();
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
        /// buttonCancel skips validation. Only distances 1 and 2 are enabled, and both must be
        /// greater than zero. Region support is off in the preview, and previewPanel's minimum
        /// width of 270 is what Expanded adds or removes.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ScalingForm));
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.groupBox1 = new GroupBox();
            this.checkResAlignEnable = new CheckBox();
            this.m_CustomCoordinate = new CustomCoordinatesControl();
            this.previewGroupBox = new GroupBox();
            this.m_PreviewScaling = new PreviewControl();
            this.previewPanel = new Panel();
            this.groupBox1.SuspendLayout();
            this.previewGroupBox.SuspendLayout();
            this.previewPanel.SuspendLayout();
            this.SuspendLayout();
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
            this.groupBox1.Controls.Add(this.checkResAlignEnable);
            this.groupBox1.Controls.Add(this.m_CustomCoordinate);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // checkResAlignEnable
            // 
            resources.ApplyResources(this.checkResAlignEnable, "checkResAlignEnable");
            this.checkResAlignEnable.Name = "checkResAlignEnable";
            this.checkResAlignEnable.UseVisualStyleBackColor = true;
            this.checkResAlignEnable.CheckedChanged += new EventHandler(this.checkResAlignEnable_CheckedChanged);
            // 
            // m_CustomCoordinate
            // 
            this.m_CustomCoordinate.Distance1MinimumValueState = UpDownMinimumValueState.GreaterThanZero;
            this.m_CustomCoordinate.Distance2MinimumValueState = UpDownMinimumValueState.GreaterThanZero;
            this.m_CustomCoordinate.Distance3MinimumValueState = UpDownMinimumValueState.GreaterThanZero;
            this.m_CustomCoordinate.Distance4MinimumValueState = UpDownMinimumValueState.GreaterThanZero;
            this.m_CustomCoordinate.EnableDistance1 = true;
            this.m_CustomCoordinate.EnableDistance2 = true;
            this.m_CustomCoordinate.EnableDistance3 = false;
            this.m_CustomCoordinate.EnableDistance4 = false;
            this.m_CustomCoordinate.ExpandedForm = false;
            resources.ApplyResources(this.m_CustomCoordinate, "m_CustomCoordinate");
            this.m_CustomCoordinate.Name = "m_CustomCoordinate";
            this.m_CustomCoordinate.XResolution = 0D;
            // 
            // previewGroupBox
            // 
            resources.ApplyResources(this.previewGroupBox, "previewGroupBox");
            this.previewGroupBox.Controls.Add(this.m_PreviewScaling);
            this.previewGroupBox.Name = "previewGroupBox";
            this.previewGroupBox.TabStop = false;
            // 
            // m_PreviewScaling
            // 
            resources.ApplyResources(this.m_PreviewScaling, "m_PreviewScaling");
            this.m_PreviewScaling.ApplyFilterChanging = true;
            this.m_PreviewScaling.BackColor = System.Drawing.SystemColors.Control;
            this.m_PreviewScaling.Image = null;
            this.m_PreviewScaling.Name = "m_PreviewScaling";
            this.m_PreviewScaling.RegionSupport = false;
            // 
            // previewPanel
            // 
            resources.ApplyResources(this.previewPanel, "previewPanel");
            this.previewPanel.Controls.Add(this.previewGroupBox);
            this.previewPanel.MinimumSize = new System.Drawing.Size(270, 378);
            this.previewPanel.Name = "previewPanel";
            // 
            // ScalingForm
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.previewPanel);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.KeyPreview = true;
            this.MinimizeBox = false;
            this.Name = "ScalingForm";
            this.ShowInTaskbar = false;
            this.Shown += new EventHandler(this.ScalingForm_Shown);
            this.KeyDown += new KeyEventHandler(this.ScalingForm_KeyDown);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.previewGroupBox.ResumeLayout(false);
            this.previewPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
