using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;
using ZaldeRix;

namespace ZaldeRix.WinControls
{
	/// <summary>
	/// Handles operations with rectangle regions (like create, resize or move).
	/// </summary>
	public class RegionsInputHandler : PixViewInputHandler, IEnumerable<PixRegion>
	{
		/// <summary>
		/// Subscribe to PixView events.
		/// </summary>
		/// <param name="view">PixView object.</param>
		public override void Subscribe(PixView view)
		{
			if (PixViewTracer.Trace.Enabled())
				PixViewTracer.Trace.Info("RegionsInputHandler - subscribe to the view events");
			base.Subscribe(view);

			AssociatedView.MouseDown += ViewMouseDown;
			AssociatedView.MouseUp += ViewMouseUp;
			AssociatedView.MouseMove += ViewMouseMove;
			AssociatedView.Paint += ViewPaint;
			AssociatedView.MouseCaptureChanged += ViewMouseCaptureChanged;
			AssociatedView.ViewSettingsChanged += ViewSettingsChanged;
			m_ScrollingTimer.Tick += ScrollingTimer_Tick;
		}

		/// <summary>
		/// Unsubscribe from PixView events.
		/// </summary>
		public override void Unsubscribe()
		{
			if (PixViewTracer.Trace.Enabled())
				PixViewTracer.Trace.Info("RegionsInputHandler - unsubscribe from view events");

			m_ScrollingTimer.Stop();
			m_ScrollingTimer.Tick -= ScrollingTimer_Tick;

			AssociatedView.MouseDown -= ViewMouseDown;
			AssociatedView.MouseUp -= ViewMouseUp;
			AssociatedView.MouseMove -= ViewMouseMove;
			AssociatedView.Paint -= ViewPaint;
			AssociatedView.MouseCaptureChanged -= ViewMouseCaptureChanged;
			AssociatedView.ViewSettingsChanged -= ViewSettingsChanged;

			base.Unsubscribe();
		}

		/// <summary>
		/// Subscribe on mouse events of annotation host object.
		/// </summary>
		/// <param name="host">Annotation host object.</param>
		protected override void SubscribeAnnotationHost(ZaldeRix.Annotation.AnnotationHost host)
		{
			host.MouseDown += ViewMouseDown;
			host.MouseUp += ViewMouseUp;
			host.MouseMove += ViewMouseMove;
			host.MouseCaptureChanged += ViewMouseCaptureChanged;
		}

		/// <summary>
		/// Unsubscribe from mouse events of annotation host object.
		/// </summary>
		/// <param name="host">Annotation host object.</param>
		protected override void UnsubscribeAnnotationHost(ZaldeRix.Annotation.AnnotationHost host)
		{
			host.MouseDown -= ViewMouseDown;
			host.MouseUp -= ViewMouseUp;
			host.MouseMove -= ViewMouseMove;
			host.MouseCaptureChanged -= ViewMouseCaptureChanged;
		}

		/// <summary>
		/// Set to true, if handler can to set mouse cursor over region.
		/// </summary>
		internal bool AllowChangeCursor
		{
			get { return m_AllowChangeCursor; }
			set
			{
				if (PixViewTracer.Trace.Enabled())
					PixViewTracer.Trace.Info("AllowChangeCursor property set to {0}", value.ToString());
				m_AllowChangeCursor = value;
			}
		}

		/// <summary>
		/// Set to true if handler allow move region.
		/// </summary>
		public bool AllowMove
		{
			get { return m_AllowMove; }
			set
			{
				if (PixViewTracer.Trace.Enabled())
					PixViewTracer.Trace.Info("AllowMove property set to {0}", value.ToString());
				m_AllowMove = value;
				UnselectRegionsWhenCreateOnlyMode();
			}
		}

		/// <summary>
		/// Set to true if handler allow resize region.
		/// </summary>
		public bool AllowResize
		{
			get { return m_AllowResize; }
			set
			{
				if (PixViewTracer.Trace.Enabled())
					PixViewTracer.Trace.Info("AllowResize property set to {0}", value.ToString());
				m_AllowResize = value;
				UnselectRegionsWhenCreateOnlyMode();
			}
		}

		/// <summary>
		/// Set to true if handler allow create new region.
		/// </summary>
		public bool AllowCreate
		{
			get { return m_AllowCreate; }
			set
			{
				if (PixViewTracer.Trace.Enabled())
					PixViewTracer.Trace.Info("AllowCreate property set to {0}", value.ToString());
				m_AllowCreate = value;
			}
		}

		/// <summary>
		/// Unselect region if some region selected and we are in create-only mode.
		/// </summary>
		private void UnselectRegionsWhenCreateOnlyMode()
		{
			if (SelectedRegion != null && !m_AllowMove && !m_AllowResize)
				Select(null);
		}

		/// <summary>
		///	Occures during creating a new region.
		/// </summary>
		public event EventHandler<RegionCreatingEventArgs> RegionCreating;

		/// <summary>
		///	Occures after a new region has been created.
		/// </summary>
		public event EventHandler<RegionEventArgs> RegionCreated;

		/// <summary>
		///	Occures during changing region.
		/// </summary>
		public event EventHandler<RegionChangingEventArgs> RegionChanging;

		/// <summary>
		///	Occures after the region has been changed.
		/// </summary>
		public event EventHandler<RegionEventArgs> RegionChanged;

		/// <summary>
		/// Raises the RegionCreating event.
		/// </summary>
		/// <param name="rect">Region's rectangle in page coordinates</param>
		protected void OnRegionCreating(Rectangle rect)
		{
			if (PixViewTracer.Trace.Enabled())
				PixViewTracer.Trace.Info("RegionCreating event fires");
			if (RegionCreating != null)
				RegionCreating(this, new RegionCreatingEventArgs(rect));
		}

		/// <summary>
		/// Raises the RegionCreated event.
		/// </summary>
		/// <param name="region">The region which was just created.</param>
		protected void OnRegionCreated(PixRegion region)
		{
			if (PixViewTracer.Trace.Enabled())
				PixViewTracer.Trace.Info("RegionCreated event fires");
			region.UpdateClientRectangle(AssociatedView);
			if (RegionCreated != null)
				RegionCreated(this, new RegionEventArgs(region));
		}

		/// <summary>
		/// Raises the RegionChanging event.
		/// </summary>
		/// <param name="region">The changing region.</param>
		/// <param name="cancel">If true, region resizing will be canceled, otherwise - the region will be resized.</param>
		protected void OnRegionChanging(PixRegion region, ref bool cancel)
		{
			if (PixViewTracer.Trace.Enabled())
				PixViewTracer.Trace.Info("RegionChanging event fires");
			region.UpdateClientRectangle(AssociatedView);
			if (RegionChanging != null)
			{
				RegionChangingEventArgs e = new RegionChangingEventArgs(region);
				RegionChanging(this, e);
				cancel = e.Cancel;
			}
			else
				cancel = false;
		}

		/// <summary>
		/// Raises the RegionChanged event.
		/// </summary>
		/// <param name="region">The changed region.</param>
		protected void OnRegionChanged(PixRegion region)
		{
			if (PixViewTracer.Trace.Enabled())
				PixViewTracer.Trace.Info("RegionChanged event fires");
			region.UpdateClientRectangle(AssociatedView);
			if (RegionChanged != null)
				RegionChanged(this, new RegionEventArgs(region));
		}

		/// <summary>
		/// Process MouseDown events of PixView.
		/// </summary>
		/// <param name="sender">The origin of the event.</param>
		/// <param name="e">Event information.</param>
		private void ViewMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (PixViewTracer.Trace.Enabled())
			{
				PixViewTracer.Trace.Info("MouseDown event is received");
				PixViewTracer.Trace.Info("Mouse position is {0}", e.Location);
			}

			if (CheckKeys(e.Button) && !IsProcessed(e))
			{
				MousePosition pos = AssociatedView.GetMousePosition(e);
				
				// In create-only mode the temporary resize permission must not let a press pick up
				// an existing region.
				if (m_AllowMove || (m_AllowResize && !m_IsResizeForCreating))
					PassMouseDownEventToRegions(pos);

				m_DownPosition = pos.PageCoordinates;
				m_OldPageRect = System.Drawing.Rectangle.Empty;

				if (SelectedRegion == null
					&& m_AllowCreate)
				{
					if (PixViewTracer.Trace.Enabled())
						PixViewTracer.Trace.Info("Creates new rubberband region");

					// The rubber band starts as a zero-size region being resized from its TopLeft
					// handle, so the move that follows stretches it from the press point.
					m_TransparentRegion = Create(new Rectangle(m_DownPosition, new Size()));
					SolidColorDrawingStrategy Drawing = new SolidColorDrawingStrategy(m_TransparentRegion);
					Drawing.RegionBrush = Brushes.Transparent;
					Drawing.ResizeCornersBrush = Brushes.Black;
					Drawing.CornerRectSize = 1;
					m_TransparentRegion.DrawingStrategy = Drawing;
					Add(m_TransparentRegion);

					m_TransparentRegion.State = PixRegion.RegionState.Resizing;
					m_ResizeDirection = CursorPosition.TopLeft;
					Select(m_TransparentRegion);

					// Creation reuses the resize path, so resize is switched on for the drag and
					// ProcessNewRegion switches it back off afterwards.
					if (!m_AllowResize)
					{
						m_IsResizeForCreating = true;
						m_AllowResize = true;
					}
				}
			}
		}
		
		/// <summary>
		/// Process MouseUp events of PixView.
		/// </summary>
		/// <param name="sender">The origin of the event.</param>
		/// <param name="e">Event information.</param>
		private void ViewMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (PixViewTracer.Trace.Enabled())
			{
				PixViewTracer.Trace.Info("MouseUp event is received");
				PixViewTracer.Trace.Info("Mouse position is {0}", e.Location);
			}
			m_ScrollingTimer.Stop();
			if (CheckKeys(e.Button) && !IsProcessed(e))
			{
				MousePosition pos = AssociatedView.GetMousePosition(e);
				PassMouseUpEventToRegions(pos);
				FinishDrawRegion();
			}
		}

		/// <summary>
		/// Process settings events of PixView.
		/// </summary>
		/// <param name="sender">The origin of the event.</param>
		/// <param name="e">Event information.</param>
		private void ViewSettingsChanged(object sender, EventArgs e)
		{
			lock (this)
			{
				for (LinkedListNode<PixRegion> reg = m_Regions.Last;
					reg != null;
					reg = reg.Previous)
					reg.Value.UpdateClientRectangle(AssociatedView);
			}
		}

		/// <summary>
		/// Finish draw new region.
		/// </summary>
		private void FinishDrawRegion()
		{
			if (m_TransparentRegion != null)
			{
				// A click with no drag leaves a zero-size rubber band, which is dropped without
				// raising RegionCreated.
				if (m_TransparentRegion.PageRectangle.Size == new Size())
					Remove(m_TransparentRegion);
				else
				{
					if (PixViewTracer.Trace.Enabled())
						PixViewTracer.Trace.Info("Add just created region to the region collection");
					// The rubber band is always removed; a separate PixRegion built from its
					// rectangle is added, so handlers never receive the temporary object.
					Remove(m_TransparentRegion);
					System.Drawing.Rectangle imageRect = new System.Drawing.Rectangle(0,0,AssociatedView.Image.Width, AssociatedView.Image.Height);
					// A rectangle dragged wholly outside the image is discarded without an event.
					if (imageRect.IntersectsWith(m_TransparentRegion.PageRectangle))
						ProcessNewRegion(m_TransparentRegion);
				}

				// Drops the resize permission lent for creation when ProcessNewRegion was not reached.
				if (m_IsResizeForCreating)
				{
					m_AllowResize = false;
					m_IsResizeForCreating = false;
				}

				m_TransparentRegion = null;
			}
		}

		/// <summary>
		/// Mouse move event handler for PixView.
		/// </summary>
		/// <param name="sender">The origin of the event.</param>
		/// <param name="e">Event information.</param>
		private void ViewMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (PixViewTracer.Trace.Enabled())
			{
				PixViewTracer.Trace.Info("MouseMove event is received");
				PixViewTracer.Trace.Info("Mouse position is {0}", e.Location);
			}

			m_ScrollingTimer.Stop();

			MousePosition pos = AssociatedView.GetMousePosition(e);
			// Control.MouseButtons is read instead of e.Button because timer ticks replay a stored
			// event whose button state may be out of date.
			if (CheckKeys(Control.MouseButtons))
				PassMouseMoveEventToRegions(pos);
			else
				SetNewCursor(CursorPosition.Default);

			// Auto-scroll runs only while the view actually scrolled; each real move stops the
			// timer, so scrolling continues only while the pointer stays still near an edge.
			if (CheckKeys(e.Button)
				&& !IsProcessed(e)
				&& AssociatedView.ScrollIfNeeded(e.Location))
			{
				//Start timer for smooth scrolling.
				if (PixViewTracer.Trace.Enabled())
					PixViewTracer.Trace.Info("Start autoscroll timer");
				m_ScrollingLocation = e;

				// Every 100 ms the stored move is replayed so the view keeps scrolling and the
				// rubber band keeps growing.
				m_ScrollingTimer.Interval = 100;
				m_ScrollingTimer.Start();
			}

			if (m_TransparentRegion != null)
				OnRegionCreating(m_TransparentRegion.PageRectangle);
		}

		/// <summary>
		/// Auto scroll timer tick event handler.
		/// </summary>
		/// <param name="sender">The origin of the event.</param>
		/// <param name="e">Event information.</param>
		private void ScrollingTimer_Tick(object sender, EventArgs e)
		{
			if (PixViewTracer.Trace.Enabled())
				PixViewTracer.Trace.Info("Auto scroll timer elapsed. Send mouse move event for scroll.");
			// The replayed event reuses the last client location; after scrolling, that point maps
			// to a new page position.
			ViewMouseMove(null, m_ScrollingLocation);
		}
		
		/// <summary>
		/// Paint event handler for PixView.
		/// </summary>
		/// <param name="sender">The origin of the event.</param>
		/// <param name="e">Event information.</param>
		private void ViewPaint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Draw(e);
		}

		/// <summary>
		/// PixView mouse capture changed event handler.
		/// </summary>
		/// <param name="sender">The origin of the event.</param>
		/// <param name="e">Event information.</param>
		private void ViewMouseCaptureChanged(object sender, EventArgs e)
		{
			if (PixViewTracer.Trace.Enabled())
				PixViewTracer.Trace.Info("MouseCaptureChanged event is received");

			m_ScrollingTimer.Stop();

			// Losing capture mid-drag ends the drag as if the button were released, so the rubber
			// band is finished or discarded.
			if (m_TransparentRegion != null)
			{
				m_TransparentRegion.ReceiveMouseEvent(PixRegion.RegionEvent.MouseButtonReleased);
				FinishDrawRegion();
			}
			else if (this.SelectedRegion != null)
				this.SelectedRegion.ReceiveMouseEvent(PixRegion.RegionEvent.MouseButtonReleased);
		}

		/// <summary>
		/// Process new region after creating.
		/// </summary>
		/// <param name="region">Region for to process.</param>
		protected virtual void ProcessNewRegion(PixRegion region)
		{
			// The new region gets the default drawing strategy rather than the rubber band's
			// transparent one.
			PixRegion newRegion = new PixRegion(region.PageRectangle);
			newRegion.State = PixRegion.RegionState.Selected;
			Add(newRegion);
			OnRegionCreated(newRegion);

			if (m_IsResizeForCreating)
			{
				m_AllowResize = false;
				m_IsResizeForCreating = false;
			}

			// With both move and resize off, the new region is not left selected.
			if (!m_AllowMove && !m_AllowResize)
				Select(null);
		}

		/// <summary>
		/// Gets the selected region, or null if no region is selected.
		/// </summary>
		public PixRegion SelectedRegion
		{
			get
			{
				// Select keeps the active region at the head of the list, so only the first node
				// has to be checked to find the selection.
				if (m_Regions.First != null && m_Regions.First.Value.State != PixRegion.RegionState.None)
					return m_Regions.First.Value;
				else
					return null;
			}
		}

		/// <summary>
		/// Set new mouse cursor type.
		/// </summary>
		/// <param name="cursorType">Cursor type.</param>
		/// <returns>True, if cursor defined and can be change, false - otherwise.</returns>
		private bool SetNewCursor(CursorPosition cursorType)
		{
			if (m_AllowChangeCursor)
			{
				Cursor newCursor = Cursors.Default;

				switch (cursorType)
				{
					case CursorPosition.Move:
						if (m_AllowMove)
							newCursor = Cursors.SizeAll;
						break;
					case CursorPosition.Right:
					case CursorPosition.Left:
						if (m_AllowResize)
							newCursor = Cursors.SizeWE;
						break;
					case CursorPosition.Top:
					case CursorPosition.Bottom:
						if (m_AllowResize)
							newCursor = Cursors.SizeNS;
						break;
					case CursorPosition.TopLeft:
					case CursorPosition.BottomRight:
						if (m_AllowResize)
							newCursor = Cursors.SizeNWSE;
						break;
					case CursorPosition.TopRight:
					case CursorPosition.BottomLeft:
						if (m_AllowResize)
							newCursor = Cursors.SizeNESW;
						break;
					case CursorPosition.Default:
					default:
						break;
				}

				if (newCursor != AssociatedView.Cursor)
				{
					if (PixViewTracer.Trace.Enabled())
						PixViewTracer.Trace.Info("Set new cursor for control: {0}", newCursor);
					AssociatedView.Cursor = newCursor;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Send MouseDown event to regions.
		/// </summary>
		/// <param name="mouseCoords">Coordinates for sending.</param>
		private void PassMouseDownEventToRegions(MousePosition mouseCoords)
		{
			foreach (PixRegion reg in m_Regions)
			{
				//Send event to each region's drawing object.
				CursorPosition cursorType = reg.DrawingStrategy.CheckCursor(AssociatedView, mouseCoords);
				// if cursor defined
				if (cursorType != CursorPosition.Default)
				{
					Select(reg);
					SendEventToRegion(cursorType);
					return;
				}
			}
			// A press outside every handle and body deselects all regions.
			Select(null);
		}

		/// <summary>
		/// Send MouseUp event to regions.
		/// </summary>
		/// <param name="mouseCoords">Coordinates for sending.</param>
		private void PassMouseUpEventToRegions(MousePosition mouseCoords)
		{
			if (m_ActiveRegion != null)
			{
				m_ActiveRegion.ReceiveMouseEvent(PixRegion.RegionEvent.MouseButtonReleased);
				// ReceiveMouseEvent can raise events that reach Select or Remove and clear
				// m_ActiveRegion, so it is checked again.
				if (m_ActiveRegion != null)
					InvalidateRegion(GetRegionInvalidateRect(m_ActiveRegion));
				m_ActiveRegion = null;
			}
		}

		/// <summary>
		/// Send MouseMove event to regions.
		/// </summary>
		/// <param name="mouseCoords">Coordinates for sending.</param>
		private void PassMouseMoveEventToRegions(MousePosition mouseCoords)
		{
			// ignore event if there are no regions or no captured region
			if (m_Regions.Count == 0 || m_ActiveRegion == null)
			{
				CheckMouseCursorPosition(mouseCoords);
				m_ActiveRegion = null;
				return;
			}

			// The first move of a drag snapshots the page rectangle; MouseDown clears it to Empty
			// so each drag takes a fresh snapshot.
			if (m_OldPageRect == System.Drawing.Rectangle.Empty)
				m_OldPageRect = m_ActiveRegion.PageRectangle;


			CursorPosition cursorType;
			Point offset = new Point(mouseCoords.PageCoordinates.X - m_DownPosition.X,
										mouseCoords.PageCoordinates.Y - m_DownPosition.Y);

			//Send event to each region's drawing object.
			cursorType = m_ActiveRegion.DrawingStrategy.CheckCursor(AssociatedView, mouseCoords);
			// A false result means the region is not being dragged, so capture ends and the cursor
			// follows whatever lies under the pointer.
			if (!ChangeRegion(m_ActiveRegion, offset, cursorType))
			{
				CheckMouseCursorPosition(mouseCoords);
				m_ActiveRegion = null;
			}
		}

		/// <summary>
		/// Check cursor position and change him.
		/// </summary>
		/// <param name="mouseCoords">Mouse coordinates position for checking</param>
		private void CheckMouseCursorPosition(MousePosition mouseCoords)
		{
			CursorPosition cursorType;
			foreach (PixRegion reg in m_Regions)
			{
				cursorType = reg.DrawingStrategy.CheckCursor(AssociatedView, mouseCoords);
				if (cursorType != CursorPosition.Default)
				{
					// process 'moving'
					SetNewCursor(cursorType);
					return;
				}
			}
			SetNewCursor(CursorPosition.Default);
		}


		#region IEnumerable<PixRegion> Members

		/// <summary>
		/// Get regions collection enumerator.
		/// </summary>
		public IEnumerator<PixRegion> GetEnumerator()
		{
			return m_Regions.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Get regions collection enumerator.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return (this as IEnumerable<PixRegion>).GetEnumerator();
		}
 
		#endregion

		/// <summary>
		/// Create new region object.
		/// </summary>
		/// <param name="pageRect">Region's rectangle in page coordinates.</param>
		/// <returns>New PixRegion instance. Not added to collection.</returns>
		public PixRegion Create(Rectangle pageRect)
		{
			if (PixViewTracer.Trace.Enabled())
				PixViewTracer.Trace.Info("Create new PixRegion object with coords: {0}", pageRect);
			
			PixRegion newRegion = new PixRegion(pageRect);
			newRegion.UpdateClientRectangle(AssociatedView);
			return newRegion;
		}

		/// <summary>
		/// Add new region to the region collection. Diselect other regions.
		/// </summary>
		/// <param name="region">PixRegion to add.</param>
		public void Add(PixRegion region)
		{
			if (region == null)
				throw new ArgumentNullException("region");

			if (PixViewTracer.Trace.Enabled())
				PixViewTracer.Trace.Info("Add new region object to the collection");

			AddNewRegion(region);
			InvalidateRegion(this.GetRegionInvalidateRect(region));

			CheckMouseCursorPosition(AssociatedView.GetMousePosition());
		}

		/// <summary>
		/// Add range of regions to the region collection. Diselect all regions.
		/// </summary>
		/// <param name="collection">Collection of PixRegion to add.</param>
		public void AddRange(IEnumerable<PixRegion> collection)
		{
			if (collection == null)
				throw new ArgumentNullException("collection");

			if (PixViewTracer.Trace.Enabled())
				PixViewTracer.Trace.Info("Add new region's collection");

			foreach (PixRegion region in collection)
				AddNewRegion(region);
			this.Select(null);
		}

		/// <summary>
		/// Remove region from the region collection.
		/// </summary>
		/// <param name="region">PixRegion to remove.</param>
		public void Remove(PixRegion region)
		{
			if (region == null)
				throw new ArgumentNullException("region");

			if (PixViewTracer.Trace.Enabled())
				PixViewTracer.Trace.Info("Remove region from the collection");

			LinkedListNode<PixRegion> nodeToRemove = m_Regions.Find(region);
			if (nodeToRemove != null)
			{
				// The union is taken before removal, while the removed region still counts toward
				// the area to repaint.
				Rectangle invalidateRect = GetAllRegionsInvalidateRect();
				m_Regions.Remove(nodeToRemove);
				region.RectangleChanged -= RectangleChanged;
				InvalidateRegion(invalidateRect);

				CheckMouseCursorPosition(AssociatedView.GetMousePosition());
			}
		}

		/// <summary>
		/// Select region. Others diselect.
		/// </summary>
		/// <param name="region">Region to select, or null to deselect all regions.</param>
		public void Select(PixRegion region)
		{
			if (PixViewTracer.Trace.Enabled())
				PixViewTracer.Trace.Info("Select region");

			m_ActiveRegion = region;
			foreach (PixRegion reg in m_Regions)
				if (reg != region && reg.State != PixRegion.RegionState.None)
				{
					reg.State = PixRegion.RegionState.None;
					InvalidateRegion(this.GetRegionInvalidateRect(reg));
				}
			if (m_ActiveRegion != null)
			{
				// Moving the active region to the head makes it the first one hit-tested and,
				// since drawing runs from last to first, the one painted on top.
				m_Regions.Remove(m_ActiveRegion);
				m_Regions.AddFirst(m_ActiveRegion);
				if (m_ActiveRegion.State == PixRegion.RegionState.None)
					m_ActiveRegion.State = PixRegion.RegionState.Selected;
				if (m_ActiveRegion != null)
					InvalidateRegion(this.GetRegionInvalidateRect(m_ActiveRegion));
			}
		}

		/// <summary>
		/// Send redesign event for all PixView.
		/// </summary>
		private void InvalidateRegion(Rectangle invalidateRect)
		{
			if (AssociatedView != null)
				AssociatedView.Invalidate(invalidateRect);
		}

		/// <summary>
		/// Get invalidate rect for all regions.
		/// </summary>
		/// <returns>Invalidate rectangle.</returns>
		private Rectangle GetAllRegionsInvalidateRect()
		{
			// The union starts from an empty rectangle at the origin, so the result always
			// contains the point 0,0.
			Rectangle invRect = new Rectangle();
			foreach (PixRegion reg in m_Regions)
				 invRect = Rectangle.Union(invRect, this.GetRegionInvalidateRect(reg));

			return invRect;
		}

		/// <summary>
		/// Get invalidate rect of region.
		/// </summary>
		/// <param name="reg">PixRegion which need to get it's invalidate rect.</param>
		/// <returns>Invalidate rectangle of region.</returns>
		private Rectangle GetRegionInvalidateRect(PixRegion reg)
		{
			if (reg != null)
				return reg.DrawingStrategy.GetInvalidateRect(AssociatedView);
			else
				return Rectangle.Empty;
		}

		/// <summary>
		/// Event handler, uses when rectangle is changed.
		/// </summary>
		/// <param name="sender">The origin of the event.</param>
		/// <param name="e">Event information.</param>
		private void RectangleChanged(object sender, RegionRectangleChangedEventArgs e)
		{
			PixRegion reg = (PixRegion)sender;
			reg.UpdateClientRectangle(this.AssociatedView);
			InvalidateRegion(this.GetRegionInvalidateRect(reg));
		}

		/// <summary>
		/// Draw all regions.
		/// </summary>
		/// <param name="e">Paint event information.</param>
		private void Draw(PaintEventArgs e)
		{
			// Painting runs from the tail so the head, the selected region, is drawn last and
			// stays on top.
			for (LinkedListNode<PixRegion> reg = m_Regions.Last;
				reg != null;
				reg = reg.Previous)
			{
				Rectangle invalidateRect = reg.Value.DrawingStrategy.
					GetInvalidateRect(AssociatedView);
				if (e.ClipRectangle.IntersectsWith(invalidateRect))
					reg.Value.DrawingStrategy.Draw(AssociatedView, e.Graphics);
			}
		}

		/// <summary>
		/// Add new PixRegion to region collection.
		/// </summary>
		/// <param name="region">PixRegion that need to add.</param>
		private void AddNewRegion(PixRegion region)
		{
			m_Regions.AddFirst(region);
			region.RectangleChanged += RectangleChanged;
		}

		/// <summary>
		/// Change region with moving or resizing.
		/// </summary>
		/// <param name="region">Region to change.</param>
		/// <param name="offset">Screen point that cursor offset relative old pos.</param>
		/// <param name="cursorType">Enlargement direction.</param>
		/// <returns>True, if region changed. false - otherwise.</returns>
		private bool ChangeRegion(PixRegion region, Point offset, CursorPosition cursorType)
		{
			switch (region.State)
			{
				case PixRegion.RegionState.None:
				case PixRegion.RegionState.Selected:
					//cursor moves over resize corners.
					return SetNewCursor(cursorType);
				case PixRegion.RegionState.Resizing:
					if (m_AllowResize)
					{
						bool cancel = false;
						// RegionChanged is raised even when a handler cancels, and the method
						// still reports the region as changed.
						OnRegionChanging(region, ref cancel);
						if (!cancel)
							ResizeRegion(region, offset);
						OnRegionChanged(region);
						return true;
					}
					break;
				case PixRegion.RegionState.Moving:
					if (m_AllowMove)
					{
						bool cancel = false;
						OnRegionChanging(region, ref cancel);
						if (!cancel)
							this.MoveRegion(region, offset);
						OnRegionChanged(region);
						return true;
					}
					break;
				default:
					break;
			}
			return false;
		}

		/// <summary>
		/// Resize region.
		/// </summary>
		/// <param name="region">Region for resize.</param>
		/// <param name="offset">offset of cursor comparing to cursor's first position</param>
		private void ResizeRegion(PixRegion region, Point offset)
		{
			// CursorPosition values run clockwise in steps of one per 45 degrees, so a quarter
			// turn is two steps; this maps the handle grabbed on screen back to the page edge it
			// moves. Example: TopLeft grabbed at Clockwise90 becomes TopLeft minus 2, wrapped into
			// 0..7.
			int dir = (int)m_ResizeDirection;
			CursorPosition resize = m_ResizeDirection;
			// The new rectangle always starts from the page rectangle saved at the first move of
			// this drag, with the total offset from the press point, so rounding never accumulates
			// between moves.
			Rectangle rect = m_OldPageRect;
			switch (AssociatedView.Orientation)
			{
				case PixOrientation.Clockwise90:
				case PixOrientation.MirroredClockwise90:
					dir -= 2;
					break;
				case PixOrientation.Clockwise180:
				case PixOrientation.MirroredClockwise180:
					dir -= 4;
					break;
				case PixOrientation.Counterclockwise90:
				case PixOrientation.MirroredCounterclockwise90:
					dir -= 6;
					break;
				default:
					break;
			}
			// Adding 8 keeps the rotated direction inside the eight handle values after the
			// subtraction goes negative.
			if (dir < 0)
				dir += 8;
			resize = (CursorPosition)dir;

			//reflect for mirrored orientation.
			ReflectResizeDirectionIfNeeded(ref resize);

			//Calculate new page rectangle.
			switch (resize)
			{
				case CursorPosition.Left:
					rect.Width -= offset.X;
					rect.X += offset.X;
					break;
				case CursorPosition.Right:
					rect.Width += offset.X;
					break;
				case CursorPosition.Top:
					rect.Height -= offset.Y;
					rect.Y += offset.Y;
					break;
				case CursorPosition.Bottom:
					rect.Height += offset.Y;
					break;
				case CursorPosition.TopLeft:
					rect.Height -= offset.Y;
					rect.Y += offset.Y;
					rect.Width -= offset.X;
					rect.X += offset.X;
					break;
				case CursorPosition.TopRight:
					rect.Height -= offset.Y;
					rect.Y += offset.Y;
					rect.Width += offset.X;
					break;
				case CursorPosition.BottomLeft:
					rect.Height += offset.Y;
					rect.Width -= offset.X;
					rect.X += offset.X;
					break;
				case CursorPosition.BottomRight:
					rect.Height += offset.Y;
					rect.Width += offset.X;
					break;
			}

			//if image rectangle's not contain new region client rectangle - repair
			if (!AssociatedView.ImageZone.Contains(AssociatedView.PageToClient(rect)))
			{
				// Normalizing first matters because Intersect on a rectangle with negative size
				// would not give the dragged area.
				rect = PixRegion.RepairRectIfNeeded(rect);

				Rectangle imageRect = new Rectangle(0, 0, AssociatedView.Image.Width, AssociatedView.Image.Height);
				rect.Intersect(imageRect); 
			}

			SetNewRegionRect(region, rect);
		}


		/// <summary>
		/// Move region.
		/// </summary>
		/// <param name="region">Region for move.</param>
		/// <param name="offset">Offset of cursor comparing to cursor's first position.</param>
		private void MoveRegion(PixRegion region, Point offset)
		{
			Rectangle rect = m_OldPageRect;
			rect.Offset(offset);
			// Clamping keeps the size fixed and only shifts the position, so a region wider than
			// the image still ends up with its right edge past the image.
			if (!AssociatedView.ImageZone.Contains(AssociatedView.PageToClient(rect)))
			{
				//restrict position
				if (rect.Left < 0)
					rect.X = 0;
				if (rect.Right > AssociatedView.Image.Width)
					rect.X = AssociatedView.Image.Width - rect.Width;
				if (rect.Top < 0)
					rect.Y = 0;
				if (rect.Bottom > AssociatedView.Image.Height)
					rect.Y = AssociatedView.Image.Height - rect.Height;
			}
			SetNewRegionRect(region, rect);
		}

		/// <summary>
		/// Set new region rectangle.
		/// </summary>
		/// <param name="region">Region for set new rectangle.</param>
		/// <param name="pageRect">New rectangle of region</param>
		private void SetNewRegionRect(PixRegion region, Rectangle pageRect)
		{
			// Writing only on a real change avoids repaints and RectangleChanged notifications
			// while the pointer is still.
			if (region.PageRectangle != pageRect)
			{
				region.PageRectangle = pageRect;
				AssociatedView.Invalidate(region.DrawingStrategy.GetInvalidateRect(AssociatedView));
			}
		}

		/// <summary>
		/// Reflect resize direction if needed for mirrored orientation.
		/// </summary>
		/// <param name="resizeDirection"></param>
		private void ReflectResizeDirectionIfNeeded(ref CursorPosition resizeDirection)
		{
			switch (AssociatedView.Orientation)
			{
				case PixOrientation.Mirrored:
				case PixOrientation.MirroredClockwise180:
					if (Swap<CursorPosition>(ref resizeDirection, CursorPosition.Left, CursorPosition.Right))
						return;
					if (Swap<CursorPosition>(ref resizeDirection, CursorPosition.TopLeft, CursorPosition.TopRight))
						return;
					Swap<CursorPosition>(ref resizeDirection, CursorPosition.BottomLeft, CursorPosition.BottomRight);
					break;
				case PixOrientation.MirroredClockwise90:
				case PixOrientation.MirroredCounterclockwise90:
					if (Swap<CursorPosition>(ref resizeDirection, CursorPosition.TopLeft, CursorPosition.BottomLeft))
						return;
					if (Swap<CursorPosition>(ref resizeDirection, CursorPosition.TopRight, CursorPosition.BottomRight))
						return;
					Swap<CursorPosition>(ref resizeDirection, CursorPosition.Top, CursorPosition.Bottom);
					break;
			}
		}

		/// <summary>
		/// Swaps items if one of them equal to value
		/// </summary>
		private static bool Swap<T>(ref T value, T one, T two) where T : struct
		{
			// Returns true only on a swap, so the caller stops after the first matching pair and
			// does not swap twice.
			if (value.Equals(one))
				value = two;
			else
				if (value.Equals(two))
				value = one;
			else
				return false;

			return true;
		}

		/// <summary>
		/// Send appropriate event to PixRegion
		/// </summary>
		/// <param name="cursorType">Cursor's position relative to the region</param>
		private void SendEventToRegion(CursorPosition cursorType)
		{
			PixRegion.RegionEvent ev = PixRegion.RegionEvent.FreeAreaClicked;
			switch (cursorType)
			{
				case CursorPosition.TopLeft:
				case CursorPosition.Top:
				case CursorPosition.TopRight:
				case CursorPosition.Right:
				case CursorPosition.BottomRight:
				case CursorPosition.Bottom:
				case CursorPosition.BottomLeft:
				case CursorPosition.Left:
					m_ResizeDirection = cursorType;
					ev = PixRegion.RegionEvent.ResizeRectClicked;
					break;
				case CursorPosition.Move:
					ev = PixRegion.RegionEvent.RegionClicked;
					break;
				case CursorPosition.Default:
					ev = PixRegion.RegionEvent.FreeAreaClicked;
					break;
			}

			if (m_ActiveRegion != null)
				m_ActiveRegion.ReceiveMouseEvent(ev);
		}

		#region members
		private Timer m_ScrollingTimer = new Timer();
		private MouseEventArgs m_ScrollingLocation;

		//allowed operations
		private bool m_AllowResize = true;
		private bool m_AllowMove = true;
		private bool m_AllowCreate = true;
		private bool m_AllowChangeCursor = true;
		private bool m_IsResizeForCreating;

		//regions
		private LinkedList<PixRegion> m_Regions = new LinkedList<PixRegion>();
		private PixRegion m_TransparentRegion;
		private PixRegion m_ActiveRegion;

		//mouse tracking
		private Point m_DownPosition;
		private Rectangle m_OldPageRect;
		private CursorPosition m_ResizeDirection;
		#endregion
	}
}
