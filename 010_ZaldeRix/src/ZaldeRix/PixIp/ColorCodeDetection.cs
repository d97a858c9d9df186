using System;
using System.Drawing;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// Detects color marks in an image, either by a given color (ColorDefined, MarkColor,
	/// ColorSensitivity) or by saturation (MarkSaturation), and reports them as "ColorMarks", a
	/// list of ColorMark. Marks smaller than MarkSize are ignored and marks closer than
	/// MergingDistance are merged. The filter holds these settings; it has no processing of its
	/// own, so running it throws NotSupportedException.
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

		public Color MarkColor
		{
			get { Lock(); try { return m_MarkColor; } finally { Unlock(); } }
			set { Lock(); try { m_MarkColor = value; } finally { Unlock(); } }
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
	}
}
