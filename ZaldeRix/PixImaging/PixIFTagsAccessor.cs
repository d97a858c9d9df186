using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using ZaldeRix;
using ZaldeRix.PixCore;
using ZaldeRix.PixScan;



namespace ZaldeRix.PixImaging
{
    //
    // An instance of this class provides for reading and writing only the IFTags in an image 
    // file using a device independent file I/O mechanism.
    //
    // A FULLY MANAGED VERSION.
    //
    // Design Notes:
    // 
    //  Only the IFTags are accessed, without initializing the image itself for processing or display.
    //  The underlying WriteFileDriver is opened on first access and closed when this object is disposed.
    // 
    //  The file is accessed via the abstracted file I/O as defined via PixCore.IReplaceableIO,
    //  using the file path name, the file type, and the requested access and share modes.

    /// <summary>
    ///  An instance of this class provides for reading and writing the IFTags of a specified  
    ///  PIX-Toolkit support image file.
    /// </summary>
    internal class PixIFTagsAccessor : DisposableObject
    {
        //
        // PUBLIC INTERFACE
        //
        
        public PixIFTagsAccessor(string fileName, PixFileType fileType, PixFileAccess accessMode, PixFileShare shareMode,  IReplaceableIO rio)
        {
            // The driver stays null until the first tag access, so constructing this object never
            // touches the file.
            m_Driver = null;
            m_FileName = fileName;
            m_FileType = fileType;
            m_AccessMode = accessMode;
            m_ShareMode = shareMode;
            m_RIO = rio;
            // Page number is ignored for this constructor because m_PageTags is false, so the
            // whole-document tags are used.
            m_PageNumber = 0;
            m_PageTags = false;
        }

        /// <summary>
        /// A page-level accessor; pageNumber is only applied when the driver is first opened, not
        /// validated here.
        /// </summary>
        public PixIFTagsAccessor(string fileName, PixFileType fileType, int pageNumber, PixFileAccess accessMode, PixFileShare shareMode,IReplaceableIO rio)
        {
            m_Driver = null;
            m_FileName = fileName;
            m_FileType = fileType;
            m_AccessMode = accessMode;
            m_ShareMode = shareMode;
            m_RIO = rio;
            m_PageNumber = pageNumber;
            m_PageTags = true;
        }



        //
        //  Methods
        //


        // --------------------
        // Inherited from Disposable
        // --------------------

        protected override void Dispose(bool disposing)
        {
            try
            {
                // The cast to DriverWrapper makes this null test go through that type's comparison
                // rather than a plain reference check; the driver is only closed when it was
                // opened, and base disposal still runs if closing throws.
                if (disposing && null != (DriverWrapper)m_Driver)
                    m_Driver.CloseFile();
            }
            finally
            {  base.Dispose(disposing); 
            }
        }



        // --------------------
        // IFTags
        // --------------------

        // Sets an IFTag in the related store.
        //
        public void SetTag(ITag tag)
        {
            lock (SyncRoot)
            {
                // Checking disposal inside the lock keeps a tag access from reopening a driver
                // that Dispose has already closed.
                CheckDisposed();
                if (null == tag) throw new ArgumentNullException("tag");
                IFTags.Set(tag);
            }
        }



        // Gets an IFTag from the related store.
        //
        public ITag GetTag(TagId id)
        {
            lock (SyncRoot)
            {
                CheckDisposed();
                // A zero id is rejected before any file is opened, so a bad id never triggers
                // driver initialization.
                if (0 == id) throw new ArgumentException(resources.TagIdIsZero, "id");
                return IFTags.Get(id);
            }
        }



        // Gets the list of IFTags in the related store.
        //
        public ReadOnlyCollection<ITag> GetTagList()
        {
            lock (SyncRoot)
            {
                CheckDisposed();
                // The returned collection comes from the driver at this moment; it is not copied
                // here.
                return IFTags.Tags;
            }
        }



        // Sets a list of IFTags in the related store.
        //
        public void SetTagList(List<ITag> tags)
        {
            lock (SyncRoot)
            {
                CheckDisposed();
                if (null == tags) throw new ArgumentNullException("tags");

                // The whole list is passed to the driver in one call while holding the lock.
                IFTags.Set(tags);
            }
        }



        //
        // PRIVATE INTERFACE
        //

        // Gets the page or document IFTags of the driver, opening the driver on first use.
        //
        WriteFileDriver.IFTagsFullAccessor IFTags
        {
            get
            {
                lock (SyncRoot)
                {
                    // First access opens the file; every later access reuses the same driver until
                    // disposal.
                    if (null == (DriverWrapper)m_Driver) InitWriteFileDriver();

                    // m_PageTags, fixed at construction, picks page or document tags for the whole
                    // lifetime of this object.
                    return m_PageTags ? m_Driver.IFTags.Page : m_Driver.IFTags.Document;
                }
            }
        }


        private void InitWriteFileDriver()
        {
            // Repeats the caller's null test so this method can also be called on its own without
            // opening the file twice.
            if (null == (DriverWrapper)m_Driver)
            {
                m_Driver = new WriteFileDriver();
                // The file is opened with the access and share modes given at construction,
                // through the supplied I/O layer.
                m_Driver.OpenFile(m_FileName, m_FileType, OpenFileMode.DriverPowerOn, m_AccessMode, m_ShareMode, m_RIO);

                // The page must be selected after OpenFile, before any page tags are read or
                // written.
                if (m_PageTags)
                    m_Driver.PageNo = m_PageNumber;
            }
        }



        // Data Fields
        //
        WriteFileDriver m_Driver;
        readonly string m_FileName;
        readonly PixFileType m_FileType;
        readonly PixFileAccess m_AccessMode;
        readonly PixFileShare m_ShareMode;
        readonly IReplaceableIO m_RIO;
        readonly bool m_PageTags;
        readonly int m_PageNumber;
    }       // class PixIFTagsAccessor : DisposableObject

}
