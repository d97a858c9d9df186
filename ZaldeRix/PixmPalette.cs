/*
 * Wraps a palette as an array of System.Drawing colors together with an integer handle into the
 * native pixmdlz library. The handle is exposed internally for native calls. Dispose and the
 * finalizer both route to code that releases the handle through PixmPaletteRelease whenever it is
 * nonzero. Explicit disposal also drops the color array, while finalization only releases the
 * handle.
 */
using System;
using System.Runtime.InteropServices;

using ZaldeRix.Drivers;

namespace ZaldeRix
{
    public partial class PixmPalette : IDisposable
    {
        private int m_Palette;
        private System.Drawing.Color[] m_Colors;

		internal int PaletteHandle
		{
			get 
			{
				return m_Palette;
			}
		}

		private void ReleasePaletteHandle()
		{
			int palette = m_Palette;
			// A handle of zero means no native palette is held, so nothing is released.
			if (palette != 0)
			{
				PixmDln.PixmPaletteRelease(palette);
			}
		}

        [System.Security.SuppressUnmanagedCodeSecurity]
        internal class PixmDln
        {
            [DllImport("pixmdlz.dll")]
            public extern static unsafe int PixmPaletteNew(Int64 hWnd, int* palette);

            [DllImport("pixmdlz.dll")]
            public extern static int PixmPaletteRelease(int palette);

            [DllImport("pixmdlz.dll")]
            public extern static unsafe int PixmPaletteGet(int palette, int tag, int* val);

            [DllImport("pixmdlz.dll")]
            public extern static unsafe int PixmPaletteGetColors(int palette, int start, int count, short* colors);

            [DllImport("pixmdlz.dll")]
            public extern static unsafe int PixmPaletteConvertFromTiff(int colorCount, short* lpuTiffColors, byte* lpbColors);

            [DllImport("pixmdlz.dll")]
            public extern static unsafe int PixmPaletteConvertToTiff(int colorCount, byte* lpuTiffColors, short* lpbColors);

            [DllImport("pixmdlz.dll")]
            public extern static unsafe int PixmPaletteSetColors(int palette, short count, short* colors);

            [DllImport("pixmdlz.dll")]
            public extern static int PixmPaletteDone(int palette);

            public enum TagId
            { 
                PIXM_COLOR_FILLPALETTE = 128,
                PIXMPALT_NUMCOLORS = 1824,
                TAG_COLORMAP = 320
            }
        }
        /// <summary>
        /// The array is kept by reference, so later changes the caller makes to it show through
        /// Colors and ColorCount.
        /// </summary>
        public PixmPalette(System.Drawing.Color[] colors)
        {
            m_Colors = colors;
        }

        private void ClearData()
        {
            m_Colors = null;
            int palette = m_Palette;
            if (palette != 0)
            {
                PixmDln.PixmPaletteRelease(palette);
            }
        }

        private void PreFinalizer()
        {
            int palette = m_Palette;
            if (palette != 0)
            {
                PixmDln.PixmPaletteRelease(palette);
            }
        }
		public System.Drawing.Color[] Colors
		{
			get
			{
				return m_Colors;
			}
		}

        /// <summary>
        /// Reads the length of the stored array, so it throws NullReferenceException when the
        /// palette was built with null or after Dispose has cleared the colors.
        /// </summary>
        public int ColorCount
        {
            get
            {
                return m_Colors.Length;
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                ClearData();
            }
            else
            {
                PreFinalizer();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization after explicit disposal keeps the finalizer from running
            // the release path a second time.
            GC.SuppressFinalize(this);
        }

        ~PixmPalette()
        {
            Dispose(false);
        }
    }
}
