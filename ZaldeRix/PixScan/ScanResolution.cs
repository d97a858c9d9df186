/*
 * Groups the horizontal and vertical scan resolutions as two rational-valued driver properties.
 */
using System;
using System.Xml.Serialization;

using Diag = System.Diagnostics;

using ZaldeRix.PixCore;
using pixcore = ZaldeRix.PixCore;
using ZaldeRix.PixScan;


namespace ZaldeRix.PixScan {
    public class ScanResolution {
        private readonly EnumerableDriverProperty<pixcore.Rational> m_XResolution;
        private readonly EnumerableDriverProperty<pixcore.Rational> m_YResolution;

        internal ScanResolution(DriverWrapper driver) : this(driver, null, null) { }

        /// <summary>
        /// Both axes receive the same pre- and post-access actions. The one-argument constructor
        /// passes null for both, as Endorser does for version 1 drivers.
        /// </summary>
        internal ScanResolution(DriverWrapper driver, Func<object> preAccessAction, Action<object> postAccessAction) {
            m_XResolution = new EnumerableDriverProperty<pixcore.Rational>(driver, (int)TagId.MINOR_HORZ_RESOLUTION, preAccessAction, postAccessAction);
            m_YResolution = new EnumerableDriverProperty<pixcore.Rational>(driver, (int)TagId.MINOR_VERT_RESOLUTION, preAccessAction, postAccessAction);
        }

        public EnumerableDriverProperty<pixcore.Rational> X {
            get { return this.m_XResolution; }
        }

        public EnumerableDriverProperty<pixcore.Rational> Y {
            get { return this.m_YResolution; }
        }
    }
}
