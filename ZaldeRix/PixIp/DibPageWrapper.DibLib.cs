using System;
using System.Runtime.InteropServices;

namespace ZaldeRix.PixIp
{
	internal partial class DibPageWrapper
	{
		/// <summary>
		/// Reads the BITMAPINFOHEADER at the start of a packed DIB held in global memory.
		/// </summary>
		internal partial class DibLib
		{
			// GMEM_MOVEABLE, as the clipboard drivers allocate DIBs.
			private const int GMEM_MOVEABLE = 0x0002;

			/// <summary>
			/// Returns a new global memory block holding a copy of the DIB.
			/// </summary>
			public static unsafe long CloneDibImage(long pageHandle)
			{
				IntPtr source = (IntPtr)pageHandle;
				UIntPtr size = PixIpLib.GlobalSize(source);
				IntPtr clone = PixIpLib.GlobalAlloc(GMEM_MOVEABLE, size);
				if (clone == IntPtr.Zero)
					throw new OutOfMemoryException();

				IntPtr from = PixIpLib.GlobalLock(source);
				IntPtr to = PixIpLib.GlobalLock(clone);
				Buffer.MemoryCopy((void*)from, (void*)to, (long)size, (long)size);
				PixIpLib.GlobalUnlock(clone);
				PixIpLib.GlobalUnlock(source);
				return (long)clone;
			}

			public static int GetImageWidth(long pageHandle)
			{
				return ReadHeader(pageHandle, 4);
			}

			/// <summary>
			/// The height is stored negative for top-down DIBs.
			/// </summary>
			public static int GetImageHeight(long pageHandle)
			{
				return Math.Abs(ReadHeader(pageHandle, 8));
			}

			/// <summary>
			/// 24- and 32-bit DIBs have three samples of 8 bits; the others one sample.
			/// </summary>
			public static int GetImageBitsPerSample(long pageHandle)
			{
				int bitCount = GetBitCount(pageHandle);
				return bitCount >= 24 ? 8 : bitCount;
			}

			public static int GetImageSamplesPerPixel(long pageHandle)
			{
				return GetBitCount(pageHandle) >= 24 ? 3 : 1;
			}

			public static int GetImageHorzDpi(long pageHandle)
			{
				return PelsPerMeterToDpi(ReadHeader(pageHandle, 24));
			}

			public static int GetImageVertDpi(long pageHandle)
			{
				return PelsPerMeterToDpi(ReadHeader(pageHandle, 28));
			}

			private static int GetBitCount(long pageHandle)
			{
				// biPlanes (16 bits) and biBitCount (16 bits) share the int at offset 12.
				return ReadHeader(pageHandle, 12) >> 16;
			}

			private static int PelsPerMeterToDpi(int pelsPerMeter)
			{
				return (int)Math.Round(pelsPerMeter * 0.0254);
			}

			private static int ReadHeader(long pageHandle, int offset)
			{
				IntPtr header = PixIpLib.GlobalLock((IntPtr)pageHandle);
				try
				{
					return Marshal.ReadInt32(header, offset);
				}
				finally
				{
					PixIpLib.GlobalUnlock((IntPtr)pageHandle);
				}
			}
		}
	}
}
