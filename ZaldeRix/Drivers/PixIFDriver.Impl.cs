using System;
using ZaldeRix.PixCore;

namespace ZaldeRix.Drivers
{
    public partial class PixIFDriver
    {
        /// <summary>
        /// Opens a page (numbered from 1) in the given mode, closing the page opened before.
        /// </summary>
        public void OpenPage(Int32 pageNo, PixIFMode mode)
        {
            m_docDescriptor.Lock();
            try
            {
                ClosePage();

                Int64 page;
                PixIFErrCode ret = new PixIFErrCode(m_docDescriptor, PixTiffn.NativeMethods.PixIFPageOpen(m_docDescriptor, pageNo, (Int32)mode, out page));
                m_pageDescriptor = page;
            }
            finally
            {
                m_docDescriptor.Unlock();
            }
        }

        private ITag IFTag2ITag(Int64 ifTag)
        {
            return BaseConverter.ToITag(ifTag);
        }
    }
}
