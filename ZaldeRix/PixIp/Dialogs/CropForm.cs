/*
 * Edits a Crop filter in a dialog. The filter's mode, alignments, margin distances and fixed size
 * go into combos and two coordinate controls, edits go back into a cloned filter, and that filter
 * is sent to a preview control. The constructor fills the combo items and coordinate names, the
 * caller assigns FilterObject and Image, and the Shown handler loads the controls and then
 * attaches the change handlers. The m_RestoreState flag stops programmatic control updates from
 * writing back into the filter. OK and Cancel both detach the handlers, and Cancel also asks the
 * filter manager to undo changes the preview applied.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

using ZaldeRix.PixCore;
using ZaldeRix.PixIp.Dialogs.Properties;

namespace ZaldeRix.PixIp.Dialogs
{
    [PixIpPropertyFrame("Crop")]
    public partial class CropForm : Form, IPixIpFilterForm
    {
        // member variables
        #region Member Variables
        private Crop m_Filter;
        /// <summary>
        /// While true, FilterSettingsChanged does nothing, so change events raised by assignments
        /// in the constructor or GetStateFromFilter don't copy half-loaded control values into the
        /// filter or re-run the preview.
        /// </summary>
        private bool m_RestoreState = true;
        /// <summary>
        /// Starts true to match the designer layout, where the preview panel is visible; the
        /// Expanded setter only resizes the form when the value actually flips.
        /// </summary>
        private bool m_Expanded = true;

        /// <summary>
        /// Used whenever the filter's fixed width or height is not greater than zero, so a new
        /// filter shows 8.5 by 11 inches.
        /// </summary>
        private static readonly PixIpDistance m_DefaultFixedHeight = new PixIpDistance( 11, PixIpDistanceUnit.Inches );
        private static readonly PixIpDistance m_DefaultFixedWidth = new PixIpDistance( 8.5, PixIpDistanceUnit.Inches );
        #endregion

        // constructors & destructors
        #region Constructors
        /// <summary>
        /// A standard constructor
        /// </summary>
        public CropForm()
        {
            InitializeComponent();

            m_RestoreState = true;

            // Mode combo
            comboMode.Items.Clear();
            // Item order matters because SelectedIndex is cast directly to and from Crop.CropMode
            // in GetStateFromFilter, SetStateToFilter and comboMode_SelectedIndexChanged.
            comboMode.Items.Add( Resources.CropModeAuto );
            comboMode.Items.Add( Resources.CropModeFixed );
            comboMode.Items.Add( Resources.CropModeDetectOnly );
            comboMode.Items.Add( Resources.CropModeCropMargins );
            comboMode.Items.Add( Resources.CropModePhotoCrop );

            // Vertical alignment
            comboVertAlignment.Items.Clear();
            // Index 0 is Center, 1 Top and 2 Bottom; these indexes are cast directly to and from
            // Crop.CropVertAlignment.
            comboVertAlignment.Items.Add( Resources.Center );
            comboVertAlignment.Items.Add( Resources.Top );
            comboVertAlignment.Items.Add( Resources.Bottom );

            // Horizontal alignment
            comboHorzAlignment.Items.Clear();
            // Index 0 is Center, 1 Left and 2 Right, cast directly to and from
            // Crop.CropHorzAlignment.
            comboHorzAlignment.Items.Add( Resources.Center );
            comboHorzAlignment.Items.Add( Resources.Left );
            comboHorzAlignment.Items.Add( Resources.Right );


            // Only distances 1 and 2, the width and height, get real names; the two empty names
            // sit in the slots of distances 3 and 4, which the designer disables for this control.
            m_FixedCoordinate.SetCoordinateNames( new Collection<string> { 
                Resources.FixedWidth, 
                Resources.FixedHeight, 
                "", 
                "", 
                Resources.CustomUnits } );
            // Replaces the designer's NegativeNotAllowed so a fixed width or height must be above
            // zero, in line with the > 0 checks in FixedCoordinatesChanged.
            m_FixedCoordinate.Distance1MinimumValueState = UpDownMinimumValueState.GreaterThanZero;
            m_FixedCoordinate.Distance2MinimumValueState = UpDownMinimumValueState.GreaterThanZero;

            m_CustomCoordinate.SetCoordinateNames( new Collection<string> { 
                Resources.CoordinateTop, 
                Resources.CoordinateBottom, 
                Resources.CoordinateLeft, 
                Resources.CoordinateRight } );
            // Margins may be negative here, replacing the designer setting; distances 1 to 4 are
            // read as top, bottom, left and right.
            m_CustomCoordinate.Distance1MinimumValueState = UpDownMinimumValueState.NegativeAllowed;
            m_CustomCoordinate.Distance2MinimumValueState = UpDownMinimumValueState.NegativeAllowed;
            m_CustomCoordinate.Distance3MinimumValueState = UpDownMinimumValueState.NegativeAllowed;
            m_CustomCoordinate.Distance4MinimumValueState = UpDownMinimumValueState.NegativeAllowed;

            // Register for ImageResolutionChanged event
            m_PreviewCrop.ImageResolutionChanged += new EventHandler<ImageChangedEventArgs>( RefImageChanged );
            // From here on, control events may update the filter.
            m_RestoreState = false;
        }
        #endregion

        // properties & indexers
        #region Public Properties
        /// <summary>
        /// Get or set the filter associated with this property form.
        /// </summary>
        public PixIpFilter FilterObject
        {
            get
            {
                return m_Filter;
            }
            set
            {
                // Edits change only this clone, which the getter returns. A filter that isn't a
                // Crop gives null from the as-cast and throws.
                m_Filter = value.Clone() as Crop;
                if (m_Filter == null)
                {
                    throw new PixException( Resources.IncorrectFilterTypeException );
                }
            }
        }

        /// <summary>
        /// Get or set the current image associated with this property form.
        /// </summary>
        public PixImage Image
        {
            get
            {
                return m_PreviewCrop.Image;
            }
            set
            {
                // A null image is ignored and the current preview image is kept; otherwise the
                // preview gets a clone.
                if (value != null)
                {
                    m_PreviewCrop.Image = value.Clone();
                }
            }
        }

        /// <summary>
        /// Get or set whether the preview panel is shown.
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

                    // toggle visibility
                    previewPanel.Visible = value;

                    // change width 
                    MinimumSize = new Size( MinimumSize.Width + ((value ? 1 : -1) * previewPanel.MinimumSize.Width), MinimumSize.Height );
                    // MinimumSize has just moved by the preview panel's minimum width (276 in the
                    // designer), so a 700-wide minimum becomes 424 when collapsing. The form is
                    // snapped to that width, and MaximumSize pins it while collapsed; an empty
                    // Size removes the limit again when expanding.
                    Size = new Size( MinimumSize.Width, Size.Height );
                    MaximumSize = value ? new Size() : new Size( MinimumSize.Width, Size.Height );

                    // Sends the filter to the preview again after the layout change.
                    ApplySettings();
                }
            }
        }

        /// <summary>
        /// Set the path to the current image associated with this property form.
        /// </summary>
        public string ImagePath
        {
            set
            {
                m_PreviewCrop.ImagePath = value;
            }
        }
        #endregion

        // private methods
        #region Private Methods

        /// <summary>
        /// Private access to the filter object
        /// </summary>
        private Crop Filter
        {
            get
            {
                // Creates a default Crop on first use, so the form can read and write settings
                // even if FilterObject was never assigned.
                if (m_Filter == null)
                {
                    m_Filter = new Crop();
                }
                return m_Filter;
            }
        }

        /// <summary>
        /// Set the entire form's state to reflect the state of the underlying filter
        /// </summary>
        private void GetStateFromFilter()
        {
            // Each assignment below may raise control change events, which the flag turns into
            // no-ops.
            m_RestoreState = true;
            m_CustomCoordinate.SetCoordinates( Filter.Top, Filter.Bottom, Filter.Left, Filter.Right );
            // Stored fixed sizes that aren't positive are shown as the defaults; the filter keeps
            // its own values until the user edits.
            m_FixedCoordinate.SetCoordinates(
                Filter.FixedWidth.GetValue() > 0 ? Filter.FixedWidth : m_DefaultFixedWidth,
                Filter.FixedHeight.GetValue() > 0 ? Filter.FixedHeight : m_DefaultFixedHeight );
            comboMode.SelectedIndex = (int) Filter.Mode;
            comboVertAlignment.SelectedIndex = (int) Filter.VertAlignment;
            comboHorzAlignment.SelectedIndex = (int) Filter.HorzAlignment;
            checkSymmetry.Checked = Filter.ForceSymmetry;
            m_RestoreState = false;
        }

        /// <summary>
        /// Set the filter's state to reflect the form's display
        /// </summary>
        private bool SetStateToFilter()
        {
            // Distances 1 to 4 of the margin control map to top, bottom, left and right. The
            // method returns true on every path.
            Filter.Top = m_CustomCoordinate.Distance1;
            Filter.Bottom = m_CustomCoordinate.Distance2;
            Filter.Left = m_CustomCoordinate.Distance3;
            Filter.Right = m_CustomCoordinate.Distance4;
            Filter.Mode = (Crop.CropMode) comboMode.SelectedIndex;
            Filter.FixedWidth = m_FixedCoordinate.Distance1;
            Filter.FixedHeight = m_FixedCoordinate.Distance2;
            Filter.HorzAlignment = (Crop.CropHorzAlignment) comboHorzAlignment.SelectedIndex;
            Filter.VertAlignment = (Crop.CropVertAlignment) comboVertAlignment.SelectedIndex;
            Filter.ForceSymmetry = checkSymmetry.Checked;
            return true;
        }
        #endregion

        // event handling
        #region Private Event Handling

        private void CoordinatesChanged( object sender, EventArgs e )
        {
            try
            {
                // Margin edits are written to the filter at once, then FilterSettingsChanged
                // copies the whole form state. An ArgumentOutOfRangeException from the setters is
                // shown in a message box and not rethrown.
                Filter.Top = m_CustomCoordinate.Distance1;
                Filter.Bottom = m_CustomCoordinate.Distance2;
                Filter.Left = m_CustomCoordinate.Distance3;
                Filter.Right = m_CustomCoordinate.Distance4;
                FilterSettingsChanged( sender, e );
            }
            catch (ArgumentOutOfRangeException aore)
            {
                MessageBox.Show( aore.Message, Text, MessageBoxButtons.OK );
            }
        }

        private void FixedCoordinatesChanged( object sender, EventArgs e )
        {
            try
            {
                // Both fixed dimensions must be positive. Otherwise the user is warned and the
                // control is reset to the filter's last positive sizes or the defaults, so no zero
                // size reaches the filter from here.
                if (m_FixedCoordinate.Distance1.GetValue() > 0 && m_FixedCoordinate.Distance2.GetValue() > 0)
                {
                    Filter.FixedWidth = m_FixedCoordinate.Distance1;
                    Filter.FixedHeight = m_FixedCoordinate.Distance2;
                    FilterSettingsChanged( sender, e );
                }
                else
                {
                    MessageBox.Show( Resources.SizeException, Text, MessageBoxButtons.OK );
                    m_FixedCoordinate.SetCoordinates(
                        Filter.FixedWidth.GetValue() > 0 ? Filter.FixedWidth : m_DefaultFixedWidth,
                        Filter.FixedHeight.GetValue() > 0 ? Filter.FixedHeight : m_DefaultFixedHeight );
                }
            }
            catch (ArgumentOutOfRangeException aore)
            {
                MessageBox.Show( aore.Message, Text, MessageBoxButtons.OK );
            }
        }

        private void RefImageChanged( object sender, ImageChangedEventArgs e )
        {
            // Both coordinate controls get the preview image's horizontal resolution each time it
            // changes.
            m_CustomCoordinate.XResolution = m_FixedCoordinate.XResolution = (double)e.XResolution;
        }

        private void FilterStateChanged( object sender, FilterChangedEventArgs e )
        {
            // The setter clones the preview's filter. GetStateFromFilter then refreshes the
            // controls, and m_RestoreState keeps that refresh from writing back.
            FilterObject = e.Filter;
            GetStateFromFilter();
        }

        private void ApplySettings()
        {
            // The getter returns m_Filter without creating one, so nothing is sent before a filter
            // exists.
            if (FilterObject != null)
            {
                m_PreviewCrop.SetFilter( FilterObject );
            }
        }

        private void FilterSettingsChanged( object sender, EventArgs e )
        {
            // Ignored while the form is loading values into its controls.
            if (!m_RestoreState)
            {
                SetStateToFilter();
                ApplySettings();
            }
        }

        private void buttonOK_Click( object sender, EventArgs e )
        {
            // Handlers are detached first, so late control events can't touch the filter. The
            // result is OK when the preview reports a changed filter state, or when the preview is
            // collapsed; otherwise it is Cancel.
            if (SetStateToFilter())
            {
                m_PreviewCrop.FilterChanged -= new EventHandler<FilterChangedEventArgs>( FilterStateChanged );
                m_PreviewCrop.ImageResolutionChanged -= new EventHandler<ImageChangedEventArgs>( RefImageChanged );
                m_CustomCoordinate.CoordinatesChanged -= new EventHandler( CoordinatesChanged );
                m_FixedCoordinate.CoordinatesChanged -= new EventHandler( FixedCoordinatesChanged );
                DialogResult = (m_PreviewCrop.FilterStateChanged || !Expanded) ? DialogResult.OK : DialogResult.Cancel;
            }
        }

        private void CropForm_KeyDown( object sender, KeyEventArgs e )
        {
            if (e.KeyCode == Keys.Escape)
            {
                // Escape takes the same path as the Cancel button, including the undo request and
                // detaching the handlers.
                buttonCancel_Click( this, new EventArgs() );
            }
        }

        private void CropForm_Shown( object sender, EventArgs e )
        {
            m_PreviewCrop.Text = Text;
            m_CustomCoordinate.Text = Text;
            m_FixedCoordinate.Text = Text;
            // FilterChanged is attached before loading, but the coordinate handlers only after
            // GetStateFromFilter and ApplySettings. This keeps loaded values from triggering their
            // writes or the size warning.
            m_PreviewCrop.FilterChanged += new EventHandler<FilterChangedEventArgs>( FilterStateChanged );
            GetStateFromFilter();
            ApplySettings();
            m_FixedCoordinate.CoordinatesChanged += new EventHandler( FixedCoordinatesChanged );
            m_CustomCoordinate.CoordinatesChanged += new EventHandler( CoordinatesChanged );
        }

        private void buttonCancel_Click( object sender, EventArgs e )
        {
            m_PreviewCrop.FilterChanged -= new EventHandler<FilterChangedEventArgs>( FilterStateChanged );
            // An undo is requested only when the preview reports that its filter state changed.
            if (m_PreviewCrop.FilterStateChanged)
            {
                PixIpFilterManager.FilterChanged( null, FilterState.UndoChanges );
            }
            m_PreviewCrop.ImageResolutionChanged -= new EventHandler<ImageChangedEventArgs>( RefImageChanged );
            m_FixedCoordinate.CoordinatesChanged -= new EventHandler( FixedCoordinatesChanged );
            m_CustomCoordinate.CoordinatesChanged -= new EventHandler( CoordinatesChanged );
            DialogResult = DialogResult.Cancel;
        }

        private void combo_SelectedIndexChanged( object sender, EventArgs e )
        {
            // The filter is updated only when some combo differs from it, so a selection that
            // matches the stored value, e.g. one set during loading, doesn't re-run the preview.
            if ((int) Filter.Mode != comboMode.SelectedIndex ||
                (int) Filter.HorzAlignment != comboHorzAlignment.SelectedIndex ||
                (int) Filter.VertAlignment != comboVertAlignment.SelectedIndex)
            {
                FilterSettingsChanged( sender, e );
            }
        }

        private void comboMode_SelectedIndexChanged( object sender, EventArgs e )
        {
            // The fixed-size box is enabled only in Fixed mode, and the margin box only in Auto
            // and CropMargins; DetectOnly and PhotoCrop disable both.
            fixedModeGroupBox.Enabled = ((int) Crop.CropMode.Fixed == comboMode.SelectedIndex);
            ImageMarginGroupBox.Enabled = ((int) Crop.CropMode.Auto == comboMode.SelectedIndex) ||
                                          ((int) Crop.CropMode.CropMargins == comboMode.SelectedIndex);
            combo_SelectedIndexChanged( sender, e );
        }

        private void checkSymmetry_CheckedChanged( object sender, EventArgs e )
        {
            // With symmetry on, the bottom and right inputs are disabled, leaving top and left
            // editable; turning it off enables them again.
            m_CustomCoordinate.EnableDistance2 = m_CustomCoordinate.EnableDistance4 = !checkSymmetry.Checked;
            FilterSettingsChanged( sender, e );
        }
        #endregion
    }
}
