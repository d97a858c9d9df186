using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace ZaldeRix.Drivers
{

	/// <summary>
	/// Size fixes the native 116-byte layout, far larger than the one declared int.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 116)]
	[UnsafeValueType]
	unsafe internal struct TAGLIST
	{
		private int data;
	}
}
