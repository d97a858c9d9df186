/*
 * Exposes the driver's blank-page deletion setting as a driver property, plus a second driver
 * property for the imprinter behavior that goes with it. That second property is built on the same
 * driver and reached through ImprinterBehavior.
 */
using System.Diagnostics;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixScan {
    public class DeleteBlankPage:DriverProperty<BlankPageDeletionMode> {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly DriverProperty<BlankPageImprinterBehaviorMode> m_BlankPageImprint;

        internal DeleteBlankPage(DriverWrapper driver)
            : base(driver, (int)TagId.MAJOR_BLANK_PAGE_DELETION) {
            m_BlankPageImprint = new DriverProperty<BlankPageImprinterBehaviorMode>(driver,(int)TagId.MAJOR_BLANK_PAGE_DELETION_BEHAVIOR);
        }

        public DriverProperty<BlankPageImprinterBehaviorMode> ImprinterBehavior {
            get { return m_BlankPageImprint; }
        }
    }
}
