/*
 * A node in a thumbnail tree that mirrors one document PixNode and holds that node's caption,
 * thumbnail image, selection, expansion and visibility state. Children are kept in two ordered
 * lists, one for container nodes and one for all other nodes. Setters that change visible state
 * pass the change on to the owning view's tree engine or draw engine. Many accessors take SyncRoot
 * and call CheckDisposed before touching fields. AddChild orders a new child to follow the order
 * of its document siblings. Dispose tears down the whole subtree.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using ZaldeRix.PixCore;
using ZaldeRix.PixDoc;
using ZaldeRix.PixImaging;
using SD=System.Drawing;
using Resources = ZaldeRix.WinControls.Properties.Resources;


namespace ZaldeRix.WinControls
{
    public class PixThumbnailNode : DisposableObject
    {
        /// <summary>
        /// The mirrored document node; its Type fixes m_IsContainer, and its parent's Children list
        /// drives the insertion order in AddChild.
        /// </summary>
        private PixNode             m_DocNode;
        private ThumbnailView       m_OwnerView;
        private PixThumbnailNode    m_Parent;
        /// <summary>
        /// Children are split by IsContainer: containers go to m_ContainerChildren and all others
        /// go here, so Index is a position within one of these lists, not among all siblings.
        /// </summary>
        private PixThumbnailNodes   m_ScalarChildren   = new PixThumbnailNodes();
        private PixThumbnailNodes   m_ContainerChildren = new PixThumbnailNodes();
        private readonly bool       m_IsContainer;

        /// <summary>
        /// Holds either the document node's name or the PageNumberPlaceHolder marker, which the
        /// Caption getter replaces with a number taken from Index.
        /// </summary>
        private string              m_Caption;
        private bool                m_Expanded = true;
        private bool                m_Selected;
        private bool                m_Visible  = true;
        // rectangle and level of parent. These are used during the drawing
        private Rectangle           m_CurrentRectangle;
        private LinkedListNode<LevelInfo> m_DrawLevel;
        // thumbnail data
        private readonly Dictionary<string, object> m_Metadata = new Dictionary<string,object>();
        /// <summary>
        /// Recorded only by SetThumbnailImage from the view's settings at that moment;
        /// UpdateThumbnailImage leaves it unchanged.
        /// </summary>
        private Size                m_ThumbnailSize;
        private PixImage            m_ThumbnailImage;
        /// <summary>
        /// Compared by value in the Caption getter, so a page whose own name equals this marker is
        /// also shown with a page number.
        /// </summary>
        private const string        PageNumberPlaceHolder      = "Page%";
        private const string        PageNumberPlaceHolderValue = "Page ";

        #region constructor

        /// <summary>
        /// docNode is dereferenced immediately, so it must not be null. The parent link is set
        /// here, but the node is not put into the parent's child lists; AddChild does that.
        /// </summary>
        internal PixThumbnailNode(ThumbnailView view, PixThumbnailNode parentThumbNode, PixNode docNode)
        {
            m_OwnerView    = view;
            m_DocNode      = docNode;
            m_Parent       = parentThumbNode;
            m_IsContainer  = m_DocNode.Type == PixNodeType.ContainerNode;
            // ---- cache DocNode's name; unnamed pages get a page number placeholder
            if (docNode.Type == PixNodeType.PageNode)
            {
                // Example: an unnamed page stores the marker, and if it sits at index 2 of its
                // parent's list, Caption returns "Page 3".
                m_Caption = string.IsNullOrEmpty(docNode.Name) ? PageNumberPlaceHolder : docNode.Name;
            }
            else
            {                
                m_Caption = docNode.Name;
            }
            // --- end initialize caption
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // The image and children are disposed only on an explicit dispose, but the
                // references below are cleared on both paths.
                if (disposing)
                {
                    if (m_ThumbnailImage != null)
                    {
                        m_ThumbnailImage.Dispose();
                    }
                    if (m_ScalarChildren != null)
                    {
                        foreach (PixThumbnailNode thumbnailNode in m_ScalarChildren)
                        {
                            // Each child disposes its own subtree in turn, so disposing the root
                            // releases every node and image in the tree.
                            thumbnailNode.Dispose();
                        }
                        m_ScalarChildren.Clear();
                    }
                    if (m_ContainerChildren != null)
                    {
                        foreach (PixThumbnailNode thumbnailNode in m_ContainerChildren)
                        {
                            thumbnailNode.Dispose();
                        }
                        m_ContainerChildren.Clear();
                    }
                }
                m_Parent        = null;
                m_DocNode       = null;
                m_DrawLevel     = null;
                m_OwnerView     = null;
                m_ThumbnailImage = null;
                m_ScalarChildren    = null;
                m_ContainerChildren = null;
            }
            finally
            {
                // Runs in finally, so the base dispose still happens if a child's Dispose throws.
                base.Dispose(disposing);
            }
        }

        #endregion

        #region Properties

        public PixThumbnailNode Parent
        {
            get
            {
                lock (SyncRoot)
                {
                    CheckDisposed();

                    return m_Parent;
                }
            }
            internal set
            {
                lock (SyncRoot)
                {
                    CheckDisposed();

                    m_Parent = value;
                }
            }
        }

        public PixThumbnailNodes ScalarChildren
        {
            get
            {
                CheckDisposed();

                return m_ScalarChildren;
            }
        }

        public PixThumbnailNodes ContainerChildren
        {
            get
            {
                CheckDisposed();

                return m_ContainerChildren;
            }
        }

        /// <summary>
        /// Gets the document node.
        /// </summary>
        /// <value>The document node.</value>
        /// <permission cref="System.InvalidOperationException">PixThumbnailNode already disposed.</permission>
        public PixNode DocNode
        {
            get
            {
                CheckDisposed();

                return m_DocNode;
            }
        }

        /// <summary>
        /// Gets true if node can have subordered nodes.
        /// </summary>
        public bool IsContainer
        {
            get
            {
                // no check dispose for better performance
                return m_IsContainer;
            }
        }

        /// <summary>
        /// Gets thumbnail metadata.
        /// </summary>
        public Dictionary<string, object> Metadata
        {
            get
            {
                CheckDisposed();

                return m_Metadata;
            }
        }
        public PixImage ThumbnailImage
        {
            get
            {
                lock (SyncRoot)
                {
                    CheckDisposed();

                    return m_ThumbnailImage;
                }
            }
            set
            {
                // Goes through the Client path, so the assigned image is scaled into a new copy
                // rather than stored itself.
                SetThumbnailImage(value, ThumbnailOwner.Client);
            }
        }

        public string Caption
        {
            get
            {
                lock (SyncRoot)
                {
                    CheckDisposed();
                    // --- take into account page number
                    return m_Caption == PageNumberPlaceHolder
                        ? (PageNumberPlaceHolderValue + (Index + 1).ToString())
                        : m_Caption;
                }
            }
            set
            {
                lock (SyncRoot)
                {
                    CheckDisposed();
                    m_Caption = value;
                    // Only this node is redrawn; a caption change does not relayout siblings here.
                    m_OwnerView.DrawEngineInstance.InvalidateOneNode(this);
                }
            }
        }

        public bool Expanded
        {
            get
            {
                lock (SyncRoot)
                {
                    CheckDisposed();

                    return m_Expanded;
                }
            }
            set
            {
                lock (SyncRoot)
                {
                    CheckDisposed();
                    CheckRemoved();

                    m_Expanded = value;
                    // Only containers are forwarded to ExpandNode; for other nodes the flag is
                    // stored but has no further effect in this class.
                    if (IsContainer)
                    {
                        m_OwnerView.TreeEngineInstance.ExpandNode(this, m_Expanded);
                    }
                }
            }
        }

        public bool Selected
        {
            get
            {
                lock (SyncRoot)
                {
                    CheckDisposed();

                    return m_Selected;
                }
            }
            set
            {
                lock (SyncRoot)
                {
                    CheckDisposed();
                    CheckRemoved();

                    // m_Selected is not written here. ChangeNodeSelection decides, and the node is
                    // redrawn only when it returns true. Within this class, m_Selected is written
                    // only by InernalSelected.
                    if (m_Selected != value)
                    {
                        if (m_OwnerView.TreeEngineInstance.ChangeNodeSelection(this))
                        {
                            m_OwnerView.DrawEngineInstance.InvalidateOneNode(this);
                        }
                    }
                }
            }
        }

        public bool Visible
        {
            get
            {
                lock (SyncRoot)
                {
                    CheckDisposed();

                    return m_Visible;
                }
            }
            set
            {
                lock (SyncRoot)
                {
                    CheckDisposed();
                    CheckRemoved();

                    // The tree engine is notified only on an actual change, so setting the same
                    // value twice does nothing.
                    if (m_Visible != value)
                    {
                        m_Visible = value;
                        m_OwnerView.TreeEngineInstance.SetNodeVisibility(this, m_Visible);
                    }
                }
            }
        }

        public int Index
        {
            get
            {
                lock (SyncRoot)
                {
                    CheckDisposed();

                    // A root node reports 0. A node that is no longer in its parent's list gets -1
                    // from IndexOf.
                    return m_Parent == null
                            ? 0
                            : (IsContainer ? m_Parent.ContainerChildren.IndexOf(this) : m_Parent.ScalarChildren.IndexOf(this));
                }
            }
        }

        #endregion

        #region Public Methods

        public void SetThumbnailImage(PixImage image, ThumbnailOwner owner)
        {
            CheckDisposed();

            // The thumbnail is built outside the lock, so scaling a large image does not block
            // other accessors. A null or uninitialized image yields null, and the node is still
            // cached and invalidated.
            PixImage tmpThumbnailImage = CreateThumbnail(image, owner);
            lock (SyncRoot)
            {
                m_ThumbnailImage = tmpThumbnailImage;
                m_ThumbnailSize  = m_OwnerView.ThumbnailSettings.ThumbnailSize;
            }
            // The cache registration and redraw happen outside the lock, after the new image and
            // size are both in place.
            m_OwnerView.DrawEngineInstance.ThumbnailsCache.Add(this);
            m_OwnerView.DrawEngineInstance.InvalidateOneNode(this);
        }

        #endregion

        #region internal properties

        internal Size ThumbnailSize
        {
            get { return m_ThumbnailSize; }
        }

        /// <summary>
        /// Gets a value indicating whether this node was removed from the PixThumbnailNode tree.
        /// </summary>
        internal bool IsRemoved
        {
            get
            {
                lock (SyncRoot)
                {
                    var root = m_OwnerView.RootThumbnailNode;

                    // Walks Parent up to the topmost ancestor; the node counts as removed when
                    // that ancestor is not the view's root. The root itself stops at once and
                    // equals root, giving false. Each step goes through the Parent property, so a
                    // disposed ancestor throws.
                    var topmostUntilParentIsNull = this;
                    for (; topmostUntilParentIsNull.Parent != null; topmostUntilParentIsNull = topmostUntilParentIsNull.Parent)
                    {
                        // no-op
                    }
                    return topmostUntilParentIsNull != root;
                }
            }
        }

        /// <summary>
        /// Gets/Sets level of node during last drawing.
        /// </summary>
        internal LinkedListNode<LevelInfo> DrawLevel
        {
            get
            {
                lock (SyncRoot)
                {
                    CheckDisposed();

                    return m_DrawLevel;
                }
            }
            set
            {
                lock (SyncRoot)
                {
                    CheckDisposed();

                    m_DrawLevel = value;
                }
            }
        }

        internal bool InernalSelected
        {
            get
            {
                lock (SyncRoot)
                {
                    CheckDisposed();

                    return m_Selected;
                }
            }
            set
            {
                lock (SyncRoot)
                {
                    CheckDisposed();
                    CheckRemoved();

                    m_Selected = value;
                }
            }
        }

        /// <summary>
        /// Counts ancestors: the root gives 0, its children give 1, and so on.
        /// </summary>
        internal int LevelFromRoot
        {
            get
            {
                lock (SyncRoot)
                {
                    CheckDisposed();

                    int count = 0;
                    for (PixThumbnailNode item = m_Parent
                         ; item != null
                         ; item = item.Parent)
                    {
                        count++;
                    }

                    return count;
                }
            }
        }

        /// <summary>
        /// Gets/Sets renctangle of node during last drawing.
        /// </summary>
        internal Rectangle CurrentRectangle
        {
            get
            {
                lock (SyncRoot)
                {
                    CheckDisposed();

                    return m_CurrentRectangle;
                }
            }
            set
            {
                lock (SyncRoot)
                {
                    CheckDisposed();

                    m_CurrentRectangle = value;
                }
            }
        }
        #endregion

        internal void UpdateThumbnailImage(PixImage image)
        {
            lock (SyncRoot)
            {
                CheckDisposed();

                // Unlike SetThumbnailImage, the image is stored as given, with no scaling, no size
                // update and no cache registration.
                m_ThumbnailImage = image;
                m_OwnerView.DrawEngineInstance.InvalidateOneNode(this);
            }
        }

        /// <summary>
        /// Throws an InvalidOperationException with no message. The Expanded, Selected, Visible and
        /// InernalSelected setters call it, so detached nodes cannot change view state.
        /// </summary>
        internal void CheckRemoved()
        {
            lock (SyncRoot)
            {
                if (IsRemoved)
                {
                    throw new InvalidOperationException();
                }
            }
        }

        /// <summary>
        /// position is the child's index in its document parent's Children, and the return value is
        /// its index in the type-specific thumbnail list. thumb.DocNode.Parent must not be null.
        /// </summary>
        internal int AddChild(PixThumbnailNode thumb, int position)
        {
            lock (SyncRoot)
            {
                CheckDisposed();

                int index = -1;
                PixThumbnailNodes childrenList = thumb.IsContainer
                                                ? ContainerChildren
                                                : ScalarChildren;

                // se if position == ParentNode.Children.Count it's going to be added in the end
                int childNodesCount = thumb.DocNode.Parent.Children.Count;
                // A position equal to the document parent's child count appends the thumbnail to
                // the end of its list.
                if (position == childNodesCount)
                {
                    index = childrenList.Count;
                    childrenList.Add(thumb);
                }
                else
                {
                    // Example: with document children [Page P0, Container C1, Page P2], inserting
                    // P2 at position 2 skips C1, finds P0, locates P0 at index 0 in
                    // ScalarChildren, and inserts at 1.
                    PixNode previousNode = FindPreviousNode(thumb, position);
                    if (previousNode == null)
                    {
                        index = 0;
                    }
                    else
                    {
                        // If the previous document node has no thumbnail in the list, this returns
                        // -1, and the increment turns it into 0, so the child goes first.
                        index = GetPreviousNodePosition(childrenList, previousNode);
                        ++index;
                    }

                    childrenList.Insert(index, thumb);
                }

                return index;
            }
        }

        /// <summary>
        /// Neither locks nor disposes; the caller keeps ownership. Clearing Parent makes the
        /// detached node report IsRemoved as true.
        /// </summary>
        internal void Remove(PixThumbnailNode node)
        {
            if (node.IsContainer)
            {
                ContainerChildren.Remove(node);
            }
            else
            {
                ScalarChildren.Remove(node);
            }

            node.Parent = null;
        }

        #region private methods

        /// <summary>
        /// Client images are scaled into a new copy. Control images are used as-is; one not in
        /// memory is force-loaded first. Any failure comes back wrapped in PixException.
        /// </summary>
        private PixImage CreateThumbnail(PixImage image, ThumbnailOwner owner)
        {
            PixImage tmpThumbnailImage = null;
            try
            {
                // A null or uninitialized image returns null without an exception.
                if (image != null && image.Initialized)
                {
                    switch (owner)
                    {
                        case ThumbnailOwner.Client:
                            tmpThumbnailImage = GenerateThumbnail(image);
                            break;
                        case ThumbnailOwner.Control:
                            // An image already in memory is passed through without ForceLoad.
                            if ((image.State & PixImageStates.Loaded) == 0)
                            {
                                image.ForceLoad();
                            }
                            // The node keeps the caller's own instance, and this node's Dispose
                            // will later dispose it.
                            tmpThumbnailImage = image;
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Wraps every failure, including one from GenerateThumbnail or ForceLoad, with the
                // original exception kept as the inner exception.
                throw new PixException(Resources.ThumbnailCreationError, e);
            }

            return tmpThumbnailImage;
        }

        private PixImage GenerateThumbnail(PixImage sourceImage)
        {
            PixImageTransformer transformer = null;
            Size thumbnailSize = m_OwnerView.ThumbnailSettings.ThumbnailSize;

            // if the source image smaller, it's not nessesary to scaling it
            if (sourceImage.Size.Width > thumbnailSize.Width 
                || sourceImage.Size.Height > thumbnailSize.Height)
            {
                // scale image using natural proportions
                Rational scaleX = new Rational(thumbnailSize.Width, sourceImage.Width);
                Rational scaleY = new Rational(thumbnailSize.Height, sourceImage.Height);
                // The smaller ratio makes both dimensions fit. Example: 800x600 into 200x200 gives
                // 1/4 and 1/3; picking 1/4 yields 200x150.
                Rational scale = scaleX < scaleY ? scaleX : scaleY;

                // The aliasing flag is requested only when quality is Good.
                bool appendAliasing = m_OwnerView.ThumbnailSettings.ThumbnailQuality == ThumbnailQuality.Good;
                transformer = new PixImageTransformer { Scale = new Scaling(scale, scale, appendAliasing) };
            }

            // When the source already fits, transformer is still null and the copy is made
            // unscaled.
            return sourceImage.Clone(transformer);
        }

        /// <summary>
        /// Returns index of previous node (for our node) , that was found in childrenList
        /// </summary>
        private static int GetPreviousNodePosition(PixThumbnailNodes childrenList, PixNode previousNode)
        {
            // Scans from the end and returns -1 when no child mirrors previousNode.
            int index = childrenList.Count - 1;
            for (; index >= 0; index--)
            {
                if (childrenList[index].DocNode == previousNode)
                {
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Looks trough children of parent PageNode.Parent.Children and finds the node with the same type and the biggest index 
        /// before the start position.
        /// </summary>
        /// <param name="thumb">the node we are inserting into parent</param>
        /// <param name="startPosition">index in parent's children list(we find in children list for our NodeDoc)</param>
        /// <returns>the node with the same type as NodeDoc, or null if there is none</returns>
        private static PixNode FindPreviousNode(PixThumbnailNode thumb, int startPosition)
        {
            ReadOnlyCollection<PixNode> parent = thumb.DocNode.Parent.Children;
            // A startPosition of 0 skips the loop and returns null. Matching is by Type, not by
            // IsContainer.
            for (int i = startPosition - 1; i >= 0; i--)
            {
                if (parent[i].Type == thumb.DocNode.Type)
                {
                    return parent[i];
                }
            }
            return null;
        }
        #endregion
    }
}
