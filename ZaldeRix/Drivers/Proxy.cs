using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ZaldeRix.PixCore;

/// <summary>
/// Contains classes that wrap driver calls at a lower level.
/// </summary>
namespace ZaldeRix.Drivers
{

    /// <summary>
    /// The proxy class is a collection of methods that
    /// represent calls to the driver's functions.
    /// </summary>
    /// <remarks>
    /// This class uses localized PInvoke on a per-call basis
    /// to perform sub-driver relationship management on behalf
    /// of the COM interfaces.
    /// </remarks>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased", Scope = "type", Target = "ZaldeRix.Drivers.Proxy")]
    internal partial class Proxy : IDisposable
    {
        /// <summary>
        /// Driver message that resets a tag to its default.
        /// </summary>
        private const int ResetTagMessage = 832;

        /// <summary>
        /// Driver message that sets the area preview callback.
        /// </summary>
        private const int AreaPreviewSetMessage = 294;

        /// <summary>
        /// Tag holding the connected scanners.
        /// </summary>
        private const int ScannersTag = 1537;

        /// <summary>
        /// The pointer to the driver.
        /// </summary>
        private PixDriverHandle m_Drv;
        
        /// <summary>
        /// The pointer to the stack-level driver.
        /// </summary>
        private PixDriverHandle m_StackDrv;

        /// <summary>
        /// The pointer to the page-level driver.
        /// </summary>
        private PixDriverHandle m_PageDrv;

        /// <summary>
        /// The pointer to the zone-level driver.
        /// </summary>
        private PixDriverHandle m_ZoneDrv;

        /// <summary>
        /// The driver dll name
        /// </summary>
        private string m_DriverName;

        /// <summary>
        /// ChoiceManager
        /// </summary>
        private ChoiceManager m_ChoiceManager;

        /// <summary>
        /// RIOWrapper
        /// </summary>
        private RIOWrapper m_RIOWrapper;

        /// <summary>
        /// Keeps the area preview delegate reachable while the driver holds its function pointer.
        /// Without it the garbage collector could collect the delegate and a later native callback
        /// would land on freed code.
        /// </summary>
        private GCHandle m_GchAreaCallback;

        private ConfigurationDialogParameter.AreaPreviewPaint m_AreaPreviewCallback = null;

        /// <summary>
        /// Signature of the native area preview callback. The driver calls it through a pointer
        /// taken from m_AreaPreviewDialogDelegate.
        /// </summary>
        internal delegate int AreaPreviewDialog(int hWnd, int wMsg, int lParam);

        /// <summary>
        /// Delegate instance of a managed method that processes an area preview dialog message.
        /// </summary>
        internal AreaPreviewDialog m_AreaPreviewDialogDelegate = null;

        /// <summary>
        /// Initializes a new instance of the Proxy class.
        /// </summary>
        /// <param name="func">
        /// The function pointer to the driver's PxDflt function.
        /// </param>
        public Proxy(IntPtr func)
        {
            // The choice manager is built on the top-level handle, so choice lookups always go to
            // m_Drv, whatever sub-driver is open.
            m_Drv = PixDriverHandle.Create(func);
            this.m_ChoiceManager = new ChoiceManager(m_Drv);
        }

        /// <summary>
        /// Initializes a new instance of the Proxy class.
        /// </summary>
        /// <param name="drvName">
        /// Name of the driver
        /// </param>
        public Proxy(string drvName)
        {
            m_AreaPreviewCallback = null;
            m_DriverName = drvName;
            // m_Drv must be created before the choice manager, which takes the handle in its
            // constructor.
            m_Drv = PixDriverHandle.Create(drvName);
            this.m_ChoiceManager = new ChoiceManager(m_Drv);
        }

        private void DisposeManaged()
        {
            ReleaseDriver();
        }

        private void ReleaseDriver()
        {
                    // Unlinking before Close lets the driver send its final end to the lowest
                    // level while the handle is still open. Setting m_Drv to null makes a second
                    // release skip this block.
                    if (null != m_Drv && !m_Drv.IsInvalid)
                    {
                        // unlink. this will generate a final pic-end to the lowest
                        // level, according to the spec.
                        PixDflt.PixDrvLink(this.m_Drv, IntPtr.Zero);

                        m_Drv.Close();
                        m_Drv = null;
                    }

                    // Frees the handle to the preview delegate only after the driver is unlinked
                    // and closed. The IsAllocated check lets release run more than once.
                    if( m_GchAreaCallback.IsAllocated )
                    {
                        m_GchAreaCallback.Free();
                    }
        }

        /// <summary>
        /// Sets a single tag.
        /// </summary>
        /// <param name="tag">
        /// The tag to set, in interface format.
        /// </param>
        public void SetTag(ITag tag)
        {
            Type t = tag.ValueType;

            // The exact TagMany types are tested before ValueType. A many-tag goes through its
            // bulk setter even when its value type would also match a later branch.
            if (typeof(TagMany<Int16>) == tag.GetType())
            {
                this.PixTagSetShortMany(PixDflt.TagId.PIX_TAG_SET_SHORT_MANY, (TagMany<Int16>)tag);
            }
            else if (typeof(TagMany<Byte>) == tag.GetType())
            {
                this.PixTagSetByteMany(PixDflt.TagId.PIX_TAG_SET_BYTE_MANY, (TagMany<Byte>)tag);
            }
            else if (t == typeof(Int32))
            {
                this.PixTagSetLong(tag);
            }
            else if (t == typeof(IntPtr))
            {
                this.PixTagSetLongPtr(tag);
            }
            else if (t == typeof(string))
            {
                this.PixTagSetAscii((Tag<string>)tag);
            }
            else if (t == typeof(Rational))
            {
                this.PixTagSetRational((Tag<Rational>)tag);
            }
            else
            {
                // Fallback for other value types. It sets the length first, then writes each
                // element at index li as an Int32. Convert.ToInt32 throws for values outside the
                // Int32 range.
                TagId id = tag.TagId;
                RetVal ret = new RetVal(this.GetLowestDriver(), PixDflt.PixTagSetLength(this.GetLowestDriver(), (int)id, tag.Length));

                for (int li = 0; li < tag.Length; li++)
                {
                    id = tag.TagId;

                    ret = new RetVal(this.GetLowestDriver(), PixDflt.PixTagSetLong(this.GetLowestDriver(), (int)id,
                        li, Convert.ToInt32(tag.Values[li])));
                }
            }
        }

        /// <summary>
        /// Converts a native tag into an interface tag, via out-paramater.
        /// </summary>
        /// <param name="nativeType">
        /// The type of tag to convert. This is the PixTag.h#T_PIX_TAG_* index.
        /// As the driver has ownership, it's used to make the call.
        /// </param>
        /// <param name="tagId">
        /// The tag ID to convert.
        /// </param>
        /// <param name="bDefault">
        /// Whether or not to use the driver's current setting or the driver's
        /// default setting.
        /// </param>
        /// <returns>
        /// The converted tag.
        /// </returns>
        public ITag GetTag(int nativeType, TagId tagId,
            [MarshalAs(UnmanagedType.U1)]
            bool bDefault)
        {
            ITag tag;

            // Maps the driver's native tag type index to a reader. Types 1, 3 and 4 all read as
            // long; any other index throws.
            switch (nativeType)
            {
                case 1:
                case 3:
                case 4:
                    tag = this.CreateLongTagFromNative((int)tagId, bDefault);
                    break;
                case 2:
                    tag = this.CreateStringTagFromNative((int)tagId, bDefault);
                    break;
                case 5:
                    tag = this.CreateRationalTagFromNative((int)tagId, bDefault);
                    break;
                case 6:
                    tag = this.CreateLongPtrTagFromNative((int)tagId, bDefault);
                    break;
                default:
                    throw new ZaldeRix.PixCore.PixException("UnknownTagType");
            }

            return tag;
        }

        /// <summary>
        /// Sets the current tag value to defaults.
        /// </summary>
        /// <param name="tagId">
        /// The tag ID to set.
        /// </param>
        public void TagSetDefault(TagId tagId)
        {
            // The reset message always goes to the top-level driver, not to the lowest open
            // sub-driver.
            new RetVal(PixDflt.PixDrvSend(this.m_Drv, ResetTagMessage, (int)tagId, 0));
        }

        /// <summary>
        /// Gets a string from the driver
        /// </summary>
        /// <param name="stringId">
        /// The string to get
        /// </param>
        public string GetDriverString(int stringId)
        {
            IntPtr ptr;
            string ret = null;

            // Allocates 261 bytes. Writing a zero into the last byte, offset 260, keeps
            // PtrToStringAnsi inside the buffer even if the driver fills it without a terminator.
            ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(255 + 6);

            try
            {
                Marshal.WriteByte(ptr, 255 + 5, 0);
                RetVal rat = new RetVal(PixDflt.PixDrvGetString(this.m_Drv, stringId, ptr));
                ret = Marshal.PtrToStringAnsi(ptr);
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
            }

            return ret;
        }

        /// <summary>
        /// Saves the tags of the driver, both TAGDLP and TAGDLPINT
        /// </summary>
        /// <param name="saveParams">
        /// The object that'll save the tags to somewhere.
        /// </param>
        public void TagSaveFileEx(SaveTagParameters saveParams)
        {
            // The wrapper holds a GCHandle that the driver gets back as the callback parameter.
            // Disposing it in finally frees that handle even if the save call throws.
            TagSaveLoadWrapper wrapper = new TagSaveLoadWrapper(saveParams);

            try
            {
                IntPtr ptrSaveParams = wrapper.CallbackParams();
                IntPtr ptrSaveCallback = wrapper.Callback();

                RetVal ret = new RetVal(PixDflt.PixTagSaveFileEx(this.m_Drv, ptrSaveCallback, ptrSaveParams));
            }
            finally
            {
                if (null != wrapper)
                    wrapper.Dispose();
            }
        }

        /// <summary>
        /// Loads the tags of the driver, both TAGDLP and TAGDLPINT.
        /// </summary>
        /// <param name="loadParams">
        /// The object that'll be loading the tags.
        /// </param>
        public void TagRestoreFileEx(LoadTagParameters loadParams)
        {
            // As with saving, the wrapper must stay alive until the restore call returns, because
            // the driver calls back into it during the call.
            TagSaveLoadWrapper wrapper = new TagSaveLoadWrapper(loadParams);

            try
            {
                IntPtr loadParam = wrapper.CallbackParams();
                IntPtr loadCallback = wrapper.Callback();

                RetVal ret = new RetVal( this.m_Drv,
                    PixDflt.PixTagRestoreFileEx(this.m_Drv, loadCallback, loadParam));
            }
            finally
            {
                if (null != wrapper)
                    wrapper.Dispose();
            }
        }

        /// <summary>
        /// Links two drivers together.
        /// </summary>
        /// <param name="drv">
        /// The driver (intepreted as a pointer) to link.
        /// </param>
        public void Link(PixDriverHandle drv)
        {
            // Links onto the lowest open driver, so the chain continues from the deepest active
            // zone, page or stack.
            new RetVal(this.GetLowestDriver(), PixDflt.PixDrvLink(this.GetLowestDriver(), drv));
        }

        /// <summary>
        /// Unlinks a driver.
        /// </summary>
        public void Unlink()
        {
            // Unlinking always acts on the top-level driver, unlike Link.
            new RetVal(this.m_Drv, PixDflt.PixDrvLink(this.m_Drv, IntPtr.Zero));
        }

        /// <summary>
        /// Sends a message to the current driver.
        /// </summary>
        /// <param name="msg">
        /// The message to send.
        /// </param>
        /// <param name="param1">
        /// The first message parameter.
        /// </param>
        /// <param name="param2">
        /// The second message parameter.
        /// </param>
        /// <returns>
        /// The return value from the driver.
        /// </returns>
        public int Send(int msg, long param1, long param2)
        {
            // Passes the driver's raw return value on to the caller after RetVal has checked it.
            int retVal = PixDflt.PixDrvSend(this.m_Drv, msg, param1, param2);
            RetVal ret = new RetVal(this.m_Drv, retVal);
            return retVal;
        }

        /// <summary>
        /// Starts a stack.
        /// </summary>
        public void StartStack(CommandId commandID)
        {
            PixDriverHandle hParent = this.m_Drv;
            PixDriverHandle drv = this.m_Drv;

            // The stack sub-driver's parent is the top-level driver. The page and zone parents are
            // the stack and the page, so the stack must start first, then the page, then the zone.
            this.m_StackDrv = PixDriverHandle.CreateSubdriver(drv, hParent, commandID);           
        }

        /// <summary>
        /// Starts a page, relative to the stack.
        /// </summary>
        public void StartPage(CommandId commandID)
        {
            PixDriverHandle hParent = this.m_StackDrv;
            this.m_PageDrv = PixDriverHandle.CreateSubdriver(this.m_Drv, hParent, commandID);
        }

        /// <summary>
        /// Starts a zone, relative to the page.
        /// </summary>
        public void StartZone(CommandId commandID)
        {
            PixDriverHandle hParent = this.m_PageDrv;
            this.m_ZoneDrv = PixDriverHandle.CreateSubdriver(this.m_Drv, hParent, commandID);
        }

        /// <summary>
        /// Starts a data zone, relative to the page.
        /// </summary>
        public void StartData(CommandId commandID)
        {
            // Data commands go to the deepest open sub-driver, not to a new one.
            new RetVal(this.GetLowestDriver(), PixDflt.PixDrvSend(this.GetLowestDriver(), (int) commandID, 0, 0));
        }

        /// <summary>
        /// Ends a stack.
        /// </summary>
        public void EndStack(CommandId commandID)
        {
            // The null check makes EndStack a no-op when no stack is open or it has already ended.
            // The finally block closes and clears the handle even if the end command fails. After
            // that, GetLowestDriver no longer returns it.
            if (null != this.m_StackDrv)
            {
                try
                {
                    RetVal ret = new RetVal(this.m_Drv, PixDflt.PixDrvSend(this.m_StackDrv, (int)commandID, 0, 0));
                }
                finally
                {
                    this.m_StackDrv.Close();
                    this.m_StackDrv = null;
                }
            }
        }

        /// <summary>
        /// Ends a page, relative to the stack.
        /// </summary>
        public void EndPage(CommandId commandID)
        {
            // Same pattern as EndStack, for the page level.
            if (null != this.m_PageDrv)
            {
                try
                {
                    RetVal ret = new RetVal(this.m_Drv, PixDflt.PixDrvSend(this.m_PageDrv, (int)commandID, 0, 0));
                }
                finally
                {
                    this.m_PageDrv.Close();
                    this.m_PageDrv = null;
                }
            }
        }

        /// <summary>
        /// Ends a zone, relative to the page.
        /// </summary>
        public void EndZone(CommandId commandID)
        {
            // Same pattern as EndStack, for the zone level.
            if (null != this.m_ZoneDrv)
            {
                try
                {
                    RetVal ret = new RetVal(this.m_Drv, PixDflt.PixDrvSend(this.m_ZoneDrv, (int)commandID, 0, 0));
                }
                finally
                {
                    this.m_ZoneDrv.Close();
                    this.m_ZoneDrv = null;
                }
            }
        }

        /// <summary>
        /// Forwards tags to the zone.
        /// </summary>
        public void ForwardTags(CommandId commandID)
        {
            // Tags are forwarded through the zone sub-driver, so this assumes StartZone has run.
            RetVal ret = new RetVal(this.m_ZoneDrv, PixDflt.PixDrvSend(this.m_ZoneDrv, (int)commandID, 0, 0));
        }

        /// <summary>
        /// Initializes the driver.
        /// </summary>
        /// <param name="drvName">
        /// The container name
        /// </param>
        /// <param name="initParam">
        /// The initialization parameter.
        /// </param>
        public void Initialize(string drvName, object initParam)
        {
            // A null initParam converts to 0. A value that cannot convert to Int64 throws before
            // the driver is called.
            long drivendInitParam = Convert.ToInt64(initParam);
            
            RetVal ret = new RetVal(this.m_Drv, PixDflt.PixDrvInitialize(this.m_Drv, drvName, drivendInitParam));
        }

        /// <summary>
        /// Return ChoiceConfiguration for tag.
        /// </summary>
        /// <param name="tagID">
        /// Tag ID to return choice information for.
        /// </param>
        public ZaldeRix.PixCore.IChoice GetTagChoiceConfiguration(TagId tagID)
        {
            return this.m_ChoiceManager.GetTagChoiceConfiguration(tagID);
        }

        /// <summary>
        /// returns the current choice items for tag..
        /// </summary>
        /// <param name="tagID">
        /// Tag ID to return choice information for.
        /// </param>
        /// <returns></returns>
        public ZaldeRix.PixCore.IChoiceItem GetTagChoice(TagId tagID)
        {
            return this.m_ChoiceManager.GetTagChoice(tagID);
        }


        /// <summary>
        /// Saves (and sets) the current tag value
        /// </summary>
        /// <param name="tagId">
        /// Tag id to save
        /// </param>
        public void TagSaveValue(TagId tagId)
        {
            // driver defaults to save to lowest sub-driver, else very specific problems
            new RetVal(this.m_Drv, PixDflt.PixTagSaveValue(this.m_Drv, (int)tagId));
        }

        /// <summary>
        /// Restores the current tag value
        /// </summary>
        /// <param name="tagId">
        /// Tag id to restore
        /// </param>
        public void TagRestoreValue(TagId tagId)
        {
            // driver defaults to save to lowest sub-driver, else very specific problems
            new RetVal(this.m_Drv, PixDflt.PixTagRestoreValue(this.m_Drv, (int)tagId));
        }

        /// <summary>
        /// Flushes the current tag value.
        /// </summary>
        /// <param name="tagId">
        /// Tag id to flush
        /// </param>
        public void TagFlushValue(TagId tagId)
        {
            // driver defaults to save to lowest sub-driver, else very specific problems
            new RetVal(this.m_Drv, PixDflt.PixTagFlushValue(this.m_Drv, (int)tagId));
        }
        
        /// <summary>
        /// Gets the handle to the driver.
        /// </summary>
        internal PixDriverHandle GetHandle()
        {
            return this.m_Drv;
        }

        /// <summary>
        /// Gets all of the connected scanner network names.
        /// </summary>
        internal string[] GetConnectedScanners()
        {
            IList<string> ScannerList = null;

            // Returns null, not an empty array, when the scanners tag is missing or has no current
            // choice.
            if (this.TagExists((TagId)ScannersTag))
            {
                TagId tagId = (TagId)ScannersTag;
                ZaldeRix.PixCore.IChoiceItem choice = this.m_ChoiceManager.GetTagChoice(tagId);
                if (null != choice)
                {
                    ScannerList = (IList<string>)choice.Values;
                }
            }

            string[] ret = null;

            if (null != ScannerList)
            {
                ret = new string[ScannerList.Count];
                for (int i = 0; i < ScannerList.Count; i++)
                {
                    ret[i] = ScannerList[i];
                }
            }

            return ret;
        }
        
        /// <summary>
        /// Gets the proper interface to operate on.
        /// </summary>
        private PixDriverHandle GetLowestDriver()
        {
            // Priority is zone, then page, then stack, then the top driver. Tag setters therefore
            // write to the deepest open level.
            PixDriverHandle hChild;

            if (null != (hChild = this.m_ZoneDrv))
            {
                return hChild;
            }

            if (null != (hChild = this.m_PageDrv))
            {
                return hChild;
            }

            if (null != (hChild = this.m_StackDrv))
            {
                return hChild;
            }

            return this.m_Drv;
        }

        /// <summary>
        /// Sets an ASCII tag
        /// </summary>
        /// <param name="tag">
        /// The tag to set.
        /// </param>
        private void PixTagSetAscii(Tag<string> tag)
        {
            string value = "";

            // A zero-length tag is sent as an empty string rather than reading tag.Value.
            if (0 != tag.Length)
            {
                value = tag.Value;
            }

            // Starts as IntPtr.Zero, so the finally block is a no-op if StringToHGlobalAnsi
            // throws.
            IntPtr local = new IntPtr();

            try
            {
                local = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(value);
                TagId id = tag.TagId;
                RetVal ret = new RetVal(this.GetLowestDriver(), PixDflt.PixTagSetAscii(this.GetLowestDriver(), (int)id, local));
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(local);
            }
        }

        /// <summary>
        /// Sets a loing tag
        /// </summary>
        /// <param name="tag">
        /// The tag to set.
        /// </param>
        private void PixTagSetLong(ITag tag)
        {
            // A TagMany<Int32> takes the bulk path. Any other tag must be a Tag<int> or the cast
            // below throws.
            if (typeof(TagMany<Int32>) == tag.GetType())
            {
                this.PixTagSetLongMany(PixDflt.TagId.PIX_TAG_SET_LONG_MANY, (TagMany<Int32>)tag);
            }
            else
            {
                Tag<int> lTag = (Tag<int>)tag;

                TagId id = lTag.TagId;
                // Length is set before the elements, so indices 0 to Length-1 are valid for the
                // driver.
                RetVal ret = new RetVal(this.GetLowestDriver(), PixDflt.PixTagSetLength(this.GetLowestDriver(), (int)id, lTag.Length));

                for (int li = 0; li < lTag.Length; li++)
                {
                    id = tag.TagId;

                    ret = new RetVal(this.GetLowestDriver(), PixDflt.PixTagSetLong(this.GetLowestDriver(), (int)id,
                        li, lTag.Values[li]));
                }
            }
        }

        /// <summary>
        /// Creates a relationship within the driver context.
        /// </summary>
        private PixDriverHandle CreateSubDriver(CommandId commandID, PixDriverHandle parentDriver)
        {
            return PixDriverHandle.CreateSubdriver(m_Drv, parentDriver, commandID);
        }

        /// <summary>
        /// Puts required settings into the driver, to avoid multiple-dialogs.
        /// </summary>
        private int GetSettingsForConfigurationDialog(ConfigurationDialogParameter parameter)
        {
            // Base flag 0x4. With area preview enabled it ORs in 10, giving 4 | 10 = 14.
            int settings = 0x0000004;

            settings |= (!parameter.EnableAreaPreview ? 0 : 10);
            if (null != parameter.AreaPreviewPaintDelegate)
            {
                m_AreaPreviewCallback = parameter.AreaPreviewPaintDelegate;
                m_AreaPreviewDialogDelegate = new AreaPreviewDialog(this.AreaPreviewDialogCallback);

                // Frees any handle from an earlier dialog before replacing it, so only one preview
                // delegate stays rooted.
                if (m_GchAreaCallback.IsAllocated)
                {
                    m_GchAreaCallback.Free();
                }

                // The delegate is rooted before its function pointer is handed to the driver. The
                // pointer is valid only while the delegate lives.
                m_GchAreaCallback = GCHandle.Alloc(m_AreaPreviewDialogDelegate);

                 IntPtr functionPointer = Marshal.GetFunctionPointerForDelegate(m_AreaPreviewDialogDelegate);

                // The same pointer is registered twice: first through the area dialog setter, then
                // through the preview-set message to the top-level driver.
                RetVal retSat = new RetVal(PixDflt.PixAreaDialogSetCallback(this.m_Drv, (long)functionPointer, 0));

                long lPtr =(long)functionPointer;
                int ret = PixDflt.PixDrvSend(this.m_Drv, AreaPreviewSetMessage,
                                            lPtr, 0);

                RetVal retAr = new RetVal(this.m_Drv, ret);
            }

            return settings;
        }



        /// <summary>
        /// Sets a loing tag
        /// </summary>
        /// <param name="tag">
        /// The tag to set.
        /// </param>
        private void PixTagSetLongPtr(ITag tag)
        {
            if (typeof(TagMany<IntPtr>) == tag.GetType())
            {
                this.PixTagSetLongPtrMany(PixDflt.TagId.PIX_TAG_SET_LONG_PTR_MANY, (TagMany<IntPtr>)tag);
            }
            else
            {
                // A TagMany<IntPtr> takes the bulk path. Otherwise the tag must be a Tag<IntPtr>,
                // and each pointer is widened to long for the driver.
                Tag<IntPtr> lTag = (Tag<IntPtr>)tag;

                TagId id = lTag.TagId;
                RetVal ret = new RetVal(this.GetLowestDriver(), PixDflt.PixTagSetLength(this.GetLowestDriver(), (int)id, lTag.Length));

                for (int li = 0; li < lTag.Length; li++)
                {
                    IntPtr newPtr = lTag.Values[li];
                    id = tag.TagId;

                    ret = new RetVal(this.GetLowestDriver(),
                        PixDflt.PixTagSetLongPtr(this.GetLowestDriver(), (int)id,
                        li, (long)newPtr));
                }
            }
        }

        #region IDisposable members

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both paths end in ReleaseDriver, so the driver is unlinked and closed whether or not
            // disposal was explicit.
            if(disposing)
            {
                DisposeManaged();
            }
            else
            {
                ReleaseDriver();
            }
        }

        public void Dispose()
        {
            // SuppressFinalize runs after cleanup, so a release that throws does not cancel
            // finalization.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        [System.Security.SuppressUnmanagedCodeSecurity]
        private class NativeMethods
        {
            [DllImport("Kernel32.dll", EntryPoint = "GetModuleFileName")]
            public extern static unsafe int GetModuleFileName(IntPtr hModule, sbyte* pFilename, int nSize);

            [DllImport("version.dll", EntryPoint = "GetFileVersionInfo")]
            public extern static unsafe bool GetFileVersionInfo(string filename, int handle, int len, sbyte* buffer);
            
            [DllImport("version.dll", EntryPoint = "GetFileVersionInfoSize")]
            public extern static int GetFileVersionInfoSize(string filename, IntPtr handle);

            [DllImport("version.dll", EntryPoint = "VerQueryValue")]
            public static extern unsafe bool VerQueryValue(sbyte* buffer, string subblock, IntPtr blockbuffer, IntPtr len);
        }

        #endregion
    }
}
