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

    // A bilevel page at 200 dpi from rows of '#' (black) and '.' (white).
    static PixImage Page(params string[] rows)
    {
        using (Bitmap bitmap = new Bitmap(rows[0].Length, rows.Length, PixelFormat.Format24bppRgb))
        {
            bitmap.SetResolution(200, 200);
            for (int y = 0; y < rows.Length; y++)
                for (int x = 0; x < rows[0].Length; x++)
                    bitmap.SetPixel(x, y, rows[y][x] == '#' ? Color.Black : Color.White);
            PixImage image = new PixImage();
            image.Import(bitmap);
            return image.GetRegion(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ColorFormat.BlackWhite0);
        }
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

    static readonly string[] Block = { "........", ".####...", ".####...", ".####...", "........" };

    // What the refusing stand-in answers: the double with its grant withdrawn refuses every section
    // as the stand-in does, so no filter is listed and none can be made (J15 refused).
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

        foreach (PixIpFilter settingsOnly in new PixIpFilter[] { new Rotation(), new ColorAutoDetection(), new ColorDropout(), new BackgroundDropout() })
            Assert.Throws<NotSupportedException>(() => Run(Page(Block), settingsOnly));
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
