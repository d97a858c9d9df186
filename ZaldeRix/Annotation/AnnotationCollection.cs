/*
 * Keeps the ordered list of annotation items for one document and locks on the document's own lock
 * object, so collection and document operations serialize on one monitor. Every structural change
 * goes through Insert, RemoveAt or Move. Each builds a ChangeEventArgs naming the method and
 * raises Changing before touching the list; a vetoed change becomes a SecurityException. Changed
 * is raised afterwards. Inserting attaches the item to the document and hooks its events to the
 * document's relay methods, while removing undoes that and disposes the item.
 */
using System;
using System.Security;
using System.Reflection;
using System.ComponentModel;
using System.Runtime.Serialization.Formatters;

namespace ZaldeRix.Annotation
{
    /// <summary>
    /// The owning document, the disposed flag and both handler lists are not written; after
    /// deserialization the document restores them through the internal Document setter and by
    /// subscribing again.
    /// </summary>
    [Serializable]
    public class AnnotationCollection : SyncList<AnnotationItem>, IDisposable
    {
        [NonSerialized]
        private AnnotationDocument m_Document = null;

        [NonSerialized]
        private bool m_Disposed = false;

        /// <summary>
        /// The base constructor runs before the null check, so a throwaway lock object is passed
        /// when document is null and the ArgumentNullException below still fires.
        /// </summary>
        public AnnotationCollection(AnnotationDocument document)
            : base((document == null) ? new object() : document.SyncRoot)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            m_Document = document;
        }

        public AnnotationCollection(AnnotationDocument document, int capacity)
            : base((document == null) ? new object() : document.SyncRoot, capacity)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            m_Document = document;
        }

        public AnnotationDocument Document
        {
            get
            {
                return m_Document;
            }
            // Also switches SyncRoot to the new document's lock so both keep locking one object;
            // the document calls this after deserialization.
            internal set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Document");
                }

                m_Document = value;

                SyncRoot = value.SyncRoot;
            }
        }

        /// <summary>
        /// Indices are not checked here, so the base list's own range checks apply. The base Insert
        /// and RemoveAt are called directly to bypass the overrides, which reject an already
        /// attached item and dispose a removed one.
        /// </summary>
        public void Move(int from, int to)
        {
            lock (SyncRoot)
            {
                if (from == to)
                {
                    return;
                }

                AnnotationItem item = base[from];

                // The name "Move" is what the document's list handler matches to choose its
                // security callback.
                ChangeEventArgs args = new ChangeEventArgs(this, m_Document, item, MethodBase.GetCurrentMethod().Name, null);

                OnChanging(args);

                // Inserting before from shifts the original one place right, so it is removed at
                // from+1; otherwise inserting at to+1 lands after the element at to. Example on
                // [A,B,C,D]: Move(0,2) inserts A at 3 and removes index 0, giving [B,C,A,D];
                // Move(3,1) inserts D at 1 and removes index 4, giving [A,D,B,C].
                if (to < from)
                {
                    ++from;
                }
                else
                {
                    ++to;
                }

                base.Insert(to, item);
                base.RemoveAt(from);

                OnChanged(args);
            }
        }

        public void Move(AnnotationItem item, int to)
        {
            lock (SyncRoot)
            {
                int index = IndexOf(item);

                if (index < 0)
                {
                    throw new ArgumentException(AnnStrings.InvalidArgumentItem, "item");
                }

                // Move takes the same lock again; monitor locks are reentrant, so this nesting
                // does not block.
                Move(index, to);
            }
        }

        public void BringToFront(AnnotationItem item)
        {
            lock (SyncRoot)
            {
                int index = IndexOf(item);

                if (index < 0)
                {
                    throw new ArgumentException(AnnStrings.InvalidArgumentItem, "item");
                }

                Move(index, 0);
            }
        }

        public void SendToBack(AnnotationItem item)
        {
            lock (SyncRoot)
            {
                int index = IndexOf(item);

                if (index < 0)
                {
                    throw new ArgumentException(AnnStrings.InvalidArgumentItem, "item");
                }

                // Count - 1 is the last index, so the item ends up at the end of the list.
                Move(index, this.Count - 1);
            }
        }

        public void PutBehind(AnnotationItem item, AnnotationItem behindOfItem)
        {
            lock (SyncRoot)
            {
                int index = IndexOf(item);
                int behindOftIndex = IndexOf(behindOfItem);

                if (index < 0)
                {
                    throw new ArgumentException(AnnStrings.InvalidArgumentItem, "item");
                }

                if (behindOftIndex < 0)
                {
                    throw new ArgumentException(AnnStrings.InvalidArgumentItem, "behindOfItem");
                }

                // The result is always item directly after behindOfItem: when item sits before it,
                // removing item shifts behindOfItem down one, so its current index already fits.
                // On [A,B,C,D], PutBehind(D, A) moves 3 to 1 giving [A,D,B,C], and PutBehind(A, C)
                // moves 0 to 2 giving [B,C,A,D]. The same item twice gives equal indices and no
                // change.
                if (index > behindOftIndex)
                {
                    ++behindOftIndex;
                }

                Move(index, behindOftIndex);
            }
        }

        /// <summary>
        /// With no handlers attached the change always proceeds; otherwise a cleared AllowChange
        /// aborts it before the list is touched.
        /// </summary>
        protected virtual void OnChanging(ChangeEventArgs args)
        {
            if (m_ChangingHandlers != null)
            {
                m_ChangingHandlers(this, args);

                if (!args.AllowChange)
                {
                    throw new SecurityException(AnnStrings.DocumentModificationDenied);
                }
            }
        }

        protected virtual void OnChanged(ChangeEventArgs args)
        {
            if (m_ChangedHandlers != null)
            {
                m_ChangedHandlers(this, args);
            }
        }

        /// <summary>
        /// Argument checks run before the lock. Document is set before the base insert and reset if
        /// that throws, so a failed insert leaves the item unattached.
        /// </summary>
        public override void Insert(int index, AnnotationItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (item.Document != null)
            {
                throw new ArgumentException(AnnStrings.AlreadyAttached, "item");
            }

            lock (SyncRoot)
            {
                ChangeEventArgs args = new ChangeEventArgs(this, m_Document, item, MethodBase.GetCurrentMethod().Name, null);
                OnChanging(args);
                item.Document = m_Document;
                try
                {
                    base.Insert(index, item);
                    item.Changing += m_Document.InvokeItemChanging;
                    item.Changed += m_Document.InvokeItemChanged;
                }
                catch
                {
                    item.Document = null;
                    throw;
                }

                OnChanged(args);
            }
        }

        public override void RemoveAt(int index)
        {
            lock (SyncRoot)
            {
                AnnotationItem item = base[index];

                ChangeEventArgs args = new ChangeEventArgs(this, m_Document, item, MethodBase.GetCurrentMethod().Name, null);

                OnChanging(args);

                base.RemoveAt(index);

                // The item is detached after removal and disposed in finally even if a Changed
                // handler throws, so a removed item must not be reused.
                try
                {
                    item.Document = null;
                    item.Changing -= m_Document.InvokeItemChanging;
                    item.Changed -= m_Document.InvokeItemChanged;

                    OnChanged(args);
                }
                finally
                {
                    item.Dispose();
                }
            }
        }

        public override AnnotationItem this[int index]
        {
            get
            {
                return base[index];
            }
            set
            {
                // Rejecting direct replacement keeps every slot change on the Insert and RemoveAt
                // paths with their attach, detach and events.
                throw new NotSupportedException(AnnStrings.NotSupportedOperation);
            }
        }

        public override void CopyTo(AnnotationItem[] array, int arrayIndex)
        {
            base.CopyTo(array, arrayIndex);
        }
                
        /// <summary>
        /// Not serialized, so the list is empty after loading until the document subscribes again.
        /// </summary>
        [NonSerialized]
        private EventHandler<ChangeEventArgs> m_ChangingHandlers = null;

        public event EventHandler<ChangeEventArgs> Changing
        {
            add
            {
                lock (SyncRoot)
                {
                    m_ChangingHandlers += value;
                }
            }
            remove
            {
                lock (SyncRoot)
                {
                    m_ChangingHandlers -= value;
                }
            }
        }

        [NonSerialized]
        private EventHandler<ChangeEventArgs> m_ChangedHandlers = null;

        public event EventHandler<ChangeEventArgs> Changed
        {
            add
            {
                lock (SyncRoot)
                {
                    m_ChangedHandlers += value;
                }
            }
            remove
            {
                lock (SyncRoot)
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
            lock (SyncRoot)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        ~AnnotationCollection()
        {
            Dispose(false);
        }

        /// <summary>
        /// Items are disposed only on the explicit Dispose path and stay in the list; the flag is
        /// set on both paths.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_Disposed)
            {
                if (disposing) 
                {
                    // Free managed resources
                    foreach (AnnotationItem item in this)
                    {
                        item.Dispose();
                    }
                }
            }

            m_Disposed = true;
        }
    }
}
