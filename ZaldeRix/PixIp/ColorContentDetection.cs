using System;
using System.Drawing;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// Detects the presence or absence of colors in an image, sampling it in blocks of SampleSize
	/// pixels and counting what lies above Threshold.
	/// </summary>
	[Serializable]
	[PixIpFilter("ColorContentDetection", PixIpPermissions.Flags.Color)]
	public sealed class ColorContentDetection : PixIpFilter
	{
		private int m_SampleSize;
		private int m_Threshold;

		internal ColorContentDetection(ColorContentDetection other)
			: base(other)
		{
			m_SampleSize = other.m_SampleSize;
			m_Threshold = other.m_Threshold;
			PixIpPermissions.Check(PixIpPermissions.Flags.Color);
		}

		/// <summary>
		/// Defaults: single pixel samples and a threshold of zero.
		/// </summary>
		public ColorContentDetection()
		{
			m_SampleSize = 1;
			m_Threshold = 0;
			PixIpPermissions.Check(PixIpPermissions.Flags.Color);
		}

		/// <summary>
		/// The side of the sampled block in pixels, 1 to 7.
		/// </summary>
		public int SampleSize
		{
			get { Lock(); try { return m_SampleSize; } finally { Unlock(); } }
			set
			{
				Lock();
				try
				{
					if (value < 1 || value > 7)
						throw new ArgumentOutOfRangeException("value");
					m_SampleSize = value;
				}
				finally { Unlock(); }
			}
		}

		/// <summary>
		/// The threshold, 0 to 256.
		/// </summary>
		public int Threshold
		{
			get { Lock(); try { return m_Threshold; } finally { Unlock(); } }
			set
			{
				Lock();
				try
				{
					if (value < 0 || value > 256)
						throw new ArgumentOutOfRangeException("value");
					m_Threshold = value;
				}
				finally { Unlock(); }
			}
		}

		public override PixIpFilter Clone()
		{
			Lock();
			try
			{
				return new ColorContentDetection(this);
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
		/// Averages the image in blocks of SampleSize by SampleSize pixels (in the part the region
		/// gives) and counts the blocks whose R, G and B spread more than Threshold: "Color" tells
		/// whether there is any, "ColorPercent" their share of the blocks. The image is unchanged.
		/// </summary>
		internal override PixmImage Run(PixmImage pixmImage, PixIpResult filterResult, bool allowModify)
		{
			byte[] pixels = pixmImage.GetBgrPixels();
			bool exclude;
			Rectangle area = GetRegionRectangle(pixmImage, out exclude);
			int size = SampleSize, threshold = Threshold, blocks = 0, colored = 0;
			for (int top = 0; top < pixmImage.Height; top += size)
			{
				for (int left = 0; left < pixmImage.Width; left += size)
				{
					int[] sums = new int[3];
					int count = 0;
					for (int y = top; y < Math.Min(top + size, pixmImage.Height); y++)
					{
						for (int x = left; x < Math.Min(left + size, pixmImage.Width); x++)
						{
							if (area.Contains(x, y) == exclude)
								continue;
							for (int channel = 0; channel < 3; channel++)
								sums[channel] += pixels[(y * pixmImage.Width + x) * 3 + channel];
							count++;
						}
					}
					if (count == 0)
						continue;
					blocks++;
					if ((Math.Max(sums[0], Math.Max(sums[1], sums[2])) - Math.Min(sums[0], Math.Min(sums[1], sums[2]))) / count > threshold)
						colored++;
				}
			}
			filterResult.Add(ResultColor, colored > 0);
			filterResult.Add(ResultColorPercent, blocks == 0 ? 0 : colored * 100.0 / blocks);
			return null;
		}

		private static string ResultColor = "Color";
		private static string ResultColorPercent = "ColorPercent";
	}
}
