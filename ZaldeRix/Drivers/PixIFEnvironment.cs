/*
 * Keeps one native imaging environment per process, created by the static constructor and reached
 * through Instance(), and exposes its save and read driver descriptions and its tags to managed
 * code. The constructor opens the native handle, builds the write and read driver collections from
 * two package tags, and records the localizer language. The driver-list getters rebuild both
 * collections when that language has changed, and the JPEG-in-TIFF setter rebuilds the write list
 * after a show or hide succeeds. Most native access sits between Handle.Lock and Handle.Unlock,
 * and MonitorLock/MonitorUnlock let callers hold that lock across several calls.
 */
using System;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

using System.Windows;

using PixTiffn;
using ZaldeRix.PixCore;

using System.Runtime.InteropServices;

namespace ZaldeRix.Drivers
{
    /// <summary>
    /// Implementation PixIFEnvironment for C# with Instance();
    /// </summary>
    public partial class PixIFEnvironment : IDisposable
    {
        // handle to the environment object
        internal static PixIFEnvHandle Handle;
        // singleton
        private static PixIFEnvironment m_Instance;

        // last known application language - used to detect when the language has changed
        private int m_Language;

        /// <summary>
        /// A part of environment that reflects the drivers available for write, with corresponding settings.
        /// This information can be used to show the settings in the user interface.
        /// </summary>
        private IFDriversInfo m_WriteDrivers = new IFDriversInfo();
        /// <summary>
        /// A part of environment that reflects the drivers available for read, with corresponding settings.
        /// This information can be used to show the settings in the user interface.
        /// </summary>
        private IFDriversInfo m_ReadDrivers = new IFDriversInfo();

        /// <summary>
        /// Constructs C# environment related stuff...
        /// </summary>
        public PixIFEnvironment()
        {
            // Handle is static, so it is shared by every instance and is replaced each time an
            // instance is constructed.
            Handle = PixIFEnvHandle.Create();

            // Write drivers are built from PIX_IF_PACKAGE and read drivers from
            // PIX_IF_PACKAGE_READ_ALL, so the two collections are built against different package
            // tags.
            InitIFDrivers(m_WriteDrivers, PixIFTag.PIX_IF_PACKAGE);
            InitIFDrivers(m_ReadDrivers, PixIFTag.PIX_IF_PACKAGE_READ_ALL);

            // ReloadDriverInformation compares against this value to decide whether the driver
            // collections are stale.
            m_Language = PixLocalizer.Language;
        }

        /// <summary>
        /// Dispose method implementation.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Protected System.IDisposable related method. Controls handling of native metod pointers.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool bDispose)
        {
            // Invalidate runs whatever the value of bDispose, so explicit Dispose and any other
            // caller of this overload both close the shared handle.
            Invalidate();
        }

        private void Invalidate()
        {
            // close handle
            if (null != Handle)
            {
                // Only a valid handle is closed and set to null; an invalid handle stays assigned.
                if (!(Handle.IsInvalid))
                {
                    Handle.Close();
                    Handle = null;
                }
            }
        }

        /// <summary>
        /// Helper class that converts some of tag values.
        /// </summary>
        class TagConverter<T> where T : BaseConverter, new()
        {
            public TagConverter()
            {
                m_converter = typeof(T).IsValueType ? default(T) : new T();
            }

            /// <summary>
            /// The converter builds an unmanaged buffer from the tag, and PixtTagSetData copies it
            /// into envTag with the tag's type and value count. The finally block frees the buffer
            /// with FreeHGlobal even when the native call or RetVal throws, so CreateValue must
            /// return memory that FreeHGlobal can release.
            /// </summary>
            public void setITag(Int64 envTag, ITag tag)
            {
                var data = m_converter.CreateValue(tag);
                try
                {
                    new RetVal(NativeMethods.PixtTagSetData(
                        envTag,
                        0,
                        BaseConverter.GetTagType(tag),
                        m_converter.GetValuesCountForNativeData(tag),
                        data));
                }
                finally
                {
                    Marshal.FreeHGlobal(data);
                }
            }

            private T m_converter;
        }

        static PixIFEnvironment()
        {
            // The static constructor runs once, before the type is first used, so the singleton
            // and its native handle exist before Instance() returns.
            m_Instance = new PixIFEnvironment();
        }
        
        /// <summary>
        /// Gets an instance of PixIFEnvironment.
        /// </summary>
        public static PixIFEnvironment Instance()
        {
            return (m_Instance);
        }


        #region Public and C# related stuff

        /// <summary>
        /// Gets the drivers information for file save formats, with corresponding settings.
        /// </summary>
        public IFDriversInfo WriteDrivers
        {
            get
            {
                // The language check runs before the collection is returned, so callers get driver
                // text for the current language.
                ReloadDriverInformation();
                return m_WriteDrivers;
            }
        }

        /// <summary>
        /// Gets the collection of drivers information for file read formats, with corresponding settings.
        /// </summary>
        public IFDriversInfo ReadDrivers
        {
            get
            {
                ReloadDriverInformation();
                return m_ReadDrivers;
            }
        }

        /// <summary>
        /// Reports whether TIF with JPEG compression is offered as a save format. Every call here
        /// passes -1 as the color format argument.
        /// </summary>
        public bool EnableJpegInTiffCompression
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get 
            {
                bool retVal = false; 
                Handle.Lock(); 
                try 
                { 
                    PixFileType fileType = PixFileType.TIF; 
                    PixCompression cType = PixCompression.JPEG; 
                    retVal = !IsHiddenSaveFormat((int)fileType, -1, (int)cType); 
                } 
                finally 
                { 
                    Handle.Unlock(); 
                } 
                return retVal; 
            }

            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                Handle.Lock();

                try
                {
                    bool isHidden = false;
                    PixFileType fileType = PixFileType.TIF;
                    PixCompression cType = PixCompression.JPEG;

                    // Show or hide is called only when the current state differs from the
                    // requested one, so assigning the value the property already has makes no
                    // native call.
                    if (value)
                    {
                        // show
                        if (IsHiddenSaveFormat((int)fileType, -1, (int)cType))
                        {
                            isHidden = ShowSaveFormat((int)fileType, -1, (int)cType);
                        }

                    }
                    else
                    {
                        // hide
                        if (!IsHiddenSaveFormat((int)fileType, -1, (int)cType))
                        {
                            isHidden = HideSaveFormat((int)fileType, -1, (int)cType);
                        }
                    }

                    // isHidden is true only when the native show or hide call returned 0. For
                    // example, if value is true, the format is hidden and ShowSaveFormat succeeds,
                    // the write list is cleared and rebuilt. The read list is left as it is.
                    if (isHidden)
                    {
                        m_WriteDrivers.Clear();
                        InitIFDrivers(m_WriteDrivers, PixIFTag.PIX_IF_PACKAGE);
                    }
                }
                finally
                {
                    Handle.Unlock();
                }
            }
        }

        public PDFRenderingSettings PDFRendering
        {
            get 
            {
                TagId pdf_rendering_tag_id = (TagId)0x16D1;
                TagId pdf_resolution_tag_id = (TagId)0x16D2;
                TagId pdf_auto_detect_resolution_tag_id = (TagId)0x16D3;

                PDFRenderingSettings retVal = default(PDFRenderingSettings);

                // The getter reads three integer tags. The detect-page-resolution flag counts as
                // true for any nonzero value.
                retVal.Rendering = (PixPDFRendering)((TagInt)GetTag(pdf_rendering_tag_id)).Value;
                retVal.Resolution = ((TagInt)GetTag(pdf_resolution_tag_id)).Value;
                retVal.DetectPageResolution = 0 != ((TagInt)GetTag(pdf_auto_detect_resolution_tag_id)).Value;

                return retVal;
            }
            set 
            {
                TagId pdf_rendering_tag_id = (TagId)0x16D1;
                TagId pdf_resolution_tag_id = (TagId)0x16D2;
                TagId pdf_auto_detect_resolution_tag_id = (TagId)0x16D3;

                // Each SetTag takes and releases the handle lock on its own. The three values are
                // therefore written in separate locked steps unless the caller holds MonitorLock
                // around the assignment.
                SetTag(new TagInt(pdf_rendering_tag_id, (int)value.Rendering));
                SetTag(new TagInt(pdf_resolution_tag_id, value.Resolution));
                SetTag(new TagInt(pdf_auto_detect_resolution_tag_id, value.DetectPageResolution ? 1 : 0));
            }
        }


        /// <summary>
        /// Gets a tag from environment.
        /// </summary>
        public ITag GetTag(TagId tagId)
        {
            ITag retVal = null;
            Handle.Lock();
            try
            {
                // Finding the native tag and converting it to an ITag both happen under the lock,
                // so the tag list cannot change between the two steps.
                retVal = EnvTag2ITag(FindEnvTag(tagId));
            }
            finally
            {
                Handle.Unlock();
            }

            return retVal;
        }
        
        /// <summary>
        /// Sets a tag from environment.
        /// </summary>
        public void SetTag(ITag tag)
        {
            Handle.Lock();
            try
            {
                ITag2EnvTag(tag);
            }
            finally
            {
                Handle.Unlock();
            }
        }
        
        /// <summary>
        /// Each MonitorLock must be paired with a MonitorUnlock, because both act on the same
        /// shared Handle lock that GetTag, SetTag and the driver getters use.
        /// </summary>
        public void MonitorLock()
        {
            Handle.Lock();
        }

        public void MonitorUnlock()
        {
            Handle.Unlock();
        }

        #endregion

        #region Non-public and Native related Methods

        private void ReloadDriverInformation()
        {
            Handle.Lock();
            try
            {
                // The collections are rebuilt only when the localizer language differs from the
                // one recorded at the last build.
                if (m_Language != PixLocalizer.Language)
                {
                    int language = 0;
                    do
                    {
                        // The loop reads the language, rebuilds both collections, and repeats if
                        // the language changed during the rebuild. For example, if 1 is read but
                        // the language becomes 2 while the drivers are being built, the loop runs
                        // again with 2. This keeps the language stored by the drivers in step with
                        // the recorded one.
                        language = PixLocalizer.Language;

                        // OCR driver on load gets it's language from environment and persists it
                        // thus it's important to distinct between language when driver persists it and language that is valid 
                        // for a given point of execution.
                        m_WriteDrivers.Clear();
                        m_ReadDrivers.Clear();

                        InitIFDrivers(m_WriteDrivers, PixIFTag.PIX_IF_PACKAGE);
                        InitIFDrivers(m_ReadDrivers, PixIFTag.PIX_IF_PACKAGE_READ_ALL);

                    }
                    while (language != PixLocalizer.Language);

                    // The language that matched the final rebuild is stored, not a value read
                    // afterwards.
                    m_Language = language;
                }
            }
            finally
            {
                Handle.Unlock();
            }
            
        }


        [return: MarshalAs(UnmanagedType.U1)]
        private bool IsHiddenSaveFormat(int lPackaging, int lColorFormat, int lCompression)
        {
            return NativeMethods.PixIFEnvIsHiddenSaveFormat(Handle, 
                                                            lPackaging,
                                                            lColorFormat,
                                                            lCompression);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool ShowSaveFormat(int lPackaging, int lColorFormat, int lCompression)
        {
            Int32 err = NativeMethods.PixIFEnvShowSaveFormat(Handle, 
                                                        lPackaging,
                                                        lColorFormat,
                                                        lCompression);
            // The native result is wrapped in a PixIFErrCode together with the handle. Success is
            // reported only when err is 0.
            PixIFErrCode retcodeHandle = new PixIFErrCode(Handle, err);
            return 0 == err;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool HideSaveFormat(int lPackaging, int lColorFormat, int lCompression)
        {
            Int32 err = NativeMethods.PixIFEnvHideSaveFormat(Handle,
                                                        lPackaging,
                                                        lColorFormat,
                                                        lCompression);
            // Mirrors ShowSaveFormat, and its true result is what makes the property setter
            // rebuild the write drivers.
            PixIFErrCode retcodeHandle = new PixIFErrCode(Handle, err);
            return 0 == err;
        }

        private Int64/*PixtList*/ FindEnvTag(TagId tag)
        {
            // getting tag list
            Int64 tags = GetEnvTagList();
            // A zero list handle, which GetEnvTagList returns when the environment handle is null
            // or invalid, is reported through RetVal with the object-empty code before the lookup.
            if (0 == tags)
            {
                new RetVal(-4589/*PIXERR_OBJECT_EMPTY*/);
            }
            // find tag
            return NativeMethods.PixtListFind(tags, (int)tag);
        }

        private Int64/*PixtList*/ GetEnvTagList()
        {
            Int64 retVal = 0;
            // Without a usable handle no native call is made and 0 is returned, and FindEnvTag
            // treats that as an empty list.
            if (Handle != null && !(Handle.IsInvalid))
            {
                retVal = NativeMethods.PixIFEnvTags(Handle,
                                                    0/*all*/);
            }
            return retVal;
        }

        #endregion

    }
}
