/*
 * Holds the settings of a border-removal filter for one-bit, min-is-black images: an invert-check
 * flag, a same-values-for-all-sides flag and four maximum processing distances, one per edge.
 * Every property accessor takes the base class lock around its read or write, and Clone holds that
 * lock while the copy constructor copies all the fields, so a clone reflects a single moment's
 * settings. Setting a region always throws. The class accepts only one-bit, single-sample,
 * min-is-black formats and asks for conversion to exactly that format.
 */
using System;
using System.Runtime.InteropServices;

namespace ZaldeRix.PixIp
{
    [PixIpFilter("BinaryBorderRemoval", PixIpPermissions.Flags.Standard), Serializable]
    [Obsolete("Filter is no longer supported. Same functionality is in BlackOverscanRemoval filter.")]
    public sealed class BinaryBorderRemoval : PixIpFilter
    {
        #region Fields

        private bool m_DoInvertCheck;
        private bool m_SameValuesForAllSides;
        /// <summary>
        /// Per-edge limits. They start at zero inches, and the setters reject negative values.
        /// </summary>
        private PixIpDistance m_MaxProcessingLeft;
        private PixIpDistance m_MaxProcessingRight;
        private PixIpDistance m_MaxProcessingTop;
        private PixIpDistance m_MaxProcessingBottom;

        #endregion

        #region Constructors

        /// <summary>
        /// Copies every setting from other and is reached through Clone, which holds other's lock.
        /// The permission check runs after the copy, so a caller without Standard permission gets
        /// an exception instead of an instance.
        /// </summary>
        internal
            BinaryBorderRemoval(BinaryBorderRemoval other)
            : base(other)
        {
            m_DoInvertCheck = other.m_DoInvertCheck;
            m_SameValuesForAllSides = other.m_SameValuesForAllSides;

            m_MaxProcessingLeft = other.m_MaxProcessingLeft;
            m_MaxProcessingRight = other.m_MaxProcessingRight;
            m_MaxProcessingTop = other.m_MaxProcessingTop;
            m_MaxProcessingBottom = other.m_MaxProcessingBottom;

            PixIpPermissions.Check(PixIpPermissions.Flags.Standard);
        }

        /// <summary>
        /// Defaults are invert check on, separate per-side values, and all four limits at zero
        /// inches. The permission check comes last, so a failed check throws before the object can
        /// be used.
        /// </summary>
        public
            BinaryBorderRemoval()
        {
            m_DoInvertCheck = true;
            m_SameValuesForAllSides = false;

            m_MaxProcessingLeft = new PixIpDistance(0, PixIpDistanceUnit.Inches);
            m_MaxProcessingRight = new PixIpDistance(0, PixIpDistanceUnit.Inches);
            m_MaxProcessingTop = new PixIpDistance(0, PixIpDistanceUnit.Inches);
            m_MaxProcessingBottom = new PixIpDistance(0, PixIpDistanceUnit.Inches);

            PixIpPermissions.Check(PixIpPermissions.Flags.Standard);
        }

        #endregion

        #region Properties

        public bool
            DoInvertCheck
        {
            // The attribute marshals the bool as a single byte for unmanaged callers.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Unlock sits in the finally block, so the lock is released on every path out of
                // the accessor.
                Lock();
                try
                {
                    return m_DoInvertCheck;
                }
                finally       { Unlock(); }
            }

            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                Lock();
                try
                {
                    m_DoInvertCheck = value;
                }
                finally       { Unlock(); }
            }
        }

        public bool
            SameValuesForAllSides
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                Lock();
                try
                {
                    return m_SameValuesForAllSides;
                }
                finally       { Unlock(); }
            }

            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                Lock();
                try
                {
                    m_SameValuesForAllSides = value;
                }
                finally       { Unlock(); }
            }
        }

        public PixIpDistance
            MaxProcessingLeft
        {
            get
            {
                Lock(); try { return m_MaxProcessingLeft; } finally { Unlock(); }
            }

            set
            {
                Lock();
                try
                {
                    // Only the sign of GetValue is tested, so zero passes and the unit is not
                    // examined. For example, -0.1 throws before the assignment and leaves the old
                    // limit in place, and the finally block still unlocks.
                    if (value.GetValue() < 0.0) throw new ArgumentOutOfRangeException();
                    m_MaxProcessingLeft = value;
                }
                finally       { Unlock(); }
            }
        }

        public PixIpDistance
            MaxProcessingRight
        {
            get
            {
                Lock(); try { return m_MaxProcessingRight; } finally { Unlock(); }
            }

            set
            {
                Lock();
                try
                {
                    if (value.GetValue() < 0.0) throw new ArgumentOutOfRangeException();
                    m_MaxProcessingRight = value;
                }
                finally       { Unlock(); }
            }
        }

        public PixIpDistance
            MaxProcessingTop
        {
            get
            {
                Lock(); try { return m_MaxProcessingTop; } finally { Unlock(); }
            }

            set
            {
                Lock();
                try
                {
                    if (value.GetValue() < 0.0) throw new ArgumentOutOfRangeException();
                    m_MaxProcessingTop = value;
                }
                finally       { Unlock(); }
            }
        }

        public PixIpDistance
            MaxProcessingBottom
        {
            get
            {
                Lock(); try { return m_MaxProcessingBottom; } finally { Unlock(); }
            }

            set
            {
                Lock();
                try
                {
                    if (value.GetValue() < 0.0) throw new ArgumentOutOfRangeException();
                    m_MaxProcessingBottom = value;
                }
                finally       { Unlock(); }
            }
        }

        public override PixIpRegion
            Region
        {
            set
            {
                // Always throws, even for a null value. The message text is looked up by key
                // through PixIpStrings.
                throw
                    new NotSupportedException(
                        PixIpStrings.String(
                            "FilterDoesnotSupportRegions"));
            }
        }

        #endregion

        #region Methods

        public sealed override PixIpFilter
            Clone()
        {
            // Holding the lock keeps setters on other threads from changing fields partway through
            // the copy.
            Lock();
            try
            {
                return new BinaryBorderRemoval(this);
            }
            finally       { Unlock(); }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal sealed override bool
            CanProcessColorFormat(ColorFormat colorFormat)
        {
            // All three conditions must hold. For example, an 8-bit grayscale format fails the
            // first test and returns false.
            if ((colorFormat.BitsPerSample == 1)
                && (colorFormat.SamplesPerPixel == 1)
                && (colorFormat.Photometric == PixPhotometric.MINISBLACK))
            {
                return true;
            }

            return false;
        }

        internal sealed override ColorFormat
            GetPreferredColorFormat(ColorFormat colorFormat)
        {
            // Ignores the incoming format and always returns the one format CanProcessColorFormat
            // accepts, so a conversion to it makes that check pass.
            ColorFormat convertColorFormat = new ColorFormat(1, 1, PixPhotometric.MINISBLACK);
            return convertColorFormat;
        }

        #endregion

        internal override Type
            UsedImageType
        {
            get { return typeof(InliteImage); }
        }
    }
}
