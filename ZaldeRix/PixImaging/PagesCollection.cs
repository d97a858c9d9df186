namespace ZaldeRix.PixImaging
{
    /// <summary>
    /// The pages of an image file.
    /// </summary>
    public class PagesCollection
    {
        private readonly string m_FileName;
        private readonly PixFileAccess m_AccessMode;
        private readonly PixCore.IReplaceableIO m_RIO;

        internal PagesCollection(string fileName, PixFileAccess accessMode, PixCore.IReplaceableIO rio)
        {
            m_FileName = fileName;
            m_AccessMode = accessMode;
            m_RIO = rio;
        }

        /// <summary>
        /// The number of pages the file holds now; each read counts them in the file.
        /// </summary>
        public int Count
        {
            get { return PixImageStorage.GetImagesCount(m_FileName, m_AccessMode, m_RIO); }
        }
    }
}
