using System;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// The units a PixIpDistance can be given in. Several names stand for one unit.
	/// </summary>
	public enum PixIpDistanceUnit
	{
		/// <summary>
		/// Pixels of the image the distance is applied to.
		/// </summary>
		Pixel = 0,
		/// <summary>
		/// Inches.
		/// </summary>
		Inch = 1,
		/// <summary>
		/// Centimeters.
		/// </summary>
		Centimeter = 2,
		/// <summary>
		/// Millimeters.
		/// </summary>
		Millimeter = 3,
		/// <summary>
		/// Typographic points (1/72 inch).
		/// </summary>
		Point = 4,
		Pixels = Pixel,
		px = Pixel,
		Inches = Inch,
		inch = Inch,
		cm = Centimeter,
		Millimeters = Millimeter,
		mm = Millimeter,
		pt = Point
	}; // PixIpDistanceUnit

	/// <summary>
	/// Represents a distance on a page: a value and its unit. In text a distance is a number, a
	/// whole number with a fraction or a fraction, followed by its unit: 8 1/2", 1/100", 2.5cm,
	/// 10mm, 12pt, 300px.
	/// </summary>
	[Serializable]
	public class PixIpDistance : IXmlSerializable
	{
		// Member variables
		private double m_Value;
		private PixIpDistanceUnit m_Unit;

		// Unit suffixes, in the order they are tried; the first one of each unit is written.
		private static readonly string[] ms_Suffixes = { "\"", "inch", "in", "cm", "mm", "pt", "px" };
		private static readonly PixIpDistanceUnit[] ms_SuffixUnits = {
			PixIpDistanceUnit.Inch, PixIpDistanceUnit.Inch, PixIpDistanceUnit.Inch, PixIpDistanceUnit.Centimeter,
			PixIpDistanceUnit.Millimeter, PixIpDistanceUnit.Point, PixIpDistanceUnit.Pixel };

		/// <summary>
		/// Used by XmlSerializer only; ReadXml fills the object.
		/// </summary>
		private PixIpDistance()
		{
		} // PixIpDistance

		/// <summary>
		/// Initializes a new instance of the PixIpDistance class from its text (see the class
		/// description), read in the invariant culture. A number without a unit is in pixels.
		/// </summary>
		/// <exception cref="PixDistanceFormatException">The text is not a distance.</exception>
		public PixIpDistance(string distance)
		{
			Read(distance, CultureInfo.InvariantCulture, false);
		} // PixIpDistance

		/// <summary>
		/// Initializes a new instance of the PixIpDistance class.
		/// </summary>
		public PixIpDistance(double value, PixIpDistanceUnit unit)
		{
			m_Value = value;
			m_Unit = unit;
		} // PixIpDistance

		/// <summary>
		/// Reads a distance from its text. The unit must be written.
		/// </summary>
		/// <exception cref="PixDistanceFormatException">The text is not a distance or has no unit.</exception>
		public static PixIpDistance Parse(string distance, IFormatProvider provider)
		{
			PixIpDistance result = new PixIpDistance();
			result.Read(distance, provider, true);
			return result;
		} // Parse

		/// <summary>
		/// Gets the value in the distance's unit.
		/// </summary>
		public double GetValue()
		{
			return m_Value;
		} // GetValue

		/// <summary>
		/// Gets the unit of the distance.
		/// </summary>
		public PixIpDistanceUnit GetUnit()
		{
			return m_Unit;
		} // GetUnit

		/// <summary>
		/// Gets the distance in pixels at the given resolution (dots per inch). Physical units are
		/// rounded to the nearest pixel; a distance in pixels is truncated.
		/// </summary>
		public int ToPixels(Rational dpi)
		{
			if (m_Unit == PixIpDistanceUnit.Pixel)
				return (int)m_Value;

			return (int)Math.Round(m_Value * InchesPerUnit(m_Unit) * (double)dpi);
		} // ToPixels

		/// <summary>
		/// Returns the text of the distance in the current culture, for example 8.5".
		/// </summary>
		public override string ToString()
		{
			return ToString(CultureInfo.CurrentCulture);
		} // ToString

		/// <summary>
		/// Returns the text of the distance in the given culture.
		/// </summary>
		public string ToString(IFormatProvider provider)
		{
			return m_Value.ToString(provider) + ms_Suffixes[Array.IndexOf(ms_SuffixUnits, m_Unit)];
		} // ToString

		private static double InchesPerUnit(PixIpDistanceUnit unit)
		{
			switch (unit)
			{
				case PixIpDistanceUnit.Inch:
					return 1.0;
				case PixIpDistanceUnit.Centimeter:
					return 1.0 / 2.54;
				case PixIpDistanceUnit.Millimeter:
					return 1.0 / 25.4;
				case PixIpDistanceUnit.Point:
					return 1.0 / 72.0;
				default:
					throw new ArgumentOutOfRangeException("unit");
			}
		} // InchesPerUnit

		/// <summary>
		/// Sets the value and unit from the text: "[whole] [numerator/denominator] unit" or
		/// "number unit"; without a unit the distance is in pixels unless unitRequired is set.
		/// </summary>
		private void Read(string distance, IFormatProvider provider, bool unitRequired)
		{
			string text = (distance == null) ? String.Empty : distance.Trim();
			int suffix = 0;
			while (suffix < ms_Suffixes.Length && !text.EndsWith(ms_Suffixes[suffix], StringComparison.OrdinalIgnoreCase))
				++suffix;

			if (suffix < ms_Suffixes.Length)
				text = text.Substring(0, text.Length - ms_Suffixes[suffix].Length).Trim();
			else if (unitRequired)
				throw FormatError(distance);

			string[] parts = text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			string[] fraction = (parts.Length > 0) ? parts[parts.Length - 1].Split('/') : new string[0];
			double whole = 0.0, numerator, denominator = 1.0;
			if (!((parts.Length == 1 || (parts.Length == 2 && fraction.Length == 2))
				&& (parts.Length == 1 || Double.TryParse(parts[0], NumberStyles.Float, provider, out whole))
				&& fraction.Length <= 2
				&& Double.TryParse(fraction[0], NumberStyles.Float, provider, out numerator)
				&& (fraction.Length == 1 || (Double.TryParse(fraction[1], NumberStyles.Float, provider, out denominator) && denominator != 0))))
				throw FormatError(distance);

			m_Value = whole + numerator / denominator;
			m_Unit = (suffix < ms_Suffixes.Length) ? ms_SuffixUnits[suffix] : PixIpDistanceUnit.Pixel;
		} // Read

		private static PixDistanceFormatException FormatError(string distance)
		{
			return new PixDistanceFormatException(String.Format(CultureInfo.CurrentCulture,
				PixIpStrings.String("WrongDistanceFormat"), distance));
		} // FormatError

		#region IXmlSerializable Members

		/// <summary>
		/// The distance is written as its text in the invariant culture.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			writer.WriteString(ToString(CultureInfo.InvariantCulture));
		} // WriteXml

		public void ReadXml(XmlReader reader)
		{
			Read(reader.ReadElementContentAsString(), CultureInfo.InvariantCulture, false);
		} // ReadXml

		public XmlSchema GetSchema()
		{
			return null;
		} // GetSchema

		#endregion
	}; // PixIpDistance
} // namespace ZaldeRix.PixIp
