using System.Resources;

namespace ZaldeRix.Dialogs
{
	/// <summary>
	/// The strings of the dialogs, read from Resources.resx.
	/// </summary>
	internal static class Resources
	{
		private static readonly ResourceManager m_ResourceManager = new ResourceManager( typeof( Resources ) );

		internal static string DemoCaption
		{
			get{ return m_ResourceManager.GetString( "DemoCaption" ); }
		}

		internal static string TWAINCaption
		{
			get{ return m_ResourceManager.GetString( "TWAINCaption" ); }
		}

		internal static string ISISCaption
		{
			get{ return m_ResourceManager.GetString( "ISISCaption" ); }
		}

		internal static string SColorFormat
		{
			get{ return m_ResourceManager.GetString( "SColorFormat" ); }
		}

		internal static string SCompression
		{
			get{ return m_ResourceManager.GetString( "SCompression" ); }
		}
	}
}
