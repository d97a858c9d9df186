using System;
using System.Diagnostics;

namespace ZaldeRix.PixImaging
{
	/// <summary>
	/// Bightness and contrast adjustments of one image
	/// </summary>
	[Serializable]
	[System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	[DebuggerDisplay("red: {Red}, green: {Green}, blue: {Blue}")]
	public struct BrightnessContrast : System.IEquatable<BrightnessContrast>
	{
		public BrightnessContrast(byte all)
		{
			m_Red = m_Green = m_Blue = all;
		}


		public BrightnessContrast(byte red, byte green, byte blue)
		{
			m_Red = red;
			m_Green = green;
			m_Blue = blue;
		}


		public byte Red
		{
			get { return m_Red; }
			set { m_Red = value; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private byte m_Red;


		public byte Green
		{
			get { return m_Green; }
			set { m_Green = value; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private byte m_Green;


		public byte Blue
		{
			get { return m_Blue; }
			set { m_Blue = value; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private byte m_Blue;


		public byte All
		{
			set { m_Red = m_Green = m_Blue = value; }
		}


		/// <summary>
		/// Perform "gray" increment - increases all RGB values by the specified value,
		/// limited so that none of them exceeds 255
		/// </summary>
		/// <param name="val">Absolute value of increment</param>
		public void IncrementAll(int val)
		{
			// A negative value is treated as a decrement of the same size.
			if (val < 0)
			{
				DecrementAll(-val);
				return;
			}

			// Limits the step to the headroom of the largest channel, so the colour balance is
			// kept. With 200, 250 and 100 and an increment of 10, the step is 5 and the result is
			// 205, 255, 105.
			byte max = (byte)(255 - Math.Max(m_Blue, Math.Max(m_Green, m_Red)));
			byte inc = Math.Min(max, (byte)val);

			this.Red += inc;
			this.Green += inc;
			this.Blue += inc;
		}


		/// <summary>
		/// Perform "gray" decrement - decreases all RGB values by the specified value,
		/// limited so that none of them drops below 0
		/// </summary>
		/// <param name="val">Absolute value of decrement</param>
		public void DecrementAll(int val)
		{
			if (val < 0)
			{
				IncrementAll(-val);
				return;
			}

			// Limits the step to the smallest channel. With 10, 20 and 30 and a decrement of 15,
			// the step is 10 and the result is 0, 10, 20.
			byte min = Math.Min(m_Blue, Math.Min(m_Green, m_Red));
			byte inc = Math.Min(min, (byte)val);

			this.Red -= inc;
			this.Green -= inc;
			this.Blue -= inc;
		}



		#region IEquatable<BrightnessContrast> Members

		public bool Equals(BrightnessContrast other)
		{
			return m_Red == other.m_Red && m_Green == other.m_Green && m_Blue == other.m_Blue;
		}

		#endregion


		public override bool Equals(object obj)
		{
			if (!(obj is BrightnessContrast))
				return false;

			return Equals((BrightnessContrast)obj);
		}

		public override int GetHashCode()
		{
			// Equal values give equal hashes. Different triples such as 1, 2, 3 and 3, 2, 1 can
			// collide.
			return m_Red ^ m_Green ^ m_Blue;
		}
	}
}
