namespace ZaldeRix.Drivers
{
    /// <summary>
    /// The format lists of the format environment.
    /// </summary>
    internal enum PixIFTag
    {
        /// <summary>
        /// Formats that can be written.
        /// </summary>
        PIX_IF_PACKAGE = 0x1600,
        /// <summary>
        /// Formats that can be read.
        /// </summary>
        PIX_IF_PACKAGE_READ_ALL = 0x1601
    }
}
