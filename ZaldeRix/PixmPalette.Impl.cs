using System.Drawing;
using ZaldeRix.PixCore;

namespace ZaldeRix
{
    public partial class PixmPalette
    {
        /// <summary>
        /// The palette of the page as rendered in the colour format: a palette page gives its own
        /// colour map (the native palette is released with this object); any other page rendered
        /// into a palette format gives the gray ramp of the format's depth, black first.
        /// </summary>
        internal static unsafe PixmPalette PaletteFromPixmPage(PixmPageWrapper page, ColorFormat colorFormat, PixmSettings settings)
        {
            if (page.Photometric == PixPhotometric.Palette)
            {
                int palette;
                new Drivers.RetVal(PixmPageWrapper.PixmDln.PixmPageGet(page.PixmPageHandle, (int)PixmDln.TagId.TAG_COLORMAP, &palette));
                PixmPalette result = new PixmPalette(ReadColors(palette));
                result.m_Palette = palette;
                return result;
            }

            ColorFormat format = colorFormat.IsEmpty ? new ColorFormat(page.SamplesPerPixel, page.BitsPerSample, page.Photometric) : colorFormat;
            int count = 1 << (format.BitsPerSample * format.SamplesPerPixel);
            Color[] colors = new Color[count];
            for (int i = 0; i < count; i++)
            {
                int level = i * 255 / (count - 1);
                colors[i] = Color.FromArgb(level, level, level);
            }
            return new PixmPalette(colors);
        }

        /// <summary>
        /// Reads the colours of a native palette; it keeps them as a TIFF colour map (all red,
        /// then all green, then all blue values, 16 bits each).
        /// </summary>
        private static unsafe Color[] ReadColors(int palette)
        {
            int count;
            new Drivers.RetVal(PixmDln.PixmPaletteGet(palette, (int)PixmDln.TagId.PIXMPALT_NUMCOLORS, &count));
            short[] tiffColors = new short[count * 3];
            byte[] rgb = new byte[count * 3];
            fixed (short* pTiff = tiffColors)
            fixed (byte* pRgb = rgb)
            {
                new Drivers.RetVal(PixmDln.PixmPaletteGetColors(palette, 0, count, pTiff));
                new Drivers.RetVal(PixmDln.PixmPaletteConvertFromTiff(count, pTiff, pRgb));
            }

            Color[] colors = new Color[count];
            for (int i = 0; i < count; i++)
            {
                colors[i] = Color.FromArgb(rgb[i * 3], rgb[i * 3 + 1], rgb[i * 3 + 2]);
            }
            return colors;
        }
    }
}
