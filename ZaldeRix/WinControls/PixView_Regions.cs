/*
 * A rectangular region on a page can be selected, moved and resized in a PixView; it reports each
 * change through events. PixRegion keeps its rectangle in page coordinates and runs a small state
 * machine fed by ReceiveMouseEvent, and each state or rectangle change raises StateChanged or
 * RectangleChanged. Drawing and hit-testing are delegated to a PixRegionDrawingStrategy bound to
 * that same region. When the strategy reports a change in appearance, the region re-raises
 * RectangleChanged with its current rectangle so listeners repaint. MousePosition carries one
 * point in both client and page coordinates for the strategy's CheckCursor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZaldeRix.PixCore;

namespace ZaldeRix.WinControls {
  public class RegionStateChangedEventArgs : EventArgs {
    private PixRegion.RegionState m_State;

    public RegionStateChangedEventArgs(PixRegion.RegionState state) {
      m_State = state;
    }

    public PixRegion.RegionState State {
      get { return m_State; }
      set { m_State = value; }
    }
  }

  public class RegionRectangleChangedEventArgs : EventArgs {
    private System.Drawing.Rectangle m_Rect;
    public RegionRectangleChangedEventArgs(System.Drawing.Rectangle rect) {
      m_Rect = rect;
    }

    public System.Drawing.Rectangle NewRectangle {
      get { return m_Rect; }
      set { m_Rect = value; }
    }
  }

  public class PixRegion {
    /// <summary>
    /// Mouse inputs from the view that drive the region's state machine.
    /// </summary>
    public enum RegionEvent { ResizeRectClicked, RegionClicked, FreeAreaClicked,
      MouseButtonReleased }

    public enum RegionState { None, Selected, Moving, Resizing }

    public event EventHandler<RegionStateChangedEventArgs> StateChanged;
    public event EventHandler<RegionRectangleChangedEventArgs> RectangleChanged;

    /// <summary>
    /// Client-coordinate copy of the rectangle; Rectangle.Empty means it has not been computed yet.
    /// Move, Resize and the setters leave it untouched, and it changes only in
    /// UpdateClientRectangle.
    /// </summary>
    private Rectangle m_CachedClientRect;
    /// <summary>
    /// Page coordinates; while resizing, the width or height can be negative until
    /// RepairRectIfNeeded normalizes it.
    /// </summary>
    private Rectangle m_Rect;
    private RegionState m_State;
    private PixRegionDrawingStrategy m_DrawingStrategy;

    public PixRegion(Rectangle pageRect) {
      m_Rect = pageRect;
      m_State = RegionState.None;
      // Every region starts with a solid-colour strategy bound to itself.
      m_DrawingStrategy = new SolidColorDrawingStrategy(this);
      m_DrawingStrategy.DrawingStrategyChanged +=
        new System.EventHandler(DrawingStrategyChanged);
    }

    public RegionState State {
      get { return m_State; }
      internal set {
        // The setter raises StateChanged only on a real change, whereas the transitions in
        // ReceiveMouseEvent call SetNewState directly.
        if (m_State != value) {
          SetNewState(value);
        }
      }
    }

    public PixRegionDrawingStrategy DrawingStrategy {
      get { return m_DrawingStrategy; }
      set {
        if (value == null) {
          throw new ArgumentNullException("value");
        }
        // The strategy must belong to this region, because Draw reads its Region's state to decide
        // whether to draw corners.
        if (value.Region != this) {
          throw new PixException(Properties.Resources.InvalidDrawingStrategy);
        }
        // The handler is detached from the old strategy so its later changes stop re-raising
        // events here; the closing OnRectChanged lets listeners repaint with the new look.
        if(m_DrawingStrategy != null) {
          m_DrawingStrategy.DrawingStrategyChanged -=
            new System.EventHandler(DrawingStrategyChanged);
        }
        m_DrawingStrategy = value;
        m_DrawingStrategy.DrawingStrategyChanged +=
          new System.EventHandler(DrawingStrategyChanged);
        OnRectChanged(m_Rect);
      }
    }
    
    public Rectangle PageRectangle {
      // The getter and the setter's event both use the normalized rectangle, while m_Rect itself
      // keeps the raw value as assigned.
      get { return RepairRectIfNeeded(m_Rect); }
      set {
        if (PixViewTracer.Trace.Enabled()) { PixViewTracer.Trace.Info("Set new region page rectangle: {0}", value); }
        m_Rect = value;
        OnRectChanged(PageRectangle);
      }
    }
    
    public Point Location {
      // Unlike PageRectangle, the Location, Move and Resize paths raise RectangleChanged with the
      // raw, possibly unnormalized, rectangle.
      get { return m_Rect.Location; }
      set {
        if (PixViewTracer.Trace.Enabled()) { PixViewTracer.Trace.Info("Set new region location: {0}", value); }
        m_Rect.Location = value;
        OnRectChanged(m_Rect);
      }
    }

    protected void OnStateChanged(RegionState newState) {
      if (PixViewTracer.Trace.Enabled()) { PixViewTracer.Trace.Info("PixRegion.StateChanged event fires"); }
      if (StateChanged != null) {
        StateChanged(this, new RegionStateChangedEventArgs(newState));
      }
    }

    protected void OnRectChanged(System.Drawing.Rectangle newRect) {
      if (PixViewTracer.Trace.Enabled()) { PixViewTracer.Trace.Info("PixRegion.RectChanged event fires"); }
      if (RectangleChanged != null) {
        RectangleChanged(this, new RegionRectangleChangedEventArgs(newRect));
      }
    }

    internal void ReceiveMouseEvent(RegionEvent regionEvent) {
      if (PixViewTracer.Trace.Enabled()) {
        PixViewTracer.Trace.Info("Mouse event is received: {0}", regionEvent);
      }
      // In None or Selected, a region click starts Moving and a resize-handle click starts
      // Resizing. In Moving or Resizing, a click on free area returns to None and a button release
      // returns to Selected. Every other pair of state and event is ignored.
      switch(m_State) {
      case RegionState.Selected:
      case RegionState.None:
        if(regionEvent == RegionEvent.RegionClicked) {
          SetNewState(RegionState.Moving);
        } else if(regionEvent == RegionEvent.ResizeRectClicked) {
          SetNewState(RegionState.Resizing);
        }
        break;
        
      case RegionState.Resizing:
        if(regionEvent == RegionEvent.FreeAreaClicked) {
          SetNewState(RegionState.None);
        } else if(regionEvent == RegionEvent.MouseButtonReleased) {
          // The stored rectangle is normalized before StateChanged fires, so handlers see the
          // repaired value; no RectangleChanged is raised for this.
          m_Rect = RepairRectIfNeeded(m_Rect);
          SetNewState(RegionState.Selected);
        }
        break;
        
      case RegionState.Moving:
        if(regionEvent == RegionEvent.FreeAreaClicked) {
          SetNewState(RegionState.None);
        } else if(regionEvent == RegionEvent.MouseButtonReleased) {
          SetNewState(RegionState.Selected);
        }
        break;
      }
    }
    
    public void Move(Point position) {
      if (PixViewTracer.Trace.Enabled()) { PixViewTracer.Trace.Info("Move region to the position: {0}", position); }
      m_Rect.Location = position;
      OnRectChanged(m_Rect);
    }
    
    public void Move(int offsetX, int offsetY) {
      if (PixViewTracer.Trace.Enabled()) { PixViewTracer.Trace.Info("Move region to offset: {0}, {1}", offsetX, offsetY); }
      m_Rect.Offset(offsetX, offsetY);
      OnRectChanged(m_Rect);
    }

    public void Resize(Size size) {
      if (PixViewTracer.Trace.Enabled()) { PixViewTracer.Trace.Info("New size of the region: {0}", size); }
      m_Rect.Size = size;
      OnRectChanged(m_Rect);
    }

    public Rectangle GetClientRectangle(PixView view) {
      // The value is computed lazily on the first call; a cached rectangle equal to Empty is
      // recomputed on every call.
      if (m_CachedClientRect == Rectangle.Empty) {
        UpdateClientRectangle(view);
      }
      return m_CachedClientRect;
    }

    internal void UpdateClientRectangle(PixView view) {
      if(view == null) {
        throw new ArgumentNullException("view");
      }
      m_CachedClientRect = view.PageToClient(m_Rect);
    }

    internal static Rectangle RepairRectIfNeeded(Rectangle rect) {
      // A negative extent is flipped while keeping the covered area. For example, X=50 with
      // Width=-20 spans 30..50, so it becomes X=30, Width=20.
      if (rect.Height < 0) {
        rect.Height = Math.Abs(rect.Height);
        rect.Y -= rect.Height;
      }
      if (rect.Width < 0) {
        rect.Width = Math.Abs(rect.Width);
        rect.X -= rect.Width;
      }
      return rect;
    }

    private void SetNewState(RegionState newState) {
      if (PixViewTracer.Trace.Enabled()) { PixViewTracer.Trace.Info("Set new state to the region: {0}", newState); }
      m_State = newState;
      OnStateChanged(newState);
    }

    private void DrawingStrategyChanged(object sender, EventArgs e) {
      OnRectChanged(m_Rect);
    }
  }
  
  /// <summary>
  /// The same mouse point in both the view's client coordinates and page coordinates.
  /// </summary>
  public struct MousePosition {
    private Point m_ClientCoords;
    private Point m_PageCoords;

    public Point ClientCoordinates {
      get { return m_ClientCoords; }
      set { m_ClientCoords = value; }
    }

    public Point PageCoordinates {
      get { return m_PageCoords; }
      set { m_PageCoords = value; }
    }
  }

  /// <summary>
  /// Subclasses supply hit-testing, invalidation area and the drawing of the body and corners; the
  /// base Draw decides when corners appear.
  /// </summary>
  public abstract class PixRegionDrawingStrategy {
    public event EventHandler DrawingStrategyChanged;

    private PixRegion m_Region;

    protected PixRegionDrawingStrategy(PixRegion region) {
      m_Region = region;
    }

    public PixRegion Region { get { return m_Region; } }

    public abstract CursorPosition CheckCursor(PixView view, MousePosition position);
    protected abstract void DrawCorners(PixView view, Graphics graphics);
    protected abstract void DrawRegion(PixView view, Graphics graphics);
    public abstract Rectangle GetInvalidateRect(PixView view);

    /// <summary>
    /// Subclasses raise this when their appearance changes; the owning region turns it into
    /// RectangleChanged.
    /// </summary>
    protected void OnDrawingStrategyChanged() {
      if (DrawingStrategyChanged != null) {
        DrawingStrategyChanged(this, EventArgs.Empty);
      }
    }

    internal virtual void Draw(PixView view, Graphics graphics) {
      if (PixViewTracer.Trace.Enabled()) { PixViewTracer.Trace.Info("Draw region..."); }
      if(graphics == null) {
        throw new System.ArgumentNullException("graphics");
      }
      DrawRegion(view, graphics);
      // Corners are drawn after the body, so they sit on top of it, and only while the region is
      // Selected.
      DrawCornersIfNeeded(view, graphics);
    }

    private void DrawCornersIfNeeded(PixView view, Graphics graphics) {
      if (m_Region.State == PixRegion.RegionState.Selected) {
        DrawCorners(view, graphics);
      }
    }
  }
}
