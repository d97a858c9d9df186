/*
 * Wraps a native Isis driver behind the managed IsisDriver base class. Each instance owns a Proxy
 * that carries calls into the native driver, and after a link also a Stub that the native side
 * calls back through; most overrides simply forward to the proxy. Constructors initialize PixDflt
 * and build the proxy. If a step fails, they clean up before the exception leaves. The nested
 * information class loads connected scanners and driver level on first read by opening a
 * short-lived instance of the driver itself.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using ZaldeRix.PixCore;

namespace ZaldeRix.Drivers
{
    /// <summary>
    /// Wrapps a native Isis driver.
    /// </summary>
    public partial class NativeDriver : IsisDriver
    {
        private static String INI_APPNAME            = "Scanner";
        private static String INI_DRIVER             = "Driver";
        private static String INI_MODEL              = "Model";
        private static String CONFIGURED             = "Setup";

        // drvSPI hangs when attempting to initialize it in two instances.
        static NativeAutoPipe m_NativeAutoPipe = new NativeAutoPipe();

        Proxy m_ProxyDrv;                           // client endpoint
        /// <summary>
        /// In this class only OnLink creates it, so the null checks in OnPutData, OnPixMain and
        /// OnCustomCommand skip the stub for a driver never linked.
        /// </summary>
        Stub  m_StubDrv;                           // server endpoint

        internal partial class NativeDriverInformation : IIsisDriverInformation
        {
            private String m_DriverName;
            private String m_FullPath;
            private String[] m_SupportedModels;
            private String[] m_ConnectedScanners;
            private DriverType m_DrvType;
            private Int32 m_DrvLevel;
            private Version m_AssemblyVersion;
            private Boolean m_NativeDriver;

            /// <summary>
            /// While false, the first read of ConnectedScanners or DriverLevel opens the driver to
            /// fetch the value.
            /// </summary>
            private Boolean m_ConnectedScannersInitialized;
            private Boolean m_DriverLevelInitialized;


            /// <summary>
            /// Arrays are cloned, so later changes by the caller do not reach this object; a null
            /// supportedModels throws NullReferenceException, while a null connectedScanners leaves
            /// the list to load on first read. A driverLevel of -1 marks the level unknown so
            /// DriverLevel queries the driver; any other value is final.
            /// </summary>
            public NativeDriverInformation(String driverName, String fullPath, String[] supportedModels, String[] connectedScanners,
                                           Version driverVersion, DriverType driverType, Boolean nativeDriver, Int32 driverLevel)
            {
                m_DriverName = driverName;
                m_FullPath = fullPath;
                m_SupportedModels = (String[])supportedModels.Clone();

                if (connectedScanners != null)
                {
                    m_ConnectedScanners = (String[])connectedScanners.Clone();
                    m_ConnectedScannersInitialized = true;
                }

                m_DrvType = driverType;
                m_AssemblyVersion = driverVersion;
                m_NativeDriver = nativeDriver;
                m_DrvLevel = driverLevel;
                m_DriverLevelInitialized = (driverLevel != -1);
            }

            /// <summary>
            /// Same as the other constructor, but the level always starts unknown at -1, so the
            /// first DriverLevel read opens the driver.
            /// </summary>
            public NativeDriverInformation(String driverName, String fullPath, String[] supportedModels, String[] connectedScanners,
                                           Version driverVersion, DriverType driverType, Boolean nativeDriver)
            {
                m_DriverName = driverName;
                m_FullPath = fullPath;
                m_SupportedModels = (String[])supportedModels.Clone();

                if (connectedScanners != null)
                {
                    m_ConnectedScanners = (String[])connectedScanners.Clone();
                    m_ConnectedScannersInitialized = true;
                }

                m_DrvType = driverType;
                m_AssemblyVersion = driverVersion;
                m_NativeDriver = nativeDriver;
                m_DrvLevel = -1;
                m_DriverLevelInitialized = false;
            }

            #region IIsisDriverInformation Member

            public virtual String Name
            {
                get
                {
                    return m_DriverName;
                }
            }

            public virtual String FullPath
            {
                get
                {
                    return m_FullPath;
                }
            }

            public virtual String[] SupportedModels
            {
                get
                {
                    return m_SupportedModels;
                }
            }

            public virtual String[] ConnectedScanners
            {
                get
                {
                    if (!m_ConnectedScannersInitialized)
                    {
                        UpdateConnectedScannersList();
                    }

                    return m_ConnectedScanners;
                }
            }

            public virtual DriverType DriverType
            {
                get
                {
                    return m_DrvType;
                }
            }

            public virtual Int32 DriverLevel
            {
                get
                {
                    if (!m_DriverLevelInitialized)
                    {
                        UpdateDriverLevel();
                    }

                    return m_DrvLevel;
                }
            }

            public virtual Version DriverVersion
            {
                get
                {
                    return m_AssemblyVersion;
                }
            }

            public virtual Boolean IsNativeDriver
            {
                get
                {
                    return m_NativeDriver;
                }
            }

            /// <summary>
            /// Passes the fields m_ConnectedScanners and m_DrvLevel, not the properties, so cloning
            /// never opens the driver. A list or level not yet loaded stays null or -1 and the
            /// clone loads it itself.
            /// </summary>
            public IIsisDriverInformation Clone()
            {
                return new NativeDriverInformation(Name, FullPath, SupportedModels, m_ConnectedScanners, DriverVersion,
                                                   DriverType, IsNativeDriver, m_DrvLevel);
            }
            #endregion

            #region ICloneable Member

            object ICloneable.Clone()
            {
                return Clone();
            }

            #endregion


            /// <summary>
            /// Opens the driver by name without building another information object. A PixException
            /// with code -4514 is swallowed: the list stays as it was, null if none was given, but
            /// is marked loaded so later reads do not retry. Any other error propagates before the
            /// flag is set, so the next read tries again.
            /// </summary>
            private void UpdateConnectedScannersList()
            {
                try
                {
                    using (NativeDriver drv = new NativeDriver(m_DriverName, false))
                    {
                        m_ConnectedScanners = drv.GetConnectedScanners();
                    }
                }
                catch (PixException e)
                {
                    if (e.ErrCode != -4514)
                        throw;
                }

                m_ConnectedScannersInitialized = true;
            }

            /// <summary>
            /// Unlike the scanner list, any error here propagates and leaves the level unloaded, so
            /// the next DriverLevel read opens the driver again.
            /// </summary>
            private void UpdateDriverLevel()
            {
                using (NativeDriver drv = new NativeDriver(m_DriverName, false))
                {
                    m_DrvLevel = drv.GetDriverLevel();
                }

                m_DriverLevelInitialized = true;
            }
        }

        ///////// c'tor /////////

        /// <summary>
        /// C-tor for the transparent wrap. 
        /// </summary>
        /// <param name="str"></param>
        /// <param name="useDriverInformation"></param>
        internal NativeDriver(String str, Boolean useDriverInformation)
        {
            m_ProxyDrv = null;
            m_StubDrv = null;

            // InCtor turns true only after every step has succeeded. If one throws, the finally
            // block releases any endpoint already built and disposes the base, and the exception
            // then reaches the caller.
            Boolean InCtor = false;
            try
            {
                PixDflt.Init();

                Proxy DRV = new Proxy(str);
                m_ProxyDrv = DRV;

                // NativeDriverInformation passes false when it opens a driver only to read the
                // scanner list or level, so no new information object is built.
                if (useDriverInformation)
                    this.DriverInformation = DRV.GetDriverInformation();
                InCtor = true;
            }
            finally
            {
                if (!InCtor)
                {
                    try
                    {
                        this.ReleaseEndpoints();
                    }
                    finally
                    {
                        // Nested in finally so the base is disposed even if releasing an endpoint
                        // throws.
                        base.Dispose(true);
                    }
                }
            }
        }
        
        /// <summary>
        /// C`tor for the miniDriver wrap
        /// </summary>
        /// <param name="funct"></param>
        public NativeDriver(IntPtr funct)
        {
            m_ProxyDrv = null;
            m_StubDrv = null;

            Boolean InCtor = false;
            try
            {
                PixDflt.Init();

                // Built from a function pointer, not a driver name, and given a fixed
                // BaseDriverInformation named MiniDriver instead of information read from the
                // driver.
                m_ProxyDrv = new Proxy(funct);

                this.DriverInformation = new BaseDriverInformation("MiniDriver");
                InCtor = true;
            }           
            finally
            {
                if (!InCtor)
                    base.Dispose(true);
            }
        }

        /// <summary>
        /// C-tor with a result.
        /// </summary>
        /// <param name="str"></param>
        public NativeDriver(String str)
        {
            m_ProxyDrv = null;
            m_StubDrv = null;

            Boolean InCtor = false;      // should we free the driver in c-tor?
            try
            {
                PixDflt.Init();

                Proxy DRV = new Proxy(str);
                m_ProxyDrv = DRV;

                // Unlike the internal constructor, this one always reads the driver information
                // from the proxy.
                this.DriverInformation = DRV.GetDriverInformation( );

                InCtor = true;
            }
            finally
            {
                if (!InCtor)
                {
                    try
                    {
                        this.ReleaseEndpoints();
                    }
                    finally
                    {
                        base.Dispose(true);
                    }
                }
            }
        }

        /// <summary>
        /// Releases the proxy and stub endpoints.
        /// </summary>
        private void ReleaseEndpoints()
        {
            // Both endpoints are checked for null because failed constructors call this too, when
            // the proxy or stub may not exist yet.
            Proxy PROXYDRV = m_ProxyDrv;
            if (PROXYDRV != null)
                PROXYDRV.Dispose();

            Stub STUBDRV = m_StubDrv;
            if (STUBDRV != null)
                STUBDRV.Dispose();
        }

        #region IDisposable Member

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(Boolean disposing)
        {
            // On the dispose path the endpoints are released first and the base is disposed in
            // finally even if that throws. On the finalizer path the proxy and stub objects are
            // left alone and only the base cleans up.
            if (disposing)
            {
                try
                {
                    this.ReleaseEndpoints();
                }
                finally
                {
                    base.Dispose(true);
                }

            }
            else
            {
                base.Dispose(false);
            }
        }

        #endregion



        internal PixDriverHandle Handle
        {
            get
            {
                return m_ProxyDrv.GetHandle();
            }
        }
#region internal API for Stub driver

        /// <summary>
        /// Entry point for the stub: hands the command to SendToLinkedDrivers and returns its
        /// result.
        /// </summary>
        internal Object SendToNextForStub(CommandId commandID, Object obj)
        {
            return SendToLinkedDrivers(commandID, obj);
        }

#endregion

        internal Int32 GetDriverLevel()
        {
            return m_ProxyDrv.GetDriverLevel();
        }

        internal string[] GetConnectedScanners()
        {
            return m_ProxyDrv.GetConnectedScanners();
        }

        #region Implementation of IIsisDriver

        protected override Boolean OnPutData(IData data)
        {
            // When a link has created a stub, it receives the data before the proxy forwards it.
            if (m_StubDrv != null)
                m_StubDrv.SetIData(data);

            return m_ProxyDrv.PutData(data);
        }

        protected override void OnSetTag(ITag tag)
        {
            m_ProxyDrv.SetTag(tag);
        }

        protected override ITag OnGetTag(TagId tagID)
        {
            return m_ProxyDrv.GetTag(tagID);
        }

        protected override ITag OnGetDefaultTag(TagId tagID)
        {
            return m_ProxyDrv.GetDefaultTag(tagID);
        }

        protected override StackPage OnCheckPage(FeederType feederType)
        {
            return m_ProxyDrv.CheckPage(feederType);
        }

        protected override String OnGetDriverString(Int32 stringId)
        {
            return m_ProxyDrv.GetDriverString(stringId);
        }

        protected override void OnTagSaveFileEx(SaveTagParameters saveParams)
        {
            m_ProxyDrv.TagSaveFileEx(saveParams);
        }

        protected override void OnTagRestoreFileEx(LoadTagParameters loadParams)
        {
            m_ProxyDrv.TagRestoreFileEx(loadParams);
        }

        protected override Boolean OnTagExists(TagId tagId)
        {
            return m_ProxyDrv.TagExists(tagId);
        }

        protected override void OnLink(IIsisDriver drv)
        {
            // The stub is created on the first link and reused for later ones; its handle is what
            // the native driver gets linked to.
            if (m_StubDrv == null)
                m_StubDrv = new Stub(this);

            m_ProxyDrv.Link(m_StubDrv.GetHandle());

            // important: base call here (must be called after the driver is linked. otherwise the chainfield would not be correct!)
            base.OnLink(drv);
        }

        protected override void OnUnlink(IIsisDriver drv)
        {
            // The count is read before base.OnUnlink runs. The native link is undone only when
            // exactly one driver is listed at that point; with more, the native side stays linked.
            if (this.LinkedDrivers.Count == 1)
                m_ProxyDrv.Unlink();

            // important: base call here (must be called after the driver is unlinked. otherwise the chainfield would not be correct!)
            base.OnUnlink(drv);
        }

        protected override void OnInitialize(Object settings)
        {
            // Uses the name from DriverInformation, so DriverInformation must already be set; the
            // miniDriver constructor supplies MiniDriver.
            m_ProxyDrv.Initialize(this.DriverInformation.Name, settings);
            base.OnInitialize( settings);
        }

        protected override IChoice OnGetTagChoiceConfiguration(TagId tagID)
        {
            return m_ProxyDrv.GetTagChoiceConfiguration(tagID);
        }

        protected override IChoiceItem OnGetTagChoice(TagId tagID)
        {
            return m_ProxyDrv.GetTagChoice(tagID);
        }

        protected override DialogResult OnShowSettingsDialog(ConfigurationDialogParameter parameter)
        {
            return m_ProxyDrv.ShowSettingsDialog(parameter);
        }

        protected override Object OnPixMain(CommandId commandID, Object obj)
        {
            PixException pixEx = null;

            try
            {
                // Commands handled in the switch fall through to return null. The auto-pipe
                // command returns the pipe string from the shared NativeAutoPipe, and any other
                // command goes to the base class.
                switch (commandID)
                {
                    case CommandId.PIX_FORWARD_TAGS:
                        m_ProxyDrv.ForwardTags(commandID);
                        break;

                    case CommandId.PIX_START_STACK:
                        m_ProxyDrv.StartStack(commandID);
                        break;

                    case CommandId.PIX_END_STACK:
                        m_ProxyDrv.EndStack(commandID);
                        break;

                    case CommandId.PIX_START_ZONE:
                        m_ProxyDrv.StartZone(commandID);
                        break;

                    case CommandId.PIX_END_ZONE:
                        m_ProxyDrv.EndZone(commandID);
                        break;

                    case CommandId.PIX_START_PAGE:
                        m_ProxyDrv.StartPage(commandID);
                        break;

                    case CommandId.PIX_END_PAGE:
                        m_ProxyDrv.EndPage(commandID);
                        break;

                    case CommandId.PIX_START_DATA:
                        m_ProxyDrv.StartData(commandID);
                        break;

                    case CommandId.PIX_AUTOPIPE:
                        return m_NativeAutoPipe.GetPipeString(this, (List<ITag>)obj);

                    case CommandId.PIX_TAG_SET_DEFAULT:
                        // obj is unboxed to TagId, so an object of another type fails with
                        // InvalidCastException.
                        m_ProxyDrv.TagSetDefault((TagId)obj);
                        break;

                    default:
                        return base.OnPixMain(commandID, obj);
                }
            }
            catch (PixException e)
            {
                pixEx = e;

                // If the stub holds an exception from a callback, that one is thrown instead;
                // otherwise the proxy's exception is rethrown.
                if (m_StubDrv != null)
                {
                    PixException pixVisExc = m_StubDrv.GetException();
                    
                    if (pixVisExc != null)
                        throw pixVisExc;
                }

                throw pixEx;
            }
            finally
            {
                // Runs on every path, success and default branch included, so an exception stored
                // by the stub never carries into the next command.
                if (m_StubDrv != null)
                    m_StubDrv.ResetException();
            }

            return null;
        }

        protected override ICollection<ITag> OnGetTagList()
        {
            return m_ProxyDrv.GetTagList();
        }

        protected override void OnForwardTags()
        {
            // Takes the same path as the PIX_FORWARD_TAGS case of OnPixMain.
            m_ProxyDrv.ForwardTags(CommandId.PIX_FORWARD_TAGS);
        }

        protected override void OnTagSaveValue(TagId tagId)
        {
            m_ProxyDrv.TagSaveValue(tagId);
        }

        protected override void OnTagRestoreValue(TagId tagId)
        {
            m_ProxyDrv.TagRestoreValue(tagId);
        }

        protected override void OnTagFlashValue(TagId tagId)
        {
            m_ProxyDrv.TagFlushValue(tagId);
        }

        protected unsafe override void OnCustomCommand(CustomCommand command)
        {
            try
            {
                // Start and Finish bracket the native send, and finally makes sure Finish runs
                // even if Send throws. Param1 and Param2 pass as raw pointers, so their memory
                // must stay valid for the call.
                if (null != m_StubDrv)
                    m_StubDrv.StartCustomCommand();

                m_ProxyDrv.Send(command.CommandId, command.Param1.ToPointer(), command.Param2.ToPointer());
            }
            finally
            {
                if( null!= m_StubDrv)
                    m_StubDrv.FinishCustomCommand();
            }
        }

        #endregion
    }
}
