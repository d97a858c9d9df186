using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using ZaldeRix.PixCore;
using ZaldeRix.Drivers;
using System.Collections.ObjectModel;

namespace ZaldeRix.PixScan
{
    /// <summary>
    /// Keeps list of available drivers. Provides methods to get driver and install new drivers.
    /// </summary>
    public static class ScanDriversManager
    {
        /// <summary>
        /// Cache of loaded drivers, keyed by driver name plus platform, so one driver name can hold
        /// a separate instance per platform.
        /// </summary>
        private class ScannersDictionary
        {
            /// <summary>
            /// Keys match without regard to case under the current culture, so "Scan" and "scan"
            /// find the same driver.
            /// </summary>
            private Dictionary<string, ScanDriver> m_Scanners = new Dictionary<string, ScanDriver>(StringComparer.CurrentCultureIgnoreCase);

            public IEnumerable<KeyValuePair<string, ScanDriver>> Drivers { get { return m_Scanners; } }

            public void Clear()
            {
                m_Scanners.Clear();
            }


            public void AddValue(string driverName, DriverPlatform platform, ScanDriver driver)
            {
                string key = MakeKey(driverName, platform);
                // Adding under an existing key replaces the cached driver without disposing the
                // old one.
                m_Scanners[key] = driver;
            }

            public ScanDriver GetValue(string driverName, DriverPlatform platform)
            {
                string key = MakeKey(driverName, platform);
                // Throws KeyNotFoundException when no driver is cached for this name and platform;
                // callers add a driver first.
                return m_Scanners[key];
            }

            public bool TryGetValue(string driverName, DriverPlatform platform, out ScanDriver driver)
            {
                string key = MakeKey(driverName, platform);
                bool result = m_Scanners.TryGetValue(key, out driver);
                // A disposed driver counts as absent and is dropped from the cache, so callers
                // never get back a dead instance.
                if (result && driver != null && driver.IsDisposed)
                {
                    m_Scanners.Remove(key);
                    driver = null;
                    result = false;
                }
                return result;
            }

            private string MakeKey(string driverName, DriverPlatform platform)
            {
                // The platform name is appended straight to the driver name, for example "drvA"
                // and x64 give "drvAx64".
                return driverName + platform.ToString();
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private static readonly object m_StaticLock = new object();

        /// <summary>
        /// Both lists are replaced whole on refresh and never changed in place, so a
        /// ReadOnlyCollection handed out earlier keeps showing the old contents.
        /// </summary>
        private static List<ScannerInfo> m_AvailableScanners = new List<ScannerInfo>();
        private static List<ScannerInfo> m_ConnectedScanners = new List<ScannerInfo>();
        private static readonly ScannersDictionary m_Scanners = new ScannersDictionary();
        /// <summary>
        /// These flags make the first read of each list load it; changing UseThunk clears them so
        /// the next read loads it again.
        /// </summary>
        private static bool m_IsAvailableRefreshed = false;
        private static bool m_IsConnectedRefreshed = false;
        private static bool m_UseThunk = false;

        //member to register notification
        private static readonly RegistryMonitor m_RegestryMonitor = new RegistryMonitor(new RegistryChanged(OnConnectedScannerListChanged));

        ///<summary>
        ///Returns ScannerInfo object that describes scanner model
        ///</summary>
        ///<param name="modelName">Scanner model name as it is shown in list of available driver/scannner</param>
        ///<returns>ScannerInfo object for @modelName scanner model.
        ///If model is not found null is returned
        ///</returns>
        public static ScannerInfo GetScannerInfo(string modelName)
        {
            ScannerInfo sInfo = null;

            // Reads the installed list without the lock and without refreshing first, so nothing
            // is found until that list has been loaded.
            foreach (ScannerInfo pInfo in m_AvailableScanners)
            {
                if (String.Compare(pInfo.ScannerModelName, modelName, true) == 0)
                {
                    sInfo = pInfo;
                    break;
                }
            }
            return sInfo;
        }

        /// <summary>
        /// Checks if possible to use thunk
        /// </summary>
        /// <returns>True if thunk can be used, otherwise returns false</returns>
        public static bool ThunkExists()
        {
            return ThunkWrapper.ThunkExists();
        }

        /// <summary>
        /// Gets or sets whether thunk drivers are used
        /// </summary>
        public static bool UseThunk
        {
            get
            {
                return m_UseThunk;
            }
            set
            {
                m_UseThunk = value;

                // The thunk setting decides which drivers are listed, so both lists must be
                // rebuilt on next access.
                m_IsAvailableRefreshed = false;
                m_IsConnectedRefreshed = false;
            }
        }

        /// <summary>
        /// Unloads all loaded drivers
        /// </summary>
        public static void UnloadDrivers()
        {
            lock (m_StaticLock)
            {
                // Disposal errors are only traced, so one failing driver does not stop the rest
                // from unloading.
                foreach (KeyValuePair<string, ScanDriver> x in m_Scanners.Drivers)
                {
                    try
                    {
                        x.Value.Dispose();
                    }
                    catch
                    {
                        if (PixScanTracer.Trace.Enabled())
                            PixScanTracer.Trace.Warning("Driver {0} is not correctly unloaded", x.Key);
                    }
                }
                m_Scanners.Clear();
                // The thunk goes after its drivers, since thunk drivers may still depend on it
                // while they are disposed.
                ThunkWrapper.DisposeThunk();
            }
        }

        ///<summary>
        ///Returns ScanDriver object by it's name.
        ///</summary>
        ///<remarks>
        ///Driver will be initilized
        ///</remarks>
        /// <param name="name">Scan driver name</param>
        /// <returns>ScanDriver in case of driver was loaded successfully</returns>
        public static ScanDriver GetDriver(string name)
        {
            return GetDriverWithModelName(name, String.Empty, false, ThunkWrapper.DefaultDriverPlatform);
        }


        ///<summary>
        ///Returns ScanDriver object by it's name.
        ///</summary>
        /// <param name="name">Scan driver name</param>
        /// <param name="delayInitializing">If true, driver will be loaded but will not be initialized
        /// After driver is loaded user should call BeginInitialize() to initilize driver</param>
        /// <returns>ScanDriver in case of driver was loaded successfully</returns>
        public static ScanDriver GetDriver(string name, bool delayInitializing)
        {
            return GetDriverWithModelName(name, String.Empty, delayInitializing, ThunkWrapper.DefaultDriverPlatform);
        }

        ///<summary>
        ///Returns ScanDriver object by it's name.
        ///</summary>
        /// <param name="name">Scan driver name</param>
        /// <param name="delayInitializing">If true, driver will be loaded but will not be initialized
        /// After driver is loaded user should call BeginInitialize() to initilize driver</param>
        /// <param name="driverPlatform">Defines on which platform load scan driver</param>
        /// <returns>ScanDriver in case of driver was loaded successfully</returns>
        public static ScanDriver GetDriver(string name, bool delayInitializing, DriverPlatform driverPlatform)
        {
            return GetDriverWithModelName(name, String.Empty, delayInitializing, driverPlatform);
        }

        ///<summary>
        ///Returns ScanDriver object by driver and model names.
        ///</summary>
        /// <param name="driverName">Scan driver name</param>
        /// <param name="modelName">Scanner model name</param>
        /// <param name="delayInitializing">If true, driver will be loaded but will not be initialized
        /// After driver is loaded user should call BeginInitialize() to initilize driver</param>
        /// <returns>ScanDriver in case of driver was loaded successfully</returns>
        public static ScanDriver GetDriver(string driverName, string modelName, bool delayInitializing)
        {
            return GetDriver(driverName, modelName, delayInitializing, ThunkWrapper.DefaultDriverPlatform);
        }

        ///<summary>
        ///Returns ScanDriver object by driver and model names.
        ///</summary>
        /// <param name="driverName">Scan driver name</param>
        /// <param name="modelName">Scanner model name</param>
        /// <param name="delayInitializing">If true, driver will be loaded but will not be initialized.
        /// After driver is loaded user should call BeginInitialize() to initilize driver</param>
        /// <param name="driverPlatform">Defines on which platform load scan driver</param>
        /// <returns>ScanDriver in case of driver was loaded successfully</returns>
        public static ScanDriver GetDriver(string driverName, string modelName, bool delayInitializing, DriverPlatform driverPlatform)
        {
            lock (m_StaticLock)
            {
                ScanDriver driver;
                // A cached driver is reused only when its model name matches exactly
                // (case-sensitive); otherwise a fresh one is built below.
                if (m_Scanners.TryGetValue(driverName, driverPlatform, out driver) && driver.ScannerName.CompareTo(modelName) == 0)
                    return driver;

                // 32 bit process does not support 64 bit scanner driver.
                if (IntPtr.Size == 4 && driverPlatform == DriverPlatform.x64)
                {
                    throw new ArgumentException(resources.IncompatibleDriver);
                }

                IIsisDriver nativeDriver;
                // Drivers for a platform other than the process's own go through the thunk; the
                // rest load natively.
                if (driverPlatform != ThunkWrapper.DefaultDriverPlatform)
                    nativeDriver = ThunkWrapper.GetThunkDriver(driverName, modelName, false, driverPlatform);
                else
                    nativeDriver = new NativeDriver(driverName);

                // Check whether the specified model is available.
                try
                {
                    // This temporary instance only checks that the driver lists the model. The
                    // finally disposes nativeDriver even when the check throws.
                    using (BaseIsisDriver drv = new BaseIsisDriver(nativeDriver, true))
                    {
                        IIsisDriverInformation drvInfo = drv.DriverInfo;
                        // An empty model name passes only if the driver lists an empty string
                        // among its models.
                        if (Array.IndexOf(drvInfo.SupportedModels, modelName) < 0)
                        {
                            throw new PixScannerNotFoundException(driverName, modelName);
                        }
                    }
                }
                finally
                {
                    if (nativeDriver != null)
                        nativeDriver.Dispose();
                }


                // A native driver is told its model before being fetched. On a thunk platform, a
                // cached driver set to another model is disposed so the fetch below builds a new
                // one.
                if (driverPlatform == ThunkWrapper.DefaultDriverPlatform)
                    NativeDriver.SetScannerModel(driverName, modelName);
                else if (driver != null && driver.ScannerName.CompareTo(modelName) != 0)
                    driver.Dispose();
                    
                driver = GetDriverWithModelName(driverName, modelName, delayInitializing, driverPlatform);

                try
                {
                    // With delayed initialization the driver is returned as loaded, and the caller
                    // must initialize it.
                    if (!delayInitializing)
                    {
                        // A driver that is already initialized for another model cannot switch
                        // models, so it is replaced with a new one.
                        if (driver.IsisDriver.DriverInitialized && driver.ScannerName.CompareTo(modelName) != 0)
                        {
                            driver.Dispose();
                            driver = GetDriverWithModelName(driverName, modelName, false, driverPlatform);
                        }

                        if (!driver.IsisDriver.DriverInitialized)
                            driver.IsisDriver.Initialize(1);
                    }
                }
                catch
                {
                    // If initialization fails, the driver is disposed, so the cache drops it on
                    // the next lookup, and the exception propagates.
                    driver.Dispose();
                    throw;
                }
                return driver;
            }
        }

        /// <summary>
        /// Returns the cached driver for the name and platform, creating and caching one when none
        /// is cached or the cached one is disposed. The model name is only used when a new driver
        /// is created.
        /// </summary>
        private static ScanDriver GetDriverWithModelName(string driverName, string modelName, bool delayInitializing, DriverPlatform driverPlatform)
        {
            lock (m_StaticLock)
            {
                ScanDriver driver;
                // The key uses the file name without directory or extension, so "C:\x\drv.dll" and
                // "drv" share one entry.
                string name = System.IO.Path.GetFileNameWithoutExtension(driverName);
                m_Scanners.TryGetValue(name, driverPlatform, out driver);
                if (driver == null || driver.IsDisposed)
                    m_Scanners.AddValue(name, driverPlatform, new ScanDriver(name, modelName, delayInitializing, driverPlatform));

                return m_Scanners.GetValue(name, driverPlatform);
            }
        }

        /// <summary>
        /// List of available scan drivers
        /// </summary>
        public static ReadOnlyCollection<ScannerInfo> AvailableScanners
        {
            get
            {
                lock (m_StaticLock)
                {
                    RefreshIfNeeded(ScannerType.InstalledScanners);
                    // Wraps the current list object; a later refresh swaps in a new list rather
                    // than changing the one wrapped here.
                    return new ReadOnlyCollection<ScannerInfo>(m_AvailableScanners);
                }
            }
        }

        /// <summary>
        /// List of connected scan drivers
        /// </summary>
        public static ReadOnlyCollection<ScannerInfo> ConnectedScanners
        {
            get
            {
                lock (m_StaticLock)
                {
                    RefreshIfNeeded(ScannerType.ConnectedScanners);
                    return new ReadOnlyCollection<ScannerInfo>(m_ConnectedScanners);
                }
            }
        }

        /// <summary>
        /// Event is fires if refreshing of list of scan drivers takes lot of time. Could be used if you need display progress bar.
        /// If event handler set CancelEventArgs.Cancel to true, refreshing will be cancelled
        /// </summary>
        public static event EventHandler<RefreshProgressChangedEventArgs> RefreshProgressChanged;

        /// <summary>
        /// Event is fired when scanner state is changed
        /// </summary>
        public static event EventHandler<ConnectedScannerChangedEventArgs> ConnectedScannerChanged;

        /// <summary>
        /// This event is fired when method BaseIsisDriver.InstallScanner is called and installation of scanner driver is broken because of:
        /// user insertion is required, machine restart is required.
        /// </summary>
        public static event EventHandler<ScannerInstallEventArgs> InstallationBroken;

        /// <summary>
        /// Installs new scan driver to the system.
        /// </summary>
        /// <param name="path">Path to scan driver setup information file. File extensin is *inf*</param>
        public static void InstallScanner(string path)
        {
            lock (m_StaticLock)
            {
                ScanDriverInstaller driverInstaller = new ScanDriverInstaller(path);

                // Each step may stop with a BreakReason; the InstallationBroken handlers decide
                // the answer that is sent back before the next step.
                while (driverInstaller.DoInstallStep())
                {
                    // if scanner drivers install process is droped to some cases 
                    //(new files copying failed, new version not found, driver is uninstalled for previous scanner, machine restart is required)
                    //invoke user side 
                    if (driverInstaller.BreakReason != ScannerInstallBreakReason.None)
                    {
                        string title = driverInstaller.GetTitle();
                        string messageToUser = driverInstaller.GetMessage();

                        ScannerInstallEventArgs sendInfo = OnInstallationBroken(driverInstaller.BreakReason, title, messageToUser);

                        // Without a handler the event args keep their original reason and default
                        // answers, so those defaults are what the installer receives.
                        if (sendInfo.BreakReason == ScannerInstallBreakReason.BoolAnswerRequested)
                        {
                            driverInstaller.SetYesNoAnswer(sendInfo.YesNoAnswer);
                        }
                        else if (sendInfo.BreakReason == ScannerInstallBreakReason.StringAnswerRequested)
                        {
                            driverInstaller.SetRequestedString(sendInfo.RequestedString);
                        }
                    }
                }
            }

        }


        /// <summary>
        /// Refresh list of scan drivers
        /// </summary>
        public static void Refresh()
        {
            Refresh(ScannerType.InstalledScanners);
        }

        /// <summary>
        /// Refreshes list of scan drivers or list of connected scanners.
        /// </summary>
        /// <param name="scanersType">Determines which list will be refreshed</param>
        public static void Refresh(ScannerType scanersType)
        {
            RefreshDriver callback = new RefreshDriver(OnRefreshProgressChanged);
            RefreshInternal(callback, scanersType);
        }

        private static List<IIsisDriverInformation> GetScannerDrivers(BaseScannersList scanList, ScannerType scanersType)
        {
            List<IIsisDriverInformation> drivers = scanList.GetScannerDrivers();

            // Thunk drivers are added only in a 64-bit process, which lists the other-platform
            // drivers through the thunk.
            if (UseThunk && ThunkWrapper.DefaultDriverPlatform == DriverPlatform.x64)
            {
                List<IIsisDriverInformation> thunkDrivers = ThunkWrapper.GetThunkScannerDrivers(scanersType);
                if (thunkDrivers != null)
                    drivers.AddRange(thunkDrivers);
            }
            return drivers;
        }

        private static void RefreshInternal(RefreshDriver callback, ScannerType scanersType)
        {
            lock (m_StaticLock)
            {
                BaseScannersList scanList;

                if (ScannerType.InstalledScanners != scanersType)
                {
                    scanList = new ConnectedScannersList(callback);
                }
                else
                {
                    scanList = new AvailableScannersList(callback);
                }

                List<IIsisDriverInformation> scannerDrivers = GetScannerDrivers(scanList, scanersType);

                if (PixScanTracer.Trace.Enabled())
                    PixScanTracer.Trace.Info("Refresh scanner list");

                List<ScannerInfo> pscannerInfo = new List<ScannerInfo>();

                foreach (IIsisDriverInformation drvInfo in scannerDrivers)
                {
                    IIsisDriverInformation isisInfo = drvInfo;
                    ScanDriver driver;
                    // A driver that is already loaded supplies its live information in place of
                    // the information from the scan, since its model list may differ.
                    if (m_Scanners.TryGetValue(isisInfo.Name, isisInfo.DriverPlatform, out driver))
                    {
                        isisInfo = driver.IsisDriver.DriverInfo;
                    }

                    List<ScannerInfo> modelList = new List<ScannerInfo>();

                    bool addSimple = true;

                    if (ScannerType.InstalledScanners == scanersType)
                    {
                        foreach (string scannername in isisInfo.SupportedModels)
                        {
                            // Installed lists only: a model name starting with "#" stands for the
                            // single connected model, so only that name is listed, with the "#"
                            // removed, and the other models are skipped.
                            if (scannername.StartsWith("#")) //indicates that only one scanner model is connected
                            {
                                modelList.Add(new ScannerInfo(scannername.Substring(1), isisInfo));
                                addSimple = false;
                                break;
                            }
                        }
                    }

                    if (addSimple)
                    {
                        foreach (string scannername in isisInfo.SupportedModels)
                        {
                            modelList.Add(new ScannerInfo(scannername, isisInfo));
                        }

                    }

                    foreach (ScannerInfo info in modelList)
                    {
                        pscannerInfo.Add(info);
                    }
                }

                if (ScannerType.InstalledScanners == scanersType)
                {
                    m_AvailableScanners = new List<ScannerInfo>(pscannerInfo);
                    m_IsAvailableRefreshed = true;
                }
                else
                {
                    m_ConnectedScanners = new List<ScannerInfo>(pscannerInfo);
                    m_IsConnectedRefreshed = true;
                }
            }
        }

        /// <summary>
        /// Returns false to stop the refresh when a handler sets Cancel; returns true when no
        /// handler is attached.
        /// </summary>
        private static bool OnRefreshProgressChanged(string driverPath, int percentage)
        {
            EventHandler<RefreshProgressChangedEventArgs> handler = RefreshProgressChanged;
            if (handler != null)
            {
                RefreshProgressChangedEventArgs e = new RefreshProgressChangedEventArgs(driverPath, percentage);
                handler(null, e);
                return !e.Cancel;
            }
            return true;
        }

        private static void OnScannerStateChanged(string driverName, string modelName, ScannerAction pluggedState, DriverPlatform driverPlatform)
        {
            EventHandler<ConnectedScannerChangedEventArgs> eHandler = ConnectedScannerChanged;
            if (eHandler != null)
            {
                ConnectedScannerChangedEventArgs e = new ConnectedScannerChangedEventArgs(driverName, modelName, pluggedState, driverPlatform);
                ConnectedScannerChanged(null, e);
            }
        }

        /// <summary>
        /// Called by the registry monitor when the set of connected scanners changes. It compares
        /// the refreshed list with the previous one to raise Plugged and Unplugged events.
        /// </summary>
        private static void OnConnectedScannerListChanged(IntPtr customParam)
        {
            lock (m_StaticLock)
            {
                // With no subscriber the refresh is skipped, so the cached connected list may stay
                // out of date until the next refresh.
                if (ConnectedScannerChanged == null)
                    return;

                List<ScannerInfo> prevConnectedScanners = new List<ScannerInfo>(m_ConnectedScanners);

                RefreshInternal(null, ScannerType.ConnectedScanners);

                foreach (ScannerInfo pInfo in m_ConnectedScanners)
                {
                    // Models are matched by name only, case-sensitively. Each match is removed
                    // from the previous list, so duplicate models pair off one to one and the
                    // names left over count as unplugged.
                    int prevIndex = prevConnectedScanners.FindIndex((ScannerInfo si) =>
                    {
                        return (si.ScannerModelName.CompareTo(pInfo.ScannerModelName) == 0);
                    });

                    if (prevIndex < 0)
                        OnScannerStateChanged(pInfo.DriverInformation.Name, pInfo.ScannerModelName, ScannerAction.Plugged, pInfo.DriverInformation.DriverPlatform);
                    else
                        prevConnectedScanners.RemoveAt(prevIndex);
                }


                foreach (ScannerInfo pInfo in prevConnectedScanners)
                {
                    OnScannerStateChanged(pInfo.DriverInformation.Name, pInfo.ScannerModelName, ScannerAction.Unplugged, pInfo.DriverInformation.DriverPlatform);
                }

            }
        }

        private static ScannerInstallEventArgs OnInstallationBroken(ScannerInstallBreakReason reason, string title, string message)
        {
            ScannerInstallEventArgs eventArgs = new ScannerInstallEventArgs(reason, title, message);
            if (InstallationBroken != null)
            {
                InstallationBroken(null, eventArgs);
            }

            return eventArgs;
        }

        private static void RefreshIfNeeded(ScannerType scannerType)
        {
            // Only the list that was asked for is refreshed.
            if (!m_IsAvailableRefreshed && ScannerType.InstalledScanners == scannerType)
                RefreshInternal(null, ScannerType.InstalledScanners);

            if (!m_IsConnectedRefreshed && ScannerType.ConnectedScanners == scannerType)
                RefreshInternal(null, ScannerType.ConnectedScanners);
        }
    }
}
