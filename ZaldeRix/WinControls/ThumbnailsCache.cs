/*
 * Keeps thumbnail images in a document whose cache manager moves them into temporary multi-page
 * binary TIFF files in the cache folder and reads them back on request. Add and Remove keep a map
 * from view nodes to the document's page nodes. Update finds the owning CacheFile by the file name
 * stored in the image's storage information, reads that page and hands the reloaded image to the
 * node and its page node. The manager's capacity is zero unless Enabled is true, when it takes the
 * value set through Capacity. Locks on this object and on each CacheFile serialize access from the
 * view and the generator thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using ZaldeRix.PixCore;
using ZaldeRix.PixDoc;
using ZaldeRix.PixImaging;
using ZaldeRix.PixScan;
using ZaldeRix.Caching;

namespace ZaldeRix.WinControls
{
    // Cache to save thumbnails images - in memory or on disk
    internal class ThumbnailsCache : CacheSettings, IDisposable, IThumbnailsGeneratorSubscriber
    {
        #region Thumbnails cache manager
        /// <summary>
        /// Cache manager for the thumbnail document that writes unloaded images into CacheFile
        /// instances, keyed by full path, and tracks the one that currently receives writes.
        /// </summary>
        internal class ThumbnailsCacheManager : CacheManager, IDisposable
        {
            /// <summary>
            /// At three quarters of this size, 805306368 bytes, UnloadImage stops writing to the
            /// current file and starts a new one.
            /// </summary>
            private const long MaxFileSize = 1024*1024*1024; // 1Gb
            private CacheFile m_CurrentCacheFile;
            /// <summary>
            /// Keys are the full paths built in AddNewCacheFile, the same strings each written
            /// image records as its storage file name, so GetCacheFile can find the file from that
            /// information.
            /// </summary>
            private Dictionary<string, CacheFile> m_CacheFiles = new Dictionary<string, CacheFile>();

            public ThumbnailsCacheManager()
            {
                // Stays zero until the outer cache sets a value through UpdateCapacity.
                Capacity = 0;
            }

            public void Dispose()
            {
                CloseCacheFiles();
                m_CacheFiles = null;
                m_CurrentCacheFile = null;
            }

            /// <summary>
            /// Returns null for a name that belongs to no file opened by this manager, for example
            /// after Clear.
            /// </summary>
            public CacheFile GetCacheFile(string fileName)
            {
                CacheFile cacheFile;
                if (m_CacheFiles.TryGetValue(fileName, out cacheFile))
                {
                    return cacheFile;
                }
                return null;
            }

            /// <summary>
            /// Hides rather than overrides the base Clear, so it runs only through this type;
            /// closing the files deletes them, and dropping the current file makes the next unload
            /// start a new one.
            /// </summary>
            public new void Clear()
            {
                base.Clear();
                CloseCacheFiles();
                m_CurrentCacheFile = null;
            }

            /// <summary>
            /// An image that already has storage information was written before, so only its memory
            /// copy is freed; otherwise it is appended as a page. Example: with a current file of
            /// 900000000 bytes, above 805306368, a new file is created first. Disposed images are
            /// skipped.
            /// </summary>
            protected override void UnloadImage(PixImage imageForUnload)
            {
                if (!imageForUnload.IsDisposed)
                {
                    if (imageForUnload.Features.TempStorageInformation == null)
                    {
                        if (null == m_CurrentCacheFile || m_CurrentCacheFile.Size > ThumbnailsCacheManager.MaxFileSize*0.75)
                        {
                            m_CurrentCacheFile = AddNewCacheFile();
                        }
                        m_CurrentCacheFile.Write(imageForUnload);
                    }
                    else
                    {
                        imageForUnload.UnloadFromMemory();
                    }
                }
            }

            private CacheFile AddNewCacheFile()
            {
                // CacheFolder is read on each call, so changing it affects only files created
                // later.
                var fileName = Path.Combine(CacheFolder, Path.GetRandomFileName());
                var cached = new CacheFile(fileName);
                m_CacheFiles.Add(fileName, cached);

                return cached;
            }

            /// <summary>
            /// The null check tolerates the map that Dispose sets to null.
            /// </summary>
            private void CloseCacheFiles()
            {
                if (m_CacheFiles != null)
                {
                    foreach (CacheFile cacheFile in m_CacheFiles.Values)
                    {
                        cacheFile.Close();
                    }
                    m_CacheFiles.Clear();
                }
            }
        }
        #endregion

        #region Cache file
        /// <summary>
        /// One temporary multi-page binary TIFF file, written through a pipe from image to file and
        /// read back through a pipe from file to image; m_Count is the number of pages written and
        /// the page index of the next write.
        /// </summary>
        internal class CacheFile : IDisposable {
            private WriteFileDriver m_Writer = new WriteFileDriver();
            private FromPixImageDriver m_FromImage = new FromPixImageDriver();
            private ReadFileDriver m_Reader = new ReadFileDriver();
            private ToPixImageDriver m_ToImage = new ToPixImageDriver();
            private readonly String m_StorageFileName;
            private PipeProcess m_WriteProcess;
            private PipeProcess m_ReadProcess;
            private int m_Count;

            public CacheFile(string fileName) {
                m_StorageFileName = fileName;
                m_Writer.OpenFile(m_StorageFileName, PixFileType.PixTIFFBinary, OpenFileMode.Binary);
                m_Writer.InsertMode = PageInsertMode.InsertMerge;
                m_Reader.OpenFile(m_StorageFileName, OpenFileMode.Read);
            }

            void IDisposable.Dispose() {
                Close();
            }

            /// <summary>
            /// Disposes the pipes before the drivers they were built from, nulls them and deletes
            /// the backing file, so pages referenced by images' storage information are gone.
            /// </summary>
            public void Close()
            {
                if (m_WriteProcess != null) m_WriteProcess.Dispose();
                if (m_ReadProcess != null) m_ReadProcess.Dispose();
                if (null != m_Writer) m_Writer.Dispose();
                if (null != m_Reader) m_Reader.Dispose();
                if (null != m_FromImage) m_FromImage.Dispose();
                if (null != m_ToImage) m_ToImage.Dispose();

                m_WriteProcess = null;
                m_ReadProcess = null;
                m_Writer = null;
                m_Reader = null;
                m_FromImage = null;
                m_ToImage = null;
                File.Delete(m_StorageFileName);
            }

            /// <summary>
            /// Locks the file, then the image, so concurrent writes cannot share a page number.
            /// ApproximateSaveSettings picks a colour format and compression binary TIFF can store,
            /// starting from no compression. On PixException the image stays in memory and m_Count
            /// is unchanged, so the next write reuses that page number.
            /// </summary>
            public void Write(PixImage image) {
                ColorFormat cf;
                PixCompression compression;
                int pageNo;
                lock (this) {
                    lock (image.SyncRoot) {
                        WriteFileDriver.ApproximateSaveSettings(PixFileType.PixTIFFBinary, image.ColorFormat, PixCompression.PixTIFFNone, out cf, out compression);
                        m_FromImage.PixImage = image;
                        ((FileDriver)m_Writer).PageNo = m_Count;
                        m_Writer.ColorFormat = cf;
                        m_Writer.Compression.Value = compression;
                        var process = CreateWriteProcess();
                        try {
                          process.Run().Dispose();
                        } catch (PixException) {
                          if (ThumbnailViewTracer.Trace.Enabled()) ThumbnailViewTracer.Trace.Error("Thumbnail save process if failed!");
                          return;
                        }
                        pageNo = m_Count++;
                    }
                }
                // The page number is the value of m_Count before the increment, so pages are
                // numbered 0, 1, 2 in write order and match the PageNo set on the writer above.
                // This runs only when the save process succeeded.
                image.Features.TempStorageInformation = new PixStorageInformation(m_StorageFileName, pageNo, PixFileType.PixTIFFBinary, new PixCompressionSettings(cf, compression), null);
                image.UnloadFromMemory();
            }

            /// <summary>
            /// Seeks the shared reader to the page, runs the reused read pipe and replaces the
            /// caller's reference; copying the storage information makes a later unload of the new
            /// image only free memory.
            /// </summary>
            public void Read(int pageNumber, ref PixImage image) {
                lock (this) {
                    ((FileDriver)m_Reader).PageNo = pageNumber;
                    var pixImage = CreateReadProcess().Run().PrimaryStream;
                    pixImage.Features.TempStorageInformation = image.Features.TempStorageInformation;
                    image = pixImage;
                }
            }

            /// <summary>
            /// Read from disk on each call rather than kept as a running count.
            /// </summary>
            public long Size {
                get {
                    var fileInfo = new FileInfo(m_StorageFileName);
                    return fileInfo.Length;
                }
            }

            private PipeProcess CreateWriteProcess() {
              return m_WriteProcess ?? (m_WriteProcess = new PipeProcess(m_FromImage, m_Writer));
            }

            private PipeProcess CreateReadProcess() {
              return m_ReadProcess ?? (m_ReadProcess = new PipeProcess(m_Reader, m_ToImage));
            }
        }
        #endregion

        /// <summary>
        /// Lets a repeated Add replace the image on the existing page node instead of adding a
        /// second page.
        /// </summary>
        private Dictionary<PixThumbnailNode, PixImageNode> m_NodesMap = new Dictionary<PixThumbnailNode, PixImageNode>();
        private PixDocument m_Thumbnails = new PixDocument();
        private ThumbnailsCacheManager m_CacheManager = new ThumbnailsCacheManager();
        /// <summary>
        /// Requested capacity, kept while disabled so enabling can apply it.
        /// </summary>
        private int m_Capacity;
        private bool m_Enabled;

        public ThumbnailsCache() {
            // The manager's capacity stays zero until Enabled is set to true.
            m_Thumbnails.CacheManager = m_CacheManager;
        }

        public void Dispose()
        {
            if (m_Thumbnails != null)
            {
                m_Thumbnails.Dispose();
                m_Thumbnails = null;
            }
            if (m_CacheManager != null)
            {
                m_CacheManager.Dispose();
                m_CacheManager = null;
            }
            m_NodesMap = null;
        }

        public void Add(PixThumbnailNode node) {
            lock (this) {
                PixImageNode docNode;
                if (m_NodesMap.TryGetValue(node, out docNode)) 
                {
                    docNode.Image = node.ThumbnailImage;
                    return;
                }

                m_NodesMap.Add(node, m_Thumbnails.Add(node.ThumbnailImage) as PixImageNode);
            }
        }

        public void Remove(PixThumbnailNode node) {
            lock (this) {
                PixImageNode docNode;
                if (m_NodesMap.TryGetValue(node, out docNode)) {
                    m_Thumbnails.Remove(docNode);
                    m_NodesMap.Remove(node);
                }
            }
        }

        /// <summary>
        /// Does nothing for a thumbnail without storage information. When the file belongs to this
        /// manager, the page is read back and given to the node and its mapped page node; otherwise
        /// ForceLoad is called on the image.
        /// </summary>
        public void Update(PixThumbnailNode node) {
            var storageInformation = node.ThumbnailImage.Features.TempStorageInformation;
            if (storageInformation != null) {
                lock (this) {
                    var cacheFile = m_CacheManager.GetCacheFile(storageInformation.FileName);
                    if (cacheFile != null)
                    {
                        var thumbnail = node.ThumbnailImage;
                        cacheFile.Read(storageInformation.PageNumber, ref thumbnail);
                        node.UpdateThumbnailImage(thumbnail);

                        PixImageNode docNode;
                        if (m_NodesMap.TryGetValue(node, out docNode))
                        {
                            docNode.Image = node.ThumbnailImage;
                        }
                    }
                    else
                    {
                        node.ThumbnailImage.ForceLoad();
                    }
                }
            }
        }

        public void Clear() {
            lock (this) {
                m_NodesMap.Clear();
                m_Thumbnails.Clear();
            }
        }

        /// <summary>
        /// Capacity reaches the manager only when the value changes; disabling sets it to zero.
        /// </summary>
        public override bool Enabled
        {
            set
            {
                lock (this) {
                    if (value != m_Enabled)
                    {
                        m_Enabled = value;
                        UpdateCapacity();
                    }
                }
            }
            get
            {
                lock (this) {
                    return m_Enabled;
                }
            }
        }

        public override string CacheFolder
        {
            set
            {
                m_CacheManager.CacheFolder = value;
            }
            get
            {
                return m_CacheManager.CacheFolder;
            }
        }

        /// <summary>
        /// Write-only; the value is stored even while disabled and reaches the manager only when
        /// Enabled is true.
        /// </summary>
        public int Capacity
        {
            set
            {
                lock (this) {
                    m_Capacity = value;
                    if (m_Enabled) 
                    {
                        UpdateCapacity();
                    }
                }
            }
        }

        private void UpdateCapacity()
        {
            // Example: Capacity 50 while disabled gives 0; after Enabled becomes true it gives 50.
            m_CacheManager.Capacity = m_Enabled ? m_Capacity : 0;
        }

        #region IThumbnailsGeneratorSubscriber Members

        /// <summary>
        /// Left empty, so this subscriber supplies no new thumbnails and only reloads stored ones.
        /// </summary>
        void IThumbnailsGeneratorSubscriber.ThumbnailRequest(object sender, NodeThumbnailRequestEventArgs e)
        {
        }

        void IThumbnailsGeneratorSubscriber.ThumbnailUpdateRequest(object sender, NodeEventArgs e)
        {
            Update(e.ThumbnailNode);
        }
        #endregion
    }
}
