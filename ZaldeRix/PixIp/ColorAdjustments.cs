using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// The channel a tone curve of ColorAdjustments applies to.
	/// </summary>
	public enum ChannelType
	{
		Rgb,
		R,
		G,
		B
	}

	/// <summary>
	/// The algorithm of the automatic adjustment.
	/// </summary>
	public enum AdjustmentAlgorithm
	{
		Linear,
		NonLinear
	}

	/// <summary>
	/// Whether the automatic adjustment works on each channel or on the luminosity.
	/// </summary>
	public enum AlgorithmApplyMode
	{
		Channel,
		Luminosity
	}

	/// <summary>
	/// How the linear algorithm finds the ends of the range it stretches.
	/// </summary>
	public enum LinearAlgorithmMode
	{
		CutoffFraction,
		Percentiles
	}

	/// <summary>
	/// Preset tone curves.
	/// </summary>
	public enum PolynomialPreset
	{
		Same,
		Invert,
		Lighten,
		Darken,
		Contrast
	}

	/// <summary>
	/// A tone curve y = c0 + c1*x + c2*x^2 + ..., for input and output intensities from 0 to 1.
	/// </summary>
	[Serializable]
	public class Polynomial : IXmlSerializable
	{
		private double[] m_Coefficients;

		/// <summary>
		/// Creates the curve y = x; reading XML replaces it with the saved one.
		/// </summary>
		public Polynomial()
			: this(new double[] { 0, 1 })
		{
		}

		/// <summary>
		/// Creates the curve from its coefficients, the constant term first.
		/// </summary>
		public Polynomial(IEnumerable<double> coefficients)
		{
			m_Coefficients = new List<double>(coefficients).ToArray();
		}

		/// <summary>
		/// The coefficients, the constant term first.
		/// </summary>
		public ReadOnlyCollection<double> Coefficients
		{
			get { return Array.AsReadOnly(m_Coefficients); }
		}

		/// <summary>
		/// True when the curve is y = x, which leaves the intensities unchanged.
		/// </summary>
		public bool IsUnity()
		{
			for (int i = 0; i < m_Coefficients.Length; ++i)
			{
				if (m_Coefficients[i] != (i == 1 ? 1.0 : 0.0))
					return false;
			}
			return m_Coefficients.Length > 1;
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Reads the coefficients, written as invariant numbers separated by spaces.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			m_Coefficients = Array.ConvertAll(reader.ReadElementContentAsString().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries),
				value => double.Parse(value, CultureInfo.InvariantCulture));
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteString(string.Join(" ", Array.ConvertAll(m_Coefficients, value => value.ToString("R", CultureInfo.InvariantCulture))));
		}
	}

	/// <summary>
	/// Adjusts the colors of an image, either automatically or by a tone curve for all channels
	/// and one for each of R, G and B.
	/// </summary>
	[Serializable]
	[PixIpFilter("ColorAdjustments", PixIpPermissions.Flags.Color)]
	public sealed class ColorAdjustments : PixIpFilter
	{
		private bool m_AutoMode;
		private AdjustmentAlgorithm m_Algorithm;
		private AlgorithmApplyMode m_ApplyMode;
		private LinearAlgorithmMode m_LinearMode;
		private Polynomial m_PolynomialRgb;
		private Polynomial m_PolynomialR;
		private Polynomial m_PolynomialG;
		private Polynomial m_PolynomialB;

		internal ColorAdjustments(ColorAdjustments other)
			: base(other)
		{
			// Polynomials are not changed after creation, so the copy shares them.
			m_AutoMode = other.m_AutoMode;
			m_Algorithm = other.m_Algorithm;
			m_ApplyMode = other.m_ApplyMode;
			m_LinearMode = other.m_LinearMode;
			m_PolynomialRgb = other.m_PolynomialRgb;
			m_PolynomialR = other.m_PolynomialR;
			m_PolynomialG = other.m_PolynomialG;
			m_PolynomialB = other.m_PolynomialB;
			PixIpPermissions.Check(PixIpPermissions.Flags.Color);
		}

		/// <summary>
		/// Defaults: automatic, linear by percentiles on the luminosity, every curve y = x.
		/// </summary>
		public ColorAdjustments()
		{
			m_AutoMode = true;
			m_Algorithm = AdjustmentAlgorithm.Linear;
			m_ApplyMode = AlgorithmApplyMode.Luminosity;
			m_LinearMode = LinearAlgorithmMode.Percentiles;
			m_PolynomialRgb = m_PolynomialR = m_PolynomialG = m_PolynomialB = GetPreset(PolynomialPreset.Same);
			PixIpPermissions.Check(PixIpPermissions.Flags.Color);
		}

		/// <summary>
		/// True for the automatic adjustment, false for the tone curves.
		/// </summary>
		public bool AutoMode
		{
			get { Lock(); try { return m_AutoMode; } finally { Unlock(); } }
			set { Lock(); try { m_AutoMode = value; } finally { Unlock(); } }
		}

		public AdjustmentAlgorithm Algorithm
		{
			get { Lock(); try { return m_Algorithm; } finally { Unlock(); } }
			set { Lock(); try { m_Algorithm = value; } finally { Unlock(); } }
		}

		public AlgorithmApplyMode ApplyMode
		{
			get { Lock(); try { return m_ApplyMode; } finally { Unlock(); } }
			set { Lock(); try { m_ApplyMode = value; } finally { Unlock(); } }
		}

		public LinearAlgorithmMode LinearMode
		{
			get { Lock(); try { return m_LinearMode; } finally { Unlock(); } }
			set { Lock(); try { m_LinearMode = value; } finally { Unlock(); } }
		}

		/// <summary>
		/// The tone curve of all three channels.
		/// </summary>
		public Polynomial PolynomialRgb
		{
			get { Lock(); try { return m_PolynomialRgb; } finally { Unlock(); } }
			set { Lock(); try { m_PolynomialRgb = value; } finally { Unlock(); } }
		}

		public Polynomial PolynomialR
		{
			get { Lock(); try { return m_PolynomialR; } finally { Unlock(); } }
			set { Lock(); try { m_PolynomialR = value; } finally { Unlock(); } }
		}

		public Polynomial PolynomialG
		{
			get { Lock(); try { return m_PolynomialG; } finally { Unlock(); } }
			set { Lock(); try { m_PolynomialG = value; } finally { Unlock(); } }
		}

		public Polynomial PolynomialB
		{
			get { Lock(); try { return m_PolynomialB; } finally { Unlock(); } }
			set { Lock(); try { m_PolynomialB = value; } finally { Unlock(); } }
		}

		/// <summary>
		/// Sets the tone curve of one channel to a preset.
		/// </summary>
		public void SetPreset(PolynomialPreset preset, ChannelType channel)
		{
			Polynomial polynomial = GetPreset(preset);
			switch (channel)
			{
				case ChannelType.Rgb:
					PolynomialRgb = polynomial;
					break;
				case ChannelType.R:
					PolynomialR = polynomial;
					break;
				case ChannelType.G:
					PolynomialG = polynomial;
					break;
				case ChannelType.B:
					PolynomialB = polynomial;
					break;
			}
		}

		/// <summary>
		/// Same is y = x, Invert y = 1 - x, Lighten y = 2x - x^2, Darken y = x^2 and Contrast the
		/// S-curve y = 3x^2 - 2x^3. Each keeps the ends of the range, except Invert, which swaps them.
		/// </summary>
		private static Polynomial GetPreset(PolynomialPreset preset)
		{
			switch (preset)
			{
				case PolynomialPreset.Same:
					return new Polynomial(new double[] { 0, 1 });
				case PolynomialPreset.Invert:
					return new Polynomial(new double[] { 1, -1 });
				case PolynomialPreset.Lighten:
					return new Polynomial(new double[] { 0, 2, -1 });
				case PolynomialPreset.Darken:
					return new Polynomial(new double[] { 0, 0, 1 });
				case PolynomialPreset.Contrast:
					return new Polynomial(new double[] { 0, 0, 3, -2 });
				default:
					throw new ArgumentOutOfRangeException("preset");
			}
		}

		public override PixIpFilter Clone()
		{
			Lock();
			try
			{
				return new ColorAdjustments(this);
			}
			finally
			{
				Unlock();
			}
		}

		internal override bool CanProcessColorFormat(ColorFormat colorFormat)
		{
			return true;
		}

		internal override ColorFormat GetPreferredColorFormat(ColorFormat colorFormat)
		{
			return ColorFormat.Rgb;
		}

		internal override Type UsedImageType
		{
			get { return typeof(PixmImage); }
		}

		/// <summary>
		/// Returns the image with its B, G and R intensities mapped through a table each, in the
		/// part the region gives.
		/// </summary>
		internal override PixmImage Run(PixmImage pixmImage, PixIpResult filterResult, bool allowModify)
		{
			byte[] pixels = pixmImage.GetBgrPixels();
			bool exclude;
			Rectangle area = GetRegionRectangle(pixmImage, out exclude);
			byte[][] tables;
			Lock();
			try
			{
				tables = m_AutoMode ? GetAutoTables(pixels, pixmImage.Width, area, exclude) : GetCurveTables();
			}
			finally
			{
				Unlock();
			}

			for (int y = 0, i = 0; y < pixmImage.Height; y++)
			{
				for (int x = 0; x < pixmImage.Width; x++, i += 3)
				{
					if (area.Contains(x, y) != exclude)
					{
						for (int channel = 0; channel < 3; channel++)
							pixels[i + channel] = tables[channel][pixels[i + channel]];
					}
				}
			}
			return pixmImage.CreateBgrImage(pixels);
		}

		/// <summary>
		/// The tables of the tone curves: the curve of the channel, then the curve of all three.
		/// </summary>
		private byte[][] GetCurveTables()
		{
			Polynomial[] channels = { m_PolynomialB, m_PolynomialG, m_PolynomialR };
			byte[][] tables = new byte[3][];
			for (int channel = 0; channel < 3; channel++)
			{
				tables[channel] = new byte[256];
				for (int level = 0; level < 256; level++)
					tables[channel][level] = ToLevel(Evaluate(m_PolynomialRgb, Evaluate(channels[channel], level / 255.0)));
			}
			return tables;
		}

		/// <summary>
		/// The tables of the automatic adjustment, made from the histogram of each channel, or from
		/// the histogram of the luminosity for all three.
		/// </summary>
		private byte[][] GetAutoTables(byte[] pixels, int width, Rectangle area, bool exclude)
		{
			int[][] histograms = { new int[256], new int[256], new int[256], new int[256] };
			for (int i = 0; i < pixels.Length; i += 3)
			{
				if (area.Contains(i / 3 % width, i / 3 / width) == exclude)
					continue;
				for (int channel = 0; channel < 3; channel++)
					histograms[channel][pixels[i + channel]]++;
				histograms[3][(114 * pixels[i] + 587 * pixels[i + 1] + 299 * pixels[i + 2]) / 1000]++;
			}

			byte[][] tables = new byte[3][];
			for (int channel = 0; channel < 3; channel++)
				tables[channel] = m_ApplyMode == AlgorithmApplyMode.Channel || channel == 0 ?
					GetAutoTable(histograms[m_ApplyMode == AlgorithmApplyMode.Channel ? channel : 3]) : tables[0];
			return tables;
		}

		/// <summary>
		/// Linear stretches the range between two ends to the whole range: by CutoffFraction the
		/// ends are the lowest and highest levels that hold more than 1/1000 of the pixels, by
		/// Percentiles the 1st and the 99th percentile. NonLinear equalizes the histogram.
		/// </summary>
		private byte[] GetAutoTable(int[] histogram)
		{
			int count = 0;
			foreach (int levelCount in histogram)
				count += levelCount;

			byte[] table = new byte[256];
			int low = 0, high = 255, sum = 0;
			if (m_Algorithm == AdjustmentAlgorithm.NonLinear)
			{
				for (int level = 0, first = 0; level < 256; level++)
				{
					sum += histogram[level];
					if (first == 0)
						first = sum;
					table[level] = count == first ? (byte)level : ToLevel((sum - first) / (double)(count - first));
				}
				return table;
			}

			if (m_LinearMode == LinearAlgorithmMode.CutoffFraction)
			{
				while (low < 255 && histogram[low] * 1000L <= count)
					low++;
				while (high > 0 && histogram[high] * 1000L <= count)
					high--;
			}
			else
			{
				sum = histogram[low];
				while (low < 255 && sum * 100L < count)
					sum += histogram[++low];
				sum = histogram[high];
				while (high > 0 && sum * 100L < count)
					sum += histogram[--high];
			}

			for (int level = 0; level < 256; level++)
				table[level] = high <= low ? (byte)level : ToLevel((level - low) / (double)(high - low));
			return table;
		}

		private static double Evaluate(Polynomial polynomial, double x)
		{
			double y = 0;
			for (int i = polynomial.Coefficients.Count - 1; i >= 0; i--)
				y = y * x + polynomial.Coefficients[i];
			return y;
		}

		/// <summary>
		/// An intensity from 0 to 1 (clamped) as a level from 0 to 255.
		/// </summary>
		private static byte ToLevel(double intensity)
		{
			return (byte)Math.Round(255 * Math.Max(0.0, Math.Min(1.0, intensity)));
		}
	}
}
