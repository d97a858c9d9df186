/*
 * Holds a set of annotations together with the reference resolution and image size they relate to,
 * two user-data dictionaries and a list of security handlers. One lock object is shared by the
 * document, its item collection and both dictionaries. Changes flow upward: an item or the
 * collection raises Changing, the document asks each security handler, then raises its own
 * Changing; Changed marks the document modified and raises the document's Changed. Serialization
 * callbacks rebuild the non-serialized state, read format and version details from an
 * AnnotationSerializationContext and rewire all events on load.
 */
using System;
using System.IO;
using System.Security;
using System.Drawing;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using pix = ZaldeRix;

namespace ZaldeRix.Annotation
{
    [Serializable()]
    [XmlRootAttribute(ElementName="Annotations")]
    public class AnnotationDocument : IDisposable
    {
        /// <summary>
        /// Persistent user data is serialized with the document; UserData is not and starts empty
        /// after loading or copying.
        /// </summary>
        private SyncDictionary<object, object> m_PersistentUserData;
        [NonSerialized()] 
        private SyncDictionary<object, object> m_UserData;

        /// <summary>
        /// Defaults kept until a transform, a setter or a deserialization context supplies real
        /// values.
        /// </summary>
        private PointF m_ReferencedDpi = new PointF(300, 300);
        private Size m_ReferencedImageSize = new Size(1000, 2000);
        private AnnotationCollection m_Items;

        private AnnotationStorageFormat m_Format = AnnotationStorageFormat.None;

        private pix.PixImaging.PixStorageInformation m_StorageInformation = null;

        private List<byte[]> m_UnknownData = new List<byte[]>();

        /// <summary>
        /// Starts as the executing assembly's version; serialization contexts overwrite it.
        /// </summary>
        private Version m_Version = (Version)Assembly.GetExecutingAssembly().GetName().Version.Clone();

        [NonSerialized] 
        private bool m_Disposed = false;

        /// <summary>
        /// True for a new document, so it counts as modified until saved to a file or persistence
        /// context or cleared explicitly.
        /// </summary>
        private bool m_Modified = true;

        [NonSerialized()] 
        private object m_SyncRoot = new object();

        [NonSerialized()] 
        private List<ISecurityHandler> m_SecurityHandlers = new List<ISecurityHandler>(1);

        public AnnotationDocument()
        {
            // The collection gets this document and therefore shares m_SyncRoot; the subscriptions
            // below route list changes through the security checks.
            m_Items = new AnnotationCollection(this);
            m_PersistentUserData = new SyncDictionary<object, object>(m_SyncRoot);
            m_UserData = new SyncDictionary<object, object>(m_SyncRoot);
            m_Items.Changing += OnItemListChanging;
            m_Items.Changed += OnItemListChanged;
        }

        /// <summary>
        /// Under the source's lock each item is cloned into a new collection and byte blocks are
        /// copied array by array. User data, security handlers, subscribers, format, version and
        /// storage information are not taken over and keep their initial values.
        /// </summary>
        public AnnotationDocument(AnnotationDocument source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
    
            lock (source.SyncRoot)
            {
                m_ReferencedDpi = source.m_ReferencedDpi;
                m_ReferencedImageSize = source.m_ReferencedImageSize;
                m_Modified = source.m_Modified;
               
                m_Items = new AnnotationCollection(this, source.m_Items.Count);
                for (int i = 0; i < source.m_Items.Count; ++i)
                {
                    m_Items.Add(source.m_Items[i].Clone());
                }
           
                m_Items.Changing += OnItemListChanging;
                m_Items.Changed += OnItemListChanged;

                // Throws SecurityException unless bit 0 of the PixRegister.CheckRegister result
                // for "PIXANNOT" is set; the items are already cloned at this point.
                if ((pix.PixRegister.CheckRegister("PIXANNOT") & 1) != 1)
                {
                    throw new SecurityException(AnnStrings.InsufficientPermissions);
                }

                m_UnknownData.Clear();
                for (int i = 0; i < source.m_UnknownData.Count; ++i)
                {
                    m_UnknownData.Add((byte[])source.m_UnknownData[i].Clone());
                }

                m_PersistentUserData = new SyncDictionary<object, object>(source.m_PersistentUserData, m_SyncRoot);
                m_UserData = new SyncDictionary<object, object>(m_SyncRoot);
            }
        }

        [XmlIgnore()]
        public IDictionary<object, object> PersistentUserData
        {
            get
            {
                return m_PersistentUserData;
            }
        }

        [XmlIgnore()]
        public IDictionary<object, object> UserData
        {
            get
            {
                return m_UserData;
            }
        }

        [XmlIgnore()]
        public AnnotationCollection Items
        {
            get
            {
                return m_Items;
            }
        }

        [XmlIgnore()]
        public PointF ReferencedDpi
        {
            get
            {
                lock (m_SyncRoot)
                {
                    return m_ReferencedDpi;
                }
            }
            set
            {
                // Equal values return without events. Changing runs first and may throw
                // SecurityException with the old value kept; the new value is then pushed to every
                // item, and OnChanged marks the document modified.
                lock (m_SyncRoot)
                {
                    if (m_ReferencedDpi.Equals(value))
                    {
                        return;
                    }

                    ChangeEventArgs args = new ChangeEventArgs(this, this, null, MethodBase.GetCurrentMethod().Name, value);
                  
                    OnChanging(args);

                    m_ReferencedDpi = value;

                    foreach (AnnotationItem item in m_Items)
                    {
                        item.ReferencedDpi = value;
                    }

                    OnChanged(args);
                }
            }
        }

        [XmlIgnore()]
        public Size ReferencedImageSize
        {
            get
            {
                lock (m_SyncRoot)
                {
                    return m_ReferencedImageSize;
                }
            }
            set
            {
                // Same veto, propagate and notify order as ReferencedDpi.
                lock (m_SyncRoot)
                {
                    if (m_ReferencedImageSize.Equals(value))
                    {
                        return;
                    }

                    ChangeEventArgs args = new ChangeEventArgs(this, this, null, MethodBase.GetCurrentMethod().Name, value);

                    OnChanging(args);

                    m_ReferencedImageSize = value;

                    foreach (AnnotationItem item in m_Items)
                    {
                        item.ReferencedImageSize = value;
                    }

                    OnChanged(args);
                }
            }
        }

        [XmlIgnore()]
        public virtual AnnotationStorageFormat Format
        {
            get
            {
                lock (m_SyncRoot)
                {
                    return m_Format;
                }
            }
        }

        [XmlIgnore()]
        public Version AnnotationVersion
        {
            get
            {
                lock (m_SyncRoot)
                {
                    return m_Version;
                }
            }
        }

        [XmlIgnore()]
        public pix.PixImaging.PixStorageInformation StorageInformation
        {
            get
            {
                lock (m_SyncRoot)
                {
                    return m_StorageInformation;
                }
            }
        }

        [Browsable(false), XmlIgnore()]
        public bool IsBlackAndWhite
        {
            get
            {
                Boolean result = true;

                // True for an empty list; stops at the first item that reports false.
                lock (m_SyncRoot)
                {
                    foreach (AnnotationItem item in m_Items)
                    {
                        if (!item.IsBlackAndWhite)
                        {
                            result = false;
                            break;
                        }
                    }
                }

                return result;
            }
        }

        [XmlIgnore()]
        protected IList<Byte[]> UnknownData
        {
            get
            {
                return m_UnknownData;
            }
        }

        [XmlIgnore()]
        public bool Modified
        {
            get
            {
                lock (m_SyncRoot)
                {
                    // A cleared document flag still reports true if any item is modified; a set
                    // flag skips the item scan.
                    if (!m_Modified)
                    {
                        foreach (AnnotationItem item in m_Items)
                        {
                            if (item.Modified)
                            {
                                return true;
                            }
                        }
                    }

                    return m_Modified;
                }
            }
            set
            {
                lock (m_SyncRoot)
                {
                    m_Modified = value;
                    // Clearing also clears every item's flag; setting true leaves items untouched.
                    if (!m_Modified)
                    {
                        foreach (AnnotationItem item in m_Items)
                        {
                            item.Modified = false;
                        }
                    }
                }
            }
        }

        [XmlIgnore()]
        public object SyncRoot 
        {
            get
            {
                return m_SyncRoot;
            }
        }

        public virtual AnnotationDocument Clone()
        {
            return new AnnotationDocument(this);
        }

        public virtual void Transform(AnnotationTransform factors)
        {
            lock (m_SyncRoot)
            {
                ChangeEventArgs args = new ChangeEventArgs(this, this, null, MethodBase.GetCurrentMethod().Name, factors);

                OnChanging(args);

                // Landscape swaps the axes before scaling. Example: dpi (200,300), size 1000x2000,
                // landscape with scale (0.5,0.5): the swap gives (300,200) and 2000x1000, scaling
                // gives (150,100) and 1000x500 after Transformer.RoundSize. The offset is not
                // applied to these values.
                if (factors.OrientationIsLandscaped)
                {
                    m_ReferencedDpi = new PointF(m_ReferencedDpi.Y, m_ReferencedDpi.X);
                    m_ReferencedImageSize = new Size(m_ReferencedImageSize.Height, m_ReferencedImageSize.Width);
                }

                m_ReferencedDpi = new PointF(m_ReferencedDpi.X * factors.Scale.X, m_ReferencedDpi.Y * factors.Scale.Y);
                m_ReferencedImageSize = Transformer.RoundSize(new SizeF(m_ReferencedImageSize.Width * factors.Scale.X, m_ReferencedImageSize.Height * factors.Scale.Y));

                foreach (AnnotationItem item in m_Items)
                {
                    if (item.IsPreprocessTransformFactorsRequired)
                    {
                        // AnnotationTransform is a struct, so ft is a copy and one item's
                        // preprocessing cannot change the factors given to the next item.
                        AnnotationTransform ft = factors;

                        item.PreprocessTransformFactors(ref ft);

                        item.Transform(ft);
                    }
                    else
                    {
                        item.Transform(factors);
                    }
                }

                OnChanged(args);
            }
        }

        public void AdjustForImage(PointF dpi, Size imageSize)
        {
            lock (m_SyncRoot)
            {
                // The scale is the new dpi over the reference dpi, for example 150 over 300 giving
                // 0.5 on that axis; the constructor throws if a ratio is zero or negative or
                // imageSize has a non-positive side.
                AnnotationTransform factors = new AnnotationTransform(PixOrientation.Normal,
                    new PointF(dpi.X / m_ReferencedDpi.X,
                               dpi.Y / m_ReferencedDpi.Y),
                    new PointF(0, 0),
                    imageSize);

                Boolean savedModified = Modified;
                
                Transform(factors);                

                // Makes the stored size exactly imageSize instead of the rounded scaled size; this
                // setter can also be vetoed.
                ReferencedImageSize = imageSize;

                // Restores the earlier flag so adjusting to an image does not count as an edit;
                // restoring false also clears item flags.
                Modified = savedModified;
            }
        }

        /// <summary>
        /// Only Changed is raised, so no security handler is consulted, yet OnChanged still marks
        /// the document modified.
        /// </summary>
        public virtual void Invalidate()
        {
            ChangeEventArgs args = new ChangeEventArgs(this, this, null, MethodBase.GetCurrentMethod().Name, null);
            
            OnChanged(args);
        }

        public void AddSecurityHandler(ISecurityHandler securityHandler)
        {
            if (securityHandler == null)
            {
                throw new ArgumentNullException("securityHandler");
            }

            lock (m_SyncRoot)
            {
                m_SecurityHandlers.Add(securityHandler);
            }
        }

        public void RemoveSecurityHandler(ISecurityHandler securityHandler)
        {
            if (securityHandler == null)
            {
                throw new ArgumentNullException("securityHandler");
            }

            lock (m_SyncRoot)
            {
                m_SecurityHandlers.Remove(securityHandler);
            }
        }

        protected virtual void OnChanging(ChangeEventArgs args)
        {
            // Each handler's answer overwrites AllowChange, so the last handler in the list
            // decides; Changing subscribers run next and may change it again. When args.Sender is
            // not a document, no exception is thrown here.
            if ((m_SecurityHandlers.Count > 0) && (args.Sender is AnnotationDocument))
            {
                foreach (ISecurityHandler securityHandler in m_SecurityHandlers)
                {
                    args.AllowChange = securityHandler.OnSetDocumentProperty(args.Document, args.Method, args.Value);
                }
            }

            if (m_ChangingHandlers != null)
            {
                m_ChangingHandlers(this, args);
            }

            if (!args.AllowChange && args.Sender is AnnotationDocument)
            {
                throw new SecurityException(AnnStrings.DocumentModificationDenied);
            }
        }
        
        protected virtual void OnChanged(ChangeEventArgs args)
        {
            // Set before subscribers run, so every Changed notification marks the document
            // modified.
            m_Modified = true;
            if (m_ChangedHandlers != null)
            {
                m_ChangedHandlers(this, args);
            }
        }

        protected virtual void OnItemListChanging(object sender, ChangeEventArgs args)
        {
            // The callback is picked by matching args.Method against the collection's method
            // names, so renaming Insert, RemoveAt or Move there skips these checks; other names go
            // straight to OnChanging. The last handler's answer wins.
            if (m_SecurityHandlers.Count > 0)
            {
                if ("Insert".Equals(args.Method))
                {
                    foreach (ISecurityHandler securityHandler in m_SecurityHandlers)
                    {
                        args.AllowChange = securityHandler.OnAddItem(args.Document, args.Item);
                    }
                }
                else if ("RemoveAt".Equals(args.Method))
                {
                    foreach (ISecurityHandler securityHandler in m_SecurityHandlers)
                    {
                        args.AllowChange = securityHandler.OnRemoveItem(args.Document, args.Item);
                    }
                }
                else if ("Move".Equals(args.Method))
                {
                    foreach (ISecurityHandler securityHandler in m_SecurityHandlers)
                    {
                        args.AllowChange = securityHandler.OnSetItemProperty(args.Document, args.Item, args.Method, args.Value);
                    }
                }
            }

            OnChanging(args);
        }

        protected virtual void OnItemListChanged(object sender, ChangeEventArgs args)
        {
            OnChanged(args);
        }

        /// <summary>
        /// Internal relays let the collection attach item events to the document while the virtual
        /// handlers stay protected.
        /// </summary>
        internal void InvokeItemChanging(object sender, ChangeEventArgs args)
        {
            OnItemChanging(sender, args);
        }

        internal void InvokeItemChanged(object sender, ChangeEventArgs args)
        {
            OnItemChanged(sender, args);
        }        

        protected virtual void OnItemChanging(object sender, ChangeEventArgs args)
        {
            // Every item property change goes to each security handler, last answer winning,
            // before the document's Changing runs.
            if (m_SecurityHandlers.Count > 0)
            {
                foreach (ISecurityHandler securityHandler in m_SecurityHandlers)
                {
                    args.AllowChange = securityHandler.OnSetItemProperty(args.Document, args.Item, args.Method, args.Value);
                }
            }

            OnChanging(args);
        }

        protected virtual void OnItemChanged(object sender, ChangeEventArgs args)
        {
            OnChanged(args);
        }
                
        [OnSerialized()]
        private void OnSerializedHandler(StreamingContext context)
        {
            // Saving to a file or persistence context clears only the document's flag, not the
            // items'.
            switch (context.State)
            {
                case StreamingContextStates.File:
                case StreamingContextStates.Persistence:
                    m_Modified = false;
                    break;
                default:
                    break;
            }

            if (context.Context is AnnotationSerializationContext)
            {
                AnnotationSerializationContext annContext = (AnnotationSerializationContext)context.Context;

                m_Format = annContext.Format;
                m_Version = annContext.Version;
                m_StorageInformation = annContext.StorageInformation;
            }
        }

        [OnDeserializing()]
        private void OnDeserializingHandler(StreamingContext context)
        {
            // Runs before stored fields are read, so it recreates every non-serialized member;
            // values it sets on serialized fields, the persistent dictionary and unknown data
            // included, are replaced by whatever the stream supplies. Without an
            // AnnotationSerializationContext the defaults match the field initializers except the
            // version, which becomes an empty Version.
            m_SyncRoot = new object();
            m_SecurityHandlers = new List<ISecurityHandler>(1);
            m_PersistentUserData = new SyncDictionary<object, object>(m_SyncRoot);
            m_UserData = new SyncDictionary<object, object>(m_SyncRoot);
            m_UnknownData = new List<byte[]>();

            if (context.Context is AnnotationSerializationContext)
            {
                AnnotationSerializationContext annContext = (AnnotationSerializationContext)context.Context;

                m_Format = annContext.Format;
                m_Version = annContext.Version;
                m_StorageInformation = annContext.StorageInformation;
                m_ReferencedDpi = annContext.ImageDpi;
                m_ReferencedImageSize = annContext.ImageSize;
            }
            else
            {
                m_Format = AnnotationStorageFormat.None;
                m_Version = new Version();
                m_StorageInformation = null;
                m_ReferencedDpi = new PointF(300, 300);
                m_ReferencedImageSize = new Size(1000, 2000);
            }
        }

        [OnDeserialized()]
        private void OnDeserializedHandler(StreamingContext context)
        {
            // The persistent dictionary may have been replaced from the stream, so both are
            // pointed at this document's lock.
            m_PersistentUserData.SyncRoot = m_SyncRoot;
            m_UserData.SyncRoot = m_SyncRoot;

            switch (context.State)
            {
                case StreamingContextStates.File:
                case StreamingContextStates.Persistence:
                    m_Modified = false;
                    break;
                default:
                    break;
            }

            // Setting Document also moves the collection onto this lock. Events were not
            // serialized, so the subscriptions made by the constructor and by Insert are restored
            // here.
            m_Items.Document = this;
            m_Items.Changing += OnItemListChanging;
            m_Items.Changed += OnItemListChanged;

            foreach (AnnotationItem item in m_Items)
            {
                item.Document = this;
                item.Changing += InvokeItemChanging;
                item.Changed += InvokeItemChanged;
            }
        }

        /// <summary>
        /// Not serialized; subscribers must subscribe again after loading.
        /// </summary>
        [NonSerialized()]
        private EventHandler<ChangeEventArgs> m_ChangingHandlers = null;

        public event EventHandler<ChangeEventArgs> Changing
        {
            add
            {
                lock (m_SyncRoot)
                {
                    m_ChangingHandlers += value;
                }
            }
            remove
            {
                lock (m_SyncRoot)
                {
                    m_ChangingHandlers -= value;
                }
            }
        }

        [NonSerialized()]
        private EventHandler<ChangeEventArgs> m_ChangedHandlers = null;

        public event EventHandler<ChangeEventArgs> Changed
        {
            add
            {
                lock (m_SyncRoot)
                {
                    m_ChangedHandlers += value;
                }
            }
            remove
            {
                lock (m_SyncRoot)
                {
                    m_ChangedHandlers -= value;
                }
            }
        }

        [Browsable(false)]
        public bool IsDisposed
        {
            get
            {
                return m_Disposed;
            }
        }

        public void Dispose()
        {
            lock (m_SyncRoot)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

		~AnnotationDocument()
        {
            Dispose(false);
        }

        protected virtual void Dispose(Boolean disposing)
        {
            if (!m_Disposed)
            {
                // Only explicit disposal disposes the collection, which disposes each item; the
                // finalizer path just sets the flag.
                if (disposing)
                {
                    // Free managed resources
                    m_Items.Dispose();
                }
            }

            m_Disposed = true;
        }
    }
}
