/*
 * Wraps the native pixdfltz.dll scanner library: a monitor handle for connected scanners, a driver
 * install session driven by numbered tags, and scanner lists that turn native driver selections
 * into a collection of driver information. GetScannerDrivers holds PixDflt.m_Lock for the whole
 * refresh. It creates a fresh driver dictionary, lets the subclass fill it through
 * GetDriverDictionary, then builds the result list with GetDriverInfo. Filling means
 * InitSelection, then BuildSelection, which walks the native selection, reports progress through
 * the RefreshDriver callback, calls LoadDrivers and then closes the selection. The
 * available-scanner path temporarily changes the shared PixRegister.BelsaniaDir setting and always
 * restores it in a finally block. A callback that returns false cancels the walk through
 * PixRefreshCanceledException, which GetDriverDictionary catches, so the caller still gets
 * whatever was loaded.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;

namespace ZaldeRix.Drivers
{
    // ========================================================================
    public partial class RegistryMonitor : IDisposable
    {
        /// <summary>
        /// The unchecked cast keeps the all-ones bit pattern of 0xffffffff, which reads as -1 as a
        /// signed int.
        /// </summary>
        static int PIXCONNECTED_ALLSCANNER = (int)unchecked((int)0xffffffff);
        // ====================================================================
        void Destroy ()
        {
            // Releases the native monitor the same way Dispose does.
            Release ();
        }
        /// <summary>
        /// The U1 attribute marshals the result as a single byte when this method is called across
        /// interop.
        /// </summary>
        [return: MarshalAs (UnmanagedType.U1)]
        public bool IsInisialized () {
            // The monitor counts as initialized only while its native handle is nonzero, so a zero
            // handle means it was never started or has been cleared.
            return (m_ConnMonitor != (IntPtr)0);
        }
        // ====================================================================
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose ([MarshalAs (UnmanagedType.U1)] bool disposing)
        {
            // Both branches call Release, so the explicit Dispose path and the finalizer path
            // clean up the native monitor identically.
            if (disposing) {
                Release ();
            } else {
                Release ();
            }
        }
        public void Dispose ()
        {
            this.Dispose (true);
            // Called after cleanup has run, so the runtime does not schedule finalization for this
            // object again.
            GC.SuppressFinalize (this);
        }
        /// <summary>
        /// SuppressUnmanagedCodeSecurity skips the per-call code access security stack walk for
        /// these imports on .NET Framework.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        class NativeMethods
        {
            /// <summary>
            /// Takes the address of the monitor handle, so the native side writes the new handle
            /// straight into the caller's variable.
            /// </summary>
            [DllImport ("pixdfltz.dll")]
            public static unsafe extern bool PixConnectedScannerMonitorStart (IntPtr *connMonitor, IntPtr RegChangedFuncCallBack, uint iScanType, IntPtr pvCustomParam);

            [DllImport ("pixdfltz.dll")]
            public static unsafe extern void PixConnectedScannerMonitorStop (IntPtr *connMonitor);
        }
        // ====================================================================
        GCHandle m_GCRegChanged;

        /// <summary>
        /// Native monitor handle. IsInisialized treats a nonzero value as a running monitor.
        /// </summary>
        IntPtr m_ConnMonitor;
    }
    // ========================================================================
    public partial class ScanDriverInstaller
    {
        // ====================================================================
        public ZaldeRix.PixCore.ScannerInstallBreakReason InstallDone ()
        {
            // Starts from the enum's zero value; only a native return of exactly 50 turns it into
            // RebootRequired. For example, a return of 0 or 1 yields the zero value.
            ZaldeRix.PixCore.ScannerInstallBreakReason rslt = 0;
            ZaldeRix.PixCore.ScannerInstallBreakReason tmp;
            if (50 == ScanDriverInstaller.NativeMethods.PixInstallDriverDone ((long)m_hInstall)) {
                tmp = ZaldeRix.PixCore.ScannerInstallBreakReason.RebootRequired;
            } else {
                tmp = rslt;
            }
            rslt = tmp;
            return rslt;
        }
        // ====================================================================
        public ZaldeRix.PixCore.ScannerInstallBreakReason BreakReason {
            get {
                // Returns the stored field, which is separate from the value that InstallDone
                // computes and returns.
                return this.m_BreakReason;
            }
        }
        // ====================================================================
        public string GetTitle ()
        {
            // Reads the installer string stored under tag 103 through GetInstallString.
            return this.GetInstallString (103);
        }
        // ====================================================================
        public void SetYesNoAnswer ([MarshalAs (UnmanagedType.U1)] bool answer)
        {
            int val;
            // Maps the answer to 1 for yes and 0 for no before it is written under tag 299.
            if (answer) {
                val = 1;
            } else {
                val = 0;
            }
            ScanDriverInstaller.NativeMethods.PixInstallDriverSetLong ((long)m_hInstall, 299, val);
            // Tag 199 is set to 1 only after the answer has been written, so the answer is already
            // in place when that tag changes.
            ScanDriverInstaller.NativeMethods.PixInstallDriverSetLong ((long)m_hInstall, 199, 1);
        }
        // ====================================================================
        public void SetRequestedString (string @string)
        {
            // The text is marshaled as an ANSI LPStr, so characters outside the current code page
            // may not survive the conversion.
            ScanDriverInstaller.NativeMethods.PixInstallDriverSetAscii ((long)m_hInstall, 499, @string);
        }
        // ====================================================================
        [SuppressUnmanagedCodeSecurity]
        class NativeMethods
        {
            /// <summary>
            /// Writes the new install handle through pidh and takes the driver name as an ANSI
            /// string.
            /// </summary>
            [DllImport ("pixdfltz.dll")]
            public static unsafe extern int PixInstallDriverInit (long *pidh, [MarshalAs (UnmanagedType.LPStr)] string driver);

            [DllImport ("pixdfltz.dll")]
            public static extern int PixInstallDriverStep (long hInstall);

            [DllImport ("pixdfltz.dll")]
            public static extern int PixInstallDriverDone (long hInstall);

            [DllImport ("pixdfltz.dll")]
            public static extern int PixInstallDriverSetLong (long hInstall, int tag, int value);

            /// <summary>
            /// Writes the tag's value through the supplied pointer; the return value is the call's
            /// status.
            /// </summary>
            [DllImport ("pixdfltz.dll")]
            public static unsafe extern int PixInstallDriverGetLong (long hInstall, int tag, int *value);

            /// <summary>
            /// Copies the tag's text into a caller-owned unmanaged buffer whose size is given by
            /// length.
            /// </summary>
            [DllImport ("pixdfltz.dll")]
            public static extern int PixInstallDriverGetAscii (long hInstall, int tag, IntPtr buffer, int length);

            [DllImport ("pixdfltz.dll")]
            public static extern int PixInstallDriverSetAscii (long hInstall, int tag, [MarshalAs (UnmanagedType.LPStr)] string buffer);
        }
        // ====================================================================
        long m_hInstall;

        /// <summary>
        /// Break reason exposed by the BreakReason property.
        /// </summary>
        ZaldeRix.PixCore.ScannerInstallBreakReason m_BreakReason;
    }
    // ========================================================================
    public abstract partial class BaseScannersList
    {
        // ====================================================================
        protected static string INI_APPNAME = "Scanner";
        // ====================================================================
        protected static string INI_DRIVER = "Driver";
        // ====================================================================
        protected static string INI_MODEL = "Model";
        // ====================================================================
        protected static string CONFIGURED = "Setup";
        // ====================================================================
        protected class DriverInfo
        {
            /// <summary>
            /// Records the driver path, reads its file version from disk through
            /// Proxy.GetFileVersion, and starts with an empty model list.
            /// </summary>
            public DriverInfo (string path)
            {
                fullPath = path;
                // The version may be null; LoadSingleDriver compares versions only when both are
                // non-null.
                version = Proxy.GetFileVersion (path);
                models = new System.Collections.Generic.List<string> ();
            }
            public string fullPath {
                get;
                set;
            }

            public System.Collections.Generic.List<string> models {
                get;
                set;
            }

            /// <summary>
            /// Used by LoadSingleDriver to keep the newest copy of a driver that appears under more
            /// than one path.
            /// </summary>
            public System.Version version {
                get;
                set;
            }
        }
        // ====================================================================
        protected class PixRefreshCanceledException : ZaldeRix.PixCore.PixException
        {
            /// <summary>
            /// Thrown by BuildSelection after cleanup when the refresh callback asks to stop, and
            /// caught by the subclasses' GetDriverDictionary.
            /// </summary>
            public PixRefreshCanceledException () : base() {}
        }
        // ====================================================================
        protected IntPtr m_Selection;

        /// <summary>
        /// Denominator for the progress percent. SendNotifyIfNeeded raises it if more drivers
        /// arrive than predicted.
        /// </summary>
        protected int m_TotalDriversCount;

        /// <summary>
        /// Number of driver names reported so far. It is reset once per GetDriverDictionary, so for
        /// the available list it keeps counting across both builds.
        /// </summary>
        protected int m_DriversCount;

        /// <summary>
        /// May be null, which turns off both progress reports and cancellation. A false return from
        /// the callback requests cancellation.
        /// </summary>
        protected RefreshDriver m_RefreshCallback;

        /// <summary>
        /// Driver name to driver information, matched case-insensitively with the current culture;
        /// GetScannerDrivers recreates it on each call.
        /// </summary>
        protected System.Collections.Generic.Dictionary<string, DriverInfo> m_Drivers;

        protected System.Collections.Generic.List<ZaldeRix.PixCore.IIsisDriverInformation> m_DriverInformations;
        // ====================================================================
        protected BaseScannersList (RefreshDriver refreshCallback)
        {
            // The callback is the only per-instance setup; the driver collections are created
            // later by GetScannerDrivers.
            m_RefreshCallback = refreshCallback;
        }
        // ====================================================================
        protected abstract int SelectionInit (ref IntPtr selection);

        /// <summary>
        /// BuildSelection keeps calling this while it returns PIX_SUCCESS, reading the next driver
        /// name from the buffer after each success.
        /// </summary>
        protected abstract PixDflt.Errors SelectionBuild (ref IntPtr selection, System.Text.StringBuilder driverNameBuffer, int bufferLength);

        protected abstract void SelectionDone (ref IntPtr selection);

        protected abstract unsafe PixDflt.Errors IterateInit (ref IntPtr selection, ref IntPtr iteration, PIXDRIVERINFO *drvInfo);

        protected abstract unsafe PixDflt.Errors IterateNext (ref IntPtr iteration, PIXDRIVERINFO *drvInfo);

        protected abstract void IterateDone (ref IntPtr iteration);

        protected abstract void GetDriverDictionary ();
        // ====================================================================
        protected void LoadSingleDriver (string fullPath, string modelName, string drvName)
        {
            // The first time a driver name appears, its path, version and this model are stored.
            if (!m_Drivers.ContainsKey (drvName)) {
                m_Drivers[drvName] = new DriverInfo (fullPath);
                m_Drivers[drvName].models.Add (modelName);
                return;
            }
            DriverInfo oldDrv = m_Drivers[drvName];
            // A fresh DriverInfo is built even when the path matches, which reads the file version
            // from disk again.
            DriverInfo newDrv = new DriverInfo (fullPath);
            if (newDrv == null || oldDrv == null) {
                return;
            }
            // Paths are compared case-insensitively. With the same path the model is only added if
            // new; with a different path the newer version wins.
            if ((0 != string.Compare (newDrv.fullPath, oldDrv.fullPath, true))) {
                if ((null != newDrv.version) && (null != oldDrv.version) && (newDrv.version > oldDrv.version)) {
                    // Replacement starts a new model list holding only this model. Example: "X"
                    // stored at path A, version 1.0, models M1 and M2; path B at version 2.0 with
                    // model M3 replaces it with models [M3]. Path B at 0.9, or with a null
                    // version, is ignored.
                    m_Drivers[drvName] = newDrv;
                    m_Drivers[drvName].models.Add (modelName);
                }
            } else if (!m_Drivers[drvName].models.Contains (modelName)) {
                // Guards against duplicate model names when the same driver file is reported
                // again.
                m_Drivers[drvName].models.Add (modelName);
            }
        }
        // ====================================================================
        protected virtual int InitSelection ()
        {
            IntPtr tmp_m_Selection;
            tmp_m_Selection = IntPtr.Zero;
            // SelectionInit writes the native selection handle through the ref argument and
            // returns the driver count the native side reports.
            int totalPixDrivers = this.SelectionInit (ref tmp_m_Selection);
            // Stored so that BuildSelection can later walk the same selection.
            m_Selection = tmp_m_Selection;
            return totalPixDrivers;
        }
        // ====================================================================
        protected virtual void BuildSelection ()
        {
            System.Text.StringBuilder driverNameBuffer;
            bool refreshCanceled = false;
            {
                // A local copy of the handle is passed by ref to every build call and to
                // SelectionDone.
                IntPtr selection = m_Selection;
                // A 260-character buffer is allocated, and the same size is passed as the length
                // on every build call.
                driverNameBuffer = new System.Text.StringBuilder (260);
                try {
                    if ((PixDflt.Errors.PIX_SUCCESS == this.SelectionBuild (ref selection, driverNameBuffer, 260))) {
                        do {
                            // Progress is reported before the count is incremented, so the first
                            // name reports 0 percent. With a total of 4, the reports are 0, 25, 50
                            // and 75, and GetDriverDictionary sends the final 100.
                            if (refreshCanceled = this.SendNotifyIfNeeded (m_DriversCount, driverNameBuffer)) {
                                break;
                            }
                            m_DriversCount++;
                        } while ((PixDflt.Errors.PIX_SUCCESS == this.SelectionBuild (ref selection, driverNameBuffer, 260)));
                    }
                    // Runs after the loop even when it was cancelled, so whatever was collected is
                    // loaded before the selection is closed.
                    this.LoadDrivers ();
                } finally {
                    // The selection is always released, including when LoadDrivers or a callback
                    // throws.
                    this.SelectionDone (ref selection);
                }
            }
            if (refreshCanceled) {
                // Cancellation is raised only after loading and cleanup have finished.
                throw new PixRefreshCanceledException ();
            }
        }
        // ====================================================================
        [return: MarshalAs (UnmanagedType.U1)]
        protected bool SendNotifyIfNeeded (int driversCount, System.Text.StringBuilder driverPathBuffer)
        {
            bool shouldStop = false;
            if (null != m_RefreshCallback) {
                // If more names arrive than the predicted total, the total is raised to the
                // current count. Example: total 3 and count 5 gives a total of 5 and 100 percent,
                // never more.
                if (m_TotalDriversCount < driversCount) {
                    m_TotalDriversCount = driversCount;
                }
                // Integer division truncates the percent, and a false return from the callback
                // means stop.
                shouldStop = !m_RefreshCallback (driverPathBuffer.ToString (), driversCount * 100 / m_TotalDriversCount);
            }
            return shouldStop;
        }
        // ====================================================================
        public System.Collections.Generic.List<ZaldeRix.PixCore.IIsisDriverInformation> GetScannerDrivers ()
        {
            // The same lock guards ScannerDriversCount, which takes it again on this thread during
            // GetDriverDictionary; Monitor locks allow that re-entry.
            lock (PixDflt.m_Lock) {
                // A new dictionary on each call discards the drivers gathered by the previous
                // refresh.
                m_Drivers = new System.Collections.Generic.Dictionary<string, DriverInfo> (System.StringComparer.CurrentCultureIgnoreCase);
                this.GetDriverDictionary ();
                // The list is created before GetDriverInfo runs, and the same instance is returned
                // after that call.
                m_DriverInformations = new System.Collections.Generic.List<ZaldeRix.PixCore.IIsisDriverInformation> ();
                this.GetDriverInfo ();
                return m_DriverInformations;
            }
        }
    }
    // ========================================================================
    public class AvailableScannersList : BaseScannersList
    {
        // ====================================================================
        int m_dirId;

        /// <summary>
        /// Directory passed with m_dirId to the native selection; null selects the default
        /// location.
        /// </summary>
        string m_CustomDirectory;
        // ====================================================================
        void InitAndBuildAvailableScannersList (int dirId, string customDirectory)
        {
            // These fields must be set before InitSelection, because SelectionInit reads them.
            m_dirId = dirId;
            m_CustomDirectory = customDirectory;
            // The count returned here is ignored; the progress total comes from
            // ScannerDriversCount.
            this.InitSelection ();
            this.BuildSelection ();
        }
        // ====================================================================
        [return: MarshalAs (UnmanagedType.U1)]
        bool IsDefaultBelsaniaDir ()
        {
            // Both paths are made full and compared without case, so a trailing separator or a
            // ".." segment still matches the BELSANIA folder beside the system directory.
            bool rslt = (0 == string.Compare (System.IO.Path.GetFullPath (PixRegister.BelsaniaDir), System.IO.Path.GetFullPath (System.IO.Path.Combine ((System.IO.Path.Combine (System.Environment.SystemDirectory, "..")), "BELSANIA\\")), true));
            return rslt;
        }
        // ===================================================================
        int ScannerDriversCount {
            get {
                lock (PixDflt.m_Lock) {
                    // The current setting is saved because the non-default branch clears it; the
                    // finally block puts it back.
                    string oldDrvDir = PixRegister.BelsaniaDir;
                    try {
                        int drvsCount;
                        IntPtr selection = IntPtr.Zero;
                        // For the default folder, a single type-0 selection is counted. Otherwise
                        // the custom folder (type 1) and the default (type 0) are both counted and
                        // added: for example, 3 plus 5 gives 8.
                        if (this.IsDefaultBelsaniaDir ()) {
                            drvsCount = AvailableScannersList.NativeMethods.PixSelectionInit (ref selection, 0, null);
                            // Each count-only selection is closed right after it is opened; only
                            // its driver count is kept.
                            AvailableScannersList.NativeMethods.PixSelectionDone (ref selection);
                        } else {
                            drvsCount = AvailableScannersList.NativeMethods.PixSelectionInit (ref selection, 1, PixRegister.BelsaniaDir);
                            AvailableScannersList.NativeMethods.PixSelectionDone (ref selection);
                            // Cleared before the type-0 count, in the same order
                            // GetDriverDictionary uses for its builds.
                            PixRegister.BelsaniaDir = null;
                            drvsCount += AvailableScannersList.NativeMethods.PixSelectionInit (ref selection, 0, null);
                            AvailableScannersList.NativeMethods.PixSelectionDone (ref selection);
                        }
                        return drvsCount;
                    } finally {
                        // Restores the setting even if a native call throws.
                        PixRegister.BelsaniaDir = oldDrvDir;
                    }
                }
            }
        }
        // ====================================================================
        [SuppressUnmanagedCodeSecurity]
        class NativeMethods
        {
            /// <summary>
            /// Returns the number of drivers in the new selection, which the callers use as a
            /// count.
            /// </summary>
            [DllImport ("pixdfltz.dll")]
            public static extern int PixSelectionInit (ref IntPtr selection, int selectionType, [MarshalAs (UnmanagedType.LPStr)] string directory);

            [DllImport ("pixdfltz.dll")]
            public static extern PixDflt.Errors PixSelectionBuild (ref IntPtr selection, System.Text.StringBuilder driverNameBuffer, int bufferLength);

            [DllImport ("pixdfltz.dll")]
            public static extern void PixSelectionDone (ref IntPtr selection);

            [DllImport ("pixdfltz.dll")]
            public static unsafe extern PixDflt.Errors PixSelectionIterateInit (ref IntPtr selection, ref IntPtr iteration, PIXDRIVERINFO *drvInfo);

            [DllImport ("pixdfltz.dll")]
            public static unsafe extern PixDflt.Errors PixSelectionIterateNext (ref IntPtr iteration, PIXDRIVERINFO *drvInfo);

            [DllImport ("pixdfltz.dll")]
            public static extern void PixSelectionIterateDone (ref IntPtr iteration);

            public NativeMethods ()
            {
            }
        }
        // ===================================================================
        protected override int SelectionInit (ref IntPtr selection)
        {
            // Uses the selection type and directory stored by InitAndBuildAvailableScannersList.
            return AvailableScannersList.NativeMethods.PixSelectionInit (ref selection, m_dirId, m_CustomDirectory);
        }
        // ===================================================================
        protected override PixDflt.Errors SelectionBuild (ref IntPtr selection, System.Text.StringBuilder driverNameBuffer, int bufferLength)
        {
            return AvailableScannersList.NativeMethods.PixSelectionBuild (ref selection, driverNameBuffer, bufferLength);
        }
        // ===================================================================
        protected override void SelectionDone (ref IntPtr selection)
        {
            AvailableScannersList.NativeMethods.PixSelectionDone (ref selection);
        }
        // ===================================================================
        protected override unsafe PixDflt.Errors IterateInit (ref IntPtr selection, ref IntPtr iteration, PIXDRIVERINFO *drvInfo)
        {
            // Plain forwarding to the native iteration over the selection's driver entries.
            return AvailableScannersList.NativeMethods.PixSelectionIterateInit (ref selection, ref iteration, drvInfo);
        }
        // ===================================================================
        protected override unsafe PixDflt.Errors IterateNext (ref IntPtr iteration, PIXDRIVERINFO *drvInfo)
        {
            return AvailableScannersList.NativeMethods.PixSelectionIterateNext (ref iteration, drvInfo);
        }
        // ===================================================================
        protected override void IterateDone (ref IntPtr iteration)
        {
            AvailableScannersList.NativeMethods.PixSelectionIterateDone (ref iteration);
        }
        // ===================================================================
        protected override void GetDriverDictionary ()
        {
            // The setting is saved here because the non-default branch clears it between the two
            // builds.
            string oldDrvDir = PixRegister.BelsaniaDir;
            try {
                m_TotalDriversCount = ScannerDriversCount;
                // Reset once, so in the two-folder case progress continues from the first build
                // into the second instead of restarting at zero.
                m_DriversCount = 0;
                if (this.IsDefaultBelsaniaDir ()) {
                    InitAndBuildAvailableScannersList (0, null);
                } else {
                    // The custom folder is built first, then the setting is cleared and the
                    // default selection is built into the same dictionary, where LoadSingleDriver
                    // settles name clashes by version.
                    InitAndBuildAvailableScannersList (1, PixRegister.BelsaniaDir);
                    PixRegister.BelsaniaDir = null;
                    InitAndBuildAvailableScannersList (0, null);
                }
                // The final 100 percent report is skipped on cancellation, because the exception
                // jumps past it. A cancellation in the first build also skips the second build.
                if (null != m_RefreshCallback) {
                    m_RefreshCallback (System.String.Empty, 100);
                }
            } catch (PixRefreshCanceledException) {
                if (NativeTracer.Tracer.Enabled ()) {
                    NativeTracer.Tracer.Info ("Refreshing of the scanner list was canceled.");
                }
            } finally {
                // Always restores the BelsaniaDir value saved at the start.
                PixRegister.BelsaniaDir = oldDrvDir;
            }
        }
        // ====================================================================
        public AvailableScannersList (RefreshDriver refreshCallback) : base (refreshCallback) {}
    }
    // ========================================================================
    public class ConnectedScannersList : BaseScannersList
    {
        // ====================================================================
        protected override int SelectionInit (ref IntPtr selection)
        {
            // The scan type value is passed to the native init as given; the returned count
            // becomes the progress total.
            return ConnectedScannersList.NativeMethods.PixSelectionConnectedInit (ref selection, 65535u);
        }
        // ====================================================================
        protected override PixDflt.Errors SelectionBuild (ref IntPtr selection, System.Text.StringBuilder driverNameBuffer, int bufferLength)
        {
            return ConnectedScannersList.NativeMethods.PixSelectionConnectedBuild (ref selection, driverNameBuffer, bufferLength);
        }
        // ====================================================================
        protected override void SelectionDone (ref IntPtr selection)
        {
            ConnectedScannersList.NativeMethods.PixSelectionConnectedDone (ref selection);
        }
        // ====================================================================
        protected override unsafe PixDflt.Errors IterateInit (ref IntPtr selection, ref IntPtr iteration, PIXDRIVERINFO *drvInfo)
        {
            return ConnectedScannersList.NativeMethods.PixSelectionIterateConnectedInit (ref selection, ref iteration, drvInfo);
        }
        // ====================================================================
        protected override unsafe PixDflt.Errors IterateNext (ref IntPtr iteration, PIXDRIVERINFO *drvInfo)
        {
            return ConnectedScannersList.NativeMethods.PixSelectionIterateConnectedNext (ref iteration, drvInfo);
        }
        // ====================================================================
        protected override void IterateDone (ref IntPtr iteration)
        {
            ConnectedScannersList.NativeMethods.PixSelectionIterateConnectedDone (ref iteration);
        }
        // ====================================================================
        protected override void GetDriverDictionary ()
        {
            // Saves and restores BelsaniaDir in the same way as the available list.
            string oldDrvDir = PixRegister.BelsaniaDir;
            try {
                // Here the total comes from the same selection that is then walked, so no separate
                // counting pass is needed.
                m_TotalDriversCount = this.InitSelection ();
                m_DriversCount = 0;
                // Walks the selection that InitSelection just opened; BuildSelection closes it.
                this.BuildSelection ();
                if (null != m_RefreshCallback) {
                    m_RefreshCallback (System.String.Empty, 100);
                }
            } catch (PixRefreshCanceledException) {
                if (NativeTracer.Tracer.Enabled ()) {
                    NativeTracer.Tracer.Info ("Refreshing of the scanner list was canceled.");
                }
            } finally {
                PixRegister.BelsaniaDir = oldDrvDir;
            }
        }
        // ====================================================================
        [SuppressUnmanagedCodeSecurity]
        class NativeMethods
        {
            [DllImport ("pixdfltz.dll")]
            public static extern int PixSelectionConnectedInit (ref IntPtr selection, uint scnType);

            [DllImport ("pixdfltz.dll")]
            public static extern PixDflt.Errors PixSelectionConnectedBuild (ref IntPtr selection, System.Text.StringBuilder driverNameBuffer, int bufferLength);

            [DllImport ("pixdfltz.dll")]
            public static extern void PixSelectionConnectedDone (ref IntPtr selection);

            [DllImport ("pixdfltz.dll")]
            public static unsafe extern PixDflt.Errors PixSelectionIterateConnectedInit (ref IntPtr selection, ref IntPtr iteration, PIXDRIVERINFO *drvInfo);

            [DllImport ("pixdfltz.dll")]
            public static unsafe extern PixDflt.Errors PixSelectionIterateConnectedNext (ref IntPtr iteration, PIXDRIVERINFO *drvInfo);

            [DllImport ("pixdfltz.dll")]
            public static extern void PixSelectionIterateConnectedDone (ref IntPtr iteration);

            public NativeMethods ()
            {
            }
        }
        // ====================================================================
        public ConnectedScannersList (RefreshDriver refreshCallback) : base (refreshCallback) {}
    }
    // ========================================================================
    [System.Security.SuppressUnmanagedCodeSecurity]
    public class STINativeMethods
    {
        private static uint STI_VERSION = (uint)0x01000002;
        // ====================================================================
        [DllImport ("kernel32.dll")]
        private static extern IntPtr GetModuleHandleW ([MarshalAs (UnmanagedType.LPWStr)] string moduleName);

        /// <summary>
        /// Sti.dll's Unicode creation call returns the Still Image COM interface through the out
        /// parameter; punkOuter is the COM aggregation outer object.
        /// </summary>
        [DllImport ("Sti.dll", CharSet = CharSet.Unicode)]
        private static extern int StiCreateInstanceW (IntPtr hinst, int dwVer, [MarshalAs (UnmanagedType.Interface)] out IStillImage ppSti, [MarshalAs (UnmanagedType.IUnknown)] Object punkOuter);
        // ====================================================================
        public static System.Collections.ArrayList GetIsisDriverNames ()
        {
            // Returns a new, empty ArrayList on every call.
            return new System.Collections.ArrayList ();
        }
        // ====================================================================
        private static string STI_DEVICE_VALUE_TWAIN_NAME = "TwainDS";
        // ====================================================================
        private static string STI_DEVICE_VALUE_ISIS_NAME = "ISISDriverName";
    }
}
