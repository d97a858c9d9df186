using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZaldeRix;
using ZaldeRix.PixCore;
using ZaldeRix.PixImaging;
using ZaldeRix.PixScan;
using ZaldeRix.WinControls;

public class ImageTests
{
    // 7 x 5 pixels, every pixel another colour.
    static Bitmap Colours()
    {
        Bitmap bitmap = new Bitmap(7, 5, PixelFormat.Format24bppRgb);
        for (int y = 0; y < 5; y++)
            for (int x = 0; x < 7; x++)
                bitmap.SetPixel(x, y, Color.FromArgb(x * 40, y * 60, (x + y) * 20));
        return bitmap;
    }

    // An indexed bitmap with pixel value (x * 37 + y * 11) masked to its depth; grey marks the palette
    // as GDI+ does for a greyscale one (flag 2).
    static Bitmap Indexed(PixelFormat format, bool grey)
    {
        Bitmap bitmap = new Bitmap(7, 5, format);
        int bits = Image.GetPixelFormatSize(format);
        ColorPalette palette = bitmap.Palette;
        for (int i = 0; i < palette.Entries.Length && bits == 8; i++)
            palette.Entries[i] = grey ? Color.FromArgb(i, i, i) : Color.FromArgb(i, 255 - i, i * 7 & 255);
        if (grey)
            typeof(ColorPalette).GetField("_flags", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(palette, 2);
        bitmap.Palette = palette;
        BitmapData data = bitmap.LockBits(new Rectangle(0, 0, 7, 5), ImageLockMode.WriteOnly, format);
        byte[] rows = new byte[data.Stride * 5];
        for (int y = 0; y < 5; y++)
            for (int x = 0; x < 7; x++)
            {
                int v = (x * 37 + y * 11) & ((1 << bits) - 1), bit = x * bits;
                rows[y * data.Stride + bit / 8] |= (byte)(v << (8 - bits - bit % 8));
            }
        System.Runtime.InteropServices.Marshal.Copy(rows, 0, data.Scan0, rows.Length);
        bitmap.UnlockBits(data);
        return bitmap;
    }

    static PixImage Import(Bitmap bitmap)
    {
        PixImage image = new PixImage();
        image.Import(bitmap);
        return image;
    }

    static void AssertSamePixels(Bitmap expected, Bitmap actual)
    {
        Assert.Equal(expected.Size, actual.Size);
        for (int y = 0; y < expected.Height; y++)
            for (int x = 0; x < expected.Width; x++)
                Assert.Equal(expected.GetPixel(x, y).ToArgb(), actual.GetPixel(x, y).ToArgb());
    }

    [Fact]
    public void ImportThenGetBitmapGivesBackThePixels()
    {
        foreach (Bitmap source in new[] { Indexed(PixelFormat.Format1bppIndexed, false), Indexed(PixelFormat.Format8bppIndexed, true),
                                          Indexed(PixelFormat.Format8bppIndexed, false), Colours() })
            AssertSamePixels(source, Import(source).GetBitmap());
        Assert.Equal(ColorFormat.Gray8White1, Import(Indexed(PixelFormat.Format8bppIndexed, true)).ColorFormat);
        Assert.Equal(ColorFormat.Palette8, Import(Indexed(PixelFormat.Format8bppIndexed, false)).ColorFormat);

        PixImage empty = PixImage.CreatePixImage(ColorFormat.Gray8White1, 3);
        empty.Store(new byte[] { 0, 50, 100, 150, 200, 250 });
        Assert.Equal(new Size(3, 2), empty.Size);
        Assert.Equal(Color.FromArgb(200, 200, 200).ToArgb(), empty.GetBitmap().GetPixel(1, 1).ToArgb());
        // An RGB page takes and gives R,G,B; asked for BGR it gives B,G,R.
        PixImage red = PixImage.CreatePixImage(ColorFormat.Rgb, 2);
        red.Store(new byte[] { 255, 0, 0, 10, 20, 30 });
        Assert.Equal(Color.Red.ToArgb(), red.GetBitmap().GetPixel(0, 0).ToArgb());
        PixPalette palette;
        foreach (ColorFormat format in new[] { ColorFormat.Rgb, ColorFormat.Bgr })
        {
            ColorFormat asked = format;
            Assert.Equal(format == ColorFormat.Rgb ? new byte[] { 255, 0, 0, 10, 20, 30 } : new byte[] { 0, 0, 255, 30, 20, 10 },
                red.GetRegionData(new Rectangle(0, 0, 2, 1), ref asked, out palette));
        }
        Assert.Throws<ArgumentException>(() => PixImage.CreatePixImage(ColorFormat.Gray8White1, 0));
    }

    [Fact]
    public void CloneThroughTransformerScalesTurnsAndAdjusts()
    {
        Bitmap source = Colours();
        PixImage image = Import(source);
        PixImageTransformer transformer = new PixImageTransformer();
        transformer.Scale = new Scaling(new Rational(2, 1), new Rational(2, 1));
        transformer.Orientation = PixOrientation.TopRight;
        PixImage turned = image.Clone(transformer);
        Assert.Equal(new Size(10, 14), turned.Size);
        Assert.Equal(source.GetPixel(0, 4), turned.GetBitmap().GetPixel(0, 0));
        Point client = PixImage.TransformImage2Client(image, new Point(1, 1), transformer);
        Assert.Equal(new Point(8, 2), client);
        Assert.Equal(new Point(1, 1), PixImage.TransformClient2Image(image, client, transformer));

        PixImageTransformer adjust = new PixImageTransformer();
        adjust.Invert = true;
        Assert.Equal(Color.FromArgb(135, 135, 155), image.Clone(adjust).GetBitmap().GetPixel(3, 2));
        adjust.Invert = false;
        adjust.Brightness = new BrightnessContrast(200);
        Assert.Equal(Color.FromArgb(192, 192, 172), image.GetBitmap(adjust).GetPixel(3, 2));
        adjust.Threshold = new PixThreshold(ThresholdAlgorithm.Simple, ThresholdMode.Fast);
        Assert.Equal(ColorFormat.BlackWhite0, image.Clone(adjust).ColorFormat);

        Assert.Equal(PixelFormat.Format8bppIndexed, image.GetBitmap(ColorFormat.Gray8White1).PixelFormat);
        Assert.Equal(source.GetPixel(2, 1), image.GetRegion(new Rectangle(2, 1, 3, 2)).GetBitmap().GetPixel(0, 0));
        Bitmap canvas = new Bitmap(20, 20);
        using (Graphics graphics = Graphics.FromImage(canvas))
        {
            graphics.Clear(Color.Magenta);
            image.Draw(graphics, new Rectangle(10, 5, 7, 5));
        }
        Assert.Equal(source.GetPixel(3, 2), canvas.GetPixel(13, 7));
        Assert.Equal(Color.Magenta.ToArgb(), canvas.GetPixel(9, 7).ToArgb());
    }

    [Fact]
    public void ImageChecksItsStateAndBounds()
    {
        Assert.Throws<PixImageNotInitializedException>(() => new PixImage().GetBitmap());
        PixImage image = Import(Colours());
        Assert.Throws<ArithmeticException>(() => image.GetRegion(new Rectangle(5, 0, 3, 2)));
        image.Dispose();
        Assert.Throws<ObjectDisposedException>(() => image.GetBitmap());
    }

    [Fact]
    public void PixViewPaintsTheImageAtItsScale()
    {
        Bitmap source = new Bitmap(200, 150, PixelFormat.Format24bppRgb);
        using (Graphics graphics = Graphics.FromImage(source))
        {
            graphics.FillRectangle(Brushes.Red, 0, 0, 100, 75);
            graphics.FillRectangle(Brushes.Lime, 100, 0, 100, 75);
            graphics.FillRectangle(Brushes.Blue, 0, 75, 200, 75);
        }
        using (Form form = new Form { ClientSize = new Size(400, 300) })
        {
            PixView view = new PixView { Dock = DockStyle.Fill, BackColor = Color.Gray };
            form.Controls.Add(view);
            form.Show();
            view.Image = Import(source);
            Assert.Throws<PixException>(() => view.Image = PixImage.CreatePixImage(ColorFormat.Rgb, 5));

            view.ScaleMode = PixScaleMode.FitPage;
            Bitmap shown = new Bitmap(400, 300);
            view.DrawToBitmap(shown, new Rectangle(0, 0, 400, 300));
            Assert.Equal(new Rational(2, 1), view.Scale.XScale);
            Assert.Equal(Color.Lime.ToArgb(), shown.GetPixel(250, 100).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), shown.GetPixel(390, 290).ToArgb());

            view.ScaleMode = PixScaleMode.ActualSize;
            view.DrawToBitmap(shown, new Rectangle(0, 0, 400, 300));
            Assert.Equal(Color.Lime.ToArgb(), shown.GetPixel(150, 50).ToArgb());
            Assert.Equal(Color.Gray.ToArgb(), shown.GetPixel(250, 100).ToArgb());

            view.Scale = new Scaling(new Rational(3, 1), new Rational(3, 1));
            Assert.Equal(new Size(600, 450), view.ImageZone.Size);
            view.DrawToBitmap(shown, new Rectangle(0, 0, 400, 300));
            Assert.Equal(Color.Red.ToArgb(), shown.GetPixel(250, 100).ToArgb());
            PixPanWindow pan = new PixPanWindow(view);
            pan.Show();
            Assert.True(pan.Visible && !pan.PanRect.IsEmpty);
        }
    }
}
