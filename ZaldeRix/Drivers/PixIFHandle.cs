using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace ZaldeRix.Drivers
{
    /// <summary>
    /// A handle of the file format library that callers lock around their calls. The lock is
    /// re-entrant for the owning thread; an Unlock by a thread that no longer holds it (after a
    /// notification released it early) does nothing.
    /// </summary>
    internal abstract class PixIFHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        protected PixIFHandle()
            : base(true)
        {
        }

        public void Lock()
        {
            Monitor.Enter(this);
        }

        public void Unlock()
        {
            if (Monitor.IsEntered(this))
            {
                Monitor.Exit(this);
            }
        }
    }
}
