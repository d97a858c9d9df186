/*
 * Gives typed access to the start, step and digit-count settings of one counter on one endorser.
 * All three properties share the same pre- and post-access delegates. Every read or write
 * therefore first selects this endorser and counter on the driver and afterwards sets the
 * selection back to zero. If the driver lacks the counter index tag, the properties access the
 * tags directly with no selection.
 */
using System.Diagnostics;

namespace ZaldeRix.PixScan
{
    using PixCore;

    public class EndorserCounter
    {
        #region interface

        public DriverProperty<int> CounterStart
        {
            get
            {
                return m_EndorserCounterStart;
            }
        }
        
        public DriverProperty<int> CounterStep
        {
            get
            {
                return m_EndorserCounterStep;
            } 
        }
        
        public DriverProperty<int> CounterDigits
        {
            get
            {
                return m_EndorserCounterDigits;
            }
        }

        #endregion

        #region Implementation

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly DriverWrapper m_Driver;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int m_EndorserIndex;
        private readonly int m_CounterIndex;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly DriverProperty<int> m_EndorserCounterStart;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly DriverProperty<int> m_EndorserCounterStep;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly DriverProperty<int> m_EndorserCounterDigits;
        

        /// <summary>
        /// endorserIndex and counterIndex are stored and used by the delegates as given, with no
        /// range check.
        /// </summary>
        internal EndorserCounter(DriverWrapper driver, EndorserSpecification endorserVersion, int endorserIndex, int counterIndex)
        {
            m_Driver = driver;
            m_EndorserIndex = endorserIndex;
            m_CounterIndex = counterIndex;

            System.Func<object> preAccessAction = null;
            System.Action<object> postAccessAction = null;

            if(m_Driver.TagExists(TagId.InfoDetectCounterStructItemIndex))
            {
                preAccessAction = delegate()
                {
                    // Version1 endorsers get only the counter index; other versions also get the
                    // endorser index, which is set before the counter index.
                    if (endorserVersion != EndorserSpecification.Version1)
                        m_Driver.SetTag(new TagInt(TagId.InfoDetectEndorserStructItemIndex, m_EndorserIndex));
                    m_Driver.SetTag(new TagInt(TagId.InfoDetectCounterStructItemIndex, m_CounterIndex));
                    return null;
                };
                // Resets in reverse order, counter index first, and ignores its argument, which
                // the pre-access delegate always returns as null.
                postAccessAction = delegate(object e)
                {
                    m_Driver.SetTag(new TagInt(TagId.InfoDetectCounterStructItemIndex, 0));

                    if (endorserVersion != EndorserSpecification.Version1)
                        m_Driver.SetTag(new TagInt(TagId.InfoDetectEndorserStructItemIndex, 0));
                };
            }

            // The delegates capture m_Driver and the indices, so each EndorserCounter instance
            // applies its own selection.
            m_EndorserCounterStart = new DriverProperty<int>(driver, (int)TagId.EndorserCounterStart, preAccessAction, postAccessAction);
            m_EndorserCounterStep = new DriverProperty<int>(driver, (int)TagId.EndorserCounterStep, preAccessAction, postAccessAction);
            m_EndorserCounterDigits = new DriverProperty<int>(driver, (int)TagId.EndorserCounterDigits, preAccessAction, postAccessAction);
        }

        #endregion
    }
}
