using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZaldeRix;
using ZaldeRix.PixCore;
using ZaldeRix.PixDoc;
using ZaldeRix.PixImaging;
using ZaldeRix.WinControls;

public class ViewerTests
{
    [Fact]
    public void ViewsShowADocumentAndItsPageOnAForm()
    {
        PixImage page = new PixImage();
        using (Bitmap bitmap = new Bitmap(200, 100))
        {
            page.Import(bitmap);
        }
        PixDocument document = new PixDocument();
        PixNode node = document.Add(page);

        using (Form form = new Form { ClientSize = new Size(500, 300) })
        {
            ThumbnailView thumbnails = new ThumbnailView { Dock = DockStyle.Left, Width = 150 };
            PixView view = new PixView { Dock = DockStyle.Fill };
            form.Controls.Add(view);
            form.Controls.Add(thumbnails);
            form.Show();

            thumbnails.Document = document;
            view.Image = page;
            view.ScaleMode = PixScaleMode.FitPage;
            Application.DoEvents();

            Assert.Same(node, thumbnails.GetThumbnailNodeFromDocNode(node).DocNode);
            Assert.Equal(1, thumbnails.RootThumbnailNode.ScalarChildren.Count);
            Assert.Equal(new Rational(view.ClientSize.Width, 200), view.Scale.XScale);
            Assert.Equal(new Point(100, 50), view.ClientToPage(view.PageToClient(new Point(100, 50))));
            Assert.Throws<PixException>(() => view.Scale = new ZaldeRix.PixImaging.Scaling(0, 1));

            // An imported transformer shows at once and is reported.
            view.Scale = new Scaling(1, 1);
            int changes = 0;
            view.ViewSettingsChanged += (sender, e) => changes++;
            PixImageTransformer transformer = view.ExportTransformer();
            transformer.Scale = new Scaling(2, 2);
            view.ImportTransformer(transformer);
            Assert.Equal(1, changes);
            Assert.Equal(new Size(400, 200), view.AutoScrollMinSize);

            document.Remove(node);
            Assert.Equal(0, thumbnails.RootThumbnailNode.ScalarChildren.Count);
        }
    }

    // Pumps messages until done() holds, for at most 20 s.
    static bool WaitFor(Func<bool> done)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done() && watch.ElapsedMilliseconds < 20000)
        {
            Application.DoEvents();
            System.Threading.Thread.Sleep(20);
        }
        return done();
    }

    static bool Loaded(PixThumbnailNode node)
    {
        PixImage image = node.ThumbnailImage;
        return image != null && (image.State & PixImageStates.Loaded) != 0;
    }

    [Fact]
    public void ThumbnailViewShowsAFileAndKeepsItsThumbnailsInTheDiskCache()
    {
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".tif");
        using (PixImageStorage storage = PixImageStorage.Create(file, PixFileType.Tiff))
            for (int i = 0; i < 3; i++)
                using (Bitmap bitmap = new Bitmap(60 + 20 * i, 80))
                {
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                        graphics.Clear(Color.FromArgb(40 * i, 100, 200));
                    PixImage image = new PixImage();
                    image.Import(bitmap);
                    storage.Append(image, new PixCompressionSettings(ColorFormat.Rgb, PixCompression.None));
                }

        // Pages 0 and 1 at the top, page 2 in a sub-document.
        PixDocument document = new PixDocument(), sub = new PixDocument { Name = "Sub" };
        for (int i = 0; i < PixImageStorage.GetImagesCount(file); i++)
            (i < 2 ? document : sub).Add(new PixImage(file, i));
        document.Add(sub);
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        using (Form form = new Form { ClientSize = new Size(500, 400) })
        {
            ThumbnailView thumbnails = new ThumbnailView { Size = new Size(500, 400) };
            form.Controls.Add(thumbnails);
            form.Show();
            thumbnails.Document = document;
            thumbnails.ExpandAll();

            PixThumbnailNode root = thumbnails.RootThumbnailNode, first = root.ScalarChildren[0], second = root.ScalarChildren[1];
            PixThumbnailNode container = root.ContainerChildren[0], inner = container.ScalarChildren[0];
            Assert.True(WaitFor(() => Loaded(first) && Loaded(second) && Loaded(inner)));
            Assert.Equal(new Size(100, 80), inner.ThumbnailImage.Size);
            Assert.Same(inner, thumbnails.LastVisibleNode);
            thumbnails.CollapseAll();
            Application.DoEvents();
            Assert.False(container.Expanded);
            Assert.NotSame(inner, thumbnails.LastVisibleNode);

            second.Selected = true;
            thumbnails.CurrentNode = second;
            Assert.Same(second, thumbnails.SelectedNodes.Cast<PixThumbnailNode>().Single());
            Assert.Same(second, thumbnails.CurrentNode);

            // A view too low for a row keeps one thumbnail in memory: the cache writes the others
            // to a file in the folder, which holds their pixels.
            thumbnails.CacheSettings.CacheFolder = folder;
            thumbnails.CacheSettings.Enabled = true;
            thumbnails.Height = 50;
            Application.DoEvents();
            PixThumbnailNode cached = new[] { first, second, inner }.First(n => !Loaded(n));
            PixStorageInformation stored = cached.ThumbnailImage.Features.TempStorageInformation;
            Assert.Equal(folder, Path.GetDirectoryName(stored.FileName));
            using (Bitmap bitmap = new PixImage(stored.FileName, stored.PageNumber).GetBitmap())
            using (Bitmap page = ((PixImageNode)cached.DocNode).Image.GetBitmap())
                Assert.Equal(page.GetPixel(5, 5).ToArgb(), bitmap.GetPixel(5, 5).ToArgb());

            // Shown again (its container expanded), the thumbnail is read back from the cache file.
            thumbnails.Height = 400;
            thumbnails.ExpandAll();
            thumbnails.Invalidate();
            Assert.True(WaitFor(() => Loaded(cached)));
            Assert.Equal(stored.FileName, cached.ThumbnailImage.StorageInformation.FileName);

            // The wheel turned towards the user scrolls down, away from the user up.
            thumbnails.Height = 100;
            VScrollBar bar = thumbnails.Controls.OfType<VScrollBar>().Single();
            Assert.True(WaitFor(() => bar.Visible));
            MethodInfo wheel = typeof(Control).GetMethod("OnMouseWheel", BindingFlags.NonPublic | BindingFlags.Instance);
            wheel.Invoke(thumbnails, new object[] { new MouseEventArgs(MouseButtons.None, 0, 10, 10, -120) });
            Assert.True(bar.Value > 0);
            wheel.Invoke(thumbnails, new object[] { new MouseEventArgs(MouseButtons.None, 0, 10, 10, 120) });
            Assert.Equal(0, bar.Value);
        }
    }

    // Raises the control's own mouse handlers for a left-button drag, painting after each step.
    static void Drag(Control control, Point from, Point to)
    {
        foreach (string step in new[] { "OnMouseDown", "OnMouseMove", "OnMouseUp" })
        {
            Point at = step == "OnMouseDown" ? from : to;
            typeof(Control).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0) });
            Application.DoEvents();
        }
    }

    [Fact]
    public void MouseHandlersMakeRegionsZoomAndPanAndTheViewCopiesAndPrints()
    {
        Bitmap source = new Bitmap(400, 300);
        for (int y = 0; y < 300; y++)
            for (int x = 0; x < 400; x++)
                source.SetPixel(x, y, Color.FromArgb(x % 256, y % 256, 100));
        PixImage page = new PixImage();
        page.Import(source);

        using (Form form = new Form { ClientSize = new Size(300, 200) })
        {
            PixView view = new PixView { Dock = DockStyle.Fill };
            form.Controls.Add(view);
            form.Show();
            view.Image = page;
            view.Scale = new Scaling(2, 2);
            view.AutoScrollPosition = new Point(100, 60);
            PixViewInputHandlersManager handlers = new PixViewInputHandlersManager(view);
            RegionsInputHandler regions = handlers.Add<RegionsInputHandler>();
            regions.RequiredModifiers = Keys.LButton;
            Rectangle creating = Rectangle.Empty, created = Rectangle.Empty;
            bool cancel = false;
            regions.RegionCreating += (sender, e) => creating = e.PageRect;
            regions.RegionCreated += (sender, e) => created = e.Region.PageRectangle;
            regions.RegionChanging += (sender, e) => e.Cancel = cancel;

            // At scale 2 scrolled by (100, 60), the view's point (20, 40) is the page's (60, 50).
            Drag(view, new Point(20, 40), new Point(120, 100));
            PixRegion region = regions.Single();
            Assert.Equal(new Rectangle(60, 50, 50, 30), created);
            Assert.Equal(created, creating);
            Drag(view, new Point(60, 60), new Point(80, 70));   // its body: moved by (10, 5)
            Drag(view, new Point(140, 80), new Point(160, 80)); // its right handle: 10 wider
            Assert.Equal(new Rectangle(70, 55, 60, 30), region.PageRectangle);
            cancel = true;
            Drag(view, new Point(60, 60), new Point(80, 70));
            Assert.Equal(new Rectangle(70, 55, 60, 30), region.PageRectangle);
            // Without a brush the region paints its outline, from (40, 50) in the view, and no fill.
            ((SolidColorDrawingStrategy)region.DrawingStrategy).RegionBrush = null;
            using (Bitmap shown = new Bitmap(300, 200))
            using (Graphics graphics = Graphics.FromImage(shown))
            {
                typeof(Control).GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(view, new object[] { new PaintEventArgs(graphics, new Rectangle(0, 0, 300, 200)) });
                Assert.Equal(Color.Black.ToArgb(), shown.GetPixel(40, 60).ToArgb());
            }

            // Mono's X11 clipboard gives no image back in-process (Clipboard.GetImage is null), so
            // the copy is read from the store Mono keeps as the clipboard's owner.
            view.CopyToClipboard(region);
            object store = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUIX11")
                .GetField("Clipboard", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            Bitmap copied = (Bitmap)store.GetType().GetMethod("GetImage").Invoke(store, null);
            Assert.Equal(new Size(120, 60), copied.Size);
            Assert.Equal(source.GetPixel(70, 55), copied.GetPixel(0, 0));
            Assert.Equal(source.GetPixel(129, 84), copied.GetPixel(119, 59));

            // The zoom handler fits the dragged page rectangle (50, 30)-(125, 80) to the view.
            handlers.RemoveAll();
            handlers.Add<ZoomingInputHandler>().RequiredModifiers = Keys.LButton;
            Drag(view, new Point(0, 0), new Point(150, 100));
            Assert.Equal(4.0, (double)view.Scale.XScale);
            Assert.Equal(new Point(200, 120), new Point(view.HorizontalScroll.Value, view.VerticalScroll.Value));

            // Dragging the pan window's rectangle scrolls the view to the rectangle's place.
            PixPanWindow pan = new PixPanWindow(view);
            pan.Show();
            Application.DoEvents();
            Point corner = pan.PanRect.Location;
            Drag(pan, corner + new Size(2, 2), corner + new Size(12, 7));
            Assert.Equal(corner + new Size(10, 5), pan.PanRect.Location);
            double ratio = (double)view.Scale.XScale / (double)pan.ImageTransformer.Scale.XScale;
            Assert.Equal((int)((corner.X + 10) * ratio), view.HorizontalScroll.Value);
            Assert.Equal((int)((corner.Y + 5) * ratio), view.VerticalScroll.Value);

            // Without a printer Mono's preview controller refuses, so the print document's page is
            // raised on a sheet: at 96 dpi the margins start at (96, 96) and the page fits 624x468.
            PrintDocument document = (PrintDocument)typeof(PixView)
                .GetField("m_PrintDocument", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
            Bitmap sheet = new Bitmap(850, 1100);
            using (Graphics graphics = Graphics.FromImage(sheet))
                typeof(PrintDocument).GetMethod("OnPrintPage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(document,
                    new object[] { new PrintPageEventArgs(graphics, new Rectangle(100, 100, 650, 900), new Rectangle(0, 0, 850, 1100), null) });
            Assert.Equal(0, sheet.GetPixel(95, 95).A);
            Assert.Equal(source.GetPixel(200, 150), sheet.GetPixel(96 + 312, 96 + 234));
            Assert.Equal(0, sheet.GetPixel(96 + 626, 96 + 234).A);
        }
    }
}
