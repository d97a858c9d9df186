/*
 * A fraction stored as an int numerator over an int denominator, fixed at 8 native bytes.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace ZaldeRix.Drivers
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal unsafe struct RAT
	{
		public int numerator;
		public int denominator;
	}
}
