/*
 * Creates BaseIsisDriver instances for a driver name and platform, and holds the process-wide
 * DriversPool. A native driver is used when the requested platform matches the process default,
 * and a thunk driver otherwise. Load results are traced when tracing is on. A PixException during
 * loading disposes any partly built driver before it is rethrown. BelsaniaDir passes straight
 * through to PixRegister.
 */
using System;
using System.Diagnostics;

using ZaldeRix.PixCore;

namespace ZaldeRix.PixScan
{
    public class DriversManager
    {
        private static readonly DriversPool m_DriversPool = new DriversPool();
        public static DriversPool DriversPool
        {
            get { return m_DriversPool; }
        }

        public static BaseIsisDriver GetDriver(string driverName, bool initOnLoad, DriverPlatform driverPlatform)
        {
            BaseIsisDriver baseIsisDriver = null;
            try
            {
                // An X64 driver cannot be requested when the default platform is X86. This
                // ArgumentException is not a PixException, so it bypasses the catch block and is
                // not traced.
                if (ThunkWrapper.DefaultDriverPlatform == DriverPlatform.X86 && driverPlatform == DriverPlatform.X64)
                    throw new ArgumentException(resources.IncompatibleDriver);

                IIsisDriver isisDriver = driverPlatform == ThunkWrapper.DefaultDriverPlatform
                                    ? new Drivers.NativeDriver(driverName)
                                    : (IIsisDriver)ThunkWrapper.GetThunkDriver(driverName, String.Empty, false, driverPlatform);

                // initOnLoad is inverted for the constructor.
                baseIsisDriver = new BaseIsisDriver(isisDriver, !initOnLoad);

                if (PixScanTracer.Trace.Enabled())
                {
                    var driverVersion = null != baseIsisDriver.DriverInfo.DriverVersion ? baseIsisDriver.DriverInfo.DriverVersion.ToString() : "unknown";
                    PixScanTracer.Trace.Debug("Loaded driver: {0}, version: {1}", driverName, driverVersion);
                }
            }
            catch (PixException ex)
            {
                // This is non-null only when the failure came after construction, for example
                // while reading the version for tracing.
                if (null != baseIsisDriver)
                {
                    baseIsisDriver.Dispose();
                }
                if (PixScanTracer.Trace.Enabled())
                {
                    PixScanTracer.Trace.Error("Failed to load driver: {0}. Error: {1}", driverName, ex.Message);
                }
                throw;
            }
            return baseIsisDriver;
        }

        public static BaseIsisDriver GetDriver(string driverName, bool initOnLoad)
        {
            return GetDriver(driverName, initOnLoad, ThunkWrapper.DefaultDriverPlatform);
        }

        public static string BelsaniaDir
        {
            get
            {
                return PixRegister.BelsaniaDir;
            }
            set
            {
                PixRegister.BelsaniaDir = value;
            }
        }
    }
}
