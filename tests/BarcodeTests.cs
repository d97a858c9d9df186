using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Drarivan.BarcodeXpressSdk;
using Xunit;
using ZaldeRix;
using ZaldeRix.PixDoc;
using ZaldeRix.PixIp;
using ZaldeRix.PixScan;

public class BarcodeTests
{
    // EAN-13 from its tables: the left-hand L codes of the digits (R is L inverted, G is R reversed)
    // and, set by the first digit, which of the six left digits take L or G.
    static readonly string[] EanL = { "0001101", "0011001", "0010011", "0111101", "0100011", "0110001", "0101111", "0111011", "0110111", "0001011" };
    static readonly string[] EanParity = { "LLLLLL", "LLGLGG", "LLGGLG", "LLGGGL", "LGLLGG", "LGGLLG", "LGGGLL", "LGLGLG", "LGLGGL", "LGGLGL" };
    // Code 39: nine elements a character (bar, space, bar, ...); a set bit, first element highest, is wide.
    const string Code39Chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%*";
    static readonly int[] Code39Wide = { 0x034, 0x121, 0x061, 0x160, 0x031, 0x130, 0x070, 0x025, 0x124, 0x064,
        0x109, 0x049, 0x148, 0x019, 0x118, 0x058, 0x00D, 0x10C, 0x04C, 0x01C, 0x103, 0x043, 0x142, 0x013, 0x112, 0x052,
        0x007, 0x106, 0x046, 0x016, 0x181, 0x0C1, 0x1C0, 0x091, 0x190, 0x0D0, 0x085, 0x184, 0x0C4, 0x0A8, 0x0A2, 0x08A, 0x02A, 0x094 };

    // Modules, '1' a bar: start, six left digits, centre, six right digits, end.
    static string Ean13(string digits)
    {
        StringBuilder s = new StringBuilder("101");
        for (int i = 1; i < 13; i++)
        {
            string l = EanL[digits[i] - '0'], r = new string(l.Select(c => c == '0' ? '1' : '0').ToArray());
            s.Append(i > 6 ? r : EanParity[digits[0] - '0'][i - 1] == 'L' ? l : new string(r.Reverse().ToArray()));
            if (i == 6)
                s.Append("01010");
        }
        return s.Append("101").ToString();
    }

    // Modules with wide elements three modules wide and one narrow space between characters.
    static string Code39(string text)
    {
        StringBuilder s = new StringBuilder();
        foreach (char c in "*" + text + "*")
        {
            int wide = Code39Wide[Code39Chars.IndexOf(c)];
            for (int e = 0; e < 9; e++)
                s.Append(e % 2 == 0 ? '1' : '0', (wide >> (8 - e) & 1) != 0 ? 3 : 1);
            s.Append('0');
        }
        return s.ToString();
    }

    static void DrawBars(Graphics g, string modules, int module, int height)
    {
        for (int i = 0; i < modules.Length; i++)
            if (modules[i] == '1')
                g.FillRectangle(Brushes.Black, i * module, 0, module, height);
    }

    [Fact]
    public void ReaderReadsTwoSymbologiesInOneBitmap()
    {
        using (Bitmap bitmap = new Bitmap(560, 480, PixelFormat.Format24bppRgb))
        using (BarcodeXpress engine = new BarcodeXpress())
        {
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                g.TranslateTransform(40, 40);
                DrawBars(g, Ean13("5901234123457"), 3, 120); // 285 x 120 at (40, 40)
                g.ResetTransform();
                g.TranslateTransform(400, 440);
                g.RotateTransform(-90); // reads from bottom to top
                DrawBars(g, Code39("J28-39"), 2, 100); // 100 x 254 at (400, 186)
            }
            engine.reader.BarcodeTypes = new[] { BarcodeType.EAN13Barcode, BarcodeType.Code39Barcode };
            Result[] results = engine.reader.Analyze(bitmap).OrderBy(r => r.BarcodeType).ToArray();

            Assert.Equal(2, results.Length);
            Assert.Equal(BarcodeType.Code39Barcode, results[0].BarcodeType);
            Assert.Equal(BarcodeType.EAN13Barcode, results[1].BarcodeType);
            Assert.Equal("J28-39", results[0].BarcodeValue);
            Assert.Equal("5901234123457", results[1].BarcodeValue);
            Assert.Equal(OrientationInfo.Vertical, results[0].Orientation);
            Assert.Equal(90, results[0].Skew);
            Assert.Equal(OrientationInfo.Horizontal, results[1].Orientation);
            Assert.Equal(new Rectangle(400, 186, 100, 254), results[0].Area);
            Assert.Equal(new Point(400, 439), results[0].Point1);
            Assert.Equal(new Rectangle(40, 40, 285, 120), results[1].Area);

            engine.reader.Orientation = OrientationInfo.Horizontal;
            Assert.Equal("5901234123457", engine.reader.Analyze(bitmap).Single().BarcodeValue);
        }
    }

    [Fact]
    public void MissingWorkerGivesTheLoadersError()
    {
        InternalErrorException e = Assert.Throws<InternalErrorException>(() => new BarcodeXpress(Path.GetTempPath(), NativeLoader.LoadLibrary));
        Assert.Equal("Could not locate native BarcodeXpress dll at the provided location.", e.Message);
    }

    [DllImport("pixpermz")]
    static extern void PixPermTestGrant(string section, uint permissions);

    // A bilevel 200 dpi page with an EAN-13 at (40, 30), drawn as in the reader test (none for null).
    static PixImage EanPage(string digits)
    {
        using (Bitmap bitmap = new Bitmap(360, 180, PixelFormat.Format24bppRgb))
        {
            bitmap.SetResolution(200, 200);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                g.TranslateTransform(40, 30);
                if (digits != null)
                    DrawBars(g, Ean13(digits), 3, 120);
            }
            PixImage image = new PixImage();
            image.Import(bitmap);
            return image.GetRegion(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ColorFormat.BlackWhite0);
        }
    }

    // The filter behind the PixIp licence (the tests' double, tests/native/pixpermz.c); Enhanced
    // mode also reads a smooth-zoomed copy of a bilevel page, which needs the ScanFix licence: the
    // stand-in refuses it until the test itself sets its unlocked flag.
    [Fact]
    public void BarcodeDetectionListsTheBarcodesOfAPage()
    {
        FieldInfo scanFixUnlocked = typeof(Drarivan.ScanFixXpressSdk.License).GetField("ms_Unlocked", BindingFlags.NonPublic | BindingFlags.Static);
        PixPermTestGrant("PIXIP", uint.MaxValue);
        try
        {
            BarcodeDetection filter = new BarcodeDetection { Mode = BarcodeDetection.BarcodeDetectionMode.Enhanced };
            PixIpFilterProcessor processor = new PixIpFilterProcessor();
            processor.FilterList.Add(filter);
            Assert.IsType<Drarivan.ScanFixXpressSdk.ScanFixException>(Assert.Throws<PixFilterException>(() => processor.Run(EanPage("5901234123457"))).InnerException);

            scanFixUnlocked.SetValue(null, true);
            Barcode barcode = ((BarcodeList)processor.Run(EanPage("5901234123457")).Results[filter]["BarcodeList"]).Single();
            Assert.Equal(PixBarcodeType.EAN13, barcode.Type);
            Assert.Equal("5901234123457", barcode.Text);
            // The zoomed copy's read is the stronger one and replaces the first; its position is
            // halved back, the smoothed edges reaching one pixel further.
            Assert.Equal(new Rectangle(40, 29, 285, 121), new Rectangle(barcode.PosX, barcode.PosY, barcode.Width, barcode.Height));
            Assert.Equal(PixOrientation.Portrait, barcode.Orientation);
        }
        finally
        {
            scanFixUnlocked.SetValue(null, false);
            PixPermTestGrant("", 0);
        }
    }

    // A barcode sheet starts a new document and keeps its barcodes in the image's features.
    [Fact]
    public void BarcodeSheetsSplitTheDocument()
    {
        PixPermTestGrant("PIXIP", uint.MaxValue);
        try
        {
            JobSeparatorCollection separators = new JobSeparatorCollection();
            separators.Add(new BarcodeJobSeparator(JobSeparatorAction.AddInNewDocument));
            PixDocument root = new PixDocument();
            Type processingType = typeof(JobSeparator).Assembly.GetType("ZaldeRix.PixDoc.DuplexPageProcessing");
            object processing = Activator.CreateInstance(processingType, root, new BatchCounters());
            MethodInfo add = processingType.GetMethod("Add", new[] { typeof(PageSide), typeof(JobSeparatorAction) });
            PixImage sheet = EanPage("5901234123457");
            foreach (PixImage page in new[] { EanPage(null), sheet, EanPage(null), EanPage(null) })
            {
                PageSide side = new PageSide { SideID = PixPageSide.Side1 };
                side.Streams.Add(page);
                JobSeparator separator = JobSeparatorManager.Detect(separators, side);
                add.Invoke(processing, new object[] { side, separator == null ? JobSeparatorAction.None : separator.Action });
            }
            Assert.Equal(new[] { 1, 3 }, root.Children.Cast<PixDocument>().Select(d => d.Children.Count));
            Assert.Equal("5901234123457", sheet.Features.BarcodeList.Single().Text);
        }
        finally
        {
            PixPermTestGrant("", 0);
        }
    }

    // A bilevel 200 dpi page with a patch code drawn to the patch-code standard: four bars, W wide
    // (0.20 in, 40 px) or N narrow (0.08 in, 16 px), 0.20 in apart and 1 in long, side by side
    // across the page or, turned, stacked down it (none for null).
    static PixImage PatchPage(string bars, bool turned)
    {
        using (Bitmap bitmap = new Bitmap(360, 360, PixelFormat.Format24bppRgb))
        {
            bitmap.SetResolution(200, 200);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                int at = 40;
                foreach (char bar in bars ?? "")
                {
                    int width = bar == 'W' ? 40 : 16;
                    g.FillRectangle(Brushes.Black, turned ? 80 : at, turned ? at : 80, turned ? 200 : width, turned ? width : 200);
                    at += width + 40;
                }
            }
            PixImage image = new PixImage();
            image.Import(bitmap);
            return image.GetRegion(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ColorFormat.BlackWhite0);
        }
    }

    // A patch sheet of a type in Types starts a new document, read in either direction, and
    // keeps its code in the image's features; a patch T sheet, not in Types, does not.
    [Fact]
    public void PatchSheetsOfTheListedTypesSplitTheDocument()
    {
        PixPermTestGrant("PIXIP", uint.MaxValue);
        try
        {
            PatchcodeJobSeparator patch = new PatchcodeJobSeparator(JobSeparatorAction.AddInNewDocument);
            patch.Types.Add(PixBarcodeType.PatchCode3);
            JobSeparatorCollection separators = new JobSeparatorCollection();
            separators.Add(patch);
            PixDocument root = new PixDocument();
            Type processingType = typeof(JobSeparator).Assembly.GetType("ZaldeRix.PixDoc.DuplexPageProcessing");
            object processing = Activator.CreateInstance(processingType, root, new BatchCounters());
            MethodInfo add = processingType.GetMethod("Add", new[] { typeof(PageSide), typeof(JobSeparatorAction) });
            PixImage sheet = PatchPage("WWNN", false), turned = PatchPage("WWNN", true), sheetT = PatchPage("WNNN", false);
            foreach (PixImage page in new[] { PatchPage(null, false), sheet, PatchPage(null, false), sheetT, turned, PatchPage(null, false) })
            {
                PageSide side = new PageSide { SideID = PixPageSide.Side1 };
                side.Streams.Add(page);
                JobSeparator separator = JobSeparatorManager.Detect(separators, side);
                add.Invoke(processing, new object[] { side, separator == null ? JobSeparatorAction.None : separator.Action });
            }
            Assert.Equal(new[] { 1, 3, 2 }, root.Children.Cast<PixDocument>().Select(d => d.Children.Count));
            Assert.Equal("3", sheet.Features.Patchcode);
            Assert.Equal("3", turned.Features.Patchcode);
            Assert.Null(sheetT.Features.Patchcode);
        }
        finally
        {
            PixPermTestGrant("", 0);
        }
    }
}
