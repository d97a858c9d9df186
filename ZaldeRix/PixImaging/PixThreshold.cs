using System;
using System.Diagnostics;
using System.ComponentModel;

namespace ZaldeRix.PixImaging
{
	/// <summary>
	/// Represents image thresholding.
	/// </summary>
    [Serializable]
    [TypeConverter(typeof(PixThreshold))]
    [DebuggerDisplay("Type: {Type}, Mode: {Mode}")]
    public struct PixThreshold : IEquatable<PixThreshold>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly ThresholdMode m_Mode;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ThresholdAlgorithm m_Algorithm;
	    private readonly ThresholdType m_Type;

		/// <summary>
		/// Creates a new instanse of the <see cref="PixThreshold"/> structure.
		/// </summary>
        /// <param name="type">An thresholding type.</param>
		/// <param name="mode">An thresholding mode.</param>
        [Obsolete("Use constructor with ThresholdAlgorithm first parameter")]
		public PixThreshold(ThresholdType type, ThresholdMode mode)
		{
		    // No type means no algorithm. Any type with the Text flag maps to Advanced, and every
		    // other type maps to Simple.
		    if (type == ThresholdType.None)
                m_Algorithm = ThresholdAlgorithm.None;
            else if ((type & ThresholdType.Text) == ThresholdType.Text)
                m_Algorithm = ThresholdAlgorithm.Advanced;
            else
                m_Algorithm = ThresholdAlgorithm.Simple;

		    m_Type = type;
            // The mode is forced to Fast when nothing is thresholded. Two empty thresholds built
            // with different modes therefore compare equal.
            m_Mode = type == ThresholdType.None ? ThresholdMode.Fast : mode;
		}

		/// <summary>
		/// Creates a new instanse of the <see cref="PixThreshold"/> structure.
		/// </summary>
		/// <param name="algorithm">An thresholding algorithm.</param>
		/// <param name="mode">An thresholding mode.</param>
        public PixThreshold(ThresholdAlgorithm algorithm, ThresholdMode mode)
		{
		    m_Algorithm = algorithm;
            // Type takes the algorithm's numeric value unchanged. Equality compares Type, so both
            // constructors must yield matching Type values for matching settings.
            m_Type = (ThresholdType)algorithm;
            // This is the same rule as the obsolete constructor: an empty threshold always carries
            // Fast.
            m_Mode = algorithm == ThresholdAlgorithm.None ? ThresholdMode.Fast : mode;
		}

		/// <summary>
		/// Gets a value indicates that thresholding is not performed.
		/// </summary>
		public bool IsEmpty
		{
            get { return m_Algorithm == ThresholdAlgorithm.None; }
		}
		
        /// <summary>
		/// A value that indicates which thresholding type is used.
		/// </summary>
        [Obsolete("Use Algorithm property instead.")]
        public ThresholdType Type
		{
			get { return m_Type; }
		}
        
        /// <summary>
        /// A value that indicates which thresholding algorithm is used.
        /// </summary>
        public ThresholdAlgorithm Algorithm
        {
            get { return m_Algorithm; }
        }

		/// <summary>
		/// A value that indicates which thresholding mode is used.
		/// </summary>
		public ThresholdMode Mode
		{
			get { return m_Mode; }
		}

		/// <summary>
		/// Returns value that indicates whether this instance is equal to the specified <see cref="PixThreshold"/> instance.
		/// </summary>
		/// <param name="other">The <see cref="PixThreshold"/> instance to compare to this instance.</param>
		/// <returns>
		/// <see langword="true"/> if <paramref name="other"/> has the same values as this
		/// instance; otherwise, <see langword="false"/>.
		/// </returns>
        public bool Equals(PixThreshold other)
		{
			// Algorithm is not compared. Equality rests on the stored Type and Mode, so instances
			// from the two constructors are equal only when their Type values match.
			return m_Mode == other.m_Mode && m_Type == other.m_Type;
		}

		/// <summary>
		/// Returns <c>true</c> if this instance is equal to the given <see cref="Object"/>.
		/// The given <see cref="Object"/> must also be of type <see cref="PixThreshold"/> and
		/// have the same values as this instance in order to be equal.
		/// </summary>
		/// <param name="obj">The <see cref="Object"/> instance to compare to this instance.</param>
		/// <returns>
		/// <c>true</c> if <paramref name="obj"/> is an instance of <see cref="PixThreshold"/>
		/// and has the same values as this instance; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals(object obj)
		{
            if (!(obj is PixThreshold))
				return false;

            return Equals((PixThreshold)obj);
		}

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>A hash code for this instance, suitable for use in hashing algorithms
		/// and data structures like a hash table.</returns>
		public override int GetHashCode()
		{
			// This uses the same members as Equals, so equal instances hash equal.
			return (int)m_Mode ^ (int)m_Type;
		}
	}
}
