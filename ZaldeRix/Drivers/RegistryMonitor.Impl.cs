using System;
using System.Runtime.InteropServices;

namespace ZaldeRix.Drivers
{
    public partial class RegistryMonitor
    {
        /// <summary>
        /// Starts watching the connected scanners of all types; the callback runs whenever that
        /// list changes. When the monitor cannot start, IsInisialized reports false.
        /// </summary>
        public unsafe RegistryMonitor(RegistryChanged registryChanged)
        {
            m_GCRegChanged = GCHandle.Alloc(registryChanged);
            IntPtr monitor = IntPtr.Zero;
            if (NativeMethods.PixConnectedScannerMonitorStart(&monitor, Marshal.GetFunctionPointerForDelegate(registryChanged),
                    (uint)PIXCONNECTED_ALLSCANNER, IntPtr.Zero))
            {
                m_ConnMonitor = monitor;
            }
        }

        ~RegistryMonitor()
        {
            Dispose(false);
        }

        /// <summary>
        /// Stops the monitor and frees the callback; a second call does nothing.
        /// </summary>
        unsafe void Release()
        {
            if (m_ConnMonitor != IntPtr.Zero)
            {
                IntPtr monitor = m_ConnMonitor;
                NativeMethods.PixConnectedScannerMonitorStop(&monitor);
                m_ConnMonitor = IntPtr.Zero;
            }
            if (m_GCRegChanged.IsAllocated)
            {
                m_GCRegChanged.Free();
            }
        }
    }
}
