using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ZaldeRix.Drivers
{
	/// <summary>
	/// The Size value fixes the native layout at 532 bytes, and the single int only stands in for
	/// it.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 532)]
	[UnsafeValueType]
	public struct PIXDRIVERINFO
	{
		private int data;
	}
}
