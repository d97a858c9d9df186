using System.Runtime.InteropServices;

using System.Runtime.CompilerServices;

namespace ZaldeRix.Drivers
{
	/// <summary>
	/// Size fixes the native 52-byte layout; only the leading fields that are read are declared.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 52)]
	unsafe internal struct VS_FIXEDFILEINFO
	{
		public int dwSignature;
		public int dwStrucVersion;
		public int dwFileVersionMS;
		public int dwFileVersionLS;
	}
}
