using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Xunit;
using ZaldeRix;
using ZaldeRix.PixCore;

// The tests share process-wide state (the licence double, native handle tables, one display): one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CoreTests
{
    [Fact]
    public void RationalArithmeticComparisonAndPacking()
    {
        Rational half = new Rational(1, 2), third = new Rational(1, 3);
        Assert.Equal(new Rational(5, 6), half + third);
        Assert.Equal(new Rational(1, 6), half - third);
        Assert.Equal(new Rational(3, 2), half / third);
        Assert.True(half == new Rational(2, 4));
        Assert.True(third < half && new Rational(-1, 2) < third);
        Assert.Equal(0x00020001, Rational.RationalToPackInt(half));
        Assert.Equal(half, Rational.PackIntToRational(0x00020001));
        Assert.Equal(8 | 16384 << 16, Rational.RationalToPackInt(new Rational(50, 100000)));
        Assert.Throws<DivideByZeroException>(() => half / new Rational(0, 1));
        Assert.Throws<DivideByZeroException>(() => Rational.PackIntToRational(5));
        // A double keeps its sign, and zero stays zero.
        Assert.Equal(-2.0, (double)(Rational)(-2.0), 3);
        Assert.Equal(Rational.Zero, (Rational)0.0);
    }

    [Fact]
    public void ColorFormatEqualityAndXmlRoundTrip()
    {
        Assert.NotEqual(ColorFormat.Gray8White0, ColorFormat.Gray8White1);
        XmlSerializer serializer = new XmlSerializer(typeof(ColorFormat));
        StringWriter text = new StringWriter();
        serializer.Serialize(text, ColorFormat.Palette8);
        ColorFormat back = (ColorFormat)serializer.Deserialize(new StringReader(text.ToString()));
        Assert.True(back == ColorFormat.Palette8);
    }

    [Fact]
    public void TagCopiesValuesButKeepsItsId()
    {
        Tag<int> target = new Tag<int>(TagId.XResolution, 100);
        target.CopyValuesFrom(new TagInt(TagId.YResolution, 300));
        Assert.Equal(TagId.XResolution, target.TagId);
        Assert.Equal(300, target.Value);
        Tag<int> copy = (Tag<int>)target.Clone();
        copy.Value = 1;
        Assert.Equal(300, target.Value);
        Assert.Contains("PIXFREAD", new PixDriverRunException("PIXFREAD", CommandId.Link).Message);
    }

    [Fact]
    public void RangeChoiceListsStepsAndEndsOnLast()
    {
        Assert.Equal(new[] { 0, 3, 6, 9, 10 }, new IntRangeChoiceItem(0, 10, 3).Values.ToArray());
        Assert.Throws<ArgumentException>(() => new RationalRangeChoiceItem(1, 1, 1));
    }
}
