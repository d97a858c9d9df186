/*
 * Pairs a scanner model name with a clone of the driver information and reports whether that model
 * is connected. It is connected when any connected-scanner string from the information contains
 * the model name.
 */
using System;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixScan
{
    public class ScannerInfo
    {
        #region Fields

        private readonly String m_ScannerModelName;
        private readonly IIsisDriverInformation m_DriverInformation;
        
        #endregion

        #region Constructors

        internal ScannerInfo(String scannerModelName, IIsisDriverInformation driverInformation)
        {
            m_ScannerModelName = scannerModelName;
            m_DriverInformation = (IIsisDriverInformation)driverInformation.Clone();
        }

        #endregion

        #region Properties

        public String ScannerModelName
        {
            get { return m_ScannerModelName; }
        }

        public IIsisDriverInformation DriverInformation
        {
            get { return (IIsisDriverInformation)m_DriverInformation.Clone(); }
        }

        //Connected scanner(s)
        public Boolean IsConnected
        {
            get
            {
                // Each read goes through the cloning getter. The match is a case-sensitive
                // substring test, so model "X" also matches an entry "X-100". A null list gives
                // false.
                String[] connectedScanner = DriverInformation.ConnectedScanners;
                if (connectedScanner != null)
                {
                    foreach (String connSc in connectedScanner)
                    {
                        if (connSc.Contains(ScannerModelName))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        #endregion
    }
}
