/*
 * Exposes one driver tag as a typed property whose reads and writes run through DoAction. DoAction
 * takes a per-instance lock and calls the optional pre-access delegate. It then runs the tag
 * operation and calls the post-access delegate with whatever the pre-access delegate returned,
 * even when the operation throws. This lets callers such as EndorserCounter select a driver
 * context before the access and reset it afterwards.
 */
using System;
using System.Diagnostics;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixScan
{
    /// <summary>
    /// Provides access to driver property by tag id
    /// </summary>
    /// <typeparam name="TValueType">Type of pproperty value</typeparam>
    public class DriverProperty<TValueType>
    {
        #region Implementation

        /// <summary>
        /// Protected so derived property types can reach the same driver and tag inside their own
        /// DoAction calls.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected DriverWrapper m_Driver;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int m_TagId;

        internal DriverProperty(DriverWrapper driver, int tagId)
            : this(driver, tagId, null, null)
        {
        }

        internal DriverProperty(DriverWrapper driver, int tagId, Func<object> preAccessAction, Action<object> postAccessAction)
        {
            m_Driver = driver;
            m_TagId = tagId;
            m_PreAccessAction = preAccessAction;
            m_PostAccessAction = postAccessAction;
        }

        private object PreAccessAction()
        {
            // Without a pre-access delegate the value handed to the post-access delegate is null.
            return m_PreAccessAction == null ? null : m_PreAccessAction();
        }

        private void PostAccessAction(object revertConfig)
        {
            if (m_PostAccessAction != null)
                m_PostAccessAction(revertConfig);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object m_Lock = new object();

        internal void DoAction(Action action)
        {
            lock(m_Lock)
            {
                var revertConfig = PreAccessAction();
                try
                {
                    action();
                }
                finally
                {
                    // Runs in finally so the driver is restored even when the tag call throws.
                    PostAccessAction(revertConfig);
                }
            }
        }

        internal T DoAction<T>(Func<T> func)
        {
            lock(m_Lock)
            {
                var revertConfig = PreAccessAction();
                try
                {
                    return func();
                }
                finally
                {
                    PostAccessAction(revertConfig);
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Func<object> m_PreAccessAction;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Action<object> m_PostAccessAction;

        #endregion

        #region Public interface

        /// <summary>
        /// Indicates that property is supported by the driver
        /// </summary>
        public virtual bool Support
        {
            get
            {
                return DoAction(() => m_Driver.TagExists((TagId)m_TagId));
            }
        }

        /// <summary>
        /// Provides access to value of the driver property
        /// </summary>
        public virtual TValueType Value
        {
            get
            {
                // The cast to TValueType throws if the stored tag value has a different type.
                return DoAction(() => 
                    (TValueType)(m_Driver.GetTag((TagId)m_TagId)).Value);
            }
            set
            {
                DoAction(() => m_Driver.SetTag(new Tag<TValueType>((TagId)m_TagId, value)));
            }
        }

        #endregion
    }
}
