using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Xunit;
using ZaldeRix;
using ZaldeRix.Naming;
using ZaldeRix.PixCore;
using ZaldeRix.PixDoc;

public class DocumentTests
{
    static PixImageNode Page(string name)
    {
        return new PixImageNode(new PixImage()) { Name = name };
    }

    [Fact]
    public void DocumentTreeEditsRaiseEventsAndSurviveXml()
    {
        PixDocument root = new PixDocument(), sub = new PixDocument { Name = "Sub" };
        PixImageNode a = Page("A"), b = Page("B"), c = Page("C");
        var events = new List<string>();
        root.Added += (s, e) => events.Add("+" + e.Node.Name + e.NodeIndex);
        root.Removed += (s, e) => events.Add("-" + e.Node.Name);

        root.Add(a);
        root.Add(sub);
        sub.Add(b);
        root.Insert(a, c);
        root.Remove(b);          // found inside sub
        root.Insert(c, b);       // moved after C
        Assert.Equal(new[] { "+A0", "+Sub1", "+B0", "+C1", "-B", "+B2" }, events);
        Assert.Equal(new[] { "A", "C", "B", "Sub" }, root.Children.Select(n => n.Name));
        Assert.Equal(3, root.TotalImageCount);

        Assert.Throws<PixException>(() => root.Add(a));
        Assert.Throws<PixException>(() => sub.Add(root));
        Assert.Throws<PixException>(() => a.Add(Page("X")));
        Assert.Throws<PixNodeNotFoundException>(() => root.Insert(Page("Y"), Page("Z")));

        root.Metadata["Batch"] = 7;
        sub.Add(Page("D"));
        c.Image.Features.PageSide = PixPageSide.Back;
        XmlSerializer serializer = new XmlSerializer(typeof(PixDocument));
        StringWriter text = new StringWriter();
        serializer.Serialize(text, root);
        PixDocument back = (PixDocument)serializer.Deserialize(new StringReader(text.ToString()));

        Assert.Equal("7", back.Metadata["Batch"]);
        Assert.Equal(new[] { "A", "C", "B", "Sub" }, back.Children.Select(n => n.Name));
        Assert.Equal("D", ((PixDocument)back.Children[3]).Children.Single().Name);
        Assert.Equal(PixPageSide.Back, ((PixImageNode)back.Children[1]).Image.Features.PageSide);
        Assert.Equal(4, back.TotalImageCount);
    }

    [Fact]
    public void NamingSchemaBuildsANameAndRejectsAnInvalidTerm()
    {
        var schema = new NamingSchema(new TermCollection {
            new StaticTextTerm("scan"), new DirectorySeparatorTerm(), new DocumentTerm(2, 1, 1, true),
            new StaticTextTerm("_"), new ArithmeticExpressionTerm("2*p+1", true, 3), new SideDifferentiatorTerm("F", "B") });
        Config config = new Config { DocumentNo = 3, PageNo = 4, SideId = PixPageSide.Back };

        Assert.True(schema.Check());
        Assert.Equal("scan" + Path.DirectorySeparatorChar + "03_009B", schema.Evaluate(config));
        // Operators of one priority group from the left: p-1-1 is (p-1)-1.
        Assert.Equal("002", new NamingSchema(new TermCollection { new ArithmeticExpressionTerm("p-1-1", true, 3) }).Evaluate(config));

        schema.Terms.Add(new ArithmeticExpressionTerm("p+x", false, 0));
        Assert.False(schema.Check());
        Assert.Throws<PixException>(() => schema.Evaluate(config));
    }

    [Fact]
    public void DocumentCacheMovesTheOldestUnpinnedImageToATempFile()
    {
        DocumentCacheManager cache = new DocumentCacheManager { Capacity = 2 };
        PixDocument document = new PixDocument { CacheManager = cache };
        PixImage[] images = new PixImage[3];
        for (int i = 0; i < images.Length; i++)
        {
            images[i] = new PixImage { AlwaysInMemory = i == 0 };
            using (Bitmap bitmap = new Bitmap(40 + i, 30))
            {
                images[i].Import(bitmap);
            }
            document.Add(images[i]);
            Thread.Sleep(50);
        }
        Assert.Equal(new[] { true, false, true }, images.Select(image => (image.State & PixImageStates.Loaded) != 0));
        string file = images[1].Features.TempStorageInformation.FileName;
        images[1].ForceLoad();
        Assert.Equal(41, images[1].Width);

        // A colour and a grey page without a file come back from the cache as they went.
        foreach (ColorFormat format in new[] { ColorFormat.Rgb, ColorFormat.Gray8White1 })
        {
            PixImage page = PixImage.CreatePixImage(format, 41);
            byte[] pixels = Enumerable.Range(0, 41 * 30 * format.SamplesPerPixel).Select(i => (byte)(i * 7)).ToArray();
            page.Store(pixels);
            document.Add(page);
            cache.Clear();
            Assert.Equal((PixImageStates)0, page.State & PixImageStates.Loaded);
            ColorFormat asked = format;
            PixPalette palette;
            Assert.Equal(pixels, page.GetRegionData(new Rectangle(0, 0, 41, 30), ref asked, out palette));
            Assert.Equal(format, page.ColorFormat);
        }
        cache.DeleteTemporaryFiles();
        Assert.False(File.Exists(file));
    }
}
