using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// Holds what a filter reports about an image, by name (for example "Blank" or
	/// "BarcodeList").
	/// </summary>
	public class PixIpResult : Dictionary<string, object>
	{
		/// <summary>
		/// Lists the entries, one "name: value" a line.
		/// </summary>
		public override string ToString()
		{
			StringBuilder text = new StringBuilder();
			foreach (KeyValuePair<string, object> entry in this)
			{
				text.AppendFormat(CultureInfo.CurrentCulture, "{0}: {1}\n", entry.Key, entry.Value);
			}
			return text.ToString();
		} // ToString
	}; // PixIpResult
} // namespace ZaldeRix.PixIp
