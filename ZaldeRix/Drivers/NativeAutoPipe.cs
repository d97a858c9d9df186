/*
 * Opens the auto-pipe part of the native library and sends every call into it through one static
 * lock. Instances on different threads therefore never enter the library at the same moment. The
 * constructor initializes the library under that lock and marks the instance. Dispose or the
 * finalizer then calls the done routine at most once per instance, because the flag is cleared
 * before that call.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading;
using ZaldeRix.PixCore;

namespace ZaldeRix.Drivers
{
    public partial class NativeAutoPipe : IDisposable
    {
        [SuppressUnmanagedCodeSecurity]
        unsafe class NativeMethods      // wraps PixDflt DLL functions
        {
            [DllImport("pixdfltz.dll")]
            public static extern Int32 PixAutoPipeInitEx(Int32 checkDriver);

            [DllImport("pixdfltz.dll")]
            public static extern Int32 PixAutoPipeDone();

            [DllImport("pixdfltz.dll")]
            public static unsafe extern Int32 PixAutoPipeIsis(PixDriverHandle lpDriver, TAGLIST* outTags, sbyte* returnedPipe);
        }

        /// <summary>
        /// Static, so the one lock object is shared by all instances and by the static wrappers
        /// below.
        /// </summary>
        static object m_AutoPipeLock = new Object();

        bool m_Initialized;

        public NativeAutoPipe()
        {
            lock (m_AutoPipeLock)
            {
                // m_Initialized is set only after this line completes, so if it throws, Dispose
                // later finds nothing to undo.
                new RetVal(NativeMethods.PixAutoPipeInitEx(0));     // 0 passed, so don't check drv
                m_Initialized = true;
            }
        }

        static Int32 PixAutoPipeDone()
        {
            Int32 iResult;
            // Enter with Exit in finally releases the lock even when the native call throws, the
            // same as a lock block.
            Monitor.Enter(m_AutoPipeLock);
            try
            {
                iResult = NativeMethods.PixAutoPipeDone();
            }
            finally
            {
                Monitor.Exit(m_AutoPipeLock);
            }
            return iResult;
        }

        static unsafe Int32 PixAutoPipeIsis(PixDriverHandle lpDriver, TAGLIST* outTags, sbyte* returnedPipe)
        {
            Int32 iResult;
            Monitor.Enter(m_AutoPipeLock);
            try
            {
                iResult = NativeMethods.PixAutoPipeIsis(lpDriver, outTags, returnedPipe);
            }
            finally
            {
                Monitor.Exit(m_AutoPipeLock);
            }
            return iResult;
        }

        ~NativeAutoPipe()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            if (!m_Initialized)
                return;
            // Cleared before the library call, so a second Dispose, or the finalizer after
            // Dispose, returns at the check above.
            m_Initialized = false;
            if (disposing)
            {
                // Release disposable objects used by this instance here.
                PixAutoPipeDone();
            }
            else
            {
                // Release unmanaged resources associated with this instance here.
                PixAutoPipeDone();
            }
        }
    }
}
