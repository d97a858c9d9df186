using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace ZaldeRix.Drivers
{

	/// <summary>
	/// Size fixes the native 116-byte layout: a count and up to 14 tag ids with their values.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 116)]
	[UnsafeValueType]
	unsafe internal struct TAGLIST
	{
		public int count;
		public fixed int ids[14];
		public fixed int values[14];
	}
}
