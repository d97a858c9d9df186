using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections;
using System.Collections.ObjectModel;

namespace ZaldeRix.PixScan
{
    /// <summary>
    /// This class describes scanned image, bar codes, endorser information and etc.  
    /// </summary>
    public class PageSide : ZaldeRix.PixCore.DisposableObject
    {
        /// <summary>
        /// Clears points to objects. Should be called from page
        /// </summary>
        /// <param name="disposing">True if called from Dispose</param>
        protected override void Dispose(bool disposing)
        {
            // The base Dispose is always called, even when disposing an image throws.
            try
            {
                if (disposing)
                {
                    // Images are disposed only on an explicit Dispose, because during finalization
                    // they may already have been collected.
                    foreach (PixImage image in m_SideImages)
                    {
                        image.Dispose();
                    }
                }

                // After disposal the lists are null; the CheckDisposed calls in the getters keep
                // callers from reading them.
                m_SideImages = null;
                m_SideBarcodes = null;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Primary stream of scanned side
        /// </summary>
        public PixImage PrimaryStream
        {
            get
            {
                base.CheckDisposed(); 
                PixImage image = null;
                // The image at index 0 is the primary stream; when there are no images this
                // returns null.
                if(m_SideImages.Count >0 && m_SideImages.Count >= 0)
                {
                    image = m_SideImages[0];
                }
                return image;
            }
        }

        /// <summary>
        /// Secondary stream of scan side
        /// </summary>
        public PixImage SecondaryStream
        {
            get
            {
                base.CheckDisposed(); 
                PixImage image = null;
                if (m_SideImages.Count > 1)
                {
                    image = m_SideImages[1];
                }
                return image;
            }
        }

        /// <summary>
        /// All images scanned for scan side
        /// </summary>
        public List<PixImage> Streams
        {
            get
            {
                base.CheckDisposed();
                // Returns the live list, so changes a caller makes go straight into this side's
                // images, and those images are disposed along with the side.
                return m_SideImages;
            }
        }
        /// <summary>
        /// Get Barcode list 
        /// </summary>
        public BarcodeList Barcodes
        {
            get
            {
                base.CheckDisposed();
                return m_SideBarcodes;
            }
        }

        /// <summary>
        /// Gets or sets hardware separator
        /// </summary>
        public bool HWSeparator
        {
            get
            {
                base.CheckDisposed();
                return m_HWSeparator;
            }
            internal set
            {
                base.CheckDisposed();
                m_HWSeparator = value;
            }
        }

        /// <summary>
        /// Gets\sets scanned side id. Set by user or driver to distinct scan sides
        /// </summary>
        public PixPageSide SideID
        {
            get
            {
                base.CheckDisposed();
                return m_SideId;
            }
            set
            {
                base.CheckDisposed();
                m_SideId = value;
            }
        }

        /// <summary>
        /// Gets or sets side source. Could be set by user or driver
        /// </summary>
        public SideSource SideSource
        {
            // Unlike the other members, this has no disposed check and still works after Dispose.
            get
            {
                return m_SideSource;
            }
            set
            {
                m_SideSource = value;
            }
        }

        /// <summary>
        /// Gets list of endorsed information
        /// </summary>
        public ReadOnlyCollection<EndorserInformation> EndorserInformationList
        {
            get
            {
                // Has no disposed check and stays usable after Dispose, since this list is not
                // cleared.
                return m_EndorserInfoList.AsReadOnly();
            }
        }

        #region Internal

        /// <summary>
        /// Adds new endorser information
        /// </summary>
        /// <param name="list">New information</param>
        internal void AddEndorserInformationRange(IEnumerable<EndorserInformation> list)
        {
            m_EndorserInfoList.AddRange(list);
        }

        #endregion

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<PixImage> m_SideImages = new List<PixImage>();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private BarcodeList m_SideBarcodes = new BarcodeList();

        #region member data

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private PixPageSide m_SideId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool m_HWSeparator;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SideSource m_SideSource;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<EndorserInformation> m_EndorserInfoList = new List<EndorserInformation>();
        #endregion
    }

    /// <summary>
    /// Barcode list provides enumeration interface to gets barcode
    /// </summary>
    [Serializable]
    public class BarcodeList: IEnumerable<Barcode>
    {
        /// <summary>
        /// Gets barcode by index
        /// </summary>
        /// <param name="index">Barcode index</param>
        public Barcode this[int index]
        {
            get
            {
                // Throws ArgumentOutOfRangeException when the index is outside 0 to Count - 1.
                return m_Barcodes[index];
            }
        }

        /// <summary>
        /// Gets barcode count in the list
        /// </summary>
        public int Count
        {
            get
            {
                return m_Barcodes.Count;
            }
        }

        /// <summary>
        /// Gets barcode enumerator
        /// </summary>
        /// <returns>Barcode enumerator</returns>
        public IEnumerator<Barcode> GetEnumerator()
        {
            return m_Barcodes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<Barcode>)this).GetEnumerator();
        }

        internal void Add(Barcode barcode)
        {
            m_Barcodes.Add(barcode);
        }

        internal void Clear()
        {
            m_Barcodes.Clear();
        }

        /// <summary>
        /// Create barcode list with all barcodes from list
        /// </summary>
        /// <param name="list">List of barcodes could be null</param>
        /// <returns>prepared list</returns>
        public static BarcodeList Create(List<Barcode> list)
        {
            BarcodeList barcodeList = new BarcodeList();
            // A null list gives an empty BarcodeList. The barcodes are copied over, so later
            // changes to the source list do not show up here.
            if (list != null)
                barcodeList.m_Barcodes.AddRange(list);
            return barcodeList;
        }

        #region Member data


        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        private List<Barcode> m_Barcodes = new List<Barcode>();

        #endregion
    }
}
