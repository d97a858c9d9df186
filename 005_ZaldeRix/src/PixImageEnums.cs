namespace ZaldeRix
{
    /// <summary>
    /// Each file type sits in the high 16 bits, for example Tiff is 3 shifted left by 16; keep new
    /// values in that form.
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
        Png = 1245184
    }

    public enum PixFillOrder
    {
        Unknown = 0,
        MsbLeft = 1,
        MsbRight = 2
    }

    public enum PixHWJobSepMode
    {
        Off = 0,
        NoStopNoEject = 1,
        NoStopEject = 2,
        StopNoEject = 3,
        StopEject = 4,
        NoStopEjectScan = 5,
        StopEjectScan = 6
    }

    /// <summary>
    /// Flags enum: Read is zero, so it is the absence of the other bits rather than a bit to test.
    /// </summary>
    [System.Flags]
    public enum PixIFMode
    {
        Read = 0,
        Insert = 1,
        Overwrite = 2,
        NoModify = 8
    }

    public enum PixNewSubfile
    {
        Multi = 0,
        Reduced = 1,
        Single = 2,
        Transparency = 3
    }

    public enum PixOrientation
    {
        Portrait = 1,
        Landscape = 2,
        Rotated180 = 3,
        Rotated270 = 4,
        PortM = 5,
        LandM = 6,
        Rotated180M = 7,
        Rotated270M = 8
    }

    public enum PixPDFRendering
    {
        Off = 0,
        On = 1,
        Enforce = 2
    }

    public enum PixPageSide
    {
        Front = 0,
        Back = 1
    }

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
        /// <summary>
        /// Values are not contiguous; Bgr, ARgb and ABgr lie outside the low range, so do not treat
        /// this as a dense index.
        /// </summary>
        Bgr = 120,
        ARgb = 64,
        ABgr = 65
    }

    public enum PixPlanarConfiguration
    {
        Unknown = 0,
        PlanarConfigLine = 1,
        PlanarConfigPage = 2
    }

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
        Yes = 1
    }

    /// <summary>
    /// Several names share a value: Feeder equals FrontOnly and Duplex equals FrontBack, so
    /// converting a value back to a name returns only one of them.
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
        BackOnly = 6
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
