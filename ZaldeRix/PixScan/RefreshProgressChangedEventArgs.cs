using System.ComponentModel;
using System.Diagnostics;

namespace ZaldeRix.PixScan
{
    /// <summary>
    /// Class explains refresh scanner information progress (<see cref="ScannerDriverService.RefreshProgressChanged"/> event parameter).
    /// </summary>
    public class RefreshProgressChangedEventArgs : CancelEventArgs
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string m_DriverPath;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int m_ProgressPercentage;

        /// <summary>
        /// Initializes the instance of class.
        /// </summary>
        /// <param name="driverPath">Driver position.</param>
        /// <param name="progressPercentage">Percentage of progress.</param>
        public RefreshProgressChangedEventArgs(string driverPath, int progressPercentage)
        {
            this.m_DriverPath = driverPath;
            this.m_ProgressPercentage = progressPercentage;
        }

        /// <summary>
        /// Driver position.
        /// </summary>
        public string DriverPath
        {
            get { return this.m_DriverPath; }
        }

        /// <summary>
        /// Percentage of progress.
        /// </summary>
        public int ProgressPercentage
        {
            get { return this.m_ProgressPercentage; }
        }
    }
}
