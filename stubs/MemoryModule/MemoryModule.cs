// Stand-in: the in-memory library loader (maps a library image from a byte array without a file)
// is outside code that is not part of this project. This stand-in loads nothing: LoadLibrary
// returns IntPtr.Zero, so the MemoryLoader method fails with the loader's own
// WorkerLoaderException; LoadLibrary and SSMLoader are the loading methods that work.
using System;

namespace Drarivan.Loader.Net
{
/// <summary>
/// Loads a library image held in memory and finds its exports.
/// </summary>
internal class MemoryModule
{
	private MemoryModule()
	{
	}

	/// <summary>
	/// Returns the handle of the loaded image, or IntPtr.Zero when it could not be loaded.
	/// </summary>
	internal static IntPtr LoadLibrary(byte[] abImage)
	{
		return IntPtr.Zero;
	}

	internal static IntPtr GetProcAddress(IntPtr hModule, string strProcName)
	{
		return IntPtr.Zero;
	}

	/// <summary>
	/// Returns true while the image is still loaded after this release.
	/// </summary>
	internal static bool FreeLibrary(IntPtr hModule)
	{
		return false;
	}
}
}
