using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace ZaldeRix.Drivers
{
	/// <summary>
	/// Size keeps the native 48 bytes.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 48)]
	unsafe internal struct PixAreaPaintInfo
	{
		public long hWnd;
		public long hDC;
		public RECT clipRect;
		public RECT destRect;
	}
}
