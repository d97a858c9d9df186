using System.Collections.ObjectModel;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixImaging
{
    /// <summary>
    /// The file tags of an image file, or of one of its pages. The file is opened for the tags on
    /// first access and closed on Dispose.
    /// </summary>
    public class PixDocumentTags : DisposableObject
    {
        private readonly PixIFTagsAccessor m_Accessor;

        internal PixDocumentTags(string fileName, PixFileType fileType, PixFileAccess accessMode, PixFileShare shareMode, IReplaceableIO rio)
        {
            m_Accessor = new PixIFTagsAccessor(fileName, fileType, accessMode, shareMode, rio);
        }

        internal PixDocumentTags(string fileName, PixFileType fileType, int pageNumber, PixFileAccess accessMode, PixFileShare shareMode, IReplaceableIO rio)
        {
            m_Accessor = new PixIFTagsAccessor(fileName, fileType, pageNumber, accessMode, shareMode, rio);
        }

        public ITag GetTag(TagId id)
        {
            return m_Accessor.GetTag(id);
        }

        public void SetTag(ITag tag)
        {
            m_Accessor.SetTag(tag);
        }

        public ReadOnlyCollection<ITag> Tags
        {
            get { return m_Accessor.GetTagList(); }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                    m_Accessor.Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
