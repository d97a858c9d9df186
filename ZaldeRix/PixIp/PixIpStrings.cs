using System.Globalization;
using System.Resources;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// Reads the localized texts of PixIp (PixIpStrings.resx) by name.
	/// </summary>
	internal sealed class PixIpStrings
	{
		private static readonly ResourceManager ms_ResourceManager =
			new ResourceManager("ZaldeRix.PixIp.PixIpStrings", typeof(PixIpStrings).Assembly);

		private PixIpStrings()
		{
		}

		/// <summary>
		/// Gets the text of the given name in the current UI culture.
		/// </summary>
		public static string String(string name)
		{
			return ms_ResourceManager.GetString(name, CultureInfo.CurrentUICulture);
		}
	}
}
