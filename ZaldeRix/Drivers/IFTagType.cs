namespace ZaldeRix.Drivers
{
    /// <summary>
    /// Value types of the file format library's tags; the numbers are the native ones.
    /// </summary>
    internal enum IFTagType
    {
        kPixTagByte = 1,
        kPixTagAscii = 2,
        kPixTagWord = 3,
        kPixTagLong = 4,
        /// <summary>
        /// Rationals, each two 32-bit integers (numerator, denominator).
        /// </summary>
        kPixTagFloat = 5,
        /// <summary>
        /// Pointers and handles, each 64 bits.
        /// </summary>
        kPixTagPointer = 6
    }
}
