namespace ZaldeRix
{
    /// <summary>
    /// Compression of stored or scanned image data. Values that TIFF defines carry their TIFF
    /// numbers; the others are identifiers of the file drivers. Several names stand for one value.
    /// </summary>
    public enum PixCompression
    {
        Unknown = 0,
        CMP_DEFAULT = 0,
        None = 1,
        Uncompressed = 1,
        CMP_NOCOMPRESSION = 1,
        CMP_RASTER = 1,
        PixTIFFNone = 1,
        MG3 = 2,
        G3 = 3,
        CCITT_GROUP_3 = 3,
        CCITTFax3 = 3,
        G4 = 4,
        CCITT_GROUP_4 = 4,
        Lzw = 5,
        JpegInTiff = 7,
        Zip = 8,
        Pack = 32773,
        Jbig = 34661,
        JP2 = 34712,
        Jpeg = 0x10001,
        JPEG = 0x10001,
        CMP_JPEG_INTERLEAVED = 0x10001,
        ProgressiveJpeg = 0x10002,
        CMP_JPEG_PROGRESSIVE = 0x10002,
        WangJpeg = 0x10003,
        Bmp = 0x10004,
        Gif = 0x10005,
        GifInterlaced = 0x10006,
        Pcx = 0x10007,
        Pcl = 0x10008,
        Mmr = 0x10009,
        Run = 0x1000A,
        RunBlock = 0x1000B,
        Padding2Byte = 0x1000C,
        Padding4Byte = 0x1000D
    }

    /// <summary>
    /// How a file is opened. The value is OR-ed with <see cref="PixFileAccess"/> (low four bits) and
    /// <see cref="PixFileShare"/> (next four bits) into the open attributes, so the modes use the
    /// bits above them. The plain read opens are zero: read drivers accept only that.
    /// </summary>
    public enum OpenFileMode
    {
        Null = 0,
        Default = 0,
        NeverGenerate = 0,
        Read = 0,
        Edit = 0,
        Create = 0x100,
        SaveAs = 0x200,
        EDIT_ALLOWED = 0x400,
        Binary = 0x800,
        ForceSingleImage = 0x1000,
        OverwriteWhenNeeded = 0x2000,
        OverwriteOrCreatePixTIFFile = 0x4000,
        OpenForced = 0x8000,
        DriverPowerOn = 0x10000
    }

    public enum PixFileAccess
    {
        Read = 1,
        Write = 2,
        ReadWrite = 3
    }

    public enum PixFileShare
    {
        None = 0,
        Read = 0x10,
        ReadWriteAccess = 0x30
    }

    /// <summary>
    /// Where a saved page goes. The values are those of the file driver's insert-mode tag, which is
    /// also read back as this type: Append 1, Insert 2, Edit (overwrite) 3.
    /// </summary>
    public enum PageInsertMode
    {
        Append = 1,
        LastPage = 1,
        After = 1,
        Insert = 2,
        InsertMerge = 2,
        Edit = 3,
        Default = 3
    }

    /// <summary>
    /// Barcode and patch code symbologies. Values are shared with the drivers that report barcodes.
    /// Several names stand for one symbology.
    /// </summary>
    public enum PixBarcodeType
    {
        None = 0,
        Undefined = 0,
        ePixNoBarcodeType = 0,
        ePixOther = 1,
        Add2 = 2,
        Addon2 = 2,
        Add5 = 3,
        Addon5 = 3,
        Aztec = 4,
        BCDMatrix = 5,
        BCDMATRIX = 5,
        Codabar = 6,
        Datalogic2of5 = 7,
        Code25_Datalogic = 7,
        IATA2of5 = 8,
        Code25_IATA = 8,
        Industry2of5 = 9,
        Code25_Industrial = 9,
        Invert2of5 = 10,
        Code25_Invert = 10,
        Interleaved2of5 = 11,
        Code25_Interleaved = 11,
        Matrix2of5 = 12,
        Code25_Matrix = 12,
        Code32 = 13,
        Code32Italian = 13,
        Code39 = 14,
        Code39Extended = 15,
        Code93 = 16,
        Code93Extended = 17,
        DataMatrix = 18,
        ePixDataMatrix = 18,
        EAN13 = 19,
        EAN8 = 20,
        PDF417 = 21,
        MicroPDF417 = 22,
        Postnet = 23,
        Code128 = 24,
        Type128 = 24,
        EAN128 = 25,
        UCC128 = 25,
        UPCA = 26,
        UPCE = 27,
        QRCode = 28,
        ePixQRCode = 28,
        RoyalPost4State = 29,
        RoyalPost = 29,
        AustralianPost4State = 30,
        AustralianPost = 30,
        IntelligentMail = 31,
        PharmaCode = 32,
        GS1DataBar = 33,
        MicroQR = 34,
        MicroQRCode = 34,
        ePixMicroQRCode = 34,
        PlanetCode = 35,
        Planet = 35,
        UPU4State = 36,
        ePixMaxiCode = 37,
        ePixPatchMaxiCode = 38,
        ePixPatchQRCode = 39,
        ePixPatchDataMatrix = 40,
        PatchCode = 41,
        PatchCodeT = 42,
        PatchCode1 = 43,
        PatchCode2 = 44,
        PatchCode3 = 45,
        PatchCode4 = 46,
        PatchCode6 = 47
    }

    /// <summary>
    /// How a bookmark's destination page is shown.
    /// </summary>
    public enum DestDisplayMode
    {
        Xyz = 0,
        Fit = 1,
        FitWidth = 2,
        FitHeight = 3,
        FitRect = 4
    }
}
