/*
 * Stores crop settings for one-bit, min-is-black images and works out where a fixed-size page
 * meets the image. Every property accessor wraps its field in the filter's Lock and Unlock, with
 * Unlock in finally, and the enum setters reject values outside their named members before
 * storing. Clone holds the lock while the copy constructor reads the fields directly. GetFixedRect
 * reads FixedWidth, FixedHeight and both alignments through those accessors and converts the size
 * to pixels with the image's resolution. For each axis it returns either the inclusive span of
 * pixels to keep or the offset at which the whole image sits inside a larger target.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixIp
{
    /// <summary>
    /// Crop settings for one-bit, min-is-black images. Mode chooses automatic, fixed or detect-only
    /// cropping, and the alignments and fixed size feed GetFixedRect.
    /// </summary>
    [PixIpFilter("BinaryCrop", PixIpPermissions.Flags.Standard), Serializable]
    [Obsolete("This filter is no longer supported. Use Crop filter (color version) instead.")]
    public sealed class BinaryCrop : PixIpFilter
    {
        #region BinaryCropMode enum

        /// <summary>
        /// Only these three members pass the Mode setter, and the constructor starts in Auto.
        /// </summary>
        public
            enum BinaryCropMode
        {
            Auto,
            Fixed,
            DetectOnly,
        } ;

        #endregion

        #region BinaryCropVertAlignment enum

        /// <summary>
        /// GetFixedRect switches on this for rows. Top keeps the first rows or places the image at
        /// offset 0, Bottom keeps the last rows or sets the image flush with the target's bottom,
        /// and Center splits the difference.
        /// </summary>
        public
            enum BinaryCropVertAlignment
        {
            Center,
            Top,
            Bottom,
        } ;

        #endregion

        #region BinaryCropHorzAlignment enum

        /// <summary>
        /// Read by GetFixedRect for columns. Left keeps columns from 0, Right keeps the last ones
        /// or sets originX to the full difference, and Center halves it.
        /// </summary>
        public
            enum BinaryCropHorzAlignment
        {
            Center,
            Left,
            Right,
        } ;

        #endregion

        #region Fields

        private BinaryCropMode m_Mode;
        private BinaryCropVertAlignment m_VertAlignment;
        private BinaryCropHorzAlignment m_HorzAlignment;
        private PixIpDistance m_Top;
        private PixIpDistance m_Bottom;
        private PixIpDistance m_Left;
        private PixIpDistance m_Right;
        private bool m_ForceSymmetry;
        /// <summary>
        /// Converted to pixels inside GetFixedRect. Both default to zero inches, and their setters
        /// accept any value.
        /// </summary>
        private PixIpDistance m_FixedWidth;
        private PixIpDistance m_FixedHeight;

        #endregion

        #region Constructor

        /// <summary>
        /// Called from Clone while the source's lock is held, so the fields are copied directly.
        /// </summary>
        internal BinaryCrop(BinaryCrop other)
            : base(other)
        {
            // Enum and distance values are assigned as they stand. No setter validation runs here,
            // so the copy keeps whatever the source held.
            m_Mode = other.m_Mode;
            m_VertAlignment = other.m_VertAlignment;
            m_HorzAlignment = other.m_HorzAlignment;

            m_Top = other.m_Top;
            m_Bottom = other.m_Bottom;
            m_Left = other.m_Left;
            m_Right = other.m_Right;

            m_ForceSymmetry = other.m_ForceSymmetry;
            m_FixedWidth = other.m_FixedWidth;
            m_FixedHeight = other.m_FixedHeight;

            // The permission check comes after the copy. If it throws, Clone's finally block still
            // releases the source's lock.
            PixIpPermissions.Check(PixIpPermissions.Flags.Standard);
        }

        public
            BinaryCrop()
        {
            // Defaults are Auto mode, centered on both axes, all margins and fixed sizes at zero
            // inches, and symmetry off.
            m_Mode = ZaldeRix.PixIp.BinaryCrop.BinaryCropMode.Auto;
            m_VertAlignment = ZaldeRix.PixIp.BinaryCrop.BinaryCropVertAlignment.Center;
            m_HorzAlignment = ZaldeRix.PixIp.BinaryCrop.BinaryCropHorzAlignment.Center;

            m_Top = new PixIpDistance(0, PixIpDistanceUnit.Inches);
            m_Bottom = new PixIpDistance(0, PixIpDistanceUnit.Inches);
            m_Left = new PixIpDistance(0, PixIpDistanceUnit.Inches);
            m_Right = new PixIpDistance(0, PixIpDistanceUnit.Inches);

            m_ForceSymmetry = false;
            m_FixedWidth = new PixIpDistance(0, PixIpDistanceUnit.Inches);
            m_FixedHeight = new PixIpDistance(0, PixIpDistanceUnit.Inches);

            PixIpPermissions.Check(PixIpPermissions.Flags.Standard);
        }

        #endregion

        #region Properties

        public BinaryCropMode
            Mode
        {
            get
            {
                Lock();
                try
                {
                    return m_Mode;
                }
                finally       { Unlock(); }
            }

            set
            {
                // If the switch below throws, the field keeps its old value and finally still
                // calls Unlock.
                Lock();
                try
                {
                    // An enum accepts any integer cast to it, so values outside the three named
                    // members are rejected here.
                    switch (value)
                    {
                    case BinaryCropMode.Auto:
                    case BinaryCropMode.Fixed:
                    case BinaryCropMode.DetectOnly:
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                    }
                    m_Mode = value;
                }
                finally       { Unlock(); }
            }
        }

        public BinaryCropVertAlignment
            VertAlignment
        {
            get
            {
                Lock();
                try
                {
                    return m_VertAlignment;
                }
                finally       { Unlock(); }
            }
            set
            {
                Lock();
                try
                {
                    // Same check as Mode. A cast such as (BinaryCropVertAlignment)3 throws before
                    // the field changes.
                    switch (value)
                    {
                    case BinaryCropVertAlignment.Center:
                    case BinaryCropVertAlignment.Top:
                    case BinaryCropVertAlignment.Bottom:
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                    }
                    m_VertAlignment = value;
                }
                finally       { Unlock(); }
            }
        }

        public BinaryCropHorzAlignment
            HorzAlignment
        {
            get
            {
                Lock();
                try
                {
                    return m_HorzAlignment;
                }
                finally       { Unlock(); }
            }
            set
            {
                Lock();
                try
                {
                    // Values 0 to 2 pass. Anything else, for example -1, throws and leaves the
                    // stored alignment as it was.
                    switch (value)
                    {
                    case BinaryCropHorzAlignment.Center:
                    case BinaryCropHorzAlignment.Left:
                    case BinaryCropHorzAlignment.Right:
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                    }
                    m_HorzAlignment = value;
                }
                finally       { Unlock(); }
            }
        }

        public PixIpDistance
            Top
        {
            get
            {
                Lock(); try { return m_Top; } finally { Unlock(); }
            }
            // The margin setters take any value, negatives included. Only the alignment and mode
            // setters validate their input.
            set
            {
                Lock();
                try     { m_Top = value; }
                finally { Unlock();      }
            }
        }

        public PixIpDistance
            Bottom
        {
            get
            {
                Lock(); try { return m_Bottom; } finally { Unlock(); }
            }
            set
            {
                Lock();
                try     { m_Bottom = value; }
                finally { Unlock();         }
            }
        }

        public PixIpDistance
            Left
        {
            get
            {
                Lock(); try { return m_Left; } finally { Unlock(); }
            }
            set
            {
                Lock();
                try     { m_Left = value; }
                finally { Unlock();       }
            }
        }

        public PixIpDistance
            Right
        {
            get
            {
                Lock(); try { return m_Right; } finally { Unlock(); }
            }
            set
            {
                Lock();
                try     { m_Right = value; }
                finally { Unlock();        }
            }
        }

        public bool
            ForceSymmetry
        {
            // The U1 attributes marshal the bool as a single byte.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                Lock();
                try
                {
                    return m_ForceSymmetry;
                }
                finally       { Unlock(); }
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                Lock();
                try
                {
                    m_ForceSymmetry = value;
                }
                finally       { Unlock(); }
            }
        }

        public PixIpDistance
            FixedWidth
        {
            get
            {
                Lock();
                try
                {
                    return m_FixedWidth;
                }
                finally       { Unlock(); }
            }
            set
            {
                Lock();
                // No range check here, unlike the alignments. GetFixedRect turns whatever is
                // stored into pixels.
                try     { m_FixedWidth = value; }
                finally { Unlock(); }
            }
        }

        public PixIpDistance
            FixedHeight
        {
            get
            {
                Lock(); try { return m_FixedHeight; } finally { Unlock(); }
            }
            set
            {
                Lock();
                try     { m_FixedHeight = value; }
                finally { Unlock(); }
            }
        }

        /// <summary>
        /// Only the setter is overridden, and any assignment throws NotSupportedException with the
        /// text looked up under FilterDoesnotSupportRegions.
        /// </summary>
        public override PixIpRegion
            Region
        {
            set
            {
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
            // The lock spans the whole copy, and Unlock runs in finally even if the copy
            // constructor's permission check throws.
            Lock();
            try
            {
                return new BinaryCrop(this);
            }
            finally       { Unlock(); }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal sealed override bool
            CanProcessColorFormat(ColorFormat colorFormat)
        {
            // All three tests must hold, so an 8-bit or RGB format returns false.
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
            // The argument is ignored. The result is the one format CanProcessColorFormat accepts,
            // so an image converted to it always passes that check.
            ColorFormat convertColorFormat = new ColorFormat(1, 1, PixPhotometric.MINISBLACK);
            return convertColorFormat;
        }

        #endregion

        internal override Type UsedImageType
        {
            // Names InliteImage as the image class this filter handles, which is also what
            // GetFixedRect takes as input.
            get { return typeof(InliteImage); }
        }

        /// <summary>
        /// Works out how a fixed-size page lines up with the image on each axis. If the target is
        /// smaller, fixedRect is the part of the image kept and the origin is 0. If it is larger or
        /// equal, fixedRect is the whole image and the origin is its offset inside the target.
        /// diffX and diffY return target minus image size.
        /// </summary>
        internal
            void
            GetFixedRect(
                InliteImage inliteImage,
                ref System.Drawing.Rectangle fixedRect,
                ref int originX,
                ref int originY,
                ref int diffX,
                ref int diffY)
        {
            // These are the inclusive pixel bounds of the kept area. Each valid alignment branch
            // below sets both bounds of its axis before fixedRect is filled.
            short startX = 0;
            short startY = 0;
            short endX = 0;
            short endY = 0;

            Rational xres = inliteImage.XResolution;
            // The fixed size is turned into pixels using each axis's own resolution, so non-square
            // pixels give different X and Y results.
            int fixedWidth = FixedWidth.ToPixels(xres);

            Rational yres = inliteImage.YResolution;
            int fixedHeight = FixedHeight.ToPixels(yres);

            // For example, an image 1000 wide and a FixedWidth of 800 pixels give a diffX of -200.
            // A diff of 0 falls to the else branch, where the origin is 0 for every alignment.
            diffX = fixedWidth - inliteImage.Width;
            diffY = fixedHeight - inliteImage.Height;

            // A negative diff means the target is narrower than the image, so columns are dropped.
            if (diffX < 0)
            {
                // The kept columns start at the target's left edge, so no offset is needed.
                originX = 0;

                switch (HorzAlignment)
                {
                case BinaryCropHorzAlignment.Center:
                    // Example: width 1000, target 800, diffX -200. Then startX is 100 and endX is
                    // 1000 + 100 - 200 - 1 = 899, which keeps 800 centered columns.
                    startX = (short)(diffX / -2);
                    // With an odd diffX of -201, startX is 100 by truncating division and endX is
                    // 1000 + 100 - 201 - 1 = 898. That keeps 799 columns, and the extra dropped
                    // column comes off the right.
                    endX = (short)(inliteImage.Width + startX + diffX - 1);
                    break;

                case BinaryCropHorzAlignment.Left:
                    startX = 0;
                    // Keeps columns 0 to fixedWidth - 1. A width of 1000 and a diffX of -200 give
                    // an endX of 799.
                    endX = (short)(inliteImage.Width + diffX - 1);
                    break;

                case BinaryCropHorzAlignment.Right:
                    // Right alignment drops the leftmost -diffX columns. Width 1000 and diffX -200
                    // keep columns 200 to 999.
                    startX = (short)(-diffX);
                    endX = (short)(inliteImage.Width - 1);
                    break;
                }
            }
            else
            {
                // The whole width is kept, and only originX depends on the alignment.
                startX = 0;
                endX = (short)(inliteImage.Width - 1);

                switch (HorzAlignment)
                {
                case BinaryCropHorzAlignment.Center:
                    // Example: width 800, target 1000, diffX 200. The image is placed at originX
                    // 100, and an odd diff puts the extra pixel on the right.
                    originX = diffX / 2;
                    break;

                case BinaryCropHorzAlignment.Left:
                    originX = 0;
                    break;

                case BinaryCropHorzAlignment.Right:
                    // The image sits flush with the target's right edge. A width of 800 in a
                    // target of 1000 gives an originX of 200.
                    originX = diffX;
                    break;
                }
            }

            // Vertical handling mirrors the horizontal case: Top matches Left and Bottom matches
            // Right.
            if (diffY < 0)
            {
                // When the target is shorter than the image, rows are cut and no vertical offset
                // applies.
                originY = 0;

                switch (VertAlignment)
                {
                case BinaryCropVertAlignment.Center:
                    // A height of 1200 and a diffY of -300 give a startY of 150 and an endY of
                    // 1200 + 150 - 300 - 1 = 1049, which keeps 900 centered rows.
                    startY = (short)(diffY / -2);
                    endY = (short)(inliteImage.Height + startY + diffY - 1);
                    break;

                case BinaryCropVertAlignment.Top:
                    startY = 0;
                    endY = (short)(inliteImage.Height + diffY - 1);
                    break;

                case BinaryCropVertAlignment.Bottom:
                    // Drops the top -diffY rows. A height of 1200 and a diffY of -300 keep rows
                    // 300 to 1199.
                    startY = (short)(-diffY);
                    endY = (short)(inliteImage.Height - 1);
                    break;
                }
            }
            else
            {
                startY = 0;
                endY = (short)(inliteImage.Height - 1);

                switch (VertAlignment)
                {
                case BinaryCropVertAlignment.Center:
                    // A height of 1000 in a target of 1101 gives a diffY of 101 and an originY of
                    // 50, leaving 51 spare rows below the image.
                    originY = diffY / 2;
                    break;

                case BinaryCropVertAlignment.Top:
                    originY = 0;
                    break;

                case BinaryCropVertAlignment.Bottom:
                    originY = diffY;
                    break;
                }
            }

            // The width is end - start + 1 because both ends are inclusive. Coordinates are kept
            // in short, so sizes above 32767 pixels wrap around.
            fixedRect.X = startX;
            fixedRect.Width = endX - startX + 1;
            fixedRect.Y = startY;
            // All four fields are overwritten, so the incoming rectangle does not matter. The
            // centered 1000-to-800 example yields an X of 100 and a Width of 899 - 100 + 1 = 800.
            fixedRect.Height = endY - startY + 1;
        }
    }
} // namespace ZaldeRix
