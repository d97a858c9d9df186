using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ZaldeRix.Drivers
{
	/// <summary>
	/// The Size value fixes the native layout at 532 bytes: the driver file's path, one model name
	/// and the driver's name, each a zero-terminated ANSI string.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 532)]
	[UnsafeValueType]
	public unsafe struct PIXDRIVERINFO
	{
		public fixed sbyte path[260];
		public fixed sbyte model[256];
		public fixed sbyte driver[16];
	}
}
