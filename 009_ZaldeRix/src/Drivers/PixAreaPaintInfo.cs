using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace ZaldeRix.Drivers
{
	/// <summary>
	/// Size keeps the native 48 bytes that the one long stands in for.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 48)]
	unsafe internal struct PixAreaPaintInfo
	{
		private long data;
	}
}
