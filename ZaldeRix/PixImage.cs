/*
 * Wraps one page of image data held by a native page wrapper and links it to an optional file
 * location, loading pixels lazily: any member that needs pixels calls CheckPixmPage, which runs
 * ForceLoad from the storage or temporary storage when no page is in memory. Public members lock
 * SyncRoot, run Preconditions (disposed check, page check, access time stamp) and then delegate to
 * the page wrapper, raising Changing and Changed around edits and Loading and Loaded around loads.
 * Flush writes a modified page back through PixImageStorage. The nested storage class tracks page
 * moves, inserts and deletions in the file and can make the image detach its storage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using ZaldeRix.Annotation;
using ZaldeRix.PixCore;
using ZaldeRix.PixImaging;
using ZaldeRix.PixScan;
using static ZaldeRix.PixScan.Packaging;

namespace ZaldeRix
{
    /// <summary>
    /// Describes image object in memory.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Image")]
    [DebuggerDisplay("{(!Initialized) ? \"Not Initialized\" : \"Width : \" + Width  +\", Height : \" + Height + \", ColorFormat: \" + ColorFormat}")]
    public class PixImage : DisposableObject, IXmlSerializable
    {   
        /// <summary>
        /// To apply image transformation.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never), NonSerialized]
        private bool m_Modified;

        /// <summary>
        /// Denominator TransformGraphics2Transformer uses to turn a float matrix scale into a
        /// Rational, giving a precision of 1/1000; a scale of 0.7504 becomes Math.Round(750.4) =
        /// 750, so 750/1000.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const int DoubleToRationalDenominator = 1000;

        /// <summary>
        /// Cached width, where 0 means not yet read from the page; Width fills it on demand, and
        /// Transform and the Import methods reset it to 0 after replacing the page.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never), NonSerialized]
        private int m_Width;
        /// <summary>
        /// Cached height with the same 0-means-unread rule as m_Width.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never), NonSerialized]
        private int m_Height;
        /// <summary>
        /// Native page in memory, or null when the image is unloaded, not yet loaded or disposed; a
        /// null page makes CheckPixmPage load it from storage.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never), NonSerialized]
        private PixmPageWrapper m_PixmPage;

        /// <summary>
        /// Environment.TickCount of the last access, written by SetTimeStamp under m_TimeStampSync
        /// rather than under SyncRoot.
        /// </summary>
        [NonSerialized] 
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int m_TimeStamp;
        
        /// <summary>
        /// Not marked NonSerialized, so it goes with binary serialization; Clone deep-copies it
        /// through a BinaryFormatter round trip, and ReadXml and WriteXml map it to and from XML.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ImageFeatures m_Features = new ImageFeatures();

        /// <summary>
        /// Backing delegate for the custom UnloadedFromMemory event; OnUnloadedFromMemory invokes
        /// it.
        /// </summary>
        [NonSerialized] [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler<PixImageChangeEventArgs> m_UnloadedFromMemoryDelegate;
        /// <summary>
        /// Raised and lowered by the UnloadedFromMemory accessors; HasSubscribers treats any
        /// nonzero value as having listeners, and that decides whether the storage's PageRemoved
        /// event is hooked.
        /// </summary>
        [NonSerialized] [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int m_UnloadedSubscribersCount;

        /// <summary>
        /// Set only through SetNewStorageInformation, which wraps every value in a new
        /// NotifiableStorageInformation, so file page moves and deletions update or invalidate it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private NotifiableStorageInformation m_StorageInformation;

        /// <summary>
        /// Raised by Flush before the lock is taken; handlers can change SaveAnnotationDocument on
        /// the shared args to decide whether annotations are written along with the pixels.
        /// </summary>
        [field: NonSerialized] 
        public event EventHandler<PixImageFlushingEventArgs> Flushing;
        [field: NonSerialized] 
        public event EventHandler<PixImageChangeEventArgs> Flushed;
        /// <summary>
        /// Custom accessors make the PageRemoved hook on the storage follow the listener count:
        /// while anyone listens, a page deleted from the file detaches the storage at once through
        /// PageRemoved; with no listeners the detach waits until DetachStorageIfNeeded runs on a
        /// later access.
        /// </summary>
        public event EventHandler<PixImageChangeEventArgs> UnloadedFromMemory
        {
            add
            {
                lock (this)
                {
                    m_UnloadedFromMemoryDelegate += value;
                    // The check runs before the count is raised, so only the first subscriber
                    // hooks PageRemoved; later subscribers find HasSubscribers already true.
                    if (!HasSubscribers() && m_StorageInformation != null)
                        m_StorageInformation.PageRemoved += PageRemoved;
                    m_UnloadedSubscribersCount++;
                    
                }
            }
            remove
            {
                lock (this)
                {
                    m_UnloadedFromMemoryDelegate -= value;
                    // The count is lowered before the check, so only the removal that brings it to
                    // zero unhooks PageRemoved.
                    m_UnloadedSubscribersCount--;

                    if (!HasSubscribers() && m_StorageInformation != null)
                        m_StorageInformation.PageRemoved -= PageRemoved;
                }
            }
        }

        /// <summary>
        /// Raised outside the lock before an edit, with Changed after it; when the edit throws,
        /// Changing has fired without a matching Changed.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<PixImageChangeEventArgs> Changing;
        [field: NonSerialized]
        public event EventHandler<PixImageChangeEventArgs> Changed;
        /// <summary>
        /// Raised by RunLoadWorkflow before the current page is unloaded; handlers can change
        /// LoadAnnotationDocument on the args to request annotations with the load.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<PixImageLoadingEventArgs> Loading;
        [field: NonSerialized]
        public event EventHandler<PixImageChangeEventArgs> Loaded;
        /// <summary>
        /// Raised when the Annotations setter replaces the document and after LoadAnnotations reads
        /// one from storage.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<PixImageChangeEventArgs> AnnotationsChanged;

        /// <summary>
        /// Set by ClearStorageInformation so CheckPixmPage throws PixStorageDetachedException,
        /// rather than PixImageNotInitializedException, for an image that had a storage before.
        /// </summary>
        [NonSerialized] 
        private bool m_IsStorageDetached;

        /// <summary>
        /// volatile so AlwaysInMemory reads and writes are seen across threads without taking
        /// SyncRoot.
        /// </summary>
        [NonSerialized] 
        private volatile bool m_AlwaysInMemory;

        /// <summary>
        /// Runs the checks in the order given and the first one to throw stops the rest, so with
        /// CheckDisposed, CheckPixmPage, SetTimeStamp a disposed or unloadable image keeps its old
        /// time stamp.
        /// </summary>
        private static class Preconditions
        {
            public static void Run(params Action[] actions)
            {
                foreach (var action in actions)
                {
                    action();
                }
            }
        }

        /// <summary>
        /// Named marker kept per thread for the length of a using block: other members look for it
        /// (the StorageInformation setter checks ForceLoadTrans and LoadFromTempFileTrans), and its
        /// optional pre and post actions bracket the block, as Lock and Unlock do in
        /// MergeAnnotations.
        /// </summary>
        private class Transaction : IDisposable
        {
            private readonly Action m_Precondition;
            private readonly Action m_Postcondition;
            private readonly string m_Name;
            /// <summary>
            /// Captured when the instance is created, on the thread that will see it through
            /// IsRunning.
            /// </summary>
            private readonly int m_ThreadId = Thread.CurrentThread.ManagedThreadId;
            
            /// <summary>
            /// The stack is static and holds transactions of every thread. IsRunning only reports
            /// those started on the calling thread.
            /// </summary>
            private static readonly Stack<Transaction> m_Transactions = new Stack<Transaction>();

            /// <summary>
            /// Scans the whole stack rather than only its top, so an inner transaction with another
            /// name does not hide an outer one.
            /// </summary>
            public static bool IsRunning(string name)
            {
                lock (m_Transactions)
                {
                    foreach (var transaction in m_Transactions)
                    {
                        if (transaction.Name.Equals(name) && transaction.m_ThreadId == Thread.CurrentThread.ManagedThreadId)
                            return true;
                    }
                    return false;
                }
            }

            /// <summary>
            /// Only registers the name; no actions run on entry or exit.
            /// </summary>
            public Transaction(string name)
            {
                m_Name = name;
                
                lock (m_Transactions)
                {
                    m_Transactions.Push(this);
                }
            }

            /// <summary>
            /// Pushes before running the precondition, so IsRunning already sees this transaction
            /// while the precondition runs.
            /// </summary>
            public Transaction(string name, Action pre, Action post)
            {
                m_Name = name;
                m_Precondition = pre;
                m_Postcondition = post;
                
                lock (m_Transactions)
                {
                    m_Transactions.Push(this);
                }
                
                Precondition();
            }

            public string Name
            {
                get { return m_Name; }
            }

            private void Precondition()
            {
                if (m_Precondition != null)
                    m_Precondition();
            }

            private void Postcondition()
            {
                if (m_Postcondition != null)
                    m_Postcondition();
            }

            /// <summary>
            /// Dispose removes this instance from the stack, wherever it lies, leaving the
            /// transactions of other threads in place. The removal runs even when the postcondition
            /// throws.
            /// </summary>
            public void Dispose()
            {
                try
                {
                    Postcondition();
                }
                finally
                {
                    lock (m_Transactions)
                    {
                        Remove(this);
                    }
                }
            }

            /// <summary>
            /// Pops entries until the target is found, then pushes the others back in their old
            /// order. For stack A (top), B, C, removing B pops A, pops and drops B, and pushes A
            /// back, leaving A, C; if the target is absent, everything is popped and restored
            /// unchanged.
            /// </summary>
            private static void Remove(Transaction transaction)
            {
                var others = new Stack<Transaction>();
                while (m_Transactions.Count > 0)
                {
                    var top = m_Transactions.Pop();
                    if (ReferenceEquals(top, transaction))
                        break;
                    others.Push(top);
                }
                while (others.Count > 0)
                    m_Transactions.Push(others.Pop());
            }
        }

        /// <summary>
        /// Kept apart from SyncRoot so LastTimeStamp can be read while another thread holds the
        /// image lock; being NonSerialized, it is recreated in OnDeserialized.
        /// </summary>
        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private object m_TimeStampSync = new object();

        /// <summary>
        /// Traces a warning when the collector reaches an instance that still reports storage or a
        /// page, then runs Dispose(false), which skips managed cleanup but still drops references
        /// and memory pressure.
        /// </summary>
        ~PixImage()
        {
            if (PixScanTracer.Trace.Enabled())
            {
                if (Initialized)
                {
                    PixScanTracer.Trace.Warning("PixImage finalizer is executed - Initialized.");
                }
                else
                {
                    PixScanTracer.Trace.Info("PixImage finalizer is executed.");
                }
            }
            Dispose(false);
        }
        
        /// <summary>
        /// While a transaction of this name runs on the thread, the StorageInformation setter
        /// stores new values without raising Changing and Changed.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        const string ForceLoadTrans = "ForceLoadTransaction";
        
        /// <summary>
        /// While a transaction of this name runs on the thread, the StorageInformation setter
        /// ignores assignments, so a load from the temporary copy keeps the existing storage.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        const string LoadFromTempFileTrans = "LoadFromTempFileTransaction";

        /// <summary>
        /// Held as IDisposable and cast to AnnotationDocument where used; null until set or loaded,
        /// and disposed when replaced or when the image is disposed.
        /// </summary>
        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IDisposable m_Annotations;

        /// <summary>
        /// Creates PixImage based on raw data.
        /// </summary>
        /// <param name="pixmPage">Raw data.</param>
        public PixImage(long pixmPage)
        {
            // Each constructor counts the instance; Dispose(true) lowers the counter.
            InstanceCounter.Instance[typeof(PixImage)].Increase();
            m_PixmPage = new PixmPageWrapper(pixmPage);
            // Pressure is derived from the page size right after the handle is wrapped;
            // ApproximateImageSize reads Width and Height from the page.
            AddMemoryPressure();

            SetTimeStamp();
        }

        /// <summary>
        /// Creates PixImage with no storage nor raw data.
        /// </summary>
        public PixImage()
        {
            // With neither page nor storage, Initialized is false and members that need pixels
            // throw PixImageNotInitializedException.
            InstanceCounter.Instance[typeof(PixImage)].Increase();
            SetTimeStamp();
        }

        /// <summary>
        /// Reference to harddrive file.
        /// </summary>
        /// <param name="fileName">Full file path.</param>
        public PixImage(string fileName)
        {
            InstanceCounter.Instance[typeof(PixImage)].Increase();
            // Reads the settings of page 0 only; pixels stay on disk until a member that calls
            // CheckPixmPage loads them.
            SetNewStorageInformation(PixImageStorage.LoadSettingsFromFile(fileName, 0, null));
            SetTimeStamp();
        }

        /// <summary>
        /// Reference to harddrive file.
        /// </summary>
        /// <param name="fileName">Full file path.</param>
        /// <param name="pageNumber">Logical number of the page. Starts from 0.</param>
        public PixImage(string fileName, int pageNumber)
        {
            InstanceCounter.Instance[typeof(PixImage)].Increase();
            // Same lazy scheme as the single-argument overload, for a zero-based page number.
            SetNewStorageInformation(PixImageStorage.LoadSettingsFromFile(fileName, pageNumber, null));
            SetTimeStamp();
        }

        /// <summary>
        /// Reference to harddrive file.
        /// </summary>
        /// <param name="fileName">Full file path.</param>
        /// <param name="pageNumber">Logical number of the page. Starts from 0.</param>
        /// <param name="rio">IReplaceableIO instance.</param>
        /// <exception cref="PixUnrecognizedFileFormatException">File format isn't recognizable.</exception>
        /// <exception cref="PixImageNotInitializedException">Page number exceeds total number of pages.</exception>
        public PixImage(string fileName, int pageNumber, IReplaceableIO rio)
        {
            InstanceCounter.Instance[typeof(PixImage)].Increase();
            // The rio instance is kept in the storage information and later passed to every load
            // and save of this image.
            SetNewStorageInformation(PixImageStorage.LoadSettingsFromFile(fileName, pageNumber, rio));
            SetTimeStamp();
        }

        /// <summary>
        /// Creates PixImage based on raw data.
        /// </summary>
        /// <param name="pixmPage">Raw data.</param>
        private PixImage(PixmPageWrapper pixmPage)
        {
            // Takes over an existing wrapper instead of a raw handle; Clone, GetRegion,
            // CreatePixImage and GetRegion-based merges create images this way.
            InstanceCounter.Instance[typeof(PixImage)].Increase();
            m_PixmPage = pixmPage;
            AddMemoryPressure();

            SetTimeStamp();
        }

        /// <summary>
        /// Image color format.
        /// </summary>
        public ColorFormat ColorFormat
        {
            get
            {
                // Built fresh from the page's samples per pixel, bits per sample and photometric
                // on each call; CheckPixmPage may load the page first.
                lock (SyncRoot)
                {
                    Preconditions.Run(CheckDisposed, CheckPixmPage, SetTimeStamp);
                    return new ColorFormat(m_PixmPage.SamplesPerPixel, m_PixmPage.BitsPerSample, m_PixmPage.Photometric);
                }
            }
        }

        /// <summary>
        /// Horizontal resolution in internal resolution format.
        /// </summary>
        public Rational XResolution
        {
            get
            {
                lock (SyncRoot)
                {
                    // The resolution tag holds an int that PackIntToRational unpacks; GetTag locks
                    // SyncRoot again, which works because Monitor locks are reentrant on the same
                    // thread.
                    return Rational.PackIntToRational(((Tag<int>)GetTag(TagId.XResolution)).Value);
                }
            }
        }

        /// <summary>
        /// Vertical resolution in internal resolution format.
        /// </summary>
        public Rational YResolution
        {
            get
            {
                lock (SyncRoot)
                {
                    // Same unpacking as XResolution, for the vertical resolution tag.
                    return Rational.PackIntToRational(((Tag<int>)GetTag(TagId.YResolution)).Value);
                }
            }
        }

        /// <summary>
        /// Indicates that the image shouldn't be unloaded from memory even if it isn't used. This property value doesn't change the behaviour of PixImage explicit unloading.
        /// </summary>
        public bool AlwaysInMemory
        {
            get { return m_AlwaysInMemory; }
            set { m_AlwaysInMemory = value; }
        }

        /// <summary>
        /// Image palette for indexed color format.
        /// </summary>
        /// <exception cref="InvalidOperationException">Isn't indexed color format.</exception>
        public PixPalette Palette
        {
            get
            {
                lock (SyncRoot)
                {
                    Preconditions.Run(CheckDisposed, CheckPixmPage, SetTimeStamp);

                    PixPalette palette = null;
                    // A non-indexed image returns null instead of throwing, and the native palette
                    // is disposed once its colours are copied.
                    if (m_PixmPage.Photometric == PixPhotometric.Indexed)
                    {
                        using (PixmPalette pixmPalette = m_PixmPage.Palette)
                        {
                            if (pixmPalette != null)
                                palette = new PixPalette(pixmPalette.Colors);
                        }
                    }

                    return palette;
                }
            }
            set
            {
                // Changing fires before the checks below, so a rejected assignment raises Changing
                // without Changed.
                OnChanging(this);
                lock (SyncRoot)
                {
                    Preconditions.Run(CheckDisposed, CheckPixmPage, SetTimeStamp);

                    // Only an indexed page with nonzero height accepts a palette; any other page
                    // throws InvalidOperationException.
                    if (m_PixmPage.Photometric == PixPhotometric.Indexed && m_PixmPage.Height != 0)
                    {
                        PixmPalette pixmPalette = new PixmPalette(value.Colors);
                        m_PixmPage.Palette = pixmPalette;
                        m_Modified = true;
                    }
                    else
                        throw new InvalidOperationException();
                }
                OnChanged(this);
            }
        }

        /// <summary>
        /// Current state information of PixImage instance.
        /// </summary>
        public PixImageStates State
        {
            get
            {
                lock (SyncRoot)
                {
                    Preconditions.Run(CheckDisposed, SetTimeStamp);
                    PixImageStates res = PixImageStates.NotInitialized;
                    // Starts from NotInitialized and ORs in HasStorage and Loaded independently,
                    // so an imported image with no file reports Loaded alone and a file-backed
                    // image not yet read reports HasStorage alone.
                    if (m_StorageInformation != null)
                        res |= PixImageStates.HasStorage;
                    if (m_PixmPage != null)
                        res |= PixImageStates.Loaded;
                    return res;
                }
            }
        }

        /// <summary>
        /// Gets flag of a PixImage initialization.
        /// </summary>
        /// <remarks>
        /// PixImage is initialized as if it has storage or PixmPage has been loaded.
        /// </remarks>
        public bool Initialized
        {
            get
            {
                lock(SyncRoot)
                {
                    Preconditions.Run(CheckDisposed, SetTimeStamp);
                    // True when either flag is set, so a file-backed image counts as initialized
                    // before its pixels have been read.
                    if ((State & PixImageStates.Loaded) == PixImageStates.Loaded ||
                        (State & PixImageStates.HasStorage) == PixImageStates.HasStorage)
                        return true;
                    return false;
                }
            }
        }

        /// <summary>
        /// Checks if the PixImage has been transformed.
        /// </summary>
        public bool Modified
        {
            get
            {
                lock (SyncRoot)
                {
                    Preconditions.Run(CheckDisposed, SetTimeStamp);
                    // Set by palette, annotation, tag, Store, Transform and Import changes;
                    // cleared only by a Flush that writes and by OnDeserialized.
                    return m_Modified;
                }
            }
        }

        /// <summary>
        /// Provides access to internal data structure, that describes location of the image on harddrive.
        /// </summary>
        public PixStorageInformation StorageInformation
        {
            get
            {
                // Runs before the lock: if the file page was deleted and nobody listens to
                // UnloadedFromMemory, the storage is detached here and the getter then returns
                // null.
                DetachStorageIfNeeded();

                lock (SyncRoot)
                {
                    Preconditions.Run(CheckDisposed, SetTimeStamp);
                    return m_StorageInformation;
                }
            }
            internal set
            {
                bool callEvents = false;
                lock (SyncRoot)
                {
                    Preconditions.Run(CheckDisposed);

                    
                    // During a load from the temporary file the new value is dropped and no events
                    // fire.
                    if (Transaction.IsRunning(LoadFromTempFileTrans))
                        return;              
                    
                    // Events fire only when an existing storage is replaced by one with a
                    // different file name, page number or RIO; the first assignment or an equal
                    // location stays silent.
                    if (m_StorageInformation != null)
                    {
                        if (m_StorageInformation.FileName != value.FileName ||
                            m_StorageInformation.PageNumber != value.PageNumber ||
                            m_StorageInformation.RIO != value.RIO)
                        {
                            callEvents = true;
                        }
                    }
                }

                if (callEvents)
                {
                    // Loads run by ForceLoad change storage without announcing it as an edit.
                    if (!Transaction.IsRunning(ForceLoadTrans))
                        OnChanging(this);
                }

                // A second lock is taken after the Changing handlers ran, so handlers never run
                // while this thread holds SyncRoot from the setter.
                lock (SyncRoot)
                {
                    SetTimeStamp();
                    SetNewStorageInformation(value);
                }

                if (callEvents)
                {
                    if (!Transaction.IsRunning(ForceLoadTrans))
                        OnChanged(this);
                }
            }
        }

        /// <summary>
        /// Image width.
        /// </summary>
        public int Width
        {
            get
            {
                lock (SyncRoot)
                {
                    Preconditions.Run(CheckDisposed, CheckPixmPage, SetTimeStamp);
                    // The page width is read once and cached; 0 doubles as the not-cached marker.
                    if (m_Width == 0)
                    {
                        m_Width = m_PixmPage.Width;    
                    }
                    return m_Width;
                }
            }
        }

        /// <summary>
        /// Image height.
        /// </summary>
        public int Height
        {
            get
            {
                lock (SyncRoot)
                {
                    Preconditions.Run(CheckDisposed, CheckPixmPage, SetTimeStamp);
                    if (m_Height == 0)
                    {
                        m_Height = m_PixmPage.Height;
                    }
                    return m_Height;
                }
            }
        }

        /// <summary>
        /// Image size.
        /// </summary>
        public Size Size
        {
            get
            {
                lock (SyncRoot)
                {
                    // Width and Height each lock again and may load the page on first use.
                    return new Size(Width, Height);
                }
            }
        }

        /// <summary>
        /// Gets time of last image property access.
        /// </summary>
        public int LastTimeStamp
        {
            get
            {
                // Uses only the time stamp lock, so reading it never waits for SyncRoot nor loads
                // the page.
                lock (m_TimeStampSync)
                {
                    return m_TimeStamp;
                }
            }
        }

        /// <summary>
        /// Additional features like barcode information, page side, etc.
        /// </summary>
        public ImageFeatures Features
        {
            get
            {
                lock (SyncRoot)
                {
                    Preconditions.Run(CheckDisposed, SetTimeStamp);
                    return m_Features;
                }
            }
        }

        /// <summary>
        /// Hides the base property to check disposal and refresh the time stamp; every lock
        /// (SyncRoot) in this class therefore throws once the image is disposed instead of taking
        /// the lock.
        /// </summary>
        public new object SyncRoot
        {
            get
            {
                Preconditions.Run(CheckDisposed, SetTimeStamp);
                return base.SyncRoot;
            }
        }

        public AnnotationDocument Annotations
        {
            get
            {
                lock (SyncRoot)
                {
                    Preconditions.Run(CheckDisposed, SetTimeStamp);
                    // When no document is held and the page is not in memory, CheckPixmPage starts
                    // a load, during which annotations are read if a Loading handler asks for
                    // them; otherwise null is returned.
                    if (m_Annotations == null)
                    {
                        CheckPixmPage();
                    }
                    return (AnnotationDocument) m_Annotations;
                }
            }
            set
            {
                bool callEvents = false;

                lock (SyncRoot)
                {
                    Preconditions.Run(CheckDisposed);
                    // Compared by reference, so assigning the current document does nothing; the
                    // previous document is disposed, so no one should keep using it after
                    // replacement.
                    if (!ReferenceEquals(value, m_Annotations))
                    {
                        callEvents = true;
                        var old = (AnnotationDocument)m_Annotations;
                        m_Annotations = value;
                        m_Modified = true;
                        if (old != null)
                            old.Dispose();
                    }
                }

                // Raised after the lock is released, only when the document actually changed.
                if (callEvents)
                    OnAnnotationsChanged(this);
            }
        }

        /// <summary>
        /// Gets Bitmap instance.
        /// </summary>
        /// <returns>New instance of a Bitmap object.</returns>
        /// <exception cref="PixImageNotInitializedException">This PixImage is not initialized.</exception>
        /// <exception cref="ObjectDisposedException">This PixImage is disposed.</exception>
        public Bitmap GetBitmap()
        {
            // Reads ColorFormat first, which may load the page, so the bitmap keeps the image's
            // own format.
            return GetBitmap(null, ColorFormat);
        }

        public Bitmap GetBitmap(PixImageTransformer transformer)
        {
            return GetBitmap(transformer, ColorFormat);
        }

        public Bitmap GetBitmap(ColorFormat colorFormat)
        {
            return GetBitmap(null, colorFormat);
        }

        public Bitmap GetBitmap(PixImageTransformer transformer, ColorFormat colorFormat)
        {
            lock (SyncRoot)
            {
                Preconditions.Run(CheckDisposed, CheckPixmPage, SetTimeStamp);
                // Without a transformer the page is rendered at offset (0,0) with null settings;
                // each call returns a new Bitmap that the caller must dispose.
                return m_PixmPage.GetBitmap(transformer != null ? transformer.Offset : new Point(), 
                    transformer == null ? null : transformer.Settings, colorFormat);
            }
        }

        /// <summary>
        /// Gets BitmapSource instance.
        /// </summary>
        /// <returns>New instance of BitmapSource object.</returns>
        /// <exception cref="PixImageNotInitializedException">This PixImage is not initialized.</exception>
        /// <exception cref="ObjectDisposedException">This PixImage is disposed.</exception>
        public BitmapSource GetBitmapSource(Nullable<System.Windows.Point> dpi = null)
        {
            // Uses the current color format; dpi is forwarded as given, including null.
            return GetBitmapSource(null, ColorFormat, dpi);
        }

		public BitmapSource GetBitmapSource(PixImageTransformer transformer, Nullable<System.Windows.Point> dpi = null)
		{
			return GetBitmapSource(transformer, ColorFormat, dpi);
		}

		public BitmapSource GetBitmapSource(ColorFormat colorFormat, Nullable<System.Windows.Point> dpi = null)
		{
			return GetBitmapSource(null, colorFormat, dpi);
		}

        public BitmapSource GetBitmapSource(PixImageTransformer transformer, ColorFormat colorFormat, Nullable<System.Windows.Point> dpi = null)
        {
            lock (SyncRoot)
            {
                Preconditions.Run(CheckDisposed, CheckPixmPage, SetTimeStamp);
                return m_PixmPage.GetBitmapSource(transformer != null ? transformer.Offset : new Point(), 
                    transformer == null ? null : transformer.Settings, colorFormat, dpi);
            }
        }

        /// <summary>
        /// Draws the image on graphics.
        /// </summary>
        /// <param name="graphics">Output graphics object.</param>
        /// <param name="rectDest">Image placement rectangle.</param>
        /// <exception cref="PixImageNotInitializedException">This PixImage is not initialized.</exception>
        /// <exception cref="ObjectDisposedException">This PixImage is disposed.</exception>
        public void Draw(Graphics graphics, Rectangle rectDest)
        {
            // Uses the destination as the clip rectangle.
            Draw(graphics, rectDest, rectDest, null);
        }

        /// <summary>
        /// Draws the image on graphics with optimal drawing area.
        /// </summary>
        /// <param name="graphics">Output graphics object.</param>
        /// <param name="rectDest">Image placement rectangle.</param>
        /// <param name="rectClip">Optimal drawing rectangle.</param>
        /// <exception cref="PixImageNotInitializedException">This PixImage is not initialized.</exception>
        /// <exception cref="ObjectDisposedException">This PixImage is disposed.</exception>
        public void Draw(Graphics graphics, Rectangle rectDest, Rectangle rectClip)
        {
            Draw(graphics, rectDest, rectClip, null);
        }

        public void Draw(Graphics graphics, Rectangle rectDest, PixImageTransformer transformer)
        {
            Draw(graphics, rectDest, rectDest, transformer);
        }

        public void Draw(Graphics graphics, Rectangle rectDest, Rectangle rectClip, PixImageTransformer transformer)
        {
            // A null graphics is rejected before any lock is taken.
            if (graphics == null)
                throw new ArgumentNullException("graphics");

            lock (SyncRoot)
            {
                Preconditions.Run(CheckDisposed, CheckPixmPage, SetTimeStamp);

                IntPtr context = IntPtr.Zero;
                try
                {
                    // Converts the Graphics world transform into a transformer so the native
                    // drawing works in device pixels; the result is null when
                    // TransformGraphics2Transformer finds nothing to apply.
                    PixImageTransformer clientTransform = TransformGraphics2Transformer(graphics, new Size(Width, Height));
                    if (clientTransform != null)
                    {
                        // The client offset is moved out of the transformer into the rectangles so
                        // it is applied once. With client offset (10,5), a rectDest at (100,100)
                        // becomes (90,95) and the transformer offset becomes (0,0).
                        rectClip.Offset(-clientTransform.Offset.X, -clientTransform.Offset.Y);
                        rectDest.Offset(-clientTransform.Offset.X, -clientTransform.Offset.Y);
                        clientTransform.Offset = new Point(0, 0);
                    }

                    PixImageTransformer finalTransformer = null;
                    // When both exist, the caller's transformer is applied first and the client
                    // transform after it; when only one exists it is used alone.
                    if ((clientTransform != null) && (transformer != null))
                    {
                        finalTransformer = SummarizeTransformers(transformer, clientTransform);
                    }
                    else if (clientTransform != null)
                    {
                        finalTransformer = clientTransform;
                    }
                    else if (transformer != null)
                    {
                        finalTransformer = transformer;
                    }

                    // The device context is released in finally even if drawing throws; the
                    // Graphics object must not be used between GetHdc and ReleaseHdc.
                    context = graphics.GetHdc();
                    long gctx = context.ToInt64();
                    
                    // The offset argument comes from the caller's transformer while the settings
                    // come from the combined transformer.
                    m_PixmPage.Draw(gctx, transformer != null ? transformer.Offset : new Point(),
                        rectDest, rectClip, finalTransformer != null ? finalTransformer.Settings : null);
                }
                finally
                {
                    if (context != IntPtr.Zero)
                    {
                        graphics.ReleaseHdc(context);
                    }
                }
            }
        }

        /// <summary>
        /// Gets region of image data.
        /// </summary>
        /// <param name="rect">Region rectangle.</param>
        /// <param name="inOutColorFormat">In - transformation color format, out - resulting color format.</param>
        /// <param name="palette">Palette in case of indexed image.</param>
        /// <returns>Byte array of region.</returns>
        /// <exception cref="PixImageNotInitializedException">This PixImage is not initialized.</exception>
        /// <exception cref="ObjectDisposedException">This PixImage is disposed.</exception>
        /// <exception cref="ArithmeticException">The region should be in image boundaries. Even one pixel out of boundaries leads to exception.</exception>
        public byte[] GetRegionData(Rectangle rect, ref ColorFormat inOutColorFormat, out PixPalette palette)
        {
            // Overload without transformer; the doc comments above apply to both.
            return GetRegionData(rect, ref inOutColorFormat, null, out palette);
        }

        public byte[] GetRegionData(Rectangle rect, ref ColorFormat inOutColorFormat, PixImageTransformer transformer, out PixPalette palette)
        {
            lock (SyncRoot)
            {
                Preconditions.Run(CheckDisposed, CheckPixmPage, SetTimeStamp);

                PixmPalette pixmPalette;
                ColorFormat outColorFormat;
                // Two passes through the native call: with a null buffer it returns the byte
                // length, and the second call fills a buffer of that length with the same
                // arguments.
                long length = m_PixmPage.GetRegion(rect, transformer != null ? transformer.Offset : new Point(),
                    transformer != null ? transformer.Settings : null, null, inOutColorFormat, out pixmPalette, out outColorFormat);
                
                byte[] res = new byte[length];
                
                m_PixmPage.GetRegion(rect, transformer != null ? transformer.Offset : new Point(),
                    transformer != null ? transformer.Settings : null, res, inOutColorFormat, out pixmPalette, out outColorFormat);

                // A palette is returned only when the native call gives one, and inOutColorFormat
                // is replaced by the format actually produced.
                palette = pixmPalette != null ? new PixPalette(pixmPalette.Colors) : null;
                inOutColorFormat = outColorFormat;

                return res;
            }
        }

        /// <summary>
        /// Gets region of image as new PixImage.
        /// </summary>
        /// <param name="rect">Region rectangle.</param>
        /// <returns>New instance of PixImage contains specified region copy.</returns>
        /// <exception cref="PixImageNotInitializedException">This PixImage is not initialized.</exception>
        /// <exception cref="ObjectDisposedException">This PixImage is disposed.</exception>
        /// <exception cref="ArithmeticException">The region should be in image boundaries. Even one pixel out of boundaries leads to exception.</exception>
        public PixImage GetRegion(Rectangle rect)
        {
            // Keeps the current color format, while the transformer overload below passes
            // ColorFormat.Empty.
            return GetRegion(rect, ColorFormat, null);
        }

        public PixImage GetRegion(Rectangle rect, ColorFormat colorFormat)
        {
            return GetRegion(rect, colorFormat, null);
        }

        public PixImage GetRegion(Rectangle rect, PixImageTransformer transformer)
        {
            return GetRegion(rect, ColorFormat.Empty, transformer);
        }

        public PixImage GetRegion(Rectangle rect, ColorFormat colorFormat, PixImageTransformer transformer)
        {
            lock (SyncRoot)
            {
                Preconditions.Run(CheckDisposed, CheckPixmPage, SetTimeStamp);
                ColorFormat newFormat;
                // The new image holds only the copied pixels: no storage, annotations or features,
                // and Modified is false.
                return new PixImage(m_PixmPage.Clone(rect, transformer != null ? transformer.Offset : new Point(),
                    transformer != null ? transformer.Settings : null, colorFormat, out newFormat));
            }
        }
        
        /// <summary>
        /// Saves raw 8-bit adjusted to byte boundaries grayscale image map to PixImage.
        /// </summary>
        /// <param name="buffer">Raw 8-bit adjusted to byte boundaries grayscale image map.</param>
        /// <exception cref="PixImageNotInitializedException">This PixImage is not initialized.</exception>
        /// <exception cref="ObjectDisposedException">This PixImage is disposed.</exception>
        public void Store(byte[] buffer)
        {
            lock (SyncRoot)
            {
                Preconditions.Run(CheckDisposed, CheckPixmPage, SetTimeStamp);
                // The buffer may change the page size, so memory pressure is recomputed after
                // storing.
                m_PixmPage.Store(buffer);
                m_Modified = true;
                ChangeMemoryPressure();
            }
        }

        /// <summary>
        /// Transforms PixImage data according to the settings specified in transformer.
        /// </summary>
        /// <param name="transformer"></param>
        /// <exception cref="ArgumentNullException">Transformer is null.</exception>
        /// <exception cref="PixImageNotInitializedException">This PixImage is not initialized.</exception>
        /// <exception cref="ObjectDisposedException">This PixImage is disposed.</exception>
        public void Transform(PixImageTransformer transformer)
        {
            if (transformer == null)
                throw new ArgumentNullException("transformer");

            OnChanging(this);

            lock (SyncRoot)
            {
                Preconditions.Run(CheckDisposed, CheckPixmPage, SetTimeStamp);
                ColorFormat colorFormat;
                // Builds the transformed copy before disposing the old page, so a failing Clone
                // leaves the image as it was.
                var newImagePage = m_PixmPage.Clone(Rectangle.Empty, transformer.Offset, transformer.Settings,
                    ColorFormat.Empty, out colorFormat);
                m_PixmPage.Dispose();
                m_PixmPage = newImagePage;
                // Rotation or scaling can change the size, so the cached dimensions are reset.
                m_Width = 0;
                m_Height = 0;
                m_Modified = true;
                ChangeMemoryPressure();
            }
			
            OnChanged(this);
        }

        /// <summary>
        /// Loads full image data even if "Modified" flag is true.
        /// </summary>
        /// <exception cref="PixImageNotInitializedException">There is no information of the image data source.</exception>
        /// <exception cref="ObjectDisposedException">This PixImage is disposed.</exception>
        /// <exception cref="PixFileCorruptedException">There is no information of the image data source.</exception>
        /// <exception cref="IOException">Input-output error occurred while the image load process.</exception>
        public void ForceLoad()
        {
            // Passes LoadImage and LoadAnnotations explicitly; RunLoadWorkflow also uses them when
            // given null.
            RunLoadWorkflow(LoadImage, LoadAnnotations);
        }

        /// <summary>
        /// Peforms delayed operations previously specified by the PixImage.Store method.
        /// </summary>
        /// <exception cref="PixImageNotInitializedException">There is no information of the image data destination.</exception>
        /// <exception cref="ObjectDisposedException">This PixImage is disposed.</exception>
        /// <exception cref="NotSupportedException">This PixImage instance isn't able to perform flush.</exception>
        /// <exception cref="IOException">An I/O error occurs.</exception>
        public void Flush()
        {
            // Checked before the lock and before Flushing fires, so an image without storage
            // throws without raising events.
            if (m_StorageInformation == null)
                throw new PixStorageInformationIsNullException(resources.NoStorageInformation);

			var args = new PixImageFlushingEventArgs();
			OnFlushing(args);
			
			lock (SyncRoot)
            {
                CheckDisposed();
                // An unmodified image returns here, so Flushed is raised only after an actual
                // write.
                if (!m_Modified)
                    return;

                CheckPixmPage();

                SetTimeStamp();

                OpenFileMode mode = OpenFileMode.Create;

                // Looks up the writer capabilities for the storage's file type.
                FormatFeatures format = WriteFileDriver.SupportedFileTypes[m_StorageInformation.FileType].Features;
                bool multiPage = (format & FormatFeatures.Multipage) == FormatFeatures.Multipage;
                bool replacePage = (format & FormatFeatures.ReplacePage) == FormatFeatures.ReplacePage;
                
                // Counts the images in the file on each flush, reading it through the storage's
                // RIO.
                bool isSingleImage = 1 == PixImageStorage.GetImagesCount(m_StorageInformation.FileName, m_StorageInformation.RIO);

                // A multipage format holding more than one image needs page replacement and writes
                // in Create mode; anything else is rewritten in SaveAs mode. A three-page file in
                // a format without ReplacePage throws here.
                if (multiPage && !isSingleImage)
                {
                    if (!replacePage)
                        throw new PixFeatureNotSupportedByFormatException(m_StorageInformation.FileType, FormatFeatures.ReplacePage);
                }
                else
                {
                    mode = OpenFileMode.SaveAs;
                }

                // Pixels are saved first; annotations follow only if the Flushing handler left
                // SaveAnnotationDocument set and the document has items.
                PixImageStorage.Save(this, m_StorageInformation, 0, mode);
                if (args.SaveAnnotationDocument && m_Annotations != null && Annotations.Items.Count > 0)
                    PixImageAnnotationStorage.Save(Annotations, m_StorageInformation);

                // Cleared only after both saves return, so a failing save leaves the image marked
                // modified.
                m_Modified = false;
            }
			
            OnFlushed(this);
        }

        /// <summary>
        /// Unload image from memory.
        /// </summary>
        public void UnloadFromMemory()
        {
            // The page is disposed under the lock, but memory pressure and the event are handled
            // after it and only when a page existed, so a second call raises nothing.
            bool callEvent = false;
            lock (SyncRoot)
            {
                Preconditions.Run(CheckDisposed, SetTimeStamp);
                if (m_PixmPage != null)
                {
                    m_PixmPage.Dispose();
                    m_PixmPage = null;
                    callEvent = true;
                }
            }

            if (callEvent)
            {
                RemoveMemoryPressure();
                OnUnloadedFromMemory(this);
            }
        }

        /// <summary>
        /// Adds tag.
        /// </summary>
        /// <param name="tag">Instance of object that should be derived from Tag{T}.</param>
        public void SetTag(ITag tag)
        {
            // Null tags are rejected before the lock; a stored tag marks the image modified.
            if (tag == null)
                throw new ArgumentNullException("tag");

            lock (SyncRoot)
            {
                Preconditions.Run(CheckDisposed, CheckPixmPage, SetTimeStamp);
                m_PixmPage.SetTag(tag);
                m_Modified = true;
            }
        }

        public ITag GetTag(TagId tagId)
        {
            // NoneTag is rejected with ArgumentException before the page is touched.
            if (tagId == TagId.NoneTag)
                throw new ArgumentException(resources.TagIdIsZero, "tagId");

            lock (SyncRoot)
            {
                Preconditions.Run(CheckDisposed, CheckPixmPage, SetTimeStamp);
                return m_PixmPage.GetTag(tagId);
            }
        }

        /// <summary>
        /// Lock PixImage for multi-thread use.
        /// </summary>
        /// <returns>Access handle.</returns>
        public long Lock()
        {
            // Enters the monitor and returns while still holding it; the same thread must call
            // Unlock, and calls must be balanced because Monitor locks are reentrant.
            Preconditions.Run(CheckDisposed, CheckPixmPage, SetTimeStamp);
            Monitor.Enter(SyncRoot);
            return m_PixmPage.PixmPageHandle;
        }

        /// <summary>
        /// Unlock PixImage.
        /// </summary>
        public void Unlock()
        {
            Preconditions.Run(CheckDisposed, SetTimeStamp);
            // Exits one level of the monitor taken by Lock.
            Monitor.Exit(SyncRoot);
        }

        /// <summary>
        /// Detach image from storage.
        /// </summary>
        public void DetachStorage()
        {
            // Unloads first, raising UnloadedFromMemory if a page was present, and then clears
            // storage under the lock.
            UnloadFromMemory();
            lock (SyncRoot)
            {
                ClearStorageInformation();
            }
        }

        /// <summary>
        /// Clears both storage and temporary storage, so CheckPixmPage can no longer reload, and
        /// records the detach for its error choice.
        /// </summary>
        private void ClearStorageInformation()
        {
            SetNewStorageInformation(null);
            m_Features.TempStorageInformation = null;
            m_IsStorageDetached = true;
        }

        /// <summary>
        /// Merges image and annotations.
        /// </summary>
        /// <param name="annotations">Annotation document object.</param>
        /// <param name="attrs">Merging specific attributes.</param>
        /// <param name="transformer">Transformation parameters.</param>
        /// <returns>Merged image.</returns>
        public PixImage MergeAnnotations(AnnotationDocument annotations, MergeAttributes attrs, PixImageTransformer transformer)
        {
            // Returns null when the document has no items; otherwise a new image that the caller
            // owns.
            PixImage MergedImage = null;

            if (annotations == null)
                throw new ArgumentNullException("annotations");

            if (transformer == null)
                transformer = new PixImageTransformer();

			// The transaction locks the image on entry and unlocks it in Dispose, which runs even
			// when merging throws.
			using (new Transaction("MergeAnnotationsTrans", () => Lock(), () => Unlock()))
			{
				lock (annotations.SyncRoot)
                {
					// The annotation document is locked inside the image lock, so its items cannot
					// change during the merge.
					if (annotations.Items.Count > 0)
                    {
                        Bitmap OriginalImage;
                        Rectangle ImageRect = new Rectangle(0, 0, Width, Height);
                        ColorFormat colorFormat = ColorFormat;

                        // Only Rgb or Bgr images are drawn on directly; other formats need the
                        // AlwaysRgb flag and are converted to Rgb, otherwise
                        // InvalidOperationException is thrown.
                        if ((ColorFormat.Rgb != colorFormat) && (ColorFormat.Bgr != colorFormat))
                        {
                            if ((int) MergeAttributes.AlwaysRgb != ((int) attrs & (int) MergeAttributes.AlwaysRgb))
                                throw new InvalidOperationException(PixLocalizer.Loc(resources.InvalidColorFormat));
                           
                            OriginalImage = GetBitmap(ColorFormat.Rgb);
                        }
                        else
                        {
                            OriginalImage = GetBitmap();
                        }

                        using (OriginalImage)
                        {
                            using (Graphics OriginalGraphics = Graphics.FromImage(OriginalImage))
                            {
                                using (AnnotationHost host = new AnnotationHost())
                                {
                                    AnnotationTransform AnnotTransform = new AnnotationTransform();
                                    AnnotTransform.Orientation = transformer.Orientation;
                                    AnnotTransform.Scale = new PointF((float)transformer.Scale.XScale, (float)transformer.Scale.YScale);
                                    AnnotTransform.Offset = transformer.Offset;

                                    host.Document = annotations;

                                    // Unless full resolution is requested, the scale is multiplied
                                    // by image dpi over document dpi; a scale of 1 with a 300 dpi
                                    // image and a 100 dpi document gives 3.
                                    if ((int) MergeAttributes.AlwaysFullFovResolution != ((int) attrs & (int) MergeAttributes.AlwaysFullFovResolution))
                                    {
                                        // Соотношение резолюций документа и изображения
                                        AnnotTransform.Scale = new PointF(AnnotTransform.Scale.X * (float)XResolution / 
                                                    annotations.ReferencedDpi.X, AnnotTransform.Scale.Y * (float)YResolution / annotations.ReferencedDpi.Y);
                                    }

                                    host.DrawingTransform = AnnotTransform;                                

                                    // True only for the two black and white formats with the
                                    // ProcessMonochromeAsMonochrome flag; the host receives it as
                                    // a drawing option.
                                    bool MonochromeMerge = ( (colorFormat.Equals(ColorFormat.BlackWhite0)) || 
                                                             (colorFormat.Equals(ColorFormat.BlackWhite1)) ) 
                                                             && 
                                                             ((int) MergeAttributes.ProcessMonochromeAsMonochrome == ((int) attrs & (int) MergeAttributes.ProcessMonochromeAsMonochrome) );

                                    host.PaintOnGraphicsForMerge(OriginalGraphics, ImageRect, OriginalImage, MonochromeMerge);
                                }
                            }

                            // The drawn bitmap is imported into a fresh image, then disposed by
                            // the enclosing using block.
                            MergedImage = new PixImage();
                            MergedImage.Import(OriginalImage);
                        }

                        // With this flag the merged image is converted back to the source color
                        // format using the caller's dither and threshold, and the intermediate
                        // image is disposed.
                        if ((int) MergeAttributes.ProcessMonochromeAsMonochrome == ((int) attrs & (int) MergeAttributes.ProcessMonochromeAsMonochrome))
                        {
                            using (PixImage TmpImage = MergedImage)
                            {
                                PixImageTransformer DitherTransformer = new PixImageTransformer();
                                DitherTransformer.Dither = transformer.Dither;
                                DitherTransformer.Threshold = transformer.Threshold;
                                MergedImage = TmpImage.GetRegion(ImageRect, colorFormat, DitherTransformer);
                            }
                        }
                    }
                }
			}
			
            return MergedImage;
        }

        /// <summary>
        /// Merges image and annotations.
        /// </summary>
        /// <param name="annotations">Annotation document object.</param>
        /// <param name="attrs">Merging specific attributes.</param>
        /// <param name="transform">Transformation parameters.</param>
        /// <returns>Merged image.</returns>
        public PixImage MergeAnnotations(AnnotationDocument annotations, MergeAttributes attrs, AnnotationTransform transform)
        {
            // Only orientation and scale are copied into the transformer; each float scale becomes
            // a Rational through a double.
            PixImageTransformer transformer = new PixImageTransformer();
            transformer.Orientation = transform.Orientation;
            transformer.Scale = new Scaling((Rational)(double)transform.Scale.X, (Rational)(double)transform.Scale.Y);
            
            return MergeAnnotations(annotations, attrs, transformer);
        }

        /// <summary>
        /// Merges image and annotations.
        /// </summary>
        /// <param name="attrs">Merging specific attributes.</param>
        /// <returns>Merged image.</returns>
        public  PixImage MergeAnnotations(MergeAttributes attrs)
        {
            // Uses the Annotations property, which may load the page and its annotations, and a
            // default transformer.
            return MergeAnnotations(Annotations, attrs, null);
        }

        ///<summary>
        /// Create new instance of PixImage.
        ///</summary>
        ///<param name="colorFormat">Color format.</param>
        ///<param name="width">Image width.</param>
        ///<exception cref="NotSupportedException">Image width is 0.</exception>
        ///<exception cref="NotSupportedException">The color format is not supported.</exception>
        public static PixImage CreatePixImage(ColorFormat colorFormat, int width)
        {
            // A zero width is rejected; the height is not set here.
            if (width == 0)
                throw new ArgumentException(resources.ZeroImageWidth);

            PixmPageWrapper pixmPage = new PixmPageWrapper
                                           {
                                               Width = width, 
                                               BitsPerSample = colorFormat.BitsPerSample,
                                               SamplesPerPixel = colorFormat.SamplesPerPixel, 
                                               Photometric = colorFormat.Photometric,
                                           };

            return new PixImage(pixmPage);
        }

        /// <summary>
        /// Simple import of existing PixImage.
        /// </summary>
        /// <param name="image">The existing PixImage instance.</param>
        public void Import(PixImage image)
        {
            // Null is rejected before Changing fires.
            if (image == null)
                throw new ArgumentNullException("image");

            OnChanging(this);

            lock (SyncRoot)
            {
                Preconditions.Run(CheckDisposed, SetTimeStamp);
                // Drops the current page first; UnloadFromMemory raises its event while this
                // thread holds SyncRoot.
                UnloadFromMemory();

                // The source is loaded if needed, so importing can read it from disk.
                if ((image.State & PixImageStates.Loaded) != PixImageStates.Loaded)
                    image.ForceLoad();

                ColorFormat colorFormat;
                // Copies the source page without transform, so the two images never share a native
                // page.
                m_PixmPage = image.m_PixmPage.Clone(Rectangle.Empty, new Point(), null, ColorFormat.Empty, out colorFormat);

                m_Width = m_Height = 0;
                m_Modified = true;
                ChangeMemoryPressure();
            }

            OnChanged(this);
        }

        ///<summary>
        /// Import BitmapSource instance.
        ///</summary>
        ///<param name="bitmap">BitmapSource instance.</param>
        ///<exception cref="NotSupportedException">Colorformat is not supported.</exception>
        public void ImportBitmapSource(BitmapSource bitmap)
        {
            if (bitmap == null)
                throw new ArgumentNullException("bitmap");

            OnChanging(this);
            
            lock (SyncRoot)
            {
                Preconditions.Run(CheckDisposed, SetTimeStamp);
                UnloadFromMemory();
            
                // The wrapper converts the BitmapSource; unsupported formats throw after the old
                // page has already been unloaded.
                m_PixmPage = PixmPageWrapper.ImportBitmapSource(bitmap);

                m_Width = m_Height = 0;
                m_Modified = true;
                ChangeMemoryPressure();
            }

            OnChanged(this);
        }

        /// <summary>
        /// Import Bitmap instance.
        /// </summary>
        /// <param name="bitmap">Bitmap instance.</param>
        /// <exception cref="NotSupportedException">Colorformat is not supported.</exception>
        public void Import(Bitmap bitmap)
        {
            if (bitmap == null)
                throw new ArgumentNullException("bitmap");

            OnChanging(this);

            lock (SyncRoot)
            {
                Preconditions.Run(CheckDisposed, SetTimeStamp);
                UnloadFromMemory();

                // Formats the page wrapper does not import directly are first converted: 16-bit
                // grayscale to 8-bit indexed, the other listed formats to 24-bit RGB.
                switch (bitmap.PixelFormat)
                {
                    case PixelFormat.Format16bppRgb555:
                    case PixelFormat.Format16bppRgb565:
                    case PixelFormat.Format16bppArgb1555:
                    case PixelFormat.Format16bppGrayScale:
                    case PixelFormat.Format48bppRgb:
                    case PixelFormat.Format64bppPArgb:
                    case PixelFormat.Format64bppArgb:
                        {
                            PixelFormat targetFormat = PixelFormat.Format24bppRgb;
                            if (bitmap.PixelFormat == PixelFormat.Format16bppGrayScale)
                            {
                                targetFormat = PixelFormat.Format8bppIndexed;
                            }
                            // The converted copy is disposed after import, while the caller's
                            // bitmap is left untouched.
                            using (Bitmap normalizedBitmap = bitmap.Clone(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                                targetFormat))
                            {
                                m_PixmPage = PixmPageWrapper.Import(normalizedBitmap);
                            }
                        }
                        break;

                    default:
                        m_PixmPage = PixmPageWrapper.Import(bitmap);
                        break;
                }

                m_Width = m_Height = 0;
                m_Modified = true;
                ChangeMemoryPressure();
            }

            OnChanged(this);
        }

        /// <summary>
        /// Creates a copy of PixImage.
        /// </summary>
        /// <returns>A copy of PixImage.</returns>
        public PixImage Clone()
        {
            return Clone(null);
        }

        public PixImage Clone(PixImageTransformer transformer)
        {
            lock (SyncRoot)
            {
                Preconditions.Run(CheckDisposed, CheckPixmPage, SetTimeStamp);
                ColorFormat colorFormat;
                // Copies the page through the transformer, then gives the clone its own annotation
                // document and feature set; storage is not copied, so the clone has none.
                var clone = new PixImage(m_PixmPage.Clone(Rectangle.Empty, transformer != null ? transformer.Offset : new Point(),
                    transformer != null ? transformer.Settings : null, ColorFormat.Empty, out colorFormat));
                if (m_Annotations != null)
                {
                    clone.m_Annotations = ((AnnotationDocument)m_Annotations).Clone();
                }
                // The binary round trip yields a deep copy, so later changes to either feature set
                // do not affect the other.
                if (m_Features != null)
                {
                    using (var stream = SerializeFeaturesToStream(m_Features))
                    {
                        clone.m_Features = DeserializeFeaturesFromStream(stream);
                    }
                }
                
                return clone;
            }
        }
        
        /// <summary>
        /// Maps an orientation to its row and column in SumOrientation's table; TopLeft and any
        /// value not listed map to 0.
        /// </summary>
        private static int OrientationIndex(PixOrientation orientation)
        {
            switch (orientation)
            {
                case PixOrientation.TopRight:
                    return 1;
                case PixOrientation.BottomRight:
                    return 2;
                case PixOrientation.BottomLeft:
                    return 3;
                case PixOrientation.LeftTopMirrored:
                    return 4;
                case PixOrientation.RightTopMirrored:
                    return 5;
                case PixOrientation.RightBottomMirrored:
                    return 6;
                case PixOrientation.LeftBottomMirrored:
                    return 7;
            }
            return 0;
        }

        /// <summary>
        /// The orientations that swap the axes; SummarizeTransformers swaps scale factors when the
        /// later transform is one of these.
        /// </summary>
        private static bool IsLandscapedOrientation(PixOrientation orientation)
        {
            bool returnValue = false;
            switch (orientation)
            {
                case PixOrientation.TopRight:
                case PixOrientation.BottomLeft:
                case PixOrientation.RightTopMirrored:
                case PixOrientation.LeftBottomMirrored:
                    returnValue = true;
                    break;
            }
            return returnValue;
        }

        /// <summary>
        /// Row 0 (TopLeft) lists every orientation in index order, so adding TopLeft as either
        /// argument returns the other argument unchanged.
        /// </summary>
        private static PixOrientation SumOrientation(PixOrientation orientation1, PixOrientation orientation2)
        {
            PixOrientation[,] orientations = new[,]
                                                        {
                                                            {
                                                                PixOrientation.TopLeft, PixOrientation.TopRight,
                                                                PixOrientation.BottomRight, PixOrientation.BottomLeft,
                                                                PixOrientation.LeftTopMirrored,
                                                                PixOrientation.RightTopMirrored,
                                                                PixOrientation.RightBottomMirrored,
                                                                PixOrientation.LeftBottomMirrored
                                                            },
                                                            {
                                                                PixOrientation.TopRight, PixOrientation.BottomRight,
                                                                PixOrientation.BottomLeft, PixOrientation.TopLeft,
                                                                PixOrientation.LeftBottomMirrored,
                                                                PixOrientation.LeftTopMirrored,
                                                                PixOrientation.RightTopMirrored,
                                                                PixOrientation.RightBottomMirrored
                                                            },
                                                            {
                                                                PixOrientation.BottomRight, PixOrientation.BottomLeft,
                                                                PixOrientation.TopLeft, PixOrientation.TopRight,
                                                                PixOrientation.RightBottomMirrored,
                                                                PixOrientation.LeftBottomMirrored,
                                                                PixOrientation.LeftTopMirrored,
                                                                PixOrientation.RightTopMirrored
                                                            },
                                                            {
                                                                PixOrientation.BottomLeft, PixOrientation.TopLeft,
                                                                PixOrientation.TopRight, PixOrientation.BottomRight,
                                                                PixOrientation.RightTopMirrored,
                                                                PixOrientation.RightBottomMirrored,
                                                                PixOrientation.LeftBottomMirrored,
                                                                PixOrientation.LeftTopMirrored
                                                            },
                                                            {
                                                                PixOrientation.LeftTopMirrored,
                                                                PixOrientation.RightTopMirrored,
                                                                PixOrientation.RightBottomMirrored,
                                                                PixOrientation.LeftBottomMirrored, PixOrientation.TopLeft,
                                                                PixOrientation.TopRight, PixOrientation.BottomRight,
                                                                PixOrientation.BottomLeft
                                                            },
                                                            {
                                                                PixOrientation.RightTopMirrored,
                                                                PixOrientation.RightBottomMirrored,
                                                                PixOrientation.LeftBottomMirrored,
                                                                PixOrientation.LeftTopMirrored, PixOrientation.BottomLeft,
                                                                PixOrientation.TopLeft, PixOrientation.TopRight,
                                                                PixOrientation.BottomRight
                                                            },
                                                            {
                                                                PixOrientation.RightBottomMirrored,
                                                                PixOrientation.LeftBottomMirrored,
                                                                PixOrientation.LeftTopMirrored,
                                                                PixOrientation.RightTopMirrored,
                                                                PixOrientation.BottomRight,
                                                                PixOrientation.BottomLeft, PixOrientation.TopLeft,
                                                                PixOrientation.TopRight
                                                            },
                                                            {
                                                                PixOrientation.LeftBottomMirrored,
                                                                PixOrientation.LeftTopMirrored,
                                                                PixOrientation.RightTopMirrored,
                                                                PixOrientation.RightBottomMirrored,
                                                                PixOrientation.TopRight,
                                                                PixOrientation.BottomRight, PixOrientation.BottomLeft,
                                                                PixOrientation.TopLeft
                                                            } 
                                                        };

            // Row comes from the second orientation and column from the first; TopRight plus
            // TopRight reads row 1, column 1 and gives BottomRight.
            return
                orientations[OrientationIndex(orientation2),
                             OrientationIndex(orientation1)];
        }

        /// <summary>
        /// Locks the image through a transaction for the conversion; Unlock runs from
        /// Transaction.Dispose even when the conversion throws.
        /// </summary>
        public static Point TransformImage2Client(PixImage image, Point inputPoint, PixImageTransformer transformer)
        {
            if (image == null)
                throw new ArgumentNullException("image");

            if (transformer == null)
                throw new ArgumentNullException("transformer");

            using (new Transaction("TransformImage2ClientTrans", () => image.Lock(), () => image.Unlock()))
            {
                // Loads the page if it is not in memory, while the lock is already held.
                image.CheckPixmPage();
                return image.PixmPage.PixmTransPage2Client(inputPoint, transformer.Settings);
            }
        }

        /// <summary>
        /// Inverse of TransformImage2Client, with the same locking scheme.
        /// </summary>
        public static Point TransformClient2Image(PixImage image, Point inputPoint, PixImageTransformer transformer)
        {
            if (image == null)
                throw new ArgumentNullException("image");

            if (transformer == null)
                throw new ArgumentNullException("transformer");

            using (new Transaction("TransformClient2Trans", () => image.Lock(), () => image.Unlock()))
            {
                image.CheckPixmPage();
                return image.PixmPage.PixmTransClient2Page(inputPoint, transformer.Settings);
            }
        }

        /// <summary>
        /// Reads the affine matrix of the Graphics transform and splits it into an orientation, a
        /// per-axis scale and an offset, returning null when these describe nothing to apply.
        /// </summary>
        public static PixImageTransformer TransformGraphics2Transformer(Graphics graphics, Size imageSize)
        {
            if (graphics == null)
                throw new ArgumentNullException("graphics");

            float m11, m12, m21, m22, dx, dy;
            // The Matrix returned by graphics.Transform is a copy and is disposed after its six
            // elements are read in GDI+ order m11, m12, m21, m22, dx, dy.
            using (Matrix transformation = graphics.Transform)
            {
                float[] matrix = transformation.Elements;

                m11 = matrix[0];
                m12 = matrix[1];
                m21 = matrix[2];
                m22 = matrix[3];
                dx = matrix[4];
                dy = matrix[5];
            }

            PixOrientation clientOrientation;
            // When the off-diagonal term dominates, the transform rotates by a quarter turn and
            // the axes are swapped.
            bool isSwapped = Math.Abs(m11) < Math.Abs(m21);
            if (isSwapped)
            {
                // The signs of the dominant terms pick one of the eight orientations; an identity
                // matrix gives TopLeft and m11 = m22 = -1 gives BottomRight.
                if (m21 >= 0)
                    clientOrientation = m12 >= 0 ? PixOrientation.RightTopMirrored : PixOrientation.BottomLeft;
                else
                    clientOrientation = m12 >= 0 ? PixOrientation.TopRight : PixOrientation.LeftBottomMirrored;
            }
            else
            {
                if (m11 >= 0)
                    clientOrientation = m22 >= 0 ? PixOrientation.TopLeft : PixOrientation.RightBottomMirrored;
                else
                    clientOrientation = m22 >= 0 ? PixOrientation.LeftTopMirrored : PixOrientation.BottomRight;
            }

            // The dominant terms serve as the per-axis scale, signed, taken from the off-diagonal
            // pair when the axes are swapped.
            float landX, landY;
            if (isSwapped)
            {
                landX = m21;
                landY = m12;
            }
            else
            {
                landX = m11;
                landY = m22;
            }

            // For flipped axes the translation points at the far edge of the image, so the edge
            // length times the scale is subtracted. A 200x100 image with m11 = m22 = -1, dx = 300
            // and dy = 150 gives clientX 500, clientY 250 and an offset of (-500,-250).
            float clientX = dx, clientY = dy;
            switch (clientOrientation)
            {
                case PixOrientation.RightBottomMirrored:
                    clientY -= imageSize.Height * landY;
                    break;
                case PixOrientation.LeftTopMirrored:
                    clientX -= imageSize.Width * landX;
                    break;
                case PixOrientation.BottomRight:
                    clientX -= imageSize.Width * landX;
                    clientY -= imageSize.Height * landY;
                    break;
                case PixOrientation.BottomLeft:
                    clientY -= imageSize.Width * landY;
                    break;
                case PixOrientation.TopRight:
                    clientX -= imageSize.Height * landX;
                    break;
                case PixOrientation.LeftBottomMirrored:
                    clientX -= imageSize.Height * landX;
                    clientY -= imageSize.Width * landY;
                    break;
            }

            // Scales are rounded to thousandths, away from zero on ties.
            Rational horizScale = new Rational((int) Math.Round(landX * DoubleToRationalDenominator,
                                                    MidpointRounding.AwayFromZero), DoubleToRationalDenominator);
            Rational vertScale = new Rational((int) Math.Round(landY*DoubleToRationalDenominator,
                                                    MidpointRounding.AwayFromZero), DoubleToRationalDenominator);
            Point offset = new Point(-(int) Math.Round(clientX, MidpointRounding.AwayFromZero),
                -(int) Math.Round(clientY, MidpointRounding.AwayFromZero));

            PixImageTransformer transformer = null;
            // Null means no transform was found; Draw then uses the caller's transformer alone.
            if ((clientOrientation != PixOrientation.TopLeft) || 
                horizScale != default(Rational) || vertScale != default(Rational) || offset != new Point())
            {
                transformer = new PixImageTransformer();
                transformer.Orientation = clientOrientation;
                transformer.Scale = new Scaling(horizScale, vertScale);
                transformer.Offset = offset;
            }

            return transformer;
        }

        /// <summary>
        /// Combines two transformers so that primaryTransformer applies first and postTransformer
        /// after it; both are required.
        /// </summary>
        private static PixImageTransformer SummarizeTransformers(PixImageTransformer primaryTransformer, PixImageTransformer postTransformer)
        {
            if (primaryTransformer == null) 
                throw new ArgumentNullException("primaryTransformer");

            if (postTransformer == null)
                throw new ArgumentNullException("postTransformer");

            // Starts from a clone of the primary, so its other settings carry over.
            PixImageTransformer transformer = primaryTransformer.Clone();

            transformer.Orientation = SumOrientation(primaryTransformer.Orientation, postTransformer.Orientation);
           
            Scaling summaryScaling = new Scaling();
           
            // Smoothing is kept if either transformer asked for it.
            summaryScaling.Smoothing = primaryTransformer.Scale.Smoothing || postTransformer.Scale.Smoothing;
            
            // When the later transform swaps axes, each of its scales multiplies the primary's
            // scale on the other axis.
            if (IsLandscapedOrientation(postTransformer.Orientation))
            {
                summaryScaling.XScale = primaryTransformer.Scale.YScale*postTransformer.Scale.XScale;
                summaryScaling.YScale = primaryTransformer.Scale.XScale*postTransformer.Scale.YScale;
            }
            else
            {
                summaryScaling.XScale = primaryTransformer.Scale.XScale*postTransformer.Scale.XScale;
                summaryScaling.YScale = primaryTransformer.Scale.YScale*postTransformer.Scale.YScale;    
            }
            transformer.Scale = summaryScaling;

            // Rotates or mirrors the primary offset by the later orientation; TopRight turns
            // (10,20) into (-20,10). With TopLeft no case matches and the cloned offset is kept.
            switch (postTransformer.Orientation)
            {
                case PixOrientation.TopRight:
                    transformer.Offset = new Point(-primaryTransformer.Offset.Y, primaryTransformer.Offset.X);
                    break;
                case PixOrientation.BottomRight:
                    transformer.Offset = new Point(-primaryTransformer.Offset.X, -primaryTransformer.Offset.Y);
                    break;
                case PixOrientation.BottomLeft:
                    transformer.Offset = new Point(primaryTransformer.Offset.Y, -primaryTransformer.Offset.X);
                    break;
                case PixOrientation.LeftTopMirrored:
                    transformer.Offset = new Point(-primaryTransformer.Offset.X, primaryTransformer.Offset.Y);
                    break;
                case PixOrientation.RightTopMirrored:
                    transformer.Offset = new Point(primaryTransformer.Offset.Y, primaryTransformer.Offset.X);
                    break;
                case PixOrientation.RightBottomMirrored:
                    transformer.Offset = new Point(primaryTransformer.Offset.X, -primaryTransformer.Offset.Y);
                    break;
                case PixOrientation.LeftBottomMirrored:
                    transformer.Offset = new Point(-primaryTransformer.Offset.Y, -primaryTransformer.Offset.X);
                    break;
            }
            // The rotated offset is scaled by the later scale and the later offset is added:
            // (-20,10) with scales 2 and 1 and offset (5,5) gives (-35,15).
            transformer.Offset = new Point(
                (int)Math.Round((double)((Rational)transformer.Offset.X * postTransformer.Scale.XScale), MidpointRounding.AwayFromZero) + postTransformer.Offset.X,
                (int)Math.Round((double)((Rational)transformer.Offset.Y * postTransformer.Scale.YScale), MidpointRounding.AwayFromZero) + postTransformer.Offset.Y);
            return transformer;
        }

        /// <summary>
        /// The stream is returned positioned at its end; DeserializeFeaturesFromStream rewinds it
        /// before reading.
        /// </summary>
        private static MemoryStream SerializeFeaturesToStream(ImageFeatures o)
        {
            MemoryStream stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, o);
            return stream;
        }

        private static ImageFeatures DeserializeFeaturesFromStream(MemoryStream stream)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            stream.Seek(0, SeekOrigin.Begin);
            return (ImageFeatures) formatter.Deserialize(stream);
        }

        /// <summary>
        /// The getter does not load and returns null while unloaded; the setter only stores the
        /// reference.
        /// </summary>
        internal PixmPageWrapper PixmPage
        {
            get
            {
                lock (SyncRoot)
                {
                    Preconditions.Run(CheckDisposed, SetTimeStamp);
                    return m_PixmPage;
                }
            }
            set
            {
                lock (SyncRoot)
                {
                    Preconditions.Run(CheckDisposed, SetTimeStamp);
                    m_PixmPage = value;
                }
            }
        }

        /// <summary>
        /// Managed cleanup runs only when disposing, but both paths drop references and remove
        /// memory pressure, and base.Dispose runs even if cleanup throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    InstanceCounter.Instance[typeof(PixImage)].Decrease();
                    ClearStorageInformation();
                    if (m_PixmPage != null)
                        m_PixmPage.Dispose();
                    if (m_Annotations != null)
                        m_Annotations.Dispose();
                }

                m_PixmPage = null;
                m_Annotations = null;
                m_StorageInformation = null;

                RemoveMemoryPressure();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Heart of the lazy loading: with no page in memory, it loads from storage or temporary
        /// storage, or throws PixStorageDetachedException after a detach and
        /// PixImageNotInitializedException otherwise.
        /// </summary>
        private void CheckPixmPage()
        {
            DetachStorageIfNeeded();

            lock (SyncRoot)
            {
                if (m_PixmPage == null)
                {                   
                    if ((m_StorageInformation == null) && (m_Features.TempStorageInformation == null))
                    {
                        if (m_IsStorageDetached)
                            throw new PixStorageDetachedException(resources.StorageDetachedFromImage);

                        throw new PixImageNotInitializedException(resources.ImageIsNotInitialized);
                    }
					
                    // ForceLoad unloads, loads and raises Loading and Loaded, and that can happen
                    // inside any getter that runs this check.
                    ForceLoad();
                }
            }
        }

        /// <summary>
        /// Handles a deleted file page when no UnloadedFromMemory listener hooked PageRemoved.
        /// </summary>
        private void DetachStorageIfNeeded()
        {
            if ((HasSubscribers() == false) && (m_StorageInformation != null) && (m_StorageInformation.IsPageRemoved))
            {
                DetachStorage();
            }
        }

        /// <summary>
        /// The old wrapper is unhooked and disposed, which ends its file notifications, before the
        /// new wrapper subscribes to its own.
        /// </summary>
        private void SetNewStorageInformation(PixStorageInformation value)
        {
            if (m_StorageInformation != null)
            {
                m_StorageInformation.PageRemoved -= PageRemoved;
                m_StorageInformation.Dispose();
            }

            m_StorageInformation = value != null ? new NotifiableStorageInformation(value) : null;
            // PageRemoved is hooked only while there are unload listeners, matching the event
            // accessors.
            if (m_StorageInformation != null && HasSubscribers())
            {
                m_StorageInformation.PageRemoved += PageRemoved;
            }
        }
        
        private bool HasSubscribers()
        {
            return (m_UnloadedSubscribersCount != 0);
        }

        /// <summary>
        /// Raised from the storage's file notification, so the detach can run on the notifier's
        /// thread.
        /// </summary>
        private void PageRemoved(object sender, EventArgs e)
        {
            DetachStorage();
        }
        
        private void SetTimeStamp()
        {
            lock (m_TimeStampSync)
            {
                // TickCount is in milliseconds since system start and wraps around after about
                // 24.9 days.
                m_TimeStamp = Environment.TickCount;
            }
        }

        private void AddMemoryPressure()
        {
            // The amount is stored so RemoveMemoryPressure later removes exactly what was added;
            // zero, as for a page with no size, adds nothing.
            m_MemoryPressure = ApproximateImageSize;
            if (m_MemoryPressure != 0)
                GC.AddMemoryPressure(m_MemoryPressure);
        }

        private void RemoveMemoryPressure()
        {
            if (m_MemoryPressure != 0)
            {
                GC.RemoveMemoryPressure(m_MemoryPressure);
                m_MemoryPressure = 0;
            }
        }

        [field: NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long m_MemoryPressure;

        /// <summary>
        /// Recomputes pressure after the page was replaced or resized.
        /// </summary>
        internal void ChangeMemoryPressure()
        {
            lock (SyncRoot)
            {
                RemoveMemoryPressure();
                AddMemoryPressure();
            }
        }

        /// <summary>
        /// Bytes estimated as width times height times samples times bits over 8: 1000 x 2000 with
        /// 3 samples of 8 bits gives 6,000,000. Overflow in the checked product gives
        /// Int64.MaxValue.
        /// </summary>
        private long ApproximateImageSize
        {
            get
            {
                if (m_PixmPage != null)
                {          
                    try
                    {
                        return checked((long)Width * Height * ColorFormat.SamplesPerPixel * ColorFormat.BitsPerSample) /
                           8L;
                    }
                    catch (OverflowException)
                    {
                        return Int64.MaxValue;
                    }
                }
                return 0;
            }
        }

        private void LoadImage()
        {
            // The temporary copy is preferred when present; the regular storage is used only
            // without it.
            PixStorageInformation tempInfo = m_Features.TempStorageInformation;
            PixStorageInformation info = m_StorageInformation;

            if (tempInfo == null && info == null)
                throw new PixStorageInformationIsNullException(resources.IncorrectStorageInformation);

            // Marks the load so that storage updates made while loading raise no Changing or
            // Changed events.
            using (new Transaction(ForceLoadTrans))
            {
                if (tempInfo != null)
                {
                    // Inside this transaction any storage assignment is ignored, so loading from
                    // the temporary copy leaves the storage pointing at the real file.
                    using (new Transaction(LoadFromTempFileTrans))
                    {
                       PixImageStorage.LoadImpl(this, tempInfo.FileName, tempInfo.PageNumber, tempInfo.RIO);
                        
                    }

                    return;
                }
                PixImageStorage.LoadImpl(this, info.FileName, info.PageNumber, info.RIO);
            }
        }

        /// <summary>
        /// A PixNotSupportedTagException leaves the image without annotations instead of failing
        /// the load.
        /// </summary>
        private void LoadAnnotations()
        {
            try
            {
                m_Annotations = PixImageAnnotationStorage.Load(m_StorageInformation);
                OnAnnotationsChanged(this);
            }
            catch (PixNotSupportedTagException)
            {
                m_Annotations = null;
            }
        }

        /// <summary>
        /// Null delegates fall back to the built-in loaders, so callers can swap either step.
        /// </summary>
        internal void RunLoadWorkflow(Action loadImage, Action loadAnnotations)
        {
            if (loadImage == null)
                loadImage = LoadImage;
           if (loadAnnotations == null)
                loadAnnotations = LoadAnnotations;
            
            Preconditions.Run(CheckDisposed, DetachStorageIfNeeded, SetTimeStamp);

            PixImageLoadingEventArgs args = new PixImageLoadingEventArgs();
            // Runs before unloading, so handlers still see the old page and can set
            // LoadAnnotationDocument.
            OnLoading(args);

            UnloadFromMemory();

            lock (SyncRoot)
            {
                bool dirty = false;
                try
                {
                    // If loading throws, dirty stays false and the finally block disposes any
                    // partial page; memory pressure is recomputed either way.
                    loadImage();
                    dirty = true;
                }
                finally
                {
                    if (!dirty)
                    {
                        if (m_PixmPage != null)
                        {
                            m_PixmPage.Dispose();
                            m_PixmPage = null;
                        }
                    }
                    ChangeMemoryPressure();
                }

                // Annotations load only when requested and none are held, so an existing document
                // survives a reload.
                if (args.LoadAnnotationDocument && m_Annotations == null)
                    loadAnnotations();
            }

            OnLoaded(this);
        }

        private void OnUnloadedFromMemory(PixImage image)
        {
            // The delegate is copied to a local so a concurrent unsubscribe cannot null it between
            // the check and the call.
            EventHandler<PixImageChangeEventArgs> handler = m_UnloadedFromMemoryDelegate;
            if (handler != null) handler(this, new PixImageChangeEventArgs(image));
        }

        private void OnFlushing(PixImageFlushingEventArgs args)
        {
            EventHandler<PixImageFlushingEventArgs> handler = this.Flushing;
            if (handler != null) handler(this, args);
        }

        private void OnFlushed(PixImage image)
        {
            EventHandler<PixImageChangeEventArgs> handler = Flushed;
            if (handler != null) handler(this, new PixImageChangeEventArgs(image));
        }

        private void OnChanging(PixImage image)
        {
            EventHandler<PixImageChangeEventArgs> handler = Changing;
            if (handler != null)
                handler(this, new PixImageChangeEventArgs(image));
        }

        private void OnChanged(PixImage image)
        {
            EventHandler<PixImageChangeEventArgs> handler = Changed;
            if (handler != null)
                handler(this, new PixImageChangeEventArgs(image));
        }

        private void OnLoading(PixImageLoadingEventArgs args)
        {
            EventHandler<PixImageLoadingEventArgs> handler = Loading;
            if (handler != null)
                handler(this, args);
        }

        private void OnLoaded(PixImage image)
        {
            EventHandler<PixImageChangeEventArgs> handler = Loaded;
            if (handler != null)
                handler(this, new PixImageChangeEventArgs(image));
        }

        private void OnAnnotationsChanged(PixImage image)
        {
            var handler = AnnotationsChanged;
            if (handler != null)
                handler(this, new PixImageChangeEventArgs(image));
        }

        /// <summary>
        /// After binary deserialization the page is not restored, so the image reloads from storage
        /// on first use and starts unmodified.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            m_PixmPage = null;
            m_Modified = false;
            m_TimeStampSync = new object();
            SetTimeStamp();
        }

        /// <summary>
        /// Returning null is the usual pattern for IXmlSerializable.
        /// </summary>
        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            ReadXml(reader);
        }

        /// <summary>
        /// Reads the metadata written by WriteXml: Side, Barcodes, Items, then Storage with
        /// FileName and PageNumber; an optional Image wrapper element is consumed first.
        /// </summary>
        protected virtual void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            lock (SyncRoot)
            {
                Preconditions.Run(CheckDisposed, SetTimeStamp);

                if (reader.Name == "Image")
                    reader.ReadStartElement("Image");

                reader.ReadStartElement("ImageMetadata");

                    reader.ReadStartElement("Side");
                    // An empty Side element keeps the current page side.
                    if (!reader.IsEmptyElement)
                        m_Features.PageSide = (PixPageSide)Enum.Parse(typeof (PixPageSide), reader.ReadString());
                    reader.ReadEndElement();

                    // Barcode attributes are read before ReadStartElement moves past them; the
                    // Length attribute fills Height.
                    if (!reader.IsEmptyElement)
                    {
                        reader.ReadStartElement("Barcodes");
                        do
                        {
                            Barcode barcode = new Barcode();

                            barcode.Type = (PixBarcodeType)Enum.Parse(typeof(PixBarcodeType), reader["Type"]);
                            barcode.PosX = Int32.Parse(reader["PosX"]);
                            barcode.PosY = Int32.Parse(reader["PosY"]);
                            barcode.Width = Int32.Parse(reader["Width"]);
                            barcode.Height = Int32.Parse(reader["Length"]);
                            barcode.Orientation = (PixOrientation)Enum.Parse(typeof(PixOrientation), reader["Orientation"]);
                            
                            reader.ReadStartElement("Barcode");
                                reader.ReadStartElement("Text");
                                barcode.Text = reader.ReadString();
                                reader.ReadEndElement();
                            
                            m_Features.BarcodeList.Add(barcode);
                        }
                        while (reader.ReadToNextSibling("Barcode"));
                    }

                    // Moves to Items whichever Barcodes form came before.
                    reader.ReadToFollowing("Items");

                    if (!reader.IsEmptyElement)
                    {
                        reader.ReadToDescendant("Item");
                        do
                        {
                            string key, value;
                            ReadDictionaryItem(reader, out key, out value);

                            // Known keys set the typed flags; any other key is added to the
                            // feature set as a string.
                            switch(key)
                            {
                                case "PageDeleted":
                                    m_Features.PageDeleted = bool.Parse(value);
                                    break;
                                case "BlankPage":
                                    m_Features.BlankPage = bool.Parse(value);
                                    break;
                                case "HardwareJobSeparator":
                                    m_Features.HardwareJobSeparator = bool.Parse(value);
                                    break;
                                default:
                                    m_Features.Add(key, value);
                                    break;
                            }
                        }
                        while (reader.ReadToNextSibling("Item"));
                        reader.ReadEndElement();
                    }
                    else
                    {
                        reader.Skip();
                    }

                reader.ReadEndElement();

                // A non-empty Storage element sets a new storage with the default file type; an
                // empty one is only consumed.
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement("Storage");
                    reader.ReadStartElement("FileName");
                    string fileName = reader.ReadString();
                    reader.ReadEndElement();
                    reader.ReadStartElement("PageNumber");
                    int pageNumber = Int32.Parse(reader.ReadString());
                    reader.ReadEndElement();

                    reader.ReadEndElement();
                    SetNewStorageInformation(new PixStorageInformation(fileName, pageNumber, default(PixFileType)));
                }
                else
                {
                    reader.ReadStartElement("Storage");
                }
            }
        }
        /// <summary>
        /// Reads the Key attribute and then the text of the following Value element.
        /// </summary>
        private static void ReadDictionaryItem(XmlReader reader, out string key, out string value)
        {
            key = reader["Key"];
            reader.ReadToFollowing("Value");
            value = reader.ReadString();
            reader.ReadEndElement();
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            WriteXml(writer);
        }

        /// <summary>
        /// Writes the three flags as items first and then each entry of the feature set, in the
        /// layout ReadXml expects; Storage is written empty when there is no storage.
        /// </summary>
        protected virtual void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            lock (SyncRoot)
            {
                Preconditions.Run(CheckDisposed, SetTimeStamp);

                writer.WriteStartElement("ImageMetadata");

                    writer.WriteStartElement("Side");
                    writer.WriteValue(Features.PageSide.ToString());
                    writer.WriteEndElement();

                    writer.WriteStartElement("Barcodes");
                    foreach (Barcode barcode in m_Features.BarcodeList)
                    {
                        writer.WriteStartElement("Barcode");
                        writer.WriteAttributeString("Type", barcode.Type.ToString());
                        writer.WriteAttributeString("PosX", barcode.PosX.ToString());
                        writer.WriteAttributeString("PosY", barcode.PosY.ToString());
                        writer.WriteAttributeString("Width", barcode.Width.ToString());
                        // Height goes into the Length attribute, matching ReadXml.
                        writer.WriteAttributeString("Length", barcode.Height.ToString());
                        writer.WriteAttributeString("Orientation", barcode.Orientation.ToString());

                        writer.WriteStartElement("Text");
                        writer.WriteValue(barcode.Text);
                        writer.WriteEndElement();

                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();

                    writer.WriteStartElement("Items");
                    WriteDictionaryItem(writer, "PageDeleted", m_Features.PageDeleted.ToString());
                    WriteDictionaryItem(writer, "BlankPage", m_Features.BlankPage.ToString());
                    WriteDictionaryItem(writer, "HardwareJobSeparator", m_Features.HardwareJobSeparator.ToString());

                    foreach (var item in m_Features)
                    {
                        WriteDictionaryItem(writer, item.Key, item.Value.ToString());
                    }
                    writer.WriteEndElement();

                writer.WriteEndElement();

                writer.WriteStartElement("Storage");

                if (m_StorageInformation != null)
                {
                    writer.WriteStartElement("FileName");
                    writer.WriteValue(m_StorageInformation.FileName);
                    writer.WriteEndElement();
                    writer.WriteStartElement("PageNumber");
                    writer.WriteValue(m_StorageInformation.PageNumber);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes one Item with a Key attribute and a Value child element.
        /// </summary>
        private static void WriteDictionaryItem(XmlWriter writer, string key, string value)
        {
            writer.WriteStartElement("Item");
            writer.WriteAttributeString("Key", key);

            writer.WriteStartElement("Value");
            writer.WriteValue(value);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Storage location that follows changes to its file: it subscribes to FileChangeNotifier
        /// on creation, keeps its page number current as pages move, and flags itself removed when
        /// its page is deleted.
        /// </summary>
        [Serializable()]
        internal class NotifiableStorageInformation : PixStorageInformation, IFileEvents, IDisposable
        {
            public NotifiableStorageInformation(PixStorageInformation info) :
                base(info.FileName, info.PageNumber, info.FileType, info.CompressionSettings, info.OriginalCompressionSettings, info.RIO)
            {
                SubscribeFileNotifications();
            }

            /// <summary>
            /// A removed page has already unsubscribed, so only a live wrapper unsubscribes here.
            /// </summary>
            public void Dispose()
            {
                if (!m_IsPageRemoved)
                {
                    UnsubscribeFileNotifications();
                }
            }

            public bool IsPageRemoved
            {
                get
                {
                    lock (this)
                    {
                        return m_IsPageRemoved;
                    }
                }
                // Only true is acted on; setting it also unsubscribes, so a removed wrapper gets
                // no further notifications.
                private set
                {
                    lock (this)
                    {
                        if (value)
                        {
                            m_IsPageRemoved = true;
                            UnsubscribeFileNotifications();
                        }
                    }
                }
            }

            [field: NonSerialized]
            public event EventHandler PageRemoved;

            /// <summary>
            /// PageRemoved is read twice without a local copy, so a concurrent unsubscribe between
            /// the check and the call can null it.
            /// </summary>
            protected void OnPageRemoved()
            {
                if (PageRemoved != null)
                    PageRemoved(this, EventArgs.Empty);
            }


            /// <summary>
            /// An empty or null file name subscribes to nothing.
            /// </summary>
            private void SubscribeFileNotifications()
            {
                if (!String.IsNullOrEmpty(FileName))
                    FileChangeNotifier.Instance.Subscribe(FileName, RIO, this);
            }

            private void UnsubscribeFileNotifications()
            {
                if (!String.IsNullOrEmpty(FileName))
                    FileChangeNotifier.Instance.Unsubscribe(FileName, RIO, this);
            }

            [NonSerialized] private object m_Cleaner;
            private bool m_IsPageRemoved;

            /// <summary>
            /// Subscriptions are not carried by serialization, so they are renewed after
            /// deserializing.
            /// </summary>
            [OnDeserialized]
            private void OnDeserialized(StreamingContext context)
            {
                SubscribeFileNotifications();
            }

            /// <summary>
            /// Moving first..last before pos shifts pages in between up: moving pages 2..3 to 0
            /// puts page 3 at 1 and page 0 at 2. Moving 1..2 to 5 puts page 3 at 1 and page 2 at 4.
            /// </summary>
            void IFileEvents.PagesMoved(string fileName, int first, int last, int pos)
            {
                lock (this)
                {
                    if (pos < first)
                    {
                        if (PageNumber >= pos && PageNumber < first)
                            PageNumber += last - first + 1;
                        else if (PageNumber >= first && PageNumber <= last)
                            PageNumber = pos + (PageNumber - first);
                    }
                    else if (pos > last)
                    {
                        if (PageNumber > last && PageNumber < pos)
                            PageNumber -= last - first + 1;
                        else if (PageNumber >= first && PageNumber <= last)
                            PageNumber = first + (pos - last - 1) + (PageNumber - first);
                    }
                }
            }

            /// <summary>
            /// Pages before the deleted range stay; a page inside it is flagged removed; a later
            /// page moves down by the count, so page 5 after deleting 1..3 becomes 2.
            /// </summary>
            void IFileEvents.PagesDeleted(string fileName, int first, int last)
            {
                lock (this)
                {
                    if (first > PageNumber)
                        return;

                    if (first <= PageNumber && last >= PageNumber)
                        IsPageRemoved = true;
                    else
                        PageNumber -= last - first + 1;
                }
                // The event is raised after the lock is released.
                if (IsPageRemoved)
                    OnPageRemoved();
            }

            /// <summary>
            /// An insert at or before this page shifts it: page 2 with an insert at 2 becomes 3.
            /// </summary>
            void IFileEvents.PageInserted(string fileName, int pos)
            {
                lock (this)
                {
                    if (pos <= PageNumber)
                        PageNumber++;
                }
            }

            void IFileEvents.SetCleaner(object cleaner)
            {
                m_Cleaner = cleaner;
            }
        }
    }
}
