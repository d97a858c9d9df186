using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZaldeRix;
using ZaldeRix.Dialogs;
using ZaldeRix.PixDoc;
using ZaldeRix.PixCore;
using ZaldeRix.PixImaging;
using ZaldeRix.PixScan;

// The stand-in scanner FOLDSCAN feeds the image files of the folder ZALDERIX_SCAN_DIR names.
public class ScanTests
{
    const string Model = "Folder Scanner";

    // width x 5 pixels; pixel (x, y) has colour ((r + 10x) mod 256, 60, 90 + 30y), or white.
    static Bitmap Pattern(int width, int r, bool white = false)
    {
        Bitmap bitmap = new Bitmap(width, 5, PixelFormat.Format24bppRgb);
        for (int y = 0; y < 5; y++)
            for (int x = 0; x < width; x++)
                bitmap.SetPixel(x, y, white ? Color.White : Color.FromArgb((r + 10 * x) % 256, 60, 90 + 30 * y));
        return bitmap;
    }

    static void Save(string file, Bitmap bitmap)
    {
        PixImage image = new PixImage();
        image.Import(bitmap);
        using (PixImageStorage storage = PixImageStorage.Create(file, PixFileType.Tiff))
            storage.Append(image, new PixCompressionSettings(ColorFormat.Rgb, PixCompression.None));
    }

    // A new folder with pages 7, 8 and 9 pixels wide (r = 0, 50, 100) as the scanner's feeder;
    // the scanner with its default settings.
    static ScanDriver Scanner(out string folder)
    {
        folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(folder);
        for (int i = 0; i < 3; i++)
            Save(Path.Combine(folder, "page" + i + ".tif"), Pattern(7 + i, 50 * i));
        Environment.SetEnvironmentVariable("ZALDERIX_SCAN_DIR", folder);
        DriversManager.BelsaniaDir = Path.GetTempPath();
        ScanDriver scanner = ScanDriversManager.GetDriver("FOLDSCAN", Model, false);
        scanner.Configuration.StateString = scanner.Configuration.DefaultStateString;
        return scanner;
    }

    static bool SamePixels(Bitmap a, Bitmap b)
    {
        return a.Width == b.Width && a.Height == b.Height && Enumerable.Range(0, a.Width * a.Height)
            .All(i => a.GetPixel(i % a.Width, i / a.Width).ToArgb() == b.GetPixel(i % a.Width, i / a.Width).ToArgb());
    }

    [Fact]
    public void ScannersAreListedInstalledAndGivenAsDrivers()
    {
        string folder;
        ScanDriver scanner = Scanner(out folder);
        Assert.Contains(ScanDriversManager.AvailableScanners, s => s.ScannerModelName == Model && s.DriverInformation.Name == "FOLDSCAN"
            && s.DriverInformation.DriverType == DriverType.Scanner);
        Assert.Contains(ScanDriversManager.ConnectedScanners, s => s.ScannerModelName == Model);
        Assert.Equal(Model, scanner.ScannerName);
        // The driver is told its model in its settings file.
        Assert.Contains("Model=" + Model, File.ReadAllText(Path.Combine(Path.GetTempPath(), "FOLDSCAN.INI")));
        Assert.Throws<PixScannerNotFoundException>(() => ScanDriversManager.GetDriver("FOLDSCAN", "Other", false));

        List<ScannerInstallBreakReason> steps = new List<ScannerInstallBreakReason>();
        EventHandler<ScannerInstallEventArgs> answer = (sender, e) => { steps.Add(e.BreakReason); e.YesNoAnswer = false; };
        ScanDriversManager.InstallationBroken += answer;
        try
        {
            ScanDriversManager.InstallScanner(Path.Combine(folder, "page0.tif"));
        }
        finally
        {
            ScanDriversManager.InstallationBroken -= answer;
        }
        Assert.Equal(new[] { ScannerInstallBreakReason.YesNoQuestion, ScannerInstallBreakReason.FinalMessage }, steps.ToArray());
    }

    [Fact]
    public void SettingsTakeOnlyTheirChoicesAndAreSavedAsAState()
    {
        string folder;
        ScanDriver scanner = Scanner(out folder);
        scanner.Resolution.X.Value = new Rational(300, 1);
        Assert.Equal(new Rational(300, 1), scanner.Resolution.X.Value);
        Assert.Equal(-4503, Assert.Throws<PixException>(() => scanner.Resolution.X.Value = new Rational(250, 1)).ErrCode);
        Assert.False(scanner.ScanSource.IsValueSupported(PixScanType.Flatbed));
        // Digits, letters and month names, each listed under the mask that leaves only them.
        Assert.Equal(new[] { EndorserTokenTypes.eDigit, EndorserTokenTypes.eLetter, EndorserTokenTypes.eMonth },
            scanner.Endorsers[0].AvailableTokenCodes.Select(t => t.Type).Distinct().ToArray());

        string state = scanner.Configuration.StateString;
        scanner.Resolution.X.Value = new Rational(100, 1);
        scanner.BlankPageDeletion.Value = BlankPageDeletionMode.On;
        scanner.Configuration.StateString = state;
        Assert.Equal(new Rational(300, 1), scanner.Resolution.X.Value);
        Assert.Equal(BlankPageDeletionMode.Off, scanner.BlankPageDeletion.Value);
    }

    [Fact]
    public void AScanGivesThePagesOfTheFolderToADocumentUntilTheFeederIsEmpty()
    {
        string folder;
        ScanDriver scanner = Scanner(out folder);
        scanner.Endorsers[0].Type.Value = PixEndorserPrintTypes.ePrintOn;
        scanner.Endorsers[0].String.Value = "No %C1%";
        PixDocument document = new PixDocument();
        List<PixImage> images = new List<PixImage>();
        using (ToPixImageDriver target = new ToPixImageDriver())
        using (PipeProcess process = new PipeProcess(scanner, target))
        {
            for (int i = 0; i < 3; i++)
                images.Add(((PixImageNode)document.Add(process.Run()).Single()).Image);
            Assert.Throws<PixFeederEmptyException>(() => process.Run());
        }
        Assert.Equal(3, document.TotalImageCount);
        for (int i = 0; i < 3; i++)
            using (Bitmap bitmap = images[i].GetBitmap())
                Assert.True(SamePixels(Pattern(7 + i, 50 * i), bitmap));
        // What the endorser printed, as the scanner reported it with each side.
        Assert.Equal(new[] { "No 00001", "No 00002", "No 00003" }, images.Select(image => image.Features.EndorserString));
    }

    [Fact]
    public void ADuplexScanIntoAFileDropsBlankSides()
    {
        string folder;
        ScanDriver scanner = Scanner(out folder);
        Save(Path.Combine(folder, "page0w.tif"), Pattern(6, 0, true));
        scanner.ScanSource.Value = PixScanType.Duplex;
        scanner.BlankPageDeletion.Value = BlankPageDeletionMode.On;
        string file = folder + ".tif";
        List<PixPageSide> sides = new List<PixPageSide>();
        using (WriteFileDriver target = new WriteFileDriver())
        {
            target.OpenFile(file, PixFileType.Tiff, OpenFileMode.Create);
            target.ColorFormat = ColorFormat.Rgb;
            target.Compression.Value = PixCompression.None;
            using (PipeProcess process = new PipeProcess(scanner, target))
                Assert.Throws<PixFeederEmptyException>(new Action(() => { for (;;) sides.Add(process.Run().SideID); }));
        }
        // The blank back of the first sheet is gone; page1 is the next front.
        Assert.Equal(new[] { PixPageSide.Front, PixPageSide.Front, PixPageSide.Back }, sides.ToArray());
        Assert.Equal(new[] { 7, 8, 9 }, Enumerable.Range(0, 3).Select(i => new PixImage(file, i).Width));

        // A sheet whose front is dropped, and then the whole page at its back, counts no page.
        Type duplex = typeof(PixDocument).Assembly.GetType("ZaldeRix.PixDoc.DuplexPageProcessing");
        object pages = Activator.CreateInstance(duplex, new PixDocument(), new BatchCounters());
        foreach (var step in new[] { Tuple.Create(PixPageSide.Front, JobSeparatorAction.DiscardSide),
            Tuple.Create(PixPageSide.Back, JobSeparatorAction.DiscardPage), Tuple.Create(PixPageSide.Front, JobSeparatorAction.None) })
            duplex.GetMethod("Add", new[] { typeof(PageSide), typeof(JobSeparatorAction) })
                .Invoke(pages, new object[] { new PageSide { SideID = step.Item1 }, step.Item2 });
        Assert.Equal(1, ((BatchCounters)duplex.GetProperty("Counters").GetValue(pages)).PageCount);
    }

    [Fact]
    public void TheScannerDialogGivesTheScannerChosenWithOk()
    {
        string folder;
        ScanDriver scanner = Scanner(out folder);
        // The dialog gathers the scanners behind a progress form, then selects the one named.
        PixSelectScannerDialog dialog = new PixSelectScannerDialog(Model);
        Timer ok = new Timer { Interval = 100 };
        ok.Tick += (sender, e) =>
        {
            ok.Stop();
            Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "PixSelectScanner").AcceptButton.PerformClick();
        };
        ok.Start();
        Assert.Equal(DialogResult.OK, dialog.ShowDialog());
        Assert.Same(scanner, dialog.ScanDriver);
    }
}
