/*
 * Holds an x then a y coordinate as two ints in 8 native bytes.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace ZaldeRix.Drivers
{

	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	unsafe internal struct POINT
	{
		public int x;
		public int y;
	}
}
