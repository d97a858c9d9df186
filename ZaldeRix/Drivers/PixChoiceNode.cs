using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ZaldeRix.Drivers
{
	/// <summary>
	/// The native layout is 32 bytes, so Size must stay in step with it. A list or range node holds
	/// count values of the native tag type for the tag (a range: first, last, step); a branch node
	/// holds the one value its condition tag must have and count child nodes.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 32)]
	internal unsafe struct PixChoiceNode
	{
		public int flags;
		public int tag;
		public int type;
		public int count;
		public void* values;
		public PixChoiceNode* children;
	}
}
