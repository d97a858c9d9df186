using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security;
using System.Xml.Serialization;
using Xunit;
using ZaldeRix;
using ZaldeRix.Annotation;
using ZaldeRix.Drivers;
using ZaldeRix.PixCore;
using ZaldeRix.PixImaging;
using ZaldeRix.PixScan;

public class FileTests
{
    // width x 5 pixels; pixel (x, y) has colour ((r + 10x) mod 256, 60, 90 + 30y).
    static Bitmap Pattern(int width, int r)
    {
        Bitmap bitmap = new Bitmap(width, 5, PixelFormat.Format24bppRgb);
        for (int y = 0; y < 5; y++)
            for (int x = 0; x < width; x++)
                bitmap.SetPixel(x, y, Color.FromArgb((r + 10 * x) % 256, 60, 90 + 30 * y));
        return bitmap;
    }

    static PixImage Image(int width, int r = 0)
    {
        PixImage image = new PixImage();
        image.Import(Pattern(width, r));
        return image;
    }

    static string NewFile()
    {
        return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".tif");
    }

    // Pages 7, 8 and 9 pixels wide, with r = 0, 50, 100, saved by the SDK uncompressed.
    static string ThreePages()
    {
        string file = NewFile();
        using (PixImageStorage storage = PixImageStorage.Create(file, PixFileType.Tiff))
            for (int i = 0; i < 3; i++)
                storage.Append(Image(7 + i, 50 * i), new PixCompressionSettings(ColorFormat.Rgb, PixCompression.None));
        return file;
    }

    [Fact]
    public void OpenGivesPagesWhosePixelsLoadOnFirstUse()
    {
        string file = ThreePages();
        Assert.Equal(3, PixImageStorage.GetImagesCount(file));

        PixImage page = new PixImage(file, 1);
        Assert.Equal(PixImageStates.HasStorage, page.State);
        using (Bitmap bitmap = page.GetBitmap())
        {
            Assert.Equal(8, bitmap.Width);
            Assert.Equal(Color.FromArgb(80, 60, 150).ToArgb(), bitmap.GetPixel(3, 2).ToArgb());
        }
        Assert.Equal(PixImageStates.HasStorage | PixImageStates.Loaded, page.State);

        // A file another library wrote (libgdiplus, LZW).
        string other = NewFile();
        Pattern(6, 20).Save(other, ImageFormat.Tiff);
        using (Bitmap bitmap = new PixImage(other, 0).GetBitmap())
            Assert.Equal(Color.FromArgb(60, 60, 120).ToArgb(), bitmap.GetPixel(4, 1).ToArgb());

        Assert.Equal(-4515, Assert.Throws<PixException>(() => PixImageStorage.GetImagesCount(NewFile())).ErrCode);
    }

    [Fact]
    public void SavePutsPagesWhereAsked()
    {
        string file = ThreePages();
        PixImage second = new PixImage(file, 1);
        using (PixImageStorage storage = PixImageStorage.Open(file))
        {
            storage.Insert(Image(20), 1, new PixCompressionSettings(ColorFormat.Gray8White1, PixCompression.Lzw));
            // The file tells the images of its pages that they moved.
            Assert.Equal(2, second.StorageInformation.PageNumber);
            storage.Overwrite(Image(21), 0, new PixCompressionSettings(ColorFormat.BlackWhite1, PixCompression.G4));
            storage.Delete(3);
            // A moved page tells its image where it went; moved back to the end, the order is as before.
            storage.Move(2, 0);
            Assert.Equal(0, second.StorageInformation.PageNumber);
            storage.Move(0, 3);
        }
        PixImage[] pages = Enumerable.Range(0, 3).Select(i => new PixImage(file, i)).ToArray();
        Assert.Equal(new[] { 21, 20, 8 }, pages.Select(p => p.Width));
        Assert.Equal(new[] { ColorFormat.BlackWhite1, ColorFormat.Gray8White1, ColorFormat.Rgb }, pages.Select(p => p.ColorFormat));
        Assert.Equal(PixCompression.G4, pages[0].StorageInformation.OriginalCompressionSettings.Compression);

        // A changed page goes back to its place in its file.
        pages[2].Import(Pattern(30, 0));
        pages[2].Flush();
        Assert.Equal(30, new PixImage(file, 2).Width);
        WriteFileDriver.DeletePages(file, 0, 0);
        Assert.Equal(2, PixImageStorage.GetImagesCount(file));

        SupportedFormatsInformation formats = PixImageStorage.SupportedWriteFormats;
        Assert.Equal(PixFileType.Tiff, formats.FileTypes.Keys.Single());
        Assert.Contains(PixCompression.G4, formats.GetCompressions(PixFileType.Tiff, ColorFormat.BlackWhite0).Keys);
        Assert.Contains(PixCompression.JpegInTiff, formats.GetCompressions(PixFileType.Tiff, ColorFormat.Rgb).Keys);
        WriteFileDriver.EnableJpegInTiff = false;
        try
        {
            Assert.DoesNotContain(PixCompression.JpegInTiff, formats.GetCompressions(PixFileType.Tiff, ColorFormat.Rgb).Keys);
        }
        finally
        {
            WriteFileDriver.EnableJpegInTiff = true;
        }
        // Red of an RGB page stays red in the file, saved as RGB and as a page of 256 colours.
        PixImage red = PixImage.CreatePixImage(ColorFormat.Rgb, 2);
        red.Store(new byte[] { 255, 0, 0, 255, 255, 255 });
        string reds = NewFile();
        using (PixImageStorage storage = PixImageStorage.Create(reds, PixFileType.Tiff))
            foreach (ColorFormat format in new[] { ColorFormat.Rgb, ColorFormat.Palette8 })
                storage.Append(red, new PixCompressionSettings(format, PixCompression.Lzw));
        pages = Enumerable.Range(0, 2).Select(i => new PixImage(reds, i)).ToArray();
        Assert.Equal(new[] { ColorFormat.Rgb, ColorFormat.Palette8 }, pages.Select(p => p.ColorFormat));
        Assert.All(pages, p => Assert.Equal(Color.Red.ToArgb(), p.GetBitmap().GetPixel(0, 0).ToArgb()));

        Assert.Throws<PixInvalidFileFormatException>(() => PixImageStorage.Save(Image(5), PixFileType.Png, NewFile(),
            new PixCompressionSettings(ColorFormat.Empty, PixCompression.CMP_DEFAULT), OpenFileMode.Create));
    }

    [Fact]
    public void FileAndPageTagsAndBookmarksAreKept()
    {
        string file = ThreePages();
        using (WriteFileDriver writer = new WriteFileDriver())
        {
            writer.OpenFile(file, PixFileType.Tiff, OpenFileMode.EDIT_ALLOWED);
            writer.PageNo = 2;
            writer.IFTags.Page.Set(new TagString((TagId)0x9100, "note"));
            writer.IFTags.Page.Set(new Tag<Rational>(TagId.XResolution, new Rational(150, 1)));
            writer.IFTags.Document.Set(new TagInt((TagId)0x9101, 42));
        }
        using (ReadFileDriver reader = new ReadFileDriver())
        {
            reader.OpenFile(file);
            reader.PageNo = 2;
            Assert.Equal("note", reader.IFTags.Page.Get((TagId)0x9100).Value);
            Assert.Equal(new Rational(150, 1), reader.IFTags.Page.Get(TagId.XResolution).Value);
            Assert.Equal(9, reader.IFTags.Page.Get(TagId.ImageWidth).Value);
            Assert.Equal(42, reader.IFTags.Document.Get((TagId)0x9101).Value);
            reader.PageNo = 1;
            Assert.Null(reader.IFTags.Page.Get((TagId)0x9100));
        }

        Bookmark chapter = new Bookmark { Title = "Chapter" };
        chapter.ChildItems.Add(new Bookmark { Title = "Part", Link = new DestPageLink { PageNumber = 2, Zoom = 1.5 } });
        // The code keeps the bookmarks of PDF files only.
        using (PixImageStorage storage = PixImageStorage.Open(file))
        {
            new Bookmarks(new[] { chapter }).Write(storage);
            Assert.Empty(Bookmarks.Read(storage));
        }
        // The document keeps them itself.
        using (PixIFDriver driver = new PixIFDriver())
        {
            driver.CreateDriver();
            driver.OpenFile(file, (int)PixFileAccess.ReadWrite, null);
            driver.SetBookmarks(new List<Bookmark> { chapter });
        }
        using (PixIFDriver driver = new PixIFDriver())
        {
            driver.CreateDriver();
            driver.OpenFile(file, (int)PixFileAccess.Read, null);
            Bookmark part = driver.GetBookmarks().Single().ChildItems.Single();
            Assert.Equal("Part", part.Title);
            Assert.Equal(2, part.Link.PageNumber);
            Assert.Equal(1.5, part.Link.Zoom);
        }
    }

    [Fact]
    public void AnnotationsAreStoredInTheirPage()
    {
        string file = ThreePages();
        AnnotationDocument document = new AnnotationDocument();
        BoxAnnotation box = new BoxAnnotation();
        box.Bounds = new RectangleF(1, 2, 3, 4);
        document.Items.Add(box);

        PixImageAnnotationStorage.Save(document, file, 1);

        Assert.Equal(new RectangleF(1, 2, 3, 4), PixImageAnnotationStorage.Load(file, 1).Items.Single().Bounds);
        Assert.Throws<PixNotSupportedTagException>(() => PixImageAnnotationStorage.Load(file, 0));
        Assert.Equal(3, PixImageStorage.GetImagesCount(file));
        Assert.Throws<SecurityException>(() => new PixImage(file, 1).MergeAnnotations(document, MergeAttributes.None, (PixImageTransformer)null));
    }

    [Fact]
    public void SerializationKeepsFeaturesAndStorage()
    {
        string file = ThreePages();
        PixImage image = new PixImage(file, 2);
        image.Features.BlankPage = true;
        image.Features.Add("key", "value");

        XmlSerializer xml = new XmlSerializer(typeof(PixImage));
        StringWriter text = new StringWriter();
        xml.Serialize(text, image);
        PixImage back = (PixImage)xml.Deserialize(new StringReader(text.ToString()));
        Assert.Equal(file, back.StorageInformation.FileName);
        Assert.True(back.Features.BlankPage);
        Assert.Equal("value", back.Features["key"]);
        Assert.Equal(9, back.Width);

        MemoryStream stream = new MemoryStream();
        new BinaryFormatter().Serialize(stream, image.Features);
        stream.Position = 0;
        ImageFeatures features = (ImageFeatures)new BinaryFormatter().Deserialize(stream);
        Assert.True(features.BlankPage);
        Assert.Equal("value", features["key"]);
    }
}
