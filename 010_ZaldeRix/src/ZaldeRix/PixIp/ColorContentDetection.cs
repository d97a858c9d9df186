using System;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// Detects the presence or absence of colors in an image, sampling it in blocks of SampleSize
	/// pixels and counting what lies above Threshold. The filter holds these settings; it has no
	/// processing of its own, so running it throws NotSupportedException.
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
	}
}
