namespace ZaldeRix.Drivers
{
    /// <summary>
    /// Checks the status of a call into the file format library on a document or environment
    /// handle; a negative value throws like <see cref="RetVal"/>.
    /// </summary>
    internal class PixIFErrCode
    {
        public PixIFErrCode(PixIFHandle handle, int retVal)
        {
            new RetVal(retVal);
        }
    }
}
