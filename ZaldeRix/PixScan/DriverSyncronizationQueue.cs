/*
 * Pools driver wrappers behind a lock. GetDriver hands out a queued instance or constructs a new
 * one, and ReleaseDriver queues an instance for the next caller. Constructor errors are rethrown
 * unwrapped from the TargetInvocationException that new T() raises through reflection.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Collections;

namespace ZaldeRix.PixScan {
    class DriverSyncronizationQueue<T> where T:DriverWrapper,new() {
        private readonly Queue<T> m_Drivers = new Queue<T>(2);
        public T GetDriver() {
            lock (this) {
                try {
                    if (m_Drivers.Count == 0) { 
                        return new T(); 
                    }
                }
                catch (TargetInvocationException e) {
                    if(e.InnerException != null) { throw e.InnerException; }
                    throw;
                }
                return m_Drivers.Dequeue();
            }
        }
        public void ReleaseDriver(T driver) {
            lock (this) {
                m_Drivers.Enqueue(driver);
            }
        }
    }
}
