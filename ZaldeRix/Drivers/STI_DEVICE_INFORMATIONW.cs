/*
 * Opaque 312-byte native block; Size reserves the space beyond its one declared long field.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ZaldeRix.Drivers
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 312)]
	[UnsafeValueType]
	internal struct STI_DEVICE_INFORMATIONW
	{
		private long data;
	}
}
