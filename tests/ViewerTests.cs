using System.Drawing;
using System.Windows.Forms;
using Xunit;
using ZaldeRix;
using ZaldeRix.PixCore;
using ZaldeRix.PixDoc;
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
}
