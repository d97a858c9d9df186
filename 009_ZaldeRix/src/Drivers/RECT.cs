namespace ZaldeRix.Drivers
{
	using System.Runtime.InteropServices;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// Size keeps the native 16 bytes while only a single int is declared.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 16)]
	internal struct RECT
	{
		private int data;
	}
}
