using System;
using System.Runtime.InteropServices;
using ZaldeRix.PixCore;
using ZaldeRix.PixImaging;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// Represents a filter that turns an image into a bilevel one.
	/// </summary>
	[Serializable]
	[PixIpFilter("Threshold", PixIpPermissions.Flags.Standard)]
	public sealed class Threshold : PixIpFilter
	{
		#region Constructor and Factory Methods

		internal Threshold(Threshold other) :
			base(other)
		{
			m_Mode = other.m_Mode;
			m_Algorithm = other.m_Algorithm;
			m_Brightness = other.m_Brightness;
			m_Contrast = other.m_Contrast;
			m_Dither = other.m_Dither;

			PixIpPermissions.Check(PixIpPermissions.Flags.Standard);
		}

		/// <summary>
		/// Creates a Threshold filter: the simple algorithm in fast mode, brightness and contrast
		/// 50, no dithering.
		/// </summary>
		public Threshold()
		{
			m_Mode = ThresholdMode.Fast;
			m_Algorithm = ThresholdAlgorithm.Simple;
			m_Brightness = 50;
			m_Contrast = 50;
			m_Dither = false;

			PixIpPermissions.Check(PixIpPermissions.Flags.Standard);
		}
		#endregion

		#region Properties
		public ThresholdMode Mode
		{
			get { Lock(); try { return m_Mode; } finally { Unlock(); } }
			set { Lock(); try { m_Mode = value; } finally { Unlock(); } }
		}

		public ThresholdAlgorithm Algorithm
		{
			get { Lock(); try { return m_Algorithm; } finally { Unlock(); } }
			set { Lock(); try { m_Algorithm = value; } finally { Unlock(); } }
		}

		/// <summary>
		/// Gets or sets the brightness in percent (0 to 100).
		/// </summary>
		public int Brightness
		{
			get { Lock(); try { return m_Brightness; } finally { Unlock(); } }
			set { Lock(); try { m_Brightness = CheckPercent(value, "Brightness"); } finally { Unlock(); } }
		}

		/// <summary>
		/// Gets or sets the contrast in percent (0 to 100).
		/// </summary>
		public int Contrast
		{
			get { Lock(); try { return m_Contrast; } finally { Unlock(); } }
			set { Lock(); try { m_Contrast = CheckPercent(value, "Contrast"); } finally { Unlock(); } }
		}

		public bool Dither
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { Lock(); try { return m_Dither; } finally { Unlock(); } }
			[param: MarshalAs(UnmanagedType.U1)]
			set { Lock(); try { m_Dither = value; } finally { Unlock(); } }
		}
		#endregion

		#region Overrides of PixIpFilter
		/// <summary>
		/// Returns the bilevel copy of the image; the image itself is not changed.
		/// </summary>
		internal sealed override PixmImage Run(PixmImage pixmImage, PixIpResult filterResult, [MarshalAs(UnmanagedType.U1)] bool allowModify)
		{
			PixImageTransformer transformer = new PixImageTransformer();
			Lock();
			try
			{
				transformer.Threshold = new PixThreshold(m_Algorithm, m_Mode);
				transformer.Brightness = new BrightnessContrast(PercentToByte(m_Brightness));
				transformer.Contrast = new BrightnessContrast(PercentToByte(m_Contrast));
				transformer.Dither = m_Dither;
			}
			finally
			{
				Unlock();
			}
			return pixmImage.Clone(transformer);
		}

		public sealed override PixIpFilter Clone()
		{
			Lock();
			try
			{
				return new Threshold(this);
			}
			finally
			{
				Unlock();
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		internal sealed override bool CanProcessColorFormat(ColorFormat colorFormat)
		{
			return true;
		}

		internal sealed override ColorFormat GetPreferredColorFormat(ColorFormat colorFormat)
		{
			return colorFormat;
		}

		internal override Type UsedImageType
		{
			get { return typeof(PixmImage); }
		}
		#endregion

		#region Implementation
		private static int CheckPercent(int value, string name)
		{
			if (value < 0 || value > 100)
				throw new ArgumentOutOfRangeException(name);
			return value;
		}

		private static byte PercentToByte(int percent)
		{
			return (byte)(percent * 255 / 100);
		}

		private ThresholdMode m_Mode;
		private ThresholdAlgorithm m_Algorithm;
		private int m_Brightness;
		private int m_Contrast;
		private bool m_Dither;
		#endregion
	}
}
