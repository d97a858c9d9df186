using ZaldeRix.PixCore;

namespace ZaldeRix.PixScan
{
    /// <summary>
    /// Tag numbers of the file and compression drivers under their driver names.
    /// </summary>
    public static class TagValues
    {
        public const int PIXTAG_COMPRESSION = (int)TagId.Compression;

        /// <summary>
        /// JPEG quality, the tag PixJpegCompressionSettings adds to its compression tags.
        /// </summary>
        public const int PIXTAG_JPEGQ = 0x1380;
    }

    /// <summary>
    /// Values of the compression tag under their codec names.
    /// </summary>
    public enum Codec
    {
        /// <summary>
        /// Two-dimensional CCITT group 4 coding.
        /// </summary>
        G42D = PixCompression.G4
    }
}
