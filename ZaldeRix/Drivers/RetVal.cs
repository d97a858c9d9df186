using System;
using ZaldeRix.PixCore;

namespace ZaldeRix.Drivers
{
    /// <summary>
    /// Checks the status a native call returns: a negative value is an error and throws a
    /// <see cref="PixException"/> carrying it as <see cref="PixException.ErrCode"/>; zero and
    /// positive values (counts, handles) pass.
    /// </summary>
    internal class RetVal
    {
        public RetVal(int retVal)
            : this(null, retVal)
        {
        }

        /// <summary>
        /// The driver's name goes into <see cref="PixException.DriverDescription"/> of the error.
        /// </summary>
        public RetVal(PixDriverHandle drv, int retVal)
        {
            if (retVal < 0)
            {
                PixException e = new PixException(string.Format("Native call failed with error {0}.", retVal));
                e.ErrCode = retVal;
                e.DriverDescription = (drv != null) ? drv.Name : null;
                throw e;
            }
        }
    }
}
