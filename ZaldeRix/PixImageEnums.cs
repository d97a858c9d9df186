/*
 * Defines the image file formats and the scan and image attribute enums. Many members are aliases
 * that reuse an existing value, so they compare equal. Enum.ToString on such a value may return
 * any of its names, and a switch may use only one of them as a case label.
 */
namespace ZaldeRix
{
    /// <summary>
    /// Every format value is a multiple of 65536, e.g. Tiff = 196608 = 3 × 65536, so its low 16
    /// bits are zero. FILETYPE_INVALID (-1) is distinct from Unknown (0), which is also the
    /// default.
    /// </summary>
    public enum PixFileType
    {
        Unknown = 0,
        Tiff = 196608,
        Pda = 131072,
        Pcx = 65536,
        Dcx = 327680,
        Gif = 524288,
        Bmp = 393216,
        Jpeg = 720896,
        JP2 = 1310720,
        Cals = 786432,
        Discorp = 851968,
        Modca = 917504,
        TG4 = 983040,
        Pdf = 1048576,
        Pdfa = 1376256,
        PlexusTiff = 1114112,
        Jbig = 1179648,
        Png = 1245184,
        Xps = 1441792,
        Ascii = 1507328,
        FILETYPE_INVALID = -1,
        TIFF = Tiff,
        TIF = Tiff,
        PixTIFF = Tiff,
        PixTIFFBinary = Tiff,
        PDF = Pdf,
        IF_PDF = Pdf,
        IF_BMP = Bmp,
        IF_XPS = Xps,
        ASCII = Ascii
    }

    public enum PixFillOrder
    {
        Unknown = 0,
        MsbLeft = 1,
        MsbRight = 2
    }

    /// <summary>
    /// The Halt and AllCopies names are second names for modes 1 to 6, e.g. Halt equals StopNoEject
    /// (3); Off (0) has no alias.
    /// </summary>
    public enum PixHWJobSepMode
    {
        Off = 0,
        NoStopNoEject = 1,
        NoStopEject = 2,
        StopNoEject = 3,
        StopEject = 4,
        NoStopEjectScan = 5,
        StopEjectScan = 6,
        HaltAllCopies = NoStopNoEject,
        HaltAndEmptyAllCopies = NoStopEject,
        Halt = StopNoEject,
        HaltAndEmpty = StopEject,
        AllCopies = NoStopEjectScan,
        AllCopiesDetect = StopEjectScan
    }

    /// <summary>
    /// Read is 0, so HasFlag(Read) is true for every value; test it by comparing with Read. Insert,
    /// Overwrite and NoModify are single bits that combine, e.g. Insert | NoModify = 9.
    /// </summary>
    [System.Flags]
    public enum PixIFMode
    {
        Read = 0,
        Insert = 1,
        Overwrite = 2,
        NoModify = 8,
        kPixRDONLY = Read,
        InsertPage = Insert,
        ReplacePage = Overwrite
    }

    public enum PixNewSubfile
    {
        Multi = 0,
        Reduced = 1,
        Single = 2,
        Transparency = 3
    }

    /// <summary>
    /// No member is 0, so default(PixOrientation) is an unnamed value. Each mirrored value is its
    /// unmirrored counterpart plus 4, e.g. Landscape (2) pairs with LandM (6).
    /// </summary>
    public enum PixOrientation
    {
        Portrait = 1,
        Landscape = 2,
        Rotated180 = 3,
        Rotated270 = 4,
        PortM = 5,
        LandM = 6,
        Rotated180M = 7,
        Rotated270M = 8,
        // 1: as stored
        Normal = Portrait,
        Identity = Portrait,
        RotateNoneFlipNone = Portrait,
        Hor1Ver1 = Portrait,
        Orientation = Portrait,
        TopLeft = Portrait,
        // 2..4: turned 90, 180 and 270 degrees clockwise
        Rotate90 = Landscape,
        Oriented90 = Landscape,
        Clockwise90 = Landscape,
        RotatedRight = Landscape,
        TopRight = Landscape,
        Rotate180 = Rotated180,
        Oriented180 = Rotated180,
        Clockwise180 = Rotated180,
        DegNeg180 = Rotated180,
        BottomRight = Rotated180,
        Rotate270 = Rotated270,
        Oriented270 = Rotated270,
        Counterclockwise90 = Rotated270,
        RotatedLeft = Rotated270,
        DegNeg270 = Rotated270,
        BottomLeft = Rotated270,
        // 5..8: the same, mirrored left to right
        Mirrored = PortM,
        MirroredOrientation = PortM,
        PortraitMirrored = PortM,
        InvertedUp = PortM,
        LeftTopMirrored = PortM,
        MirroredOriented90 = LandM,
        MirroredClockwise90 = LandM,
        LandscapeMirrored = LandM,
        Rotate90Inverted = LandM,
        RotatedRightFlipped = LandM,
        RightTopMirrored = LandM,
        MirroredOriented180 = Rotated180M,
        MirroredClockwise180 = Rotated180M,
        DegNeg180Mirrored = Rotated180M,
        InvertedDown = Rotated180M,
        RightBottomMirrored = Rotated180M,
        MirroredOriented270 = Rotated270M,
        MirroredCounterclockwise90 = Rotated270M,
        DegNeg270Mirrored = Rotated270M,
        Rotate270Inverted = Rotated270M,
        RotatedLeftFlipped = Rotated270M,
        LeftBottomMirrored = Rotated270M
    }

    public enum PixPDFRendering
    {
        Off = 0,
        On = 1,
        Enforce = 2
    }

    /// <summary>
    /// Left and Side1 equal Front (0), Right equals Back (1), and Front is the default.
    /// </summary>
    public enum PixPageSide
    {
        Front = 0,
        Back = 1,
        Side1 = Front,
        Left = Front,
        Right = Back
    }

    /// <summary>
    /// Values are not contiguous: 7 and 9 to 63 are unnamed, and HyperSpectralTiled is 0x7FFF =
    /// 32767. MinIsWhite is 0, while MinIsBlack, Gray and BlackIsZero are all 1.
    /// </summary>
    public enum PixPhotometric
    {
        White0 = 0,
        White1 = 1,
        Rgb = 2,
        Palette = 3,
        Transparency = 4,
        Cmyk = 5,
        Ycbcr = 6,
        Lab = 8,
        Bgr = 120,
        ARgb = 64,
        ABgr = 65,
        LogLuv = 32845,
        HyperSpectralTiled = 0x7FFF,
        MinIsWhite = White0,
        Inv_Gray = White0,
        MinIsBlack = White1,
        BlackIsZero = White1,
        Black0 = White1,
        MINISBLACK = White1,
        Gray = White1,
        RGB = Rgb,
        Indexed = Palette,
        Separated = Cmyk
    }

    public enum PixPlanarConfiguration
    {
        Unknown = 0,
        PlanarConfigLine = 1,
        PlanarConfigPage = 2
    }

    /// <summary>
    /// Unknown (0) and None (1) are distinct values and do not compare equal.
    /// </summary>
    public enum PixResolutionUnit
    {
        Unknown = 0,
        None = 1,
        Inch = 2,
        Centimeter = 3
    }

    public enum PixScanAhead
    {
        No = 0,
        Yes = 1,
        ePixScanAheadDisabled = No,
        ePixScanAheadReady = Yes
    }

    /// <summary>
    /// Feeder, FrontOnly and Simplex all equal 3, Duplex and FrontBack equal 4, and Reverse equals
    /// BackFront (5).
    /// </summary>
    public enum PixScanType
    {
        Automatic = 0,
        Transparency = 1,
        Flatbed = 2,
        Feeder = 3,
        FrontOnly = 3,
        Duplex = 4,
        FrontBack = 4,
        BackFront = 5,
        BackOnly = 6,
        Simplex = FrontOnly,
        Reverse = BackFront
    }

    public enum SplitRotateMode
    {
        Off = 0,
        On = 1,
        On_90 = 2,
        On_180 = 3,
        On_270 = 4
    }
}
