using System.Drawing;

using ZaldeRix.Drivers;

namespace ZaldeRix
{
	public partial class PixmSettings
	{
		/// <summary>
		/// Creates one native settings object; it starts with the library's defaults (scale 1/1,
		/// Portrait, no threshold, neutral brightness and contrast).
		/// </summary>
		public unsafe PixmSettings()
		{
			PixmPageWrapper.PixmDln.Init();
			long settings;
			new RetVal(PixmDln.PixmSettingsNew(&settings, 1));
			m_Settings = settings;
		}

		public void GetBrightness(out byte r, out byte g, out byte b)
		{
			r = (byte)GetValue(PixmDln.TagId.TAG_REDBRIGHTNESS);
			g = (byte)GetValue(PixmDln.TagId.TAG_GREENBRIGHTNESS);
			b = (byte)GetValue(PixmDln.TagId.TAG_BLUEBRIGHTNESS);
		}

		public void GetContrast(out byte r, out byte g, out byte b)
		{
			r = (byte)GetValue(PixmDln.TagId.TAG_REDCONTRAST);
			g = (byte)GetValue(PixmDln.TagId.TAG_GREENCONTRAST);
			b = (byte)GetValue(PixmDln.TagId.TAG_BLUECONTRAST);
		}

		private unsafe int GetValue(PixmDln.TagId tag)
		{
			int value;
			new RetVal(PixmDln.PixmSettingsGet(m_Settings, (int)tag, 0, &value));
			return value;
		}

		/// <summary>
		/// The overscan mode gives white or black; any other mode means the colour tag holds the
		/// colour, packed as 0x00BBGGRR.
		/// </summary>
		private Color GetOverscan()
		{
			int mode = GetValue(PixmDln.TagId.TAG_OVERSCAN);
			if (mode == (int)PixmDln.Overscan.TAG_OVERSCAN_WHITE)
			{
				return Color.White;
			}
			if (mode == (int)PixmDln.Overscan.TAG_OVERSCAN_BLACK)
			{
				return Color.Black;
			}
			int rgb = GetValue(PixmDln.TagId.TAG_OVERSCAN_COLOR);
			return Color.FromArgb(rgb & 0xFF, (rgb >> 8) & 0xFF, (rgb >> 16) & 0xFF);
		}
	}
}
