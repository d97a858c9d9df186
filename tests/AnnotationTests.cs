using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security;
using Xunit;
using ZaldeRix;
using ZaldeRix.Annotation;

public class AnnotationTests
{
    private static AnnotationDocument NewDocument()
    {
        AnnotationDocument document = new AnnotationDocument();
        BoxAnnotation box = new BoxAnnotation();
        box.Bounds = new RectangleF(10, 20, 100, 50);
        TextAnnotation text = new TextAnnotation();
        text.Bounds = new RectangleF(30, 40, 200, 60);
        ItemText itemText = text.Text;
        itemText.Text = "note";
        text.Text = itemText;
        LineAnnotation line = new LineAnnotation();
        ItemPoints points = line.Points;
        points.Points.Clear();
        points.Points.Add(new PointF(5, 6));
        points.Points.Add(new PointF(70, 80));
        line.Points = points;
        document.Items.Add(box);
        document.Items.Add(text);
        document.Items.Add(line);
        document.Items.Add(new HighlightAnnotation());
        return document;
    }

    [Fact]
    public void DocumentChangeCanBeVetoed()
    {
        AnnotationDocument document = NewDocument();
        AnnotationItem box = document.Items[0];
        document.Changing += (sender, e) => e.AllowChange = e.Method != "set_Bounds";
        Assert.Throws<SecurityException>(() => box.Bounds = new RectangleF(0, 0, 5, 5));
        Assert.Equal(new RectangleF(10, 20, 100, 50), box.Bounds);
        Assert.Equal(4, document.Items.Count);
    }

    [Fact]
    public void WangSaveThenLoadGivesTheSameItems()
    {
        AnnotationDocument document = NewDocument();
        MemoryStream stream = new MemoryStream();
        CommonAnnotationStorage.Save(document, stream);
        stream.Position = 0;
        AnnotationDocument back = CommonAnnotationStorage.Load(stream, AnnotationStorageFormat.Wang);

        Assert.Equal(document.Items.Select(i => i.GetType()), back.Items.Select(i => i.GetType()));
        Assert.Equal(document.Items.Select(i => i.Bounds), back.Items.Select(i => i.Bounds));
        Assert.Equal("note", ((TextAnnotation)back.Items[1]).Text.Text);
        Assert.Equal(new PointF(70, 80), ((LineAnnotation)back.Items[2]).Points.Points[1]);
    }

    [Fact]
    public void BelsaniaStreamIsRead()
    {
        // A NOTES stream: file header, then per item a 22-byte link and a 36-byte item header,
        // plus the item's own data (a box has its minor operation and line width).
        MemoryStream stream = new MemoryStream();
        BinaryWriter w = new BinaryWriter(stream);
        w.Write((short)0); w.Write(140u); w.Write(22u); w.Write(new byte[10]); w.Write((short)0);
        Action<byte, ushort, uint, Color, byte[]> item = (op, size, next, color, data) =>
        {
            w.Write(size); w.Write((ushort)1); w.Write((ushort)0); w.Write(0u); w.Write(next); w.Write(0u); w.Write(0u);
            w.Write(op); w.Write((byte)0); w.Write((ushort)0);
            foreach (short v in new short[] { 0, 0, 0, 0, 10, 20, 110, 70, 10, 20, 110, 70 }) w.Write(v);
            w.Write(new byte[] { color.R, color.G, color.B, 0, 0, 0, 0, 0 });
            w.Write(data);
        };
        item(4, 58, 80, Color.Yellow, new byte[0]);          // highlight
        item(1, 60, 0, Color.Red, new byte[] { 0, 3 });      // box, line width 3
        stream.Position = 0;

        AnnotationDocument document = CommonAnnotationStorage.Load(stream, AnnotationStorageFormat.Pixel);

        Assert.Equal(AnnotationStorageFormat.Pixel, document.Format);
        // The stream lists the items in the reverse order of the document.
        Assert.Equal(2, document.Items.Count);
        Assert.Equal(Color.Yellow.ToArgb(), document.Items[1].BackColor.ToArgb());
        BoxAnnotation box = (BoxAnnotation)document.Items[0];
        Assert.Equal(new RectangleF(10, 20, 100, 50), box.Bounds);
        Assert.Equal(3f, box.Border.Width);
        Assert.Equal(Color.Red.ToArgb(), box.Border.Color.ToArgb());
    }

    [Fact]
    public void PropertyGridConvertersRoundTrip()
    {
        PropertyDescriptor orientation = TypeDescriptor.GetProperties(typeof(ItemText))["Orientation"];
        string shown = orientation.Converter.ConvertToString(PixOrientation.Rotated180M);
        Assert.Equal("Rotated 180 Mirrored", shown);
        Assert.Equal(PixOrientation.Rotated180M, orientation.Converter.ConvertFromString(shown));

        ItemLine line = new ItemLine(Color.Blue, 2f);
        TypeConverter converter = TypeDescriptor.GetConverter(typeof(ItemLine));
        Hashtable values = new Hashtable();
        foreach (PropertyDescriptor property in converter.GetProperties(line))
            values[property.Name] = property.GetValue(line);
        values["Width"] = 5f;
        ItemLine rebuilt = (ItemLine)converter.CreateInstance(null, values);
        Assert.Equal(5f, rebuilt.Width);
        Assert.Equal(Color.Blue, rebuilt.Color);

        TypeConverter size = TypeDescriptor.GetProperties(typeof(BoxAnnotation))["Size"].Converter;
        Assert.Throws<NotSupportedException>(() => size.ConvertFromInvariantString("-1, 10"));
    }

    [Fact]
    public void LicenceCheckRefusesAndCopyIsDenied()
    {
        Assert.Equal(0, PixRegister.CheckRegister("PIXANNOT") & KeyRegisterValues.KeyValidated);
        Assert.Throws<SecurityException>(() => new AnnotationDocument(NewDocument()));
    }
}
