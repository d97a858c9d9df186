/*
 * Controls the driver's scan-ahead mode, with page count and maximum page count as companion
 * properties that read 0 when the driver lacks them. Turning scan-ahead off also discards buffered
 * pages unless the driver reports pause support.
 */
using System;
using Diag = System.Diagnostics;

using ZaldeRix.PixCore;
using pixcore = ZaldeRix.PixCore;
using ZaldeRix.PixScan;


namespace ZaldeRix.PixScan {
    public class ScanAhead : DriverProperty<PixScanAhead> {
        private readonly DriverProperty<int> m_PageCount;
        private readonly DriverProperty<int> m_MaxPageCount;

        internal ScanAhead(DriverWrapper driver)
            : base(driver, (int)TagId.MAJOR_SCAN_ACCELERATION) {
                m_PageCount = new DriverProperty<int>(driver, (int)TagId.MAJOR_SCAN_AHEAD_PAGE_COUNT);
                m_MaxPageCount = new DriverProperty<int>(driver, (int)TagId.MAJOR_SCAN_AHEAD_MAX_PAGE_COUNT);
        }

        public bool Enable {
            get { return Support && Value == PixScanAhead.ePixScanAheadReady; }
            set {
                if (Support) {
                    Value = value ? PixScanAhead.ePixScanAheadReady : PixScanAhead.ePixScanAheadDisabled;
                    // Value is read back after the write, so pages are cleared only if the driver
                    // now holds the disabled state; with pause support they are kept.
                    if (Value == PixScanAhead.ePixScanAheadDisabled && !SupportPause) {
                        Clear();
                    }
                }
            }
        }

        public int PageCount {
            get {
                if (!m_PageCount.Support) {
                    return 0;
                }
                return m_PageCount.Value;
            }
        }

        public int MaxPageCount {
            get {
                if (!m_MaxPageCount.Support) {
                    return 0;
                }
                return m_MaxPageCount.Value;
            }
            // Writes are dropped silently when the driver has no maximum page count tag.
            set {
                if (m_MaxPageCount.Support) {
                    m_MaxPageCount.Value = value;
                }
            }
        }

        public bool SupportPause {
            get {
                // Pause support is one bit in the capabilities tag; a missing tag means no pause
                // support.
                return m_Driver.TagExists(TagId.MAJOR_SCAN_AHEAD_CAPS) && 
                       ((int)m_Driver.GetTag(TagId.MAJOR_SCAN_AHEAD_CAPS).Value & (int)PixScanAheadCaps.ePixScanAheadPauseSupported) == (int)PixScanAheadCaps.ePixScanAheadPauseSupported;
            }
        }

        /// <summary>
        /// Sends the clear-pages general request straight to the underlying driver, with both data
        /// pointers zero.
        /// </summary>
        public void Clear() {
            m_Driver.IsisDriver.Driver.PixMain(CommandId.PixGeneral, new CustomCommand((ushort)PixIntGeneralRequests.ePixClearScanAheadPages, IntPtr.Zero, IntPtr.Zero));
        }
    }
}
