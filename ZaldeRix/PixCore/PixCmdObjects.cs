/*
 * Declares the command codes passed to a driver's PixMain entry point and the enums for driver
 * kind, bitness, settings dialogs and feeder mode. Aliases reuse another member's value, so they
 * compare equal.
 */
namespace ZaldeRix.PixCore
{
    public enum CommandId
    {
        CustomCommand = 1648,
        None = 0,
        Initialize = 1312,
        UnloadDriver = 1328,
        Link = 272,
        Unlink = 1792,
        GetLinkedDrivers = 1793,

        StartData = 1536,
        PutData = 1538,
        StartStack = 1297,
        StartPage = 1298,
        StartZone = 1299,
        EndStack = 1329,
        EndPage = 1330,
        EndZone = 1331,
        ForwardTags = 1539,

        TagSaveValue = 835,
        TagFlushValue = 836,
        TagRestoreValue = 837,
        CheckPage = 1540,
        GetDriverString = 544,
        TagSaveFileEx = 840,
        TagRestoreFileEx = 841,

        SetTag = 1794,
        GetTag = 1795,
        GetDefaultTag = 1796,
        GetDriverInfo = 1798,
        ShowConfigurationDialog = 1799,
        GetTagChoiceConfiguration = 1800,
        GetTagChoice = 1801,
        GetSupportedTags = 1802,
        TagExists = 1803,
        DriverInitialized = 1804,
        TagSetDefault = 832,
        ScanAheadClear = 1542,
        GetAutoPipeString = 2457,
        TagRestoreMemEx = 843,
        /// <summary>
        /// TrRestoreDefaults, PixGeneral and the PIX_ names are second names for members above,
        /// e.g. PIX_START_STACK equals StartStack (1297). Enum.ToString may return either name, and
        /// one switch cannot list both as cases.
        /// </summary>
        TrRestoreDefaults = TagSetDefault,
        PixGeneral = CustomCommand,
        PIX_START_STACK = StartStack,
        PIX_START_PAGE = StartPage,
        PIX_START_ZONE = StartZone,
        PIX_START_DATA = StartData,
        PIX_END_STACK = EndStack,
        PIX_END_PAGE = EndPage,
        PIX_END_ZONE = EndZone,
        PIX_FORWARD_TAGS = ForwardTags,
        PIX_TAG_SET_DEFAULT = TagSetDefault,
        PIX_AUTOPIPE = GetAutoPipeString
    }

    public enum DriverType
    {
        Unknown,
        Scanner,
        Filter,
        Main
    }

    public enum DriverPlatform
    {
        Platform32Bit,
        Platform64Bit,
        X86 = Platform32Bit,
        Win32 = Platform32Bit,
        NativeX86 = Platform32Bit,
        /// <summary>
        /// X64 and x64 differ only in case but share value 1, so a case-sensitive Enum.Parse
        /// accepts either spelling.
        /// </summary>
        X64 = Platform64Bit,
        x64 = Platform64Bit
    }

    /// <summary>
    /// Values 4, 6 and 7 have no name, so Enum.IsDefined returns false for them.
    /// </summary>
    public enum DialogType
    {
        None=0,
        StandardSettings=1,
        MoreSettings=2,
        About=3,
        AreaSettings=5,
        Calibrate=8,
        Configure=9
    }

    /// <summary>
    /// Auto (0) is the default value even though it is listed last.
    /// </summary>
    public enum FeederType
    {
        Feed=1,
        Flat=2,
        Auto=0
    }
}
