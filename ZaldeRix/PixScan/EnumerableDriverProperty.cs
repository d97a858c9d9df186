using ZaldeRix.PixCore;
using System;

namespace ZaldeRix.PixScan
{
    /// <summary>
    /// Provides access to driver property by tag id. Can be enumerated to collect and check its supported values
    /// </summary>
    /// <typeparam name="TValueType">Type of pproperty value</typeparam>
    public class EnumerableDriverProperty<TValueType> : DriverProperty<TValueType>
    {
        internal EnumerableDriverProperty(DriverWrapper driver, int tagId)
            : this(driver, tagId, null, null)
        {
        }

        internal EnumerableDriverProperty(DriverWrapper driver, int tagId, Func<object> preAccessAction, Action<object> postAccessAction)
            :base(driver, tagId, preAccessAction, postAccessAction)
        {
        }

        /// <summary>
        /// Collection of driver property supported values. 
        /// Property could be enumerated to collect its supported values
        /// </summary>
        public IChoiceItem SupportedValues
        {
            get
            {
                // Support is checked in its own locked call, so the choice list is requested in a
                // second one.
                return 
                    !Support 
                        ? null 
                        : DoAction(() => m_Driver.GetChoice((TagId)m_TagId));
            }
        }

        /// <summary>
        /// Checks if the value is supported by the driver property. 
        /// </summary>
        /// <returns>True if value is supported by the property, otherwise - False</returns>
        public bool IsValueSupported(TValueType value)
        {
            // False when the tag is not supported by the driver.
            var supportedValues = SupportedValues;
            if (supportedValues == null)
                return false;

            bool result = false;
            // Each supported value must cast to TValueType, or the loop throws.
            foreach (TValueType supportedValue in supportedValues.Values)
            {
                // Compares with Equals; a null supported value throws here.
                if (supportedValue.Equals(value))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
    }
}
