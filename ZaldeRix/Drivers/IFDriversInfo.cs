using System.Collections.Generic;

namespace ZaldeRix.Drivers
{
    /// <summary>
    /// The file formats the format environment offers for read or write, by file type. The
    /// environment fills it in the order it reports the formats.
    /// </summary>
    public class IFDriversInfo : Dictionary<PixFileType, PixIFDriverInfo>
    {
    }

    /// <summary>
    /// One file format of the format environment: its name, feature bits, file extension and the
    /// colour formats it stores.
    /// </summary>
    public class PixIFDriverInfo
    {
        private readonly string m_Name;
        private readonly int m_Features;
        private readonly string m_FileExtension;
        private readonly PixIFColorFormatList m_ColorFormats = new PixIFColorFormatList();

        internal PixIFDriverInfo(string name, int features, string fileExtension)
        {
            m_Name = name;
            m_Features = features;
            m_FileExtension = fileExtension;
        }

        /// <summary>
        /// The feature bits of the format as the environment reports them (multipage, replace,
        /// delete and insert page).
        /// </summary>
        public int Features
        {
            get { return m_Features; }
        }

        /// <summary>
        /// The file extension, without the dot.
        /// </summary>
        public string FileExtension
        {
            get { return m_FileExtension; }
        }

        public PixIFColorFormatList ColorFormats
        {
            get { return m_ColorFormats; }
        }

        /// <summary>
        /// The display name of the format.
        /// </summary>
        public override string ToString()
        {
            return m_Name;
        }
    }

    /// <summary>
    /// The colour formats of one file format, in the order the environment reports them.
    /// </summary>
    public class PixIFColorFormatList : Dictionary<ColorFormat, PixIFColorFormat>
    {
    }

    /// <summary>
    /// One colour format of a file format and the compressions it can be stored with.
    /// </summary>
    public class PixIFColorFormat
    {
        private readonly string m_Name;
        private readonly PixIFCompressionList m_CompressionList = new PixIFCompressionList();

        internal PixIFColorFormat(string name)
        {
            m_Name = name;
        }

        public PixIFCompressionList CompressionList
        {
            get { return m_CompressionList; }
        }

        /// <summary>
        /// The display name of the colour format.
        /// </summary>
        public override string ToString()
        {
            return m_Name;
        }
    }

    /// <summary>
    /// The compressions of one colour format, in the order the environment reports them.
    /// </summary>
    public class PixIFCompressionList : Dictionary<PixCompression, PixIFCompression>
    {
    }

    /// <summary>
    /// One compression of a colour format.
    /// </summary>
    public class PixIFCompression
    {
        private readonly string m_Name;

        internal PixIFCompression(string name)
        {
            m_Name = name;
        }

        /// <summary>
        /// The display name of the compression.
        /// </summary>
        public override string ToString()
        {
            return m_Name;
        }
    }
}
