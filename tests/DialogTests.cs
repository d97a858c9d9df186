using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZaldeRix;
using ZaldeRix.Dialogs;
using ZaldeRix.PixCore;
using ZaldeRix.PixImaging;
using ZaldeRix.PixIp;
using ZaldeRix.PixIp.Dialogs;

public class DialogTests
{
    // The test double of the licence stand-in (tests/native/pixpermz.c) refuses until a test
    // grants a section.
    [DllImport("pixpermz")]
    static extern void PixPermTestGrant(string section, uint permissions);

    // Each filter form, the filter chain editor, the region form and the scanner
    // selection opens laid out from its resources and fills in its settings without an error.
    [Fact]
    public void EveryDialogFormOpens()
    {
        List<Exception> errors = new List<Exception>();
        ThreadExceptionEventHandler collect = (sender, e) => errors.Add(e.Exception);
        Application.ThreadException += collect;
        PixPermTestGrant("PIXIP", uint.MaxValue);
        PixPermTestGrant("PIXANNOT", uint.MaxValue);
        try
        {
            List<Type> forms = typeof(PixIpFilterManager).Assembly.GetTypes()
                .Where(t => t.Namespace == "ZaldeRix.PixIp.Dialogs" && t.IsSubclassOf(typeof(Form))).ToList();
            Assert.Equal(22, forms.Count);
            foreach (Type type in forms)
            {
                Form form;
                if (type == typeof(PixIpConfigForm))
                    form = new PixIpConfigForm((string)null, PreviewState.ShowFiltersStackPreview, 0);
                else if (type.Name == "RegionSettingForm")
                    form = (Form)Activator.CreateInstance(type, new Rectangle(10, 10, 100, 50), 300.0, 1000, 800, null);
                else
                    form = (Form)Activator.CreateInstance(type);
                using (form)
                {
                    form.Show();
                    Application.DoEvents();
                    Assert.True(form.ClientSize.Width > 300, type.Name);
                    form.Close();
                }
            }

            Type scanner = typeof(ZaldeRix.Dialogs.PixSelectScannerDialog).Assembly.GetType("ZaldeRix.Dialogs.PixSelectScanner");
            using (Form form = (Form)Activator.CreateInstance(scanner))
            {
                form.Show();
                Application.DoEvents();
                Assert.True(form.Controls.OfType<TreeView>().Single().GetNodeCount(true) > 1);
                form.Close();
            }
        }
        finally
        {
            PixPermTestGrant("", 0);
            Application.ThreadException -= collect;
        }
        Assert.Empty(errors);
    }

    [Fact]
    public void DistanceConverterRoundTripsAndNeedsDpiForPixels()
    {
        double points = PixIpDistanceConverter.ConvertUnits(10, PixIpDistanceUnit.mm, PixIpDistanceUnit.pt);
        Assert.Equal(28.35, points, 2);
        Assert.Equal(10, PixIpDistanceConverter.ConvertUnits(points, PixIpDistanceUnit.pt, PixIpDistanceUnit.mm), 9);
        Assert.Equal(300, PixIpDistanceConverter.ToPixels(2.54, PixIpDistanceUnit.cm, 300));
        Assert.Equal(36, PixIpDistanceConverter.FromPixels(150, PixIpDistanceUnit.pt, 300), 9);
        PixException error = Assert.Throws<PixException>(() => PixIpDistanceConverter.ConvertUnits(1, PixIpDistanceUnit.px, PixIpDistanceUnit.mm));
        Assert.Equal("Display the measurement in pixels instead.", error.Message);
    }

    [Fact]
    public void OnlyFiltersWithAFormAreConfigurable()
    {
        Assert.True(PixIpFilterManager.IsConfigurable("deskew"));
        Assert.True(PixIpFilterManager.IsConfigurable("ColorAdjustments"));
        Assert.False(PixIpFilterManager.IsConfigurable("BinaryInvert"));
        Assert.Null(new PixIpFilterInfo("BinaryInvert", "Invert", "").ShowConfigurationDialog(new PixIpFilterConfigDialogParams(), null));
    }

    // The save dialog runs its hook in the common dialog stand-in, which takes the name
    // typed from ZALDERIX_SAVE_FILE: the hosted control's choices come back (the type of the
    // name's filter, its first colour format and that one's first compression) with the type's
    // extension added; with no name the dialog answers Cancel and keeps no choice.
    [Fact]
    public void SaveDialogReturnsTheControlsChoices()
    {
        PixSaveDialog dialog = new PixSaveDialog();
        string name = Path.Combine(Path.GetTempPath(), "scan");
        try
        {
            Environment.SetEnvironmentVariable("ZALDERIX_SAVE_FILE", name);
            Assert.Equal(DialogResult.OK, dialog.Show());
            ColorFormat format = PixImageStorage.SupportedWriteFormats.GetColorFormats(PixFileType.Tiff).Keys.First();
            Assert.Equal(name + ".tif", dialog.FileName);
            Assert.Equal(PixFileType.Tiff, dialog.FileType);
            Assert.Equal(format, dialog.ColorFormat);
            Assert.Equal(PixImageStorage.SupportedWriteFormats.GetCompressions(PixFileType.Tiff, format).Keys.First(), dialog.Compression);

            Environment.SetEnvironmentVariable("ZALDERIX_SAVE_FILE", null);
            Assert.Equal(DialogResult.Cancel, dialog.Show());
            Assert.Equal("", dialog.FileName);
        }
        finally
        {
            Environment.SetEnvironmentVariable("ZALDERIX_SAVE_FILE", null);
        }
    }
}
