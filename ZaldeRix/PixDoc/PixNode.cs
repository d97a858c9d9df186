using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using ZaldeRix.PixCore;



namespace ZaldeRix.PixDoc
{
    /// <summary>
    /// Represents a single node in a tree of document nodes.
    /// </summary>
    /// <remarks>
    /// This class provides common functionality for the IXmlSerializable
    /// implementation.
    /// </remarks>
    [Serializable]
    [XmlInclude(typeof(PixImageNode))]
    [XmlInclude(typeof(PixDocument))]
    public abstract class PixNode : DisposableObject, IXmlSerializable
    {
        #region Constructors

        protected PixNode()
        {
        }

        #endregion

        #region Disposable implementation

        /// <summary>
        /// Releases any unmanaged resources used by this object, and optionally releases
        /// any managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <b>true</b> to release both managed and unmanaged resources; <b>false</b> to
        /// release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // Children are disposed before the fields are nulled, because Children reads
            // m_Children. base.Dispose runs in finally even if a child throws.
            try
            {
                if (disposing)
                {
                    foreach (PixNode node in Children)
                    {
                        // recursive items deletion
                        node.Dispose();
                    }
                }

                m_Parent = null;
                m_Children = null;
                m_Metadata = null;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion

        #region Children thread safe methods

        /// <summary>
        /// Removes all elements from the collection.
        /// </summary>
        public void Clear()
        {
            lock (SyncRoot)
            {
                // Removing the first child on each pass sends every removal through Remove, so
                // each child is unsubscribed and raises Removed. The nested lock is the same
                // re-entrant monitor. Each pass must shrink the list, or the loop does not end.
                while (m_Children.Count > 0)
                {
                    Remove(m_Children[0]);
                }
            }
        }

        /// <summary>
        /// Gets items collection always as ReadOnly to protect concurrent
        /// access to internal items list.
        /// </summary>
        public ReadOnlyCollection<PixNode> Children
        {
            get
            {
                CheckDisposed();
                // AsReadOnly wraps the live list rather than copying it, so later adds and removes
                // show through. Enumerating while another thread changes the list can throw.
                return m_Children.AsReadOnly();
            }
        }

        /// <summary>
        /// Add a node in a end of childrens list.
        /// </summary>
        /// <param name="node">Node to add in trail of list.</param>
        /// <returns>Node of the added item from collection.</returns>
        public virtual PixNode Add(PixNode node)
        {
            CheckDisposed();

            // The checks run before Parent is set, because a node that already has a parent is
            // rejected.
            CheckNodeBeforeAdd(node);
            node.Parent = this;

            if (PixDocTracer.Trace.Enabled())
            {
                PixDocTracer.Trace.Info("PixNode.Add - add node {0}", node.Name);
            }

            // The count taken under the lock is the index the node lands at, and that index is
            // reported in the Added event.
            int collectionCount;
            lock (SyncRoot)
            {
                collectionCount = m_Children.Count;
                m_Children.Add(node);
            }

            // Subscribing before raising Added lets events from the new node bubble through this
            // one from then on.
            SubscribeToNodeEvents(node);

            OnNodeAdded(new PixNodeAddedEventArgs(collectionCount, node));
            return node;
        }

        /// <summary>
        /// Remove node from list
        /// </summary>
        /// <param name="node">Node to remove from collection</param>
        /// <returns>There is node to remove and the operation was success</returns>
        public virtual bool Remove(PixNode node)
        {
            return RemoveFromChildrenList(node);
        }

        /// <summary>
        /// Insert node at position after nodePosition in collection
        /// </summary>
        /// <param name="nodePosition">Position of the existing node where will 
        /// be inserted a new node</param>
        /// <param name="node">Node to insert in collection</param>
        /// <returns></returns>
        public virtual PixNode Insert(PixNode nodePosition, PixNode node)
        {
            return InsertToChildrenList(nodePosition, node);
        }

        /// <summary>
        /// Removes first occurrence of value node from list.
        /// </summary>
        /// <param name="node">Node to remove from list.</param>
        /// <returns><b>true</b> if the node was removed and operation 
        /// was success else <b>false</b>.</returns>
        protected internal bool RemoveFromChildrenList(PixNode node)
        {
            CheckDisposed();

            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            if (PixDocTracer.Trace.Enabled())
            {
                PixDocTracer.Trace.Info("PixNode.Remove - remove node {0}", node.Name);
            }

            bool res;
            lock (SyncRoot)
            {
                res = m_Children.Remove(node);
            }

            // Only a node that really was a child is unsubscribed and detached. A node not in the
            // list returns false and raises no event.
            if (res)
            {
                UnsubscribeFromNodeEvents(node);

                // Removed is raised while node.Parent still points here. Parent is cleared only
                // afterwards.
                OnNodeRemoved(new PixNodeEventArgs(node));

                node.Parent = null;
            }

            return res;
        }

        /// <summary>
        /// Inserts a node after node exist in collection at index.
        /// </summary>
        /// <param name="nodePosition">Node after which an element will be insert.</param>
        /// <param name="node">Node to insert in list</param>
        /// <returns>Node for appropriate added item in collection.</returns>
        protected internal PixNode InsertToChildrenList(PixNode nodePosition, PixNode node)
        {
            CheckDisposed();
            CheckNodeBeforeAdd(node);
            node.Parent = this;

            if (PixDocTracer.Trace.Enabled())
            {
                PixDocTracer.Trace.Info("PixNode.Insert - insert node {0}", node.Name);
            }

            // A null nodePosition inserts at index 0. Otherwise the node goes right after
            // nodePosition; for example, a position at index 2 puts the new node at 3. This index
            // is what Added reports.
            int index = 0;
            lock (SyncRoot)
            {
                if (nodePosition == null)
                {
                    // Inserts at the beginning
                    m_Children.Insert(index, node);
                }
                else
                {
                    // Inserts after position
                    index = m_Children.IndexOf(nodePosition);
                    if (index == -1) 
                    {
                        node.Parent = null;
                        throw new PixNodeNotFoundException(Resources.InsertPositionNotFound);
                    }
                    
                    index++;
                    m_Children.Insert(index, node);
                }
            }
            
            SubscribeToNodeEvents(node);

            OnNodeAdded(new PixNodeAddedEventArgs(index, node));
            return node;
        }

        #endregion

        #region Maximum depth limitations

        /// <summary>
        /// Gets current level from root
        /// </summary>
        /// <param name="node">Node to check level</param>
        /// <returns>Current level</returns>
        private static int GetLevelFromRoot(PixNode node)
        {
            // Counts ancestors: a root is at level 0, and its child is at level 1.
            int level = 0;
            PixNode iterator = node.Parent;

            while (iterator != null)
            {
                level++;
                iterator = iterator.Parent;
            }

            return level;
        }

        /// <summary>
        /// Compute node tree height by nodes containers count
        /// </summary>
        /// <param name="node">Node to compute height of subtree</param>
        /// <returns>Node hight in nodes containers</returns>
        private static int GetSubtreeHeight(PixNode node)
        {
            // A node counts itself as 1, and each nested Container adds 1; scalar children add
            // nothing. A lone image node gives 1, and a container holding a container gives 2.
            int parentInitialHeight = 0;
            GetSubtreeHeightInternal(node, ref parentInitialHeight);
            return parentInitialHeight;
        }

        /// <summary>
        /// Recursive calculate tree height
        /// </summary>
        /// <param name="parent">Parent to calculate height of subtree</param>
        /// <param name="height">Result of calculation</param>
        private static void GetSubtreeHeightInternal(PixNode parent, ref int height)
        {
            // On entry, height is the depth of parent. Each child Container is measured from
            // height + 1, and the deepest branch wins.
            int maxSubTreeDepthResult = height + 1;
            foreach (PixNode childNode in parent.Children)
            {
                if (childNode.Type == PixNodeType.Container)
                {
                    int childTreeHeight = height + 1;
                    GetSubtreeHeightInternal(childNode, ref childTreeHeight);

                    if (childTreeHeight > maxSubTreeDepthResult)
                        maxSubTreeDepthResult = childTreeHeight;
                }
            }

            height = maxSubTreeDepthResult;
        }

        #endregion

        #region Add node checking and circular reference checking

        /// <summary>
        /// Verifies whether node can be added to the current PixNode.
        /// </summary>
        /// <param name="node"></param>
        private void CheckNodeBeforeAdd(PixNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // Adding a subtree of height H under a node at level L needs L + H below
            // MaxDepthLevel. Under a node at level 998 a single node fits (999), but under level
            // 999 it does not.
            if (GetLevelFromRoot(this) + GetSubtreeHeight(node) >= MaxDepthLevel)
            {
                throw new PixInvalidDepthException(MaxDepthLevel);
            }

            if (this.Type == PixNodeType.ScalarNode)
            {
                throw new PixException(Resources.ScalarNodesCanNotBeContainers);
            }

            if(ReferenceEquals(this, node))
            {
                throw new PixException(Resources.NodeCanNotBeAddedToOwnChildrenList);
            }

            // A node must be detached with Remove before it can be added elsewhere.
            if (node.Parent != null)
            {
                throw new PixException(Resources.NodeWithParentCanNotBeAdded);
            }
            // Catches adding an ancestor of this node, usually the parentless root, which the
            // check above lets through. Accepting it would make a cycle.
            if (IsParent(this, node))
            {
                throw new PixException(Resources.NodeCanNotBeRelativeForParent);
            }
        }

        /// <summary>
        /// True when probableParentNode is any ancestor of node, not only the direct parent. The
        /// node itself is not counted.
        /// </summary>
        private static bool IsParent(PixNode node, PixNode probableParentNode)
        {
            PixNode treeIterator = node;

            while (treeIterator.Parent != null)
            {
                if (ReferenceEquals(treeIterator.Parent, probableParentNode))
                    return true;

                treeIterator = treeIterator.Parent;
            }

            return false;
        }

        #endregion

        #region Search in PixTree

        /// <summary>
        /// Searches the specified node and returns the node that
        /// directly contains it.
        /// </summary>
        /// <param name="node">
        /// The node for which to search for a parent node.
        /// </param>
        /// <returns>
        /// The PixNode instance that is the direct parent of the specified
        /// <i>node</i>, or <b>null</b> if the specified <i>node</i> has no parent.
        /// </returns>
        protected PixNode FindParent(PixNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            if (PixDocTracer.Trace.Enabled())
            {
                PixDocTracer.Trace.Info("PixNode.FindParent - find parent of node {0}", node.Name);
            }

            // Direct children are scanned first, then each child's subtree depth first. Only this
            // node's SyncRoot is held here, and each child locks its own while it searches.
            // Returns null when node is nowhere below this node.
            lock (SyncRoot)
            {
                foreach (PixNode child in Children)
                {
                    if (ReferenceEquals(child, node))
                    {
                        return this;
                    }
                }

                foreach (PixNode child in Children)
                {
                    PixNode parent = child.FindParent(node);
                    if (parent != null)
                    {
                        return parent;
                    }
                }
            }

            return null;
        }

        #endregion

        #region Events (flow processing)

        /// <summary>
        /// Subscribing to the current node events to proceed it up
        /// </summary>
        private void SubscribeToNodeEvents(PixNode node)
        {
            // The parent raises each child event again as its own, so handlers on the root see
            // events from every depth. The args pass through unchanged, so an Added index is
            // relative to the node's direct parent, not to the receiver.
            node.Added += ForwardNodeAdded;
            node.Removed += ForwardNodeRemoved;
            node.ImageChanged += ForwardImageChanged;
            node.ImageLoaded += ForwardImageLoaded;
            node.ImageUnloaded += ForwardImageUnloaded;
        }

        /// <summary>
        /// Unsubscribing from the current node events
        /// </summary>
        /// <param name="node"></param>
        private void UnsubscribeFromNodeEvents(PixNode node)
        {
            // Must remove exactly the handlers SubscribeToNodeEvents adds, or a removed child
            // keeps raising events through its former parent.
            node.Added -= ForwardNodeAdded;
            node.Removed -= ForwardNodeRemoved;
            node.ImageChanged -= ForwardImageChanged;
            node.ImageLoaded -= ForwardImageLoaded;
            node.ImageUnloaded -= ForwardImageUnloaded;
        }

        /// <summary>
        /// Raised after the ImageUnloaded event is raised.
        /// </summary>
        /// <param name="args">Event information to send to registered event handlers.</param>
        protected virtual void OnImageUnloaded(PixNodeEventArgs args)
        {
            // The handler is copied first, so an unsubscribe between the null check and the call
            // cannot lead to calling null. The other raisers follow the same rule.
            EventHandler<PixNodeEventArgs> imageUnloaded = ImageUnloaded;
            if (imageUnloaded != null)
            {
                imageUnloaded(this, args);
            }
        }

        /// <summary>
        /// Raised after the ImageLoaded event is raised.
        /// </summary>
        /// <param name="args">Event information to send to registered event handlers.</param>
        protected virtual void OnImageLoaded(PixNodeEventArgs args)
        {
            EventHandler<PixNodeEventArgs> imageLoaded = ImageLoaded;
            if (imageLoaded != null)
            {
                imageLoaded(this, args);
            }
        }

        /// <summary>
        /// Raises the Added event.
        /// </summary>
        /// <param name="args">Event information to send to registered event handlers.</param>
        protected virtual void OnNodeAdded(PixNodeAddedEventArgs args)
        {
            EventHandler<PixNodeAddedEventArgs> added = Added;
            if (added != null)
            {
                added(this, args);
            }
        }

        /// <summary>
        /// Raises the Removed event.
        /// </summary>
        /// <param name="args">Event information to send to registered event handlers.</param>
        protected virtual void OnNodeRemoved(PixNodeEventArgs args)
        {
            EventHandler<PixNodeEventArgs> removed = Removed;
            if (removed != null)
            {
                removed(this, args);
            }
        }

        /// <summary>
        /// Raised after the Changed event is raised.
        /// </summary>
        /// <param name="args">Event information to send to registered event handlers.</param>
        protected virtual void OnImageChanged(PixNodeEventArgs args)
        {
            EventHandler<PixNodeEventArgs> imageChanged = ImageChanged;
            if (imageChanged != null)
            {
                imageChanged(this, args);
            }
        }

        #endregion

        #region Private members

        /// <summary>
        /// Bounds GetLevelFromRoot plus GetSubtreeHeight in CheckNodeBeforeAdd. This also bounds
        /// the recursion in GetSubtreeHeightInternal and FindParent.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private const int MaxDepthLevel = 1000;

        /// <summary>
        /// Values are written through ToString and read back as strings, so after an XML round trip
        /// every value is a string. A null value throws on save.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Dictionary<string, object> m_Metadata = new Dictionary<string, object>();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String m_Name;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<PixNode> m_Children = new List<PixNode>();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private PixNode m_Parent;

        #endregion

        #region Public members

        /// <summary>
        /// Child type detection
        /// </summary>
        public abstract PixNodeType Type { get; }

        /// <summary>
        /// Container for arbitrary meta data
        /// </summary>
        public Dictionary<string, object> Metadata
        {
            // Returns the live dictionary with no locking, so callers change it directly.
            get 
            {
                CheckDisposed();
                return m_Metadata; 
            }
        }

        /// <summary>
        /// Readable name for UI
        /// </summary>
        public String Name
        {
            get
            {
                lock (SyncRoot)
                {
                    CheckDisposed();
                    return m_Name;
                }
            }
            set
            {
                lock (SyncRoot)
                {
                    CheckDisposed();
                    m_Name = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a reference to the parent PixNode in the logical tree.
        /// </summary>
        public PixNode Parent
        {
            get
            {
                lock (SyncRoot)
                {
                    CheckDisposed();
                    return m_Parent;
                }
            }
            // Set only by Add, Insert, Remove and Dispose, which keep it in step with the parent's
            // child list.
            private set
            {
                lock (SyncRoot)
                {
                    CheckDisposed();
                    m_Parent = value;
                }
            }
        }
        
        /// <summary>
        /// Object for synchronization access to PixNode
        /// </summary>
        public object SyncRoot
        {
            get
            {
                return base.SyncRoot;
            }
        }

        #endregion

        #region Events (interface)

        /// <summary>
        /// Occurs when a image is loaded
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<PixNodeEventArgs> ImageLoaded;
        
        /// <summary>
        /// Occurs when a image is unloaded
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<PixNodeEventArgs> ImageUnloaded;

        /// <summary>
        /// Occurs when a node is added
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<PixNodeAddedEventArgs> Added;
        
        /// <summary>
        /// Occurs when a node is removed
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<PixNodeEventArgs> Removed;

        /// <summary>
        /// Occurs when an image is changed
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<PixNodeEventArgs> ImageChanged;

        #endregion

        #region Events implementation

        /// <summary>
        /// Raises the ImageChanged event
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        private void ForwardImageChanged(object sender, PixNodeEventArgs e)
        {
            OnImageChanged(e);
        }

        /// <summary>
        /// Raises the ImageLoaded event
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        private void ForwardImageLoaded(object sender, PixNodeEventArgs e)
        {
            OnImageLoaded(e);
        }

        /// <summary>
        /// Raises the NodeAdded event
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        private void ForwardNodeAdded(object sender, PixNodeAddedEventArgs e)
        {
            OnNodeAdded(e);
        }

        /// <summary>
        /// Raises the NodeRemoved event
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        private void ForwardNodeRemoved(object sender, PixNodeEventArgs e)
        {
            OnNodeRemoved(e);
        }

        /// <summary>
        /// Raises the ImageUnloaded event
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        private void ForwardImageUnloaded(object sender, PixNodeEventArgs e)
        {
            OnImageUnloaded(e);
        }

        #endregion

        #region Xml Serialization

        /// <summary>
        /// Event fields are not serialized, so after binary deserialization the parent must
        /// subscribe to its children again for bubbling to work. Outside subscribers are not
        /// restored.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            foreach (var node in m_Children)
            {
                SubscribeToNodeEvents(node);
            }
        }

        XmlSchema IXmlSerializable.GetSchema()
        {
            // No schema is supplied; null is the expected value for IXmlSerializable.
            return null;
        }

        protected virtual void ReadXml(XmlReader reader)
        {
            CheckDisposed();

            #region stream buffer initialization

            // Name must be read while the reader is still on the node's element, because the
            // ReadToFollowing calls below move past it.
            m_Name = reader["Name"];

            #endregion

            #region Metadata reading

            reader.ReadToFollowing("Metadata");
            reader.ReadToFollowing("Items");

            // WriteXml writes an empty metadata dictionary as a self-closing Items element. That
            // element has no end tag for ReadEndElement, so it is skipped instead.
            if (!reader.IsEmptyElement)
            {
                reader.ReadToDescendant("Item");
                do
                {
                    string key = reader["Key"];

                    reader.ReadToFollowing("Value");
                    string val = reader.ReadString();

                    // Dictionary.Add throws on a duplicate key, and entries are added to whatever
                    // the dictionary already holds.
                    m_Metadata.Add(key, val);

                    // Consumes the Value end tag left after ReadString.
                    reader.ReadEndElement();
                } while (reader.ReadToNextSibling("Item"));

                reader.ReadEndElement();
            }
            else
            {
                reader.Skip();
            }

            // Closes Metadata. The node's own end tag is left for the caller or an override to
            // consume.
            reader.ReadEndElement();

            #endregion
        }

        /// <summary>
        /// The interface members forward to the protected virtual methods so derived nodes can
        /// extend the XML format.
        /// </summary>
        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            ReadXml(reader);
        }

        protected virtual void WriteXml(XmlWriter writer)
        {
            CheckDisposed();

            #region Stream buffer saving

            // Attributes must be written before any child element, so Name goes first.
            writer.WriteAttributeString("Name", m_Name);

            #endregion

            #region Save Metadata

            writer.WriteStartElement("Metadata");
            writer.WriteStartElement("Items");

            foreach (KeyValuePair<string, object> kv in m_Metadata)
            {
                writer.WriteStartElement("Item");
                writer.WriteAttributeString("Key", kv.Key);

                writer.WriteStartElement("Value");
                writer.WriteValue(kv.Value.ToString());
                // A full end tag is written even for an empty value, matching the ReadEndElement
                // that ReadXml calls after each value.
                writer.WriteFullEndElement();

                writer.WriteEndElement();
            }

            // Closes Items and then Metadata. The node's own element is closed by the caller.
            writer.WriteEndElement();
            writer.WriteEndElement();

            #endregion
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            WriteXml(writer);
        }

        #endregion
    }
}
