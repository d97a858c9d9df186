/*
 * Two IProcessor implementations describe where processed image data goes. PixmPageProcessor
 * targets a native page through its handle. Its End finishes the page in the native library,
 * optionally swaps in a new palette, then writes the bit depth, sample count and photometric tags
 * from the stored color format. MemoryBufferProcessor instead targets caller-supplied memory and
 * reports the given stride and pointer. It ignores configuration and buffer sizing, and its End
 * only keeps the palette so GetPalette can return it.
 */
using System;
using ZaldeRix.Drivers;
using ZaldeRix.PixCore;

namespace ZaldeRix
{
    internal partial class PixmPageProcessor : IProcessor
    {
        public PixmPageProcessor(PixmPageWrapper page)
        {
            m_Page = page;
            m_AllocatedBuffer = null;
        }

        /// <summary>
        /// Each call replaces any earlier buffer; a negative size throws OverflowException from the
        /// array allocation.
        /// </summary>
        public virtual void SetAllocatedBufferSize(int bufferSize)
        {
            m_AllocatedBuffer = new byte[bufferSize];
            if (m_AllocatedBuffer == null)
            {
                throw new OutOfMemoryException();
            }
        }

        public virtual int GetBytesPerLine()
        {
            return 0;
        }

        public virtual void End(PixmPalette palette)
        {
            RetVal retVal;
            // The page is ended before the palette and color-format tags are written; a null
            // palette leaves the page's current palette in place.
            retVal = new RetVal(PixmPageWrapper.PixmDln.PixmPageEnd(m_Page.PixmPageHandle));
            if (palette != null)
            {
                m_Page.Palette = palette;
            }
            SetColorFormat(m_ColorFormat);
        }

        public virtual PixmPalette GetPalette()
        {
            return m_Page.Palette;
        }

        private void SetColorFormat(ColorFormat colorFormat)
        {
            RetVal retVal;
            retVal = new RetVal(PixmPageWrapper.PixmDln.PixmPageSet(
                m_Page.PixmPageHandle,
                (int)PixmPageWrapper.PixmDln.TagId.TAG_BITS,
                colorFormat.BitsPerSample));
            retVal = new RetVal(PixmPageWrapper.PixmDln.PixmPageSet(
                m_Page.PixmPageHandle,
                (int)PixmPageWrapper.PixmDln.TagId.TAG_SAMPLES,
                colorFormat.SamplesPerPixel));
            retVal = new RetVal(PixmPageWrapper.PixmDln.PixmPageSet(
                m_Page.PixmPageHandle,
                (int)PixmPageWrapper.PixmDln.TagId.TAG_COLORER,
                (int)colorFormat.Photometric));
        }

        private PixmPageWrapper m_Page = null;
        private ColorFormat m_ColorFormat;
        private byte[] m_AllocatedBuffer;
    }

    internal partial class MemoryBufferProcessor : IProcessor
    {
        /// <summary>
        /// The pointer is stored, not copied or freed, so the memory behind buf must stay valid for
        /// as long as this processor is used. bytesPerLine is taken as the stride without checks.
        /// </summary>
        public MemoryBufferProcessor(System.IntPtr buf, int bytesPerLine)
        {
            m_BytesPerLine = bytesPerLine;
            m_Palette = null;

            unsafe
            {
                m_Pointer = (byte*)buf.ToPointer();
            }
        }

        public virtual void Configure(
            ColorFormat colorFormat,
            ZaldeRix.Drivers.RECT rect,
            Rational xResolution,
            Rational yResolution)
        {
        }

        public virtual void SetAllocatedBufferSize(int bufferSize)
        {
        }

        public virtual IntPtr GetPointerAtBuffer()
        {
            unsafe
            {
                return new IntPtr(m_Pointer);
            }
        }

        public virtual int GetBytesPerLine()
        {
            return m_BytesPerLine;
        }

        public virtual void End(PixmPalette palette)
        {
            m_Palette = palette;
        }

        public virtual PixmPalette GetPalette()
        {
            return m_Palette;
        }

        unsafe byte* m_Pointer;
        int m_BytesPerLine;
        PixmPalette m_Palette;
    }
}
