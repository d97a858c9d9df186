/*
 * Wraps a native paged-document library behind a managed driver: it creates a native document
 * handle, opens and closes files and pages on it, reads and writes document or page tags and
 * bookmarks, and reports native page move, delete and insert notifications as managed events.
 * CreateDriver must run before any other member that calls Lock on m_docDescriptor, because that
 * field stays null until then and again after CloseDriver. Nearly every public member brackets its
 * native calls with Lock and Unlock on the document handle. Members that call one another, such as
 * OpenFile calling CloseFile and SetTag, take that lock again while already holding it. Disposal
 * closes the handle, disposes the IO wrapper and frees the pinned callback delegates and their
 * unmanaged pointer block.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Collections.Generic;

using ZaldeRix.PixCore;

namespace ZaldeRix.Drivers
{
    public partial class PixIFDriver : IDisposable
    {
        /// <summary>
        /// Callback signatures handed to native code as function pointers; the handlers below
        /// forward src1, src2 and pos as the First, Last and Pos of their event arguments.
        /// </summary>
        private delegate void movePagesNotify(int docDescriptor, int src1, int src2, int pos);
        private delegate void deletePagesNotify(int docDescriptor, int src1, int src2);
        private delegate void insertPageNotify(int docDescriptor, int pos);

        /// <summary>
        /// The uppercase members are aliases that share numeric values with the others, so APPEND
        /// equals Append (1), EXTEND equals Insert (2) and EDIT equals Overwrite (3).
        /// </summary>
        public enum PixInsertMode
        {
            Create = 0,
            Append = 1,
            Insert = 2,
            Overwrite = 3,
            APPEND = Append,
            EXTEND = Insert,
            EDIT = Overwrite
        }

        /// <summary>
        /// Sequential layout keeps the three function pointers in declaration order (move, delete,
        /// insert) when StructureToPtr copies the struct into unmanaged memory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)] 
        internal struct PixIFNotifyStruct 
        {
            public IntPtr moveNotify; 
            public IntPtr deleteNotify; 
            public IntPtr insertNotify;
        }

        /// <summary>
        /// Handles that keep the callback delegates reachable while native code may still call
        /// their function pointers; CleanUpNativeResources frees all of them.
        /// </summary>
        private List<GCHandle> m_DelegateHandles;
        /// <summary>
        /// Unmanaged copy of PixIFNotifyStruct whose address is passed to native code; freed in
        /// CleanUpNativeResources.
        /// </summary>
        private IntPtr m_notifyStruct;

        /// <summary>
        /// Base for the event arguments, carrying the driver that raised the event.
        /// </summary>
        public class PixIFEventArgs : EventArgs
        {
            PixIFDriver m_ifDriver;
            public PixIFEventArgs(PixIFDriver ifDriver)
            {
                m_ifDriver = ifDriver;
            }

            public PixIFDriver IFDriver
            {
                get { return m_ifDriver; }
            }
        }

        /// <summary>
        /// First and Last bound the moved page range and Pos is the target position, taken
        /// unchanged from the native callback.
        /// </summary>
        public class MovePagesEventArgs : PixIFEventArgs
        {
            int m_first;
            int m_last;
            int m_pos;

            public MovePagesEventArgs(PixIFDriver ifDriver, int first,
                                                int last, int pos) : base(ifDriver)
            {
                m_first = first;
                m_last = last;
                m_pos = pos;
            }

            public int First
            {
                get { return m_first;}
            }

            public int Last
            {
                get { return m_last;}
            }

            public int Pos
            {
                get { return m_pos;}
            }
        }

        public class DeletePagesEventArgs : PixIFEventArgs
        {
            int m_first;
            int m_last;

            public DeletePagesEventArgs(PixIFDriver ifDriver, int first,
                                                            int last) : base(ifDriver)
            {
                m_first = first;
                m_last = last;
            }

            public int First
            {
                get { return m_first;}
            }

            public int Last
            {
                get { return m_last;}
            }
        }

        public class InsertPageEventArgs : PixIFEventArgs
        {
            int m_pos;

            public InsertPageEventArgs(PixIFDriver ifDriver, int pos) : base(ifDriver)
            {
                m_pos = pos;
            }

            public int Pos
            {
                get { return m_pos; }
            }
        }

        /// <summary>
        /// Plain delegate fields rather than events, so outside code can replace the whole handler
        /// chain with = as well as add handlers with +=.
        /// </summary>
        public EventHandler<MovePagesEventArgs> PagesMoved;
        public EventHandler<DeletePagesEventArgs> PagesDeleted;
        public EventHandler<InsertPageEventArgs> PageInserted;

        /// <summary>
        /// Releases the document lock while handlers run and takes it back in finally, so the lock
        /// is held again on return even if a handler throws.
        /// </summary>
        private void onPagesMoved(int docDescriptor, int src1,int src2, int pos)
        {
            if(NativeTracer.PixScanTracer.Enabled())
            {
                NativeTracer.PixScanTracer.Info("PixIF: Handled move pages.");
            }

            // Handlers run without this lock being held by this call, so they can use other driver
            // members that lock and unlock the handle.
            m_docDescriptor.Unlock();
            try
            {
                if (null != PagesMoved) {
                    PagesMoved(this, new MovePagesEventArgs(this, src1, src2, pos));
                }
            }
            finally
            {
                m_docDescriptor.Lock();
            }
        }

        private void onPagesDeleted(int docDescriptor, int src1, int src2)
        {
            if(NativeTracer.PixScanTracer.Enabled())
            {
                NativeTracer.PixScanTracer.Info("PixIF: Handled delete pages.");
            }

            m_docDescriptor.Unlock();
            try
            {
                if (null != PagesDeleted) {
                    PagesDeleted(this, new DeletePagesEventArgs(this, src1, src2));
                }
            }
            finally
            {
                m_docDescriptor.Lock();
            }
        }

        /// <summary>
        /// Unlike the move and delete handlers, this one leaves the document lock as it is while
        /// PageInserted handlers run.
        /// </summary>
        private void onPageInserted(int docDescriptor, int pos)
        {
            if(NativeTracer.PixScanTracer.Enabled())
            {
                NativeTracer.PixScanTracer.Info("PixIF: Handled insert page.");
            }

            if (null != PageInserted) {
                PageInserted(this, new InsertPageEventArgs(this, pos));
            }
        }
        
        // Events.
        private void subscribeNotifications() 
        { 
            #region  Declaration
            deletePagesNotify deleteNotify;
            insertPageNotify insertNotify;
            movePagesNotify moveNotify;
            #endregion

            #region  Initialization
              // Each call creates three new delegates, pins them with GCHandles added to
              // m_DelegateHandles, copies their function pointers into an unmanaged
              // PixIFNotifyStruct, and registers that block with the document handle.
              moveNotify = new movePagesNotify(this.onPagesMoved); 
              deleteNotify = new deletePagesNotify(this.onPagesDeleted); 
              insertNotify = new insertPageNotify(this.onPageInserted);

              // Without a GCHandle the delegate could be collected while native code still holds
              // its function pointer.
              GCHandle moveHandle = GCHandle.Alloc(moveNotify);
              m_DelegateHandles.Add(moveHandle);

              GCHandle deleteHandle = GCHandle.Alloc(deleteNotify);
              m_DelegateHandles.Add(deleteHandle);

              GCHandle insertHandle = GCHandle.Alloc(insertNotify);
              m_DelegateHandles.Add(insertHandle);

              PixIFNotifyStruct notify = new PixIFNotifyStruct(); 
              IntPtr functionPointer = Marshal.GetFunctionPointerForDelegate( moveNotify ); 
              notify.moveNotify = functionPointer; 
              functionPointer = Marshal.GetFunctionPointerForDelegate( deleteNotify ); 
              notify.deleteNotify = functionPointer; 
              functionPointer = Marshal.GetFunctionPointerForDelegate( insertNotify ); 
              notify.insertNotify = functionPointer; 

              // The block is sized from the managed struct so its layout matches what
              // StructureToPtr writes; false means no old contents are destroyed first.
              m_notifyStruct = Marshal.AllocHGlobal( Marshal.SizeOf( notify )); 
              
              Marshal.StructureToPtr (notify, m_notifyStruct, false);

            #endregion

            // The pointer is passed as a 64-bit integer, so the native side receives the address
            // of the struct rather than a managed reference.
            PixTiffn.NativeMethods.PixIFSetNotifyFns(m_docDescriptor, (long)m_notifyStruct); 
        } 

        //------------------------------------------------------------------
        // Default constructor

        public PixIFDriver()
        {
            // Pairs with the Decrease in Dispose(true); the list is created here so cleanup can
            // iterate it even when no file was ever opened.
            InstanceCounter.Instance[typeof(PixIFDriver)].Increase();

            m_DelegateHandles = new List<GCHandle>();
        }

        //------------------------------------------------------------------
        // Destructor

        ~PixIFDriver()
        {     
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        //------------------------------------------------------------------
        // Implement IDisposable.
        // Do not make this method virtual.
        // A derived class should not be able to override this method.

        public void Dispose()
        {
            // Both Dispose paths end in CleanUpNativeResources.
            Dispose(true);

            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        //------------------------------------------------------------------
        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the 
        // runtime from inside the finalizer and you should not reference 
        // other objects. Only unmanaged resources can be disposed.
        //
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            // Both branches release native resources, but only the explicit path decrements the
            // instance counter, so an object reclaimed by its finalizer stays counted.
            if(disposing) 
            {
                CleanUpNativeResources();
                InstanceCounter.Instance[typeof(PixIFDriver)].Decrease();
            }
            else
            {
                CleanUpNativeResources();
            }
        }

        //------------------------------------------------------------------
        // CleanUpNativeResources

        private void CleanUpNativeResources()
        {
            // Closes the document handle first, then disposes any IO wrapper, then frees the
            // pinned delegates and the notification block.
            CloseDriver();
            RIOWrapper wrapper = m_RIOWrapper;
            if ( null != wrapper )
            {
                wrapper.Dispose();
            }

            // Handles are freed and the list is cleared, and the notify pointer is reset, so a
            // second cleanup frees nothing again.
            for(int i = 0; i < m_DelegateHandles.Count; i++)
            {
                GCHandle handle = m_DelegateHandles[i];
                handle.Free();
            }
            m_DelegateHandles.Clear();

            Marshal.FreeHGlobal(m_notifyStruct);
            m_notifyStruct = IntPtr.Zero;
        }

        //------------------------------------------------------------------
        // Public methods

        public void CreateDriver()
        {
            // The environment instance is fetched before its static Handle is read to create the
            // document handle.
            PixIFEnvironment environment = PixIFEnvironment.Instance();
            m_docDescriptor = PixIFDocHandle.Create(PixIFEnvironment.Handle);
        }

        public void CloseDriver()
        {
            // Reads the field once into a local so the null and validity checks and the close act
            // on the same handle; afterwards the field is null until CreateDriver runs again.
            PixIFDocHandle docDesc = m_docDescriptor;
            if(null != docDesc && !docDesc.IsInvalid )
            {
                m_docDescriptor.Close();
                m_docDescriptor = null;
            }
        }
 
        public void OpenFile(string fileName, int attribs, IReplaceableIO rio)
        {
            // Steps run in a fixed order: any open page and document are closed, the replaceable
            // IO is installed, the attribute and file name tags go into the document tag list, and
            // only then is the native document opened and notifications subscribed.
            m_docDescriptor.Lock();
            try
            {
                CloseFile();

                // A null rio leaves any earlier IO wrapper and native IO functions in place.
                SetRIO(rio);

                TagId tag = TagId.kPixTagAttributes;
                SetTag(new TagInt(tag, attribs), false);

                tag = TagId.kPixTagFileName;
                SetTag(new TagString(tag, fileName), false);

                PixIFErrCode ret = new PixIFErrCode(m_docDescriptor, PixTiffn.NativeMethods.PixIFDocOpen(m_docDescriptor));

                subscribeNotifications();

                // Set only after the native open and subscription calls have returned, so
                // IsFileOpen stays false if either of them throws.
                m_docOpened = true;
            }
            finally
            {
                m_docDescriptor.Unlock();
            }
        }

        /// <summary>
        /// Same sequence as the other OpenFile overload, with the file type also written as a
        /// document tag before the native open.
        /// </summary>
        public void OpenFile(string fileName, PixFileType fileType, int attribs, IReplaceableIO rio)
        {
            m_docDescriptor.Lock();
            try
            {
                CloseFile();

                SetRIO(rio);

                {
                    TagId tag = TagId.kPixTagAttributes;
                    SetTag(new TagInt(tag, attribs), false);
                }

                {
                    // File names longer than 260 bytes in the default encoding are refused with
                    // error -4515.
                    if (UTF8Encoding.Default.GetByteCount(fileName) > 260)
                    {
                        RetVal ftnResult = new RetVal(-4515);
                    }

                    TagId tag = TagId.kPixTagFileName;
                    SetTag(new TagString(tag, fileName), false);
                }

                {
                    TagId tag = TagId.kPixTagFileType;
                    SetTag(new TagInt(tag, (int)fileType), false);
                }

                // The file type tag is already in the document tag list when the native open runs.
                PixIFErrCode ret = new PixIFErrCode(m_docDescriptor, PixTiffn.NativeMethods.PixIFDocOpen(m_docDescriptor));

                subscribeNotifications();

                m_docOpened = true;
            }
            finally
            {
                m_docDescriptor.Unlock();
            }
        }

        /// <summary>
        /// The page is closed before the document, and the flag is cleared even when no document
        /// was open, so a repeated call does nothing more.
        /// </summary>
        public void CloseFile()
        {
            m_docDescriptor.Lock();
            try
            {
                ClosePage();

                if( m_docOpened )
                {
                    PixTiffn.NativeMethods.PixIFDocClose(m_docDescriptor);
                }
                m_docOpened = false;
            }
            finally
            {
                m_docDescriptor.Unlock();
            }
        }

        /// <summary>
        /// The result is marshalled as a one-byte boolean for native callers.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsFileOpen()
        {
            PixIFDocHandle docDesc = m_docDescriptor;
            // All three must hold: a handle exists, it is still valid and a document has been
            // opened on it.
            Boolean isOpen = (null != docDesc && !docDesc.IsInvalid && m_docOpened) ? true : false;
            return isOpen;
        }

        public string FileName
        {
            get
            {
                // Returns an empty string when no file is open; the value comes from the
                // document's file name tag.
                string name = "";
                m_docDescriptor.Lock();
                try
                {
                    if( IsFileOpen() )
                    {
                        TagId tag = TagId.kPixTagFileName;
                        name = ((string)(GetTag(tag, false)).Value);
                    }
                }
                finally
                {
                    m_docDescriptor.Unlock();
                }
                return name;
            }
        }

        public PixFileType FileType
        {
            get
            {
                // Falls back to the zero value of PixFileType when no file is open.
                PixFileType fileType = (PixFileType)0;
                m_docDescriptor.Lock();
                try
                {
                    if( IsFileOpen() )
                    {
                        TagId tag = TagId.kPixTagFileType;
                        fileType = (PixFileType)( GetTag(tag, false).Value );
                    }
                }
                finally
                {
                    m_docDescriptor.Unlock();
                }
                return fileType;
            }
        }

        public void OpenPage(Int32 pageNo)
        {
            m_docDescriptor.Lock();
            try
            {
                // Delegates to the two-argument overload in read-only mode while holding the lock.
                OpenPage(pageNo, PixIFMode.kPixRDONLY);
            }
            finally
            {
                m_docDescriptor.Unlock();
            }
        }

        public void ClosePage()
        {
            m_docDescriptor.Lock();
            try
            {
                // The field is cleared before the native close, so zero always means no page is
                // open, and calling ClosePage again returns without a native call.
                Int64 page = m_pageDescriptor;
                if(page != 0)
                {
                    m_pageDescriptor = 0;

                    Int64 pageDescriptor = page;

                    PixIFErrCode ret = new PixIFErrCode(m_docDescriptor, PixTiffn.NativeMethods.PixIFPageClose(pageDescriptor));
                }
            }
            finally
            {
                m_docDescriptor.Unlock();
            }
        }

        public void DeletePages(Int32 firstPageNo, Int32 lastPageNo)
        {
            m_docDescriptor.Lock();
            try
            {
                // Does nothing when no document is open.
                if( IsFileOpen() )
                {
                    PixIFErrCode ret = new PixIFErrCode(m_docDescriptor, PixTiffn.NativeMethods.PixIFDocPageDelete(m_docDescriptor, firstPageNo, lastPageNo));
                }
            }
            finally
            {
                m_docDescriptor.Unlock();
            }
        }

        public void MovePages(Int32 firstPageNo, Int32 lastPageNo, Int32 movePos)
        {
            m_docDescriptor.Lock();
            try
            {
                // Does nothing when no document is open; firstPageNo to lastPageNo is the range
                // and movePos the destination.
                if( IsFileOpen() )
                {
                    PixIFErrCode ret = new PixIFErrCode(m_docDescriptor, PixTiffn.NativeMethods.PixIFDocPageMove(m_docDescriptor, firstPageNo, lastPageNo, movePos));
                }
            }
            finally
            {
                m_docDescriptor.Unlock();
            }
        }

        public Int32 PagesCount()
        {
            Int32 count = 0;
            // Checked before locking, so with no open file the count is 0 and the lock is never
            // touched.
            if( IsFileOpen() )
            {
                m_docDescriptor.Lock();
                try
                {
                    count = PixTiffn.NativeMethods.PixIFDocPageCount(m_docDescriptor);
                    // The count is also passed to PixIFErrCode as the native return code.
                    PixIFErrCode ret = new PixIFErrCode(m_docDescriptor, count);
                }
                finally
                {
                    m_docDescriptor.Unlock();
                }
            }
            return count;
        }

        public IReplaceableIO RIO
        {
            get
            {
                // Null when no IO wrapper has been created yet.
                IReplaceableIO rio = null;
                RIOWrapper wrapper = m_RIOWrapper;
                if( null != wrapper )
                {
                    rio = wrapper.RIO;
                }

                return rio;
            }
        }

        /// <summary>
        /// Builds a fresh list on each read, so changes to the returned list do not reach the
        /// native tags; use SetTag or SetTagList for that.
        /// </summary>
        public List<ITag> DocumentTags
        {
            get
            {
                return GetTagList(false);
            }
        }

        public List<ITag> PageTags
        {
            get
            {
                return GetTagList(true);
            }
        }

        public ITag GetTag(TagId tagId, [MarshalAs(UnmanagedType.U1)] bool pageTags)
        {
            // Result.
            ITag resTag = null;

            m_docDescriptor.Lock();
            try
            {
                // pageTags picks the open page's tag list instead of the document's.
                resTag = IFTag2ITag(FindIFTag(tagId, pageTags));
            }
            finally
            {
                m_docDescriptor.Unlock();
            }

            return resTag;
        }

        public void SetTag(ITag tag, [MarshalAs(UnmanagedType.U1)] bool pageTags)
        {
            m_docDescriptor.Lock();
            try
            {
                ITag2IFTag(tag, pageTags);
            }
            finally
            {
                m_docDescriptor.Unlock();
            }
        }

        /// <summary>
        /// Tags are written in list order, and a second tag with the same id reuses the native tag
        /// created or found for the first, so the later value wins.
        /// </summary>
        public void SetTagList(List<ITag> tags, [MarshalAs(UnmanagedType.U1)] bool pageTags)
        {
            m_docDescriptor.Lock();
            try
            {
                foreach(ITag tag in tags)
                {
                    SetTag(tag, pageTags);
                }
            }
            finally
            {
                m_docDescriptor.Unlock();
            }
        }

        public void RemoveTag(TagId tagId, [MarshalAs(UnmanagedType.U1)] bool pageTags)
        {
            m_docDescriptor.Lock();
            try
            {
                // Removes the tag by id from the document or page tag list chosen by pageTags.
                RetVal ret = new RetVal(PixTiffn.NativeMethods.PixtListRemove(GetIFTagList(pageTags), (Int32)tagId));
            }
            finally
            {
                m_docDescriptor.Unlock();
            }
        }

        /// <summary>
        /// The cast means any driver that is not a NativeDriver fails with InvalidCastException.
        /// </summary>
        public void SetupWriteFileDriver(IIsisDriver driver)
        {
            m_docDescriptor.Lock();
            try
            {
                ((NativeDriver) driver).Handle.AssignWriteHandle(m_docDescriptor);
            }
            finally
            {
                m_docDescriptor.Unlock();
            }
        }

        public void SetupReadFileDriver(IIsisDriver driver)
        {
            m_docDescriptor.Lock();
            try
            {
                ((NativeDriver) driver).Handle.AssignReadHandle(m_docDescriptor);
            }
            finally
            {
                m_docDescriptor.Unlock();
            }
        }

        public void UnsubscribeFileDriver(IIsisDriver driver)
        {
            // This doesn't require that m_docDescriptor is locked.
            ((NativeDriver) driver).Handle.ResetDocHandle();
        }

        /// <summary>
        /// MonitorLock and MonitorUnlock let callers hold the document lock across several driver
        /// calls; each MonitorLock needs a matching MonitorUnlock.
        /// </summary>
        public void MonitorLock()
        {
            // Enter critical section.
            m_docDescriptor.Lock();
        }

        public void MonitorUnlock()
        {
            // Leave critical section.
            m_docDescriptor.Unlock();
        }

        //************************************************************************
        // MARK: Bookmarks
        //************************************************************************

        public List<Bookmark> GetBookmarks()
        {
            // Returns an empty list when the bookmark tag yields a zero handle; otherwise the
            // native bookmark items are read into the list.
            List<Bookmark> bookmarks = new List<Bookmark>();

            TagId tagId = TagId.kPixTagInfoBookmark;
            Int64 tagHandle = GetUnboxedHandler(GetTag(tagId, false));
            if( 0 != tagHandle )
            {
                PixBookmark.GetBookmarks(tagHandle, bookmarks);
            }

            return bookmarks;
        }

        public void SetBookmarks(List<Bookmark> bookmarks)
        {
            if( null == bookmarks )
            {
                throw new System.ArgumentNullException("pBookmarks");
            }

            TagId tagId = TagId.kPixTagInfoBookmark;
            // Existing native bookmark items are removed before the new ones are written, so the
            // list replaces rather than extends them; with a zero handle nothing is written.
            Int64 tagHandle = GetUnboxedHandler(GetTag(tagId, false));
            if( 0 != tagHandle )
            {
                PixTiffn.NativeMethods.PixBookmarkRemoveItems(tagHandle);
                PixBookmark.SetBookmarks( bookmarks, tagHandle);
            }
        }

        //************************************************************************
        // MARK: Internal methods.
        //************************************************************************

        private void CreateNewRIOWrapper(IReplaceableIO rio)
        {
            // The previous wrapper is disposed before being replaced, so only one wrapper is alive
            // at a time.
            RIOWrapper wrapper = m_RIOWrapper;
            if( null != wrapper )
            {
                wrapper.Dispose();
            }

            m_RIOWrapper = new RIOWrapper(rio);
        }

        private void SetRIO(IReplaceableIO rio)
        {
            if( null != rio )
            {
                m_docDescriptor.Lock();
                try
                {
                    CreateNewRIOWrapper(rio);

                    // The new wrapper's value is registered as the document's IO functions.
                    PixIFErrCode ret = new PixIFErrCode(m_docDescriptor, PixTiffn.NativeMethods.PixIFSetIOFnsW(m_docDescriptor, m_RIOWrapper.GetRIOTagValue()));
                }
                finally
                {
                    m_docDescriptor.Unlock();
                }
            }
        }

        /// <summary>
        /// Returns an empty list when the chosen native list handle is 0, such as page tags with no
        /// page open.
        /// </summary>
        private List<ITag> GetTagList([MarshalAs(UnmanagedType.U1)] bool pageTags)
        {
            List<ITag> resTags = new List<ITag>();

            m_docDescriptor.Lock();
            try
            {
                Int64 tagList = GetIFTagList(pageTags);
                if(0 != tagList)
                {
                    // The native size is re-read on every pass, and each native tag is converted
                    // to a new ITag.
                    for (Int32 i = 0; i < PixTiffn.NativeMethods.PixtListSize(tagList); i++)
                    {
                        resTags.Add(IFTag2ITag(PixTiffn.NativeMethods.PixtListIndex(tagList, i)));
                    }
                }
            }
            finally
            {
                m_docDescriptor.Unlock();
            }

            return resTags;
        }

        /// <summary>
        /// Pairs a converter type with a native tag: the converter builds an unmanaged buffer for
        /// the tag value and setITag writes it into the native tag.
        /// </summary>
        private class TagConverter<T> where T : BaseConverter, new() 
        {
            private Int64 m_pageDescriptor;

            private T m_converter;

            public TagConverter(Int64 pageDescriptor)
            {
                m_pageDescriptor = pageDescriptor;
                m_converter = new T();
            }

            public void setITag(Int64 ifTag, ITag tag)
            {
                // CreateValue allocates unmanaged memory, which finally frees with FreeHGlobal
                // even when the write throws.
                IntPtr dataValue = m_converter.CreateValue(tag);
                try
                {
                    // Writes starting at index 0 with the converter's native value type and
                    // element count.
                    RetVal ftnResult = new RetVal(PixTiffn.NativeMethods.PixtTagSetData(ifTag, 0, m_converter.GetValueType(tag), m_converter.GetValuesCountForNativeData(tag), dataValue));
                }
                finally
                {
                    Marshal.FreeHGlobal(dataValue);
                }
            }
        }

        /// <summary>
        /// Finds the native tag by id in the chosen list; if absent a new one with count 1 is
        /// created and inserted, otherwise its count is reset to 0 before new data is written.
        /// </summary>
        private Int64 ITag2IFTag(ITag tag, [MarshalAs(UnmanagedType.U1)] bool pageTags)
        {
            Int64 ifTag = 0;

            TagId tagId = tag.TagId;
            {
                ifTag = PixTiffn.NativeMethods.PixtListFind(GetIFTagList(pageTags), (Int32)tagId);
                if (ifTag == 0)
                {
                    ifTag = PixTiffn.NativeMethods.PixtTagNew(tag.TagId, BaseConverter.GetTagType(tag), 1);
                    RetVal ftnResult = new RetVal(PixTiffn.NativeMethods.PixtListInsert(GetIFTagList(pageTags), ifTag));
                }
                else
                {
                    RetVal ftnResult = new RetVal(PixTiffn.NativeMethods.PixtTagSetCount(ifTag, 0));
                }
            }

            // The managed tag type selects the converter; a type not listed here leaves the native
            // tag created or reset but with no data written.
            switch (BaseConverter.GetTagType(tag))
            {
                case IFTagType.kPixTagByte:
                    new TagConverter<ByteConverter>(m_pageDescriptor).setITag(ifTag, tag);
                    break;
                case IFTagType.kPixTagAscii:
                    // Bit 16 of the native tag flags selects the Unicode converter: flags 0x12 &
                    // 16 gives 16 and Unicode, while 0x02 & 16 gives 0 and ASCII.
                    if ((BaseConverter.GetTagFlags(ifTag) & 16) != 0)
                    {
                        new TagConverter<UnicodeConverter>(m_pageDescriptor).setITag(ifTag, tag);
                    }
                    else
                    {
                        new TagConverter<AsciiConverter>(m_pageDescriptor).setITag(ifTag, tag);
                    }
                    break;
                case IFTagType.kPixTagWord:
                    new TagConverter<ShortConverter>(m_pageDescriptor).setITag(ifTag, tag);
                    break;
                case IFTagType.kPixTagLong:
                    new TagConverter<LongConverter>(m_pageDescriptor).setITag(ifTag, tag);
                    break;
                case IFTagType.kPixTagFloat:
                    // Float tags are written with the rational converter.
                    new TagConverter<RationalConverter>(m_pageDescriptor).setITag(ifTag, tag);
                    break;
                case IFTagType.kPixTagPointer:
                    new TagConverter<LongPtrConverter>(m_pageDescriptor).setITag(ifTag, tag);
                    break;
            }

            return ifTag;
        }

        private Int64 FindIFTag(TagId tag, [MarshalAs(UnmanagedType.U1)] bool pageTags)
        {
            return PixTiffn.NativeMethods.PixtListFind(GetIFTagList(pageTags), (Int32)tag);
        }

        /// <summary>
        /// Returns 0 when the requested list cannot be reached: page tags with no open page, or
        /// document tags with a null or invalid handle.
        /// </summary>
        private Int64 GetIFTagList([MarshalAs(UnmanagedType.U1)] bool pageTags)
        {
            Int64 tagList = 0;
            if(pageTags)
            {
                Int64 pageDesc = m_pageDescriptor;
                if(0 != pageDesc)
                {
                    tagList = PixTiffn.NativeMethods.PixIFPageTags(pageDesc);
                }
            }
            else
            {
                PixIFDocHandle docDesc = m_docDescriptor;
                if(null != docDesc && !docDesc.IsInvalid)
                {
                    tagList = PixTiffn.NativeMethods.PixIFDocTags(m_docDescriptor);
                }
            }
            return tagList;
        }

        /// <summary>
        /// Widens an IntPtr or Int32 tag value to Int64; any other value type throws
        /// PixInvalidTypeException.
        /// </summary>
        private static Int64 GetUnboxedHandler(ITag tag)
        {
            if( typeof(IntPtr) == tag.ValueType )
            {
                return (Int64)(IntPtr)(tag.Value);
            }
            else if( typeof(Int32) == tag.ValueType )
            {
                return (Int64)(Int32)(tag.Value);
            }

            throw new PixInvalidTypeException("Unsupported ValueType");
        }

        //------------------------------------------------------------------
        // Private data

        private Int64 m_pageDescriptor = 0;

        /// <summary>
        /// Set by OpenFile after the native open and cleared by CloseFile.
        /// </summary>
        private Boolean m_docOpened = false;
        /// <summary>
        /// Null until CreateDriver runs and again after CloseDriver; its Lock and Unlock guard
        /// every native document call.
        /// </summary>
        private PixIFDocHandle m_docDescriptor = null;

        /// <summary>
        /// Wraps the caller's IReplaceableIO for native use; replaced by SetRIO and disposed during
        /// cleanup.
        /// </summary>
        private RIOWrapper m_RIOWrapper = null;
    }
}
