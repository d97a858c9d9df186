using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.Serialization;

namespace ZaldeRix.PixCore
{
    /// <summary>
    /// An abstract class that implements the IDisposable interface.
    /// You can derive from this class to build your own disposable objects.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Is disposed : {IsDisposed}")]
    public abstract class DisposableObject : IDisposable
    {
        /// <summary>
        /// Not serialized, so a deserialized instance always starts as not disposed.
        /// </summary>
        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool m_IsDisposed;

        /// <summary>
        /// Field initializers do not run on deserialization; OnDeserialized recreates this object.
        /// </summary>
        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private object m_SyncRoot = new object();

        /// <summary>
        /// Frees up all managed and unmanaged resources used.
        /// </summary>
        public void Dispose()
        {
            // The lock makes the check and the dispose one step, so concurrent callers run
            // Dispose(true) at most once between them.
            lock (m_SyncRoot)
            {
                if (!m_IsDisposed)
                {
                    // Runs while SyncRoot is held. Overrides must call this base method, because
                    // only it sets the disposed flag; without that, every Dispose call would run
                    // the override again.
                    Dispose(true);
                    // Only called after a real dispose, so an object that was already disposed is
                    // not touched again.
                    GC.SuppressFinalize(this);
                }
            }
        }

        /// <summary>
        /// Called for freeing up all the managed and unmanaged resources.
        /// </summary>
        /// <param name="disposing">
        /// True, if called during the disposing phase. False, if called during finalize phase.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Setting the disposed state to true happens before the code in this base class executes,
            // since we want to ensure that the object is marked as being disposed 
            // before all resources have been freed up.

            m_IsDisposed = true;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value>
        /// <c>True</c> if this instance is disposed; otherwise, <c>false</c>.
        /// </value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsDisposed
        {
            get
            {
                lock (m_SyncRoot)
                {
                    // Read under the same lock as Dispose, so the result reflects a finished
                    // dispose.
                    return m_IsDisposed;
                }
            }
        }

        /// <summary>
        /// Checks this instance to ensure that it has not been disposed of.
        /// This method must be called at the beginning of every method / property 
        /// on this class and derived classes.
        /// </summary>
        protected void CheckDisposed()
        {
            lock (m_SyncRoot)
            {
                // Callers get ObjectDisposedException naming the full runtime type, e.g. "Cannot
                // access a disposed ZaldeRix.PixCore.X."
                if (m_IsDisposed)
                {
                    throw new ObjectDisposedException(
                        GetType().FullName,
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "Cannot access a disposed {0}.",
                            GetType().FullName));
                }
            }
        }

        /// <summary>
        /// This property is to be used for synchronization purposes.
        /// </summary>
        /// <value>The sync root.</value>
        protected object SyncRoot
        {
            get
            {
                // The same object Dispose and CheckDisposed lock on. Derived code that locks on it
                // is serialized with disposal.
                return m_SyncRoot;
            }
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Replaces the null left by deserialization. Without it, every lock in this class
            // would throw ArgumentNullException.
            m_SyncRoot = new object();
        }
    }
}
