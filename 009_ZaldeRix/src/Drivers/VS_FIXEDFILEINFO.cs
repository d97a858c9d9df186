using System.Runtime.InteropServices;

using System.Runtime.CompilerServices;

namespace ZaldeRix.Drivers
{
	/// <summary>
	/// Size fixes the native 52-byte layout.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 52)]
	unsafe internal struct VS_FIXEDFILEINFO
	{
		private int data;
	}
}
