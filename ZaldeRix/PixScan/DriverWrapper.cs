/*
 * Wraps a BaseIsisDriver in a disposable .NET object that lazily initializes the driver and
 * exposes image-format tags as typed properties. Tag access goes through CheckAndInitDriver, which
 * initializes the base driver and then this wrapper's own structure once. SetTag and GetTag
 * bracket each base call with the virtual LockDriver/UnlockDriver pair, which does nothing here
 * and can be overridden to add locking. Equality is by identity of the underlying driver object,
 * so two wrappers over the same driver are equal. The constructors and Dispose maintain a per-type
 * instance count.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixScan
{
    /// <summary>
    /// Encloses the Isis driver and adds functions
    /// The driver itself is wrapped by 'BaseIsisDriver' clss which is more C++ dedicated.
    /// This class is the .NET wrapper
    /// </summary>
    [DebuggerDisplay("{DriverName}")]
    public class DriverWrapper: DisposableObject, IEquatable<DriverWrapper>
    {
        /// <summary>
        /// Tag ids read and written by the typed properties and listed by OutputTags.
        /// </summary>
        private const TagId k_BitsPerSample = (TagId)258;
        private const TagId k_Compression = (TagId)259;
        private const TagId kPhotometric = (TagId)262;
        private const TagId k_SamplesPerPixel = (TagId)277;

        private readonly BaseIsisDriver m_BaseDriver;

        /// <summary>
        /// Guarded by SyncRoot in both accessors.
        /// </summary>
        private bool m_UsedByPipeProcess;
        internal bool UsedByPipeProcess
        {
            get 
            {
                CheckDisposed( );
                lock (SyncRoot)
                {
                    return m_UsedByPipeProcess;
                }
            }
            set 
            {
                CheckDisposed( );
                lock (SyncRoot)
                {
                    m_UsedByPipeProcess = value;
                }
            }
        }

        internal bool m_DriverStructureInitialized = false;

        /// <summary>
        /// Uses the given driver as is. Dispose disposes it, so the wrapper takes over its
        /// lifetime.
        /// </summary>
        public DriverWrapper(BaseIsisDriver driver)
        {
            InstanceCounter.Instance[typeof(DriverWrapper)].Increase();
            m_BaseDriver = driver;
        }
        public DriverWrapper(string driverName)
        {
            m_BaseDriver = DriversManager.GetDriver(driverName, true);
            InstanceCounter.Instance[typeof(DriverWrapper)].Increase();
        }

        /// <summary>
        /// delayInitialize is inverted into initOnLoad, and GetDriver inverts it again when it
        /// builds the BaseIsisDriver, so true here reaches that constructor as true.
        /// </summary>
        public DriverWrapper(string driverName, bool delayInitialize)
        {
            m_BaseDriver = DriversManager.GetDriver(driverName, !delayInitialize);
            InstanceCounter.Instance[typeof(DriverWrapper)].Increase();
        }

        public DriverWrapper(string driverName, bool delayInitialize, DriverPlatform driverPlatform)
        {
            m_BaseDriver = DriversManager.GetDriver(driverName, !delayInitialize, driverPlatform);
            InstanceCounter.Instance[typeof(DriverWrapper)].Increase();
        }

        /// <summary>
        /// Only a disposing call decrements the counter and disposes the base driver. base.Dispose
        /// runs in the finally block even if disposing the driver throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    InstanceCounter.Instance[typeof(DriverWrapper)].Decrease();
                    if (null != m_BaseDriver)
                    {
                        m_BaseDriver.Dispose();
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Gets the DriverProperty name
        /// </summary>
        /// <returns>The driver name.</returns>
        public override string ToString()
        {
            return DriverName;
        }

        /// <summary>
        /// The base version only marks the structure as initialized. An override that does not call
        /// it leaves the flag false and is invoked again on every CheckAndInitDriver.
        /// </summary>
        internal virtual void InitializeDriver()
        {
            m_DriverStructureInitialized = true;
        }

        internal void CheckAndInitDriver()
        {
            CheckDisposed();
            // Initializes the shared base driver first, then this wrapper's structure once.
            if (!IsisDriver.DriverInitialized)
            {
                IsisDriver.Initialize( null );
            }
            if (!m_DriverStructureInitialized)
            {
                InitializeDriver();
            }
        }

        //===============================================================
        // Driver property access
        //===============================================================
        public string DriverName
        {
            get
            {
                CheckDisposed();
                return m_BaseDriver.DriverInfo.Name;
            }
        }

        public BaseIsisDriver IsisDriver
        {
            get 
            {
                CheckDisposed();
                return m_BaseDriver; 
            }
        }

        public int SamplesPerPixel
        {
            get
            {
                CheckAndInitDriver();
                return (int)GetTag(k_SamplesPerPixel).Value;
            }
            set
            {
                CheckAndInitDriver();
                SetTag(new TagInt(k_SamplesPerPixel, value));
            }
        }

        public ColorFormat ColorFormat
        {
            get
            {
                CheckAndInitDriver();
                // Photometric falls back to MINISBLACK when the driver has no such tag, while
                // samples per pixel and bits per sample are read unconditionally.
                return new ColorFormat(SamplesPerPixel, BitsPerSample, SafeGetTagValue(kPhotometric, PixPhotometric.MINISBLACK));
            }
            set
            {
                CheckAndInitDriver();
                // Samples are written before bits, and photometric is written only when the driver
                // has that tag, so a format without it can still be applied.
                SamplesPerPixel = value.SamplesPerPixel;
                BitsPerSample = value.BitsPerSample;
                if (TagExists(kPhotometric))
                {
                    Photometric = value.Photometric;
                }
            }
        }

        public int BitsPerSample
        {
            get
            {
                CheckAndInitDriver();
                return (int)GetTag(k_BitsPerSample).Value;
            }
            set
            {
                CheckAndInitDriver();                
                SetTag(new TagInt(k_BitsPerSample, value));
            }
        }

        public PixPhotometric Photometric
        {
            get
            {
                CheckAndInitDriver();
                return (PixPhotometric)GetTag(kPhotometric).Value;
            }
            set
            {
                CheckAndInitDriver();
                SetTag(new TagInt(kPhotometric, (int)value));
            }
        }

        public EnumerableDriverProperty<PixCompression> Compression
        {
            get
            {
                // Returns a new property object on each call. Unlike the other properties, this
                // getter does not initialize the driver itself.
                return new EnumerableDriverProperty<PixCompression>(this, (int)k_Compression);
            }
        }

        public DriverConfiguration Configuration
        {
            get
            {
                CheckAndInitDriver();
                // Returns a new configuration object on each read, so its cached default string is
                // not shared between reads.
                return new DriverConfiguration(m_BaseDriver);
            }
        }

        //==============================================================
        // Function wrapper
        //==============================================================
        public virtual void LockDriver()
        {
        }

        public virtual void UnlockDriver()
        {
        }

        public virtual void SetTag(ITag tag)
        {
            CheckAndInitDriver();
            LockDriver();
            try
            {
                m_BaseDriver.SetTag(tag);
            }
            finally
            {
                UnlockDriver();
            }
        }

        internal void SetTag(ITag tag, bool skipCallback)
        {
            LockDriver();
            try
            {
                // With skipCallback false, the virtual SetTag runs inside this lock and takes
                // LockDriver a second time, so an override must tolerate nested locking. With
                // true, the base driver is called directly, skipping CheckAndInitDriver and any
                // override.
                if (!skipCallback)
                {
                    SetTag(tag);
                }
                else
                {
                    m_BaseDriver.SetTag(tag);
                }
            }
            finally
            {
                UnlockDriver( );
            }
        }
        
        /// <summary>
        /// Returns defaultValue when the driver lacks the tag. Otherwise Value is cast to T, which
        /// throws if the stored type differs.
        /// </summary>
        internal T SafeGetTagValue<T>(TagId tagId, T defaultValue) 
        {
            if (!TagExists(tagId))
            {
                return defaultValue;
            }
            return (T)GetTag(tagId).Value;
        }
        
        public ITag GetTag(TagId tagId)
        {
            CheckAndInitDriver();
            LockDriver();
            try
            {
                return m_BaseDriver.GetTag(tagId);
            }
            finally
            {
                UnlockDriver();
            }
        }
        
        public IChoiceItem GetChoice(TagId tag)
        {
            CheckAndInitDriver();
            return IsisDriver.GetChoice(tag);
        }

        public bool TagExists(TagId tagId)
        {
            CheckAndInitDriver();
            return m_BaseDriver.TagExists(tagId);
        }

        #region IEquatable<DriverWrapper> Members

        public override int GetHashCode( )
        {
            // The hash comes from the wrapped driver object, matching what Equals compares.
            CheckDisposed();
            return (null == m_BaseDriver) ? 0 : RuntimeHelpers.GetHashCode(m_BaseDriver.Driver);
        }

        public bool Equals(DriverWrapper obj)
        {
            // A disposed other wrapper, or a missing base driver on either side, never compares
            // equal.
            return (obj != null)
                && (obj.IsDisposed == false)
                && (null != m_BaseDriver)
                && (null != obj.m_BaseDriver)
                && ReferenceEquals(m_BaseDriver.Driver, obj.m_BaseDriver.Driver);
        }

        public override bool Equals(object obj)
        {
            if (null == obj)
            {
                return false;
            }
            // Requires the exact same runtime type, so a derived wrapper never equals a base
            // wrapper through this overload.
            if (GetType( ) != obj.GetType())
            {
                return false;
            }
            return Equals(obj as DriverWrapper);
        }

        public static bool operator ==(DriverWrapper left, DriverWrapper right)
        {
            // Two nulls are equal and a null left side alone is not; otherwise
            // Equals(DriverWrapper) decides, and it returns false for a null right side.
            if (ReferenceEquals(left, null) && ReferenceEquals(right, null))
                return true;
            if (ReferenceEquals(left, null))
                return false;

            return left.Equals(right);
        }

        public static bool operator !=(DriverWrapper left, DriverWrapper right)
        {
            return !(left == right);
        }

        #endregion

        /// <summary>
        /// Returns list of tags which describe resulted image from driver
        /// </summary>
        public virtual List<ITag> OutputTags
        {
            get
            {
                CheckAndInitDriver();
                
                var result = new List<ITag>();
                
                // Only tags the driver exposes are listed, so the list is empty when none of the
                // three exists.
                if (TagExists(k_SamplesPerPixel))
                {
                    result.Add(new TagInt(k_SamplesPerPixel, SamplesPerPixel));
                }

                if (TagExists(k_BitsPerSample))
                {
                    result.Add(new TagInt(k_BitsPerSample, BitsPerSample));
                }

                if (TagExists(k_Compression))
                {
                    result.Add(new Tag<PixCompression>(k_Compression, Compression.Value));
                }

                return result;
            }
        }

    }
}
