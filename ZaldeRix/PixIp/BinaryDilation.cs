/*
 * Applies binary dilation to one-bit, min-is-black images through a native morphology call. The
 * direction flags and the amount are read and written under the base class lock. Run wraps
 * InliteFilterRun in an InliteFilter, and that object calls InliteFilterRun with a page handle.
 * InliteFilterRun passes the settings to PixIpLib.IRI_ImageMorphology and turns a negative status
 * into a PixFilterException. Clone copies the settings through the copy constructor while the lock
 * is held.
 */
using System;
using System.Runtime.InteropServices;

namespace ZaldeRix.PixIp
{
    [PixIpFilter("BinaryDilation", PixIpPermissions.Flags.Standard), Serializable]
    public sealed class BinaryDilation : PixIpFilter
    {
        #region DilateDirection enum

        /// <summary>
        /// Members are bit values that combine with the | operator, and the combined value goes to
        /// the native call unchanged. For example, Horizontal | Vertical is 3, and Horizontal |
        /// Diagonal is 5.
        /// </summary>
        [Flags]
        public
            enum DilateDirection
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Diagonal = 4,
        } ;

        #endregion

        #region Fields

        private DilateDirection m_Direction;
        private int m_Amount;

        #endregion

        #region Constructors

        internal
            BinaryDilation(BinaryDilation other)
            : base(other)
        {
            m_Direction = other.m_Direction;
            m_Amount = other.m_Amount;

            PixIpPermissions.Check(PixIpPermissions.Flags.Standard);
        }

        public
            BinaryDilation()
        {
            // Unlike the copy constructor, this one checks permission before any field is set. The
            // defaults are horizontal plus vertical with an amount of 1.
            PixIpPermissions.Check(PixIpPermissions.Flags.Standard);

            m_Direction = DilateDirection.Horizontal | DilateDirection.Vertical;
            m_Amount = 1;
        }

        #endregion

        #region Properties

        public DilateDirection
            Direction
        {
            get
            {
                Lock();
                try
                {
                    return m_Direction;
                }
                finally       { Unlock(); }
            }

            set
            {
                Lock();
                try
                {
                    m_Direction = value;
                }
                finally       { Unlock(); }
            }
        }

        public int
            Amount
        {
            get
            {
                Lock();
                try
                {
                    return m_Amount;
                }
                finally       { Unlock(); }
            }

            set
            {
                Lock();
                try
                {
                    // Zero is accepted. A negative value throws before the assignment, so the
                    // previous amount stays in place.
                    if (value < 0)
                    {
                        throw new ArgumentOutOfRangeException();
                    }

                    m_Amount = value;
                }
                finally       { Unlock(); }
            }
        }

        #endregion

        #region Methods

        internal sealed override InliteImage
            Run(
                InliteImage inliteImage,
                PixIpResult filterResult,
                [MarshalAs(UnmanagedType.U1)] bool allowModify)
        {
            // The InliteFilter receives this filter and InliteFilterRun as its callback, so the
            // actual work runs inside InliteFilterRun.
            InliteFilter inliteFilter = new InliteFilter(this, InliteFilterRun);

            InliteImage outputImage =
                inliteFilter.Run(
                    inliteImage,
                    filterResult,
                    allowModify);

            return outputImage;
        }

        public sealed override PixIpFilter
            Clone()
        {
            Lock();
            try
            {
                return new BinaryDilation(this);
            }
            finally       { Unlock(); }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal sealed override bool
            CanProcessColorFormat(ColorFormat colorFormat)
        {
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
            ColorFormat convertColorFormat = new ColorFormat(1, 1, PixPhotometric.MINISBLACK);
            return convertColorFormat;
        }

        internal override Type
            UsedImageType
        {
            get { return typeof(InliteImage); }
        }

        #endregion

        #region Utilities

        void
            InliteFilterRun(
                InliteImage sourceImage,
                int pageHandle,
                PixIpResult filterResult)
        {
            // Amount and Direction are read through their locking getters. The flags are cast to
            // int, so the default settings pass 3.
            int status =
                PixIpLib.IRI_ImageMorphology(
                    pageHandle,
                    1,
                    Amount,
                    (int)Direction);
            // Only a negative status counts as failure, while zero and positive values return
            // normally. The exception carries the filter's Name.
            if (status < 0)
            {
                throw new PixFilterException(Name);
            }
            // Keeps this filter reachable until after the native call has returned.
            GC.KeepAlive(this);
        }

        #endregion
    }
}
