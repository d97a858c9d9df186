/*
 * Edits a private clone of a barcode-detection filter. Settings flow from that clone into the
 * controls in GetStateFromFilter, and back from the controls into the clone in SetStateToFilter.
 * ApplySettings then pushes the clone to the preview control. The m_RestoreState flag keeps
 * control events raised while the form fills its own controls from writing back into the filter.
 * The preview's FilterChanged event replaces the clone and refills the controls; it is subscribed
 * in the Shown handler and unsubscribed by OK and Cancel, so a caller should set FilterObject
 * before the form is shown.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace ZaldeRix.PixIp.Dialogs
{
	/// <summary>
	///		Represents a property frame that appears under the "Barcode Detection" header
	///		in the Filters Dialog. For any filter settings that affect the "Barcode Detection"
	///		filter, this form will provide the user interface code to change them accordingly.
	///		The property frame has an expanded and contracted form, the expanded form shows the
	///		filter ui and changes on screen as a user changes filter settings.
	/// </summary>
	[PixIpPropertyFrame(CommonFilterNames.BarcodeDetection)]
    public class BarcodeForm : Form, IPixIpFilterForm
	{
		#region Members

		/// <summary>
		/// Holds the form's own clone, never the caller's object. It stays null until FilterObject
		/// is set or the Filter getter creates a default, and Cancel sets it back to null.
		/// </summary>
		private BarcodeDetection m_Filter = null;

        /// <summary>
        /// Starts true so that control events raised during construction, such as the combo box
        /// selection at the end of the constructor, are ignored by FilterSettingsChanged. It first
        /// becomes false at the end of GetStateFromFilter, which runs from the Shown handler.
        /// </summary>
        private bool m_RestoreState = true;
        /// <summary>
        /// Starts true, so setting Expanded to true before any collapse does nothing.
        /// </summary>
        private bool m_Expanded = true;

		#endregion Members

		#region Construction

		/// <summary>
		///		Construct a default version of "Barcode Detection" property frame.
		///		Designed to act as a window, but may be contracted into a size that can be placed
		///		within another window.
		/// </summary>
		public BarcodeForm()
		{	
			InitializeComponent();
            
            // The supported-type list is used only to decide whether DataMatrix, MicroPDF417 and
            // PDF417 are offered; every other type is added unconditionally. Item order affects
            // display only, because the state methods match items by BarcodeInfo.Type, not by
            // index.
            Collection<PixBarcodeType> all = BarcodeDetection.BarcodeTypes.All();
			// Build the barcode type checkboxlist with only the supported barcode types
			checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.Addon2, PixBarcodeType.Addon2));
			checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.Addon5, PixBarcodeType.Addon5));
			checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.Aztec, PixBarcodeType.Aztec));
			checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.BCDMATRIX, PixBarcodeType.BCDMATRIX));
			checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.Codabar, PixBarcodeType.Codabar));
			checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.Code25_Datalogic, PixBarcodeType.Code25_Datalogic));
			checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.Code25_IATA, PixBarcodeType.Code25_IATA));
			checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.Code25_Industrial, PixBarcodeType.Code25_Industrial));
			checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.Code25_Invert, PixBarcodeType.Code25_Invert));
			checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.Code25_Interleaved, PixBarcodeType.Code25_Interleaved));
			checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.Code25_Matrix, PixBarcodeType.Code25_Matrix));
			checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.Code32, PixBarcodeType.Code32Italian));
			checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.Code39, PixBarcodeType.Code39));
			checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.Code93, PixBarcodeType.Code93));
            if (all.Contains(PixBarcodeType.DataMatrix))
            {
                checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.DataMatrix, PixBarcodeType.DataMatrix));
            }
			checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.EAN13, PixBarcodeType.EAN13));
			checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.EAN8, PixBarcodeType.EAN8));
            if (all.Contains(PixBarcodeType.MicroPDF417))
            {
                checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.MicroPDF417, PixBarcodeType.MicroPDF417));
            }
            checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.MicroQRCode, PixBarcodeType.MicroQRCode));
            if (all.Contains(PixBarcodeType.PDF417))
            {
                checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.PDF417, PixBarcodeType.PDF417));
            }
            checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.Planet, PixBarcodeType.Planet));
			checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.Postnet, PixBarcodeType.Postnet));
			checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.Type128, PixBarcodeType.Type128));
			checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.UCC128, PixBarcodeType.UCC128));
			checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.UPC_A, PixBarcodeType.UPCA));
			checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.UPC_E, PixBarcodeType.UPCE));
			checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.QRCode, PixBarcodeType.QRCode));
			checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.RoyalPost, PixBarcodeType.RoyalPost));
			checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.AustralianPost, PixBarcodeType.AustralianPost));
			checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.IntelligentMail, PixBarcodeType.IntelligentMail));
			checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.GS1DataBar, PixBarcodeType.GS1DataBar));
			checkedTypes.Items.Add(new BarcodeInfo(Properties.Resources.UPU4State, PixBarcodeType.UPU4State));

            //Build the operation mode combobox
            comboBoxMode.BeginUpdate();
            // The item order here must match the index switches in GetStateFromFilter and
            // SetStateToFilter: 0 is Fast, 1 is BestSuited, 2 is Exhaustive.
            comboBoxMode.Items.Add(BarcodeDetection.BarcodeDetectionMode.Fast);
            comboBoxMode.Items.Add(BarcodeDetection.BarcodeDetectionMode.BestSuited);
            comboBoxMode.Items.Add(BarcodeDetection.BarcodeDetectionMode.Exhaustive);
            comboBoxMode.EndUpdate();
            // This raises SelectedIndexChanged, but m_RestoreState is still true, so the filter is
            // not touched.
            comboBoxMode.SelectedIndex = 0;
		}

        #endregion Construction

		#region Properties

		/// <summary>
		///		Read\Write the image that the filter will be applied to.
		///		A copy of the supplied image is shown in the preview.
		/// </summary>
        public PixImage Image
		{
			get
			{
				// Returns the preview's image, which is a clone of whatever was assigned, not the
				// assigned object itself.
				return m_PreviewBarcode.Image;
			}
			set
			{
				// A null assignment is ignored and the current preview image is kept.
				if (value != null)
				{
					m_PreviewBarcode.Image = value.Clone();
				}
			}
		}

		/// <summary>
		///		Set the path to the image file used by the preview.
		/// </summary>
		public string ImagePath
		{
			set
			{
				m_PreviewBarcode.ImagePath = value;
			}
		}

		/// <summary>
        ///		Set\Get whether the property frame is expanded or not. In the expanded state
        ///		the property frame will show the filter ui and show changes on screen.
        /// </summary>
        public bool Expanded
        {
            get
            {
                return m_Expanded;
            }
            set
            {
                // Only a real change resizes the form. For example, with a minimum width of 400
                // and a preview panel minimum width of 300, collapsing gives a minimum width of
                // 100, snaps the width to 100 and fixes the maximum size, so the form can't be
                // resized. Expanding restores a minimum width of 400.
                if (m_Expanded != value)
                {
                    m_Expanded = value;
                    previewPanel.Visible = value;
                    MinimumSize = new System.Drawing.Size(
                        MinimumSize.Width + ((value ? 1 : -1) * previewPanel.MinimumSize.Width),
                        MinimumSize.Height);
                    Size = new System.Drawing.Size(MinimumSize.Width, Size.Height);
                    if (value)
                    {
                        // A maximum size of 0 by 0 means no upper limit in Windows Forms.
                        MaximumSize = new System.Drawing.Size(0, 0);
                    }
                    else
                    {
                        // Size.Height is read after the width change above; only the width was
                        // altered there.
                        MaximumSize = new System.Drawing.Size(MinimumSize.Width, Size.Height);
                    }
                    // Runs on both expand and collapse, so the preview is refreshed with the
                    // current filter when it reappears.
                    ApplySettings();
                }
            }
        }

		/// <summary>
		///		Set\Get the filter that this property frame will use to update the UI in the expanded
		///		state. As a user changes the setting in the ui, this property frame will continue to
		///		update the filter object, which is also used for the preview.
		/// </summary>
		public PixIpFilter FilterObject
		{
			get 
			{ 
				return m_Filter;
			}
			set 
			{
				// Any filter that is not a BarcodeDetection makes the cast yield null, so the
				// exception is thrown with m_Filter already null. Later reads through Filter would
				// then get a fresh default.
				m_Filter = value.Clone() as BarcodeDetection;
				if (m_Filter == null)
				{
					throw new PixCore.PixException(Properties.Resources.IncorrectFilterTypeException);
				}
			}
		}

		#endregion Properties

		#region Protected Properties

		/// <summary>
		/// Creates a default filter on first use, so the state methods always have an object to
		/// read or write. FilterObject, by contrast, can return null.
		/// </summary>
		private BarcodeDetection Filter
		{
			get
			{
				if (m_Filter == null)
				{
					m_Filter = new BarcodeDetection();
				}
				return m_Filter;
			}
		}

        #endregion Protected Properties

        #region Private Methods

        /// <summary>
        ///		This method will update the ui settings based on a filterobject.
        /// </summary>
        private void GetStateFromFilter()
        {
            // Each assignment below raises CheckedChanged, SelectedIndexChanged or ItemCheck. The
            // flag makes those handlers skip writing back into the filter while it is being read.
            m_RestoreState = true;
            // If the orientation matches none of the four values, all four radio buttons end up
            // unchecked.
            radioHorizontalVerticalAnd45.Checked = (Filter.Orientation == BarcodeDetection.BarcodeOrientation.HorizontalAndVerticalAndBarcode45);
            radioHorizontalAndVertical.Checked = (Filter.Orientation == BarcodeDetection.BarcodeOrientation.HorizontalAndVertical);
            radioHorizontal.Checked = (Filter.Orientation == BarcodeDetection.BarcodeOrientation.Horizontal);
            radioVertical.Checked = (Filter.Orientation == BarcodeDetection.BarcodeOrientation.Vertical);
            checkBoxDecode.Checked = Filter.Decode;
            checkBoxUseChecksum.Checked = Filter.UseChecksum;
            // An unknown mode shows as Fast in the combo box; the filter's own mode is left as it
            // is.
            switch (Filter.Mode)
            {
                case BarcodeDetection.BarcodeDetectionMode.Fast:
                    comboBoxMode.SelectedIndex = 0;
                    break;
                case BarcodeDetection.BarcodeDetectionMode.BestSuited:
                    comboBoxMode.SelectedIndex = 1;
                    break;
                case BarcodeDetection.BarcodeDetectionMode.Exhaustive:
                    comboBoxMode.SelectedIndex = 2;
                    break;
                default:
                    comboBoxMode.SelectedIndex = 0;
                    break;
            }
            for (int i = 0; i < checkedTypes.Items.Count; i++)
            {
                BarcodeInfo info = (BarcodeInfo)checkedTypes.Items[i];
                // Filter types that have no item in the list, such as DataMatrix when it is
                // unsupported, are simply not shown.
                bool state = (Filter.Types.Contains(info.Type) ? true : false);
                checkedTypes.SetItemChecked(i, state);
            }
            // Clearing the flag here is what lets later user edits reach SetStateToFilter.
            m_RestoreState = false;
        }

        /// <summary>
        ///		This method will update the filter object to match the changes the user has made in the
        ///		ui.
        /// </summary>
        /// <returns></returns>
        private bool SetStateToFilter()
        {
            // If no radio button is checked, the filter's orientation is left unchanged.
            if (radioHorizontalVerticalAnd45.Checked) Filter.Orientation = BarcodeDetection.BarcodeOrientation.HorizontalAndVerticalAndBarcode45;
            else if (radioHorizontalAndVertical.Checked) Filter.Orientation = BarcodeDetection.BarcodeOrientation.HorizontalAndVertical;
            else if (radioHorizontal.Checked) Filter.Orientation = BarcodeDetection.BarcodeOrientation.Horizontal;
            else if (radioVertical.Checked) Filter.Orientation = BarcodeDetection.BarcodeOrientation.Vertical;
            Filter.Decode = checkBoxDecode.Checked;
            Filter.UseChecksum = checkBoxUseChecksum.Checked;
            // An index of -1, meaning nothing is selected, falls into the default and writes Fast.
            switch (comboBoxMode.SelectedIndex)
            {
                case 0:
                    Filter.Mode = BarcodeDetection.BarcodeDetectionMode.Fast;
                    break;
                case 1:
                    Filter.Mode = BarcodeDetection.BarcodeDetectionMode.BestSuited;
                    break;
                case 2:
                    Filter.Mode = BarcodeDetection.BarcodeDetectionMode.Exhaustive;
                    break;
                default:
                    Filter.Mode = BarcodeDetection.BarcodeDetectionMode.Fast;
                    break;
            }

            // Types is rebuilt from the checked items only, so types the filter held without a
            // list item are dropped. If nothing is checked, Types ends up empty.
            Filter.Types.Clear();
            for (int i = 0; i < checkedTypes.Items.Count; i++)
            {
                if (checkedTypes.GetItemChecked(i))
                {
                    BarcodeInfo info = (BarcodeInfo)checkedTypes.Items[i];
                    Filter.Types.Add(info.Type);
                }
            }
            
            // Every path reaches this line, so the caller's success test always passes.
            return true;
        }

		/// <summary>
		/// Called when the preview reports a new filter. The filter is cloned through the
		/// FilterObject setter and the controls are refilled, but ApplySettings is not called here.
		/// </summary>
		private void FilterStateChanged(object sender, FilterChangedEventArgs e)
		{
			FilterObject = e.Filter;
			GetStateFromFilter();
		}
        
		#endregion Private Methods

		#region Protected Event Handlers

        /// <summary>
		///		Apply the filter changes to the preview image
		/// </summary>
        private void ApplySettings()
		{
			// After the Shown handler has run, the Filter getter has created m_Filter, so this is
			// skipped only before that or after Cancel has cleared it.
			if (FilterObject != null)
			{
				//Set the filter on the preview image
                m_PreviewBarcode.SetFilter(FilterObject);
			}
		}

		/// <summary>
		///		This method is called when the ui is changed by the user.
		/// </summary>
		private void FilterSettingsChanged(object sender, EventArgs e)
		{
            // Skipped while the form is filling controls itself, so that programmatic changes do
            // not loop back into the filter.
            if (!m_RestoreState)
            {
                SetStateToFilter();
                ApplySettings();
            }
		}
   
        /// <summary>
		///		Clicked the "Ok" button, this will commit the changes to the filter object.
		/// </summary>
		private void buttonOK_Click(object sender, EventArgs e)
		{
			if (SetStateToFilter())
			{
                // Unsubscribing first stops preview events from replacing m_Filter after the
                // dialog result is chosen.
                m_PreviewBarcode.FilterChanged -= new EventHandler<FilterChangedEventArgs>(FilterStateChanged);
                // The result is OK only if the preview reports that it applied a change, or if the
                // form is collapsed and has no preview. Otherwise the OK button yields Cancel.
                DialogResult = (m_PreviewBarcode.FilterStateChanged || !Expanded)
                    ? DialogResult.OK : DialogResult.Cancel;
			}
		}

        /// <summary>
        ///		Select all the barcode types in the checkbox list
        /// </summary>
        private void buttonSelectAll_Click(object sender, EventArgs e)
        {
            // With the flag set, each SetItemChecked call only updates the OK button in the
            // ItemCheck handler. The single call below then rebuilds the filter and refreshes the
            // preview once instead of once per item.
            m_RestoreState = true;
            for (int i = 0; i < checkedTypes.Items.Count; i++)
            {
                checkedTypes.SetItemChecked(i, true);
            }
            m_RestoreState = false;
            FilterSettingsChanged(this, new EventArgs());
        }

        /// <summary>
        ///		Set every barcode type item to unchecked in the checkboxlist
        /// </summary>
        private void buttonClearAll_Click(object sender, EventArgs e)
        {
            // Uses the same flag pattern as Select All: the boxes are cleared without per-item
            // filter updates, then the filter is updated once.
            m_RestoreState = true;
            for (int i = 0; i < checkedTypes.Items.Count; i++)
            {
                checkedTypes.SetItemChecked(i, false);
            }
            m_RestoreState = false;
            FilterSettingsChanged(this, new EventArgs());
        }

        /// <summary>
        ///		Discard the changes, undo any filter changes already applied and close the dialog.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Discards the edited clone. FilterObject returns null from here on.
            m_Filter = null;
            m_PreviewBarcode.FilterChanged -= new EventHandler<FilterChangedEventArgs>(FilterStateChanged);
            // When the preview has already applied changes, the filter manager is asked to undo
            // them before the dialog closes.
            if (m_PreviewBarcode.FilterStateChanged)
            {
                PixIpFilterManager.FilterChanged(null, FilterState.UndoChanges);
            }
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        ///		Handle the escape and delete key presses, escape will close the dialog.
        /// </summary>
        private void BarcodeForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // Escape goes through the full Cancel path, including the undo. KeyPreview is set,
                // so the form sees keys before its child controls.
                buttonCancel_Click(this, new EventArgs());
            }
            else if (e.KeyCode == Keys.Delete)
            {
                // Delete is handed to the preview control, which was set up with region support.
                m_PreviewBarcode.RemoveRegion();
            }
        }
		/// <summary>
		///		Handle the Shown event and apply the initial settings to the ui.
		/// </summary>
		private void BarcodeForm_Shown(object sender, EventArgs e)
		{
            // The event is subscribed before the controls are filled, then the current filter is
            // applied to the preview. GetStateFromFilter also clears m_RestoreState, enabling user
            // edits.
            m_PreviewBarcode.Text = Text;
            m_PreviewBarcode.FilterChanged += new EventHandler<FilterChangedEventArgs>(FilterStateChanged);
            GetStateFromFilter();
            ApplySettings();
        }
    
        /// <summary>
        ///		Verify that the checkboxlist isn't empty, as the "Ok" button is disabled when
        ///		the list is empty
        /// </summary>
        private void checkedTypes_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // ItemCheck fires before the state changes, so CheckedIndices still holds the old
            // count. A count of 1 combined with an uncheck means the list is about to become
            // empty, so OK is disabled. For example, with one box checked, unchecking it gives a
            // count of 1 and a NewValue of Unchecked, so the button turns off.
            if ((checkedTypes.CheckedIndices.Count == 1) && (e.NewValue == CheckState.Unchecked))
            {
                buttonOK.Enabled = false;
            }
            else
            {
                buttonOK.Enabled = true;
            }

            if (!m_RestoreState)
            {
                // The new state is applied here, with the handler detached to avoid re-entry, so
                // that SetStateToFilter reads the new value rather than the old one. The state
                // test keeps this from repeating when the framework later applies the same value.
                if (checkedTypes.GetItemCheckState(e.Index) != e.NewValue)
                {
                    checkedTypes.ItemCheck -= new ItemCheckEventHandler(checkedTypes_ItemCheck);
                    checkedTypes.SetItemChecked(e.Index, e.NewValue == CheckState.Checked);
                    FilterSettingsChanged((object)sender, e);
                    checkedTypes.ItemCheck += new ItemCheckEventHandler(checkedTypes_ItemCheck);
                }
            }
        }
        #endregion Private Event Handlers

        /// <summary>
        ///		Handle any change in the radio buttons
        /// </summary>
        private void RadioOrientationStateChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires on both the button being cleared and the one being set. Acting
            // only on the newly checked button updates the filter once per switch.
            RadioButton theOne = (RadioButton)sender;
            if (theOne.Checked)
            {
                FilterSettingsChanged(sender, e);
            }
        }

        #region Designer

        /// <summary>
        /// Container for designer components, released by Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Button buttonCancel;
        private Button buttonOK;
        private PreviewControl m_PreviewBarcode;
        private GroupBox groupBox2;
        private GroupBox barcodeSettingsGroupBox;
        private CheckBox checkBoxUseChecksum;
        private CheckBox checkBoxDecode;
        private GroupBox groupBox3;
        private RadioButton radioHorizontalVerticalAnd45;
        private RadioButton radioHorizontalAndVertical;
        private RadioButton radioVertical;
        private RadioButton radioHorizontal;
        private Label label1;
        private Button buttonClearAll;
        private Button buttonSelectAll;
        private CheckedListBox checkedTypes;
        private Panel previewPanel;
        private Label labelMode;
        private ComboBox comboBoxMode;

        /// <summary>
        ///		Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only on explicit disposal, not during finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls, loads their text and layout from the form's resources and wires
        /// every event handler used above. Setting CheckOnClick on the list makes a single click
        /// toggle an item and raise ItemCheck.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BarcodeForm));
            this.buttonCancel = new Button();
            this.buttonOK = new Button();
            this.groupBox2 = new GroupBox();
            this.barcodeSettingsGroupBox = new GroupBox();
            this.comboBoxMode = new ComboBox();
            this.labelMode = new Label();
            this.checkBoxUseChecksum = new CheckBox();
            this.checkBoxDecode = new CheckBox();
            this.groupBox3 = new GroupBox();
            this.radioHorizontalVerticalAnd45 = new RadioButton();
            this.radioHorizontalAndVertical = new RadioButton();
            this.radioVertical = new RadioButton();
            this.radioHorizontal = new RadioButton();
            this.label1 = new Label();
            this.buttonClearAll = new Button();
            this.buttonSelectAll = new Button();
            this.checkedTypes = new CheckedListBox();
            this.previewPanel = new Panel();
            this.m_PreviewBarcode = new PreviewControl();
            this.groupBox2.SuspendLayout();
            this.barcodeSettingsGroupBox.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.previewPanel.SuspendLayout();
            this.SuspendLayout();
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
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this.m_PreviewBarcode);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // barcodeSettingsGroupBox
            // 
            resources.ApplyResources(this.barcodeSettingsGroupBox, "barcodeSettingsGroupBox");
            this.barcodeSettingsGroupBox.Controls.Add(this.comboBoxMode);
            this.barcodeSettingsGroupBox.Controls.Add(this.labelMode);
            this.barcodeSettingsGroupBox.Controls.Add(this.checkBoxUseChecksum);
            this.barcodeSettingsGroupBox.Controls.Add(this.checkBoxDecode);
            this.barcodeSettingsGroupBox.Controls.Add(this.groupBox3);
            this.barcodeSettingsGroupBox.Controls.Add(this.label1);
            this.barcodeSettingsGroupBox.Controls.Add(this.buttonClearAll);
            this.barcodeSettingsGroupBox.Controls.Add(this.buttonSelectAll);
            this.barcodeSettingsGroupBox.Controls.Add(this.checkedTypes);
            this.barcodeSettingsGroupBox.Name = "barcodeSettingsGroupBox";
            this.barcodeSettingsGroupBox.TabStop = false;
            // 
            // comboBoxMode
            // 
            resources.ApplyResources(this.comboBoxMode, "comboBoxMode");
            this.comboBoxMode.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxMode.FormattingEnabled = true;
            this.comboBoxMode.Name = "comboBoxMode";
            this.comboBoxMode.SelectedIndexChanged += new EventHandler(this.FilterSettingsChanged);
            // 
            // labelMode
            // 
            resources.ApplyResources(this.labelMode, "labelMode");
            this.labelMode.Name = "labelMode";
            // 
            // checkBoxUseChecksum
            // 
            resources.ApplyResources(this.checkBoxUseChecksum, "checkBoxUseChecksum");
            this.checkBoxUseChecksum.Name = "checkBoxUseChecksum";
            this.checkBoxUseChecksum.UseVisualStyleBackColor = true;
            this.checkBoxUseChecksum.CheckedChanged += new EventHandler(this.FilterSettingsChanged);
            // 
            // checkBoxDecode
            // 
            resources.ApplyResources(this.checkBoxDecode, "checkBoxDecode");
            this.checkBoxDecode.Name = "checkBoxDecode";
            this.checkBoxDecode.UseVisualStyleBackColor = true;
            this.checkBoxDecode.CheckedChanged += new EventHandler(this.FilterSettingsChanged);
            // 
            // groupBox3
            // 
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Controls.Add(this.radioHorizontalVerticalAnd45);
            this.groupBox3.Controls.Add(this.radioHorizontalAndVertical);
            this.groupBox3.Controls.Add(this.radioVertical);
            this.groupBox3.Controls.Add(this.radioHorizontal);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // radioHorizontalVerticalAnd45
            // 
            resources.ApplyResources(this.radioHorizontalVerticalAnd45, "radioHorizontalVerticalAnd45");
            this.radioHorizontalVerticalAnd45.Name = "radioHorizontalVerticalAnd45";
            this.radioHorizontalVerticalAnd45.TabStop = true;
            this.radioHorizontalVerticalAnd45.UseVisualStyleBackColor = true;
            this.radioHorizontalVerticalAnd45.CheckedChanged += new EventHandler(this.RadioOrientationStateChanged);
            // 
            // radioHorizontalAndVertical
            // 
            resources.ApplyResources(this.radioHorizontalAndVertical, "radioHorizontalAndVertical");
            this.radioHorizontalAndVertical.Name = "radioHorizontalAndVertical";
            this.radioHorizontalAndVertical.TabStop = true;
            this.radioHorizontalAndVertical.UseVisualStyleBackColor = true;
            this.radioHorizontalAndVertical.CheckedChanged += new EventHandler(this.RadioOrientationStateChanged);
            // 
            // radioVertical
            // 
            resources.ApplyResources(this.radioVertical, "radioVertical");
            this.radioVertical.Name = "radioVertical";
            this.radioVertical.TabStop = true;
            this.radioVertical.UseVisualStyleBackColor = true;
            this.radioVertical.CheckedChanged += new EventHandler(this.RadioOrientationStateChanged);
            // 
            // radioHorizontal
            // 
            resources.ApplyResources(this.radioHorizontal, "radioHorizontal");
            this.radioHorizontal.Name = "radioHorizontal";
            this.radioHorizontal.TabStop = true;
            this.radioHorizontal.UseVisualStyleBackColor = true;
            this.radioHorizontal.CheckedChanged += new EventHandler(this.RadioOrientationStateChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // buttonClearAll
            // 
            resources.ApplyResources(this.buttonClearAll, "buttonClearAll");
            this.buttonClearAll.Name = "buttonClearAll";
            this.buttonClearAll.UseVisualStyleBackColor = true;
            this.buttonClearAll.Click += new EventHandler(this.buttonClearAll_Click);
            // 
            // buttonSelectAll
            // 
            resources.ApplyResources(this.buttonSelectAll, "buttonSelectAll");
            this.buttonSelectAll.Name = "buttonSelectAll";
            this.buttonSelectAll.UseVisualStyleBackColor = true;
            this.buttonSelectAll.Click += new EventHandler(this.buttonSelectAll_Click);
            // 
            // checkedTypes
            // 
            resources.ApplyResources(this.checkedTypes, "checkedTypes");
            this.checkedTypes.CheckOnClick = true;
            this.checkedTypes.FormattingEnabled = true;
            this.checkedTypes.Name = "checkedTypes";
            this.checkedTypes.ItemCheck += new ItemCheckEventHandler(this.checkedTypes_ItemCheck);
            // 
            // previewPanel
            // 
            resources.ApplyResources(this.previewPanel, "previewPanel");
            this.previewPanel.Controls.Add(this.groupBox2);
            this.previewPanel.Name = "previewPanel";
            // 
            // m_PreviewBarcode
            // 
            resources.ApplyResources(this.m_PreviewBarcode, "m_PreviewBarcode");
            this.m_PreviewBarcode.ApplyFilterChanging = true;
            this.m_PreviewBarcode.BackColor = System.Drawing.Color.Transparent;
            this.m_PreviewBarcode.Image = null;
            this.m_PreviewBarcode.Name = "m_PreviewBarcode";
            this.m_PreviewBarcode.RegionSupport = true;
            // 
            // BarcodeForm
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.previewPanel);
            this.Controls.Add(this.barcodeSettingsGroupBox);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.KeyPreview = true;
            this.MinimizeBox = false;
            this.Name = "BarcodeForm";
            this.ShowInTaskbar = false;
            this.Shown += new EventHandler(this.BarcodeForm_Shown);
            this.KeyDown += new KeyEventHandler(this.BarcodeForm_KeyDown);
            this.groupBox2.ResumeLayout(false);
            this.barcodeSettingsGroupBox.ResumeLayout(false);
            this.barcodeSettingsGroupBox.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.previewPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion Designer

        /// <summary>
        /// Pairs a display name with a barcode type. ToString supplies the text the checked list
        /// box shows, and the state methods read Type back from each item.
        /// </summary>
        internal struct BarcodeInfo
        {
            public string Name;
            public PixBarcodeType Type;
            public BarcodeInfo(string name, PixBarcodeType type)
            {
                Name = name;
                Type = type;
            }
            public override string ToString()
            {
                return Name;
            }
        }
    }
}
