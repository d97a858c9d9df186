/*
 * Declares setup by format, area and resolutions, buffer sizing and pointer, line width, saving
 * byte counts, and End with a palette.
 */
using System;
using ZaldeRix.Drivers;
using ZaldeRix.PixCore;

namespace ZaldeRix
{
	internal interface IProcessor
	{
		void Configure(ColorFormat colorFormat, RECT rect, Rational xResolution, Rational yResolution);
		void SetAllocatedBufferSize(int bufferSize);
		IntPtr GetPointerAtBuffer();
		int GetBytesPerLine();
		void Save(int bytesCount);
		void End(PixmPalette palette);
	}
}
