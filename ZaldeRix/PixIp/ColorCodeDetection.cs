using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Xml.Serialization;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// Detects color marks in an image, either by a given color (ColorDefined, MarkColor,
	/// ColorSensitivity) or by saturation (MarkSaturation), and reports them as "ColorMarks", a
	/// list of ColorMark. Marks smaller than MarkSize are ignored and marks closer than
	/// MergingDistance are merged.
	/// </summary>
	[Serializable]
	[PixIpFilter("ColorCodeDetection", PixIpPermissions.Flags.Color)]
	public sealed class ColorCodeDetection : PixIpFilter
	{
		private int m_MarkSaturation;
		private int m_ColorSensitivity;
		private bool m_ColorDefined;
		private Color m_MarkColor;
		private PixIpDistance m_MarkSize;
		private PixIpDistance m_MergingDistance;

		internal ColorCodeDetection(ColorCodeDetection other)
			: base(other)
		{
			m_MarkSaturation = other.m_MarkSaturation;
			m_ColorSensitivity = other.m_ColorSensitivity;
			m_ColorDefined = other.m_ColorDefined;
			m_MarkColor = other.m_MarkColor;
			m_MarkSize = other.m_MarkSize;
			m_MergingDistance = other.m_MergingDistance;
			PixIpPermissions.Check(PixIpPermissions.Flags.Color);
		}

		/// <summary>
		/// Defaults: marks found by saturation above the middle of the range, red as the mark
		/// color, marks of at least 1/10" merged within 1/20".
		/// </summary>
		public ColorCodeDetection()
		{
			m_MarkSaturation = 128;
			m_ColorSensitivity = 50;
			m_ColorDefined = false;
			m_MarkColor = Color.Red;
			m_MarkSize = new PixIpDistance(0.1, PixIpDistanceUnit.Inches);
			m_MergingDistance = new PixIpDistance(0.05, PixIpDistanceUnit.Inches);
			PixIpPermissions.Check(PixIpPermissions.Flags.Color);
		}

		/// <summary>
		/// The lowest saturation of a mark, 0 to 255.
		/// </summary>
		public int MarkSaturation
		{
			get { Lock(); try { return m_MarkSaturation; } finally { Unlock(); } }
			set
			{
				Lock();
				try
				{
					if (value < 0 || value > 255)
						throw new ArgumentOutOfRangeException("value");
					m_MarkSaturation = value;
				}
				finally { Unlock(); }
			}
		}

		/// <summary>
		/// How far a color may differ from MarkColor, 0 to 100.
		/// </summary>
		public int ColorSensitivity
		{
			get { Lock(); try { return m_ColorSensitivity; } finally { Unlock(); } }
			set
			{
				Lock();
				try
				{
					if (value < 0 || value > 100)
						throw new ArgumentOutOfRangeException("value");
					m_ColorSensitivity = value;
				}
				finally { Unlock(); }
			}
		}

		/// <summary>
		/// True to find marks of MarkColor, false to find them by saturation.
		/// </summary>
		public bool ColorDefined
		{
			get { Lock(); try { return m_ColorDefined; } finally { Unlock(); } }
			set { Lock(); try { m_ColorDefined = value; } finally { Unlock(); } }
		}

		[XmlIgnore]
		public Color MarkColor
		{
			get { Lock(); try { return m_MarkColor; } finally { Unlock(); } }
			set { Lock(); try { m_MarkColor = value; } finally { Unlock(); } }
		}

		/// <summary>
		/// MarkColor in XML, as hex ARGB: XmlSerializer does not write a Color.
		/// </summary>
		[XmlElement("MarkColor")]
		public string MarkColorArgb
		{
			get { return MarkColor.ToArgb().ToString("x"); }
			set { MarkColor = Color.FromArgb(int.Parse(value, NumberStyles.HexNumber)); }
		}

		/// <summary>
		/// The smallest side of a mark; a negative size throws ArgumentOutOfRangeException.
		/// </summary>
		public PixIpDistance MarkSize
		{
			get { Lock(); try { return m_MarkSize; } finally { Unlock(); } }
			set
			{
				Lock();
				try
				{
					if (value.GetValue() < 0)
						throw new ArgumentOutOfRangeException("value");
					m_MarkSize = value;
				}
				finally { Unlock(); }
			}
		}

		/// <summary>
		/// Marks closer than this are merged; a negative distance throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public PixIpDistance MergingDistance
		{
			get { Lock(); try { return m_MergingDistance; } finally { Unlock(); } }
			set
			{
				Lock();
				try
				{
					if (value.GetValue() < 0)
						throw new ArgumentOutOfRangeException("value");
					m_MergingDistance = value;
				}
				finally { Unlock(); }
			}
		}

		public override PixIpFilter Clone()
		{
			Lock();
			try
			{
				return new ColorCodeDetection(this);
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
		/// Finds the marks in the part the region gives: the 8-connected groups of mark pixels (no
		/// farther from MarkColor than ColorSensitivity percent of the largest color distance, or
		/// of at least MarkSaturation), merged while their bounds come closer than
		/// MergingDistance, without those smaller than MarkSize, each with the average color of its
		/// mark pixels. The image is unchanged.
		/// </summary>
		internal override PixmImage Run(PixmImage pixmImage, PixIpResult filterResult, bool allowModify)
		{
			int width = pixmImage.Width, height = pixmImage.Height;
			byte[] pixels = pixmImage.GetBgrPixels();
			bool exclude;
			Rectangle area = GetRegionRectangle(pixmImage, out exclude);
			bool[] mark = new bool[width * height];
			Lock();
			try
			{
				double distance = m_ColorSensitivity * Math.Sqrt(3 * 255 * 255) / 100;
				for (int i = 0; i < mark.Length; i++)
				{
					int max = Math.Max(pixels[3 * i], Math.Max(pixels[3 * i + 1], pixels[3 * i + 2]));
					int min = Math.Min(pixels[3 * i], Math.Min(pixels[3 * i + 1], pixels[3 * i + 2]));
					mark[i] = area.Contains(i % width, i / width) != exclude && (m_ColorDefined ?
						PixmImage.GetSquaredDistance(pixels, 3 * i, m_MarkColor) <= distance * distance :
						max > 0 && (max - min) * 255 / max >= m_MarkSaturation);
				}
			}
			finally
			{
				Unlock();
			}

			// The bounds of each group of mark pixels, found by filling from its first pixel.
			List<Rectangle> bounds = new List<Rectangle>();
			bool[] seen = new bool[mark.Length];
			Stack<int> open = new Stack<int>();
			for (int start = 0; start < mark.Length; start++)
			{
				if (!mark[start] || seen[start])
					continue;
				Rectangle group = new Rectangle(start % width, start / width, 1, 1);
				seen[start] = true;
				open.Push(start);
				while (open.Count > 0)
				{
					int i = open.Pop(), x = i % width, y = i / width;
					group = Rectangle.Union(group, new Rectangle(x, y, 1, 1));
					for (int ny = Math.Max(y - 1, 0); ny <= Math.Min(y + 1, height - 1); ny++)
					{
						for (int nx = Math.Max(x - 1, 0); nx <= Math.Min(x + 1, width - 1); nx++)
						{
							if (mark[ny * width + nx] && !seen[ny * width + nx])
							{
								seen[ny * width + nx] = true;
								open.Push(ny * width + nx);
							}
						}
					}
				}
				bounds.Add(group);
			}

			int mergeX = MergingDistance.ToPixels(pixmImage.XResolution), mergeY = MergingDistance.ToPixels(pixmImage.YResolution);
			for (bool merged = true; merged; )
			{
				merged = false;
				for (int i = 0; i < bounds.Count; i++)
				{
					for (int j = bounds.Count - 1; j > i; j--)
					{
						Rectangle near = bounds[i];
						near.Inflate(mergeX, mergeY);
						if (near.IntersectsWith(bounds[j]))
						{
							bounds[i] = Rectangle.Union(bounds[i], bounds[j]);
							bounds.RemoveAt(j);
							merged = true;
						}
					}
				}
			}

			List<ColorMark> marks = new List<ColorMark>();
			int minWidth = MarkSize.ToPixels(pixmImage.XResolution), minHeight = MarkSize.ToPixels(pixmImage.YResolution);
			foreach (Rectangle found in bounds)
			{
				if (found.Width < minWidth || found.Height < minHeight)
					continue;
				long[] sums = new long[3];
				int count = 0;
				for (int y = found.Top; y < found.Bottom; y++)
				{
					for (int x = found.Left; x < found.Right; x++)
					{
						if (!mark[y * width + x])
							continue;
						for (int channel = 0; channel < 3; channel++)
							sums[channel] += pixels[(y * width + x) * 3 + channel];
						count++;
					}
				}
				ColorMark colorMark = new ColorMark();
				colorMark.Left = found.Left;
				colorMark.Right = found.Right;
				colorMark.Top = found.Top;
				colorMark.Bottom = found.Bottom;
				colorMark.Color = Color.FromArgb((int)(sums[2] / count), (int)(sums[1] / count), (int)(sums[0] / count));
				marks.Add(colorMark);
			}
			filterResult.Add("ColorMarks", marks);
			return null;
		}
	}
}
