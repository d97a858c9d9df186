using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Xunit;
using ZaldeRix;
using ZaldeRix.PixIp;

public class FilterRulesTests
{
    public class Settings
    {
        public PixIpDistance Width;
    }

    [Fact]
    public void DistanceTextParsesConvertsAndSerializes()
    {
        PixIpDistance width = new PixIpDistance("8 1/2\"");
        Assert.Equal(8.5, width.GetValue());
        Assert.Equal(PixIpDistanceUnit.Inch, width.GetUnit());
        Assert.Equal(2550, width.ToPixels(300));
        Assert.Equal(3, new PixIpDistance("1/100\"").ToPixels(300));
        Assert.Equal(118, new PixIpDistance(10, PixIpDistanceUnit.mm).ToPixels(300));
        // A bare number is in pixels and keeps its count at any resolution; Parse wants a unit.
        Assert.Equal(7, new PixIpDistance("7").ToPixels(600));
        Assert.Throws<PixDistanceFormatException>(() => PixIpDistance.Parse("7", CultureInfo.InvariantCulture));
        Assert.Throws<PixDistanceFormatException>(() => new PixIpDistance("1/0\""));

        PixIpDistance back = PixIpDistance.Parse(new PixIpDistance(2.5, PixIpDistanceUnit.cm).ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        Assert.Equal(PixIpDistanceUnit.Centimeter, back.GetUnit());
        Assert.Equal(2.5, back.GetValue());

        XmlSerializer serializer = new XmlSerializer(typeof(Settings));
        StringWriter text = new StringWriter();
        serializer.Serialize(text, new Settings { Width = width });
        Settings read = (Settings)serializer.Deserialize(new StringReader(text.ToString()));
        Assert.Equal(2550, read.Width.ToPixels(300));
    }

    static Barcode Code(PixBarcodeType type, int x, int confidence)
    {
        return new Barcode { Type = type, PosX = x, Width = 10, Height = 10, Confidence = confidence };
    }

    [Fact]
    public void MergeReplacesOnlyStrongerReadsOfTheSameBarcode()
    {
        List<Barcode> found = new List<Barcode> { Code(PixBarcodeType.Code39, 0, 50) };
        List<Barcode> enhanced = new List<Barcode>
        {
            Code(PixBarcodeType.Code39, 4, 80),  // overlaps 60%: the same barcode, read better
            Code(PixBarcodeType.Code39, 4, 70),  // the same again, read worse: dropped
            Code(PixBarcodeType.EAN13, 3, 99),   // the same place, another type: dropped
            Code(PixBarcodeType.Code39, 10, 60), // overlaps 40%: another barcode
        };
        Type merge = typeof(PixIpRegion).Assembly.GetType("CMergeBarcodeResults");
        merge.GetMethod("MergeWith").Invoke(Activator.CreateInstance(merge, found), new object[] { enhanced });
        Assert.Equal(new[] { 80, 60 }, found.Select(b => b.Confidence));
    }

    [Fact]
    public void RegionsIntersectAfterNormalisingAndConvertPerAxis()
    {
        Assert.Equal(new Rectangle(5, 5, 5, 5),
            PixIpRegion.Intersect(new Rectangle(0, 0, 10, 10), new Rectangle(15, 15, -10, -10)));
        Assert.Equal(Rectangle.Empty, PixIpRegion.Intersect(new Rectangle(0, 0, 10, 10), new Rectangle(10, 0, 5, 5)));

        PixIpDistance inch = new PixIpDistance(1, PixIpDistanceUnit.Inch);
        Assert.Equal(new Rectangle(200, 100, 200, 100), new PixIpRegion(inch, inch, inch, inch).GetRectangle(200, 100));
        Assert.Equal(new Rectangle(3, 4, 5, 6), new PixIpRegion(new Rectangle(3, 4, 5, 6)).GetRectangle(200, 100));
    }
}
