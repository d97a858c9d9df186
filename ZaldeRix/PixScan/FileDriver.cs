using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ZaldeRix.Drivers;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixScan
{
    //
    // A base class for each files driver
    //
    public class FileDriver : DriverWrapper
    {
        //
        // Format driver proxy class.
        //
        protected internal PixIFDriver m_IfDriver = null;

        //
        // Throws exception if image file not open
        //
        protected internal void CheckFileOpened()
        {
            // Disposal is checked first, so a disposed object reports that rather than "not
            // opened".
            base.CheckDisposed();

            if (m_IfDriver == null || !m_IfDriver.IsFileOpen())
            {
                throw new PixFileNotOpenedException(resources.FileNotOpened);
            }
        }

        public FileDriver(string driverName) : base(driverName)
        {
        }

        //
        // DriverWrapper members
        //
        protected override void Dispose( bool disposing )
        {
            // base.Dispose runs even if CloseFile throws.
            try
            {
                if(disposing)
                {
                    CloseFile();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public override void LockDriver()
        {
            if (m_IfDriver != null)
            {
                m_IfDriver.MonitorLock();
            }
        }

        public override void UnlockDriver()
        {
            if (m_IfDriver != null)
            {
                m_IfDriver.MonitorUnlock();
            }
        }

        //
        //	Proto: int ImagesCount;
        //	Desc:	Property: return the number of images at all
        // Expect: file is open!
        //
        public int ImagesCount
        {
           get
           {
              CheckFileOpened();
              // Pages are counted from 1 up to this value on the native side.
              return m_IfDriver.PagesCount();		// total number of pages
           }
        }

        //
        // checks if the proxy object is created
        //
        protected void CheckIFDriver()
        {	
            base.CheckDisposed();
            if(m_IfDriver==null)
                throw new PixDriverNotInitializedException();
        }

       // Access to tags of the image file.
       // Expect: file is open.
        public virtual ImageFileTags<IFTagsReadAccessor> IFTags
        {
            get { return new ImageFileTags<IFTagsReadAccessor>(this); }
        }

        public IReplaceableIO RIO
        {
            get
            {
                base.CheckDisposed();
                if (m_IfDriver == null)
                {
                    return null;
                }
                return m_IfDriver.RIO;
            }
        }

        //
        //	Proto: readonly PixFileType FileType;
        //	Desc:	Property: return the opened file type. If no file opened return 0
        //
        public PixFileType FileType
        {
            get
            {
                base.CheckDisposed();
                // Returns 0 when no format driver is attached.
                if(m_IfDriver==null) return 0;
                return m_IfDriver.FileType;
            }
        }

        //
        //	Proto: readonly string FileName;
        //	Desc:	Property: name of the opened file. Calls CheckFileOpened()
        //
        public string FileName
        {
            get
            {
                CheckFileOpened();
                if(m_IfDriver==null) return String.Empty;
                return m_IfDriver.FileName;
            }
        }

        // 
        // Page number of currently selected image.
        // Setting PageNo may change other file properties like width,height...
        // Expect: file is open. entry is valid.
        // Calls CheckPageNo(newPageNo)
        public int PageNo
        {
            // zero based !
            get 
            {
                CheckFileOpened();
                // The tag holds a 1-based page number; for example, a tag value 1 gives PageNo 0.
                return (int)GetTag(TagId.MULTIPAGE_PAGENO).Value - 1;
            }
            set 
            {
                CheckFileOpened();
                CheckPageNo(value);
                // Validated as a 0-based number, then stored 1-based.
                SetTag(new TagInt(TagId.MULTIPAGE_PAGENO, value + 1));
            }
        }

        //
        // check if entry number is OK. Throws if it is out of the range of pages.
        // May be overridden in derived classes.
        //
        protected virtual void CheckPageNo(int newPageNo)
        {
            // Valid range is 0..ImagesCount-1, so an empty file rejects every value.
            if ((newPageNo < 0) || (newPageNo >= ImagesCount))
            {
                throw new PixException(resources.IncorrectPageIndex);
            }
        }

        public virtual void CloseFile(){}

        // Page bookmarks. Should be overriden in derived classes to return non-null value.
        // Expect: file is open!
        internal virtual List<Bookmark> GetBookmarks()
        {
            return null;
        }
        

        //
        // helper classes to provide some property based access to tags
        //
        public class IFTagsReadAccessor
        {
           internal bool m_PageTags = false;
           internal FileDriver m_FileDriver = null;

           internal void CheckFileDriver()
           {
              m_FileDriver.CheckIFDriver();
           }

           //
           // Get tag properties.
           //
           public ITag Get(TagId tagId)
           {
              CheckFileDriver();
              PixIFDriver ifDriver = m_FileDriver.m_IfDriver;
              // Page tags are read from the page that is currently selected. The page is opened
              // with its 1-based number and is always closed again in finally.
              if (m_PageTags) ifDriver.OpenPage(m_FileDriver.PageNo + 1);
              try
              {
                 return ifDriver.GetTag(tagId, m_PageTags);
              }
              finally
              {
                if (m_PageTags) ifDriver.ClosePage();
              }
           }

           public ReadOnlyCollection<ITag> Tags
           {
              get
              {
                 CheckFileDriver();
                 PixIFDriver ifDriver = m_FileDriver.m_IfDriver;
                 if (m_PageTags) ifDriver.OpenPage(m_FileDriver.PageNo + 1);
                 List<ITag> tags;
                 try
                 {
                    tags = m_PageTags ? ifDriver.PageTags : ifDriver.DocumentTags;
                 }
                 finally
                 {
                    if (m_PageTags) ifDriver.ClosePage();
                 }
                 return tags.AsReadOnly();
              }
           }
        };

        /// <summary>
        /// Gives read-only access to document tags or to the current page's tags, created through
        /// TagAccessor.
        /// </summary>
        public class ImageFileTags<TagAccessor> where TagAccessor : IFTagsReadAccessor, new()
        {
           internal FileDriver m_FileDriver = null;

           internal ImageFileTags(FileDriver fileDriver)
           {
              m_FileDriver = fileDriver;
           }

           //
           // helps to create read only access to page or document tags
           // regarding to pageTags value
           //
           private TagAccessor CreateTagAccessor(bool pageTags)
           {
              TagAccessor ta = new TagAccessor();
              ta.m_PageTags = pageTags;
              ta.m_FileDriver = m_FileDriver;
              return ta;
           }

           public TagAccessor Page
           {
              get
              {
                 return CreateTagAccessor(true);
              }
           }

           public TagAccessor Document
           {
              get
              {
                 return CreateTagAccessor(false);
              }
           }
       };
    }
}
