using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using System.Xml.Serialization;
using Xunit;
using ZaldeRix;
using ZaldeRix.Annotation;
using ZaldeRix.PixDoc;
using ZaldeRix.PixIp;
using ZaldeRix.PixIp.Dialogs;
using ZaldeRix.PixScan;

// Filters check their licence when they are made: each test here gets behind the check by a grant
// of the tests' licence double (tests/native/pixpermz.c), withdrawn again after the test.
public class FilterTests : IDisposable
{
    [DllImport("pixpermz")]
    static extern void PixPermTestGrant(string section, uint permissions);

    public FilterTests()
    {
        PixPermTestGrant("PIXIP", uint.MaxValue);
    }

    public void Dispose()
    {
        PixPermTestGrant("", 0);
    }

    static readonly Dictionary<char, Color> Colors = new Dictionary<char, Color> { { '.', Color.White }, { '#', Color.Black },
        { 'r', Color.Red }, { 'b', Color.Blue }, { 'c', Color.Cyan }, { 'y', Color.FromArgb(250, 240, 190) },
        { '1', Color.FromArgb(100, 100, 100) }, { '2', Color.FromArgb(150, 150, 150) } };

    // An RGB page at 200 dpi from rows of letters, one a pixel, each the color it stands for above.
    static PixImage ColorPage(params string[] rows)
    {
        using (Bitmap bitmap = new Bitmap(rows[0].Length, rows.Length, PixelFormat.Format24bppRgb))
        {
            bitmap.SetResolution(200, 200);
            for (int y = 0; y < rows.Length; y++)
                for (int x = 0; x < rows[0].Length; x++)
                    bitmap.SetPixel(x, y, Colors[rows[y][x]]);
            PixImage image = new PixImage();
            image.Import(bitmap);
            return image;
        }
    }

    // A bilevel page at 200 dpi from rows of '#' (black) and '.' (white).
    static PixImage Page(params string[] rows)
    {
        PixImage image = ColorPage(rows);
        return image.GetRegion(new Rectangle(0, 0, image.Width, image.Height), ColorFormat.BlackWhite0);
    }

    // The rows of a page in the letters of its colors ('?' for a color without one).
    static string[] Letters(PixImage image)
    {
        using (Bitmap bitmap = image.GetBitmap())
            return Enumerable.Range(0, image.Height).Select(y => new string(Enumerable.Range(0, image.Width).Select(x =>
                Colors.Where(c => c.Value.ToArgb() == bitmap.GetPixel(x, y).ToArgb()).Select(c => c.Key).DefaultIfEmpty('?').First()).ToArray())).ToArray();
    }

    static string[] Rows(PixImage image)
    {
        ColorFormat format = ColorFormat.BlackWhite0;
        PixPalette palette;
        byte[] bits = image.GetRegionData(new Rectangle(0, 0, image.Width, image.Height), ref format, out palette);
        int stride = bits.Length / image.Height;
        return Enumerable.Range(0, image.Height).Select(y => new string(Enumerable.Range(0, image.Width)
            .Select(x => (bits[y * stride + x / 8] >> (7 - x % 8) & 1) == 1 ? '#' : '.').ToArray())).ToArray();
    }

    static PixIpImageResult Run(PixImage image, params PixIpFilter[] filters)
    {
        PixIpFilterProcessor processor = new PixIpFilterProcessor();
        foreach (PixIpFilter filter in filters)
            processor.FilterList.Add(filter);
        return processor.Run(image);
    }

    static PixIpResult Result(PixImage image, PixIpFilter filter)
    {
        return Run(image, filter).Results[filter];
    }

    static readonly string[] Block = { "........", ".####...", ".####...", ".####...", "........" };

    // What the refusing stand-in answers: the double with its grant withdrawn refuses every section
    // as the stand-in does, so no filter is listed and none can be made.
    [Fact]
    public void WithoutTheLicenceNoFilterIsListedOrMade()
    {
        PixPermTestGrant("", 0);
        Assert.Empty(PixIpFilter.GetAvailableFilters());
        Assert.Throws<PixLicenseException>(() => new BinaryInvert());
        Assert.IsType<PixLicenseException>(Assert.Throws<TargetInvocationException>(() => PixIpFilter.CreateFilter("Crop")).InnerException);
        Assert.Empty(new PixIpFilterManager().AvailableFilters);
        using (PixIpConfigForm form = new PixIpConfigForm(Page(Block), PreviewState.ShowFiltersStackPreview, 0))
            Assert.Empty(form.AvailableFiltersInfo);
    }

    [Fact]
    public void CatalogueListsLicensedFiltersAndMakesThemByName()
    {
        string[] names = PixIpFilter.GetAvailableFilters();
        Assert.Equal(28, names.Length);
        foreach (string name in names)
            Assert.Equal(name, PixIpFilter.CreateFilter(name).Name);
        Assert.Null(PixIpFilter.CreateFilter("binaryinvert"));

        PixPermTestGrant("PIXIP", 0x100); // the standard features only: no colour filters
        names = PixIpFilter.GetAvailableFilters();
        Assert.Contains("BinaryInvert", names);
        Assert.DoesNotContain("DigitalStamp", names);
    }

    [Fact]
    public void BinaryFiltersChangeThePixelsInTheirRegion()
    {
        PixImage page = Page(Block);
        Assert.Equal(new[] { "........", "..##....", ".####...", "..##....", "........" },
            Rows(Run(page, new BinaryErosion(), new BinaryDilation()).Image));
        Assert.Equal(Block, Rows(page));

        BinaryInvert include = new BinaryInvert();
        include.Region = new PixIpRegion(new Rectangle(0, 0, 3, 2));
        Assert.Equal(new[] { "###.....", "#..##...", ".####...", ".####...", "........" }, Rows(Run(page, include).Image));
        // An include region off the page leaves the page as it is.
        Assert.Equal(Block, Rows(Run(page, new BinaryErosion { Region = new PixIpRegion(new Rectangle(50, 50, 3, 2)) }).Image));
        BinaryInvert exclude = new BinaryInvert();
        PixIpDistance zero = new PixIpDistance(0, PixIpDistanceUnit.px);
        exclude.Region = new PixIpRegion(zero, zero, new PixIpDistance(3, PixIpDistanceUnit.px), new PixIpDistance(2, PixIpDistanceUnit.px), PixIpRegionType.ExcludeRegion);
        Assert.Equal(new[] { "...#####", ".##..###", "#....###", "#....###", "########" }, Rows(Run(page, exclude).Image));

        Assert.Equal(new[] { "...........", "...........", "..######...", "...........", "..........." },
            Rows(Run(Page("...........", ".#########.", ".#########.", ".#########.", "..........."), new BinarySkeleton()).Image));
        // The stand-in engine leaves the page as it is for these.
        Assert.Equal(Block, Rows(Run(page, new BinarySmoothing(), new BinaryHalftoneRemoval(), new BinaryHoleRemoval(),
            new BinaryLineRemoval(), new BinaryNoiseRemoval()).Image));
    }

    [Fact]
    public void PageFiltersScaleCropRotateStampAndDetect()
    {
        ScalingFilter scaling = new ScalingFilter { Mode = ScalingMode.ScaleWithCoefficient, ScaleFactor = 2 };
        Assert.Equal(new[] { "##......", "##......", "....##..", "....##.." }, Rows(Run(Page("#...", "..#."), scaling).Image));

        PixIpImageResult result = Run(Page(Block), new Crop());
        Assert.Equal(new[] { "####", "####", "####" }, Rows(result.Image));
        Assert.Equal(new object[] { 1, 1, 3, 1 }, new[] { "Top Margin", "Left Margin", "Right Margin", "Bottom Margin" }.Select(k => result.Results.Values.Single()[k]));

        PixImage scan = Page("##########", "##########", "#.........", "#...##....", "#.........");
        result = Run(scan, new BlackOverscanRemoval());
        Assert.Equal(new[] { ".........", "...##....", "........." }, Rows(result.Image));
        Assert.Equal(2, result.Results.Values.Single()["OverscanBorderTop"]);

        Deskew deskew = new Deskew { Mode = Deskew.DeskewMode.FixedAngle, FixedAngle = 180 };
        Assert.Equal(new[] { "......", ".....#", "....##" }, Rows(Run(Page("##....", "#.....", "......"), deskew).Image));

        PixPermTestGrant("PIXANNOT", uint.MaxValue);
        DigitalStamp stamp = new DigitalStamp();
        stamp.AnnotationDocument.Items.Add(new BoxAnnotation { Bounds = new RectangleF(2, 1, 3, 2) });
        Assert.Equal(new[] { "........", "..###...", "..###...", "........" }, Rows(Run(Page("........", "........", "........", "........"), stamp).Image));

        BlankPageDetection blank = new BlankPageDetection();
        result = Run(Page(Block), blank);
        Assert.Null(result.Image);
        Assert.False((bool)result.Results[blank]["Blank"]);
        Assert.Equal(0.3f, (float)result.Results[blank]["Black area ratio"]);
        Assert.True((bool)Run(Page("....", "...."), blank.Clone()).Results.Values.Single()["Blank"]);
    }

    // A page of English text at 300 dpi, upright.
    static PixImage TextPage()
    {
        using (Bitmap bitmap = new Bitmap(1200, 700, PixelFormat.Format24bppRgb))
        {
            bitmap.SetResolution(300, 300);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (Font font = new Font(FontFamily.GenericSerif, 36, GraphicsUnit.Pixel))
            {
                graphics.Clear(Color.White);
                graphics.DrawString("It is a truth held by all who have looked at the old books of the bank that the title to the land was " +
                    "settled in the hall before the bill was filed, and the deeds that the clerk had kept behind the door of the vault told " +
                    "the whole tale to those who would take the time to read them with care, while the children played in the field beside " +
                    "the little mill by the brook.", font, Brushes.Black, new RectangleF(20, 20, 1160, 660));
            }
            PixImage image = new PixImage();
            image.Import(bitmap);
            return image.GetRegion(new Rectangle(0, 0, 1200, 700), ColorFormat.BlackWhite0);
        }
    }

    // Rotation turns and mirrors by its settings; AutoDetect turns a page upright by the way its
    // text lies (the engine stand-in asks leptonica), within the turns AutoDetect allows.
    [Fact]
    public void RotationTurnsThePageByItsModeOrByItsText()
    {
        PixImage page = ColorPage("r..", "..b");
        Assert.Equal(new[] { ".r", "..", "b." }, Letters(Run(page, new Rotation { Mode = Rotation.RotationMode.Clockwise }).Image));
        Assert.Equal(new[] { "b.", "..", ".r" }, Letters(Run(page, new Rotation { Mode = Rotation.RotationMode.CounterClockwise, Mirror = true }).Image));

        PixImage text = TextPage();
        string[] upright = Rows(text);
        Assert.Equal(upright, Rows(Run(Run(text, new Rotation { Mode = Rotation.RotationMode.Clockwise }).Image, new Rotation()).Image));
        PixImage upsideDown = Run(text, new Rotation { Mode = Rotation.RotationMode.Rotate180 }).Image;
        Assert.Null(Run(upsideDown, new Rotation { AutoDetect = Rotation.RotationAutoDetect.PortraitOnly }).Image);
        Assert.Equal(upright, Rows(Run(upsideDown, new Rotation { AutoDetect = Rotation.RotationAutoDetect.LandscapeOnly }).Image));
    }

    [Fact]
    public void ColorAdjustmentsMapTheChannelsByCurvesOrByTheHistogram()
    {
        ColorAdjustments curves = new ColorAdjustments { AutoMode = false };
        curves.SetPreset(PolynomialPreset.Invert, ChannelType.R);
        curves.Region = new PixIpRegion(new Rectangle(0, 0, 2, 1));
        Assert.Equal(new[] { "#cb", "r.b" }, Letters(Run(ColorPage("r.b", "r.b"), curves).Image));
        // Automatic: the page's range of levels, 100 to 150, is stretched to the whole range.
        Assert.Equal(new[] { "#.", "#." }, Letters(Run(ColorPage("12", "12"), new ColorAdjustments()).Image));
    }

    [Fact]
    public void ColorDropoutWhitensTheColorsOfItsMapOnly()
    {
        ColorDropout dropout = new ColorDropout();
        dropout.ColorMap.Add(new ColorSphere(Color.FromArgb(240, 20, 20), 40), Color.White);
        Assert.Equal(new[] { "..b#" }, Letters(Run(ColorPage("r.b#"), dropout).Image));
    }

    [Fact]
    public void BackgroundDropoutRecolorsThePaperAndKeepsTheContent()
    {
        PixImage paper = ColorPage("yyyy", "y#ry", "yyyy");
        Assert.Equal(new[] { "....", ".#r.", "...." }, Letters(Run(paper, new BackgroundDropout()).Image));
        BackgroundDropout replace = new BackgroundDropout { ConversionMode = BackgroundDropout.BackgroundDropoutConversionMode.Dropout, NewBackgroundColor = Color.Blue };
        Assert.Equal(new[] { "bbbb", "b#rb", "bbbb" }, Letters(Run(paper, replace).Image));
    }

    // A color page stays as it is; any other is thresholded to black and white.
    [Fact]
    public void ColorAutoDetectionKeepsColorPagesAndThresholdsTheOthers()
    {
        PixIpImageResult result = Run(ColorPage("....", ".r#.", "...."), new ColorAutoDetection());
        Assert.Null(result.Image);
        Assert.True((bool)result.Results.Values.Single()["Color"]);
        result = Run(ColorPage("....", ".##.", "...."), new ColorAutoDetection());
        Assert.False((bool)result.Results.Values.Single()["Color"]);
        Assert.Equal(new[] { "....", ".##.", "...." }, Rows(result.Image));
        // Colored paper makes a color page unless its color is ignored.
        Assert.True((bool)Result(ColorPage("yy", "y#"), new ColorAutoDetection())["Color"]);
        Assert.False((bool)Result(ColorPage("yy", "y#"), new ColorAutoDetection { IgnorePaperColor = true })["Color"]);
    }

    // One red pixel in eight: alone it is color; averaged in a block of 2 by 2 its spread is 64.
    [Fact]
    public void ColorContentDetectionCountsTheColoredSamples()
    {
        PixImage dot = ColorPage("r...", "....");
        Assert.Equal(12.5, Result(dot, new ColorContentDetection())["ColorPercent"]);
        Assert.True((bool)Result(dot, new ColorContentDetection { SampleSize = 2, Threshold = 60 })["Color"]);
        Assert.False((bool)Result(dot, new ColorContentDetection { SampleSize = 2, Threshold = 64 })["Color"]);
    }

    [Fact]
    public void ColorCodeDetectionReportsMergedMarksOfTheirSizeAndColor()
    {
        PixImage page = ColorPage("rr.rr.....", "rr.rr.....", ".........b");
        PixIpDistance twoPixels = new PixIpDistance(2, PixIpDistanceUnit.px);
        ColorMark mark = ((List<ColorMark>)Result(page, new ColorCodeDetection { MarkSize = twoPixels, MergingDistance = twoPixels })["ColorMarks"]).Single();
        Assert.Equal(new[] { 0, 5, 0, 2, Color.Red.ToArgb() }, new[] { mark.Left, mark.Right, mark.Top, mark.Bottom, mark.Color.ToArgb() });
        ColorCodeDetection byColor = new ColorCodeDetection { ColorDefined = true, MarkColor = Color.Blue, ColorSensitivity = 10,
            MarkSize = new PixIpDistance(1, PixIpDistanceUnit.px) };
        mark = ((List<ColorMark>)Result(page, byColor)["ColorMarks"]).Single();
        Assert.Equal(new[] { 9, 10, 2, 3 }, new[] { mark.Left, mark.Right, mark.Top, mark.Bottom });
    }

    [Fact]
    public void FilterBelongsToOneProcessorAtATime()
    {
        PixIpFilterProcessor first = new PixIpFilterProcessor(), second = new PixIpFilterProcessor();
        BinaryInvert invert = new BinaryInvert();
        first.FilterList.Add(invert);
        Assert.Throws<ArgumentException>(() => second.FilterList.Add(invert));
        Assert.Throws<ArgumentException>(() => first.FilterList.Add(first));
        Assert.Throws<ArgumentNullException>(() => first.FilterList.Add(null));
        first.FilterList.Clear();
        second.FilterList.Add(invert);
        // A filter put back at its own place stays; one replaced by another is free again.
        second.FilterList[0] = invert;
        second.FilterList[0] = new BinaryInvert();
        new PixIpFilterProcessor().FilterList.Add(invert);

        // A processor in a chain runs its own chain and reports its results under "ResultsList".
        first.FilterList.Add(new BinaryInvert());
        first.FilterList.Add(second);
        PixIpImageResult result = first.Run(Page(Block));
        Assert.Equal(Block, Rows(result.Image));
        Assert.Single((Dictionary<PixIpFilter, PixIpResult>)result.Results[second]["ResultsList"]);
    }

    [Fact]
    public void FilterListIsSavedAndLoadedAsXmlAndBinary()
    {
        PixIpFilterProcessor processor = new PixIpFilterProcessor();
        processor.FilterList.Add(new BinaryErosion { Amount = 3 });
        processor.FilterList.Add(new Crop { Mode = Crop.CropMode.Fixed, FixedWidth = new PixIpDistance("2\"") });
        processor.FilterList.Add(new BlankPageDetection { BlackAreaRatio = 0.25f });
        processor.FilterList.Add(new ColorAdjustments { PolynomialR = new Polynomial(new[] { 0.1, 0.5, 0.25 }) });
        PixIpFilterProcessor inner = new PixIpFilterProcessor();
        inner.FilterList.Add(new BinaryInvert { Region = new PixIpRegion(new Rectangle(1, 2, 3, 4)) });
        processor.FilterList.Add(inner);
        processor.FilterList.Add(new ColorCodeDetection { MarkColor = Color.FromArgb(0x40, 0x12, 0x34, 0x56) });

        XmlSerializer serializer = new XmlSerializer(typeof(PixIpFilterProcessor));
        StringWriter text = new StringWriter();
        serializer.Serialize(text, processor);
        MemoryStream bytes = new MemoryStream();
        new BinaryFormatter().Serialize(bytes, processor);
        bytes.Position = 0;
        foreach (PixIpFilterProcessor loaded in new[] { (PixIpFilterProcessor)serializer.Deserialize(new StringReader(text.ToString())),
            (PixIpFilterProcessor)new BinaryFormatter().Deserialize(bytes) })
        {
            Assert.Equal(3, ((BinaryErosion)loaded.FilterList[0]).Amount);
            Assert.Equal(400, ((Crop)loaded.FilterList[1]).FixedWidth.ToPixels(200));
            Assert.Equal(0.25f, ((BlankPageDetection)loaded.FilterList[2]).BlackAreaRatio);
            Assert.Equal(new[] { 0.1, 0.5, 0.25 }, ((ColorAdjustments)loaded.FilterList[3]).PolynomialR.Coefficients);
            PixIpFilter invert = ((PixIpFilterProcessor)loaded.FilterList[4]).FilterList.Single();
            Assert.Equal(new Rectangle(1, 2, 3, 4), invert.Region.GetRectangle(200, 200));
            Assert.Equal(0x40123456, ((ColorCodeDetection)loaded.FilterList[5]).MarkColor.ToArgb());
            // The loaded filters belong to their processors again.
            Assert.Throws<ArgumentException>(() => new PixIpFilterProcessor().FilterList.Add(invert));
        }
    }

    // Sides scanned by the stand-in scanner FOLDSCAN from the folder ZALDERIX_SCAN_DIR names: with
    // its job separator setting on, the page of the file named "separator..." is a separator sheet.
    [Fact]
    public void JobSeparatorsSplitTheDocumentAtBlankAndSeparatorSheets()
    {
        JobSeparatorCollection separators = new JobSeparatorCollection();
        separators.Add(new BlankPageJobSeparator(JobSeparatorAction.AddInOldDocument));
        separators.Add(new HardwareJobSeparator(JobSeparatorAction.AddInNewDocument));
        DriversManager.BelsaniaDir = Path.GetTempPath();
        ScanDriver scanner = ScanDriversManager.GetDriver("FOLDSCAN", "Folder Scanner", false);
        scanner.Configuration.StateString = scanner.Configuration.DefaultStateString;
        string[] content = { "....", ".##.", "...." }, white = { "....", "....", "...." };
        foreach (PixHWJobSepMode mode in new[] { PixHWJobSepMode.Off, PixHWJobSepMode.NoStopEject })
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            string[] names = { "page0", "page1", "page2", "separator", "tail" };
            string[][] pages = { content, white, content, content, content };
            for (int i = 0; i < names.Length; i++)
                using (ZaldeRix.PixImaging.PixImageStorage storage = ZaldeRix.PixImaging.PixImageStorage.Create(Path.Combine(folder, names[i] + ".tif"), PixFileType.Tiff))
                    storage.Append(Page(pages[i]), new ZaldeRix.PixImaging.PixCompressionSettings(ColorFormat.BlackWhite0, PixCompression.None));
            Environment.SetEnvironmentVariable("ZALDERIX_SCAN_DIR", folder);
            scanner.HWJobSeparator.Value = mode;
            PixDocument root = new PixDocument();
            Type processingType = typeof(JobSeparator).Assembly.GetType("ZaldeRix.PixDoc.DuplexPageProcessing");
            object processing = Activator.CreateInstance(processingType, root, new BatchCounters());
            MethodInfo add = processingType.GetMethod("Add", new[] { typeof(PageSide), typeof(JobSeparatorAction) });
            List<bool> flagged = new List<bool>();
            using (ToPixImageDriver target = new ToPixImageDriver())
            using (PipeProcess process = new PipeProcess(scanner, target))
                foreach (string name in names)
                {
                    PageSide side = process.Run();
                    Assert.Equal(side.HWSeparator, side.Streams.Single().Features.HardwareJobSeparator);
                    flagged.Add(side.HWSeparator);
                    JobSeparator separator = JobSeparatorManager.Detect(separators, side);
                    add.Invoke(processing, new object[] { side, separator == null ? JobSeparatorAction.None : separator.Action });
                }
            Assert.Equal(names.Select(name => name == "separator" && mode != PixHWJobSepMode.Off), flagged);
            Assert.Equal(mode == PixHWJobSepMode.Off ? new[] { 2, 3 } : new[] { 2, 1, 2 }, root.Children.Cast<PixDocument>().Select(d => d.Children.Count));
        }
    }

    // The forms of Rotation and the color filters open through ConfigureFilter on a color
    // page, run the filter in their preview, and hand back on OK the setting a user changed.
    [Fact]
    public void RotationAndColorFilterFormsPreviewTheFilterAndHandItBack()
    {
        var cases = new (PixIpFilter Filter, string Control, Func<PixIpFilter, bool> Changed)[]
        {
            (new Rotation { Mode = Rotation.RotationMode.None }, "radioClockwise", f => ((Rotation)f).Mode == Rotation.RotationMode.Clockwise),
            (new ColorAdjustments(), "m_ManualRadioButton", f => !((ColorAdjustments)f).AutoMode),
            (new ColorAutoDetection(), "radioRatio", f => ((ColorAutoDetection)f).DetectType == ColorAutoDetection.DetectTypes.Ratio),
            (new ColorCodeDetection(), "radioColor", f => ((ColorCodeDetection)f).ColorDefined),
            (new ColorContentDetection(), "numericUpDownSampleSize", f => ((ColorContentDetection)f).SampleSize == 3),
            (new BackgroundDropout(), "radioReplace", f => ((BackgroundDropout)f).ConversionMode == BackgroundDropout.BackgroundDropoutConversionMode.Dropout),
        };
        List<Exception> errors = new List<Exception>();
        System.Threading.ThreadExceptionEventHandler collect = (sender, e) => errors.Add(e.Exception);
        Application.ThreadException += collect;
        try
        {
            foreach (var item in cases)
            {
                PixImage preview = null;
                int ticks = 0;
                using (Timer timer = new Timer { Interval = 100 })
                {
                    timer.Tick += (sender, e) =>
                    {
                        Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                        if (top == null || ++ticks < 3)
                            return; // the form runs its filter in the preview when it has been shown
                        timer.Stop();
                        Control control = top.Controls.Find(item.Control, true).Single();
                        if (control is RadioButton)
                            ((RadioButton)control).Checked = true;
                        else
                        {
                            ((NumericUpDown)control).Value = 3;
                            typeof(Control).GetMethod("OnKeyUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new KeyEventArgs(Keys.Up) });
                        }
                        preview = Controls(top).OfType<PreviewControl>().Single().GetResultImage();
                        top.BeginInvoke((Action)top.AcceptButton.PerformClick);
                    };
                    timer.Start();
                    PixIpFilter edited = PixIpFilterManager.ConfigureFilter(new PixIpFilterInfo(item.Filter.Name, item.Filter.Name, ""),
                        new PixIpFilterConfigDialogParams(ColorPage("r..", "..b"), null), item.Filter);
                    Assert.True(item.Changed(edited), item.Filter.Name);
                }
                Assert.Equal(item.Filter is Rotation ? 2 : 3, preview.Width);
            }
        }
        finally
        {
            Application.ThreadException -= collect;
        }
        Assert.Empty(errors);
    }

    static IEnumerable<Control> Controls(Control parent)
    {
        return parent.Controls.Cast<Control>().SelectMany(control => new[] { control }.Concat(Controls(control)));
    }

    static T Find<T>(Control parent, string name) where T : Control
    {
        return (T)parent.Controls.Find(name, true).Single();
    }

    [Fact]
    public void ConfigFormPreviewsTheChainItsUserBuilds()
    {
        using (PixIpConfigForm form = new PixIpConfigForm(Page(Block), PreviewState.ShowFiltersStackPreview, 0))
        {
            form.Show();
            Application.DoEvents();
            ListBox source = Find<ListBox>(form, "listFiltersSrc");
            source.ClearSelected();
            source.SelectedIndex = source.Items.Cast<IPixIpFilterConfigInfo>().ToList().FindIndex(f => f.Name == "BinaryInvert");
            Find<Button>(form, "buttonAdd").PerformClick();
            Assert.Equal("BinaryInvert", form.FilterProcessor.FilterList.Single().Name);
            Assert.Equal(new[] { "########", "#....###", "#....###", "#....###", "########" },
                Rows(Find<PreviewControl>(form, "m_PreviewAllFilters").GetResultImage()));
            form.Close();
        }
    }

    // The erosion form, driven as a user does: a direction is unchecked, then a region is set
    // through the preview's region dialog; each step shows in the preview, and OK hands back the
    // edited filter.
    [Fact]
    public void FilterFormEditsTheFilterAndItsRegionWithAPreview()
    {
        List<string[]> previews = new List<string[]>();
        Exception failure = null;
        int step = 0, ticks = 0;
        BindingFlags field = BindingFlags.NonPublic | BindingFlags.Instance;
        PixIpDistance[] region = new[] { 0, 0, 2, 3 }.Select(v => new PixIpDistance(v, PixIpDistanceUnit.Pixels)).ToArray();
        using (Timer timer = new Timer { Interval = 100 })
        {
            timer.Tick += (sender, e) =>
            {
                Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                if (++ticks < 3)
                    return; // the form fills in its settings when it has been shown
                try
                {
                    if (top is ErosionForm && step != 1)
                    {
                        PreviewControl preview = Find<PreviewControl>(top, "m_PreviewErosion");
                        if (step++ == 0)
                            Find<CheckBox>(top, "checkVertical").Checked = false;
                        previews.Add(Rows(preview.GetResultImage()));
                        ToolStripItem setRegion = (ToolStripItem)typeof(PreviewControl).GetField("setRegionToolStripMenuItem", field).GetValue(preview);
                        top.BeginInvoke((Action)(step == 1 ? (Action)setRegion.PerformClick : Find<Button>(top, "buttonOk").PerformClick));
                    }
                    else if (top != null && top.GetType().Name == "RegionSettingForm" && step++ == 1)
                    {
                        object coordinates = top.GetType().GetField("m_CustomCoordinate", field).GetValue(top);
                        coordinates.GetType().GetMethod("SetCoordinates", region.Select(d => d.GetType()).ToArray()).Invoke(coordinates, region);
                        Find<Button>(top, "buttonOk").PerformClick();
                    }
                }
                catch (Exception error)
                {
                    failure = error;
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                        form.DialogResult = DialogResult.Cancel;
                }
            };
            timer.Start();
            BinaryErosion edited = (BinaryErosion)PixIpFilterManager.ConfigureFilter(new PixIpFilterInfo("BinaryErosion", "Erosion", ""),
                new PixIpFilterConfigDialogParams(Page(Block), null), new BinaryErosion());
            Assert.Null(failure);
            Assert.Equal(BinaryErosion.EroseDirection.Horizontal, edited.Direction);
            Assert.Equal(new Rectangle(0, 0, 3, 2), edited.Region.GetRectangle(200, 200));
        }
        Assert.Equal(new[] { "........", "..##....", "..##....", "..##....", "........" }, previews[0]);
        Assert.Equal(new[] { "........", "..###...", ".####...", ".####...", "........" }, previews[1]);
    }
}
