/*
 * Keeps one shared registry that maps normalized file names to weak references to IFileEvents
 * subscribers, and passes page move, delete and insert events from a PixIFDriver on to them.
 * StartMonitorFile attaches the three handlers to a driver and StopMonitorFile detaches them. Each
 * handler turns the native 1-based page numbers into 0-based ones before calling subscribers. Each
 * subscriber is given a Cleaner whose finalizer pushes the file name onto a lock-free stack. That
 * stack is drained at the start of every public call, which prunes dead references and empty
 * entries under m_Lock. Notifications go out from a copy of the list taken outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ZaldeRix.PixCore;
using ZaldeRix.Drivers;

namespace ZaldeRix.PixScan
{
    // Allows registrating weak references to objects interested in file change events.
    //
    internal class FileChangeNotifier
    {
        /// <summary>
        /// Guards both the creation of the singleton and every read or write of
        /// m_FileNotifications.
        /// </summary>
        private static readonly object m_Lock = new object();
        private static FileChangeNotifier m_Instance = null;

        /// <summary>
        /// Keys are normalized names, and a subscriber stays collectable while it is registered. An
        /// entry is removed once its list becomes empty, so a present key always has at least one
        /// reference.
        /// </summary>
        private readonly Dictionary<string, List<WeakReference>> m_FileNotifications;
        /// <summary>
        /// Cleaner finalizers push onto this stack without taking m_Lock. The same name may be
        /// pushed more than once, and cleaning a name that is already gone does nothing.
        /// </summary>
        private readonly LockFreeStack<string> m_PendingRequests;

        private FileChangeNotifier()
        {
            m_FileNotifications = new Dictionary<string, List<WeakReference>>();
            m_PendingRequests = new LockFreeStack<string>();
        }

        public static FileChangeNotifier Instance
        {
            get
            {
                // Learn how "Double-Checked Locking" works and can be
                // broken:
                //   http://www.ftponline.com/vsm/2004_04/columns/otn/
                if (m_Instance == null)
                {
                    lock (m_Lock)
                    {
                        // Checked again inside the lock, so two threads that both saw null before
                        // locking still create only one instance.
                        if (m_Instance == null)
                        {
                            m_Instance = new FileChangeNotifier();
                        }
                    }
                }
                return m_Instance;
            }
        }

        /// <summary>
        /// The handlers are set by assignment, not +=, so any handler already held by these driver
        /// members is replaced.
        /// </summary>
        public void StartMonitorFile(PixIFDriver ifDriver)
        {
            if (PixScanTracer.Trace.Enabled())
            {
                PixScanTracer.Trace.Info("Start file {0} monitoring.", ifDriver.FileName);
            }
            
            // Drains queued cleanup requests before the driver is touched; every public entry
            // point does this.
            ProcessPendingRequests();
            
            ifDriver.PagesMoved = PagesMovedHandler;
            ifDriver.PagesDeleted = PagesDeletedHandler;
            ifDriver.PageInserted = PageInsertedHandler;
        }

        public void StopMonitorFile(PixIFDriver ifDriver)
        {
            if (PixScanTracer.Trace.Enabled())
            {
                PixScanTracer.Trace.Info("Stop file {0} monitoring.", ifDriver.FileName);
            }
           
            ProcessPendingRequests();

            ifDriver.PagesMoved = null;
            ifDriver.PagesDeleted = null;
            ifDriver.PageInserted = null;
        }

        public void Subscribe(string fileName, IReplaceableIO rio, IFileEvents subscriber)
        {
            ProcessPendingRequests();
            // The same normalization must produce the keys that GetNormalizedFileName returns for
            // the driver, or handler lookups would find no subscribers.
            string normalizedFileName = PixIFManager.NormalizeFileName(fileName, rio);

            lock (m_Lock)
            {
                if (!m_FileNotifications.ContainsKey(normalizedFileName))
                {
                    m_FileNotifications.Add(normalizedFileName, new List<WeakReference>());
                }
                // Subscribing the same object twice for one name adds two references, and it is
                // then notified twice per event.
                m_FileNotifications[normalizedFileName].Add(new WeakReference(subscriber));

                // The Cleaner carries the normalized name. When it is finalized, that name is
                // queued so a later call prunes the dead references.
                subscriber.SetCleaner(new Cleaner(normalizedFileName, this));
            }
        }

        public void Unsubscribe(string fileName, IReplaceableIO rio, IFileEvents subscriber)
        {
            ProcessPendingRequests();
            string normalizedFileName = PixIFManager.NormalizeFileName(fileName, rio);
            
            subscriber.SetCleaner(null);
            // The predicate removes every reference to this subscriber, duplicates included, along
            // with any dead references under the same name.
            CleanupSubsribers(normalizedFileName, delegate(WeakReference weakRef) 
            { 
                return !weakRef.IsAlive || weakRef.Target == subscriber; 
            } );
        }

        /// <summary>
        /// Example: native First=1, Last=3, Pos=5 reach subscribers as 0, 2, 4.
        /// </summary>
        private void PagesMovedHandler(object sender, PixIFDriver.MovePagesEventArgs args)
        {
            string normalizedFileName = GetNormalizedFileName(sender as PixIFDriver);

            NotifySubscribers(normalizedFileName,
                delegate(IFileEvents subscriber)
                {
                    // Remember that the native layer works in 1-based page numbers
                    subscriber.PagesMoved(normalizedFileName, args.First - 1, args.Last - 1, args.Pos - 1);
                } );
        }

        /// <summary>
        /// Example: deleting only native page 2 arrives as First=2, Last=2 and is passed on as 1,
        /// 1.
        /// </summary>
        private void PagesDeletedHandler(object sender, PixIFDriver.DeletePagesEventArgs args)
        {
            string normalizedFileName = GetNormalizedFileName(sender as PixIFDriver);

            NotifySubscribers(normalizedFileName,   
                delegate(IFileEvents subscriber)
                {
                    // Remember that the native layer works in 1-based page numbers
                    subscriber.PagesDeleted(normalizedFileName, args.First - 1, args.Last - 1);
                } );
        }

        private void PageInsertedHandler(object sender, PixIFDriver.InsertPageEventArgs args)
        {
            PixIFDriver ifDriver =  sender as PixIFDriver;
            // Insert events are dropped silently for file types whose write format lacks the
            // InsertPage feature.
            if (!IsInsertSupported(ifDriver))
                return;

            string normalizedFileName = GetNormalizedFileName(ifDriver);

            NotifySubscribers(normalizedFileName,   
                delegate(IFileEvents subscriber)
                {
                    // Remember that the native layer works in 1-based page numbers
                    subscriber.PageInserted(normalizedFileName, args.Pos - 1);
                } );
        }

        private void NotifySubscribers(string normalizedFileName, Action<IFileEvents> notification)
        {
            // A null name means the manager has no name for the driver, so nobody is notified.
            if (normalizedFileName == null)
            {
                return;
            }

            List<WeakReference> subscribers = null;
            lock (m_Lock)
            {
                if (m_FileNotifications.TryGetValue(normalizedFileName, out subscribers))
                {
                    // Callbacks run on this copy outside the lock, so a callback that calls
                    // Subscribe or Unsubscribe does not change the list being enumerated or
                    // deadlock on m_Lock.
                    subscribers = new List<WeakReference>(subscribers);
                }
            }

            if (subscribers != null)
            {
                subscribers.ForEach(
                    delegate(WeakReference weakReference)
                    {
                        // Target is null once the subscriber has been collected. Such references
                        // are skipped here and removed only by a later cleanup.
                        IFileEvents subscriber = (IFileEvents)weakReference.Target;
                        if (subscriber != null)
                        {
                            notification(subscriber);
                        }
                    });
            }
        }

        private void AddPendingRequest(string normalizedFileName)
        {
            m_PendingRequests.Push(normalizedFileName);
        }

        private void ProcessPendingRequests()
        {
            string normalizedFileName;
            // Pop returns null when the stack is empty, which ends the loop.
            while( null != (normalizedFileName = m_PendingRequests.Pop()) )
            {
                CleanupSubsribers(normalizedFileName);
            }
        }
        
        private void CleanupSubsribers(string fileName)
        {
            CleanupSubsribers(fileName, delegate(WeakReference weakRef) { return !weakRef.IsAlive; } );
        }

        private void CleanupSubsribers(string normalizedFileName, Predicate<WeakReference> cleanupPredicate)
        {
           lock (m_Lock)
           {
              List<WeakReference> subscribers;
              if (m_FileNotifications.TryGetValue(normalizedFileName, out subscribers))
              {
                   subscribers.RemoveAll(cleanupPredicate);
                   // The key is dropped when nothing is left, so names without subscribers do not
                   // stay in the dictionary.
                   if (subscribers.Count == 0)
                   {
                      m_FileNotifications.Remove(normalizedFileName);
                   }
              }        
           }
        }
        
        private static string GetNormalizedFileName(PixIFDriver driver)
        {
            return PixIFManager.Instance.GetNormalizedFileName(driver);
        }

        private static bool IsInsertSupported(PixIFDriver driver)
        {
            // True only when the InsertPage bit is set. For example, Features 0x61 masked with
            // 0x40 gives 0x40, which means supported.
            return (Packaging.FormatFeatures.InsertPage == (WriteFileDriver.SupportedFileTypes[driver.FileType].Features & Packaging.FormatFeatures.InsertPage));
        }

        /// <summary>
        /// A Treiber stack behind a fixed sentinel node. m_Head itself never changes; only
        /// m_Head.Next is swapped atomically.
        /// </summary>
        internal class LockFreeStack<T>
        {
            private class Node<V>
            {
                public Node<V> Next;
                public V Item;
            }
            
            private readonly Node<T> m_Head = new Node<T>();

            public void Push(T item)
            {
                Node<T> node = new Node<T>();
                node.Item = item;
                Node<T> headNext;
                do
                {
                    headNext = m_Head.Next;
                    // The snapshot is linked below the new node, and the loop repeats if another
                    // thread changed m_Head.Next between this read and the swap.
                    node.Next = headNext;
                }
                while (!CAS(ref m_Head.Next, headNext, node));
            }

            public T Pop()
            {
                Node<T> headNext;
                do
                {
                    headNext = m_Head.Next;
                    if (headNext == null)
                    {
                        // An empty stack yields default(T), which is null for string, so a null
                        // item cannot be told apart from an empty stack.
                        return default(T);
                    }
                }
                while (!CAS(ref m_Head.Next, headNext, headNext.Next));
                return headNext.Item;
            }

            private static bool CAS(ref Node<T> location, Node<T> comparand, Node<T> newValue)
            {
                // CompareExchange returns the value it found, so equality with comparand means the
                // swap took place.
                return comparand == Interlocked.CompareExchange<Node<T>>(ref location, newValue, comparand);
            }
        }

        // Helper class to detect when we don't need the instance of  
        // this class (this corresponds to the case when corresponding instance of 
        // the file events subscriber is destroyed)
        //
        internal class Cleaner
        {
            private readonly string m_NormalizedFileName;
            private readonly FileChangeNotifier m_Notifier;

            public Cleaner(string normalizedFileName, FileChangeNotifier notifier)
            {
                m_NormalizedFileName = normalizedFileName;
                m_Notifier = notifier;
            }

            /// <summary>
            /// Runs on the finalizer thread. It only queues the name on the lock-free stack, and
            /// the removal itself happens on the next public call.
            /// </summary>
            ~Cleaner()
            {
                if (m_Notifier != null)
                {
                    m_Notifier.AddPendingRequest(m_NormalizedFileName);
                }
            }
        }
    }
}
