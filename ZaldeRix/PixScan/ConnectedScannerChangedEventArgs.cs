using System;
using System.Diagnostics;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixScan
{
    /// <summary>
    /// Class explains change of connected scanner state (<see cref="ScannerDriverService.ConnectedScannerChanged"/> event parameter).
    /// </summary>
    public class ConnectedScannerChangedEventArgs : EventArgs
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string m_DriverName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string m_ModelName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ScannerAction m_PluggedState;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly DriverPlatform m_DriverPlatform;

        /// <summary>
        /// Initializes class.
        /// </summary>
        /// <param name="driverName">Name of driver.</param>
        /// <param name="modelName">Scanner model.</param>
        /// <param name="pluggedState">New state of scanner.</param>
        /// <param name="driverPlatform">Driver Platform (x32 or x64).</param>
        public ConnectedScannerChangedEventArgs(string driverName, string modelName, ScannerAction pluggedState, DriverPlatform driverPlatform)
        {
            this.m_DriverName = driverName;
            this.m_ModelName = modelName;
            this.m_PluggedState = pluggedState;
            this.m_DriverPlatform = driverPlatform;
        }

        /// <summary>
        /// Name of driver.
        /// </summary>
        public string DriverName
        {
            get { return this.m_DriverName; }
        }

        /// <summary>
        /// Scanner model.
        /// </summary>
        public string ModelName
        {
            get { return this.m_ModelName; }
        }

        /// <summary>
        /// New state of scanner.
        /// </summary>
        public ScannerAction PluggedState
        {
            get { return this.m_PluggedState; }
        }

        /// <summary>
        /// Driver Platform (x32 or x64).
        /// </summary>
        public DriverPlatform DriverPlatform
        {
            get { return this.m_DriverPlatform; }
        }
    }
}
