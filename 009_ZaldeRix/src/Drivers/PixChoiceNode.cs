using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ZaldeRix.Drivers
{
	/// <summary>
	/// The native layout is 32 bytes, so Size must stay in step with it.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 32)]
	internal struct PixChoiceNode
	{
		private long data;
	}
}
