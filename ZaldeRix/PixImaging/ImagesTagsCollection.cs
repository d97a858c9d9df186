using System.Collections.Generic;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixImaging
{
    /// <summary>
    /// The file tags of the pages of an image file, by page index. The tags of a page are opened
    /// on first access and all are closed on Dispose.
    /// </summary>
    public class ImagesTagsCollection : DisposableObject
    {
        private readonly string m_FileName;
        private readonly PixFileType m_FileType;
        private readonly PixFileAccess m_AccessMode;
        private readonly PixFileShare m_ShareMode;
        private readonly IReplaceableIO m_RIO;
        private readonly Dictionary<int, PixDocumentTags> m_Pages = new Dictionary<int, PixDocumentTags>();

        internal ImagesTagsCollection(string fileName, PixFileType fileType, PixFileAccess accessMode, PixFileShare shareMode, IReplaceableIO rio)
        {
            m_FileName = fileName;
            m_FileType = fileType;
            m_AccessMode = accessMode;
            m_ShareMode = shareMode;
            m_RIO = rio;
        }

        public PixDocumentTags this[int index]
        {
            get
            {
                lock (SyncRoot)
                {
                    CheckDisposed();
                    PixDocumentTags tags;
                    if (!m_Pages.TryGetValue(index, out tags))
                    {
                        tags = new PixDocumentTags(m_FileName, m_FileType, index, m_AccessMode, m_ShareMode, m_RIO);
                        m_Pages.Add(index, tags);
                    }
                    return tags;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    foreach (PixDocumentTags tags in m_Pages.Values)
                        tags.Dispose();
                    m_Pages.Clear();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
