using System;
using System.Diagnostics;
using System.ComponentModel;

using ZaldeRix.PixCore;

namespace ZaldeRix.PixImaging
{
	/// <summary>
	/// Represents image scaling.
	/// </summary>
    [Serializable]
    [TypeConverter(typeof(Scaling))]
    [DebuggerDisplay("xScale: {XScale}, yScale: {YScale}, smoothing: {Smoothing}")]
	public struct Scaling
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Rational m_XScale;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Rational m_YScale;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool m_Smoothing;

		/// <summary>
		/// Creates a new instanse of the <see cref="Scaling"/> structure.
		/// </summary>
		/// <param name="xScale">Scale along x-axis.</param>
		/// <param name="yScale">Scale along y-axis.</param>
		public Scaling(Rational xScale, Rational yScale)
		{
			// Smoothing starts off here. The three-argument constructor chains to this one and
			// then overwrites it.
			m_XScale = xScale;
			m_YScale = yScale;
			m_Smoothing = false;
		}

		/// <summary>
		/// Creates a new instanse of the <see cref="Scaling"/> structure.
		/// </summary>
		/// <param name="xScale">Scale along x-axis.</param>
		/// <param name="yScale">Scale along y-axis.</param>
		/// <param name="smoothing"><c>true</c> to use smoothing for scaling; otherwise <c>false</c>.</param> 
		public Scaling(Rational xScale, Rational yScale, bool smoothing)
			: this(xScale, yScale)
		{
			// This runs after the chained constructor, so the caller's value replaces the default
			// false.
			m_Smoothing = smoothing;
		}

		/// <summary>
        /// Scale along x-axis.
		/// </summary>
		/// <value>Must be not zero, otherwise image will be disposed.</value>
		public Rational XScale
		{
			get { return m_XScale; }
			set { m_XScale = value; }
		}

		/// <summary>
        /// Scale along y-axis.
		/// </summary>
		/// <value>Must be not zero, otherwise image will be disposed.</value>
		public Rational YScale
		{
			get { return m_YScale; }
			set { m_YScale = value; }
		}

		/// <summary>
        /// A value indicates whether smoothing is applied during scaling.
		/// </summary>
		public bool Smoothing
		{
			get { return m_Smoothing; }
			set { m_Smoothing = value; }
		}

		/// <summary>
		/// Returns value that indicates whether this instance is equal to the specified <see cref="Scaling"/> instance.
		/// </summary>
		/// <param name="other">The <see cref="Scaling"/> instance to compare to this instance.</param>
		/// <returns>
		/// <see langword="true"/> if <paramref name="other"/> has the same values as this
		/// instance; otherwise, <see langword="false"/>.
		/// </returns>
		public bool Equals(Scaling other)
		{
			// All three members take part. PixImageTransformer.Scale uses this test to decide
			// whether to raise Changed, so two scalings that differ only in smoothing still count
			// as a change.
			return m_XScale.Equals(other.m_XScale) && m_YScale.Equals(other.m_YScale) && m_Smoothing == other.m_Smoothing;
		}

		/// <summary>
		/// Returns <c>true</c> if this instance is equal to the given <see cref="Object"/>.
		/// The given <see cref="Object"/> must also be of type <see cref="Scaling"/> and
		/// have the same values as this instance in order to be equal.
		/// </summary>
		/// <param name="obj">The <see cref="Object"/> instance to compare to this instance.</param>
		/// <returns>
		/// <c>true</c> if <paramref name="obj"/> is an instance of <see cref="Scaling"/>
		/// and has the same values as this instance; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals(object obj)
		{
			// A null or any non-Scaling object returns false before the unboxing cast, so the cast
			// cannot throw.
			if (!(obj is Scaling))
				return false;
			
			return Equals((Scaling)obj);
		}

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>A hash code for this instance, suitable for use in hashing algorithms
		/// and data structures like a hash table.</returns>
		public override int GetHashCode()
		{
			// XOR is symmetric, so swapped scales hash alike (x 2, y 3 gives the same code as x 3,
			// y 2). Equal values still hash equal. Smoothing only flips the lowest bit.
			return m_XScale.GetHashCode() ^ m_YScale.GetHashCode() 
				^ (m_Smoothing ? 1 : 0);
		}
	}
}
