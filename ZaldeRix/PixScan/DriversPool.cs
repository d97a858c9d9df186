/*
 * Hands out and takes back driver wrappers through one synchronization queue per concrete wrapper
 * type. The queue for a type is created the first time GetDriver<T> asks for it. A single lock
 * guards the dictionary and every queue call.
 */
using System;
using System.Collections.Generic;

namespace ZaldeRix.PixScan
{
    public class DriversPool
    {
        private readonly object m_Sync = new object();

        private readonly Dictionary<Type, object> m_DriverCollection = new Dictionary<Type, object>();

        internal DriversPool()
        {
        }

        /// <summary>
        /// Getting a free driver from the pool
        /// </summary>
        public T GetDriver<T>() where T : DriverWrapper, new()
        {
            lock (m_Sync)
            {
                if (!m_DriverCollection.ContainsKey(typeof (T)))
                {
                    m_DriverCollection.Add(typeof (T), new DriverSyncronizationQueue<T>());
                }
                var driver = ((DriverSyncronizationQueue<T>)m_DriverCollection[typeof (T)]).GetDriver();
                return driver;
            }
        }

        public void ReleaseDriver<T>(T driver) where T : DriverWrapper, new()
        {
            lock (m_Sync)
            {
                // Disposed drivers are dropped rather than queued. The queue for T must already
                // exist, and only GetDriver<T> creates it; otherwise the dictionary lookup throws
                // KeyNotFoundException.
                if (!driver.IsDisposed)
                {
                    ((DriverSyncronizationQueue<T>) m_DriverCollection[typeof (T)]).ReleaseDriver(driver);
                }
            }
        }
    }
}
