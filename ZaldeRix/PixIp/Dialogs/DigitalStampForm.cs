/*
 * Edits a DigitalStamp filter in a Windows Forms dialog, keeping the controls and one text
 * annotation on the preview's annotation host in step. The form clones the filter it is given.
 * When shown, it loads the filter's first TextAnnotation into a StampWrapper, fills the controls
 * from it, writes the state back and sends the filter to the preview. Control handlers change the
 * wrapper, then UpdatePreview copies the host document, units and merge flag into the filter and
 * re-applies it, unless m_RestoreState marks that controls are being filled from the filter. OK
 * and Cancel detach the preview events, and Cancel also drops the filter and asks the filter
 * manager to undo applied changes.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.Windows.Forms;

using ZaldeRix;
using ZaldeRix.Annotation;
using ZaldeRix.PixIp.Dialogs.Properties;

namespace ZaldeRix.PixIp.Dialogs
{
  #region DigitalStampForm class

  /// <summary>
  /// Digital stamp filter UI.
  /// </summary>
  [PixIpPropertyFrameAttribute("DigitalStamp")]
  public class DigitalStampForm : Form, IPixIpFilterForm
  {

    #region Private fields

    /// <summary>
    /// Private clone of the edited filter. FilterObject sets it, Filter creates it lazily, and
    /// Cancel clears it, after which FilterObject returns null and ApplyFilter does nothing.
    /// </summary>
    private DigitalStamp m_Filter = null;

    /// <summary>
    /// Wrapper around the annotation item being edited. LoadStateFromFilter rebuilds it on every
    /// load, and it stays null before the first load, which is why UpdateControls checks it.
    /// </summary>
    private StampWrapper m_Stamp = null;

    /// <summary>
    /// A single color dialog, created on first use through ColorChangeDialog and reused by both the
    /// fill and the frame color buttons.
    /// </summary>
    private ColorDialog m_ColorChangeDialog = null;
    // Local stamp position changes.
    private float m_PrevStampLeft;
    /// <summary>
    /// These values are captured at the last ApplyFilter or filter change. ChangeStampPosition
    /// compares the live stamp against them to decide whether a mouse or key edit needs a new
    /// preview, and textBoxText_TextChanged compares the text.
    /// </summary>
    private float m_PrevStampTop;
    private float m_PrevStampWidth;
    private float m_PrevStampHeight;
    private int   m_PrevStampFrameThickness;
    private string m_PrevStampText;
    // Flag of applying changes to the previewed image is restored state.
    private bool m_RestoreState = true;
    // Flag that decimal point mode turned on.
    private bool m_IsDecimalPointMode = false;
    // Flag that preview pane is shown.
    private bool m_Expanded = true;

    #endregion

    #region Properties

    /// <summary>
    /// Filter being edited.
    /// </summary>
    public PixIpFilter FilterObject
    {
      // Returns the raw field, not the lazily created Filter, so it is null before a filter is
      // assigned and after Cancel.
      get { return m_Filter; }
      set
      {
        // Clones the incoming filter so edits go to the form's copy. A clone that is not a
        // DigitalStamp comes out of the as-cast as null and raises the exception below.
        m_Filter = value.Clone() as DigitalStamp;
        if (m_Filter == null)
        {
          throw new PixCore.PixException(Resources.IncorrectFilterTypeException);
        }
      }
    }

    /// <summary>
    /// Flag to show or to minimize preview pane.
    /// </summary>
    public bool Expanded
    {
      get { return m_Expanded; }
      set
      {
        // Returns early when the value is unchanged, so the minimum-size arithmetic below runs
        // only once per switch.
        if (m_Expanded != value)
        {
          m_Expanded = value;
          groupBox1.Visible = value;
          // Adds or removes the preview group's minimum width, which InitializeComponent sets to
          // 330. For example, collapsing from a 900-wide minimum gives 570, and expanding again
          // gives 900.
          MinimumSize = new Size(MinimumSize.Width + ((value) ? 1 : -1) * groupBox1.MinimumSize.Width, MinimumSize.Height);
          Size = new Size(MinimumSize.Width, Size.Height);
          if (value)
          {
            // A 0,0 maximum size means no limit, so the expanded dialog can be resized freely.
            MaximumSize = new Size(0, 0);
          }
          else
          {
            // When collapsed, the form is pinned to its new minimum width and its current height.
            MaximumSize = new Size(MinimumSize.Width, Size.Height);
          }
          // Re-applies the filter to the preview after the pane's visibility changes.
          ApplyFilter();
        }
      }
    }

    /// <summary>
    /// Image being processed.
    /// </summary>
    public PixImage Image
    {
      get
      {
        // Reads back the preview's image, which is the clone set below.
        return m_PreviewDigitalStamp.Image;
      }
      set
      {
        // A null value is ignored and the previous preview image stays. Otherwise the preview
        // receives value.Clone() rather than the caller's object.
        if (value != null)
        {
          m_PreviewDigitalStamp.Image = value.Clone();
        }
      }
    }

    /// <summary>
    /// Path to image being processed.
    /// </summary>
    public string ImagePath
    {
      set
      {
        m_PreviewDigitalStamp.ImagePath = value;
      }
    }

    /// <summary>
    /// Target filter
    /// </summary>
    private DigitalStamp Filter
    {
      // Creates an empty DigitalStamp when none was assigned, so load and save always have a
      // target. From then on FilterObject is no longer null.
      get
      {
        if (m_Filter == null)
        {
          m_Filter = new DigitalStamp();
        }
        return m_Filter;
      }
    }

    /// <summary>
    /// Host of annotation items attached to the digital stamp filter.
    /// </summary>
    private AnnotationHost AnnotationHost
    {
      // The host belongs to the preview's view. This form only sets its document, size, drawing
      // transform and event handlers.
      get { return m_PreviewDigitalStamp.View.AnnotationHost; }
    }

    /// <summary>
    /// Information about stamp annotation item.
    /// </summary>
    private StampWrapper Stamp
    {
      get { return m_Stamp; }
    }

    /// <summary>
    /// Color selector.
    /// </summary>
    private ColorDialog ColorChangeDialog
    {
      get
      {
        if (m_ColorChangeDialog == null)
        {
          m_ColorChangeDialog = new ColorDialog();
        }
        return m_ColorChangeDialog;
      }
    }

    #endregion

    #region Initialization

    /// <summary>
    /// Initialize dialog object.
    /// </summary>
    public DigitalStampForm()
    {
      InitializeComponent();

      // Overrides InitializeComponent's true value. This dialog sends the filter to the preview
      // itself through SetFilter in ApplyFilter.
      m_PreviewDigitalStamp.ApplyFilterChanging = false;

      // Puts the view in Select annotation mode. The MouseUp handler attached below then checks
      // whether the stamp's bounds changed.
      m_PreviewDigitalStamp.View.AnnotationMode = ZaldeRix.WinControls.AnnotationMode.Select;

      // Set root container for stamp annotation.
      AnnotationHost.Location = new Point(-m_PreviewDigitalStamp.View.AutoScrollPosition.X, -m_PreviewDigitalStamp.View.AutoScrollPosition.Y);
      // The host is offset by the negated scroll position and sized to the scrollable content.
      // UpdateAnnotationHost resizes it again once the form is shown or the image changes.
      AnnotationHost.Size = m_PreviewDigitalStamp.View.AutoScrollMinSize;
      // Every document change clamps the changed item to non-negative coordinates and refreshes
      // all controls from the wrapper.
      AnnotationHost.DocumentContentChanged += new EventHandler<ChangeEventArgs>(AnnotationDocumentContentChanged);
      AnnotationHost.MouseUp += new MouseEventHandler(AnnotationHostMouseUp);
      // Placeholder document. UpdateAnnotationHostItem replaces it with a copy of the filter's
      // document.
      AnnotationHost.Document = new AnnotationDocument();

      // Init stamp text justification
      comboFontJustification.Items.Add(Resources.Left);
      // Item order must match HorizontalAlignment values (Left 0, Right 1, Center 2), because
      // UpdateFontGroupBox and the SelectedIndexChanged handler cast between list index and enum
      // directly.
      comboFontJustification.Items.Add(Resources.Right);
      comboFontJustification.Items.Add(Resources.Center);

      // Init stamp text orientation
      comboFontOrientation.Items.Add(new TextOrientation(PixOrientation.Portrait));
      // TextOrientation is a struct, so UpdateFontGroupBox can select an entry by value equality
      // with Stamp.FontOrientation. Each entry shows its localized name through ToString.
      comboFontOrientation.Items.Add(new TextOrientation(PixOrientation.Landscape));
      comboFontOrientation.Items.Add(new TextOrientation(PixOrientation.DegNeg180));
      comboFontOrientation.Items.Add(new TextOrientation(PixOrientation.DegNeg270));
      comboFontOrientation.Items.Add(new TextOrientation(PixOrientation.PortraitMirrored));
      comboFontOrientation.Items.Add(new TextOrientation(PixOrientation.LandscapeMirrored));
      comboFontOrientation.Items.Add(new TextOrientation(PixOrientation.DegNeg180Mirrored));
      comboFontOrientation.Items.Add(new TextOrientation(PixOrientation.DegNeg270Mirrored));

      // Init position units
      comboPositionUnits.Items.Add(new PositionUnits(DigitalStamp.CoordinatesUnits.inPixels));
      // Pixels, inches and millimeters are listed. Percents also exist in CoordinatesUnits but
      // have no entry in this list.
      comboPositionUnits.Items.Add(new PositionUnits(DigitalStamp.CoordinatesUnits.inInches));
      comboPositionUnits.Items.Add(new PositionUnits(DigitalStamp.CoordinatesUnits.inMillimeters));
    }
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed, otherwise false</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Forms Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DigitalStampForm));
      this.buttonOK = new System.Windows.Forms.Button();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.panel1 = new System.Windows.Forms.Panel();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.m_PreviewDigitalStamp = new PreviewControl();
      this.label1 = new System.Windows.Forms.Label();
      this.checkRefImageMerge = new System.Windows.Forms.CheckBox();
      this.groupBox4 = new System.Windows.Forms.GroupBox();
      this.checkFrameColorTransparent = new System.Windows.Forms.CheckBox();
      this.numericFrameThickness = new System.Windows.Forms.NumericUpDown();
      this.pictureBoxFrame = new System.Windows.Forms.PictureBox();
      this.labelFrameThickness = new System.Windows.Forms.Label();
      this.labelFrameColor = new System.Windows.Forms.Label();
      this.buttonFrameChange = new System.Windows.Forms.Button();
      this.checkFramed = new System.Windows.Forms.CheckBox();
      this.groupBox3 = new System.Windows.Forms.GroupBox();
      this.label8 = new System.Windows.Forms.Label();
      this.label6 = new System.Windows.Forms.Label();
      this.numericPositionTop = new System.Windows.Forms.NumericUpDown();
      this.label9 = new System.Windows.Forms.Label();
      this.comboPositionUnits = new System.Windows.Forms.ComboBox();
      this.label5 = new System.Windows.Forms.Label();
      this.numericPositionHeight = new System.Windows.Forms.NumericUpDown();
      this.numericPositionWidth = new System.Windows.Forms.NumericUpDown();
      this.numericPositionLeft = new System.Windows.Forms.NumericUpDown();
      this.label7 = new System.Windows.Forms.Label();
      this.buttonStampTextChange = new System.Windows.Forms.Button();
      this.groupBox5 = new System.Windows.Forms.GroupBox();
      this.checkFilled = new System.Windows.Forms.CheckBox();
      this.pictureBoxFillColor = new System.Windows.Forms.PictureBox();
      this.buttonFillChanged = new System.Windows.Forms.Button();
      this.checkFillColorTransparent = new System.Windows.Forms.CheckBox();
      this.labelFillColor = new System.Windows.Forms.Label();
      this.textBoxText = new System.Windows.Forms.TextBox();
      this.groupBox2 = new System.Windows.Forms.GroupBox();
      this.label4 = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.comboFontOrientation = new System.Windows.Forms.ComboBox();
      this.comboFontJustification = new System.Windows.Forms.ComboBox();
      this.labelFontName = new System.Windows.Forms.Label();
      this.pictureBoxFont = new System.Windows.Forms.PictureBox();
      this.buttonFontChange = new System.Windows.Forms.Button();
      this.panel1.SuspendLayout();
      this.groupBox1.SuspendLayout();
      this.groupBox4.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numericFrameThickness)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBoxFrame)).BeginInit();
      this.groupBox3.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numericPositionTop)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.numericPositionHeight)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.numericPositionWidth)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.numericPositionLeft)).BeginInit();
      this.groupBox5.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBoxFillColor)).BeginInit();
      this.groupBox2.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBoxFont)).BeginInit();
      this.SuspendLayout();
      // 
      // buttonOK
      // 
      resources.ApplyResources(this.buttonOK, "buttonOK");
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
      // panel1
      // 
      resources.ApplyResources(this.panel1, "panel1");
      this.panel1.Controls.Add(this.groupBox1);
      this.panel1.Controls.Add(this.label1);
      this.panel1.Controls.Add(this.checkRefImageMerge);
      this.panel1.Controls.Add(this.groupBox4);
      this.panel1.Controls.Add(this.groupBox3);
      this.panel1.Controls.Add(this.buttonStampTextChange);
      this.panel1.Controls.Add(this.groupBox5);
      this.panel1.Controls.Add(this.textBoxText);
      this.panel1.Controls.Add(this.groupBox2);
      this.panel1.Name = "panel1";
      // 
      // groupBox1
      // 
      resources.ApplyResources(this.groupBox1, "groupBox1");
      this.groupBox1.Controls.Add(this.m_PreviewDigitalStamp);
      this.groupBox1.MinimumSize = new System.Drawing.Size(330, 449);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.TabStop = false;
      //
      // m_PreviewDigitalStamp
      // 
      resources.ApplyResources(this.m_PreviewDigitalStamp, "m_PreviewDigitalStamp");
      this.m_PreviewDigitalStamp.ApplyFilterChanging = true;
      this.m_PreviewDigitalStamp.BackColor = System.Drawing.SystemColors.Control;
      this.m_PreviewDigitalStamp.Image = null;
      this.m_PreviewDigitalStamp.Name = "m_PreviewDigitalStamp";
      this.m_PreviewDigitalStamp.RegionSupport = false;
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // checkRefImageMerge
      // 
      resources.ApplyResources(this.checkRefImageMerge, "checkRefImageMerge");
      this.checkRefImageMerge.Name = "checkRefImageMerge";
      this.checkRefImageMerge.UseVisualStyleBackColor = true;
      this.checkRefImageMerge.CheckedChanged += new System.EventHandler(this.checkRefImageMerge_CheckedChanged);
      // 
      // groupBox4
      // 
      this.groupBox4.Controls.Add(this.checkFrameColorTransparent);
      this.groupBox4.Controls.Add(this.numericFrameThickness);
      this.groupBox4.Controls.Add(this.pictureBoxFrame);
      this.groupBox4.Controls.Add(this.labelFrameThickness);
      this.groupBox4.Controls.Add(this.labelFrameColor);
      this.groupBox4.Controls.Add(this.buttonFrameChange);
      this.groupBox4.Controls.Add(this.checkFramed);
      resources.ApplyResources(this.groupBox4, "groupBox4");
      this.groupBox4.Name = "groupBox4";
      this.groupBox4.TabStop = false;
      // 
      // checkFrameColorTransparent
      // 
      resources.ApplyResources(this.checkFrameColorTransparent, "checkFrameColorTransparent");
      this.checkFrameColorTransparent.Name = "checkFrameColorTransparent";
      this.checkFrameColorTransparent.UseVisualStyleBackColor = true;
      this.checkFrameColorTransparent.CheckedChanged += new System.EventHandler(this.checkFrameColorTransparent_CheckedChanged);
      // 
      // numericFrameThickness
      // 
      resources.ApplyResources(this.numericFrameThickness, "numericFrameThickness");
      this.numericFrameThickness.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
      this.numericFrameThickness.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
      this.numericFrameThickness.Name = "numericFrameThickness";
      this.numericFrameThickness.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
      this.numericFrameThickness.ValueChanged += new System.EventHandler(this.numericFrameThickness_ValueChanged);
      this.numericFrameThickness.KeyUp += new System.Windows.Forms.KeyEventHandler(this.numericFrameThickness_KeyUp);
      // 
      // pictureBoxFrame
      // 
      this.pictureBoxFrame.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      resources.ApplyResources(this.pictureBoxFrame, "pictureBoxFrame");
      this.pictureBoxFrame.Name = "pictureBoxFrame";
      this.pictureBoxFrame.TabStop = false;
      // 
      // labelFrameThickness
      // 
      resources.ApplyResources(this.labelFrameThickness, "labelFrameThickness");
      this.labelFrameThickness.Name = "labelFrameThickness";
      // 
      // labelFrameColor
      // 
      resources.ApplyResources(this.labelFrameColor, "labelFrameColor");
      this.labelFrameColor.Name = "labelFrameColor";
      // 
      // buttonFrameChange
      // 
      resources.ApplyResources(this.buttonFrameChange, "buttonFrameChange");
      this.buttonFrameChange.Name = "buttonFrameChange";
      this.buttonFrameChange.UseVisualStyleBackColor = true;
      this.buttonFrameChange.Click += new System.EventHandler(this.buttonFrameChange_Click);
      // 
      // checkFramed
      // 
      resources.ApplyResources(this.checkFramed, "checkFramed");
      this.checkFramed.Name = "checkFramed";
      this.checkFramed.UseVisualStyleBackColor = true;
      this.checkFramed.CheckedChanged += new System.EventHandler(this.checkFramed_CheckedChanged);
      // 
      // groupBox3
      // 
      this.groupBox3.Controls.Add(this.label8);
      this.groupBox3.Controls.Add(this.label6);
      this.groupBox3.Controls.Add(this.numericPositionTop);
      this.groupBox3.Controls.Add(this.label9);
      this.groupBox3.Controls.Add(this.comboPositionUnits);
      this.groupBox3.Controls.Add(this.label5);
      this.groupBox3.Controls.Add(this.numericPositionHeight);
      this.groupBox3.Controls.Add(this.numericPositionWidth);
      this.groupBox3.Controls.Add(this.numericPositionLeft);
      this.groupBox3.Controls.Add(this.label7);
      resources.ApplyResources(this.groupBox3, "groupBox3");
      this.groupBox3.Name = "groupBox3";
      this.groupBox3.TabStop = false;
      // 
      // label8
      // 
      resources.ApplyResources(this.label8, "label8");
      this.label8.Name = "label8";
      // 
      // label6
      // 
      resources.ApplyResources(this.label6, "label6");
      this.label6.Name = "label6";
      // 
      // numericPositionTop
      // 
      resources.ApplyResources(this.numericPositionTop, "numericPositionTop");
      this.numericPositionTop.Maximum = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
      this.numericPositionTop.Name = "numericPositionTop";
      this.numericPositionTop.ValueChanged += new System.EventHandler(this.numericPositionTop_ValueChanged);
      this.numericPositionTop.Validated += new System.EventHandler(this.numericPositionTop_Validated);
      this.numericPositionTop.KeyUp += new System.Windows.Forms.KeyEventHandler(this.numericPositionTop_KeyUp);
      // 
      // label9
      // 
      resources.ApplyResources(this.label9, "label9");
      this.label9.Name = "label9";
      // 
      // comboPositionUnits
      // 
      this.comboPositionUnits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboPositionUnits.FormattingEnabled = true;
      resources.ApplyResources(this.comboPositionUnits, "comboPositionUnits");
      this.comboPositionUnits.Name = "comboPositionUnits";
      this.comboPositionUnits.SelectedIndexChanged += new System.EventHandler(this.comboPositionUnits_SelectedIndexChanged);
      // 
      // label5
      // 
      resources.ApplyResources(this.label5, "label5");
      this.label5.Name = "label5";
      // 
      // numericPositionHeight
      // 
      resources.ApplyResources(this.numericPositionHeight, "numericPositionHeight");
      this.numericPositionHeight.Maximum = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
      this.numericPositionHeight.Name = "numericPositionHeight";
      this.numericPositionHeight.ValueChanged += new System.EventHandler(this.numericPositionHeight_ValueChanged);
      this.numericPositionHeight.Validated += new System.EventHandler(this.numericPositionHeight_Validated);
      this.numericPositionHeight.KeyUp += new System.Windows.Forms.KeyEventHandler(this.numericPositionHeight_KeyUp);
      // 
      // numericPositionWidth
      // 
      resources.ApplyResources(this.numericPositionWidth, "numericPositionWidth");
      this.numericPositionWidth.Maximum = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
      this.numericPositionWidth.Name = "numericPositionWidth";
      this.numericPositionWidth.ValueChanged += new System.EventHandler(this.numericPositionWidth_ValueChanged);
      this.numericPositionWidth.Validated += new System.EventHandler(this.numericPositionWidth_Validated);
      this.numericPositionWidth.KeyUp += new System.Windows.Forms.KeyEventHandler(this.numericPositionWidth_KeyUp);
      // 
      // numericPositionLeft
      // 
      resources.ApplyResources(this.numericPositionLeft, "numericPositionLeft");
      this.numericPositionLeft.Maximum = new decimal(new int[] {
            5000,
            0,
            0,
            0});
      this.numericPositionLeft.Name = "numericPositionLeft";
      this.numericPositionLeft.ValueChanged += new System.EventHandler(this.numericPositionLeft_ValueChanged);
      this.numericPositionLeft.Validated += new System.EventHandler(this.numericPositionLeft_Validated);
      this.numericPositionLeft.KeyUp += new System.Windows.Forms.KeyEventHandler(this.numericPositionLeft_KeyUp);
      // 
      // label7
      // 
      resources.ApplyResources(this.label7, "label7");
      this.label7.Name = "label7";
      // 
      // buttonStampTextChange
      // 
      resources.ApplyResources(this.buttonStampTextChange, "buttonStampTextChange");
      this.buttonStampTextChange.Name = "buttonStampTextChange";
      this.buttonStampTextChange.UseVisualStyleBackColor = true;
      this.buttonStampTextChange.Click += new System.EventHandler(this.buttonStampTextChange_Click);
      // 
      // groupBox5
      // 
      this.groupBox5.Controls.Add(this.checkFilled);
      this.groupBox5.Controls.Add(this.pictureBoxFillColor);
      this.groupBox5.Controls.Add(this.buttonFillChanged);
      this.groupBox5.Controls.Add(this.checkFillColorTransparent);
      this.groupBox5.Controls.Add(this.labelFillColor);
      resources.ApplyResources(this.groupBox5, "groupBox5");
      this.groupBox5.Name = "groupBox5";
      this.groupBox5.TabStop = false;
      // 
      // checkFilled
      // 
      resources.ApplyResources(this.checkFilled, "checkFilled");
      this.checkFilled.Name = "checkFilled";
      this.checkFilled.UseVisualStyleBackColor = true;
      this.checkFilled.CheckedChanged += new System.EventHandler(this.checkFilled_CheckedChanged);
      // 
      // pictureBoxFillColor
      // 
      this.pictureBoxFillColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      resources.ApplyResources(this.pictureBoxFillColor, "pictureBoxFillColor");
      this.pictureBoxFillColor.Name = "pictureBoxFillColor";
      this.pictureBoxFillColor.TabStop = false;
      // 
      // buttonFillChanged
      // 
      resources.ApplyResources(this.buttonFillChanged, "buttonFillChanged");
      this.buttonFillChanged.Name = "buttonFillChanged";
      this.buttonFillChanged.UseVisualStyleBackColor = true;
      this.buttonFillChanged.Click += new System.EventHandler(this.buttonFillChanged_Click);
      // 
      // checkFillColorTransparent
      // 
      resources.ApplyResources(this.checkFillColorTransparent, "checkFillColorTransparent");
      this.checkFillColorTransparent.Name = "checkFillColorTransparent";
      this.checkFillColorTransparent.UseVisualStyleBackColor = true;
      this.checkFillColorTransparent.CheckedChanged += new System.EventHandler(this.checkFillColorTransparent_CheckedChanged);
      // 
      // labelFillColor
      // 
      resources.ApplyResources(this.labelFillColor, "labelFillColor");
      this.labelFillColor.Name = "labelFillColor";
      // 
      // textBoxText
      // 
      resources.ApplyResources(this.textBoxText, "textBoxText");
      this.textBoxText.Name = "textBoxText";
      this.textBoxText.TextChanged += new System.EventHandler(this.textBoxText_TextChanged);
      // 
      // groupBox2
      // 
      this.groupBox2.Controls.Add(this.label4);
      this.groupBox2.Controls.Add(this.label3);
      this.groupBox2.Controls.Add(this.comboFontOrientation);
      this.groupBox2.Controls.Add(this.comboFontJustification);
      this.groupBox2.Controls.Add(this.labelFontName);
      this.groupBox2.Controls.Add(this.pictureBoxFont);
      this.groupBox2.Controls.Add(this.buttonFontChange);
      resources.ApplyResources(this.groupBox2, "groupBox2");
      this.groupBox2.Name = "groupBox2";
      this.groupBox2.TabStop = false;
      // 
      // label4
      // 
      resources.ApplyResources(this.label4, "label4");
      this.label4.Name = "label4";
      // 
      // label3
      // 
      resources.ApplyResources(this.label3, "label3");
      this.label3.Name = "label3";
      // 
      // comboFontOrientation
      // 
      this.comboFontOrientation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboFontOrientation.FormattingEnabled = true;
      resources.ApplyResources(this.comboFontOrientation, "comboFontOrientation");
      this.comboFontOrientation.Name = "comboFontOrientation";
      this.comboFontOrientation.SelectedIndexChanged += new System.EventHandler(this.comboFontOrientation_SelectedIndexChanged);
      // 
      // comboFontJustification
      // 
      this.comboFontJustification.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboFontJustification.FormattingEnabled = true;
      resources.ApplyResources(this.comboFontJustification, "comboFontJustification");
      this.comboFontJustification.Name = "comboFontJustification";
      this.comboFontJustification.SelectedIndexChanged += new System.EventHandler(this.comboFontJustification_SelectedIndexChanged);
      // 
      // labelFontName
      // 
      resources.ApplyResources(this.labelFontName, "labelFontName");
      this.labelFontName.Name = "labelFontName";
      // 
      // pictureBoxFont
      // 
      this.pictureBoxFont.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      resources.ApplyResources(this.pictureBoxFont, "pictureBoxFont");
      this.pictureBoxFont.Name = "pictureBoxFont";
      this.pictureBoxFont.TabStop = false;
      // 
      // buttonFontChange
      // 
      resources.ApplyResources(this.buttonFontChange, "buttonFontChange");
      this.buttonFontChange.Name = "buttonFontChange";
      this.buttonFontChange.UseVisualStyleBackColor = true;
      this.buttonFontChange.Click += new System.EventHandler(this.buttonFontChange_Click);
      // 
      // DigitalStampForm
      // 
      this.AcceptButton = this.buttonOK;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.SystemColors.Control;
      this.Controls.Add(this.panel1);
      this.Controls.Add(this.buttonCancel);
      this.Controls.Add(this.buttonOK);
      this.KeyPreview = true;
      this.MinimizeBox = false;
      this.Name = "DigitalStampForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.Shown += new System.EventHandler(this.DigitalStampForm_Shown);
      this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DigitalStampForm_KeyDown);
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      this.groupBox1.ResumeLayout(false);
      this.groupBox4.ResumeLayout(false);
      this.groupBox4.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numericFrameThickness)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBoxFrame)).EndInit();
      this.groupBox3.ResumeLayout(false);
      this.groupBox3.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.numericPositionTop)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.numericPositionHeight)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.numericPositionWidth)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.numericPositionLeft)).EndInit();
      this.groupBox5.ResumeLayout(false);
      this.groupBox5.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBoxFillColor)).EndInit();
      this.groupBox2.ResumeLayout(false);
      this.groupBox2.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBoxFont)).EndInit();
      this.ResumeLayout(false);

    }

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Button buttonOK;
    private System.Windows.Forms.Button buttonCancel;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.CheckBox checkFillColorTransparent;
    private System.Windows.Forms.GroupBox groupBox5;
    private System.Windows.Forms.PictureBox pictureBoxFillColor;
    private System.Windows.Forms.Button buttonFillChanged;
    private System.Windows.Forms.Label labelFillColor;
    private System.Windows.Forms.GroupBox groupBox4;
    private System.Windows.Forms.NumericUpDown numericFrameThickness;
    private System.Windows.Forms.PictureBox pictureBoxFrame;
    private System.Windows.Forms.Label labelFrameThickness;
    private System.Windows.Forms.Label labelFrameColor;
    private System.Windows.Forms.Button buttonFrameChange;
    private System.Windows.Forms.CheckBox checkFrameColorTransparent;
    /// <summary>
    /// Preview control that holds the image view and the annotation host. Its ImageChanged and
    /// FilterChanged events are attached on Shown and detached by OK and Cancel.
    /// </summary>
    private PreviewControl m_PreviewDigitalStamp;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.CheckBox checkRefImageMerge;
    private System.Windows.Forms.Button buttonStampTextChange;
    private System.Windows.Forms.TextBox textBoxText;
    private System.Windows.Forms.GroupBox groupBox2;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.ComboBox comboFontOrientation;
    private System.Windows.Forms.ComboBox comboFontJustification;
    private System.Windows.Forms.Label labelFontName;
    private System.Windows.Forms.PictureBox pictureBoxFont;
    private System.Windows.Forms.Button buttonFontChange;
    private System.Windows.Forms.CheckBox checkFilled;
    private System.Windows.Forms.GroupBox groupBox3;
    private System.Windows.Forms.ComboBox comboPositionUnits;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.NumericUpDown numericPositionWidth;
    private System.Windows.Forms.Label label8;
    private System.Windows.Forms.NumericUpDown numericPositionHeight;
    private System.Windows.Forms.Label label9;
    private System.Windows.Forms.NumericUpDown numericPositionTop;
    private System.Windows.Forms.NumericUpDown numericPositionLeft;
    private System.Windows.Forms.Label label7;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.CheckBox checkFramed;

    #endregion

    #endregion

    #region Synching methods

    /// <summary>
    /// Load filter settings to the filter UI.
    /// </summary>
    private void LoadStateFromFilter()
    {
      // Marks a restore, so control handlers fired while the controls are set below do not save or
      // re-apply the filter through UpdatePreview. The flag is cleared only at the end.
      m_RestoreState = true;
      // Get text item
      AnnotationItem textItem = null;
      // Clones the first item whose exact type is TextAnnotation; subclasses do not match. If none
      // is found, the wrapper below creates a new TextAnnotation.
      foreach (AnnotationItem itr in Filter.AnnotationDocument.Items)
      {
        if (itr.GetType() == typeof(TextAnnotation))
        {
          textItem = itr.Clone();
          break;
        }
      }

      m_Stamp = new StampWrapper(textItem);

      // Units come from the filter, replacing the wrapper's pixel default before any position is
      // shown.
      m_Stamp.Units = new PositionUnits(Filter.StampCoordinatesUnits);

      checkRefImageMerge.Checked = Filter.Merge;

      // The controls are filled from the wrapper first, then the wrapper's item is placed on the
      // host.
      UpdateControls();
      UpdateAnnotationHostItem();
      m_RestoreState = false;
    }

    /// <summary>
    /// Save filter settings from the filter UI.
    /// </summary>
    private bool SaveStateToFilter()
    {
      // Stores a clone of the whole host document, which UpdateAnnotationHostItem left holding
      // only the stamp item. The method always returns true, so the OK path always continues.
      Filter.AnnotationDocument = AnnotationHost.Document.Clone();
      Filter.StampCoordinatesUnits = Stamp.Units.Units;
      Filter.Merge = checkRefImageMerge.Checked;
      return true;
    }

    /// <summary>
    /// Update all controls with the filter properties.
    /// </summary>
    private void UpdateControls()
    {
      // Does nothing while no wrapper exists yet. Each update below sets control values, which can
      // raise their change handlers.
      if (Stamp != null)
      {
        UpdateTextControl();
        UpdateFontGroupBox();
        UpdatePositionGroupBox();
        UpdateFrameGroupBox();
        UpdateFillGroupBox();
      }
    }

    /// <summary>
    /// Update stamp text control with the stamp text.
    /// </summary>
    private void UpdateTextControl()
    {
      textBoxText.Text = Stamp.Text;
    }

    /// <summary>
    /// Update font settings group box.
    /// </summary>
    private void UpdateFontGroupBox()
    {
      // Font name and size
      labelFontName.Text = string.Format(CultureInfo.CurrentCulture, "{0}, {1}pt", Stamp.FontInfo.Name, Stamp.FontInfo.Size);
      // The font color is shown as the swatch background. Justification is then selected by
      // casting the enum to the list index, and orientation by value match.
      pictureBoxFont.BackColor = Stamp.FontColor;
      // Font justification
      comboFontJustification.SelectedIndex = (int)Stamp.FontJustification;
      // Font orientation
      comboFontOrientation.SelectedItem = Stamp.FontOrientation;
    }

    /// <summary>
    /// Limits for the current unit are set first, so the values below are clamped to them. Math.Min
    /// keeps each value at or under Maximum, because NumericUpDown throws on a value above it. For
    /// example, pixels on a 300 dpi image allow up to 1,500,000.
    /// </summary>
    private void UpdatePositionGroupBox()
    {
      UpdatePositionControls();

      // Position units
      comboPositionUnits.SelectedItem = Stamp.Units;

      // Each assignment raises ValueChanged, which converts the figure back to pixels and writes
      // it into the stamp.
      numericPositionTop.Value = Math.Min((decimal)Stamp.Top, numericPositionTop.Maximum);
      numericPositionLeft.Value = Math.Min((decimal)Stamp.Left, numericPositionLeft.Maximum);
      numericPositionWidth.Value = Math.Min((decimal)Stamp.Width, numericPositionWidth.Maximum);
      numericPositionHeight.Value = Math.Min((decimal)Stamp.Height, numericPositionHeight.Maximum);
    }

    /// <summary>
    /// Frames exist only on TextAnnotation items. For any other item the checkbox is disabled and
    /// shown unchecked, along with every other frame control.
    /// </summary>
    private void UpdateFrameGroupBox()
    {
      bool frameVisible = Stamp.FrameVisible;

      if (Stamp.TextItem == null)
      {
        frameVisible = false;
        checkFramed.Enabled = frameVisible;
      }
      else
      {
        checkFramed.Enabled = true;
      }

      // CheckedChanged fires only on an actual change. Its handler writes FrameVisible and calls
      // this method again, and the second pass finds the same value and stops.
      checkFramed.Checked = frameVisible;

      pictureBoxFrame.Enabled = frameVisible;
      numericFrameThickness.Enabled = frameVisible;
      buttonFrameChange.Enabled = frameVisible;
      labelFrameColor.Enabled = frameVisible;
      labelFrameThickness.Enabled = frameVisible;
      checkFrameColorTransparent.Enabled = frameVisible;

      // Frame color
      if (frameVisible)
      {
        // The swatch always shows the opaque version of the color. Transparency is shown by the
        // checkbox, which treats any alpha below 255 as transparent.
        pictureBoxFrame.BackColor = CreateOpaqueColor(Stamp.FrameColor);
        checkFrameColorTransparent.Checked = IsTransparedColor(Stamp.FrameColor);
        // Frame thickness
        numericFrameThickness.Value = Stamp.FrameThickness;
      }
      else
      {
        // With the frame off, the swatch goes transparent and the thickness and transparency
        // controls keep their last values.
        pictureBoxFrame.BackColor = System.Drawing.Color.Transparent;
      }
    }

    private void UpdateFillGroupBox()
    {
      // Fill counts as on whenever the fill alpha is not zero. For example, alpha 127 means on and
      // transparent, 255 means on and opaque, and 0 means no fill.
      bool FillVisible = !IsInvisibleColor(Stamp.FillColor);

      pictureBoxFillColor.Enabled = FillVisible;
      checkFillColorTransparent.Enabled = FillVisible;
      labelFillColor.Enabled = FillVisible;
      buttonFillChanged.Enabled = FillVisible;

      if (FillVisible)
      {
        pictureBoxFillColor.BackColor = CreateOpaqueColor(Stamp.FillColor);
        checkFillColorTransparent.Checked = IsTransparedColor(Stamp.FillColor);
      }
      else
      {
        pictureBoxFillColor.BackColor = System.Drawing.Color.Transparent;
      }
      // Checked is set last. A change raises checkFilled_CheckedChanged, which derives the alpha
      // again from the transparency checkbox.
      checkFilled.Checked = FillVisible;
    }

    /// <summary>
    /// Update annotation host.
    /// </summary>
    private void UpdateAnnotationHostItem()
    {
      // Copies the filter's document to keep the document object's own properties, then empties
      // it. The only item added back is the wrapper's, so the host shows just the stamp.
      AnnotationHost.Document = Filter.AnnotationDocument.Clone();
      AnnotationHost.Document.Items.Clear();

      // Put the stamp item on the annotation host.
      AnnotationHost.Document.Items.Add(Stamp.Annotation);
      // Marks the stamp's control on the host as selected.
      AnnotationHost.ControlOfItem(Stamp.Annotation).Selected = true;
    }

    /// <summary>
    /// Update annotation host.
    /// </summary>
    private void UpdateAnnotationHost()
    {
      // Matches the host to the view's current scrollable size.
      AnnotationHost.Size = m_PreviewDigitalStamp.View.AutoScrollMinSize;

      PixImage image = m_PreviewDigitalStamp.View.Image;
      if (image != null)
      {
        // Skipped without an image, in which case DPI, image size and transform keep their
        // previous values. Otherwise it records the image's resolution and pixel size on the host
        // document.
        AnnotationHost.Document.ReferencedDpi = new PointF((float)image.XResolution, (float)image.YResolution);
        AnnotationHost.Document.ReferencedImageSize = new Size(image.Width, image.Height);
        // Set drawing transform.
        AnnotationHost.DrawingTransform = new AnnotationTransform(
          m_PreviewDigitalStamp.View.Orientation,
          new PointF((float)m_PreviewDigitalStamp.View.Scale.XScale, (float)m_PreviewDigitalStamp.View.Scale.YScale),
          new PointF(0.0f, 0.0f),
          new SizeF(image.Width, image.Height)
          );
      }
    }

    /// <summary>
    /// Create transparent color from selected color.
    /// </summary>
    /// <param name="color">color to be processed.</param>
    private static Color CreateTransparentColor(Color color)
    {
      // Alpha 127 is the single transparency level used, and RGB is kept. For example, opaque red
      // (255,255,0,0) becomes (127,255,0,0).
      return Color.FromArgb(127, color);
    }

    /// <summary>
    /// Create opaque color from selected color.
    /// </summary>
    /// <param name="color">color to be processed.</param>
    private static Color CreateOpaqueColor(Color color)
    {
      // Forces alpha 255 and keeps RGB. This is used for swatches and for the non-transparent
      // choice.
      return Color.FromArgb(255, color);
    }

    /// <summary>
    /// Check the color for transparency.
    /// </summary>
    /// <param name="color">color to be checked.</param>
    private static bool IsTransparedColor(Color color)
    {
      // Any alpha other than 255 counts as transparent, including 0 (invisible).
      return color.A != 255;
    }

    /// <summary>
    /// Check the color for invisibility.
    /// </summary>
    /// <param name="color">color to be checked.</param>
    private static bool IsInvisibleColor(Color color)
    {
      // Only alpha 0 counts as invisible. UpdateFillGroupBox uses this to decide whether fill is
      // on.
      return color.A == 0;
    }

    /// <summary>
    /// Create invisible color.
    /// </summary>
    /// <param name="color">color to be reworked.</param>
    private static Color CreateInvisibleColor(Color color)
    {
      // Keeps the RGB part, so switching fill back on restores the same hue at alpha 127 or 255.
      return Color.FromArgb(0, color);
    }

    #endregion

    /// <summary>
    /// Source image was changed.
    /// </summary>
    /// <param name="sender">Sender of message.</param>
    /// <param name="e">Data object.</param>
    private void ImageChanged(object sender, EventArgs e)
    {
      // Reloads the stamp from the filter but keeps the displayed position. The position is read
      // in the current units before UpdateAnnotationHost applies the new image's size, DPI and
      // transform, and the same figures are then written back through the wrapper, which converts
      // them to pixels again.
      LoadStateFromFilter();

      // Save current position.
      float left   = Stamp.Left;
      float top    = Stamp.Top;
      float width  = Stamp.Width;
      float height = Stamp.Height;

      UpdateAnnotationHost();

      // Restore current position.
      Stamp.Left   = left;
      Stamp.Top    = top;
      Stamp.Width  = width;
      Stamp.Height = height;
    }

    /// <summary>
    /// Process notification about filter changes.
    /// </summary>
    /// <param name="sender">Sender of event.</param>
    /// <param name="e">Event arguments object.</param>
    private void FilterStateChanged(object sender, FilterChangedEventArgs e)
    {
      // Active filter changed.
      FilterObject = e.Filter;
      // The edited filter is now a clone of the one in the event. After reloading all controls,
      // the new values become the baseline, so later mouse or key edits are compared against this
      // state.
      LoadStateFromFilter();
      m_PrevStampLeft = Stamp.Left;
      m_PrevStampTop = Stamp.Top;
      m_PrevStampWidth = Stamp.Width;
      m_PrevStampHeight = Stamp.Height;
      m_PrevStampFrameThickness = Stamp.FrameThickness;
      m_PrevStampText = Stamp.Text;
    }

    /// <summary>
    /// Annotation host was changed.
    /// </summary>
    /// <param name="sender">Sender of event.</param>
    /// <param name="e">Event arguments object.</param>
    private void AnnotationDocumentContentChanged(object sender, ZaldeRix.Annotation.ChangeEventArgs e)
    {
      // Ensure that the changed item has non-negative position
      if (e.Item != null)
      {
        // Clamps the item before UpdateControls reads positions, so the controls show the
        // corrected corner.
        ValidateItemBounds(e.Item);
      }
      UpdateControls();
    }

    /// <summary>
    /// Process "MouseUp" notification.
    /// </summary>
    /// <param name="sender">Sender of message.</param>
    /// <param name="e">Event arguments object.</param>
    private void AnnotationHostMouseUp(object sender, MouseEventArgs e)
    {
      // Mouse drags and resizes change the item directly. The preview is refreshed only on
      // release, and only if bounds or frame thickness differ from the last applied values.
      ChangeStampPosition();
    }

    /// <summary>
    /// Ensure that the top-left corner of the item bounds is non-negative.
    /// </summary>
    /// <param name="item">Item to be corrected.</param>
    private static void ValidateItemBounds(AnnotationItem item)
    {
      // Only the top-left corner moves and width and height are kept. For example, bounds (-12,
      // 30, 100, 40) become (0, 30, 100, 40).
      RectangleF itemRect = item.Bounds;
      // Check if rectangle corners are in non-negative area
      bool xIsNegative = itemRect.Left < 0.0f;
      bool yIsNegative = itemRect.Top < 0.0f;
      if (xIsNegative || yIsNegative)
      {
        // Ensure that top-left corner is in non-negative area
        itemRect = new RectangleF(xIsNegative ? 0.0f : itemRect.Left, yIsNegative ? 0.0f : itemRect.Top, itemRect.Width, itemRect.Height);
      }

      // Bounds is assigned only when a corner was clamped, so an item that is already valid is
      // never written back from here.
      if (itemRect != item.Bounds)
      {
        item.Bounds = itemRect;
      }
    }

    /// <summary>
    /// Asking preview to redraw region respecting size.
    /// </summary>
    private void UpdatePreview()
    {
      // Nothing is saved or applied during a restore. Otherwise the host document goes into the
      // filter before it is sent to the preview, so the preview always gets the latest control
      // state.
      if (!m_RestoreState)
      {
        SaveStateToFilter();
        ApplyFilter();
      }
    }

    /// <summary>
    /// Apply current Digital Stamp filter.
    /// </summary>
    private void ApplyFilter()
    {
      // Does nothing when no filter is held, for example after Cancel has cleared it.
      if (FilterObject != null)
      {
        // The baseline is recorded before SetFilter, so it always matches what was last sent to
        // the preview.
        if (Stamp != null)
        {
          // Save current stamp item size.
          m_PrevStampLeft = Stamp.Left;
          m_PrevStampTop = Stamp.Top;
          m_PrevStampWidth = Stamp.Width;
          m_PrevStampHeight = Stamp.Height;
          m_PrevStampFrameThickness = Stamp.FrameThickness;
          m_PrevStampText = Stamp.Text;
        }
        // Apply filter.
        m_PreviewDigitalStamp.SetFilter(FilterObject);
      }
    }

    /// <summary>
    /// Check stamp position for changes.
    /// </summary>
    private void ChangeStampPosition()
    {
      // Uses exact float comparison. Positions come from whole pixels through the same conversion,
      // so an unchanged item in unchanged units gives identical values. Text is compared
      // separately in textBoxText_TextChanged.
      if ((Stamp.Left != m_PrevStampLeft) ||
          (Stamp.Top != m_PrevStampTop) ||
          (Stamp.Width != m_PrevStampWidth) ||
          (Stamp.Height != m_PrevStampHeight) ||
          (Stamp.FrameThickness != m_PrevStampFrameThickness))
      {
        UpdatePreview();
      }
    }

    #region Form event handling code

    /// <summary>
    /// Process mouse click on "OK" button.
    /// </summary>
    /// <param name="sender">Message sender.</param>
    /// <param name="e">Associated data.</param>
    private void buttonOK_Click(object sender, EventArgs e)
    {
      // Removing the handler with a new delegate works because delegates compare by target and
      // method. The result is OK when the preview reports an applied change or the pane is
      // collapsed; an expanded dialog with no applied change returns Cancel.
      if (SaveStateToFilter())
      {
        // Detach event handlers to avoid handling events from EventSubscribers
        m_PreviewDigitalStamp.FilterChanged -= new EventHandler<FilterChangedEventArgs>(FilterStateChanged);
        m_PreviewDigitalStamp.ImageChanged -= new EventHandler(ImageChanged);
        if (m_PreviewDigitalStamp.FilterStateChanged || !Expanded)
        {
          DialogResult = DialogResult.OK;
        }
        else
        {
          DialogResult = DialogResult.Cancel;
        }
      }
    }

    /// <summary>
    /// Process mouse click on "Cancel" button.
    /// </summary>
    /// <param name="sender">Message sender.</param>
    /// <param name="e">Associated data.</param>
    private void buttonCancel_Click(object sender, EventArgs e)
    {
      // Clearing the field makes FilterObject return null from now on.
      m_Filter = null;

      // Detach event handlers to avoid handling events from EventSubscribers
      m_PreviewDigitalStamp.FilterChanged -= new EventHandler<FilterChangedEventArgs>(FilterStateChanged);
      m_PreviewDigitalStamp.ImageChanged -= new EventHandler(ImageChanged);

      // Undo changes only if they have been applied
      if (m_PreviewDigitalStamp.FilterStateChanged)
      {
        // Asks the filter manager to undo only when the preview reports that a filter state was
        // applied.
        PixIpFilterManager.FilterChanged(null, FilterState.UndoChanges);
      }

      DialogResult = DialogResult.Cancel;
    }

    /// <summary>
    /// Raised when editing of the stamp text is requested.
    /// </summary>
    public event EventHandler<StampAnnotationTextEventArgs> StampAnnotationTextEditing;

    /// <summary>
    /// Arguments of stamp text editing event.
    /// </summary>
    public class StampAnnotationTextEventArgs : EventArgs
    {
      /// <summary>
      /// Text of stamp annotation
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      private string m_StampText;

      /// <summary>
      /// Create arguments of stamp text editing event.
      /// </summary>
      /// <param name="stampText">Text of stamp annotation being edited.</param>
      public StampAnnotationTextEventArgs(string stampText)
      {
        m_StampText = stampText;
      }

      /// <summary>
      /// Text of stamp annotation.
      /// </summary>
      public string StampAnnotationText
      {
        // Handlers of StampAnnotationTextEditing replace the text through this setter.
        // buttonStampTextChange_Click copies the value back into the text box after the event
        // returns.
        get
        {
          return m_StampText;
        }
        set
        {
          m_StampText = value;
        }
      }
    }

    /// <summary>
    /// Process dialog shown event.
    /// </summary>
    /// <param name="sender">Sender of event.</param>
    /// <param name="e">Associated arguments.</param>
    private void DigitalStampForm_Shown(object sender, EventArgs e)
    {
      // The subscriber check runs once here. A handler for StampAnnotationTextEditing must
      // therefore be attached before the form is shown for the text-edit button to stay visible.
      if (StampAnnotationTextEditing == null)
      {
        buttonStampTextChange.Visible = false;
        buttonStampTextChange.Size = new System.Drawing.Size(237, buttonStampTextChange.Size.Height);
      }

      // Setup PreviewControl
      m_PreviewDigitalStamp.Text = this.Text;
      // Preview events are attached only once the form is shown, matching their removal in the OK
      // and Cancel handlers.
      m_PreviewDigitalStamp.ImageChanged += new EventHandler(ImageChanged);
      m_PreviewDigitalStamp.FilterChanged += new EventHandler<FilterChangedEventArgs>(FilterStateChanged);

      // Load dialog state from filter.
      LoadStateFromFilter();
      // The order matters. Load fills the wrapper and host, save writes the host's single item
      // into the filter, and ApplyFilter sends it and records the baseline. Position limits and
      // the host transform are then set up for the current image.
      SaveStateToFilter();
      // Apply filter to the preview.
      ApplyFilter();
      // Prepare position controls.
      UpdatePositionControls();
      // Update annotation host.
      UpdateAnnotationHost();
    }

    /// <summary>
    /// Process key down notification.
    /// </summary>
    /// <param name="sender">Sender of event.</param>
    /// <param name="e">Associated arguments.</param>
    private void DigitalStampForm_KeyDown(object sender, KeyEventArgs e)
    {
      // Escape takes the same path as the Cancel button. KeyPreview is on, so the form sees the
      // key before the focused control does.
      if (e.KeyCode == Keys.Escape)
      {
        buttonCancel_Click(this, new EventArgs());
      }
    }

    /// <summary>
    /// Process changing of stamp text.
    /// </summary>
    /// <param name="sender">Sender of event.</param>
    /// <param name="e">Associated arguments.</param>
    private void textBoxText_TextChanged(object sender, EventArgs e)
    {
      // The wrapper is updated on every text change, but the preview is refreshed only when the
      // text differs from the last applied text.
      Stamp.Text = textBoxText.Text;

      if (m_PrevStampText != Stamp.Text)
      {
        UpdatePreview();
      }
    }

    /// <summary>
    /// Process changing stamp's text justification setting.
    /// </summary>
    /// <param name="sender">Sender of event.</param>
    /// <param name="e">Associated arguments.</param>
    private void comboFontJustification_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Casts the list position straight to HorizontalAlignment, relying on the item order set in
      // the constructor.
      System.Windows.Forms.HorizontalAlignment alignment = (System.Windows.Forms.HorizontalAlignment)comboFontJustification.SelectedIndex;
      if (Stamp.FontJustification != alignment)
      {
        Stamp.FontJustification = alignment;
        UpdatePreview();
      }
    }

    /// <summary>
    /// Process changing stamp's orientation setting.
    /// </summary>
    /// <param name="sender">Sender of event.</param>
    /// <param name="e">Associated arguments.</param>
    private void comboFontOrientation_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Orientations are compared by their PixOrientation value, so reselecting the current entry
      // does nothing.
      TextOrientation orientation = (TextOrientation)comboFontOrientation.SelectedItem;
      if (Stamp.FontOrientation.Orientation != orientation.Orientation)
      {
        Stamp.FontOrientation = orientation;
        UpdatePreview();
      }
    }

    /// <summary>
    /// Change current font.
    /// </summary>
    /// <param name="sender">Sender of event.</param>
    /// <param name="e">Associated arguments.</param>
    private void buttonFontChange_Click(object sender, EventArgs e)
    {
      // Opens a new font dialog each time, filled with the stamp font and color. The stamp changes
      // only when color, name, size, style or width scale differ.
      FontDialog fontDlg = new FontDialog();
      fontDlg.ShowColor = true;
      fontDlg.Font = Stamp.FontInfo.CreateFont();
      fontDlg.Color = Stamp.FontColor;
      if (fontDlg.ShowDialog() == DialogResult.OK)
      {
        FontInfo fontInfo = new FontInfo(fontDlg.Font);
        if ((Stamp.FontColor != fontDlg.Color) ||
            (fontInfo.Name != Stamp.FontInfo.Name) ||
            (fontInfo.Size != Stamp.FontInfo.Size) ||
            (fontInfo.Style != Stamp.FontInfo.Style) ||
            (fontInfo.WidthScale != Stamp.FontInfo.WidthScale))
        {
          Stamp.FontInfo = fontInfo;
          Stamp.FontColor = fontDlg.Color;
          UpdateFontGroupBox();
          UpdatePreview();
        }
      }
    }

    /// <summary>
    /// Process changing of stamp text filling.
    /// </summary>
    /// <param name="sender">Sender of event.</param>
    /// <param name="e">Associated arguments.</param>
    private void checkFilled_CheckedChanged(object sender, EventArgs e)
    {
      // Turning fill on keeps the stored RGB and applies alpha 127 or 255 according to the
      // transparency checkbox. Turning it off sets alpha 0, for example (0,255,255,255) becomes
      // (127,255,255,255) when fill returns with transparency checked.
      if (checkFilled.Checked)
      {
        if (checkFillColorTransparent.Checked)
        {
          Stamp.FillColor = CreateTransparentColor(Stamp.FillColor);
        }
        else
        {
          Stamp.FillColor = CreateOpaqueColor(Stamp.FillColor);
        }
      }
      else
      {
        Stamp.FillColor = CreateInvisibleColor(Stamp.FillColor);
      }

      UpdateFillGroupBox();
      UpdatePreview();
    }

    /// <summary>
    /// Process changing of stamp text framing.
    /// </summary>
    /// <param name="sender">Sender of event.</param>
    /// <param name="e">Associated arguments.</param>
    private void checkFramed_CheckedChanged(object sender, EventArgs e)
    {
      // Only TextAnnotation items take the value; for other items the setter ignores it and the
      // controls are redrawn as off.
      Stamp.FrameVisible = checkFramed.Checked;
      UpdateFrameGroupBox();
      UpdatePreview();
    }

    /// <summary>
    /// Change stamp text filling color.
    /// </summary>
    /// <param name="sender">Sender of event.</param>
    /// <param name="e">Associated arguments.</param>
    private void buttonFillChanged_Click(object sender, EventArgs e)
    {
      // The shared dialog starts from the stored fill color. A different pick is given alpha 127
      // or 255 from the transparency checkbox before it is stored.
      ColorDialog fillColorDialog = ColorChangeDialog;
      fillColorDialog.Color = Stamp.FillColor;
      if (fillColorDialog.ShowDialog() == DialogResult.OK)
      {
        if (fillColorDialog.Color != Stamp.FillColor)
        {
          if (checkFillColorTransparent.Checked)
          {
            Stamp.FillColor = CreateTransparentColor(fillColorDialog.Color);
          }
          else
          {
            Stamp.FillColor = CreateOpaqueColor(fillColorDialog.Color);
          }
          UpdateFillGroupBox();
          UpdatePreview();
        }
      }
    }

    /// <summary>
    /// Change stamp text frame color.
    /// </summary>
    /// <param name="sender">Sender of event.</param>
    /// <param name="e">Associated arguments.</param>
    private void buttonFrameChange_Click(object sender, EventArgs e)
    {
      ColorDialog frameColorDialog = ColorChangeDialog;
      // The dialog starts from the opaque frame color, and the pick is compared as opaque ARGB
      // integers, so only an RGB change updates the frame. The new color then gets alpha 127 or
      // 255 from the transparency checkbox.
      frameColorDialog.Color = CreateOpaqueColor(Stamp.FrameColor);
      if (frameColorDialog.ShowDialog() == DialogResult.OK)
      {
        if (frameColorDialog.Color.ToArgb() != CreateOpaqueColor(Stamp.FrameColor).ToArgb())
        {
          if (checkFrameColorTransparent.Checked)
          {
            Stamp.FrameColor = CreateTransparentColor(frameColorDialog.Color);
          }
          else
          {
            Stamp.FrameColor = CreateOpaqueColor(frameColorDialog.Color);
          }
          UpdateFrameGroupBox();
          UpdatePreview();
        }
      }
    }

    /// <summary>
    /// Change stamp text filling color transparency state.
    /// </summary>
    /// <param name="sender">Sender of event.</param>
    /// <param name="e">Associated arguments.</param>
    private void checkFillColorTransparent_CheckedChanged(object sender, EventArgs e)
    {
      // Changes only the fill alpha, for example (255,0,128,0) to (127,0,128,0) and back. The
      // swatch and other controls are not refreshed.
      if (checkFillColorTransparent.Checked)
      {
        Stamp.FillColor = CreateTransparentColor(Stamp.FillColor);
      }
      else
      {
        Stamp.FillColor = CreateOpaqueColor(Stamp.FillColor);
      }
      UpdatePreview();
    }

    /// <summary>
    /// Change stamp text frame color transparency state.
    /// </summary>
    /// <param name="sender">Sender of event.</param>
    /// <param name="e">Associated arguments.</param>
    private void checkFrameColorTransparent_CheckedChanged(object sender, EventArgs e)
    {
      // Applies the same alpha switch as the fill to the border color. The setter ignores it on
      // items that are not TextAnnotation.
      if (checkFrameColorTransparent.Checked)
      {
        Stamp.FrameColor = CreateTransparentColor(Stamp.FrameColor);
      }
      else
      {
        Stamp.FrameColor = CreateOpaqueColor(Stamp.FrameColor);
      }
      UpdatePreview();
    }

    /// <summary>
    /// Change coordinates units.
    /// </summary>
    /// <param name="sender">Sender of event.</param>
    /// <param name="e">Associated arguments.</param>
    private void comboPositionUnits_SelectedIndexChanged(object sender, EventArgs e)
    {
      // The stamp is stored in pixels, so changing units changes only the displayed figures.
      // Writing them back through ValueChanged converts them to pixels again. Restore mode is held
      // during the reload and then returned to its earlier value before the single UpdatePreview
      // call.
      if (Stamp.Units.Units != ((PositionUnits)comboPositionUnits.SelectedItem).Units)
      {
        bool restoreStoredState = m_RestoreState;
        m_RestoreState = true;
        Stamp.Units = (PositionUnits)comboPositionUnits.SelectedItem;
        UpdatePositionControls();
        UpdatePositionGroupBox();
        m_RestoreState = restoreStoredState;
        UpdatePreview();
      }
    }

    /// <summary>
    /// The maximum is 5000 units, scaled per unit: pixels are multiplied by the image's horizontal
    /// resolution (300 when no image is loaded) and millimeters by 25.4. For example, 200 dpi
    /// allows 1,000,000 pixels and millimeters allow 127,000, while inches and percents stay at
    /// 5000. Inches and millimeters use one decimal and 0.1 steps and turn on decimal-point mode.
    /// </summary>
    private void UpdatePositionControls()
    {
      // Prepare position controls
      PixImage image = m_PreviewDigitalStamp.View.Image;
      decimal maxPos = 5000;
      switch (Stamp.Units.Units)
      {
        case DigitalStamp.CoordinatesUnits.inPixels:
          // goto case carries on into the shared integer setup, since C# does not allow implicit
          // case fall-through.
          maxPos *= (image != null) ? (decimal)(double)image.XResolution : 300;
          goto case DigitalStamp.CoordinatesUnits.inPercents;
        case DigitalStamp.CoordinatesUnits.inPercents:
          m_IsDecimalPointMode = false;
          numericPositionTop.DecimalPlaces = 0;
          numericPositionTop.Increment = 1;
          numericPositionTop.Maximum = maxPos;
          numericPositionLeft.DecimalPlaces = 0;
          numericPositionLeft.Increment = 1;
          numericPositionLeft.Maximum = maxPos;
          numericPositionWidth.DecimalPlaces = 0;
          numericPositionWidth.Increment = 1;
          numericPositionWidth.Maximum = maxPos;
          numericPositionHeight.DecimalPlaces = 0;
          numericPositionHeight.Increment = 1;
          numericPositionHeight.Maximum = maxPos;
          break;
        case DigitalStamp.CoordinatesUnits.inMillimeters:
          // Continues into the shared one-decimal setup for inches.
          maxPos *= 25.4M;
          goto case DigitalStamp.CoordinatesUnits.inInches;
        case DigitalStamp.CoordinatesUnits.inInches:
          m_IsDecimalPointMode = true;
          numericPositionTop.DecimalPlaces = 1;
          numericPositionTop.Increment = 0.1M;
          numericPositionTop.Maximum = maxPos;
          numericPositionLeft.DecimalPlaces = 1;
          numericPositionLeft.Increment = 0.1M;
          numericPositionLeft.Maximum = maxPos;
          numericPositionWidth.DecimalPlaces = 1;
          numericPositionWidth.Increment = 0.1M;
          numericPositionWidth.Maximum = maxPos;
          numericPositionHeight.DecimalPlaces = 1;
          numericPositionHeight.Increment = 0.1M;
          numericPositionHeight.Maximum = maxPos;
          break;
      }
    }

    /// <summary>
    /// The event is copied to a local before the null check, then raised with the current text.
    /// Whatever the handler leaves in the arguments goes back into the text box, which updates the
    /// stamp, and the preview is refreshed even with no handler.
    /// </summary>
    private void buttonStampTextChange_Click(object sender, EventArgs e)
    {
      EventHandler<StampAnnotationTextEventArgs> evHandler = StampAnnotationTextEditing;
      if (evHandler != null)
      {
        StampAnnotationTextEventArgs eventArgs = new StampAnnotationTextEventArgs(textBoxText.Text);
        evHandler(this, eventArgs);
        textBoxText.Text = eventArgs.StampAnnotationText;
      }
      UpdatePreview();
    }

    private void checkRefImageMerge_CheckedChanged(object sender, EventArgs e)
    {
      // The merge flag is not held in the wrapper. SaveStateToFilter reads this checkbox when
      // UpdatePreview runs.
      UpdatePreview();
    }

    private void numericPositionTop_ValueChanged(object sender, EventArgs e)
    {
      // ValueChanged only updates the stamp. The preview refresh is left to KeyUp, Validated or
      // the host's MouseUp, all of which go through ChangeStampPosition.
      Stamp.Top = (float)numericPositionTop.Value;
    }

    private void numericPositionLeft_ValueChanged(object sender, EventArgs e)
    {
      Stamp.Left = (float)numericPositionLeft.Value;
    }

    private void numericPositionWidth_ValueChanged(object sender, EventArgs e)
    {
      Stamp.Width = (float)numericPositionWidth.Value;
    }

    private void numericPositionHeight_ValueChanged(object sender, EventArgs e)
    {
      Stamp.Height = (float)numericPositionHeight.Value;
    }

    private void numericFrameThickness_ValueChanged(object sender, EventArgs e)
    {
      // The value is cast to int. The control is limited to 1..1000 with no decimals.
      Stamp.FrameThickness = (int)numericFrameThickness.Value;
    }

    private void numericPositionTop_KeyUp(object sender, KeyEventArgs e)
    {
      // In pixel or percent mode, each key release copies the control's Value into the stamp and
      // checks for a change. In inch or millimeter mode, that happens in the Validated handler
      // instead.
      if (!m_IsDecimalPointMode)
      {
        numericPositionTop_ValueChanged(sender, e);
        ChangeStampPosition();
      }
    }

    private void numericPositionLeft_KeyUp(object sender, KeyEventArgs e)
    {
      if (!m_IsDecimalPointMode)
      {
        numericPositionLeft_ValueChanged(sender, e);
        ChangeStampPosition();
      }
    }

    private void numericPositionWidth_KeyUp(object sender, KeyEventArgs e)
    {
      if (!m_IsDecimalPointMode)
      {
        numericPositionWidth_ValueChanged(sender, e);
        ChangeStampPosition();
      }
    }

    private void numericPositionHeight_KeyUp(object sender, KeyEventArgs e)
    {
      if (!m_IsDecimalPointMode)
      {
        numericPositionHeight_ValueChanged(sender, e);
        ChangeStampPosition();
      }
    }

    private void numericFrameThickness_KeyUp(object sender, KeyEventArgs e)
    {
      // Thickness commits on every key release whatever the unit mode, and ChangeStampPosition
      // also compares it.
      numericFrameThickness_ValueChanged(sender, e);
      ChangeStampPosition();
    }

    private void numericPositionTop_Validated(object sender, EventArgs e)
    {
      // Decimal-point mode commits when the control is validated on leaving it, not on each key
      // release.
      if (m_IsDecimalPointMode)
      {
        numericPositionTop_ValueChanged(sender, e);
        ChangeStampPosition();
      }
    }

    private void numericPositionLeft_Validated(object sender, EventArgs e)
    {
      if (m_IsDecimalPointMode)
      {
        numericPositionLeft_ValueChanged(sender, e);
        ChangeStampPosition();
      }
    }

    private void numericPositionWidth_Validated(object sender, EventArgs e)
    {
      if (m_IsDecimalPointMode)
      {
        numericPositionWidth_ValueChanged(sender, e);
        ChangeStampPosition();
      }
    }

    private void numericPositionHeight_Validated(object sender, EventArgs e)
    {
      if (m_IsDecimalPointMode)
      {
        numericPositionHeight_ValueChanged(sender, e);
        ChangeStampPosition();
      }
    }

    #endregion

    #region Classes for Digital Stamp wrapping

    /// <summary>
    /// Read-only value wrapper, so orientations can be listed in a combo box under localized names
    /// and matched by value.
    /// </summary>
    private struct TextOrientation
    {
      private readonly PixOrientation m_Orientation;
      public TextOrientation(PixOrientation orientation)
      {
        m_Orientation = orientation;
      }

      public PixOrientation Orientation
      {
        get { return m_Orientation; }
      }

      public override string ToString()
      {
        // Any orientation outside the eight handled cases gets an empty display string.
        string str = string.Empty;
        switch (m_Orientation)
        {
          case PixOrientation.Portrait: str = Resources.Portrait;break;
          case PixOrientation.Landscape: str = Resources.Landscape; break;
          case PixOrientation.DegNeg180: str = Resources.Deg180; break;
          case PixOrientation.DegNeg270: str = Resources.Deg270; break;

          case PixOrientation.PortraitMirrored: str = Resources.PortraitMirrored; break;
          case PixOrientation.LandscapeMirrored: str = Resources.LandscapeMirrored; break;
          case PixOrientation.DegNeg180Mirrored: str = Resources.Mirrored180; break;
          case PixOrientation.DegNeg270Mirrored: str = Resources.Mirrored270; break;
        }
        return str;
      }
    }
    /// <summary>
    /// Same pattern for coordinate units. It also names percents, which the wrapper converts using
    /// the referenced image size.
    /// </summary>
    private struct PositionUnits
    {
      private readonly DigitalStamp.CoordinatesUnits m_Units;
      public PositionUnits(DigitalStamp.CoordinatesUnits units)
      {
        m_Units = units;
      }

      public DigitalStamp.CoordinatesUnits Units
      {
        get { return m_Units; }
      }

      public override string ToString()
      {
        string str = string.Empty;
        switch (m_Units)
        {
          case DigitalStamp.CoordinatesUnits.inPixels: str = Resources.Pixels;break;
          case DigitalStamp.CoordinatesUnits.inPercents: str = Resources.Percentage; break;
          case DigitalStamp.CoordinatesUnits.inInches: str = Resources.Inches; break;
          case DigitalStamp.CoordinatesUnits.inMillimeters: str = Resources.Millimeters; break;
        }
        return str;
      }
    }

    /// <summary>
    /// Wrapper class around Digital Stamp filter.
    /// </summary>
    private class StampWrapper
    {
      #region Private fields

      /// <summary>
      /// The edited item. For a TextAnnotation, text, font, color, alignment, orientation and
      /// border are read and written on it directly, and position is converted between pixels and
      /// Units.
      /// </summary>
      private AnnotationItem m_Annotation;

      private PositionUnits m_Units;

      /// <summary>
      /// Fallback frame values returned for items that are not TextAnnotation. The setters change
      /// them only when a TextAnnotation exists, so otherwise they keep the constructor defaults:
      /// not visible, transparent, thickness 1.
      /// </summary>
      private bool m_TextFrameVisible;
      private Color m_TextFrameColor;
      private int m_TextFrameThickness;

      #endregion

      #region Initialization

      /// <summary>
      /// Initialize wrapper object with pointer to filter object.
      /// </summary>
      /// <param name="item">Pointer to filter object.</param>
      public StampWrapper(AnnotationItem item)
      {
        // A null item becomes a new TextAnnotation, so there is always a text item to edit when
        // the filter holds none.
        if (item == null)
        {
          // Preparing annotation for DigitalStamp filter.
          item = new TextAnnotation();
        }
        m_Annotation = item;

        // Pixels until LoadStateFromFilter assigns the filter's units.
        m_Units = new PositionUnits(DigitalStamp.CoordinatesUnits.inPixels);

        m_TextFrameColor = Color.Transparent;
        m_TextFrameThickness = 1;
      }

      #endregion

      #region Properties

      public AnnotationItem Annotation { get { return m_Annotation; } }

      /// <summary>
      /// Null when the item is not a TextAnnotation. The frame properties branch on this.
      /// </summary>
      public TextAnnotation TextItem { get { return m_Annotation as TextAnnotation; } }

      /// <summary>
      /// Stamp text.
      /// </summary>
      public string Text
      {
        // Each text setter reads the item's ItemText, changes one field and assigns the whole
        // value back through SetItemText. For items that are not TextAnnotation, reads return a
        // fresh ItemText and writes are dropped.
        get { return GetItemText(m_Annotation).Text; }
        set
        {
          ItemText itemText = GetItemText(m_Annotation);
          itemText.Text = value;
          SetItemText(ref m_Annotation, ref itemText);
        }
      }

      /// <summary>
      /// Stamp font.
      /// </summary>
      public FontInfo FontInfo
      {
        get { return GetItemText(m_Annotation).FontInfo; }
        set
        {
          ItemText itemText = GetItemText(m_Annotation);
          itemText.FontInfo = value;
          SetItemText(ref m_Annotation, ref itemText);
        }
      }

      /// <summary>
      /// Stamp text font color.
      /// </summary>
      public Color FontColor
      {
        get { return GetItemText(m_Annotation).Color; }
        set
        {
          ItemText itemText = GetItemText(m_Annotation);
          itemText.Color = value;
          SetItemText(ref m_Annotation, ref itemText);
        }
      }

      /// <summary>
      /// Stamp text horizontal font justification.
      /// </summary>
      public HorizontalAlignment FontJustification
      {
        get { return GetItemText(m_Annotation).HorizontalAlignment; }
        set
        {
          ItemText itemText = GetItemText(m_Annotation);
          itemText.HorizontalAlignment = value;
          SetItemText(ref m_Annotation, ref itemText);
        }
      }

      /// <summary>
      /// Stamp text font orientation.
      /// </summary>
      public TextOrientation FontOrientation
      {
        // Wraps the stored PixOrientation so it can be matched against the combo items.
        get { return new TextOrientation(GetItemText(m_Annotation).Orientation); }
        set
        {
          ItemText itemText = GetItemText(m_Annotation);
          itemText.Orientation = value.Orientation;
          SetItemText(ref m_Annotation, ref itemText);
        }
      }

      /// <summary>
      /// Units of position.
      /// </summary>
      public PositionUnits Units
      {
        get { return m_Units; }
        set
        {
          m_Units = value;
        }
      }

      /// <summary>
      /// Stamp text top position.
      /// If you want to decrease a stamp text top position, please, set value according to CoordinatesUnits used.
      /// </summary>
      public float Top
      {
        // Positions are stored on the item in pixels. The getter converts them to Units, and the
        // setter converts back, already rounded, then int-cast. Top and Height use the vertical
        // axis, Left and Width the horizontal. For example, in percents with an 800-high
        // reference, Top 12.5 stores 100 and reads back 12.5.
        get { return ConvertFromPixels(m_Annotation.Top, Units, false); }
        set { m_Annotation.Top = (int)ConvertToPixels(value, Units, false); }
      }

      /// <summary>
      /// Stamp text left position.
      /// </summary>
      public float Left
      {
        get { return ConvertFromPixels(m_Annotation.Left, Units, true); }
        set { m_Annotation.Left = (int)ConvertToPixels(value, Units, true); }
      }

      /// <summary>
      /// Stamp text width.
      /// </summary>
      public float Width
      {
        get { return ConvertFromPixels(m_Annotation.Width, Units, true); }
        set { m_Annotation.Width = (int)ConvertToPixels(value, Units, true); }
      }

      /// <summary>
      /// Stamp text height.
      /// </summary>
      public float Height
      {
        get { return ConvertFromPixels(m_Annotation.Height, Units, false); }
        set { m_Annotation.Height = (int)ConvertToPixels(value, Units, false); }
      }

      /// <summary>
      /// Stamp text fill color.
      /// </summary>
      public Color FillColor
      {
        // Fill is the item's background color. The form uses its alpha to mean off (0),
        // transparent (127) or opaque (255).
        get { return m_Annotation.BackColor; }
        set { m_Annotation.BackColor = value; }
      }

      /// <summary>
      /// Stamp text frame visibility. If true then text is enclosed into a frame.
      /// </summary>
      public bool FrameVisible
      {
        get
        {
          if (TextItem != null)
            return TextItem.Border.Visible;
          else
            return m_TextFrameVisible;
        }
        set
        {
          if (TextItem != null)
          {
            // The border is read, changed and assigned back as a whole, and the fallback field is
            // kept in step.
            ItemLine theBorder = TextItem.Border;
            theBorder.Visible = value;
            TextItem.Border = theBorder;
            m_TextFrameVisible = value;
          }
        }
      }

      /// <summary>
      /// Stamp text frame color.
      /// </summary>
      public Color FrameColor
      {
        get
        {
          if (TextItem != null)
            return ((TextAnnotation)m_Annotation).Border.Color;
          else
            return m_TextFrameColor;
        }
        set
        {
          if (TextItem != null)
          {
            ItemLine theBorder = TextItem.Border;
            theBorder.Color = value;
            TextItem.Border = theBorder;
            m_TextFrameColor = value;
          }
        }
      }

      /// <summary>
      /// Stamp text frame thickness.
      /// </summary>
      public int FrameThickness
      {
        get
        {
          // The border width is truncated to int.
          if (TextItem != null)
            return (int)TextItem.Border.Width;
          else
            return m_TextFrameThickness;
        }
        set
        {
          if (TextItem != null)
          {
            ItemLine theBorder = TextItem.Border;
            theBorder.Width = value;
            TextItem.Border = theBorder;
            m_TextFrameThickness = value;
          }
        }
      }

      #endregion

      /// <summary>
      /// Extract item text from an annotation item.
      /// </summary>
      private static ItemText GetItemText(AnnotationItem item)
      {
        // Always returns an ItemText, a fresh one for items that are not TextAnnotation, so the
        // getters above always have a value to read.
        ItemText itemText = new ItemText();
        TextAnnotation textItem = item as TextAnnotation;
        if (textItem != null)
        {
          itemText = textItem.Text;
        }
        return itemText;
      }

      /// <summary>
      /// Set item text in an annotation item.
      /// </summary>
      private static void SetItemText(ref AnnotationItem item, ref ItemText text)
      {
        // Does nothing for items that are not TextAnnotation, and neither ref argument is
        // reassigned.
        TextAnnotation textItem = item as TextAnnotation;
        if (textItem != null)
        {
          textItem.Text = text;
        }
      }

      /// <summary>
      /// Convert values to pixels.
      /// </summary>
      /// <param name="value">Source value.</param>
      /// <param name="units">Source value units.</param>
      /// <param name="direction">Convertation of x-distance if true, y-distance in other case.</param>
      /// <returns>Value in pixels.</returns>
      private float ConvertToPixels(float value, PositionUnits units, bool direction)
      {
        // A negative referenced size or DPI returns the value unchanged and unrounded. Otherwise
        // percents scale by the referenced width or height, inches and millimeters go through
        // PixIpDistanceConverter with that axis's DPI, and pixels pass as is. Math.Round rounds
        // halves to even, so 25 percent of 1200 gives 300, 33.3 of 1000 gives 333, and 12.5 gives
        // 12.
        if ((m_Annotation.ReferencedImageSize.Width < 0) ||
            (m_Annotation.ReferencedImageSize.Height < 0) ||
            (m_Annotation.ReferencedDpi.X < 0) || (m_Annotation.ReferencedDpi.Y < 0))
        {
          return value;
        }

        float distance = value;
        switch (units.Units)
        {
          case DigitalStamp.CoordinatesUnits.inPercents:
            distance = (direction) ? value / 100 * m_Annotation.ReferencedImageSize.Width : value / 100 * m_Annotation.ReferencedImageSize.Height;
            break;
          case DigitalStamp.CoordinatesUnits.inInches:
            distance = (direction) ? PixIpDistanceConverter.ToPixels(value, PixIpDistanceUnit.Inches, m_Annotation.ReferencedDpi.X) :
                                     PixIpDistanceConverter.ToPixels(value, PixIpDistanceUnit.Inches, m_Annotation.ReferencedDpi.Y);
            break;
          case DigitalStamp.CoordinatesUnits.inMillimeters:
            distance = (direction) ? PixIpDistanceConverter.ToPixels(value, PixIpDistanceUnit.Millimeters, m_Annotation.ReferencedDpi.X) :
                                     PixIpDistanceConverter.ToPixels(value, PixIpDistanceUnit.Millimeters, m_Annotation.ReferencedDpi.Y);
            break;
          case DigitalStamp.CoordinatesUnits.inPixels:
            break;
        }
        return (float)Math.Round(distance);
      }

      /// <summary>
      /// Convert values to requested units.
      /// </summary>
      /// <param name="value">Source value.</param>
      /// <param name="units">Destination value units.</param>
      /// <param name="direction">Convertation of x-distance if true, y-distance in other case.</param>
      /// <returns>Value specified in needed units.</returns>
      private float ConvertFromPixels(float value, PositionUnits units, bool direction)
      {
        // Reverse of ConvertToPixels, without rounding the result. The same negative check returns
        // the value unchanged. Percents divide by the referenced width or height, so 300 pixels on
        // a 1200-wide image give 25. Inches and millimeters truncate the pixel value to int before
        // converting.
        if ((m_Annotation.ReferencedImageSize.Width < 0) ||
            (m_Annotation.ReferencedImageSize.Height < 0) ||
            (m_Annotation.ReferencedDpi.X < 0) || (m_Annotation.ReferencedDpi.Y < 0))
        {
          return value;
        }

        float distance = value;
        switch (units.Units)
        {
          case DigitalStamp.CoordinatesUnits.inPercents:
            distance = (direction) ? 100 * (value / m_Annotation.ReferencedImageSize.Width) : 100 * (value / m_Annotation.ReferencedImageSize.Height);
            break;
          case DigitalStamp.CoordinatesUnits.inInches:
            distance = (direction) ? (float)PixIpDistanceConverter.FromPixels((int)value, PixIpDistanceUnit.Inches, m_Annotation.ReferencedDpi.X) :
                                     (float)PixIpDistanceConverter.FromPixels((int)value, PixIpDistanceUnit.Inches, m_Annotation.ReferencedDpi.Y);
            break;
          case DigitalStamp.CoordinatesUnits.inMillimeters:
            distance = (direction) ? (float)PixIpDistanceConverter.FromPixels((int)value, PixIpDistanceUnit.Millimeters, m_Annotation.ReferencedDpi.X) :
                                     (float)PixIpDistanceConverter.FromPixels((int)value, PixIpDistanceUnit.Millimeters, m_Annotation.ReferencedDpi.Y);
            break;
          case DigitalStamp.CoordinatesUnits.inPixels:
            break;
        }
        return distance;
      }
    }

    #endregion
  }

  #endregion
}
