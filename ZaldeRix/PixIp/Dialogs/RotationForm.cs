/*
 * A dialog for editing a Rotation filter's mode, auto-detect orientation and mirror flag, with the
 * result shown in an embedded preview control. The form keeps its own cloned filter.
 * GetStateFromFilter copies the filter's values into the controls, and the change handlers copy
 * them back through SetStateToFilter, then pass the filter to the preview with ApplySettings.
 * m_RestoreState keeps those handlers quiet while the controls are being filled in. The form
 * subscribes to the preview's FilterChanged event when shown and unsubscribes on OK or Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZaldeRix.PixIp.Dialogs
{
  /// <summary>
  /// Marks a form class with a filter name; the name is stored exactly as given, with no check for
  /// null or empty.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  class PixIpPropertyFrameAttribute : Attribute
  {
    private string m_FilterName;

    public PixIpPropertyFrameAttribute(string filterName)
    {
      m_FilterName = filterName;
    }

    public string FilterName
    {
      get { return m_FilterName; }
    }
  }

  [PixIpPropertyFrameAttribute("Rotation")]
  public class RotationForm : Form, IPixIpFilterForm
  {
    public RotationForm()
    {
      InitializeComponent();
    }

    public PixIpFilter FilterObject
    {
      get { return m_Filter; }
      set {
        // The clone is stored, not the value itself; the as cast yields null when the clone is not
        // a Rotation, and the check below turns that into an exception. A null value fails at the
        // Clone call instead.
        m_Filter = value.Clone() as Rotation;

        if (m_Filter == null)
        {
          throw new PixCore.PixException(Dialogs.Properties.Resources.IncorrectFilterTypeException);
        }
      }
    }

    public bool Expanded
    {
      get { return m_Expanded; }
      set
      {
        // Without this guard, setting the same value twice would shift MinimumSize by the panel
        // width twice.
        if (m_Expanded != value)
        {
          m_Expanded = value;
          previewPanel.Visible = value;

          // The minimum width moves by previewPanel's minimum width (271 in the designer): for
          // example, 600 collapses to 329 and expands back to 600. The form width then snaps to
          // the new minimum.
          MinimumSize = new Size(MinimumSize.Width + (value ? 1 : -1) * previewPanel.MinimumSize.Width, MinimumSize.Height);
          Size = new Size(MinimumSize.Width, Size.Height);

          if (value)
          {
            // In WinForms a zero maximum size means no limit.
            MaximumSize = new Size(0, 0);
          }
          else
          {
            // When collapsed, the form is locked to its minimum width and current height.
            MaximumSize = new Size(MinimumSize.Width, Size.Height);
          }

          ApplySettings();
        }
      }
    }

    public PixImage Image
    {
      get { return m_PreviewErosion.Image; }
      set
      {
        // A null image is ignored, and the preview keeps its previous image.
        if (value != null)
        {
          m_PreviewErosion.Image = value.Clone();
        }
      }
    }

    public string ImagePath
    {
      set { m_PreviewErosion.ImagePath = value; }
    }

    private Rotation Filter
    {
      get
      {
        // A default Rotation is created lazily, so the state methods work before FilterObject has
        // ever been set.
        if (m_Filter == null)
        {
          m_Filter = new Rotation();
        }

        return m_Filter;
      }
    }

    private void GetStateFromFilter()
    {
      // Setting Checked below raises CheckedChanged; this flag keeps those events from writing
      // half-restored state back into the filter.
      m_RestoreState = true;

      radioNone.Checked = Filter.Mode == Rotation.RotationMode.None;
      radioClockwise.Checked = Filter.Mode == Rotation.RotationMode.Clockwise;
      radioCounterClockwise.Checked = Filter.Mode == Rotation.RotationMode.CounterClockwise;
      radioRotate180.Checked = Filter.Mode == Rotation.RotationMode.Rotate180;
      radioAutoDetect.Checked = Filter.Mode == Rotation.RotationMode.AutoDetect;

      radioAuto.Checked = Filter.AutoDetect == Rotation.RotationAutoDetect.Auto;
      radioPortrait.Checked = Filter.AutoDetect == Rotation.RotationAutoDetect.Portrait;
      radioLandscape.Checked = Filter.AutoDetect == Rotation.RotationAutoDetect.Landscape;

      checkMirror.Checked = Filter.Mirror;

      UpdateControls();

      m_RestoreState = false;
    }

    private bool SetStateToFilter()
    {
      // If no mode radio is checked, Mode is left unchanged; the same holds for AutoDetect below.
      // The method always returns true.
      if(radioNone.Checked)
      {
        Filter.Mode = Rotation.RotationMode.None;
      }
      else if (radioClockwise.Checked)
      {
        Filter.Mode = Rotation.RotationMode.Clockwise;
      }
      else if (radioCounterClockwise.Checked)
      {
        Filter.Mode = Rotation.RotationMode.CounterClockwise;
      }
      else if (radioRotate180.Checked)
      {
        Filter.Mode = Rotation.RotationMode.Rotate180;
      }
      else if (radioAutoDetect.Checked)
      {
        Filter.Mode = Rotation.RotationMode.AutoDetect;
      }

      if (radioAuto.Checked)
      {
        Filter.AutoDetect = Rotation.RotationAutoDetect.Auto;
      }
      else if (radioPortrait.Checked)
      {
        Filter.AutoDetect = Rotation.RotationAutoDetect.Portrait;
      }
      else if (radioLandscape.Checked)
      {
        Filter.AutoDetect = Rotation.RotationAutoDetect.Landscape;
      }

      Filter.Mirror = checkMirror.Checked;

      return true;
    }

    private void UpdateControls()
    {
      // The portrait/landscape choice applies only in auto-detect mode.
      groupPortraitLandscape.Enabled = radioAutoDetect.Checked;
    }

    private void FilterStateChanged(object sender, FilterChangedEventArgs e)
    {
      // A filter reported by the preview goes through the FilterObject setter (cloned and
      // type-checked), and then the controls are refreshed.
      FilterObject = e.Filter;
      GetStateFromFilter();
    }

    private void ApplySettings()
    {
      // This reads m_Filter directly through the getter, so nothing is sent while no filter has
      // been assigned.
      if (FilterObject != null)
      {
        m_PreviewErosion.SetFilter(FilterObject);
      }
    }

    private void FilterSettingsChanged(object sender, EventArgs e)
    {
      if (!m_RestoreState)
      {
        SetStateToFilter();
        ApplySettings();
      }
    }

    private void RadioButtonStateChanged(object sender, EventArgs e)
    {
      // Switching radios raises CheckedChanged on both the old and the new button; only the newly
      // checked one updates the filter, so the update happens once per switch.
      if ((sender as RadioButton).Checked)
      {
        FilterSettingsChanged(sender, e);
      }
    }

    private void RotationForm_Shown(object sender, EventArgs e)
    {
      m_PreviewErosion.Text = Text;

      m_PreviewErosion.FilterChanged += FilterStateChanged;
      GetStateFromFilter();
      ApplySettings();
    }

    private void buttonOK_Click(object sender, EventArgs e)
    {
      if (SetStateToFilter())
      {
        m_PreviewErosion.FilterChanged -= FilterStateChanged;

        // The result is Cancel only when the form is expanded and the preview reports no filter
        // change; a collapsed form always returns OK.
        DialogResult = !m_PreviewErosion.FilterStateChanged && Expanded ? DialogResult.Cancel : DialogResult.OK;
      }
    }

    private void radioAutoDetect_CheckedChanged(object sender, EventArgs e)
    {
      // Enablement is updated even when auto-detect is being unchecked, a case that
      // RadioButtonStateChanged ignores.
      UpdateControls();
      RadioButtonStateChanged(sender, e);
    }

    private void RotationForm_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.KeyCode == Keys.Escape)
      {
        // Escape runs the same undo-and-cancel path as the Cancel button.
        buttonCancel_Click(this, new System.EventArgs());
      }
    }

    private void buttonCancel_Click(object sender, EventArgs e)
    {
      // Detaches from the preview before any undo request, as OK does.
      m_PreviewErosion.FilterChanged -= FilterStateChanged;

      //undo changes made in the filter during preview
      if(m_PreviewErosion.FilterStateChanged)
      {
        PixIpFilterManager.FilterChanged(null, FilterState.UndoChanges);
      }

      DialogResult = DialogResult.Cancel;
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RotationForm));
      this.buttonOK = new System.Windows.Forms.Button();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.groupRotation = new System.Windows.Forms.GroupBox();
      this.checkMirror = new System.Windows.Forms.CheckBox();
      this.groupPortraitLandscape = new System.Windows.Forms.GroupBox();
      this.radioLandscape = new System.Windows.Forms.RadioButton();
      this.radioPortrait = new System.Windows.Forms.RadioButton();
      this.radioAuto = new System.Windows.Forms.RadioButton();
      this.radioAutoDetect = new System.Windows.Forms.RadioButton();
      this.radioRotate180 = new System.Windows.Forms.RadioButton();
      this.radioCounterClockwise = new System.Windows.Forms.RadioButton();
      this.radioClockwise = new System.Windows.Forms.RadioButton();
      this.radioNone = new System.Windows.Forms.RadioButton();
      this.previeGroupBox = new System.Windows.Forms.GroupBox();
      this.previewPanel = new System.Windows.Forms.Panel();
      this.m_PreviewErosion = new PreviewControl();
      this.groupRotation.SuspendLayout();
      this.groupPortraitLandscape.SuspendLayout();
      this.previeGroupBox.SuspendLayout();
      this.previewPanel.SuspendLayout();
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
      // groupRotation
      // 
      this.groupRotation.Controls.Add(this.checkMirror);
      this.groupRotation.Controls.Add(this.groupPortraitLandscape);
      this.groupRotation.Controls.Add(this.radioAutoDetect);
      this.groupRotation.Controls.Add(this.radioRotate180);
      this.groupRotation.Controls.Add(this.radioCounterClockwise);
      this.groupRotation.Controls.Add(this.radioClockwise);
      this.groupRotation.Controls.Add(this.radioNone);
      resources.ApplyResources(this.groupRotation, "groupRotation");
      this.groupRotation.Name = "groupRotation";
      this.groupRotation.TabStop = false;
      // 
      // checkMirror
      // 
      resources.ApplyResources(this.checkMirror, "checkMirror");
      this.checkMirror.Name = "checkMirror";
      this.checkMirror.UseVisualStyleBackColor = true;
      this.checkMirror.CheckedChanged += new System.EventHandler(this.FilterSettingsChanged);
      // 
      // groupPortraitLandscape
      // 
      this.groupPortraitLandscape.Controls.Add(this.radioLandscape);
      this.groupPortraitLandscape.Controls.Add(this.radioPortrait);
      this.groupPortraitLandscape.Controls.Add(this.radioAuto);
      resources.ApplyResources(this.groupPortraitLandscape, "groupPortraitLandscape");
      this.groupPortraitLandscape.Name = "groupPortraitLandscape";
      this.groupPortraitLandscape.TabStop = false;
      // 
      // radioLandscape
      // 
      resources.ApplyResources(this.radioLandscape, "radioLandscape");
      this.radioLandscape.Name = "radioLandscape";
      this.radioLandscape.TabStop = true;
      this.radioLandscape.UseVisualStyleBackColor = true;
      this.radioLandscape.CheckedChanged += new System.EventHandler(this.RadioButtonStateChanged);
      // 
      // radioPortrait
      // 
      resources.ApplyResources(this.radioPortrait, "radioPortrait");
      this.radioPortrait.Name = "radioPortrait";
      this.radioPortrait.TabStop = true;
      this.radioPortrait.UseVisualStyleBackColor = true;
      this.radioPortrait.CheckedChanged += new System.EventHandler(this.RadioButtonStateChanged);
      // 
      // radioAuto
      // 
      resources.ApplyResources(this.radioAuto, "radioAuto");
      this.radioAuto.Name = "radioAuto";
      this.radioAuto.TabStop = true;
      this.radioAuto.UseVisualStyleBackColor = true;
      this.radioAuto.CheckedChanged += new System.EventHandler(this.RadioButtonStateChanged);
      // 
      // radioAutoDetect
      // 
      resources.ApplyResources(this.radioAutoDetect, "radioAutoDetect");
      this.radioAutoDetect.Checked = true;
      this.radioAutoDetect.Name = "radioAutoDetect";
      this.radioAutoDetect.TabStop = true;
      this.radioAutoDetect.UseVisualStyleBackColor = true;
      this.radioAutoDetect.CheckedChanged += new System.EventHandler(this.radioAutoDetect_CheckedChanged);
      // 
      // radioRotate180
      // 
      resources.ApplyResources(this.radioRotate180, "radioRotate180");
      this.radioRotate180.Name = "radioRotate180";
      this.radioRotate180.UseVisualStyleBackColor = true;
      this.radioRotate180.CheckedChanged += new System.EventHandler(this.RadioButtonStateChanged);
      // 
      // radioCounterClockwise
      // 
      resources.ApplyResources(this.radioCounterClockwise, "radioCounterClockwise");
      this.radioCounterClockwise.Name = "radioCounterClockwise";
      this.radioCounterClockwise.UseVisualStyleBackColor = true;
      this.radioCounterClockwise.CheckedChanged += new System.EventHandler(this.RadioButtonStateChanged);
      // 
      // radioClockwise
      // 
      resources.ApplyResources(this.radioClockwise, "radioClockwise");
      this.radioClockwise.Name = "radioClockwise";
      this.radioClockwise.UseVisualStyleBackColor = true;
      this.radioClockwise.CheckedChanged += new System.EventHandler(this.RadioButtonStateChanged);
      // 
      // radioNone
      // 
      resources.ApplyResources(this.radioNone, "radioNone");
      this.radioNone.Name = "radioNone";
      this.radioNone.UseVisualStyleBackColor = true;
      this.radioNone.CheckedChanged += new System.EventHandler(this.RadioButtonStateChanged);
      // 
      // previeGroupBox
      // 
      resources.ApplyResources(this.previeGroupBox, "previeGroupBox");
      this.previeGroupBox.Controls.Add(this.m_PreviewErosion);
      this.previeGroupBox.Name = "previeGroupBox";
      this.previeGroupBox.TabStop = false;
      // 
      // previewPanel
      // 
      resources.ApplyResources(this.previewPanel, "previewPanel");
      this.previewPanel.Controls.Add(this.previeGroupBox);
      this.previewPanel.MinimumSize = new System.Drawing.Size(271, 385);
      this.previewPanel.Name = "previewPanel";
      // 
      // m_PreviewErosion
      // 
      resources.ApplyResources(this.m_PreviewErosion, "m_PreviewErosion");
      this.m_PreviewErosion.ApplyFilterChanging = true;
      this.m_PreviewErosion.BackColor = System.Drawing.SystemColors.Control;
      this.m_PreviewErosion.Image = null;
      this.m_PreviewErosion.Name = "m_PreviewErosion";
      this.m_PreviewErosion.RegionSupport = false;
      // 
      // RotationForm
      // 
      this.AcceptButton = this.buttonOK;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.previewPanel);
      this.Controls.Add(this.groupRotation);
      this.Controls.Add(this.buttonCancel);
      this.Controls.Add(this.buttonOK);
      this.KeyPreview = true;
      this.MinimizeBox = false;
      this.Name = "RotationForm";
      this.ShowInTaskbar = false;
      this.Shown += new System.EventHandler(this.RotationForm_Shown);
      this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.RotationForm_KeyDown);
      this.groupRotation.ResumeLayout(false);
      this.groupRotation.PerformLayout();
      this.groupPortraitLandscape.ResumeLayout(false);
      this.groupPortraitLandscape.PerformLayout();
      this.previeGroupBox.ResumeLayout(false);
      this.previewPanel.ResumeLayout(false);
      this.ResumeLayout(false);

    }

    #endregion

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Button buttonOK;
    private System.Windows.Forms.Button buttonCancel;
    private System.Windows.Forms.GroupBox groupRotation;
    private System.Windows.Forms.RadioButton radioAutoDetect;
    private System.Windows.Forms.RadioButton radioRotate180;
    private System.Windows.Forms.RadioButton radioCounterClockwise;
    private System.Windows.Forms.RadioButton radioClockwise;
    private System.Windows.Forms.RadioButton radioNone;
    private System.Windows.Forms.CheckBox checkMirror;
    private System.Windows.Forms.GroupBox groupPortraitLandscape;
    private System.Windows.Forms.RadioButton radioLandscape;
    private System.Windows.Forms.RadioButton radioPortrait;
    private System.Windows.Forms.RadioButton radioAuto;
    private PreviewControl m_PreviewErosion;
    private Rotation m_Filter;
    /// <summary>
    /// Starts true, so events raised while InitializeComponent checks radioAutoDetect, and any
    /// before Shown, are ignored.
    /// </summary>
    private bool m_RestoreState = true;
    /// <summary>
    /// Starts true to match a visible preview panel; the Expanded setter acts only on a change.
    /// </summary>
    private bool m_Expanded = true;
    private System.Windows.Forms.GroupBox previeGroupBox;
    private System.Windows.Forms.Panel previewPanel;
  }
}
