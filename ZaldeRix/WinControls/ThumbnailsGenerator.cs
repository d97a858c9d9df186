/*
 * Gives thumbnail nodes loaded images on a BackgroundWorker thread, one queued node at a time. Add
 * enqueues a node and signals the data event; the loop waits on that event when the queue is empty
 * and then sets the completion event, which CompletePendingWork waits for. A node without a
 * thumbnail gets its document page image, or else whatever a ThumbnailRequest handler supplies,
 * falling back to the view's ErrorImage; a node whose thumbnail is not loaded raises
 * ThumbnailUpdateRequest. Both events fire on the worker thread. Dispose cancels the loop, wakes
 * it and waits for it to finish.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using ZaldeRix.PixCore;

namespace ZaldeRix.WinControls
{
    // Calculate thumbnails images in background thread
    internal class ThumbnailsGenerator : IDisposable
    {
        public event EventHandler<NodeThumbnailRequestEventArgs> ThumbnailRequest;
        public event EventHandler<NodeEventArgs> ThumbnailUpdateRequest;

        private readonly ThumbnailView m_OwnerView;
        /// <summary>
        /// Shared by callers of Add and Clear and by the worker; touched only under lock(this).
        /// </summary>
        private readonly Queue<PixThumbnailNode> m_DelayedThumbnails = new Queue<PixThumbnailNode>();
        private readonly BackgroundWorker m_Worker = new BackgroundWorker();
        /// <summary>
        /// Manual reset: set by Add, reset by the worker only under the lock while it sees an empty
        /// queue.
        /// </summary>
        private readonly ManualResetEvent m_DataReadyEvent = new ManualResetEvent(false);
        /// <summary>
        /// Auto reset: set once when the loop exits, releasing Dispose.
        /// </summary>
        private readonly AutoResetEvent m_WorkFinishedEvent = new AutoResetEvent(false);
        /// <summary>
        /// Manual reset: set while the queue is empty, reset when work is queued.
        /// </summary>
        private readonly ManualResetEvent m_WorkCompletedEvent = new ManualResetEvent(false);

        /// <summary>
        /// Starts the loop at once, so nodes added later need no further call to be processed.
        /// </summary>
        public ThumbnailsGenerator(ThumbnailView view)
        {
            m_OwnerView = view;
            m_Worker.WorkerSupportsCancellation = true;
            m_Worker.DoWork += Generate;
            m_Worker.RunWorkerAsync();
        }

        public void Dispose()
        {
            // CancelAsync only raises CancellationPending; setting the data event wakes a loop
            // blocked on an empty queue so it sees the flag, and the wait holds until the loop has
            // exited.
            if (m_Worker.IsBusy)
            {
                m_Worker.CancelAsync();
                m_DataReadyEvent.Set();
                m_WorkFinishedEvent.WaitOne();
                m_Worker.Dispose();

                m_DataReadyEvent.Close();
                m_WorkFinishedEvent.Close();
                m_WorkCompletedEvent.Close();
            }
        }

        private void Generate(object sender, DoWorkEventArgs e)
        {
            while (!m_Worker.CancellationPending)
            {
                PixThumbnailNode node = null;

                // Resetting the data event under the same lock as the empty check means any later
                // Add sets it again, so a node enqueued meanwhile is not missed.
                lock (this)
                {
                    if (0 == m_DelayedThumbnails.Count)
                    {
                        m_DataReadyEvent.Reset();
                        m_WorkCompletedEvent.Set();
                    }
                    else
                    {
                        node = m_DelayedThumbnails.Dequeue();
                    }
                }

                if (null != node)
                {
                    try
                    {
                        ProcessNode(node);
                    }
                    catch (Exception exception)
                    {
                        if (ThumbnailViewTracer.Trace.Enabled())
                        {
                            ThumbnailViewTracer.Trace.Error("ThumbNailsCalculateThread - error during node processing: {0}", exception.Message);
                        }
                    }
                }
                else
                {
                    m_DataReadyEvent.WaitOne();
                    // New work arrived, so CompletePendingWork callers must wait again.
                    m_WorkCompletedEvent.Reset();
                }
            }

            e.Cancel = true;
            m_WorkFinishedEvent.Set();
        }

        private void ProcessNode(PixThumbnailNode node)
        {
            try
            {
                if (null == node.ThumbnailImage)
                {
                    Exception loadException = null;
                    if (!TryCreateThumbnail(node, ref loadException))
                    {
                        RequestThumbnailImage(node, loadException);
                    }
                }
                else if ((node.ThumbnailImage.State & PixImageStates.Loaded) != PixImageStates.Loaded)
                {
                    // Loaded is tested as a flag within State; a thumbnail without it goes to
                    // update subscribers to reload.
                    UpdateThumbnailImage(node);
                }
            }
            catch (ObjectDisposedException)
            {
                // The node was disposed while being processed; it is skipped.
                if (ThumbnailViewTracer.Trace.Enabled())
                {
                    ThumbnailViewTracer.Trace.Warning("ThumbNailsCalculateThread - Node has been disposed during processing.");
                }
            }
        }

        /// <summary>
        /// Uses the document page's own image as the thumbnail. Returns false when the node has no
        /// image page or loading throws, passing the exception on to the request event.
        /// </summary>
        private static bool TryCreateThumbnail(PixThumbnailNode node, ref Exception loadException)
        {
            if (ThumbnailViewTracer.Trace.Enabled())
            {
                ThumbnailViewTracer.Trace.Info("ThumbNailsCalculateThread - ThumbnailImage == null");
            }

            // Use raw information
            var imageNode = node.DocNode as PixImageNode;
            if (null != imageNode && null != imageNode.Image)
            {
                var rawImage = imageNode.Image;

                try
                {
                    if ((rawImage.State & PixImageStates.Loaded) == 0)
                    {
                        // Load image head
                        rawImage.ForceLoad();
                    }

                    node.ThumbnailImage = rawImage;

                    if (ThumbnailViewTracer.Trace.Enabled())
                    {
                        ThumbnailViewTracer.Trace.Info("ThumbNailsCalculateThread - Node has image for thumbnail");
                    }

                    return true;
                }
                catch (Exception exception)
                {
                    if (ThumbnailViewTracer.Trace.Enabled())
                    {
                        ThumbnailViewTracer.Trace.Warning("ThumbNailsCalculateThread - Thumbnail can not be created correctly: {0}", exception.Message);
                    }
                    loadException = exception;
                }
            }

            return false;
        }

        private void RequestThumbnailImage(PixThumbnailNode node, Exception loadException)
        {
            try
            {
                OnThumbnailRequest(new NodeThumbnailRequestEventArgs(node, loadException));
            }
            catch (Exception exception)
            {
                if (ThumbnailViewTracer.Trace.Enabled())
                {
                    ThumbnailViewTracer.Trace.Error("ThumbNailsCalculateThread - error during ThumbnailRequest event: {0}", exception.Message);
                }
            }

            // This fallback runs even when a handler threw, so a live node that no handler filled
            // gets the view's ErrorImage.
            if (!node.IsDisposed && (null == node.ThumbnailImage))
            {
                if (ThumbnailViewTracer.Trace.Enabled())
                {
                    ThumbnailViewTracer.Trace.Info("ThumbNailsCalculateThread - fire ThumbnailRequest has nothing result");
                }

                // still not set
                node.ThumbnailImage = m_OwnerView.ErrorImage;
            }
        }

        private void UpdateThumbnailImage(PixThumbnailNode node)
        {
            OnThumbnailUpdateRequest(new NodeEventArgs(node));
        }

        // Event for loading nodes
        protected void OnThumbnailRequest(NodeThumbnailRequestEventArgs e)
        {
            // Copying to a local keeps a handler removed between the check and the call from
            // causing a null call.
            var handler = ThumbnailRequest;
            if (handler != null)
                handler(this, e);
        }

        protected void OnThumbnailUpdateRequest(NodeEventArgs e)
        {
            var handler = ThumbnailUpdateRequest;
            if (handler != null)
                handler(this, e);
        }

        public void Add(PixThumbnailNode node) 
        {
          lock (this) 
          {
            // Resetting under the lock makes a later CompletePendingWork wait until the queue,
            // including this node, is empty again.
            m_DelayedThumbnails.Enqueue(node);
            m_WorkCompletedEvent.Reset();
          }
          m_DataReadyEvent.Set();
        }

        /// <summary>
        /// Drops only queued nodes; one already dequeued is still processed.
        /// </summary>
        public void Clear()
        {
            lock (this)
            {
                m_DelayedThumbnails.Clear();
            }
        }

        /// <summary>
        /// Blocks until the worker finds the queue empty, that is until nodes queued earlier are
        /// processed or cleared.
        /// </summary>
        public void CompletePendingWork()
        {
            m_WorkCompletedEvent.WaitOne();
        }
    }
}
