namespace ZaldeRix.PixCore
{
    /// <summary>
    /// Tag identifiers exchanged with drivers. TIFF-named tags carry their TIFF numbers; the other
    /// numbers are fixed identifiers shared with the native drivers, so they must not be
    /// renumbered. Several names stand for one tag.
    /// </summary>
    public enum TagId
    {
        Invalid = 0,
        NoneTag = 0,

        // TIFF tags
        ImageWidth = 256,
        TIFF_IMAGEWIDTH = 256,
        ImageLength = 257,
        TIFF_IMAGELENGTH = 257,
        BitsPerSample = 258,
        RECBPS = 258,
        BitsPerPixel = 258,
        Compression = 259,
        COMPRESSION = 259,
        PixCompression = 259,
        PhotometricInterpretation = 262,
        PMTYPE = 262,
        SamplesPerPixel = 277,
        SAMPLEPERPIXEL = 277,
        TIFF_STRIPBYTECOUNTS = 279,
        XResolution = 282,
        MINOR_HORZ_RESOLUTION = 282,
        YResolution = 283,
        MINOR_VERT_RESOLUTION = 283,

        // Scanner settings
        BRIGHTNESS1 = 1282,
        CONTRAST1 = 1281,
        DITHER1 = 1280,
        PAPERSIZEDIR1 = 1283,
        SCANSOURCE1 = 1284,
        PixScanType = 1284,
        ACDTHRESHOLD = 1285,
        PAGETYPE = 1286,
        DETECTPAGETYPEWNDNO = 1287,
        PIXSIDE = 1288,
        PixEDline = 1289,
        PixEDside = 1290,
        CONFIGUREDFWND = 1291,
        CONFIGUREDBWND = 1292,
        PixCounter = 1293,
        PixSplitImage = 1294,
        HardwareJobSeparatorDetected = 1295,

        // File drivers
        MULTIPAGE_PAGENO = 1401,
        PageInsertMode = 1402,
        IDRIVER_DRIVERPTR = 1403,

        // Scan information detection
        Barcodes = 0x701,
        BlankPage = 0x702,
        BarcodeType = 0x710,
        BarcodePosX = 0x711,
        BarcodePosY = 0x712,
        BarcodeWidth = 0x713,
        BarcodeHeight = 0x714,
        BarcodeText = 0x715,
        BarcodeOrientation = 0x716,
        BarcodeCount = 0x717,
        LastEndorserString = 0x720,
        EndorserChecksumStatus = 0x721,
        EndorserCounterValue = 0x722,
        EndorserCounterStart = 0x723,
        EndorserCounterStep = 0x724,
        EndorserCounterDigits = 0x725,
        InfoDetectCounterStructItemIndex = 0x726,
        InfoDetectEndorserStructItemIndex = 0x727,

        // Duplex interleave: a contiguous range kept by the driver that owns it
        DuplexInterleaveOnDeskew = 0x740,
        DuplexInterleaveExtension1 = 0x741,
        DuplexInterleaveExtension2 = 0x742,
        DuplexInterleaveExtension3 = 0x743,
        DuplexInterleaveExtension4 = 0x744,

        // Major and minor scanner features
        MAJOR_OPERATING_MODE = 0x1700,
        MAJOR_HARDWARE_JOB_SEP_MODE = 0x1701,
        MAJOR_SCAN_ACCELERATION = 0x1702,
        MAJOR_SCAN_AHEAD_CAPS = 0x1703,
        MAJOR_SCAN_AHEAD_PAGE_COUNT = 0x1704,
        MAJOR_SCAN_AHEAD_MAX_PAGE_COUNT = 0x1705,
        MAJOR_BLANK_PAGE_DELETION = 0x1706,
        MAJOR_BLANK_PAGE_DELETION_BEHAVIOR = 0x1707,
        MAJOR_ENDORSER_MODE = 0x1710,
        MAJOR_ENDORSER_ORIENTATION = 0x1711,
        MAJOR_ENDORSER_PRINT_TYPE = 0x1712,
        MAJOR_ENDORSER_SIDE = 0x1713,
        MAJOR_ENDORSER_STRING = 0x1714,
        MAJOR_ENDORSER_STRING_EXAMPLE = 0x1715,
        MAJOR_ENDORSER_Y_OFFSET = 0x1716,
        MAJOR_ENDORSER_FONT = 0x1717,
        MAJOR_ENDORSER_LAST_PAGE_STRING = 0x1718,
        MAJOR_ENDORSER_COUNTER_INFO_LIST = 0x1719,
        MINOR_ENDORSER_ID = 0x1720,
        MINOR_ENDORSER_VERSION = 0x1721,
        MINOR_ENDORSER_SUPPORTED_TOKENS = 0x1722,
        MINOR_ENDORSER_TOKENS_MASK = 0x1723,
        MINOR_ENDORSER_TOKEN_DISPLAY = 0x1724,
        MINOR_ENDORSER_TOKEN_KEYBOARD = 0x1726,
        MINOR_ENDORSER_DATE_SEPARATOR = 0x1727,
        MINOR_ENDORSER_TIME_SEPARATOR = 0x1728,
        MINOR_BARCODE_ENABLED = 0x1730,
        MINOR_BARCODE_TYPE = 0x1731,
        MINOR_PATCHCODE_ENABLED = 0x1732,

        // File format library
        kPixTagFileName = 0x900,
        kPixTagFileType = 0x901,
        FileType = 0x901,
        kPixTagAttributes = 0x902,
        kPixTagInfoBookmark = 0x903,
        PixTifAnnotationCustom = 0x910,
        PixTifAnnotationClassic = 0x911
    }

    /// <summary>
    /// File driver tags under their driver names.
    /// </summary>
    public static class PixTag
    {
        public const TagId IFILE_NAME = TagId.kPixTagFileName;
        public const TagId IFILE_TYPE = TagId.FileType;
        public const TagId IF_MODE = (TagId)1404;
        public const TagId IF_PAGE_NO = (TagId)1405;
        public const TagId PD_INSERT_MODE = TagId.PageInsertMode;
        public const TagId PD_PAGE_NO = TagId.MULTIPAGE_PAGENO;
    }
}
