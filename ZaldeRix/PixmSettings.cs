/*
 * Wraps a native pixmdlz settings object, held as a 64-bit handle, and exposes its
 * image-processing options as typed properties. Most getters read a tag through GetValue and
 * convert it, and every setter converts the value back and writes it with PixmSettingsSet. No
 * option value is cached in managed fields. Copy transfers all options from another instance
 * through these accessors, and Dispose or the finalizer frees the handle via DestroySettings.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

using ZaldeRix.Drivers;
using ZaldeRix.PixCore;

namespace ZaldeRix
{
	public partial class PixmSettings : IDisposable
	{
		[System.Security.SuppressUnmanagedCodeSecurity]
		internal class PixmDln
		{
			[DllImport("pixmdlz.dll")]
			public extern static unsafe int PixmSettingsNew(long* settings, int count);

			[DllImport("pixmdlz.dll")]
			public extern static int PixmSettingsFree(long settings);

			[DllImport("pixmdlz.dll")]
			public extern static int PixmSettingsSet(long settings, int tag, int index, int count, int value);

			[DllImport("pixmdlz.dll")]
			public extern static unsafe int PixmSettingsGet(long settings, int tag, int index, int* value);

			public enum TagId
			{
				TAG_OFFSET_X = 286,
				TAG_OFFSET_Y = 287,
				TAG_SCALE_X = 4096,
				TAG_SCALE_Y = 4097,
				TAG_SCALING_EX = 4100,
				TAG_ORIENTATION = 274,

				TAG_INVERT = 1507,
				TAG_DITHER = 1280,
				TAG_REDCONTRAST = 1488,
				TAG_GREENCONTRAST = 1489,
				TAG_BLUECONTRAST = 1490,
				TAG_REDBRIGHTNESS = 1491,
				TAG_GREENBRIGHTNESS = 1492,
				TAG_BLUEBRIGHTNESS = 1493,
				TAG_BRIGHTNESS = 1282,
				TAG_CONTRAST = 1281,
                TAG_OVERSCAN = 4099,
                TAG_OVERSCAN_COLOR = 4148,
				TAG_PIXM_THRESHOLDTYPE = 0x3200,
				TAG_PIXM_THRESHOLDMODE = 0x3201
			}

			/// <summary>
			/// Flag values that the Smoothing setter combines with bitwise OR.
			/// </summary>
			public enum Scaling
			{
				TAG_SCALING_BINARY = 1,
				TAG_SCALING_BINARY_TO_GRAY4 = 4,
				TAG_SCALING_COLOR_AVE = 0x10,
				TAG_SCALING_GRAY4_AVE = 0x20,
				TAG_SCALING_GRAY8_AVE = 0x40,
				TAG_SCALING_PALETTE4_AVE = 0x80,
				TAG_SCALING_PALETTE8_AVE = 0x100,
			}

			public enum Overscan 
			{
				TAG_OVERSCAN_BLACK = 0,
				TAG_OVERSCAN_WHITE = 1
			}
		}



		private long m_Settings;

		private void PreFinalize()
		{
			DestroySettings();
		}

		private void DestroySettings()
		{
			long settings = m_Settings;
			// Zeroing the handle after freeing it makes repeated calls do nothing, whether they
			// come from Dispose followed by the finalizer or from a second Dispose.
			if (settings != 0)
			{
				PixmDln.PixmSettingsFree(settings);
				m_Settings = 0;
			}
		}

		/// <summary>
		/// Rejects only the case where all three channels are zero. Any other combination, such as
		/// (0, 0, 5), is written one channel at a time under the red, green and blue contrast tags.
		/// </summary>
		public void SetContrast(byte r, byte g, byte b)
		{
			if ((r == 0) && (g == 0) && (b == 0))
			{
				throw new ArgumentException("r, g, b");
			}
			RetVal retVal;
			retVal = new RetVal(PixmDln.PixmSettingsSet(m_Settings, (int)PixmDln.TagId.TAG_REDCONTRAST, 0, 0, r));
			retVal = new RetVal(PixmDln.PixmSettingsSet(m_Settings, (int)PixmDln.TagId.TAG_GREENCONTRAST, 0, 0, g));
			retVal = new RetVal(PixmDln.PixmSettingsSet(m_Settings, (int)PixmDln.TagId.TAG_BLUECONTRAST, 0, 0, b));
		}

		/// <summary>
		/// Same rule as SetContrast: all three zero throws ArgumentException, and anything else is
		/// written per channel under the brightness tags.
		/// </summary>
		public void SetBrightness(byte r, byte g, byte b)
		{
			if ((r == 0) && (g == 0) && (b == 0))
			{
				throw new ArgumentException("r, g, b");
			}
			RetVal retVal;
			retVal = new RetVal(PixmDln.PixmSettingsSet(m_Settings, (int)PixmDln.TagId.TAG_REDBRIGHTNESS, 0, 0, r));
			retVal = new RetVal(PixmDln.PixmSettingsSet(m_Settings, (int)PixmDln.TagId.TAG_GREENBRIGHTNESS, 0, 0, g));
			retVal = new RetVal(PixmDln.PixmSettingsSet(m_Settings, (int)PixmDln.TagId.TAG_BLUEBRIGHTNESS, 0, 0, b));
		}

        public Rational XScale
        {
            get { return Rational.PackIntToRational(GetValue(PixmDln.TagId.TAG_SCALE_X)); }
            set 
            {
                // A zero denominator is rejected before the value is packed into one int by
                // Rational.RationalToPackInt.
                if (value.Denominator == 0)
                    throw new ArgumentException("value");

                RetVal retVal;
                int packInt = Rational.RationalToPackInt(value);
                retVal = new RetVal(PixmDln.PixmSettingsSet(m_Settings, (int)PixmDln.TagId.TAG_SCALE_X, 0, 0, packInt));
            }
        }

        public Rational YScale
        {
            get { return Rational.PackIntToRational(GetValue(PixmDln.TagId.TAG_SCALE_Y)); }
            set 
            {
                if (value.Denominator == 0)
                    throw new ArgumentException("value");

                RetVal retVal;
                int packInt = Rational.RationalToPackInt(value);
                retVal = new RetVal(PixmDln.PixmSettingsSet(m_Settings, (int)PixmDln.TagId.TAG_SCALE_Y, 0, 0, packInt));
            }
        }

        public bool Smoothing
        {
            get { return GetValue(PixmDln.TagId.TAG_SCALING_EX) != 0; }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                // Off writes 0. On writes every averaging flag plus BINARY_TO_GRAY4 but not
                // TAG_SCALING_BINARY, that is 4 | 0x10 | 0x20 | 0x40 | 0x80 | 0x100 = 0x1F4 (500).
                // The getter treats any nonzero value as on, so a native value of 1 also reads as
                // true.
                int val = 0;
                if (value)
                {
                    val = (int)(PixmDln.Scaling.TAG_SCALING_BINARY_TO_GRAY4
                        | PixmDln.Scaling.TAG_SCALING_COLOR_AVE
                        | PixmDln.Scaling.TAG_SCALING_GRAY4_AVE
                        | PixmDln.Scaling.TAG_SCALING_GRAY8_AVE
                        | PixmDln.Scaling.TAG_SCALING_PALETTE4_AVE
                        | PixmDln.Scaling.TAG_SCALING_PALETTE8_AVE);
                }
                RetVal retVal;
                retVal = new RetVal(PixmDln.PixmSettingsSet(
                    m_Settings, (int)PixmDln.TagId.TAG_SCALING_EX, 0, 0, val));
            }
        }

        public bool Invert
        {
            get { return GetValue(PixmDln.TagId.TAG_INVERT) != 0; }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                bool test = true;
                int val = (value == test) ? 1 : 0;
                RetVal retVal;
                retVal = new RetVal(PixmDln.PixmSettingsSet(
                    m_Settings, (int)PixmDln.TagId.TAG_INVERT, 0, 0, val));
            }
        }

        public PixOrientation Orientation
        {
            get { return (PixOrientation)GetValue(PixmDln.TagId.TAG_ORIENTATION); }
            set 
            {
                RetVal retVal;
                retVal = new RetVal(PixmDln.PixmSettingsSet(
                    m_Settings, (int)PixmDln.TagId.TAG_ORIENTATION, 0, 0, (int)value));
            }
        }

		public System.Drawing.Color Overscan
		{
            get { return GetOverscan(); }
            set 
            {
                // Color.Equals also compares whether a color is a named color. A white or black
                // built with Color.FromArgb therefore fails these tests and goes through the
                // custom-color branch instead.
                Color c = Color.White;
                if (value.Equals(c))
                {
                    // White and black use the TAG_OVERSCAN tag with count 1 and the enum value,
                    // not the color tag.
                    RetVal retVal = new RetVal(PixmDln.PixmSettingsSet(
                        m_Settings, (int)PixmDln.TagId.TAG_OVERSCAN, 0, 1, 
                        (int)PixmDln.Overscan.TAG_OVERSCAN_WHITE));
                }
                else
                {
                    Color bc = System.Drawing.Color.Black;
                    if (value.Equals(bc))
                    {
                        RetVal retVal = new RetVal(PixmDln.PixmSettingsSet(
                            m_Settings, (int)PixmDln.TagId.TAG_OVERSCAN, 0, 1, 
                            (int)PixmDln.Overscan.TAG_OVERSCAN_BLACK));
                    }
                    else
                    { 
                        // Packs the color as 0x00BBGGRR, with red in the low byte and alpha
                        // dropped; for R=0x12, G=0x34, B=0x56 the result is 0x563412.
                        int rgbInt = value.B;
                        rgbInt <<= 8;
                        rgbInt |= value.G;
                        rgbInt <<= 8;
                        rgbInt |= value.R;
                        RetVal retVal = new RetVal(PixmDln.PixmSettingsSet(
                            m_Settings, (int)PixmDln.TagId.TAG_OVERSCAN_COLOR, 0, 1, rgbInt));
                    }
                }
            }
		}

		public bool Dither 
		{
            get { return GetValue(PixmDln.TagId.TAG_DITHER) != 0; }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                bool test = true;
                int val = (value == test) ? 1 : 0;
                RetVal retVal;
                retVal = new RetVal(PixmDln.PixmSettingsSet(
                    m_Settings, (int)PixmDln.TagId.TAG_DITHER, 0, 0, val));
            }
		}

        public int ThresholdMode 
        {
            // The native tag is one higher than the public value: a stored 1 reads as 0, and
            // setting 0 writes 1.
            get { return GetValue(PixmDln.TagId.TAG_PIXM_THRESHOLDMODE) - 1; }
            set 
            {
                RetVal retVal;
                retVal = new RetVal(PixmDln.PixmSettingsSet(
                    m_Settings, (int)PixmDln.TagId.TAG_PIXM_THRESHOLDMODE, 0, 0, value + 1));
            }
        }
        public int ThresholdType 
        {
            get { return GetValue(PixmDln.TagId.TAG_PIXM_THRESHOLDTYPE); }
            set 
            {
                RetVal retVal;
                retVal = new RetVal(PixmDln.PixmSettingsSet(
                    m_Settings, (int)PixmDln.TagId.TAG_PIXM_THRESHOLDTYPE, 0, 0, value));
            }
        }

        /// <summary>
        /// Offsets are passed to and from the native side unchanged.
        /// </summary>
        public int XOffset
        {
            get { return GetValue(PixmDln.TagId.TAG_OFFSET_X); }
            set 
            {
                RetVal retVal;
                retVal = new RetVal(PixmDln.PixmSettingsSet(
                    m_Settings, (int)PixmDln.TagId.TAG_OFFSET_X, 0, 0, value));
            }
        }

        public int YOffset
        {
            get { return GetValue(PixmDln.TagId.TAG_OFFSET_Y); }
            set 
            {
                RetVal retVal;
                retVal = new RetVal(PixmDln.PixmSettingsSet(
                    m_Settings, (int)PixmDln.TagId.TAG_OFFSET_Y, 0, 0, value));
            }
        }

		/// <summary>
		/// Each property read here calls into the native library, so the text reflects the live
		/// native values.
		/// </summary>
		public override String ToString()
		{
            String result = String.Format(
                "PixmSettings(Orientation={0}; ThresholdMode={1}; ThresholdType={2}; Scaling=({3};{4};Smoothing={5}))",
                Orientation.ToString(),
                ThresholdMode.ToString(),
                ThresholdType.ToString(),
                XScale.ToString(),
                YScale.ToString(),
                Smoothing);
			return result;
		}

        /// <summary>
        /// Copies from settings into this instance through its accessors. Brightness and contrast
        /// go through SetBrightness and SetContrast, so Copy throws ArgumentException if the source
        /// reports all three channels of either as zero. Any values copied before that point stay
        /// changed.
        /// </summary>
        public void Copy(PixmSettings settings)
        {
            byte rb, gb, bb;
            byte rc, gc, bc;
            settings.GetBrightness(out rb, out gb, out bb);
            this.SetBrightness(rb, gb, bb);
            settings.GetContrast(out rc, out gc, out bc);
            this.SetContrast(rc, gc, bc);
            this.Dither = settings.Dither;
            this.Invert = settings.Invert;

            // Orientation is written with a direct PixmSettingsSet call instead of the property
            // setter; both send the same tag and int value.
            PixOrientation orientation = settings.Orientation;
            RetVal retVal;
            retVal = new RetVal(PixmDln.PixmSettingsSet(
                m_Settings, (int)PixmDln.TagId.TAG_ORIENTATION, 0, 0, (int)orientation));

            Rational xRational = settings.XScale;
            Rational yRational = settings.YScale;

            this.XScale = xRational;
            this.YScale = yRational;

            this.Smoothing = settings.Smoothing;
            this.ThresholdMode = settings.ThresholdMode;
            this.ThresholdType = settings.ThresholdType;
            // Overscan goes through the property setter, so the white, black or packed-color rule
            // also applies to the copied color.
            Color color = settings.Overscan;
            this.Overscan = color;

            this.XOffset = settings.XOffset;
            this.YOffset = settings.YOffset;
        }

		/// <summary>
		/// Exposes the raw native handle for internal native calls; it is 0 once the settings have
		/// been destroyed.
		/// </summary>
		internal Int64 SettingsHandle
		{
			get
			{
				return m_Settings;
			}
		}

		/// <summary>
		/// Both branches end in DestroySettings, disposal through PreFinalize and finalization
		/// directly, so the handle is freed the same way in either case.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				PreFinalize();
			}
			else
			{
				DestroySettings();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~PixmSettings()
		{
			Dispose(false);
		}
	}
}
