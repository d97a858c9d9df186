using System;

namespace ZaldeRix.Drivers
{
    /// <summary>
    /// The format environment of the file format library: the formats it reads and writes and its
    /// settings.
    /// </summary>
    internal sealed class PixIFEnvHandle : PixIFHandle
    {
        public static PixIFEnvHandle Create()
        {
            IntPtr env;
            new RetVal(PixTiffn.NativeMethods.PixIFEnvNew(out env));
            PixIFEnvHandle result = new PixIFEnvHandle();
            result.SetHandle(env);
            return result;
        }

        protected override bool ReleaseHandle()
        {
            return PixTiffn.NativeMethods.PixIFEnvFree(handle) >= 0;
        }
    }
}
