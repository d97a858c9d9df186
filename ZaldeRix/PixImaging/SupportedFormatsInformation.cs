using ZaldeRix.PixScan;

namespace ZaldeRix.PixImaging
{
    /// <summary>
    /// The file formats, colour formats and compressions the format environment offers for
    /// reading or for writing.
    /// </summary>
    public class SupportedFormatsInformation
    {
        private readonly bool m_Read;

        internal SupportedFormatsInformation(bool read)
        {
            m_Read = read;
        }

        /// <summary>
        /// The file formats by file type, as the environment reports them now.
        /// </summary>
        public FileTypes FileTypes
        {
            get { return new FileTypes(m_Read); }
        }

        /// <summary>
        /// The colour formats of a file type; empty when the type is not offered.
        /// </summary>
        public ColorFormats GetColorFormats(PixFileType fileType)
        {
            return new ColorFormats(fileType, m_Read);
        }

        /// <summary>
        /// The compressions of a colour format of a file type; empty when either is not offered.
        /// </summary>
        public Compressions GetCompressions(PixFileType fileType, ColorFormat colorFormat)
        {
            return new Compressions(fileType, colorFormat, m_Read);
        }
    }
}
