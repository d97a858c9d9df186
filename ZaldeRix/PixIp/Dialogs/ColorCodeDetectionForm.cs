/*
 * Provides a Windows Forms dialog that edits a copy of a ColorCodeDetection filter and shows its
 * effect in a live preview. The caller assigns FilterObject, which stores a clone. When the form
 * is shown, the filter's values are loaded into the controls, event handlers are attached, and the
 * filter is sent to the preview. After that, each finished edit runs FilterSettingsChanged, which
 * copies the control values into the filter and re-applies it to the preview. The m_RestoreState
 * flag keeps events raised while controls are being filled from writing back into the filter. OK
 * and Cancel both detach the handlers; Cancel also drops the filter and can request an undo.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using ZaldeRix.PixCore;
using ZaldeRix.PixIp.Dialogs.Properties;

namespace ZaldeRix.PixIp.Dialogs
{
    /// <summary>
    /// Generates dialog for ColorCodeDetection filter.
    /// </summary>
    [PixIpPropertyFrameAttribute("ColorCodeDetection")]
    public class ColorCodeDetectionForm : Form, IPixIpFilterForm
    {
        /// <summary>
        /// Holds <see cref="ColorCodeDetection" /> filter
        /// </summary>
        private ColorCodeDetection m_Filter;

        /// <summary>
        /// Holds ColorDialog to define barcode Color criter
        /// </summary>
        private ColorDialog m_ColorChangeDialog;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupColor;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.RadioButton radioColor;
        private System.Windows.Forms.RadioButton radioSaturation;
        private System.Windows.Forms.Button buttonChange;
        private System.Windows.Forms.PictureBox pictureColor;
        private System.Windows.Forms.Label labelSensitivity;
        /// <summary>
        /// Range 0 to 100, with the minimum left at the TrackBar default of 0; mirrors
        /// Filter.ColorSensitivity.
        /// </summary>
        private System.Windows.Forms.TrackBar trackSensitivity;
        private System.Windows.Forms.Label labelSensitivityCurr;
        private System.Windows.Forms.Label labelSaturationCurr;
        /// <summary>
        /// Range 0 to 255; mirrors Filter.MarkSaturation, and is enabled only while radioSaturation
        /// is checked.
        /// </summary>
        private System.Windows.Forms.TrackBar trackSaturation;
        private PreviewControl m_PreviewColorCodeDetection;
        private System.Windows.Forms.Panel previewPanel;
        private System.Windows.Forms.GroupBox previewGroupBox;
        private System.Windows.Forms.GroupBox colorCodeSettingsGroupBox;
        private System.Windows.Forms.GroupBox groupSize;
        /// <summary>
        /// Only Distance1 (mark size) and Distance2 (merging distance) are enabled; slots 3 and 4
        /// are disabled in the designer and get empty names in the constructor.
        /// </summary>
        private CustomCoordinatesControl m_CustomCoordinate;

        /// <summary>
        /// Default constructor
        /// </summary>
        public ColorCodeDetectionForm()
        {
            InitializeComponent();
            m_CustomCoordinate.SetCoordinateNames(new System.Collections.ObjectModel.Collection<string>(new[]{Resources.MinimumSize,Resources.MergingDistance,"",""}));
        }

        #region IPixIpFilterForm Members

        /// <summary>
        /// Filter that owns this form
        /// </summary>
        public PixIpFilter FilterObject
        {
            get
            {
                return m_Filter;
            }
            set
            {
                // Storing a clone keeps the caller's filter untouched until OK. The "as" cast
                // yields null for any other filter type, which is reported as a PixException.
                m_Filter = value.Clone() as ColorCodeDetection;
                if (m_Filter == null)
                {
                    throw new PixException(Resources.IncorrectFilterTypeException);
                }
            }
        }

        /// <summary>
        /// state of the dialog
        /// </summary>
        bool m_Expanded = true;

        /// <summary>
        /// gets/sets the <see cref="Form"/> state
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

                    this.previewPanel.Visible = value;
                    // Collapsing subtracts the preview panel's minimum width (260) from the form's
                    // minimum width, and expanding adds it back. For example, a minimum width of
                    // 600 becomes 340 when collapsed, and the form width snaps to it.
                    this.MinimumSize = new System.Drawing.Size(this.MinimumSize.Width + (value ? 1 : -1) * this.previewPanel.MinimumSize.Width, this.MinimumSize.Height);
                    this.Size = new System.Drawing.Size(this.MinimumSize.Width, this.Size.Height);
                    // A MaximumSize of (0,0) removes the limit. When collapsed, width and height
                    // are locked to the current size.
                    if (value) this.MaximumSize = new System.Drawing.Size(0, 0);
                    else this.MaximumSize = new System.Drawing.Size(this.MinimumSize.Width, this.Size.Height);

                    ApplySettings();
                }
            }
        }

        public PixImage Image
        {
            get
            {
                return m_PreviewColorCodeDetection.Image;
            }
            set
            {
                if (value != null)
                {
                    // The preview receives its own copy, so later changes to the caller's image do
                    // not reach it; a null value is ignored.
                    m_PreviewColorCodeDetection.Image = value.Clone();
                }
            }
        }

        public string ImagePath { set { m_PreviewColorCodeDetection.ImagePath = value; } }

        #endregion

        private ColorCodeDetection Filter
        {
            get
            {
                // Lazily creates a default filter when none is held, for example after Cancel has
                // cleared m_Filter. FilterObject, by contrast, returns the raw field and may
                // return null.
                if (m_Filter == null) m_Filter = new ColorCodeDetection();
                return m_Filter;
            }
        }

        private System.Windows.Forms.ColorDialog ColorChangeDialog
        {
            get
            {
                if (m_ColorChangeDialog == null) m_ColorChangeDialog = new System.Windows.Forms.ColorDialog();
                return m_ColorChangeDialog;
            }
        }

        /// <summary>
        /// Starts true so that CheckedChanged and similar events raised during InitializeComponent
        /// and before Shown do not write into the filter.
        /// </summary>
        private bool m_RestoreState = true;
        /// <summary>
        /// Method <see cref="GetStateFromFilter" /> gets filter state from <see cref="m_Filter" /> and restores it in the dialog.
        /// </summary>
        private void GetStateFromFilter()
        {
            m_RestoreState = true;
            // TrackBar.Value throws ArgumentOutOfRangeException for values outside the designer
            // range (0..255 here, 0..100 below).
            trackSaturation.Value = Filter.MarkSaturation;
            labelSaturationCurr.Text = Filter.MarkSaturation.ToString(CultureInfo.CurrentCulture);

            trackSensitivity.Value = Filter.ColorSensitivity;
            labelSensitivityCurr.Text = Filter.ColorSensitivity.ToString(CultureInfo.CurrentCulture);

            radioColor.Checked = Filter.ColorDefined;
            radioSaturation.Checked = !Filter.ColorDefined;

            pictureColor.BackColor = Filter.MarkColor;

            m_CustomCoordinate.SetCoordinates(Filter.MarkSize, Filter.MergingDistance);
            
            // Cleared only after every control is set, so FilterSettingsChanged ignores the events
            // raised by the assignments above.
            m_RestoreState = false;
        }

        /// <summary>
        /// Method <see cref="SetStateToFilter" /> puts filter state into <see cref="m_Filter" />.
        /// </summary>
        private bool SetStateToFilter()
        {
            Filter.MarkSaturation = trackSaturation.Value;
            Filter.ColorSensitivity = trackSensitivity.Value;

            Filter.ColorDefined = radioColor.Checked;
            Filter.MarkColor = pictureColor.BackColor;
            
            Filter.MarkSize = m_CustomCoordinate.Distance1;
            Filter.MergingDistance = m_CustomCoordinate.Distance2;
            
            // Always returns true, so buttonOK_Click always goes on to close the dialog.
            return true;
        }

        private void ApplySettings()
        {
            // Uses FilterObject rather than Filter so that no default filter is created just for
            // previewing; with no filter, the preview is left as is.
            if (FilterObject != null) m_PreviewColorCodeDetection.SetFilter(FilterObject);
        }

        private void CoordinatesChanged(object sender, EventArgs e)
        {
            try
            {
                // These setters can throw ArgumentOutOfRangeException. In that case the message is
                // shown with the form title and the preview is not refreshed.
                Filter.MarkSize = m_CustomCoordinate.Distance1;
                Filter.MergingDistance = m_CustomCoordinate.Distance2;
                FilterSettingsChanged(sender, e);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, this.Text);
            }
        }

        private void ImageChanged(object sender, ImageChangedEventArgs e)
        {
            // Keeps the coordinate control in step with the horizontal resolution of the preview
            // image.
            m_CustomCoordinate.XResolution = (double)e.XResolution;
        }

        private void FilterStateChanged(object sender, FilterChangedEventArgs e)
        {
            // The setter clones the filter the preview reports, then the controls are reloaded
            // under the m_RestoreState guard.
            FilterObject = e.Filter;
            GetStateFromFilter();
        }

        #region event handlers
        private void FilterSettingsChanged(object sender, EventArgs e)
        {
            // Edits are written back only once restoring has finished.
            if (!m_RestoreState)
            {
                SetStateToFilter();
                ApplySettings();
            }
        }

        private void radioColor_CheckedChanged(object sender, EventArgs e)
        {
            // Both radio handlers compute the same enabled states from radioSaturation. When the
            // selection switches, each button raises CheckedChanged, but only the newly checked
            // one triggers a filter update, so it runs once.
            trackSaturation.Enabled = radioSaturation.Checked;
            trackSensitivity.Enabled = !radioSaturation.Checked;
            pictureColor.Enabled = !radioSaturation.Checked;
            buttonChange.Enabled = !radioSaturation.Checked;
            labelSensitivity.Enabled = !radioSaturation.Checked;

            if (((RadioButton)sender).Checked) FilterSettingsChanged(sender, e);
        }

        private void radioSaturation_CheckedChanged(object sender, EventArgs e)
        {
            trackSaturation.Enabled = radioSaturation.Checked;
            trackSensitivity.Enabled = !radioSaturation.Checked;
            pictureColor.Enabled = !radioSaturation.Checked;
            buttonChange.Enabled = !radioSaturation.Checked;
            labelSensitivity.Enabled = !radioSaturation.Checked;

            if (((RadioButton)sender).Checked) FilterSettingsChanged(sender, e);
        }

        /// <summary>
        /// Order matters: preview events are attached first, the controls are then filled, and the
        /// coordinate handler is attached only afterwards, so SetCoordinates in GetStateFromFilter
        /// does not push values back into the filter.
        /// </summary>
        private void ColorCodeDetectionForm_Shown(object sender, EventArgs e)
        {
            m_PreviewColorCodeDetection.Text = Text;
            m_CustomCoordinate.Text = Text;
            
            m_PreviewColorCodeDetection.FilterChanged += FilterStateChanged;
            m_PreviewColorCodeDetection.ImageResolutionChanged += ImageChanged;

            GetStateFromFilter();

            // enables coordinates events
            m_CustomCoordinate.CoordinatesChanged += CoordinatesChanged;
            
            // Produces the first preview with the loaded settings.
            ApplySettings();
        }

        private void buttonChange_Click(object sender, EventArgs e)
        {
            // The color dialog is created once and reused across clicks, starting from the current
            // swatch color.
            ColorDialog cd = ColorChangeDialog;
            cd.Color = pictureColor.BackColor;

            // Nothing is applied if the user cancels or picks the same color.
            if( cd.ShowDialog() == DialogResult.OK && cd.Color != pictureColor.BackColor )
            {
                pictureColor.BackColor = cd.Color;
                FilterSettingsChanged( sender, e );
            }
        }

        private void trackSensitivity_ValueChanged(object sender, EventArgs e)
        {
            // Only the label follows the drag. The filter is updated on MouseCaptureChanged or
            // KeyUp (wired in the designer), so the preview is not re-run at every step.
            labelSensitivityCurr.Text = trackSensitivity.Value.ToString(CultureInfo.CurrentCulture);
        }

        private void trackSaturation_ValueChanged(object sender, EventArgs e)
        {
            labelSaturationCurr.Text = trackSaturation.Value.ToString( CultureInfo.CurrentCulture );
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            if (SetStateToFilter())
            {
                m_PreviewColorCodeDetection.FilterChanged -= FilterStateChanged;
                m_PreviewColorCodeDetection.ImageResolutionChanged -= ImageChanged;
                m_CustomCoordinate.CoordinatesChanged -= CoordinatesChanged;
                // Handlers are detached before closing. The result is OK only if the preview
                // reports a changed filter state or the form is collapsed; otherwise it is Cancel.
                DialogResult = m_PreviewColorCodeDetection.FilterStateChanged || !Expanded ? DialogResult.OK : DialogResult.Cancel;
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Clears the edited copy so FilterObject returns null afterwards.
            m_Filter = null;
            // Detached before the undo request, so a FilterChanged raised during the undo does not
            // reload m_Filter.
            m_PreviewColorCodeDetection.FilterChanged -= FilterStateChanged;
            if (m_PreviewColorCodeDetection.FilterStateChanged) PixIpFilterManager.FilterChanged(null, FilterState.UndoChanges);
            
            m_PreviewColorCodeDetection.ImageResolutionChanged -= ImageChanged;
            m_CustomCoordinate.CoordinatesChanged -= CoordinatesChanged;
            DialogResult = DialogResult.Cancel;
        }

        private void ColorCodeDetectionForm_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is set, so the form sees Escape before its child controls, and Escape
            // takes the same path as the Cancel button.
            if (e.KeyCode == Keys.Escape)
            {
                buttonCancel_Click(this, new EventArgs());
                return;
            }
            // Delete removes the selected region from the preview, which has RegionSupport
            // enabled.
            if (e.KeyCode == Keys.Delete)
                m_PreviewColorCodeDetection.RemoveRegion();
        }
        
        private void track_KeyUp(object sender, KeyEventArgs e)
        {
            // KeyUp also fires for keys that do not move the slider, such as Tab. Comparing with
            // the filter's values skips re-applying when nothing changed.
            if (Filter.MarkSaturation != trackSaturation.Value || Filter.ColorSensitivity != trackSensitivity.Value)
            {
                FilterSettingsChanged(sender, e);
            }
        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only on explicit disposal; the base class then releases the
            // form itself.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ColorCodeDetectionForm));
            this.groupColor = new System.Windows.Forms.GroupBox();
            this.labelSaturationCurr = new System.Windows.Forms.Label();
            this.trackSaturation = new System.Windows.Forms.TrackBar();
            this.labelSensitivityCurr = new System.Windows.Forms.Label();
            this.trackSensitivity = new System.Windows.Forms.TrackBar();
            this.labelSensitivity = new System.Windows.Forms.Label();
            this.buttonChange = new System.Windows.Forms.Button();
            this.pictureColor = new System.Windows.Forms.PictureBox();
            this.radioSaturation = new System.Windows.Forms.RadioButton();
            this.radioColor = new System.Windows.Forms.RadioButton();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.previewPanel = new System.Windows.Forms.Panel();
            this.previewGroupBox = new System.Windows.Forms.GroupBox();
            this.m_PreviewColorCodeDetection = new PreviewControl();
            this.colorCodeSettingsGroupBox = new System.Windows.Forms.GroupBox();
            this.groupSize = new System.Windows.Forms.GroupBox();
            this.m_CustomCoordinate = new CustomCoordinatesControl();
            this.groupColor.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackSaturation)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackSensitivity)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureColor)).BeginInit();
            this.previewPanel.SuspendLayout();
            this.previewGroupBox.SuspendLayout();
            this.colorCodeSettingsGroupBox.SuspendLayout();
            this.groupSize.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupColor
            // 
            this.groupColor.Controls.Add(this.labelSaturationCurr);
            this.groupColor.Controls.Add(this.trackSaturation);
            this.groupColor.Controls.Add(this.labelSensitivityCurr);
            this.groupColor.Controls.Add(this.trackSensitivity);
            this.groupColor.Controls.Add(this.labelSensitivity);
            this.groupColor.Controls.Add(this.buttonChange);
            this.groupColor.Controls.Add(this.pictureColor);
            this.groupColor.Controls.Add(this.radioSaturation);
            this.groupColor.Controls.Add(this.radioColor);
            resources.ApplyResources(this.groupColor, "groupColor");
            this.groupColor.Name = "groupColor";
            this.groupColor.TabStop = false;
            // 
            // labelSaturationCurr
            // 
            resources.ApplyResources(this.labelSaturationCurr, "labelSaturationCurr");
            this.labelSaturationCurr.Name = "labelSaturationCurr";
            // 
            // trackSaturation
            // 
            resources.ApplyResources(this.trackSaturation, "trackSaturation");
            this.trackSaturation.LargeChange = 10;
            this.trackSaturation.Maximum = 255;
            this.trackSaturation.Name = "trackSaturation";
            this.trackSaturation.TickFrequency = 10;
            this.trackSaturation.MouseCaptureChanged += new System.EventHandler(this.FilterSettingsChanged);
            this.trackSaturation.ValueChanged += new System.EventHandler(this.trackSaturation_ValueChanged);
            this.trackSaturation.KeyUp += new System.Windows.Forms.KeyEventHandler(this.track_KeyUp);
            // 
            // labelSensitivityCurr
            // 
            resources.ApplyResources(this.labelSensitivityCurr, "labelSensitivityCurr");
            this.labelSensitivityCurr.Name = "labelSensitivityCurr";
            // 
            // trackSensitivity
            // 
            resources.ApplyResources(this.trackSensitivity, "trackSensitivity");
            this.trackSensitivity.Maximum = 100;
            this.trackSensitivity.Name = "trackSensitivity";
            this.trackSensitivity.TickFrequency = 5;
            this.trackSensitivity.MouseCaptureChanged += new System.EventHandler(this.FilterSettingsChanged);
            this.trackSensitivity.ValueChanged += new System.EventHandler(this.trackSensitivity_ValueChanged);
            this.trackSensitivity.KeyUp += new System.Windows.Forms.KeyEventHandler(this.track_KeyUp);
            // 
            // labelSensitivity
            // 
            resources.ApplyResources(this.labelSensitivity, "labelSensitivity");
            this.labelSensitivity.Name = "labelSensitivity";
            // 
            // buttonChange
            // 
            resources.ApplyResources(this.buttonChange, "buttonChange");
            this.buttonChange.Name = "buttonChange";
            this.buttonChange.UseVisualStyleBackColor = true;
            this.buttonChange.Click += new System.EventHandler(this.buttonChange_Click);
            // 
            // pictureColor
            // 
            this.pictureColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.pictureColor, "pictureColor");
            this.pictureColor.Name = "pictureColor";
            this.pictureColor.TabStop = false;
            // 
            // radioSaturation
            // 
            resources.ApplyResources(this.radioSaturation, "radioSaturation");
            this.radioSaturation.Name = "radioSaturation";
            this.radioSaturation.TabStop = true;
            this.radioSaturation.UseVisualStyleBackColor = true;
            this.radioSaturation.CheckedChanged += new System.EventHandler(this.radioSaturation_CheckedChanged);
            // 
            // radioColor
            // 
            resources.ApplyResources(this.radioColor, "radioColor");
            this.radioColor.Name = "radioColor";
            this.radioColor.TabStop = true;
            this.radioColor.UseVisualStyleBackColor = true;
            this.radioColor.CheckedChanged += new System.EventHandler(this.radioColor_CheckedChanged);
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
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // previewPanel
            // 
            resources.ApplyResources(this.previewPanel, "previewPanel");
            this.previewPanel.Controls.Add(this.previewGroupBox);
            this.previewPanel.MinimumSize = new System.Drawing.Size(260, 349);
            this.previewPanel.Name = "previewPanel";
            // 
            // previewGroupBox
            // 
            resources.ApplyResources(this.previewGroupBox, "previewGroupBox");
            this.previewGroupBox.Controls.Add(this.m_PreviewColorCodeDetection);
            this.previewGroupBox.Name = "previewGroupBox";
            this.previewGroupBox.TabStop = false;
            // 
            // m_PreviewColorCodeDetection
            // 
            resources.ApplyResources(this.m_PreviewColorCodeDetection, "m_PreviewColorCodeDetection");
            this.m_PreviewColorCodeDetection.ApplyFilterChanging = true;
            this.m_PreviewColorCodeDetection.BackColor = System.Drawing.SystemColors.Control;
            this.m_PreviewColorCodeDetection.Image = null;
            this.m_PreviewColorCodeDetection.Name = "m_PreviewColorCodeDetection";
            this.m_PreviewColorCodeDetection.RegionSupport = true;
            // 
            // colorCodeSettingsGroupBox
            // 
            this.colorCodeSettingsGroupBox.Controls.Add(this.groupColor);
            this.colorCodeSettingsGroupBox.Controls.Add(this.groupSize);
            resources.ApplyResources(this.colorCodeSettingsGroupBox, "colorCodeSettingsGroupBox");
            this.colorCodeSettingsGroupBox.Name = "colorCodeSettingsGroupBox";
            this.colorCodeSettingsGroupBox.TabStop = false;
            // 
            // groupSize
            // 
            this.groupSize.Controls.Add(this.m_CustomCoordinate);
            resources.ApplyResources(this.groupSize, "groupSize");
            this.groupSize.Name = "groupSize";
            this.groupSize.TabStop = false;
            // 
            // m_CustomCoordinate
            // 
            this.m_CustomCoordinate.Distance1MinimumValueState = UpDownMinimumValueState.NegativeNotAllowed;
            this.m_CustomCoordinate.Distance2MinimumValueState = UpDownMinimumValueState.NegativeNotAllowed;
            this.m_CustomCoordinate.Distance3MinimumValueState = UpDownMinimumValueState.NegativeNotAllowed;
            this.m_CustomCoordinate.Distance4MinimumValueState = UpDownMinimumValueState.NegativeNotAllowed;
            this.m_CustomCoordinate.EnableDistance1 = true;
            this.m_CustomCoordinate.EnableDistance2 = true;
            this.m_CustomCoordinate.EnableDistance3 = false;
            this.m_CustomCoordinate.EnableDistance4 = false;
            this.m_CustomCoordinate.ExpandedForm = false;
            resources.ApplyResources(this.m_CustomCoordinate, "m_CustomCoordinate");
            this.m_CustomCoordinate.MinimumSize = new System.Drawing.Size(152, 102);
            this.m_CustomCoordinate.Name = "m_CustomCoordinate";
            this.m_CustomCoordinate.XResolution = 0D;
            // 
            // ColorCodeDetectionForm
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.colorCodeSettingsGroupBox);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.previewPanel);
            this.KeyPreview = true;
            this.MinimizeBox = false;
            this.Name = "ColorCodeDetectionForm";
            this.ShowInTaskbar = false;
            this.Shown += new System.EventHandler(this.ColorCodeDetectionForm_Shown);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ColorCodeDetectionForm_KeyDown);
            this.groupColor.ResumeLayout(false);
            this.groupColor.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackSaturation)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackSensitivity)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureColor)).EndInit();
            this.previewPanel.ResumeLayout(false);
            this.previewGroupBox.ResumeLayout(false);
            this.colorCodeSettingsGroupBox.ResumeLayout(false);
            this.groupSize.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
