/*
 * A small owned form shows a scaled-down copy of the PixView's image with a dotted red rectangle
 * marking the part of the image that the view currently shows, and it keeps that rectangle and the
 * view's scroll position in sync in both directions. The view pushes changes through two events: a
 * transformer change supplies a new image and transformer, which refits the thumbnail to the
 * client area, and a rectangle change recomputes the marker from the view's scroll values.
 * Dragging the marker works the other way and writes new scroll values into the view. Both
 * conversions use the ratio between the view's scale and this window's fit scale.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZaldeRix.PixCore;
using ZaldeRix.PixImaging;

namespace ZaldeRix.WinControls {
  public class PixPanWindow: Form {
    /// <summary>
    /// View whose scroll position this window both mirrors and drives.
    /// </summary>
    private ZaldeRix.WinControls.PixView m_View;

    private ZaldeRix.PixImage m_Image;

    /// <summary>
    /// Holds the scale and orientation used to build the thumbnail; UpdateSize overwrites its scale
    /// with the fit-to-window scale.
    /// </summary>
    private PixImageTransformer m_ImageTransformer = new PixImageTransformer();

    /// <summary>
    /// Marker rectangle in this window's client coordinates; the initial 50x50 is replaced once
    /// UpdatePanRect runs.
    /// </summary>
    private Rectangle m_PanRect = new Rectangle(0, 0, 50, 50);
    private Pen m_PanRectPen = new Pen(Color.Red, 2);

    /// <summary>
    /// Last mouse position seen during a drag; Point.Empty also serves as the "no drag in progress"
    /// marker.
    /// </summary>
    private Point m_ptStart;
    /// <summary>
    /// Size of the current thumbnail, used as the bounds the marker may not be dragged past.
    /// </summary>
    private Size m_PanImageSize;
    /// <summary>
    /// Thumbnail built from m_Image; it is disposed and rebuilt on every UpdatePanImage.
    /// </summary>
    private PixImage m_PanImage;

    System.ComponentModel.IContainer components;

    public PixPanWindow(ZaldeRix.WinControls.PixView view) {
      m_View = view;
      InitializeComponent();
      m_PanRectPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
      m_View.PanWindowRectangleChanged += new System.EventHandler(ViewPanWindowRectangleChanged);
      m_View.PanWindowTransformerChanged +=
        new EventHandler<PanWindowTransformerChangedEventArgs>(ViewPanWindowTransformerChanged);
      // The refresh is requested only after both handlers are attached, so any events it raises
      // reach this window.
      m_View.UpdateView();
      if (m_View.ParentForm != null) {
        // Making this an owned form keeps it tied to the view's form, so it is minimized and
        // closed along with that form.
        m_View.ParentForm.AddOwnedForm(this);
      }
    }

    private void ViewPanWindowTransformerChanged(
      object sender, PanWindowTransformerChangedEventArgs e)
    {
      // UpdateSize writes its own scale into this window's transformer, so the view's transformer
      // is cloned rather than shared.
      ImageTransformer = e.Transformer.Clone();
      Image = e.Image;
    }

    private void ViewPanWindowRectangleChanged(object sender, System.EventArgs e) {
      UpdatePanRect();
    }

    public ZaldeRix.PixImage Image {
      get { return m_Image; }

      set {
        m_Image = value;
        UpdateSize();
      }
    }

    public PixImageTransformer ImageTransformer {
      get { return m_ImageTransformer; }

      set {
        m_ImageTransformer = value;
        UpdateSize();
      }
    }

    public Rectangle PanRect {
      get { return m_PanRect; }
    }

    public Pen PanRectPen {
      get { return m_PanRectPen; }

      set {
        m_PanRectPen = value;
        Invalidate(m_PanRect);
      }
    }

    protected override void OnPaint(PaintEventArgs e) {
      System.Drawing.Graphics grfx = e.Graphics;
      if (m_Image != null) {
        // The thumbnail is drawn at the top-left at its own size, so marker coordinates match
        // thumbnail pixels.
        m_PanImage.Draw(grfx, new Rectangle(Point.Empty, m_PanImage.Size));
        grfx.DrawRectangle(m_PanRectPen, m_PanRect);
      }
    }

    protected override void OnMouseDown(MouseEventArgs e) {
      // A drag starts only when the press lands inside the marker; capturing the mouse keeps move
      // events arriving after the pointer leaves the form.
      if (m_PanRect.Contains(e.Location)) {
        Capture = true;
        m_ptStart = e.Location;
        Cursor = Cursors.SizeAll;
      }
      base.OnMouseDown(e);
    }

    protected override void OnMouseMove(MouseEventArgs e) {
      if (!m_ptStart.IsEmpty) {
        Rectangle rect = m_PanRect;
        int xShift = e.Location.X - m_ptStart.X;
        // Each axis is clamped on its own: a move that would push the marker outside the thumbnail
        // drops only that axis. For example, with X=10 and a mouse move of -15, X would become -5,
        // so xShift becomes 0 while the vertical shift still applies.
        if (((rect.X + xShift) < 0) || ((rect.Right + xShift) > m_PanImageSize.Width)) {
          xShift = 0;
        }

        int yShift = e.Location.Y - m_ptStart.Y;
        if (((rect.Y + yShift) < 0) || ((rect.Bottom + yShift) > m_PanImageSize.Height)) {
          yShift = 0;
        }

        rect.Offset(xShift, yShift);
        // The start point advances even when a shift was dropped, so the refused distance is not
        // applied on the next move.
        m_ptStart = e.Location;

        SetNewPanRect(rect);
        UpdateView();
      } else {
        // When no drag is active, only the cursor changes, giving hover feedback over the marker.
        Cursor = m_PanRect.Contains(e.Location.X, e.Location.Y) ?
                    Cursors.SizeAll : Cursors.Default;
      }
      base.OnMouseMove(e);
    }

    protected override void OnMouseUp(MouseEventArgs e) {
      if (!m_ptStart.IsEmpty) {
        Capture = false;
        m_ptStart = Point.Empty;
        Cursor = Cursors.Default;
      }
      base.OnMouseUp(e);
    }

    protected override void OnResize(EventArgs e) {
      // A new client size changes the fit scale, so the marker must be recomputed after the
      // thumbnail.
      UpdateSize();
      UpdatePanRect();
      base.OnResize(e);
    }

    protected override void OnFormClosing(FormClosingEventArgs e) {
      // Only user-initiated closes are turned into a hide, so the window can be shown again; other
      // close reasons go through.
      if (e.CloseReason == CloseReason.UserClosing) {
        e.Cancel = true;
        Hide();
      }
    }

    private void UpdateSize() {
      if (m_Image != null) {
        // The fit scale is the smaller of the height and width ratios, applied to both axes so the
        // whole oriented image fits with its aspect kept. For example, a 236x250 client and a
        // 1000x500 image give 236/1000 and 250/500, so 236/1000 is used.
        Scaling scale = m_ImageTransformer.Scale;
        Size sz = PixView.GetOrientedImageSize(m_Image, m_ImageTransformer.Orientation);
        Rational ratioHeight = new ZaldeRix.PixCore.Rational(this.ClientSize.Height, sz.Height);
        Rational ratioWidth = new ZaldeRix.PixCore.Rational(this.ClientSize.Width, sz.Width);
        scale.XScale = scale.YScale = (ratioHeight < ratioWidth) ? ratioHeight : ratioWidth;
        m_ImageTransformer.Scale = scale;
        // A zero ratio comes from a zero client dimension; the scale is still stored, but the
        // thumbnail is not rebuilt.
        if ((scale.XScale == (Rational)0) || (scale.YScale == (Rational)0)) {
          return;
        }
        UpdatePanImage();
        Invalidate();
      }
    }

    private void UpdatePanImage() {
      if ((m_Image != null) && (this.ClientRectangle.Width != 0) &&
          (this.ClientRectangle.Height != 0)) {
        if (m_PanImage != null) {
          m_PanImage.Dispose();
        }
        // The thumbnail is produced with the current transformer, and its size becomes the drag
        // bounds.
        m_PanImage = m_Image.Clone(m_ImageTransformer);
        m_PanImageSize = m_PanImage.Size;
      }
    }

    private void UpdateView() {
      Scaling panViewScale = m_View.Scale;
      Scaling panWindowScale = m_ImageTransformer.Scale;
      // The ratio of view scale to window scale converts thumbnail pixels into view scroll units.
      // For example, a view scale of 1 and a window scale of 1/4 give a ratio of 4, so a marker
      // Left of 30 becomes a scroll value of 120, capped at the scrollbar Maximum.
      double ratioWidth = (double)panViewScale.XScale / (double)panWindowScale.XScale;
      double ratioHeight = (double)panViewScale.YScale / (double)panWindowScale.YScale;
      int newX = (int)(m_PanRect.Left * ratioWidth);
      int newY = (int)(m_PanRect.Top * ratioHeight);
      m_View.HorizontalScroll.Value = newX <= m_View.HorizontalScroll.Maximum ?
                                      newX : m_View.HorizontalScroll.Maximum;
      m_View.VerticalScroll.Value = newY <= m_View.VerticalScroll.Maximum ?
                                      newY : m_View.VerticalScroll.Maximum;
      m_View.Invalidate();
    }

    private void UpdatePanRect() {
      Scaling panWindowScale = ImageTransformer.Scale;
      // This is the inverse of the ratio in UpdateView. The marker takes its position from the
      // scroll values and its size from the view's client area; at a ratio of 0.25, an 800x600
      // view gives a 200x150 marker.
      double ratioWidth = (double)panWindowScale.XScale / (double)m_View.Scale.XScale;
      double ratioHeight = (double)panWindowScale.YScale / (double)m_View.Scale.YScale;
      SetNewPanRect(new Rectangle((int)(m_View.HorizontalScroll.Value * ratioWidth),
        (int)(m_View.VerticalScroll.Value * ratioHeight),
        (int)(m_View.ClientRectangle.Width * ratioWidth),
        (int)(m_View.ClientRectangle.Height * ratioHeight)));
    }

    private void SetNewPanRect(Rectangle value) {
      // Both the old and the new areas are invalidated, each inflated by the pen width, so the
      // stroke drawn on the rectangle's edge is fully erased and redrawn.
      Rectangle oldRect = m_PanRect;
      oldRect.Inflate((int)m_PanRectPen.Width, (int)m_PanRectPen.Width);
      m_PanRect = value;
      Invalidate(oldRect);
      oldRect = m_PanRect;
      oldRect.Inflate((int)m_PanRectPen.Width, (int)m_PanRectPen.Width);
      Invalidate(oldRect);
    }

    protected override void Dispose(bool disposing) {
      if (disposing) {
        if (components != null) {
          components.Dispose();
        }
        // The transformer and pen are owned by this form and released with it.
        m_ImageTransformer.Dispose();
        m_PanRectPen.Dispose();
      }

      base.Dispose(disposing);
    }

    /// <summary>
    /// Double buffering avoids flicker while the marker is dragged; the window is fixed as a small
    /// tool window with no icon or taskbar entry.
    /// </summary>
    private void InitializeComponent() {
      this.SuspendLayout();

      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(236, 250);
      this.DoubleBuffered = true;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "PixPanWindow";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;

      this.ResumeLayout(false);
    }
  }
}
