using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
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
        }
    }
}
