using System;
using System.Runtime.InteropServices;
using ZaldeRix.Drivers;
using ZaldeRix.PixCore;

namespace ZaldeRix
{
    internal partial class PixmPageProcessor
    {
        /// <summary>
        /// Pins the allocated buffer from GetPointerAtBuffer until Save has stored it.
        /// </summary>
        private GCHandle m_BufferHandle;

        /// <summary>
        /// Sizes the page and sets its resolution and format before any row is stored, since the
        /// page needs them to lay out the rows.
        /// </summary>
        public virtual void Configure(ColorFormat colorFormat, RECT rect, Rational xResolution, Rational yResolution)
        {
            m_ColorFormat = colorFormat;
            m_Page.Width = rect.right - rect.left;
            m_Page.Height = rect.bottom - rect.top;
            m_Page.XResolution = xResolution;
            m_Page.YResolution = yResolution;
            SetColorFormat(colorFormat);
        }

        public virtual IntPtr GetPointerAtBuffer()
        {
            if (!m_BufferHandle.IsAllocated)
            {
                m_BufferHandle = GCHandle.Alloc(m_AllocatedBuffer, GCHandleType.Pinned);
            }
            return m_BufferHandle.AddrOfPinnedObject();
        }

        /// <summary>
        /// Appends the first bytesCount bytes of the buffer to the page as whole rows.
        /// </summary>
        public virtual unsafe void Save(int bytesCount)
        {
            try
            {
                fixed (byte* buffer = m_AllocatedBuffer)
                {
                    new RetVal(PixmPageWrapper.PixmDln.PixmPageStore(m_Page.PixmPageHandle, buffer, (uint)bytesCount));
                }
            }
            finally
            {
                if (m_BufferHandle.IsAllocated)
                {
                    m_BufferHandle.Free();
                }
            }
        }
    }

    internal partial class MemoryBufferProcessor
    {
        /// <summary>
        /// The rows are already in the caller's memory; the next strip goes right after them.
        /// </summary>
        public virtual unsafe void Save(int bytesCount)
        {
            m_Pointer += bytesCount;
        }
    }
}
