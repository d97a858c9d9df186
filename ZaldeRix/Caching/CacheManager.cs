/*
 * Keeps a bounded list of loaded images and, when a new one would exceed Capacity, unloads the one
 * with the oldest access stamp through the abstract UnloadImage that subclasses supply. Images
 * whose AlwaysInMemory flag is set are moved aside into a separate list while a victim is sought,
 * and go back into the loaded list on a later Add once the flag clears. Every public member takes
 * the same lock, which subclasses reach through SyncRoot, so UnloadImage always runs while that
 * lock is held.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;

using ZaldeRix.PixScan;

namespace ZaldeRix.Caching
{
    public abstract class CacheManager : ICacheManager
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object m_SyncRoot = new object();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int m_Capacity;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_CacheFolder;

        /// <summary>
        /// Subfolder name joined to the system temp path to form the default CacheFolder.
        /// </summary>
        private const string ZaldeRixTempFolder = "zalderix";

        /// <summary>
        /// Pinned images taken out of the loaded list during victim selection; they are neither
        /// counted against Capacity nor unloaded until their flag clears.
        /// </summary>
        private readonly List<PixImage> m_AlwaysInMemoryImages = new List<PixImage>();
        private readonly List<PixImage> m_LoadedImages = new List<PixImage>();

        /// <summary>
        /// Starts with room for five images; going through the CacheFolder setter creates the temp
        /// subfolder if it does not exist.
        /// </summary>
        protected CacheManager()
        {
            m_Capacity = 5;
            CacheFolder = Path.Combine(Path.GetTempPath(), ZaldeRixTempFolder);
        }

        public int Capacity
        {
            get
            {
                lock (m_SyncRoot)
                    return m_Capacity;
            }
            set
            {
                // Zero is accepted; it turns eviction off in AddImageToCache, but setting it here
                // still unloads every loaded image that is not pinned.
                if (value < 0)
                    throw new ArgumentException("value");

                lock (m_SyncRoot)
                {
                    m_Capacity = value;

                    // Trim down to new capacity
                    if (m_LoadedImages.Count > m_Capacity)
                    {
                        // For example, seven loaded images and a new capacity of five give two
                        // unloads, the two oldest unpinned images after sorting.
                        int unloadCount = m_LoadedImages.Count - m_Capacity;
                        SortLoadedImagesByAccessTime();

                        for (int i = 0; i < unloadCount; i++)
                        {
                            PixImage image = SelectImageForUnload();

                            // Null means only pinned or disposed images remain, so this step
                            // unloads nothing and the list may stay above the new capacity.
                            if (image != null)
                            {
                                if (PixScanTracer.Trace.Enabled())
                                    PixScanTracer.Trace.Info("Image should be removed from cache");

                                UnloadWorkflow(image);
                            }
                        }
                    }
                }
            }
        }

        public string CacheFolder
        {
            get
            {
                lock (m_SyncRoot)
                    return m_CacheFolder;
            }
            set
            {
                // The directory is created outside the lock, before the new path is stored.
                if (!Directory.Exists(value))
                    Directory.CreateDirectory(value);

                lock (m_SyncRoot)
                    m_CacheFolder = value;
            }
        }

        #region Methods

        public void Add(PixImage image)
        {
            if (image == null)
                throw new ArgumentNullException("image");

            lock (m_SyncRoot)
            {
                // Only images in the Loaded state are tracked, and an image already in the loaded
                // or the pinned list is ignored.
                if ((image.State & PixImageStates.Loaded) == PixImageStates.Loaded && !m_LoadedImages.Contains(image) && !m_AlwaysInMemoryImages.Contains(image))
                    AddImageToCache(image);
            }
        }

        public void Remove(PixImage image)
        {
            if (image == null)
                throw new ArgumentNullException("image");

            lock (m_SyncRoot)
            {
                // Only drops tracking; unlike Clear, it does not call UnloadImage and does not
                // look in the pinned list.
                if (m_LoadedImages.Remove(image) && PixScanTracer.Trace.Enabled())
                    PixScanTracer.Trace.Info("Image was removed from cache. Capacity: {0}, Empty slots: {1}", m_Capacity, m_Capacity - m_LoadedImages.Count);
            }
        }

        public void Clear()
        {
            lock (m_SyncRoot)
            {
                // Each pass unloads the head image, pinned or not, and UnloadWorkflow removes it,
                // so the loop ends; the pinned list is left as it is.
                while (m_LoadedImages.Count != 0)
                    UnloadWorkflow(m_LoadedImages[0]);
            }
        }

        private bool IsDisabled
        {
            // Capacity 0 skips the eviction step, so images are still added and the loaded list
            // can grow without a bound.
            get { return m_Capacity == 0; }
        }

        private void AddImageToCache(PixImage image)
        {
            // Unpinned images go back to the loaded list first, so they count toward the capacity
            // check below.
            CheckAlwaysInMemoryImages();

            //There may be some disposed images in cache since Close image doesnt unload it immediately
            RemoveDisposedNodes(m_LoadedImages);
            RemoveDisposedNodes(m_AlwaysInMemoryImages);

            // The check runs before the Add, so at most one image is unloaded per call and the
            // count never exceeds Capacity while it is above zero.
            if (!IsDisabled && m_LoadedImages.Count >= m_Capacity)
            {
                // Sorting oldest first lets SelectImageForUnload take the first unpinned entry as
                // the least recently used image.
                SortLoadedImagesByAccessTime();

                PixImage unloadedImage = SelectImageForUnload();
                if (unloadedImage != null)
                {
                    if (PixScanTracer.Trace.Enabled())
                        PixScanTracer.Trace.Info("Image should be removed from cache");

                    UnloadWorkflow(unloadedImage);
                }
            }

            m_LoadedImages.Add(image);

            if (PixScanTracer.Trace.Enabled())
                PixScanTracer.Trace.Info("Image is added to cache. Capacity: {0}, Empty slots: {1}", m_Capacity, m_Capacity - m_LoadedImages.Count);
        }

        private void CheckAlwaysInMemoryImages()
        {
            List<PixImage> removeList = null;

            // Reading AlwaysInMemory on a disposed image throws; such images are skipped here and
            // removed later by RemoveDisposedNodes.
            foreach (PixImage image in m_AlwaysInMemoryImages)
                try
                {
                    if (!image.AlwaysInMemory)
                    {
                        if (removeList == null)
                            removeList = new List<PixImage>();

                        m_LoadedImages.Add(image);
                        removeList.Add(image);
                    }
                }
                catch (ObjectDisposedException)
                {
                    if (PixScanTracer.Trace.Enabled())
                        PixScanTracer.Trace.Warning("AlwaysInMemory cache contains disposed node");

                    // We will not remove image within foreach cycle but here 
                    // we will just skip any disposed image due it's access state
                }

            // Removal is done after the loop because changing a List during foreach makes the
            // enumerator throw.
            if (removeList != null)
                foreach (PixImage image in removeList)
                    m_AlwaysInMemoryImages.Remove(image);
        }

        private PixImage SelectImageForUnload()
        {
            PixImage unloadImage = null;
            List<PixImage> removeList = null;

            // Pinned images met before the first unpinned one are moved to the pinned list; the
            // scan stops at the first unpinned image, so later pinned ones stay.
            foreach (PixImage image in m_LoadedImages)
            {
                try
                {
                    if (!image.AlwaysInMemory)
                    {
                        unloadImage = image;
                        break;
                    }

                    if (removeList == null)
                        removeList = new List<PixImage>();

                    removeList.Add(image);
                    m_AlwaysInMemoryImages.Add(image);
                }
                catch (ObjectDisposedException)
                {
                    if (PixScanTracer.Trace.Enabled())
                        PixScanTracer.Trace.Warning("Cache contains disposed image node");

                    // We will not remove image within foreach cycle but here 
                    // we will just skip any disposed image due it's access state
                }
            }

            if (removeList != null)
                foreach (PixImage image in removeList)
                    m_LoadedImages.Remove(image);

            return unloadImage;
        }

        private static void RemoveDisposedNodes(List<PixImage> nodeList)
        {
            nodeList.RemoveAll(
                delegate(PixImage image)
                    {
                        return image.IsDisposed;
                    });
        }

        private void SortLoadedImagesByAccessTime()
        {
            m_LoadedImages.Sort(AccessTimeComparision);
        }

        /// <summary>
        /// Orders by LastTimeStamp ascending; a disposed image compares equal to anything, so it
        /// does not stop the sort.
        /// </summary>
        private static int AccessTimeComparision(PixImage image1, PixImage image2)
        {
            try
            {
                int time1 = image1.LastTimeStamp;
                int time2 = image2.LastTimeStamp;

                if (time1 == time2)
                    return 0;

                if (time1 < time2)
                    return -1;

                return 1;
            }
            catch (ObjectDisposedException)
            {
                if (PixScanTracer.Trace.Enabled())
                    PixScanTracer.Trace.Warning("Cache contains disposed image");
            }

            return 0;
        }

        /// <summary>
        /// UnloadImage runs before the image leaves the list, so if it throws the image stays
        /// tracked.
        /// </summary>
        private void UnloadWorkflow(PixImage image)
        {
            UnloadImage(image);
            m_LoadedImages.Remove(image);
        }

        #endregion

        #region Virtuals

        protected abstract void UnloadImage(PixImage image);

        #endregion

        /// <summary>
        /// Subclasses must lock on this object to coordinate with the cache, since UnloadImage is
        /// called while it is held.
        /// </summary>
        protected object SyncRoot
        { get { return m_SyncRoot; } }
    }
}
