using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixImaging
{
    /// <summary>
    /// Base class for compression settings that carry a quality level.
    /// </summary>
    [Serializable]
    public abstract class PixCompressionSettingsQualityLevel : PixCompressionSettings
    {
        /// <summary>
        /// Protected so derived setters can store the value after their own range check, without
        /// calling the virtual property again.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected Int32 m_QualityLevel;

        /// <summary>
        /// Creates a new instance of the PixCompressionSettingsQualityLevel class .
        /// </summary>
        /// <param name="colorFormat">The ColorFormat of the new PixCompressionSettingsQualityLevel.</param>
        /// <param name="compression"></param> 
        /// <param name="qualityLevel"></param> 
        public PixCompressionSettingsQualityLevel(ColorFormat colorFormat, PixCompression compression, Int32 qualityLevel)
            : base(colorFormat, compression)
        {
            m_QualityLevel = qualityLevel;
        }



        /// <summary>
        /// Creates a new instance of the PixCompressionSettings class.
        /// </summary>
        /// <param name="colorFormat">The ColorFormat of the new PixCompressionSettings.</param>
        /// <param name="compression"></param>
        /// <param name="compressionTags"></param>
        /// <param name="qualityLevel"></param> 
        public PixCompressionSettingsQualityLevel(ColorFormat colorFormat, PixCompression compression, IEnumerable<ITag> compressionTags, Int32 qualityLevel)
            : base(colorFormat, compression, compressionTags)
        {
            m_QualityLevel = qualityLevel;
        }





        /// <summary></summary>
        /// <param name="settings">The PixCompressionSettings object of which a copy will be made.</param>
        /// <param name="qualityLevel"></param> 
        public PixCompressionSettingsQualityLevel(PixCompressionSettings settings, Int32 qualityLevel) : base(settings)
        {
            m_QualityLevel = qualityLevel;
        }


        /// <summary></summary>
        /// <param name="colorFormat"></param>
        /// <param name="settings">The PixCompressionSettings object of which a copy will be made.</param>
        /// <param name="qualityLevel"></param> 
        public PixCompressionSettingsQualityLevel(ColorFormat colorFormat, PixCompressionSettings settings, Int32 qualityLevel)
            : base(colorFormat, settings)
        {
            m_QualityLevel = qualityLevel;
        }

        /// <summary>
        /// The base class accepts any value. Derived JPEG and JPEG 2000 settings restrict it to 0
        /// to 100 and keep a matching compression tag in step.
        /// </summary>
        public virtual Int32 QualityLevel
        {
            get
            {
                return m_QualityLevel;
            }
            set
            {
                m_QualityLevel = value;
            }

        }

    }

    [Serializable]
    public class PixJpegCompressionSettings : PixCompressionSettingsQualityLevel
    {
        /// <summary>
        /// Tag that carries the JPEG compression ratio derived from QualityLevel.
        /// </summary>
        private const Int32 TagId_JpegQuality = 0x1380;

        public PixJpegCompressionSettings(ColorFormat colorFormat, PixCompression compression, Int32 qualityLevel = 80)
            : base(colorFormat, compression, qualityLevel)
        {
            // The base constructor has already stored the level without checking it. This check
            // and the setter below then validate it and write the tag.
            ThrowIfNotJpegCompression(compression);
            // This goes through the overridden setter, so an out-of-range quality throws from the
            // constructor and the quality tag is added or updated.
            QualityLevel = qualityLevel;
        }

        public PixJpegCompressionSettings(ColorFormat colorFormat, PixCompression compression, IEnumerable<ITag> compressionTags, Int32 qualityLevel = 80)
            : base(colorFormat, compression, compressionTags, qualityLevel)
        {
            ThrowIfNotJpegCompression(compression);
            QualityLevel = qualityLevel;
        }

        /// <summary>
        /// The copied settings may already contain a quality tag. SetQualityLevel overwrites that
        /// tag instead of adding a second one.
        /// </summary>
        public PixJpegCompressionSettings(PixCompressionSettings settings, Int32 qualityLevel = 80) : base(settings, qualityLevel)
        {
            ThrowIfNotJpegCompression(settings.Compression);
            QualityLevel = qualityLevel;
        }

        public PixJpegCompressionSettings(ColorFormat colorFormat, PixCompressionSettings settings, Int32 qualityLevel = 80) : base(colorFormat, settings, qualityLevel)
        {
            ThrowIfNotJpegCompression(settings.Compression);
            QualityLevel = qualityLevel;
        }

        public override Int32 QualityLevel
        {
            get { return m_QualityLevel; }
            set
            {
                //Sets to Minimum value of 0 and Maximum value of 100
                if (value < 0 || value > 100)
                {
                    throw new ArgumentOutOfRangeException();
                }

                // The range check comes first, so m_QualityLevel and the tag are left unchanged
                // when the value is rejected.
                SetQualityLevel(value);
            }
        }

        private void SetQualityLevel(Int32 value)
        {
            m_QualityLevel = value;
            // Quality is mapped to a ratio from 10 (lowest) to -10 (highest), using integer
            // division. For example, 100 gives -10, 90 gives -5, 80 gives 0, 79 gives 0, 40 gives
            // 5, and 0 gives 10.
            Int32 compressionRatio = value >= 80 ? -10 + (100 - value + 1) / 2 : 10 - (value + 1) / 8;

            // The existing tag is updated in place so that it keeps its position in
            // CompressionTags. Equals compares tags in order.
            var tag = CompressionTags.FirstOrDefault(t => t.TagId == (TagId)TagId_JpegQuality);

                if (tag != null)
            {
                tag.Value = compressionRatio;
                }
                else
                {
                    // Appended only when no quality tag exists yet, so the list holds at most one
                    // tag added by this class.
                    AddCompressionTag(new TagInt((TagId)TagId_JpegQuality, compressionRatio));
                }
        }

        private void ThrowIfNotJpegCompression(PixCompression compression)
        {
            // Only the four JPEG variants are accepted. Any other compression throws
            // PixInvalidTypeException.
            if (compression != PixCompression.Jpeg && compression != PixCompression.JpegInTiff &&
                compression != PixCompression.ProgressiveJpeg && compression != PixCompression.WangJpeg)
            {
                throw new PixInvalidTypeException();
            }
        }

    }


    [Serializable]
    public class PixJpeg2000CompressionSettings : PixCompressionSettingsQualityLevel
    {
        /// <summary>
        /// These tags select lossy mode (lossless 0) with an explicit rate rather than the default
        /// rate (0), and carry the ratio derived from QualityLevel.
        /// </summary>
        private const Int32 TagId_JP2Lossless = 0x138F;
        private const Int32 TagId_JP2UseDefaultRate = 0x1389;
        private const Int32 TagId_JP2CompressionRatio = 0x138B;

        /// <summary>
        /// The compression is always JP2, so these constructors need no compression check.
        /// </summary>
        public PixJpeg2000CompressionSettings(ColorFormat colorFormat, Int32 qualityLevel = 80)
            : base(colorFormat, PixCompression.JP2, qualityLevel)
        {
            // InitializeCompressionTags updates the two mode tags in place when copied settings
            // already hold them, and appends them otherwise.
            InitializeCompressionTags(qualityLevel);
        }

        public PixJpeg2000CompressionSettings(ColorFormat colorFormat, IEnumerable<ITag> compressionTags, Int32 qualityLevel = 80)
            : base(colorFormat, PixCompression.JP2, compressionTags, qualityLevel)
        {
            InitializeCompressionTags(qualityLevel);
        }

        public PixJpeg2000CompressionSettings(PixCompressionSettings settings, Int32 qualityLevel = 80) : base(settings, qualityLevel)
        {
            ThrowIfNotJpeg2000Compression(settings.Compression);
            InitializeCompressionTags(qualityLevel);
        }

        public PixJpeg2000CompressionSettings(ColorFormat colorFormat, PixCompressionSettings settings, Int32 qualityLevel = 80) : base(colorFormat, settings, qualityLevel)
        {
            ThrowIfNotJpeg2000Compression(settings.Compression);
            InitializeCompressionTags(qualityLevel);
        }

        public override Int32 QualityLevel
        {
            get { return m_QualityLevel; }
            set 
            {
                //Sets to Minimum value of 0 and Maximum value of 100
                if (value < 0 || value > 100)
                {
                    throw new ArgumentOutOfRangeException();
                }

                SetQualityLevel(value);
            }
        }

        private void InitializeCompressionTags(Int32 qualityLevel)
        {
            // The mode tags are added before the setter runs, so a new instance ends with the
            // lossless tag, then the default-rate tag, then the ratio tag.
            SetCompressionTag(TagId_JP2Lossless, 0);
            SetCompressionTag(TagId_JP2UseDefaultRate, 0);
            // This goes through the overridden setter, so an out-of-range quality throws here,
            // after the mode tags have been added.
            QualityLevel = qualityLevel;
        }

        private void SetQualityLevel(Int32 value)
        {
            m_QualityLevel = value;
            var tag = CompressionTags.FirstOrDefault(t => t.TagId == (TagId)TagId_JP2CompressionRatio);

                if (tag != null)
            {
                // The ratio is quality divided by 10. For example, 80 gives 8.0, 100 gives 10.0,
                // and 0 gives 0.0.
                tag.Value = new Rational((Rational)(value / 10d));
                }
                else
                {
                    AddCompressionTag(new Tag<Rational>((TagId)TagId_JP2CompressionRatio, new Rational((Rational)(value / 10d))));
                }
        }

        private void ThrowIfNotJpeg2000Compression(PixCompression compression)
        {
            if (compression != PixCompression.JP2)
            {
                throw new PixInvalidTypeException();
            }
        }
    }

    [Serializable]
    public class PixJpeg2000LosslessCompressionSettings : PixCompressionSettings
    {
        /// <summary>
        /// Same tag ids as the lossy JPEG 2000 settings, but with the lossless flag set to 1 and no
        /// ratio tag.
        /// </summary>
        private const Int32 TagId_JP2Lossless = 0x138F;
        private const Int32 TagId_JP2UseDefaultRate = 0x1389;

        public PixJpeg2000LosslessCompressionSettings(ColorFormat colorFormat)
            : base(colorFormat, PixCompression.JP2)
        {
            InitializeCompressionTags();
        }

        public PixJpeg2000LosslessCompressionSettings(ColorFormat colorFormat, IEnumerable<ITag> compressionTags)
            : base(colorFormat, PixCompression.JP2, compressionTags)
        {
            InitializeCompressionTags();
        }

        public PixJpeg2000LosslessCompressionSettings(PixCompressionSettings settings) : base(settings)
        {
            // The base copy constructor clones every tag first. The two tags are then updated in
            // place if copied, or appended after any tags that were copied.
            ThrowIfNotJpeg2000Compression(settings.Compression);
            InitializeCompressionTags();
        }

        public PixJpeg2000LosslessCompressionSettings(ColorFormat colorFormat, PixCompressionSettings settings) : base(colorFormat, settings)
        {
            ThrowIfNotJpeg2000Compression(settings.Compression);
            InitializeCompressionTags();
        }

        private void InitializeCompressionTags()
        {
            // Compression ratio - lossless.
            SetCompressionTag(TagId_JP2Lossless, 1);
            // Compression ratio - default
            SetCompressionTag(TagId_JP2UseDefaultRate, 0);
 }

        private void ThrowIfNotJpeg2000Compression(PixCompression compression)
        {
            if (compression != PixCompression.JP2)
            {
                throw new PixInvalidTypeException();
            }
        }
    }

    /// <summary>
    /// PixStorageInformation is a read only wrapper around the values returned by the API ImgGetStorageInfo.
    /// Values are read only to prevent one thread from trying to write the information assuming it is the same
    /// as what is on disk, when it has been changed by another thread. This prevents access while writing includes
    /// writing back out to disk.
    /// </summary>
    [Serializable, DebuggerDisplay("File Name : {FileName}, Page Number : {PageNumber}, File Type: {FileType}")]
    public class PixStorageInformation : IEquatable<PixStorageInformation>
    {
        /// <summary>
        /// Every field except the page number is readonly, so it is fixed once the constructor
        /// finishes.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly PixFileType m_FileType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly String m_FileName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 m_PageNumber;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly PixCompressionSettings m_CompressionSettings;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly PixCompressionSettings m_OriginalCompressionSettings;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IReplaceableIO m_RIO;

        /// <summary>
        /// Creates a new instance of the PixStorageInformation class with the specified fileName, pageNumber
        /// and file type. The PixCompressionSettings of this object will be PixCompressionSettings.Empty
        /// </summary>
        /// <param name="fileName">The file name to be stored in this class.</param>
        /// <param name="pageNumber">The page number to be stored in this class.</param>
        /// <param name="fileType">The PixFileType to be stored in this class.</param>
        public PixStorageInformation(String fileName, Int32 pageNumber, PixFileType fileType)
        {
            m_FileName = fileName;
            m_PageNumber = pageNumber;
            m_FileType = fileType;
            // This constructor leaves original settings and RIO null. Equals and GetHashCode
            // handle both being null.
            m_CompressionSettings = PixCompressionSettings.Empty;
        }

        /// <summary>
        /// Creates a new instance of the PixStorageInformation class with the specified fileName, pageNumber,
        /// file type, pixCompressionSettings and rio. The PixCompressionSettings of this object and the 
        /// originalPixCompressionSettings of this object will be derived from PixCompressionSettings passed in
        /// </summary>
        /// <param name="fileName">The file name to be stored in this class.</param>
        /// <param name="pageNumber">The page number to be stored in this class.</param>
        /// <param name="fileType">The PixFileType to be stored in this class.</param>
        /// <param name="settings"></param>
        /// <param name="rio">The IReplaceableIO to be stored in this class.</param>
        public PixStorageInformation(String fileName, Int32 pageNumber, PixFileType fileType, PixCompressionSettings settings, IReplaceableIO rio)
            : this(fileName, pageNumber, fileType, settings, settings, rio)
        {
        }

        /// <summary>
        /// Creates a new instance of the PixStorageInformation class with the specified fileName, pageNumber,
        /// file type, pixcompressionSettings, originalPixCompressionSettings and rio
        /// </summary>
        /// <param name="fileName">The file name to be stored in this class.</param>
        /// <param name="pageNumber">The page number to be stored in this class.</param>
        /// <param name="fileType">The PixFileType to be stored in this class.</param>
        /// <param name="settings"></param>
        /// <param name="originalSettings"></param>
        /// <param name="rio"></param>
        public PixStorageInformation(String fileName, Int32 pageNumber, PixFileType fileType, PixCompressionSettings settings, PixCompressionSettings originalSettings, IReplaceableIO rio)
        {
            m_FileName = fileName;
            m_PageNumber = pageNumber;
            m_FileType = fileType;
            m_CompressionSettings = settings;
            m_OriginalCompressionSettings = originalSettings;
            m_RIO = rio;
        }

        /// <summary>
        /// Gets the PixFileType value previously set with the constructor.
        /// </summary>
        public PixFileType FileType
        {
            get
            {
                // Each getter takes a lock on this, so it waits for any PageNumber write in
                // progress. This includes a derived class's protected setter and any outside code
                // that locks this instance.
                lock (this)
                {
                    return m_FileType;
                }
            }
        }

        /// <summary>
        /// Gets the file name value previously set with the constructor.
        /// </summary>
        public String FileName
        {
            get
            {
                lock (this)
                {
                    return m_FileName;
                }
            }
        }

        /// <summary>
        /// Gets the page number value previously set with the constructor.
        /// </summary>
        public Int32 PageNumber
        {
            get
            {
                lock (this)
                {
                    return m_PageNumber;
                }
            }
            // Only derived classes can change the page number. Because Equals and GetHashCode
            // include it, the instance should not be changed while it is stored in a hash-based
            // collection.
            protected set
            {
                lock (this)
                {
                    m_PageNumber = value;
                }
            }
        }

        /// <summary>
        /// Gets the PixCompressionSettings value previously set with the constructor.
        /// </summary>
        public PixCompressionSettings OriginalCompressionSettings
        {
            get
            {
                lock (this)
                {
                    return m_OriginalCompressionSettings;
                }
            }
        }

        /// <summary>
        /// Gets the PixCompressionSettings value previously set with the constructor.
        /// </summary>
        public PixCompressionSettings CompressionSettings
        {
            get
            {
                lock (this)
                {
                    return m_CompressionSettings;
                }
            }
        }

        /// <summary>
        /// Gets the IReplaceableIO value previously set with the constructor.
        /// </summary>
        public IReplaceableIO RIO
        {
            get
            {
                lock (this)
                {
                    return m_RIO;
                }
            }
        }




        public Boolean Equals(PixStorageInformation storage)
        {
            if (storage != null)
            {
                // FileName is compared with string equality, but RIO is compared by reference.
                if (FileName == storage.FileName && PageNumber == storage.PageNumber && FileType == storage.FileType &&
                    RIO == storage.RIO)
                {
                    // Either both settings are the same reference (including both null), or the
                    // value Equals of PixCompressionSettings decides.
                    if (CompressionSettings == storage.CompressionSettings || (CompressionSettings != null && CompressionSettings.Equals(storage.CompressionSettings)))
                    {
                        if (OriginalCompressionSettings == storage.OriginalCompressionSettings || (OriginalCompressionSettings != null && OriginalCompressionSettings.Equals(storage.OriginalCompressionSettings)))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public override Boolean Equals(Object obj)
        {
            // Null and other types fail the is test, so they return false here without reaching
            // the typed Equals.
            if (!(obj is PixStorageInformation))
            {
                return false;
            }

            return Equals((PixStorageInformation)obj);
        }

        public override Int32 GetHashCode()
        {
            Int32 hashCode = 0;

            // XOR of all members. Null reference members are skipped, which matches Equals
            // treating two nulls as equal.
            hashCode ^= PageNumber.GetHashCode();
            hashCode ^= FileType.GetHashCode();
            if (FileName != null)
            {
                hashCode ^= m_FileName.GetHashCode();
            }
            if (RIO != null)
            {
                hashCode ^= m_RIO.GetHashCode();
            }
            if (m_CompressionSettings != null)
            {
                hashCode ^= m_CompressionSettings.GetHashCode();
            }
            if (m_OriginalCompressionSettings != null)
            {
                hashCode ^= m_OriginalCompressionSettings.GetHashCode();
            }

            return hashCode;
        }
    }

    /// <summary>
    /// PixCompressionSettings is a read only wrapper around the values returned by the API ImgGetStorageInfo.
    /// Values are read only to prevent one thread from trying to write the information assuming it is the same
    /// as what is on disk, when it has been changed by another thread. This prevents access while writing includes
    /// writing back out to disk.
    /// </summary>
    [Serializable, DebuggerDisplay("ColorFormat : {ColorFormat}, Compression : {Compression}")]
    public class PixCompressionSettings
    {
        /// <summary>
        /// These presets carry ColorFormat.Empty and no tags, so they identify a compression only.
        /// They are shared static instances.
        /// </summary>
        public static readonly PixCompressionSettings Empty = new PixCompressionSettings(ColorFormat.Empty, PixCompression.Unknown);
        public static readonly PixCompressionSettings Bmp = new PixCompressionSettings(ColorFormat.Empty, PixCompression.Bmp);
        public static readonly PixCompressionSettings G3 = new PixCompressionSettings(ColorFormat.Empty, PixCompression.G3);
        public static readonly PixCompressionSettings G4 = new PixCompressionSettings(ColorFormat.Empty, PixCompression.G4);
        public static readonly PixCompressionSettings Gif = new PixCompressionSettings(ColorFormat.Empty, PixCompression.Gif);
        public static readonly PixCompressionSettings GifInterlaced = new PixCompressionSettings(ColorFormat.Empty, PixCompression.GifInterlaced);
        public static readonly PixCompressionSettings Jbig = new PixCompressionSettings(ColorFormat.Empty, PixCompression.Jbig);
        public static readonly PixCompressionSettings JP2 = new PixCompressionSettings(ColorFormat.Empty, PixCompression.JP2);
        public static readonly PixCompressionSettings Jpeg = new PixCompressionSettings(ColorFormat.Empty, PixCompression.Jpeg);
        public static readonly PixCompressionSettings JpegInTiff = new PixCompressionSettings(ColorFormat.Empty, PixCompression.JpegInTiff);
        public static readonly PixCompressionSettings Lzw = new PixCompressionSettings(ColorFormat.Empty, PixCompression.Lzw);
        public static readonly PixCompressionSettings MG3 = new PixCompressionSettings(ColorFormat.Empty, PixCompression.MG3);
        public static readonly PixCompressionSettings Mmr = new PixCompressionSettings(ColorFormat.Empty, PixCompression.Mmr);
        public static readonly PixCompressionSettings None = new PixCompressionSettings(ColorFormat.Empty, PixCompression.None);
        public static readonly PixCompressionSettings Pack = new PixCompressionSettings(ColorFormat.Empty, PixCompression.Pack);
        public static readonly PixCompressionSettings Padding2Byte = new PixCompressionSettings(ColorFormat.Empty, PixCompression.Padding2Byte);
        public static readonly PixCompressionSettings Padding4Byte = new PixCompressionSettings(ColorFormat.Empty, PixCompression.Padding4Byte);
        public static readonly PixCompressionSettings Pcl = new PixCompressionSettings(ColorFormat.Empty, PixCompression.Pcl);
        public static readonly PixCompressionSettings Pcx = new PixCompressionSettings(ColorFormat.Empty, PixCompression.Pcx);
        public static readonly PixCompressionSettings ProgressiveJpeg = new PixCompressionSettings(ColorFormat.Empty, PixCompression.ProgressiveJpeg);
        public static readonly PixCompressionSettings Run = new PixCompressionSettings(ColorFormat.Empty, PixCompression.Run);
        public static readonly PixCompressionSettings RunBlock = new PixCompressionSettings(ColorFormat.Empty, PixCompression.RunBlock);
        public static readonly PixCompressionSettings WangJpeg = new PixCompressionSettings(ColorFormat.Empty, PixCompression.WangJpeg);
        public static readonly PixCompressionSettings Zip = new PixCompressionSettings(ColorFormat.Empty, PixCompression.Zip);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ColorFormat m_ColorFormat;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private PixCompression m_Compression;
        /// <summary>
        /// Tags are owned by this instance. The constructors clone every incoming tag, so changing
        /// a tag here does not affect the source.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<ITag> m_CompressionTags = new List<ITag>();

        public PixCompressionSettings()
        {
        }

        /// <summary>
        /// Creates a new instance of the PixCompressionSettings class with the specified ColorFormat and compression.
        /// </summary>
        /// <param name="colorFormat">The ColorFormat of the new PixCompressionSettings.</param>
        /// <param name="compression">The PixCompression of the new PixCompressionSettings.</param>
        public PixCompressionSettings(ColorFormat colorFormat, PixCompression compression)
        {
            m_ColorFormat = colorFormat;
            m_Compression = compression;
        }

        /// <summary>
        /// Creates a new instance of the PixCompressionSettings class.
        /// </summary>
        /// <param name="colorFormat">The ColorFormat of the new PixCompressionSettings.</param>
        /// <param name="compression">The PixCompression of the new PixCompressionSettings.</param>
        /// <param name="compressionTags"></param>
        public PixCompressionSettings(ColorFormat colorFormat, PixCompression compression, IEnumerable<ITag> compressionTags)
        {
            m_ColorFormat = colorFormat;
            m_Compression = compression;
            // A null compressionTags throws here, since the loop needs a collection.
            foreach (var tag in compressionTags)
            {
                m_CompressionTags.Add((ITag)tag.Clone());
            }
        }

        /// <summary></summary>
        /// <param name="settings">The PixCompressionSettings object of which a copy will be made.</param>
        public PixCompressionSettings(PixCompressionSettings settings)
        {
            m_ColorFormat = settings.m_ColorFormat;
            m_Compression = settings.m_Compression;
            foreach (var tag in settings.m_CompressionTags)
            {
                m_CompressionTags.Add((ITag)tag.Clone());
            }
        }

        /// <summary></summary>
        /// <param name="colorFormat"></param>
        /// <param name="settings">The PixCompressionSettings object of which a copy will be made.</param>
        public PixCompressionSettings(ColorFormat colorFormat, PixCompressionSettings settings)
        {
            m_ColorFormat = colorFormat;
            // Keeps the compression and tags of settings but replaces its color format.
            m_Compression = settings.m_Compression;
            foreach (var tag in settings.m_CompressionTags)
            {
                m_CompressionTags.Add((ITag)tag.Clone());
            }
        }

        public Boolean Equals(PixCompressionSettings settings)
        {
            if (settings != null && m_Compression == settings.Compression)
            {
                // Tag order matters. The same tags in a different order do not compare equal.
                if (m_ColorFormat == settings.ColorFormat || m_ColorFormat.Equals(settings.ColorFormat))
                {
                    if (m_CompressionTags.Count == settings.CompressionTags.Count)
                    {
                        for (Int32 i = 0; i < m_CompressionTags.Count; i++)
                        {
                            if (!m_CompressionTags[i].Equals(settings.CompressionTags[i]))
                            {
                                return false;
                            }
                        }

                        return true;
                    }
                }
            }
            return false;
        }

        public override Boolean Equals(Object obj)
        {
            if (!(obj is PixCompressionSettings))
            {
                return false;
            }

            return Equals((PixCompressionSettings)obj);
        }

        public override Int32 GetHashCode()
        {
            // Combines the compression and the color format with the number of tags.
            return m_Compression.GetHashCode() ^ m_ColorFormat.GetHashCode() ^ m_CompressionTags.Count.GetHashCode();
        }

        /// <summary>
        /// Gets the target ColorFormat value previously set with the constructor.
        /// </summary>
        [Obsolete("The non-obsolete alternative is ColorFormat", true)]
        public ColorFormat TargetColorFormat
        {
            get
            {
                return m_ColorFormat;
            }
        }

        /// <summary>
        /// Gets the ColorFormat value previously set with the constructor.
        /// </summary>
        public ColorFormat ColorFormat
        {
            get
            {
                return m_ColorFormat;
            }
        }

        /// <summary>
        /// Gets the PixCompression value previously set with the constructor.
        /// </summary>
        public PixCompression Compression
        {
            get
            {
                return m_Compression;
            }
        }

        public ReadOnlyCollection<ITag> CompressionTags
        {
            get
            {
                // Callers get a read-only view of the list, not a copy. Only derived classes can
                // add tags, through AddCompressionTag.
                return m_CompressionTags.AsReadOnly();
            }
        }

        /// <summary>
        /// The tag is stored as given, not cloned, and duplicates are not checked.
        /// </summary>
        protected void AddCompressionTag(ITag compressionTag)
        {
            m_CompressionTags.Add(compressionTag);
        }

        /// <summary>
        /// Sets the value of the tag with this id in place, or adds a new tag when there is none.
        /// </summary>
        protected void SetCompressionTag(Int32 tagId, Int32 value)
        {
            var tag = m_CompressionTags.FirstOrDefault(t => t.TagId == (TagId)tagId);
            if (tag != null)
            {
                tag.Value = value;
            }
            else
            {
                AddCompressionTag(new TagInt((TagId)tagId, value));
            }
        }
    }
}
