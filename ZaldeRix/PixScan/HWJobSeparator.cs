/*
 * Wraps the hardware job separation mode so that it counts as supported only when the driver
 * offers more than one value. When unsupported, Value reads as the enum default, and writes are
 * ignored instead of reaching the driver.
 */
using System.Xml.Serialization;

using Diag = System.Diagnostics;

using ZaldeRix.PixCore;
using pixcore = ZaldeRix.PixCore;
using ZaldeRix.PixScan;



namespace ZaldeRix.PixScan {
    public class HWJobSeparator : EnumerableDriverProperty<PixHWJobSepMode> {
        internal HWJobSeparator(DriverWrapper driver)
            : base(driver, (int)TagId.MAJOR_HARDWARE_JOB_SEP_MODE) {
        }

        public new bool Support {
            get { return base.Support && SupportedValues.Values.Count > 1; }
        }

        public new PixHWJobSepMode Value {
            get {
                PixHWJobSepMode result = default(PixHWJobSepMode);
                if (Support) {
                    result = base.Value;
                }
                return result;
            }
            set {
                if (Support) {
                    base.Value = value;
                }
            }
        }
    }
}
