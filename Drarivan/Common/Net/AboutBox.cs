namespace Drarivan.Common.Net
{
  using System;
  using System.Drawing;
  using System.Reflection;
  using System.Windows.Forms;

  /// <summary>
  /// The About dialog of the component: its name and version, and an OK button.
  /// </summary>
  internal class AboutBox : Form
  {
    public AboutBox()
    {
      AssemblyName assemblyName = Assembly.GetExecutingAssembly().GetName();
      Label label = new Label();
      label.Text = assemblyName.Name + Environment.NewLine + "Version " + assemblyName.Version;
      label.Location = new Point(12, 12);
      label.Size = new Size(260, 40);
      Button okButton = new Button();
      okButton.Text = "OK";
      okButton.DialogResult = DialogResult.OK;
      okButton.Location = new Point(197, 60);
      this.Text = "About " + assemblyName.Name;
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.ClientSize = new Size(284, 95);
      this.AcceptButton = okButton;
      this.Controls.Add(label);
      this.Controls.Add(okButton);
    }
  }
}
