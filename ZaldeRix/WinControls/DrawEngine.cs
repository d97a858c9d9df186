using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using ZaldeRix;
using Resources = ZaldeRix.WinControls.Properties.Resources;
using ZaldeRix.PixCore;
using ZaldeRix.PixDoc;

namespace ZaldeRix.WinControls
{
	#region DrawEngine class

	internal class DrawEngine : DisposableObject
		, ITreeModelSubscriber
		, INodeVisualSettingsSubscriber
		, IScrollManagerSubscriber
	{
		#region Fields

		// ThumbnailView associated with the engine.
		private readonly ThumbnailView					m_OwnerView;
		private readonly TreeEngine						m_TreeModel;
		private readonly ScrollManager					m_ScrollManager;
		private readonly ThumbnailsGenerator			m_ThumbnailsGenerator;
		private readonly ThumbnailsCache				m_ThumbnailsCache;
		private readonly ContainerVisualSettings		m_ContainerSettings;
		private readonly ThumbnailVisualSettings		m_ThumbnailSettings;
		private readonly LevelsEngine					m_LevelsEngine;
		
		private const int DefaultThumbnailsInRow = 3;
		private int m_MinimalThumbnailsInRow = DefaultThumbnailsInRow;	// minimal number of thumbnails in a row (default = 3)
		private readonly List<LevelInfo>				m_DrawLevels = new List<LevelInfo>();
		private readonly StringFormat					m_ThumbnailCaptionFormat;	// How to draw the title.
		private readonly StringFormat					m_ContainerCaptionFormat;	// How to draw the title.

		private Pen										m_DragInsertCursorPen;
		private Pen										m_CurrentNodePen;			// Pen to draw the currentNode border.
		private Color									m_SelectedColor;			// Blue for image selection.
		private Brush									m_SelectedBrush;			// Blue for image selection.

		/// <summary>Indicates the need to redraw.</summary>
		private bool									m_RefreshNeeded;
		/// <summary>The object to lock in refresh operations.</summary>
		private object									m_RefreshLock = new object();
		/// <summary>Indicates the start of adding thumbnails in the model.</summary>
		private bool									m_UpdateInProgress;
		private	bool									m_UpdateRequired;

		#endregion

		public DrawEngine(ControlBuilder builder)
		{
			// Attach to the other classes
			m_OwnerView				= builder.Control;
			m_TreeModel				= builder.TreeEngine;
			m_ThumbnailsCache		= builder.ThumbnailsCache;
			m_ThumbnailsGenerator	= builder.ThumbnailsGenerator;
			m_ContainerSettings		= builder.ContainerSettings;
			m_ThumbnailSettings		= builder.ThumbnailSettings;
			m_ScrollManager			= builder.ScrollManager;
			m_LevelsEngine			= new LevelsEngine(m_OwnerView, CalcThumbsInRow);

			// Text formater, Set text the center of image (both horizontally and vertically)
			// Long captions are trimmed with an ellipsis beyond the whole thumbnail width.
			m_ContainerCaptionFormat = new StringFormat(StringFormatFlags.NoWrap);
			setupCaptionFormat(m_ContainerCaptionFormat, StringAlignment.Near, StringAlignment.Center);

			m_ThumbnailCaptionFormat = new StringFormat(StringFormatFlags.NoWrap);
			setupCaptionFormat(m_ThumbnailCaptionFormat, StringAlignment.Center, StringAlignment.Near);

			// Create drawing objects.
			m_DragInsertCursorPen	= new Pen(Color.Black);
			m_CurrentNodePen		= new Pen(Color.RoyalBlue, 2);
			m_CurrentNodePen.DashStyle = DashStyle.Dot;
			
			m_SelectedColor			= SystemColors.Highlight;
			
			updateThumbnailsCacheCapacity();
		}

		protected override void Dispose(bool disposing) 
		{
			try
			{
				if(disposing)
				{
					if(m_DragInsertCursorPen != null)
					{
						m_DragInsertCursorPen.Dispose();
					}
					if(m_CurrentNodePen != null)
					{
						m_CurrentNodePen.Dispose();
					}
					if(m_SelectedBrush != null)
					{
						m_SelectedBrush.Dispose();
					}
				}
				m_DragInsertCursorPen = null;
				m_CurrentNodePen = null;
				m_SelectedBrush = null;
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		private static void setupCaptionFormat(StringFormat format, StringAlignment vertAlign, StringAlignment horAlign) 
		{
			format.Alignment = vertAlign;
			format.LineAlignment = horAlign;
			format.Trimming = StringTrimming.EllipsisCharacter;
		}

		private void updateThumbnailsCacheCapacity()
		{
			// Example: an available area of 800x600 with places 150 wide, an indent of 10 and 200
			// high gives 5 per row and 3 per column, so the capacity is 5*3*3+1 = 46.
			int thumbsInRow = m_ScrollManager.AvailableWidth / (m_ThumbnailSettings.ThumbnailPlaceSize.Width + m_ThumbnailSettings.ThumbnailIndent);
			int thumbsInCol = m_ScrollManager.AvailableHeight / (m_ThumbnailSettings.ThumbnailPlaceSize.Height);
			
			// The ThumbnailCache also stores NON-displayed thumbnail images, at least +1
			m_ThumbnailsCache.Capacity = (thumbsInRow * thumbsInCol) * 3 + 1;
		}

		internal ThumbnailsCache ThumbnailsCache
		{
			get { return m_ThumbnailsCache; }
		}

		// The minimal number of thumbnails for row, must be more then 0.
		/// <summary>
		///   Gets or sets the minimal number of thumbnails in a row.
		/// </summary>
		/// <remarks>
		///   <para>The value of this property must be &gt;0, otherwise an exception will be thrown.</para>
		///   <para>The default value is 3</para>
		/// </remarks>
		/// <value>An integer value with the minimal number of thumbnails in a row.</value>
		// LOCKED BY MEMBERS: m_MinimalThumbnailsInRow, TreeModel
		public int MinimalThumbnailsInRow
		{
			get { lock(SyncRoot)
				{
					return m_MinimalThumbnailsInRow;
				}
			}
			set { lock(SyncRoot) 
				{ 
					if(value < 1)
					{
						throw new ArgumentOutOfRangeException(Resources.InvalidMinimalThumbnailsInRowValue);
					}
				
					if(value != m_MinimalThumbnailsInRow)
					{
						m_MinimalThumbnailsInRow = value; 
						ContainerNodeRecalc(m_TreeModel.RootThumbnailNode, RecalcReason.Refresh);
					}
				}
			}
		}

		// Gets or Sets the pen to draw the current thumbnail border.
		public System.Drawing.Pen CurrentNodeBorderPen
		{
			get { lock (this)
				{ return (Pen)m_CurrentNodePen.Clone(); }
			}
			set { lock (this)
				{
					if(value == null)
					{
						throw new ArgumentNullException("value");
					}
					if(value != m_CurrentNodePen)
					{
						SetNewCurrentNodePen(value);
						m_OwnerView.Invalidate();
					}
				}
			}
		}

		// Gets or Sets the color for drawing the selected thumbnails.
		public Color SelectedColor
		{
			get { 
				return m_SelectedColor; 
			}
			set { 
				m_SelectedColor = value;
				if(m_SelectedBrush != null)
				{
					m_SelectedBrush.Dispose();
					m_SelectedBrush = null;
				}
				m_OwnerView.Invalidate();
			}
		}

		// Return the brush for drawing the images selections.
		private Brush SelectedBrush
		{
			get { 
				if(m_SelectedBrush == null)
				{
					m_SelectedBrush = new SolidBrush(SelectedColor);
				}
				return m_SelectedBrush; 
			}
		}

		// Gets the ContainerVisualSettings (Can be not null)
		private ContainerVisualSettings ContainerSettings
		{
			get { return m_ContainerSettings; }
		}

		// Gets the ThumbnailVisualSettings (Can be not null)
		private ThumbnailVisualSettings ThumbnailSettings
		{
			get { return m_ThumbnailSettings; }
		}

		#region Properties.

		// LOCKED by members: TreeModel, m_DrawLevels
		/// <summary>
		///   Gets the first visible
		/// node.
		/// </summary>
		/// <value>A
		/// instance, which represents the first visible thumbnail node.</value>
		public PixThumbnailNode FirstVisibleNode
		{
			get { lock(SyncRoot)
				{
					int level = YToVertLevel(m_OwnerView.ClientRectangle.Top);
					if(level >= 0 && level < DrawLevels.Count)
					{
						LevelInfo levelInfo = DrawLevels[level];
						PixThumbnailNode firstVisibleNode = levelInfo.Row[0];
						return firstVisibleNode;
					}
					return null;
				}
			}
		}
		
		// LOCKED by members: TreeModel, m_DrawLevels
		/// <summary>
		///   Gets the last visible
		/// node.
		/// </summary>
		/// <value>A
		/// instance, which represents the last visible thumbnail node.</value>
		public PixThumbnailNode LastVisibleNode
		{
			get { lock(SyncRoot)
				{
					int level = YToVertLevel(m_OwnerView.ClientRectangle.Bottom);
					if(level >= 0 && level < DrawLevels.Count)
					{
						LevelInfo levelInfo = DrawLevels[level];
						PixThumbnailNode lastVisibleNode = levelInfo.Row[levelInfo.Count - 1];
						return lastVisibleNode;
					}
					else // Level is too enough.
					{
						if (DrawLevels.Count > 0) 
						{
							LevelInfo levelInfo = DrawLevels[DrawLevels.Count - 1];
							PixThumbnailNode lastVisibleNode = levelInfo.Row[levelInfo.Count - 1];
							return lastVisibleNode;
						}
					}
					return null;
				}
			}
		}

		#endregion
		#region Interface methods

		/// <summary>Begins an update operation.</summary>
		/// <remarks><para>May be used to start an update operation in the tree model.
		/// Prohibits drawing and compituing operation.</para></remarks>
		public void BeginUpdate()
		{
			m_UpdateInProgress = true;
			m_ThumbnailsGenerator.Clear();
		}

		/// <summary>Ends an update operation.</summary>
		/// <remarks><para>May be used to end an update operation in the tree model.
		/// Enables both drawing and compituing operation. Begins redrawing and
		/// recalculating.</para></remarks>
		public void EndUpdate()
		{
			m_UpdateInProgress = false;
			if(m_UpdateRequired)
				// Important to draw the whole structure from the visible levels.
				ContainerNodeRecalc(m_TreeModel.RootThumbnailNode, RecalcReason.Refresh);
			else m_OwnerView.Invalidate();
			m_UpdateRequired = false;
		}

		// LOCKED by members: TreeModel, m_DrawLevels
		/// <summary>
		///   Gets the neighbors of the <see cref="PixThumbnailNode" />
		///   object.
		/// </summary>
		/// <remarks>
		///   If neighbor node is absent, the corresponding neighbor property is set to null.
		/// </remarks>
		/// <param name="thumbnailNode">
		///   An instance of the
		///   <see cref="PixThumbnailNode" /> object.
		/// </param>
		/// <returns>
		///   An instance of the <see cref="ThumbnailNeighbors" />
		///   class filled with neighbors of the thumbnail node.
		/// </returns>
		public ThumbnailNeighbors GetThumbnailNeighbors(PixThumbnailNode thumbnailNode)
		{
			ThumbnailNeighbors neighbors = new ThumbnailNeighbors(null, null, null, null);

			if(thumbnailNode != null)
			{
				lock(SyncRoot)
				{
					// Important: below must be this order.
					thumbnailNode.CheckRemoved();
					RefreshFinish();

					int levelIndex = GetLevelIndex(thumbnailNode.DrawLevel.Value);

					// If the node is not visible - return empty neighbors.
					if(levelIndex < 0 || levelIndex >= DrawLevels.Count)
					{
						return neighbors;
					}

					LevelInfo currentLevel = DrawLevels[levelIndex];
					int nodeIndex = 0;

					for(; nodeIndex < currentLevel.Count; ++nodeIndex)
					{
						if(object.ReferenceEquals(currentLevel.Row[nodeIndex], thumbnailNode))
						{
							break;
						}
					}

					PixThumbnailNode left = nodeIndex == 0 ? null : currentLevel.Row[nodeIndex - 1];
					PixThumbnailNode right = nodeIndex + 1 == currentLevel.Count ? null : currentLevel.Row[nodeIndex + 1];

					PixThumbnailNode up;
					PixThumbnailNode down;

					if(levelIndex == 0)
					{
						up = null;
					}
					else
					{
						LevelInfo levelInfo = DrawLevels[levelIndex - 1];

						if(levelInfo.Count == 1)
						{
							up = levelInfo.Row[0];
						}
						else
						{
							// Up and down moves keep the same column index, clamped to the
							// neighbour row's last node. A one-node row (a container header)
							// always gives that node.
							up = nodeIndex >= levelInfo.Count ? levelInfo.Row[levelInfo.Count - 1] : levelInfo.Row[nodeIndex];
						}
					}

					if(levelIndex == DrawLevels.Count - 1)
					{
						down = null;
					}
					else
					{
						LevelInfo levelInfo = DrawLevels[levelIndex + 1];

						if(levelInfo.Count == 1)
						{
							down = levelInfo.Row[0];
						}
						else
						{
							down = nodeIndex >= levelInfo.Count ? levelInfo.Row[levelInfo.Count - 1] : levelInfo.Row[nodeIndex];
						}
					}

					neighbors = new ThumbnailNeighbors(left, right, up, down);
				}
			}

			return neighbors;
		}

		// LOCKED by members: TreeModel.
		/// <summary>Expands parent containers for the specified node.</summary>
		/// <param name="node">Child node whose parents must be expanded.</param>
		private static void ExpandAllParents(PixThumbnailNode node)
		{
			for(PixThumbnailNode parent = node.Parent; parent != null; parent = parent.Parent)
			{
				if(!parent.Expanded)
				{
					parent.Expanded = true;
				}
			}
		}

		// LOCKED by members: TreeModel, m_DrawLevels
		/// <summary>Scrolls the view if necessary.</summary>
		/// <param name="node">A
		/// object to scroll.</param>
		/// <param name="vAlign">A vertical alignment for the <paramref name="node" />
		/// to.</param>
		public void ScrollTo(PixThumbnailNode node, ScrollVerticalAlign? vAlign)
		{
			if(node != null)
			{
				// The sequence is very important.
				node.CheckRemoved();
				if(node.Visible == false)
				{
					return;
				}
					
				ExpandAllParents(node);
				RefreshFinish();
				SetVerticalScrollPosition(node, vAlign);
				SetHorisontalScrollPosition(node);
			}
		}

		/// <summary>Scrolls the client area to the direction specified.</summary>
		/// <param name="scrollType">Specifies the direction of scrolling.</param>
		/// <param name="multiplier">Number of small increments.</param>
		public void ScrollTo(ScrollType scrollType, int multiplier)
		{
			ScrollOrientation so;
			if(m_ScrollManager.VerticalVisible)
			{
				so = ScrollOrientation.VerticalScroll;
			}
			else if(m_ScrollManager.HorizontalVisible)
			{
				so = ScrollOrientation.HorizontalScroll;
			}
			else
			{
				return;
			}
			
			m_ScrollManager.ScrollTo(so, scrollType, multiplier);
		}

		/// <summary>Scrolls the client area in the specified orientation.</summary>
		/// <param name="scrollOrientation">The scroll bar to use.</param>
		/// <param name="scrollType">Specifies the direction of scrolling.</param>
		/// <param name="multiplier">Number of small increments.</param>
		public void ScrollTo(ScrollOrientation scrollOrientation, ScrollType scrollType, int multiplier)
		{
			m_ScrollManager.ScrollTo(scrollOrientation, scrollType, multiplier);
		}

		/// <summary>Scrolls the view when the mouse is near its border.</summary>
		/// <param name="mouseLocation">The mouse location.</param>
		/// <returns><see langword="true" /> if the view was scrolled.</returns>
		public bool ScrollIfNeeded(Point mouseLocation)
		{
			return m_ScrollManager.ScrollIfNeeded(mouseLocation);
		}

		// LOCKED by members: TreeModel, m_DrawLevels
		/// <summary>
		///   Moves the selected
		/// node
		/// up or down.
		/// </summary>
		/// <param name="node">
		///   An instance of the
		///   <see cref="PixThumbnailNode" />
		///   object.
		/// </param>
		/// <param name="type">
		///   A value of the
		///   <see cref="ScrollType.LargeIncrement" />
		///   or
		///   <see cref="ScrollType.LargeDecrement" />
		///   object.
		/// </param>
		/// <returns>A new
		/// object for selection.</returns>
		public PixThumbnailNode MoveNodeTo(PixThumbnailNode node, ScrollType type)
		{
			if(node == null)
			{
				throw new ArgumentNullException("node");
			}

			PixThumbnailNode newNode = null;
			LevelInfo oldLevel;

			RefreshFinish();

			oldLevel = (LevelInfo)node.DrawLevel.Value;

			// Calculating new position Y for the old node.
			int scrollHeight = 0;
			if(ScrollType.LargeIncrement == type) // Go down.
			{
				scrollHeight = m_ScrollManager.AvailableHeight;
			}
			else if(ScrollType.LargeDecrement == type)
			{
				scrollHeight = -1 * m_ScrollManager.AvailableHeight;
			}

			// For paging down, the row's top edge (bottom minus height) is the reference point;
			// for paging up, its bottom edge is. This keeps the target row inside the new page
			// either way. Example: a row with CompositeHeight 300 and Height 100, paged down by
			// 500, gives 200 + 500 = 700.
			int oldLevelYPos = oldLevel.CompositeHeight - ((scrollHeight > 0) ? oldLevel.Height : 0);
			int newNodeYPosition = oldLevelYPos + scrollHeight;
			LevelInfo firstLevel = DrawLevels.Count > 0 ? DrawLevels[0] : null;
			LevelInfo lastLevel = DrawLevels.Count > 0 ? DrawLevels[DrawLevels.Count - 1] : null;

			LevelInfo newLevel;
			if(newNodeYPosition < 0)
			{
				newLevel = firstLevel;
			}
			else if(lastLevel != null && newNodeYPosition > lastLevel.CompositeHeight)
			{
				newLevel = lastLevel;
			}
			else
			{
				newLevel = DrawLevels.Find(delegate(LevelInfo level)
				{
					return level.CompositeHeight >= newNodeYPosition 
						&& level.CompositeHeight - level.Height <= newNodeYPosition;
				} );
			}

			if(newLevel != null)
			{
				// Calculating new thumbnail location for the new thumbnail.
				int nodeLocation = oldLevel.Row.IndexOf(node);

				// Keeps the column when the target row is long enough. Otherwise the row's last
				// node is used, so a short final row still gives a result.
				if(newLevel.Count > nodeLocation)
				{
					newNode = newLevel.Row[nodeLocation];
				}
				else
				{
					newNode = newLevel.Row[newLevel.Count - 1];
				}
			}

			return newNode;
		}

		// LOCKED by members: TreeModel, m_DrawLevels
		/// <summary>
		///   Gets a
		///   <see cref="PixThumbnailNode" />
		///   for the specified
		/// screen location.
		/// </summary>
		/// <param name="p">The screen
		/// coordinates.</param>
		/// <returns>A tree node at the <paramref name="p" /> location
		/// or <see langword="null" />, if there is no thumbnail node.</returns>
		public PixThumbnailNode GetNodeAt(Point p)
		{
			if(p.X < 0 || p.Y < 0)
			{
				throw new ArgumentException(Resources.InvalidArgument, "p");
			}

			lock(SyncRoot)
			{
				RefreshFinish();

				// Optimization - immadeate check.
				if(DrawLevels.Count == 0)
				{
					return null;
				}

				int levelIndex = YToVertLevel(p.Y);

				// Check that the index is valid.
				if(levelIndex < DrawLevels.Count  && levelIndex >= 0)
				{
					foreach(PixThumbnailNode node in DrawLevels[levelIndex].Row)
					{
						// Check the possible thumnail node.
						if(node.CurrentRectangle.Contains(p))
						{
							return node;
						}
					}
				}

				// Default value.
				return null;
			}
		}

		/// <summary>Defines whether the location is container image location.</summary>
		public bool IsContainerImageClick(PixThumbnailNode node, Point location)
		{
			Rectangle levelRect;
			LevelInfo level = (LevelInfo)node.DrawLevel.Value;
			Image image = node.Expanded ? m_OwnerView.MinusImage : m_OwnerView.PlusImage;
			
			int dX = level.Indent - m_ScrollManager.Horizontal;
			int dWidth = m_ScrollManager.AvailableWidth - dX - 1;

			levelRect = new Rectangle(
				dX + dWidth - (image.Width + 2),
				level.CompositeHeight - m_ScrollManager.Vertical - (level.Height + image.Height) / 2 , 
				image.Width,
				image.Height);

			return levelRect.Contains(location);
		}

		#endregion
		#region Refresh methods

		// LOCKED by members: m_RefreshLock
		/// <summary>Tells the view that there is need to redraw.</summary>
		private void RefreshStart()
		{
			lock(m_RefreshLock)
			{
				// Only the first request invalidates. Later requests are merged until
				// RefreshFinish clears the flag.
				if(!m_RefreshNeeded)
				{
					m_OwnerView.Invalidate();
					m_RefreshNeeded = true;
				}
			}
		}

		// LOCKED by members: m_RefreshLock
		/// <summary>Completes refreshing operation.</summary>
		private void RefreshFinish()
		{
			lock(m_RefreshLock)
			{
				// The flag is cleared before the rebuild, so the work is done once for every
				// request collected since RefreshStart.
				if(m_RefreshNeeded)
				{
					m_RefreshNeeded = false;
					RefreshDrawLevels();
					AdjustScrollBars();
				}
			}
		}

		// LOCKED by members: m_LevelsEngine
		/// <summary>Process events for the node and its subnodes.</summary>
		/// <remarks>
		///   <para>
		///     Adds subnodes change actions to the list of the actions that will be
		///   done buring the next Layout.
		///   </para>
		/// </remarks>
		/// <param name="reason">
		///   One or more actions that must be performed on the thumbnail
		///   nodes.
		/// </param>
		/// <param name="node">An instance of the
		///   <see cref="PixThumbnailNode" />.
		/// </param>
		private void ContainerNodeRecalc(PixThumbnailNode node, RecalcReason reason)
		{
			// During BeginUpdate/EndUpdate, recalculation is deferred. EndUpdate then does one
			// full refresh if anything asked for one.
			if(m_UpdateInProgress)
			{
				m_UpdateRequired = true;
				return;
			}

			if(m_LevelsEngine.ProcessContainerNode(node, reason))
			{
				RefreshStart();
			}
		}

		// LOCKED by members: m_RefreshLock
		/// <summary>Process the single event for a thumbnail node.</summary>
		/// <remarks><para>Used by scalar children operations - AddChild and DeleteChild.</para></remarks>
		/// <param name="node">An instance of the
		///   <see cref="PixThumbnailNode" />.
		/// </param>
		/// <param name="reason">One of the actions that must be performed on the thumbnail
		///   nodes.</param>
		/// <param name="nodeIndex">
		///   Index of the thumbnail node on its level
		///   (not used for deleted nodes).
		/// </param>
		private void ThumbnailNodeRecalc(PixThumbnailNode node, RecalcReason reason, int nodeIndex)
		{
			if(m_UpdateInProgress)
			{
				m_UpdateRequired = true;
				return;
			}

			if(node != null)
			{
				switch(reason)
				{
					case RecalcReason.AddNode:
					{
						// An added node rebuilds only the levels from its row onward, right away,
						// instead of waiting for the next paint.
						bool notFound = !m_LevelsEngine.ProcessThumbnailNode(node, reason, nodeIndex);
						if(notFound) return;

						int firstSuitableLevel = RefreshDrawLevels(node.DrawLevel);
						CheckChangedLevel(node, firstSuitableLevel, nodeIndex);
						break;
					}
					case RecalcReason.DeleteNode:
					{
						if(m_LevelsEngine.ProcessThumbnailNode(node, reason, nodeIndex))
						{
							RefreshStart();
						}
						break;
					}
				}
			}
		}

		// LOCKED by members: m_RefreshLock
		private void CheckChangedLevel(PixThumbnailNode node, int changedLevelIndex, int nodeIndex)
		{
			int currentVertical = m_ScrollManager.Vertical;
			LevelInfo levelInfo = DrawLevels[changedLevelIndex];

			// The changed level counts as visible when its bottom edge is within the client height
			// at the current scroll position.
			bool changedLevelIsVisible = levelInfo.CompositeHeight - currentVertical <= m_OwnerView.ClientRectangle.Height;
			if(m_OwnerView.CheckThumbnailViewFlags(ThumbnailViewFlags.EnableAutoScrollDuringAdding) && !changedLevelIsVisible)
			{
				AdjustScrollBars();
				// always scroll to the Top-Left from the node:
				ScrollTo(node, ScrollVerticalAlign.Center);
				return;
			}

			if(changedLevelIndex <= GetLastVisibleDrawLevel())
			{
				int index = levelInfo.Row.IndexOf(node);
				Rectangle nodeRect = GetNodeRect(changedLevelIndex, node, index);
				Rectangle rcInvalidate;
				// When the last level changes, only the area from the node to the right edge of
				// that row is repainted. Otherwise everything below the node's top is repainted,
				// because the rows underneath may have moved.
				if(changedLevelIndex == DrawLevels.Count - 1)
				{
					rcInvalidate = new Rectangle(nodeRect.Left, nodeRect.Top, m_OwnerView.Width - nodeRect.Left, levelInfo.Height);
				}
				else
				{
					rcInvalidate = new Rectangle(
						0,
						nodeRect.Top,
						m_OwnerView.Width,
						m_OwnerView.Height - nodeRect.Top);
				}

				AdjustScrollBars();
				m_OwnerView.Invalidate(rcInvalidate);
			}
			else
			{
				AdjustScrollBars();
			}

		}

		// LOCKED by members: m_RefreshLock
		/// <summary>Gets the index of the specified level in the level collection.</summary>
		/// <param name="levelInfo">
		///   An instance of the
		///   <see cref="LevelInfo" />
		///   class.
		/// </param>
		/// <returns>An index of the specified level in the collection, or -1 if not found.</returns>
		private int GetLevelIndex(LevelInfo levelInfo)
		{
			return DrawLevels.IndexOf(levelInfo);
		}

		// LOCKED by members: m_RefreshLock
		/// <summary>
		///   Sets all necessary properties, which are connected with the
		///   scrollbars.
		/// </summary>
		/// <remarks>
		///   <para>
		///   Note: Refreshing operation SHOULD be canceled before calling of this method.
		/// </para>
		///   <para>This method
		///   updates the scroll manager, which owns a ScrollBars object.</para>
		/// </remarks>
		private void AdjustScrollBars()
		{
			// The scroll bars have to change on the GUI thread, and the level list is read under
			// SyncRoot.
			ThumbnailView.InvokeInGuiThread(m_OwnerView, delegate() 
			{
				lock(SyncRoot)
				{
					adjustVerticalScroll();
					adjustHorizontalScroll();
				}
			});
		}

		// LOCKED by members: m_RefreshLock
		private void adjustVerticalScroll()
		{
			int firstVisibleLevel = GetFirstVisibleDrawLevel();

			// Scroll to the first Level, if its not entire in the View.
			while(m_ScrollManager.Vertical > 0 && firstVisibleLevel == -1)
			{
				m_ScrollManager.ScrollTo(ScrollOrientation.VerticalScroll, ScrollType.SmallDecrement, 1);
				firstVisibleLevel = GetFirstVisibleDrawLevel();
			}

			// Updating the content height; the scroll values are corrected by the scroll manager.
			int newContentHeight = DrawLevels.Count != 0 ? DrawLevels[DrawLevels.Count - 1].CompositeHeight : 0;
			m_ScrollManager.ContentHeight = newContentHeight;
		}

		// Calculates space in the Top and Bottom of the ThumbnailView, which appears
		// when the user is dragging a thumbnail.
		private int GetEmptySpaceHeight()
		{
			if(m_OwnerView.CheckThumbnailViewFlags(ThumbnailViewFlags.EnableAutoScrollDuringAdding))
			{
				int availableHeight = m_ScrollManager.AvailableHeight;
				// Takes the last draw level, so it expects at least one level to exist.
				int levelHeight = DrawLevels[DrawLevels.Count - 1].Height;

				// No empty space (the view is full).
				if(availableHeight - levelHeight <= 0)
				{
					return 0;
				}
				
				// Half of the free height goes on each side. Example: 600 available and a 200-high
				// level give 200.
				return (availableHeight - levelHeight)/2;
			}
			return 0;
		}


		// LOCKED by members: m_RefreshLock
		private void adjustHorizontalScroll()
		{
			int desiredHorizontalScrollSize = 0;
			foreach(LevelInfo level in DrawLevels)
			{
				int width = level.Indent + level.Width;
				if(width > desiredHorizontalScrollSize)
				{
					desiredHorizontalScrollSize = width;
				}
			}

			m_ScrollManager.ContentWidth = desiredHorizontalScrollSize;
		}

		// LOCKED by members: TreeModel, m_DrawLevels
		/// <summary>Method to call on every OnUpdate event. Refresh draw levels.</summary>
		private void RefreshDrawLevels()
		{
			RefreshDrawLevels(null);
		}

		// LOCKED by members: m_RefreshLock
		// index of the level to start from
		/// <summary>Refresh draw levels after the level specified (if levelNode == null - resfresh whole view).</summary>
		/// <param name="levelNode">
		///   An instance of the <see cref="LinkedListNode{T}" />
		/// class.
		/// </param>
		/// <returns>The index of the level to scroll to.</returns>
		private int RefreshDrawLevels(LinkedListNode<LevelInfo> levelNode)
		{
			lock(SyncRoot)
			{
				LevelInfo focusedLevel = levelNode != null? levelNode.Value : null;

				int indexOfFocusedLevel = 0;
				int compositeHeight = 0;
				lock(m_LevelsEngine)
				{
					// Partial rebuild: the draw list is kept up to the level just before the
					// changed one, and cumulative heights continue from there. If that level is
					// not in the list, everything is rebuilt from the head of the linked list.
					if(levelNode != null && levelNode.Previous != null)
					{
						int newIndexOfFocusedLevel = GetIndexOfDrawLevel((LevelInfo)levelNode.Previous.Value);
						if(newIndexOfFocusedLevel != -1)
						{
							indexOfFocusedLevel = newIndexOfFocusedLevel;
							// Counts the draw levels after the anchor level, which are all dropped
							// and re-added from the linked list.
							int containingLevels = m_DrawLevels.Count - 1 - newIndexOfFocusedLevel;
							if(containingLevels > 0)
							{
								m_DrawLevels.RemoveRange(newIndexOfFocusedLevel + 1, containingLevels);
							}
							if(m_DrawLevels.Count != 0)
							{
								compositeHeight = m_DrawLevels[m_DrawLevels.Count - 1].CompositeHeight;
							}
						}
						else 
						{
							// Re-update all levels, because it is impossible to find the correct starting level.
							levelNode = levelNode.List.First;
							m_DrawLevels.Clear();
						}

						while(levelNode != null)
						{
							LevelInfo levelInfo = levelNode.Value;
							ThumbnailTreeLevel treeLevel = m_TreeModel.GetTreeLevel(levelInfo.LevelFromRoot);
							if(treeLevel.Visible)
							{
								compositeHeight = AddDrawLevel(compositeHeight, levelInfo);

								if(levelInfo == focusedLevel)
								{
									indexOfFocusedLevel = m_DrawLevels.Count - 1;
								}
							}
							levelNode = levelNode.Next;
						}
					}
					else // Update whole view
					{
						m_DrawLevels.Clear();

						// Re-update all levels.
						foreach(LevelInfo levelInfo in m_LevelsEngine)
						{
							ThumbnailTreeLevel treeLevel = m_TreeModel.GetTreeLevel(levelInfo.LevelFromRoot);

							if(treeLevel.Visible)
							{
								compositeHeight = AddDrawLevel(compositeHeight, levelInfo);

								if(levelInfo == focusedLevel)
								{
									indexOfFocusedLevel = m_DrawLevels.Count - 1;
								}
							}
						}
					}

					// Index in m_DrawLevels of levelNode's level, or 0 when that level is hidden
					// or was not supplied. CheckChangedLevel uses it to decide what to invalidate.
					return indexOfFocusedLevel;
				}
			}
		}

		// LOCKED by members: m_RefreshLock
		/// <summary>Addes a new level to the level collection.</summary>
		/// <param name="level">An instance of the
		///   <see cref="LevelInfo" />
		///   class.
		/// </param>
		/// <param name="compositeHeight">The sum of all level heights.</param>
		/// <returns>Sum of all level heights including the new one.</returns>
		private int AddDrawLevel(int compositeHeight, LevelInfo level)
		{
			// Updating the height for the level.
			level.Height = level.IsContainer ? 
					ContainerSettings.ContainerPlaceSize + 1: // Increment just for good viewing.
					ThumbnailSettings.ThumbnailPlaceSize.Height;

			compositeHeight += level.Height;
			// CompositeHeight is the bottom edge of the level in content coordinates, and the top
			// is CompositeHeight - Height. Example: heights 31, 120 and 120 give composite heights
			// 31, 151 and 271.
			level.CompositeHeight = compositeHeight;
			m_DrawLevels.Add(level);

			return compositeHeight;
		}

		private int GetIndexOfDrawLevel(LevelInfo info)
		{
			for(int index = m_DrawLevels.Count - 1; index >= 0; --index)
			{
				if(object.ReferenceEquals(m_DrawLevels[index], info))
				{
					return index;
				}
			}
			
			return -1;
		}

		// LOCKED by members: m_RefreshLock
		private List<LevelInfo> DrawLevels
		{
			get { lock(SyncRoot)
				{
					return m_DrawLevels;
				}
			}
		}

		#endregion
		#region Drawing methods
		/// <summary>
		///   Draws only one thumbnail without neorbours represented by
		///   the provided <paramref name="node" />.
		/// </summary>
		/// <remarks>
		///   It is necessary to call <c>Invalidate method</c> of ThumbnailView
		///   after invocation of this method.
		/// </remarks>
		/// <param name="node">
		///   An instance of the
		///   <see cref="PixThumbnailNode" />
		///   object.
		/// </param>
		public void InvalidateOneNode(PixThumbnailNode node)
		{
			PixNode usedDocument = m_OwnerView.Document;
			ThumbnailView.BeginInvokeInGuiThread(m_OwnerView, delegate() 
			{
				lock(SyncRoot)
				{
					// The invalidate is queued. If the document was replaced before it runs, it is
					// skipped.
					if(usedDocument == m_OwnerView.Document)
					{
						try
						{
							RefreshFinish();

							// Optimize
							if(node != null && node.DrawLevel != null && node.CurrentRectangle != Rectangle.Empty)
							{
								int firstVisibleLevel = YToVertLevel(m_OwnerView.ClientRectangle.Top);
								int lastVisibleLevel = YToVertLevel(m_OwnerView.ClientRectangle.Bottom);
								if(lastVisibleLevel == -1)
								{
									lastVisibleLevel = DrawLevels.Count - 1;
								}

								int drawLevel = GetLevelIndex(node.DrawLevel.Value);

								// We can not use DrawLevels.Count here - because client rect can start from -6 (for example) just in a middle of the level.
								if(drawLevel >= firstVisibleLevel
									&& drawLevel <= lastVisibleLevel)
								{
									m_OwnerView.Invalidate(node.CurrentRectangle);
								}
							}
						}
						catch( Exception ex )
						{
							ThumbnailViewTracer.Trace.Error("Error during InvalidateOneNode method execution: {0}", ex.Message);
						}
					}
				}
			});
		}

		/// <summary>Recalculate the whole model structure and refresh the thumbnail view.</summary>
		public void UpdateAll()
		{
			updateThumbnailsCacheCapacity();
			ContainerNodeRecalc(m_TreeModel.RootThumbnailNode, RecalcReason.Refresh);
		}

		/// <summary>Refreshes the control.</summary>
		/// <param name="g">The graphics object.</param>
		/// <param name="rcUpdate">A rectangle to redraw.</param>
		public void OnPaint(Graphics g, Rectangle rcUpdate)
		{
			if(m_UpdateInProgress) return;

			if(ThumbnailViewTracer.Trace.Enabled()) 
			{
				ThumbnailViewTracer.Trace.Info("BeginUpdate rcUpdate :" + rcUpdate.ToString());
			}

			RefreshFinish();

			if(DrawLevels.Count == 0)
			{
				return;
			}

			// Calculate all the properties to be sure that all levels are drawn in correct order.
			int startLevel = YToVertLevel(rcUpdate.Top);
			if(-1 == startLevel)
			{
				startLevel = GetFirstVisibleDrawLevel();
			}
			int endLevel = YToVertLevel(rcUpdate.Bottom);
			if(-1 == endLevel)
			{
				endLevel = DrawLevels.Count - 1;
			}

			// Shift of the right page of a pair.
			int nPairShift = ThumbnailSettings.ThumbnailIndent + ThumbnailSettings.ThumbnailMargins.Left;
			// Stores previous node during drawing operations.
			PixThumbnailNode previousNode = null;

			if(ThumbnailViewTracer.Trace.Enabled()) 
			{
				ThumbnailViewTracer.Trace.Info(String.Format("BeginUpdate StartLevel={0} EndLevel={1}", startLevel, endLevel));
			}

			// Here is important not to refresh the model, because there are some problems with selection, when the view is EnabledRefresh.
			// All level are drawn from top to bottom.
			for(int currentLevel = startLevel; currentLevel <= endLevel && currentLevel < DrawLevels.Count; currentLevel++) 
			{
				LevelInfo level = (LevelInfo)DrawLevels[currentLevel];

				int nCurrentIndent = CalcRowShift(level);

				// Not separated by ThumbnailIndent - see translation just before thumbnail drawing.
				int PosX = 0;

				//
				// Each node of a level.
				//
				foreach(PixThumbnailNode node in level.Row)
				{	
					Rectangle nodeRect = GetNodeRect(currentLevel, node, PosX);
					// The first node of a row is never shifted. Later nodes move right by the
					// paired-view indent when the row starts with a right-hand page, so each
					// left/right pair lines up across rows.
					nodeRect.X = nodeRect.X + (PosX == 0 ? 0 : nCurrentIndent);
					if(node.IsContainer) // container
					{	
						DrawContainerNode(g, node, nodeRect);
					}
					else	// thumbnail node
					{
						//	Important: Must synchronize thumbnails on container and display area.
						//	Second thumbnail in pair must be always located immediately after first (except some corner cases)...
						if(m_OwnerView.PairedView)
						{
							PixImageNode imageNode = node.DocNode as PixImageNode;
							if(imageNode != null)
							{
								PixImage image = imageNode.Image;
								// A right-hand page that follows a left-hand page is pulled back
								// by the same shift, so the two pages of a pair sit next to each
								// other. previousNode stays set only while the last page seen was
								// a left page.
								if(previousNode != null && image != null)
								{
									if(image.Features.PageSide == PixPageSide.Right)
									{
										nodeRect.X = nodeRect.X - (PosX == 0 ? 0 : nPairShift);
									}
								}
								if(image != null)
								{
									previousNode = image.Features.PageSide == PixPageSide.Left ? node : null;
								}
							}
						}

						if(nodeRect.IntersectsWith(rcUpdate))
						{
							OnThumbnailDrawing(new NodeDrawEventArgs(g,  nodeRect, node));
						}
						else
						{
							// It is necessary to specify the location of the node to predict "node is in the visible area" condition.
							node.CurrentRectangle = nodeRect;
						}

						// PosX counts thumbnails only. Containers are alone on their row, so they
						// never advance it.
						PosX++;
					}
				}
			}

			// The focus border and the drop marker are drawn after every row, so they appear on
			// top of the thumbnails.
			DrawFlickCurrentNode(g, m_TreeModel.CurrentNode, startLevel, endLevel);

			DrawInsetionMark(g);
		}

		private int CalcRowShift(LevelInfo liCurrent)
		{
			int nCurrentIndent = 0;
			// Shift thumbnails necessary.
			if(m_OwnerView.PairedView)
			{
				if(liCurrent.Count > 0)
				{
					PixImageNode imageNode = liCurrent.Row[0].DocNode as PixImageNode;
					if(imageNode != null)
					{
						PixImage image = imageNode.Image;
						if(image != null)
						{
							if(image.Features.PageSide == PixPageSide.Right)
							{
								nCurrentIndent = ThumbnailSettings.ThumbnailIndent + ThumbnailSettings.ThumbnailMargins.Left;
							}
						}
					}
				}
			}
			return nCurrentIndent;
		}

		// node position in its draw level.
		// Used when LevelInfo object is not created yet for the node.
		// LOCKED by members: m_ScrollManager
		/// <summary>Gets the location of the thumbnail or container node.</summary>
		/// <remarks>Takes the current scroll position into consideration.</remarks>
		/// <param name="levelIndex">The index of the level in the level collection.</param>
		/// <param name="node">An instance of the
		///   <see cref="PixThumbnailNode" />.
		/// </param>
		/// <param name="index">The index of the node in the node collection.</param>
		/// <returns>The node rectangle.</returns>
		private Rectangle GetNodeRect(int levelIndex, PixThumbnailNode node, int index)
		{
			LevelInfo level = DrawLevels[levelIndex];
			LevelInfo prev = levelIndex > 0 ? DrawLevels[levelIndex - 1] : null;

			int vs = m_ScrollManager.Vertical;
			int hs = m_ScrollManager.Horizontal;
			int y, x, width, height;

			if(prev == null)
			{
				y = -vs;
			}
			else
			{
				y = prev.CompositeHeight - vs;
			}

			if(node.IsContainer)
			{
				x = level.Indent - hs;

				// The container header stretches from its indent to the right edge of the visible
				// area.
				width = m_ScrollManager.AvailableWidth - x - 1;
				height = ContainerSettings.ContainerPlaceSize;
			}
			else	// thumbnail
			{
				// Example: index 2, places 150 wide, an indent of 10 and a level indent of 20,
				// with no horizontal scroll, give x = 20 + 2*160 = 340.
				x = level.Indent + index * (ThumbnailSettings.ThumbnailPlaceSize.Width + ThumbnailSettings.ThumbnailIndent) - hs;

				width = ThumbnailSettings.ThumbnailPlaceSize.Width;
				height = ThumbnailSettings.ThumbnailPlaceSize.Height;
			}

			return new Rectangle(x, y, width, height);
		}

		/// <summary>
		///   Draws the insertion mark for the
		///   <see cref="PixThumbnailNode" />.
		/// </summary>
		/// <param name="g">
		///   An instance of the
		///   <see cref="Graphics" />
		///   object.
		/// </param>
		private void DrawInsetionMark(Graphics g)
		{
			//1. Главный случай: показываем вертикальный маркер перетаскивания
			ThumbnailViewInsertionMark im = m_OwnerView.InsertionMark;
			if(im.Node != null)
			{
				if (im.Node.IsRemoved) 
				{
					// Reset insertion mark 
					im.Node = null;
					return;
				}

				PixThumbnailNode node = im.Node;
				Rectangle rc = node.CurrentRectangle;
				//1.1 Превый случай - цель - контейнер
				if(node.IsContainer)
				{
					g.DrawLine(m_DragInsertCursorPen, 
						rc.X + 1,
						rc.Y + 1,
						rc.X + 1,
						rc.Y + rc.Height - 1);
					return;
				}
				//1.2 Второй случай - цель - Картинка
				int x;
				// The drop marker sits in the middle of the gap between two thumbnails. At the
				// very start of a top-level row it moves inside the first thumbnail instead, so it
				// is not drawn off the left edge.
				int halfIndent	= ThumbnailSettings.ThumbnailIndent / 2;
				if(im.AppearsAfterItem)
				{
					// Прекрепили к правой границе
					x = rc.Right + halfIndent;
				}
				else 
				{
					// документ и node.IsFirst
					bool bRoot		= (m_TreeModel.GetTreeLevel(node).Number == 1);
					bool bFirst		= (GetThumbnailNeighbors(node).Left == null);
					if (bRoot && bFirst)
					{
						// Прикрепили к левой границе.
						x = rc.Left + 1;
					}
					else
					{
						// Просто левее элемента
						x = rc.Left - (ThumbnailSettings.ThumbnailIndent - halfIndent);
					}
				}
				g.DrawLine(m_DragInsertCursorPen,
					x, 
					rc.Y + 1, 
					x, 
					rc.Y + node.CurrentRectangle.Height - 1);
			}
		}

		// LOCKED by members: m_RefreshLock
		/// <summary>Draws a rectangle border around a thumbnail or a container.</summary>
		/// <param name="g">A Graphics object.</param>
		/// <param name="node">An instance of the
		///   <see cref="PixThumbnailNode" />.
		///   The node for drawing border.
		/// </param>
		/// <param name="startLevel">
		///   The first level being drawn.
		/// </param>
		/// <param name="endLevel">
		///   The last level being drawn.
		/// </param>
		private void DrawFlickCurrentNode(Graphics g, PixThumbnailNode node, int startLevel, int endLevel)
		{
			if(node == null)
			{
				return;
			}

			if(!node.Visible
				|| !GetNodeLevelVisibility(m_OwnerView, node))
				return ;

			if(node.DrawLevel != null)
			{
				int levelIndex = GetLevelIndex(node.DrawLevel.Value);
				if(levelIndex < startLevel || levelIndex > endLevel)
				{
					return ;
				}

				Rectangle rect = node.CurrentRectangle;
				rect.Inflate(-1, -1);

				// The getter returns a clone, so this pen copy is never disposed.
				g.DrawRectangle(CurrentNodeBorderPen, rect);
				if(ThumbnailViewTracer.Trace.Enabled()) 
				{
					ThumbnailViewTracer.Trace.Info(String.Format("DrawFlickCurrentNode rect :{0}", rect));
			    }
			}
		}

		// LOCKED by members: m_RefreshLock
		/// <summary>Draws a container node.</summary>
		/// <param name="g">The graphics object.</param>
		/// <param name="node">An instance of the
		///   <see cref="PixThumbnailNode" />
		///   for the container node.
		/// </param>
		/// <param name="rect">A rectangle to draw the container node into.</param>
		private void DrawContainerNode(Graphics g, PixThumbnailNode node, Rectangle rect)
		{
			if(node == null)
			{
				return;
			}

			Font captionFont;
			Brush backgroundBrush, captionFontBrush;

			if(node.Selected)
			{
				backgroundBrush = SelectedBrush;
				captionFontBrush = ContainerSettings.SelectedCaptionFontBrush;
				captionFont = ContainerSettings.SelectedCaptionFont;
			}
			else
			{
				backgroundBrush = ContainerSettings.GetContainerBrush(rect);
				captionFontBrush = ContainerSettings.CaptionFontBrush;
				captionFont = ContainerSettings.CaptionFont;
			}
			
			if(rect.Width > 0)
			{
				// Drawing background.
				g.FillRectangle(backgroundBrush, rect);
				// Drawing borders.
				g.DrawRectangle(Pens.Black, rect);
				Rectangle plusSignRect = DrawContainerImage(g, node, rect);

				// The main purpose to set it Here, is to make it possible hit test in the children ArgumentOutOfRange exceptions.
				// Perhaps, it is a bad style...
				node.CurrentRectangle = rect;

				// Drawing node title.
				// Using Rectangle here with m_ContainerCaptionFormat.Trimming FontStyle in order to draw title
				// with ellpsis when not fit the container header.
				Rectangle captionRect = new Rectangle(rect.X, rect.Y, rect.Width - plusSignRect.Width, rect.Height);
				g.DrawString(node.Caption,
					captionFont,
					captionFontBrush, captionRect, m_ContainerCaptionFormat);

				if(ThumbnailViewTracer.Trace.Enabled()) 
				{
					ThumbnailViewTracer.Trace.Info(String.Format("DrawContainerNode rect :{0}", rect));
				}
			}
		}

		// LOCKED by members: m_RefreshLock
		/// <summary>Draws an image for the container node.</summary>
		/// <param name="g">The graphics object.</param>
		/// <param name="node">An instance of the
		///   <see cref="PixThumbnailNode" />.
		/// </param>
		/// <param name="rect">A rectangle to draw the container node image into.</param>
		/// <returns>A rectangle occupied by the container node image.</returns>
		private Rectangle DrawContainerImage(Graphics g, PixThumbnailNode node, Rectangle rect)
		{
			Image image	= node.Expanded ? m_OwnerView.MinusImage : m_OwnerView.PlusImage;
			
			int nWidth	= image.Width;
			int nheight	= image.Height;
			int nX;
			// When the header is too narrow for the image plus a 2-pixel margin on each side, the
			// image stays at the left edge instead of drawing past the border.
			if(rect.Width <= nWidth + 4) // Do not paint behind the border.
				nX = rect.X + 2; // Write within container rect
			else
				nX = rect.X + (rect.Width - nWidth) - 2;

			Rectangle bitmapRect = new Rectangle(
				nX, 
				rect.Y + (rect.Height - nheight) / 2, 
				nWidth,
				nheight);

			g.DrawImage(image, bitmapRect);

			return bitmapRect;
		}

		// LOCKED by members: m_RefreshLock
		/// <summary>Draws a thumbnail node.</summary>
		/// <param name="g">The graphics object.</param>
		/// <param name="node">An instance of the
		///   <see cref="PixThumbnailNode" />.
		/// </param>
		/// <param name="rect">A rectangle to draw the thumbnail node into.</param>
		private void DrawThumbnailNode(Graphics g, PixThumbnailNode node, Rectangle rect)
		{
			if(node == null)
			{
				return;
			}

			// Till there is no possibility for hit testing the node, which is not drawn yet.
			node.CurrentRectangle = rect;

			Size currSize = ThumbnailSettings.ThumbnailSize;

			// Заставка для незагруженных картинок
			if(node.ThumbnailImage == null) 
			{
				m_ThumbnailsGenerator.Add(node);
			}
			else 
			{
				// Reload the thumbnail if its state requires it, or if the thumbnail size was changed.
				if((node.ThumbnailImage.State & PixImageStates.Loaded) == 0) 
				{
					m_ThumbnailsGenerator.Add(node);
				}
				else if(node.ThumbnailSize != currSize ) 
				{
					node.ThumbnailImage = null;
					m_ThumbnailsGenerator.Add(node);
				}
				else 
				{					
					// Small image with border
					Rectangle borderRect = new Rectangle(rect.X + ThumbnailSettings.ThumbnailMargins.Left, 
						rect.Y + ThumbnailSettings.ThumbnailMargins.Top,
						currSize.Width, 
						currSize.Height);

					// Loading image rectangle.
					Rectangle imageRect = borderRect;
					imageRect.Width		= Math.Min(node.ThumbnailImage.Width, currSize.Width);
					imageRect.Height	= Math.Min(node.ThumbnailImage.Height, currSize.Height);
					// A smaller image is centred in the thumbnail box, and a larger one is clipped
					// to the box size.
					imageRect.X += (currSize.Width - imageRect.Width) / 2;
					imageRect.Y += (currSize.Height - imageRect.Height) / 2;
					node.ThumbnailImage.Draw(g, imageRect, imageRect);// Clip area the same as destanation.
					
					// Border in the selected color if selected, light gray else.
					using(Pen selectedPen = new Pen(SelectedColor))
					{
						g.DrawRectangle(node.Selected ? selectedPen : Pens.LightGray, borderRect);
					}
				}
			}

			// Draw the title
			int nBoundTop = (ThumbnailSettings.ThumbnailMargins.Top + currSize.Height + 
				ThumbnailSettings.ThumbnailMargins.Bottom + ThumbnailSettings.CaptionMargins.Top);
			Rectangle borderTextRect = new Rectangle(rect.X, 
				rect.Y + nBoundTop, 
				rect.Width, 
				ThumbnailSettings.ThumbnailPlaceSize.Height - nBoundTop - ThumbnailSettings.CaptionMargins.Bottom);
			
			Font textFont;
			Brush textFontBrush;

			if(node.Selected)
			{
				// Background behind title
				Rectangle imageSelectionRect = new Rectangle(borderTextRect.Left + ThumbnailSettings.CaptionMargins.Left, 
					borderTextRect.Y, 
					borderTextRect.Width - ThumbnailSettings.CaptionMargins.Horizontal + 1, // Need to increase the selection rectangle width by 1 to avoid white space at the end
					borderTextRect.Height);

				g.FillRectangle(SelectedBrush, imageSelectionRect);

				textFont = ThumbnailSettings.SelectedCaptionFont;
				textFontBrush = ThumbnailSettings.SelectedCaptionFontBrush;
			}
			else
			{
				textFont = ThumbnailSettings.CaptionFont;
				textFontBrush = ThumbnailSettings.CaptionFontBrush;
			}

			// Calculating string bounds with margins.
			borderTextRect.X += ThumbnailSettings.CaptionMargins.Left;
			borderTextRect.Width -= ThumbnailSettings.CaptionMargins.Horizontal;
			g.DrawString(node.Caption, 
				textFont,
				textFontBrush, borderTextRect, m_ThumbnailCaptionFormat);
		}

		#endregion
		#region Calculation methods

		// LOCKED by members: m_ScrollManager
		/// <summary>Calculates numbers of thumbnails in row, based on client width.</summary>
		/// <param name="node">An instance of the
		///   <see cref="PixThumbnailNode" />.
		/// </param>
		/// <returns>Calculated in-row thumbnails number.</returns>
		private int CalcThumbsInRow(PixThumbnailNode node)
		{
			int thumbsInRow = (m_ScrollManager.AvailableWidth 
				- LevelsEngine.GetLevelIndent(m_OwnerView, node))
				/(ThumbnailSettings.ThumbnailPlaceSize.Width + ThumbnailSettings.ThumbnailIndent);

			// The row length never drops below MinimalThumbnailsInRow, even when the view is
			// narrower. In that case the content grows wider than the view.
			return thumbsInRow >= MinimalThumbnailsInRow ? thumbsInRow : MinimalThumbnailsInRow;
		}

		private void SetNewCurrentNodePen(Pen value) 
		{
			if(m_CurrentNodePen != null) 
			{
				m_CurrentNodePen.Dispose();
				m_CurrentNodePen = value;
			}
		}

		// LOCKED by members: m_ScrollManager, TreeModel
		private void SetVerticalScrollPosition(PixThumbnailNode node, ScrollVerticalAlign? vAlign)
		{
			if(m_ScrollManager.VerticalVisible)
			{
				LevelInfo levelInfo = (LevelInfo)node.DrawLevel.Value ;
				Rectangle newScrollRect = new Rectangle( 
					0, 
					levelInfo.CompositeHeight - levelInfo.Height, // The Y location is Y position begining of the all document composite height.
					0, 
					levelInfo.Height );

				m_ScrollManager.SetVerticalPosition(newScrollRect, vAlign);
			}
		}

		// LOCKED by members: m_ScrollManager, TreeModel
		/// <summary>
		///   Defines, where the horisontal slider thumb must be placed (if the
		///   horisontal scrollbar is visible).
		/// </summary>
		private void SetHorisontalScrollPosition(PixThumbnailNode node)
		{
			if(m_ScrollManager.HorizontalVisible)
			{
				LevelInfo levelInfo = (LevelInfo)node.DrawLevel.Value;
				int newScrollX;
				if(!node.IsContainer)
				{
					// Scrolls to the thumbnail's column, using its position within its row.
					newScrollX = LevelsEngine.GetLevelIndent(m_OwnerView, node.Parent) + levelInfo.Row.IndexOf(node)
						* (ThumbnailSettings.ThumbnailPlaceSize.Width + ThumbnailSettings.ThumbnailIndent);
				}
				else
				{
					newScrollX = LevelsEngine.GetLevelIndent(m_OwnerView, node);
				}
				int newScrollWidth = ThumbnailSettings.ThumbnailPlaceSize.Width;

				Rectangle newScrollRect = new Rectangle( newScrollX, 0, newScrollWidth, 0 );

				m_ScrollManager.SetHorisontalPosition(newScrollRect, node.IsContainer ? (ScrollHorizontalAlign?)ScrollHorizontalAlign.Left : null);
			}
		}

		#endregion
		
		// Returns visible level (the last one if not found the last visible level)
		private int GetLastVisibleDrawLevel()
		{
			int endLevel = YToVertLevel(m_OwnerView.ClientRectangle.Bottom);
			if(endLevel == -1)
			{
				endLevel = DrawLevels.Count - 1;
			}
			return endLevel;
		}

		// Returns visible level (the first one if not found the first visible level)
		private int GetFirstVisibleDrawLevel()
		{
			int startLevel = YToVertLevel(m_OwnerView.ClientRectangle.Top);
			if(startLevel < 0)
			{
				startLevel = 0;
			}
			return startLevel;
		}

		private static bool GetNodeLevelVisibility(ThumbnailView view, PixThumbnailNode node)
		{
			ThumbnailTreeLevel treeLevel = view.GetTreeLevel(node);
			return treeLevel.Visible;
		}

		// LOCKED by members: m_ScrollManager, m_DrawLevels
		/// <summary>Gets the vertical position of the level in its collection by points on the screen.</summary>
		/// <param name="y">Point of the screen's level.</param>
		/// <returns>The vertical position of the level in its collection.</returns>
		private int YToVertLevel(int y)
		{
			int levelIndex = -1;

            if(DrawLevels.Count > 0)
			{
				// Translate to y document coordinates.
				int dy = m_ScrollManager.Vertical;
				y += dy;
				int min, max;
				if(ThumbnailSettings.ThumbnailPlaceSize.Height < ContainerSettings.ContainerPlaceSize)
				{
					min = ThumbnailSettings.ThumbnailPlaceSize.Height; max = ContainerSettings.ContainerPlaceSize;
				}
				else
				{
					min = ContainerSettings.ContainerPlaceSize; max = ThumbnailSettings.ThumbnailPlaceSize.Height;
				}
				// Narrows the scan window: dividing by the taller place size gives a lower bound
				// on the level index, dividing by the shorter one an upper bound. Example: with
				// places 120 and 30 high and y = 600, the loop starts at 600/120 - 1 = 4 and stops
				// near 600/30 + 2 = 22, so it never walks the whole list.
				int i = y / max;
				if (i > 0) --i;
				int iEnd = y / min + 1;
				// Warning: ensure there are 2 more items
				if (iEnd + 1 < DrawLevels.Count) ++iEnd;
				else iEnd = DrawLevels.Count;
				// Returns the first level whose cumulative bottom lies below y, or -1 when y is
				// past the last level or there are no levels. Callers treat -1 as "beyond the
				// content" and clamp it themselves.
				for(; i < iEnd; ++i)
				{
					if(y < DrawLevels[i].CompositeHeight)
					{
						levelIndex = i;
						break;
					}
				}
			}

			return levelIndex;
		}

		public event EventHandler<NodeDrawEventArgs> ThumbnailDrawing;

		private void OnThumbnailDrawing(NodeDrawEventArgs e)
		{
			DrawThumbnailNode(e.Graphics, e.ThumbnailNode, e.BorderRectangle);
			EventHandler<NodeDrawEventArgs> handler = ThumbnailDrawing;
			if(handler != null)
				handler(this, e);
		}

		#region ITreeModelSubscriber delegates

		void ITreeModelSubscriber.RootNodeChanged(object sender, EventArgs e)
		{
			m_ThumbnailsGenerator.Clear();
			m_ThumbnailsCache.Clear();
			ContainerNodeRecalc(m_TreeModel.RootThumbnailNode, RecalcReason.Refresh);
		}

		void ITreeModelSubscriber.NodeAdded(object sender, NodeAddedEventArgs e)
		{
			if(e.ThumbnailNode.IsContainer)
			{
				ContainerNodeRecalc(e.ThumbnailNode, RecalcReason.AddNode);
			}
			else
			{
				ThumbnailNodeRecalc(e.ThumbnailNode, RecalcReason.AddNode, e.Index);
			}
		}

		void ITreeModelSubscriber.NodeRemoving(object sender, NodeEventArgs e)
		{
			m_ThumbnailsGenerator.Clear();
			if(e.ThumbnailNode.IsContainer)
			{
				ContainerNodeRecalc(e.ThumbnailNode, RecalcReason.DeleteNode);
			}
			else
			{
				ThumbnailNodeRecalc(e.ThumbnailNode, RecalcReason.DeleteNode, e.ThumbnailNode.Index);
			}
		}

		void ITreeModelSubscriber.NodeRemoved(object sender, NodeEventArgs e)
		{
			m_ThumbnailsCache.Remove(e.ThumbnailNode);
		}

		void ITreeModelSubscriber.NodeExpanded(object sender, NodeExpandedEventArgs e)
		{
			ContainerNodeRecalc(e.ThumbnailNode, e.Expanded ? RecalcReason.ExpandNode : RecalcReason.CollapseNode);
		}

		void ITreeModelSubscriber.LevelVisibilityChanged(object sender, EventArgs e)
		{
			ContainerNodeRecalc(m_TreeModel.RootThumbnailNode, RecalcReason.Refresh);
		}

		void ITreeModelSubscriber.NodeVisibilityChanged(object sender, NodeVisibilityChangedEventArgs e)
		{
			if(e.ThumbnailNode.IsContainer)
			{
				ContainerNodeRecalc(e.ThumbnailNode, e.Visible ? RecalcReason.AddNode : RecalcReason.DeleteNode);
			}
			else
			{
				ThumbnailNodeRecalc(e.ThumbnailNode, e.Visible ? RecalcReason.AddNode : RecalcReason.DeleteNode, e.ThumbnailNode.Index);
			}
		}

		void ITreeModelSubscriber.NodeAdding(object sender, NodeOperationEventArgs e)
		{
		}

		void ITreeModelSubscriber.NodeSelecting(object sender, NodeOperationEventArgs e)
		{
		}

		void ITreeModelSubscriber.NodeSelected(object sender, NodeEventArgs e)
		{
		}

		void ITreeModelSubscriber.CurrentNodeChanging(object sender, NodeOperationEventArgs e)
		{
		}

		void ITreeModelSubscriber.CurrentNodeChanged(object sender, NodeEventArgs e)
		{
		}

		#endregion

		#region INodeVisualSettingsSubscriber delegates

		void INodeVisualSettingsSubscriber.PlaceSizeChanged(object sender, EventArgs e)
		{
			updateThumbnailsCacheCapacity();
			ContainerNodeRecalc(m_TreeModel.RootThumbnailNode, RecalcReason.Refresh);
		}

		void INodeVisualSettingsSubscriber.RefreshNeeded(object sender, EventArgs e)
		{
			ContainerNodeRecalc(m_TreeModel.RootThumbnailNode, RecalcReason.Refresh);
		}

		#endregion

		#region IScrollManagerSubscriber methods

		void IScrollManagerSubscriber.Scroll(object sender, EventArgs e)
		{
			m_ThumbnailsGenerator.Clear();
			m_OwnerView.Invalidate();
		}

		void IScrollManagerSubscriber.VisibilityChanged(object sender, EventArgs e)
		{
			// Important to draw the whole structure from the visible levels.
			m_LevelsEngine.ProcessContainerNode(m_TreeModel.RootThumbnailNode, RecalcReason.Refresh);
			if(m_OwnerView.Visible)
			{
				RefreshDrawLevels();
				AdjustScrollBars();
				m_OwnerView.Invalidate();
			}
			else 
			{
				RefreshStart();
			}
		}

		int IScrollManagerSubscriber.EmptySpaceRequest()
		{
			return GetEmptySpaceHeight();
		}

		#endregion
		internal class LevelsEngine: IEnumerable<LevelInfo>
		{
			readonly ThumbnailView							m_AssociatedView;
			readonly Func<PixThumbnailNode, int>			m_RowLengthCalculator;
			readonly LinkedList<LevelInfo>					m_Levels = new LinkedList<LevelInfo>();
			readonly object									m_Lock;

			public LevelsEngine(ThumbnailView view, Func<PixThumbnailNode, int> rowLengthCalculator)
			{
				m_AssociatedView = view;
				m_RowLengthCalculator = rowLengthCalculator;
				m_Lock = this;
			}

			private bool ValidateContainerNode(PixThumbnailNode node, RecalcReason reason)
			{
				if(node == null)
					return false;

				if(m_AssociatedView.Height == 0 || m_AssociatedView.Width == 0)
					return false;

				if(!ParentsAreVisible(node))
					return false;

				return true;
			}

			private bool ValidateThumbnailNode(PixThumbnailNode node, RecalcReason reason)
			{
				if(node == null)
					return false;

				if(m_AssociatedView.Height == 0 || m_AssociatedView.Width == 0)
					return false;

				if(node.DocNode.Parent == null)
				{
					throw new PixException(Resources.IncorrectTreeStructure);
				}

				if(!ParentsAreVisible(node))
					return false;

				if(!m_AssociatedView.GetTreeLevel(node).Visible)
					return false;

				if(reason == RecalcReason.ExpandNode || reason == RecalcReason.CollapseNode)
					return false;
				
				return true;
			}

			// We synchronize the draw levels only for not empty thumbnails.
			public bool ProcessContainerNode(PixThumbnailNode node, RecalcReason reason)
			{
				lock(m_Lock)
				{
					// A missing root with Refresh empties the layout.
					if(node == null && reason == RecalcReason.Refresh)
					{
						m_Levels.Clear();
						return true;
					}

					if(!ValidateContainerNode(node, reason))
						return false;

					LinkedList<LevelInfo> oldChangedLevels = null;

					switch(reason)
					{
						case RecalcReason.Refresh:
						{
							m_Levels.Clear();
							// Levels belonging to later sibling containers are cut off and
							// re-appended after the rebuilt part, so the order stays the same as
							// the tree order.
							oldChangedLevels = CutFromNextContainer(node);
							ProcessInnerNodes(node);

							break;
						}
						case RecalcReason.AddNode:
						{
							oldChangedLevels = CutFromNextContainer(node);
							ProcessInnerNodes(node);
							break;
						}
						case RecalcReason.DeleteNode:
						{
							// Deletion and expansion only work on a node whose level belongs to
							// this list.
							if(object.ReferenceEquals(node.DrawLevel.List, m_Levels))
							{
								oldChangedLevels = RemoveContainerChildren(node);
								m_Levels.Remove(node.DrawLevel);
							}
							break;
						}
						case RecalcReason.CollapseNode:
						{
							oldChangedLevels = RemoveContainerChildren(node);
							break;
						}
						case RecalcReason.ExpandNode:
						{
							if(object.ReferenceEquals(node.DrawLevel.List, m_Levels))
							{
								oldChangedLevels = CutFromNextContainer(node);
								m_Levels.Remove(node.DrawLevel);
								ProcessInnerNodes(node);
							}
							break;
						}
					}
					
					// Old changed elements.
					if(oldChangedLevels != null)
					{
						AppendTreeLevels(oldChangedLevels);
					}

					return true;
				}
			}

			public bool ProcessThumbnailNode(PixThumbnailNode node, RecalcReason reason, int nodeIndex)
			{
				lock(m_Lock)
				{
					if(!ValidateThumbnailNode(node, reason))
						return false;

					LinkedList<LevelInfo> oldChangedLevels = CutFromNextContainer(node);

					// Old changed elements.
					Tuple<LinkedListNode<LevelInfo>, int> changedNodes = CutChangedNodes(node, nodeIndex);

					// Rebuilt changed draw levels,
					// go throung all scalar children and recreate scalar levels.
					RecreateChangedLevels(node, changedNodes, reason);

					if(oldChangedLevels != null)
					{
						AppendTreeLevels(oldChangedLevels);
					}
				}
				return true;
			}

			/// <summary>
			/// Moves the LinkedListNode objects themselves, so DrawLevel references held by tree
			/// nodes stay valid in the target list.
			/// </summary>
			private static void Slice(LinkedList<LevelInfo> source, LinkedList<LevelInfo> target, LinkedListNode<LevelInfo> sourceNode)
			{
				while(sourceNode != null)
				{
					LinkedListNode<LevelInfo> nextNode = sourceNode.Next;
	
					source.Remove(sourceNode);
					target.AddLast(sourceNode);
					
					sourceNode = nextNode;
				}
			}

			private void AppendTreeLevels(LinkedList<LevelInfo> levels)
			{
				Slice(levels, m_Levels, levels.First);
			}

			private LinkedList<LevelInfo> CutTreeLevels(LinkedListNode<LevelInfo> level)
			{
				LinkedList<LevelInfo> cutLevels = new LinkedList<LevelInfo>();
				
				Slice(m_Levels, cutLevels, level);
		
				return cutLevels;
			}

			private LinkedList<LevelInfo> RemoveContainerChildren(PixThumbnailNode node)
			{
				LinkedList<LevelInfo> result = CutFromNextContainer(node);
				// Drops every level after the container's own one. Levels of later containers have
				// already been detached by CutFromNextContainer.
				CutTreeLevels(node.DrawLevel.Next);
				return result;
			}

			private LinkedList<LevelInfo> CutFromNextContainer(PixThumbnailNode node)
			{
				// Rebuild things after
				PixThumbnailNode nextContainer = FindNextContainerNode(node);
				if(nextContainer == null || nextContainer.DrawLevel == null)
				{
					return null;
				}

				return CutTreeLevels(nextContainer.DrawLevel);
			}

			private static PixThumbnailNode FindNextContainerNode(PixThumbnailNode node)
			{
				PixThumbnailNode parent = node.Parent;
				while(parent != null)
				{
					// Looks for the next visible container sibling, and if none is found, moves up
					// to the parent's siblings. It returns null for the last container in the
					// tree.
					for(int i = parent.ContainerChildren.IndexOf(node) + 1; i < parent.ContainerChildren.Count; i++)
					{
						if(parent.ContainerChildren[i].Visible)
						{
							return (PixThumbnailNode)parent.ContainerChildren[i];
						}
					}

					node = parent;
					parent = parent.Parent;
				}

				return parent;
			}

			private void ProcessInnerNodes(PixThumbnailNode node)
			{
				if(!node.Visible)
					return ;

				//
				// Add container level.
				//
				LevelInfo levelInfo = new LevelInfo();
				levelInfo.IsContainer = true;
				levelInfo.LevelFromRoot = node.LevelFromRoot;
				levelInfo.Indent = LevelsEngine.GetLevelIndent(m_AssociatedView, node);

				// Adding container node to level.
				LinkedListNode<LevelInfo> currentLevel = m_Levels.AddLast(levelInfo);
				levelInfo.Add(node, currentLevel, 0);

				//
				// Create scalar levels inside the container children.
				//
				if(!node.Expanded)
				{
					return;
				}

				// Processing ScalarChildren nodes, total work.
				if(node.ScalarChildren.Count > 0)
				{
					// Calculates
					int thumbsInRow = this.m_RowLengthCalculator(node);

					int deltaX;
					LinkedListNode<LevelInfo> levelNode;
					LevelInfo currentScalarLevel;

					Size placeSize		= m_AssociatedView.ThumbnailSettings.ThumbnailPlaceSize;
					deltaX				= placeSize.Width + m_AssociatedView.ThumbnailSettings.ThumbnailIndent;

					levelNode = AddScalarLevel(thumbsInRow, levelInfo.LevelFromRoot + 1, levelInfo.Indent);
					currentScalarLevel = (LevelInfo)levelNode.Value;

					foreach(PixThumbnailNode nodeChild in node.ScalarChildren)
					{
						if(nodeChild.Visible) // Skip disabled or hidden ScalarChildren
						{
							// Starts a new row once the current one holds thumbsInRow nodes.
							if(currentScalarLevel.Count >= thumbsInRow)
							{
								levelNode = AddScalarLevel(thumbsInRow, levelInfo.LevelFromRoot + 1, levelInfo.Indent);
								currentScalarLevel = (LevelInfo)levelNode.Value;
							}

							currentScalarLevel.Add(nodeChild, levelNode, deltaX);
						}
					}

					// All nodes were hidden
					if(currentScalarLevel.Count == 0)
					{
						m_Levels.Remove(levelNode);
					}
				}

				foreach(PixThumbnailNode child in node.ContainerChildren)
				{
					ProcessInnerNodes(child);
				}
			}

			private Tuple<LinkedListNode<LevelInfo>, int> CutChangedNodes(PixThumbnailNode node, int nodeIndex)
			{
				LinkedListNode<LevelInfo> previousCutLevel = null;
				int previousNodeIndex = -1;

				PixThumbnailNode parent = node.Parent;
				if(parent != null)
				{
					PixThumbnailNode previousNode = parent;

					int previousValidChildIndex = FindPreviousVisibleNodeIndex(node, nodeIndex);

					if(previousValidChildIndex != -1)
					{
						previousNode = parent.ScalarChildren[previousValidChildIndex];

						previousCutLevel = previousNode.DrawLevel;
						PixThumbnailNode firstNodeOnThisLevel = previousCutLevel.Value.Row[0];
						previousNodeIndex = previousValidChildIndex;
						// Decresing index of the first thumbnail node on the current level.
						for(int i = previousValidChildIndex; i >= 0; --i) 
						{
							if(object.ReferenceEquals(parent.ScalarChildren[i], firstNodeOnThisLevel))
								break;
							previousNodeIndex--;
						}
						previousCutLevel.Value.Clear();
					}

					// With no previous visible sibling, cutting starts just after the parent's own
					// header level.
					if(previousNode.DrawLevel.Next != null)
					{
						CutTreeLevels((LinkedListNode<LevelInfo>)previousNode.DrawLevel.Next);
					}
				}

				return Tuple.From<LinkedListNode<LevelInfo>, int>(previousCutLevel, previousNodeIndex);
			}

			private void RecreateChangedLevels(PixThumbnailNode node, Tuple<LinkedListNode<LevelInfo>, int> startInfo, RecalcReason reason)
			{
				int startNodeIndex = startInfo.Second != -1 ? startInfo.Second : 0;
				int levelFromRoot = node.Parent.LevelFromRoot + 1;
				int levelIndent = node.Parent.DrawLevel.Value.Indent;
				int thumbsInRow = this.m_RowLengthCalculator(node.Parent);
				int deltaX = m_AssociatedView.ThumbnailSettings.ThumbnailPlaceSize.Width + m_AssociatedView.ThumbnailSettings.ThumbnailIndent;

				PixThumbnailNodes children = node.Parent.ScalarChildren;
				LinkedListNode<LevelInfo> currentScalarLevelNode = startInfo.First;
				bool endedLevelDetected = false;

				do
				{
					if(currentScalarLevelNode == null)
						currentScalarLevelNode = AddScalarLevel(thumbsInRow, levelFromRoot,
							levelIndent);

					LevelInfo currentLevel = (LevelInfo)currentScalarLevelNode.Value;

					// Fills each row up to thumbsInRow and stops once the children run out. Any
					// further rows are added as new scalar levels.
					while(currentLevel.Count != thumbsInRow)
					{
						PixThumbnailNode childNode = children[startNodeIndex];
						
						// Removed {RecalcReason.DeleteNode} or new {RecalcReason.AddNode} node.
						// Both reasons must be checked, because thumbnail to add must be added,
						// and thumbnail to delete must be not added.
						bool removed = (reason == RecalcReason.DeleteNode) && object.ReferenceEquals(childNode, node);
						bool added = (reason == RecalcReason.AddNode) && object.ReferenceEquals(childNode, node);
						if(added || (!removed && childNode.Visible))
						{
							currentLevel.Add(childNode, currentScalarLevelNode, deltaX);
						}
						
						if(++startNodeIndex >= children.Count)
						{
							endedLevelDetected = true;
							break;
						}
					}
				
					// Remove empty level
					if(currentLevel.Count == 0)
					{
						m_Levels.Remove(currentScalarLevelNode);
					}

					currentScalarLevelNode = null;
				} while(!endedLevelDetected);
			}

			private static int FindPreviousVisibleNodeIndex(PixThumbnailNode node, int nodeIndex)
			{
				for(int nodeChildNum = nodeIndex - 1;
					nodeChildNum >= 0; --nodeChildNum)
				{
					if(((PixThumbnailNode)node.Parent.ScalarChildren[nodeChildNum]).Visible)
					{
						return nodeChildNum;
					}
				}
				return -1;
			}

			private LinkedListNode<LevelInfo> AddScalarLevel(int thumbsInRow, int levelFromRoot, int levelIndent)
			{
				LevelInfo scalarLevel = new LevelInfo(thumbsInRow);
				scalarLevel.LevelFromRoot = levelFromRoot;
				scalarLevel.Indent = levelIndent;
				return m_Levels.AddLast(scalarLevel);
			}

			public static int GetLevelIndent(ThumbnailView view, PixThumbnailNode node)
			{
				int levelIndent = 0;
				PixThumbnailNode nodeItr = node.Parent;
				while(nodeItr != null)
				{
					if(nodeItr.Visible)
					{
						if(view.GetTreeLevel(nodeItr).Visible)
						{
							levelIndent++;
						}
					}
					nodeItr = nodeItr.Parent;
				}
				// Example: two visible ancestors on visible tree levels with a ContainerIndent of
				// 16 give 32.
				return levelIndent * view.ContainerSettings.ContainerIndent;
			}

			private static bool ParentsAreVisible(PixThumbnailNode node)
			{
				bool visible = true;
				PixThumbnailNode nodeItr = node.Parent;
				while(nodeItr != null)
				{
					// A hidden or collapsed ancestor anywhere up the chain makes the node have no
					// layout.
					if(!nodeItr.Visible || !nodeItr.Expanded)
					{
						visible = false;
						break;
					}
					nodeItr = nodeItr.Parent;
				}
				return visible;
			}

			#region IEnumerable<LevelInfo> implementation
			public IEnumerator<LevelInfo> GetEnumerator()
			{
				return m_Levels.GetEnumerator();
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return m_Levels.GetEnumerator();
			}
			#endregion
		}
	}
	#endregion

}
