using System;

namespace ZaldeRix.Drivers
{
    /// <summary>
    /// A document of the file format library, created in an environment and opened and closed on
    /// files through its tags.
    /// </summary>
    internal sealed class PixIFDocHandle : PixIFHandle
    {
        public static PixIFDocHandle Create(PixIFEnvHandle env)
        {
            IntPtr doc;
            new PixIFErrCode(env, PixTiffn.NativeMethods.PixIFDocNew(env, out doc));
            PixIFDocHandle result = new PixIFDocHandle();
            result.SetHandle(doc);
            return result;
        }

        protected override bool ReleaseHandle()
        {
            return PixTiffn.NativeMethods.PixIFDocFree(handle) >= 0;
        }
    }
}
