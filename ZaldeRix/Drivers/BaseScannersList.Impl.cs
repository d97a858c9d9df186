using System;
using System.Collections.Generic;
using ZaldeRix.PixCore;

namespace ZaldeRix.Drivers
{
    public abstract partial class BaseScannersList
    {
        /// <summary>
        /// Walks the driver records of the built selection (one per driver and model) into the
        /// driver dictionary.
        /// </summary>
        protected unsafe void LoadDrivers()
        {
            IntPtr selection = m_Selection;
            IntPtr iteration = IntPtr.Zero;
            PIXDRIVERINFO info;
            if (PixDflt.Errors.PIX_SUCCESS == this.IterateInit(ref selection, ref iteration, &info))
            {
                try
                {
                    do
                    {
                        LoadSingleDriver(new string(info.path), new string(info.model), new string(info.driver));
                    } while (PixDflt.Errors.PIX_SUCCESS == this.IterateNext(ref iteration, &info));
                }
                finally
                {
                    this.IterateDone(ref iteration);
                }
            }
        }

        /// <summary>
        /// Describes each driver found as a native scanner driver.
        /// </summary>
        protected void GetDriverInfo()
        {
            foreach (KeyValuePair<string, DriverInfo> driver in m_Drivers)
            {
                m_DriverInformations.Add(new NativeDriver.NativeDriverInformation(driver.Key, driver.Value.fullPath,
                    driver.Value.models.ToArray(), null, driver.Value.version, DriverType.Scanner, true));
            }
        }
    }
}
