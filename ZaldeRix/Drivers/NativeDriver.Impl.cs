using System;
using System.IO;
using System.Runtime.InteropServices;
using ZaldeRix.PixCore;

namespace ZaldeRix.Drivers
{
    public partial class NativeDriver
    {
        internal partial class NativeDriverInformation
        {
            /// <summary>
            /// A native driver runs in this process, so its platform is the process's own.
            /// </summary>
            public virtual DriverPlatform DriverPlatform
            {
                get { return IntPtr.Size == 4 ? DriverPlatform.Platform32Bit : DriverPlatform.Platform64Bit; }
            }
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        private static extern bool WritePrivateProfileString(string appName, string keyName, string value, string fileName);

        /// <summary>
        /// Selects the scanner model the driver runs next time it is loaded: the [Scanner]
        /// section of the driver's settings file (DRIVER.INI in the drivers directory) names
        /// the driver and the model.
        /// </summary>
        public static void SetScannerModel(string driverName, string modelName)
        {
            string iniFile = Path.Combine(PixRegister.BelsaniaDir, driverName + ".INI");
            if (!WritePrivateProfileString(INI_APPNAME, INI_DRIVER, driverName, iniFile) ||
                !WritePrivateProfileString(INI_APPNAME, INI_MODEL, modelName, iniFile))
            {
                throw new PixException(string.Format("Cannot set the model of driver {0}.", driverName));
            }
        }
    }
}
