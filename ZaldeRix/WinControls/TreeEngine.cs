/*
 * Mirrors a document tree of PixNode objects as a tree of PixThumbnailNode objects for a
 * ThumbnailView, and tracks the current node, the selection and per-depth level objects. Setting
 * RootDocumentNode clears the old mirror, builds the new one recursively and subscribes to the
 * document's Added, Removed and ImageChanged events. Their handlers run through InvokeInGuiThread
 * and patch the mirror in place. Container thumbnails are found through a map keyed by document
 * node, and scalar thumbnails by scanning their parent's children. Adds, selections and
 * current-node changes raise a cancellable event before the change and a notifying event after it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;

using Math = System.Math;
using ZaldeRix.PixDoc;


namespace ZaldeRix.WinControls
{
	#region TreeEngine class

	class TreeEngine
	{
		private readonly ThumbnailView m_OwnerView;

		private PixNode m_RootDocNode;
		private PixThumbnailNode m_RootThumbNode;
		
		private PixThumbnailNode m_CurrentNode;
		private PixThumbnailNode m_LastSelectedNode;
		/// <summary>
		/// Kept in step with node selection by ChangeNodeSelection; ClearNode drops a removed node
		/// and its selected descendants from it.
		/// </summary>
		private readonly PixThumbnailNodes m_SelectedNodes = new PixThumbnailNodes();

		private const int cTreeLevelInitialCount = 10;
		/// <summary>
		/// Filled lazily by GetTreeLevel and keyed by depth; ClearState leaves it untouched, so
		/// level objects and their visibility survive a root change.
		/// </summary>
		private readonly Dictionary<int, ThumbnailTreeLevel> m_TreeLevels = new Dictionary<int, ThumbnailTreeLevel>(cTreeLevelInitialCount);

		/// <summary>
		/// Holds only container thumbnails. A container whose add was cancelled gets no entry, so
		/// DocumentAdded later ignores document children added under it.
		/// </summary>
		private readonly Dictionary<PixNode, PixThumbnailNode> m_DocToThumbContainersMap = new Dictionary<PixNode, PixThumbnailNode>();		

		public TreeEngine(ThumbnailView view)
		{
			m_OwnerView = view;
		}


		protected virtual void OnRootNodeChanged()
		{
			if (RootNodeChanged != null)
				RootNodeChanged(this, EventArgs.Empty);
		}


		protected virtual void OnNodeAdding(NodeOperationEventArgs e)
		{
			if (NodeAdding != null)
				NodeAdding(this, e);
		}


		protected virtual void OnNodeAdded(NodeAddedEventArgs e)
		{
			if (NodeAdded != null)
				NodeAdded(this, e);
		}


		protected virtual void OnNodeRemoving(NodeEventArgs e)
		{
			if (NodeRemoving != null)
				NodeRemoving(this, e);
		}


		protected virtual void OnNodeRemoved(NodeEventArgs e)
		{
			if (NodeRemoved != null)
				NodeRemoved(this, e);
		}


		protected virtual void OnNodeSelecting(NodeOperationEventArgs e)
		{
			if (NodeSelecting != null)
				NodeSelecting(this, e);
		}


		protected virtual void OnNodeSelected(NodeEventArgs e)
		{
			if (NodeSelected != null)
				NodeSelected(this, e);
		}


		protected virtual void OnCurrentNodeChanging(NodeOperationEventArgs e)
		{
			if (CurrentNodeChanging != null)
				CurrentNodeChanging(this, e);
		}


		protected virtual void OnCurrentNodeChanged(NodeEventArgs e)
		{
			if (CurrentNodeChanged != null)
				CurrentNodeChanged(this, e);
		}


		protected virtual void OnLevelVisibleChanged(object sender, EventArgs e)
		{
			if (LevelVisibleChanged != null)
				LevelVisibleChanged(this, e);
		}


		#region private members

		/// <summary>
		/// DetachDocument must run before m_RootDocNode is nulled, since it unhooks the handlers
		/// from that node. No events are raised here; the RootDocumentNode setter raises
		/// RootNodeChanged afterwards.
		/// </summary>
		private void ClearState()
		{
			lock (m_DocToThumbContainersMap)
			{
				if (m_RootDocNode != null)
				{
					DetachDocument();
					m_RootThumbNode.Dispose();
				}

				m_RootDocNode = null;
				m_RootThumbNode = null;
				m_CurrentNode = null;
				m_LastSelectedNode = null;

				m_SelectedNodes.Clear();

				m_DocToThumbContainersMap.Clear();
			}
		}


		private void ClearNode(PixThumbnailNode thumb)
		{
			lock (m_DocToThumbContainersMap)
			{
				// Reset when the current node is the removed node or lies anywhere below it; going
				// through the CurrentNode setter lets subscribers see the change and cancel it.
				if (thumb == m_CurrentNode)
					CurrentNode = null;
				else if (IsParent(CurrentNode, thumb))
						CurrentNode = null;

				if (thumb == m_LastSelectedNode)
					m_LastSelectedNode = null;

				RemoveFromSelectedNodes(thumb);

				if (thumb.IsContainer && m_DocToThumbContainersMap.ContainsKey(thumb.DocNode))
					m_DocToThumbContainersMap.Remove(thumb.DocNode);
			}
		}


		/// <summary>
		/// Nothing happens if the document parent has no container thumbnail. The subtree is built
		/// only when the add was not cancelled and the node is a container with children; for
		/// example, a container with 3 children yields 4 thumbnails.
		/// </summary>
		private void DocumentAdded(object sender, PixNodeAddedEventArgs e)
		{
			ThumbnailView.InvokeInGuiThread(m_OwnerView, delegate
			{
				lock (m_DocToThumbContainersMap)
				{
					PixThumbnailNode parent;
					if (!m_DocToThumbContainersMap.TryGetValue(e.Node.Parent, out parent))
						return;
	
					var thumb = new PixThumbnailNode(m_OwnerView, parent, e.Node);
					var needCreateThumbs = (AddNewThumbnail(parent, thumb, e.NodeIndex) && 
						(e.Node.Type == PixNodeType.Container && e.Node.Children.Count > 0));

					if (needCreateThumbs)
						CreateThumbnailStructure(thumb);
				}

			});
		}
			

		/// <summary>
		/// NodeRemoving is raised, state cleared and the thumbnail detached all under the map lock;
		/// NodeRemoved is raised after the lock is released, using the thumbnail captured inside
		/// it.
		/// </summary>
		private void DocumentRemoved(object sender, PixNodeEventArgs e)
		{
			ThumbnailView.InvokeInGuiThread(m_OwnerView, delegate
			{
				PixThumbnailNode thumb;
				
				lock (m_DocToThumbContainersMap)
				{
					thumb = GetThumbnailNodeFromDocNode(e.Node);
					if (thumb != null)
					{
						OnNodeRemoving(new NodeEventArgs(thumb));
						ClearNode(thumb);
						thumb.Parent.Remove(thumb);						
					}
				}

				if (thumb != null)
					OnNodeRemoved(new NodeEventArgs(thumb));
			});
		}


		/// <summary>
		/// Only the parent's scalar children are searched. The thumbnail picks up the image only
		/// once it reports Initialized; otherwise the old thumbnail image stays.
		/// </summary>
		private void DocumentImageChanged(object sender, PixNodeEventArgs e)
		{
			ThumbnailView.InvokeInGuiThread(m_OwnerView, delegate
			{
				lock (m_DocToThumbContainersMap)
				{
					if (e.Node.Parent == null)
						return;

					PixThumbnailNode parent;
					if (!m_DocToThumbContainersMap.TryGetValue(e.Node.Parent, out parent))
						return;

					foreach (var child in parent.ScalarChildren)
					{
						if (child.DocNode != e.Node)
							continue;

						var image = child.DocNode as PixImageNode;
						if (image != null && image.Image.Initialized)
							child.ThumbnailImage = image.Image;

						break;
					}
				}
			});
		}

		#endregion

		#region public members

		/// <summary>
		/// Gets the levels that are invisible
		/// </summary>
		public ReadOnlyCollection<ThumbnailTreeLevel> InvisibleLevels
		{
			// Returns a snapshot and sees only levels already created through GetTreeLevel.
			get
			{
				lock (m_TreeLevels)
				{
					var invLevels = new List<ThumbnailTreeLevel>();
					
					foreach (var kvp in m_TreeLevels)
					{
						if (!kvp.Value.Visible)
							invLevels.Add(kvp.Value);
					}

					return new ReadOnlyCollection<ThumbnailTreeLevel>(invLevels);
				}
			}
		}


		public PixNode RootDocumentNode
		{
			get
			{
				lock (this)
				{
					return m_RootDocNode;
				}
			}
			// Assigning the same root again still clears and rebuilds everything. If NodeAdding
			// cancels the root, m_RootThumbNode stays set but no document events are hooked and no
			// children are built. RootNodeChanged is raised outside the lock.
			set
			{
				lock (this)
				{
					ClearState();

					m_RootDocNode = value;	
					if (m_RootDocNode != null)
					{
						m_RootThumbNode = new PixThumbnailNode(m_OwnerView, null, m_RootDocNode);
						if (AddNewThumbnail(null, m_RootThumbNode, 0))
						{
							m_RootDocNode.Added += DocumentAdded;
							m_RootDocNode.Removed += DocumentRemoved;
							m_RootDocNode.ImageChanged += DocumentImageChanged;

							CreateThumbnailStructure(m_RootThumbNode);
						}
					}
				}

				OnRootNodeChanged();
			}
		}


		public PixThumbnailNode RootThumbnailNode
		{
			get
			{
				return m_RootThumbNode;
			}
		}


		public PixThumbnailNodes SelectedNodes
		{
			get
			{
				lock (this)
				{
					return m_SelectedNodes;
				}
			}
		}


		public PixThumbnailNode CurrentNode
		{
			get
			{
				lock (this)
				{
					return m_CurrentNode;
				}
			}
			// CheckRemoved runs before any event is raised. The changing event is raised outside
			// the lock, and the changed event reports the field as read after the assignment.
			set
			{
				if (value != null)
					value.CheckRemoved();
				
				var args = new NodeOperationEventArgs(value);
				
				OnCurrentNodeChanging(args);
				if (args.CancelOperation)
					return;

				lock (this)
				{
					m_CurrentNode = value;	
				}

				OnCurrentNodeChanged(new NodeEventArgs(m_CurrentNode));
			}
		}


		/// <summary>
		/// Leaves m_RootDocNode set, which ClearState nulls afterwards; a second call has no
		/// effect, since removing a handler that is not subscribed does nothing.
		/// </summary>
		public void DetachDocument()
		{
			if (m_RootDocNode != null)
			{
				m_RootDocNode.Added -= DocumentAdded;
				m_RootDocNode.Removed -= DocumentRemoved;
				m_RootDocNode.ImageChanged -= DocumentImageChanged;
			}
		}


		/// <summary>
		/// Only raises NodeExpanded; the engine keeps no expanded state of its own.
		/// </summary>
		public void ExpandNode(PixThumbnailNode node, bool expanded)
		{
			if (NodeExpanded != null)
				NodeExpanded(this, new NodeExpandedEventArgs(node, expanded));
		}


		public void SetNodeVisibility(PixThumbnailNode node, bool visible)
		{
			if (NodeVisibleChanged != null)
				NodeVisibleChanged(this, new NodeVisibilityChangedEventArgs(node, visible));
		}


		/// <summary>
		/// Creates and caches the level on first request, and hooks its VisibleChanged so that
		/// LevelVisibleChanged is re-raised from this engine.
		/// </summary>
		public ThumbnailTreeLevel GetTreeLevel(int levelNumber)
		{
			lock (m_TreeLevels)
			{
				ThumbnailTreeLevel level;
				if (!m_TreeLevels.TryGetValue(levelNumber, out level))
				{
					level = CreateTreeLevel(levelNumber);
					m_TreeLevels[levelNumber] = level;
				}

				return level;
			}
		}

		public ThumbnailTreeLevel GetTreeLevel(PixThumbnailNode thumb)
		{
			lock (m_TreeLevels)
			{
				// Rejects a detached thumbnail before its depth is read.
				thumb.CheckRemoved();
				return GetTreeLevel(thumb.LevelFromRoot);
			}
		}


		/// <summary>
		/// Containers are looked up directly in the map. For a scalar, the parent's container
		/// thumbnail is found and its children are scanned from the end. Null comes back if either
		/// lookup fails.
		/// </summary>
		public PixThumbnailNode GetThumbnailNodeFromDocNode(PixNode docnode)
		{
			lock (m_DocToThumbContainersMap)
			{
				PixThumbnailNode thumbParentNode;
				if (docnode.Type != PixNodeType.Scalar)
				{
					return m_DocToThumbContainersMap.TryGetValue(docnode, out thumbParentNode) ? thumbParentNode : null;
				}

				if (!m_DocToThumbContainersMap.TryGetValue(docnode.Parent, out thumbParentNode))
					return null;

				var scalarsInParent = docnode.Type == PixNodeType.Container ? thumbParentNode.ContainerChildren : thumbParentNode.ScalarChildren;
				for (var i = scalarsInParent.Count - 1; i >= 0; i--)
				{
					if (docnode == scalarsInParent[i].DocNode)
						return scalarsInParent[i];
				}
			}

			return null;
		}

		
		/// <summary>
		/// Toggles rather than sets, and returns false only when NodeSelecting cancels. Selecting
		/// records the node as last selected; deselecting clears the last selected node even when
		/// it was a different node.
		/// </summary>
		public bool ChangeNodeSelection(PixThumbnailNode node)
		{
			var args = new NodeOperationEventArgs(node);
			OnNodeSelecting(args);
			if (args.CancelOperation)
				return false;
			
			lock (this)
			{
				node.InernalSelected = !node.InernalSelected;

				if (node.Selected)
				{
					m_SelectedNodes.Add(node);
					m_LastSelectedNode = node;
				}
				else
				{
					m_SelectedNodes.Remove(node);
					m_LastSelectedNode = null;
				}
			}
		
			OnNodeSelected(new NodeEventArgs(node));

			return true;
		}


		/// <summary>
		/// Compares display paths from GetNodeLevels element by element. For example, [0,2] against
		/// [0,3] is true at the second index. If one path is a prefix of the other, as with [1]
		/// against [1,0], the shorter one, the ancestor, is upper. Equal paths give false.
		/// </summary>
		public static bool IsUpperNode(PixThumbnailNode node1, PixThumbnailNode node2)
		{
			var nodeCoordinates1 = GetNodeLevels(node1);
			var nodeCoordinates2 = GetNodeLevels(node2);

			for (var i = 0; i < Math.Min(nodeCoordinates1.Count, nodeCoordinates2.Count); i++)
			{
				if (nodeCoordinates1[i] > nodeCoordinates2[i])
					return false;
				if (nodeCoordinates1[i] < nodeCoordinates2[i])
					return true;
			}

			return nodeCoordinates1.Count < nodeCoordinates2.Count;
		}


		/// <summary>
		/// After each pass, moves on to the next container sibling of the node, or of its parent
		/// for a scalar, climbing to ancestors when siblings run out. Stops once endNode has been
		/// toggled or no node is left.
		/// </summary>
		public void SelectRange(PixThumbnailNode startNode, PixThumbnailNode endNode)
		{
			for (var next = startNode; next != null; next = GetNextNodeRecursive(next.IsContainer ? next : next.Parent))
			{
				if (SelectRangeInternal(next, endNode))
					return;
			}
		}
		

		public event EventHandler<NodeExpandedEventArgs> NodeExpanded;
		public event EventHandler LevelVisibleChanged;
		public event EventHandler<NodeVisibilityChangedEventArgs> NodeVisibleChanged;


		public event EventHandler RootNodeChanged;

		public event EventHandler<NodeOperationEventArgs> NodeAdding;
		public event EventHandler<NodeAddedEventArgs> NodeAdded;

		public event EventHandler<NodeEventArgs> NodeRemoving;
		public event EventHandler<NodeEventArgs> NodeRemoved;

		public event EventHandler<NodeOperationEventArgs> NodeSelecting;
		public event EventHandler<NodeEventArgs> NodeSelected;

		public event EventHandler<NodeOperationEventArgs> CurrentNodeChanging;
		public event EventHandler<NodeEventArgs> CurrentNodeChanged;

		#endregion

		#region helper methods

		private ThumbnailTreeLevel CreateTreeLevel(int levelNumber)
		{
			var treeLevel = new ThumbnailTreeLevel(levelNumber);
			treeLevel.VisibleChanged += OnLevelVisibleChanged;

			return treeLevel;
		}


		/// <summary>
		/// Descendants are collected first and removed afterwards, so the collection is not changed
		/// while it is enumerated. Nodes no deeper than thumb are skipped before the ancestor walk.
		/// </summary>
		private void RemoveFromSelectedNodes(PixThumbnailNode thumb)
		{
			m_SelectedNodes.Remove(thumb);

			var removedNodes = new List<PixThumbnailNode>();

			foreach (var selectedNode in m_SelectedNodes)
			{
				if (selectedNode.LevelFromRoot <= thumb.LevelFromRoot)
					continue;

				if (IsParent(selectedNode, thumb))
					removedNodes.Add(selectedNode);
			}

			foreach (var selectedNode in removedNodes)
			{
				m_SelectedNodes.Remove(selectedNode);
			}
		}


		/// <summary>
		/// True when probableParentNode is any ancestor, not only the direct parent; a node is not
		/// its own parent, and null gives false.
		/// </summary>
		private static bool IsParent(PixThumbnailNode node, PixThumbnailNode probableParentNode)
		{
			if (node == null)
				return false;

			while (node.Parent != null)
			{
				if (node.Parent == probableParentNode)
					return true;

				node = node.Parent;
			}

			return false;
		}
		

		/// <summary>
		/// Builds depth-first. The position counter advances even when a child's add is cancelled,
		/// so later siblings keep their document indices, and a cancelled child's subtree is
		/// skipped.
		/// </summary>
		private void CreateThumbnailStructure(PixThumbnailNode thumbParent)
		{
			lock (this)
			{
				var pixNodePosition = 0;
				foreach (var child in thumbParent.DocNode.Children)
				{
					var thumb = new PixThumbnailNode(m_OwnerView, thumbParent, child);
					if (AddNewThumbnail(thumbParent, thumb, pixNodePosition++))
						CreateThumbnailStructure(thumb);
				}
			}
		}
		

		/// <summary>
		/// Without a parent (the root) the reported position is 0; otherwise AddChild supplies the
		/// position that NodeAdded carries. Containers are registered in the map even without a
		/// parent.
		/// </summary>
		private bool AddNewThumbnail(PixThumbnailNode thumbParent, PixThumbnailNode thumb, int pixNodePosition)
		{
			var result = false;

			var thumbPosition = 0;
			
			var args = new NodeOperationEventArgs(thumb);
			OnNodeAdding(args);

			if (!args.CancelOperation)
			{
				lock (m_DocToThumbContainersMap)
				{
					if (thumbParent != null)
						thumbPosition = thumbParent.AddChild(thumb, pixNodePosition);
					
					if (thumb.DocNode.Type == PixNodeType.Container)
						m_DocToThumbContainersMap[thumb.DocNode] = thumb;
				}

				OnNodeAdded(new NodeAddedEventArgs(thumb, thumbPosition));
				result = true;
			}

			return result;
		}


		/// <summary>
		/// Builds the path from root to node as indices in display order, with scalars first and
		/// then containers offset by the parent's scalar count. With 3 scalars, the second
		/// container child gets 1 + 3 = 4. The root gives an empty list.
		/// </summary>
		private static List<int> GetNodeLevels(PixThumbnailNode node)
		{
			var nodeCoordinates = new List<int>();
			while (node.Parent != null)
			{
				PixThumbnailNodes siblings = node.IsContainer 
					? node.Parent.ContainerChildren 
					: node.Parent.ScalarChildren;

				nodeCoordinates.Insert(0, siblings.IndexOf(node) +
					(node.IsContainer ? node.Parent.ScalarChildren.Count : 0));

				node = node.Parent;
			}

			return nodeCoordinates;
		}


		/// <summary>
		/// Returns the next same-kind sibling of currentNode, or else that of the nearest ancestor
		/// that has one; null when the root is reached without finding one.
		/// </summary>
		private static PixThumbnailNode GetNextNodeRecursive(PixThumbnailNode currentNode)
		{
			var next = currentNode.Parent != null ? GetNextNode(currentNode) : null;
			while (currentNode.Parent != null && next == null)
			{
				currentNode = currentNode.Parent;
				next = currentNode.Parent != null ? GetNextNode(currentNode) : null;
			}

			return currentNode = next;
		}


		/// <summary>
		/// Looks only among siblings of the same kind, so a scalar's next node is never a
		/// container; the last sibling gives null.
		/// </summary>
		private static PixThumbnailNode GetNextNode(PixThumbnailNode node)
		{
			PixThumbnailNodes siblings = node.IsContainer 
				? node.Parent.ContainerChildren 
				: node.Parent.ScalarChildren;

			var thumbPosition = siblings.IndexOf(node);
			if (thumbPosition + 1 < siblings.Count)
				return siblings[thumbPosition + 1];

			return null;
		}


		/// <summary>
		/// A container toggles itself, then all its scalar children, then recurses into its
		/// containers. A scalar toggles itself and its following scalar siblings, then recurses
		/// into the parent's containers. Returning true as soon as endNode is toggled stops every
		/// enclosing loop.
		/// </summary>
		private static bool SelectRangeInternal(PixThumbnailNode currentNode, PixThumbnailNode endNode)
		{
			currentNode.Selected = !currentNode.Selected;
			if (currentNode == endNode)
				return true;

			if (currentNode.IsContainer)
			{
				foreach (var child in currentNode.ScalarChildren)
				{
					child.Selected = !child.Selected;
					if (child == endNode)
						return true;
				}

				foreach (var thumb in currentNode.ContainerChildren)
				{
					if (SelectRangeInternal(thumb, endNode))
						return true;
				}
			}
			else
			{
				for (var next = GetNextNode(currentNode); next != null; next = GetNextNode(next))
				{
					next.Selected = !next.Selected;
					if (next == endNode)
						return true;
				}

				foreach (var thumb in currentNode.Parent.ContainerChildren)
				{
					if (SelectRangeInternal(thumb, endNode))
						return true;
				}
			}


			return false;
		}




		#endregion
	}
	#endregion
}
