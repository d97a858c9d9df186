using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZaldeRix.PixIp.Dialogs
{
    /// <summary>
    /// Carries the edited curve of a CurvesControl.
    /// </summary>
    public class PolynomialChangedEventArgs : EventArgs
    {
        private readonly LagranzhPolynomial m_Polynomial;

        public PolynomialChangedEventArgs(LagranzhPolynomial polynomial)
        {
            m_Polynomial = polynomial;
        }

        public LagranzhPolynomial Polynomial
        {
            get { return m_Polynomial; }
        }
    }

    /// <summary>
    /// Tone-curve editor: shows the curve from input (left to right) to output (bottom to top)
    /// intensity over a grid, with its control points. Dragging a point moves it, clicking beside
    /// the points adds one, a right click removes one (the two ends stay). Each finished edit
    /// raises OnPolynomialChanged.
    /// </summary>
    public class CurvesControl : UserControl
    {
        private const int AreaMargin = 5;
        private const int PointSize = 6;
        /// <summary>
        /// The smallest distance in X between two points, so that the interpolation stays defined.
        /// </summary>
        private const float MinPointDistance = 0.02f;

        private LagranzhPolynomial m_Polynomial = LagranzhPolynomial.FromCoefficients(new double[] { 0, 1 });
        private int m_DragIndex = -1;

        public event EventHandler<PolynomialChangedEventArgs> OnPolynomialChanged;

        public CurvesControl()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
            BackColor = SystemColors.Window;
        }

        /// <summary>
        /// The curve shown and edited.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public LagranzhPolynomial Polynomial
        {
            get { return m_Polynomial; }
            set
            {
                m_Polynomial = value;
                Invalidate();
            }
        }

        private RectangleF Area
        {
            get { return new RectangleF(AreaMargin, AreaMargin, Math.Max(1, ClientSize.Width - 2 * AreaMargin), Math.Max(1, ClientSize.Height - 2 * AreaMargin)); }
        }

        private PointF ToClient(double x, double y)
        {
            RectangleF area = Area;
            y = Math.Max(0, Math.Min(1, y));
            return new PointF(area.Left + (float)x * area.Width, area.Bottom - (float)y * area.Height);
        }

        private PointF FromClient(Point point)
        {
            RectangleF area = Area;
            float x = Math.Max(0, Math.Min(1, (point.X - area.Left) / area.Width));
            float y = Math.Max(0, Math.Min(1, (area.Bottom - point.Y) / area.Height));
            return new PointF(x, y);
        }

        private int FindPoint(Point point)
        {
            for (int i = 0; i < m_Polynomial.Points.Count; ++i)
            {
                PointF p = ToClient(m_Polynomial.Points[i].X, m_Polynomial.Points[i].Y);
                if (Math.Abs(p.X - point.X) <= PointSize && Math.Abs(p.Y - point.Y) <= PointSize)
                    return i;
            }
            return -1;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            RectangleF area = Area;

            using (Pen gridPen = new Pen(SystemColors.ControlLight))
            {
                for (int i = 0; i <= 4; ++i)
                {
                    g.DrawLine(gridPen, area.Left + i * area.Width / 4, area.Top, area.Left + i * area.Width / 4, area.Bottom);
                    g.DrawLine(gridPen, area.Left, area.Top + i * area.Height / 4, area.Right, area.Top + i * area.Height / 4);
                }
                gridPen.DashStyle = DashStyle.Dash;
                g.DrawLine(gridPen, area.Left, area.Bottom, area.Right, area.Top);
            }

            int steps = Math.Max(2, (int)area.Width);
            PointF[] curve = new PointF[steps + 1];
            for (int i = 0; i <= steps; ++i)
            {
                double x = (double)i / steps;
                curve[i] = ToClient(x, m_Polynomial.GetValue(x));
            }
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.DrawLines(SystemPens.WindowText, curve);

            foreach (PointF point in m_Polynomial.Points)
            {
                PointF p = ToClient(point.X, point.Y);
                g.FillRectangle(SystemBrushes.Highlight, p.X - PointSize / 2, p.Y - PointSize / 2, PointSize, PointSize);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            int index = FindPoint(e.Location);
            List<PointF> points = new List<PointF>(m_Polynomial.Points);

            if (e.Button == MouseButtons.Right)
            {
                if (index > 0 && index < points.Count - 1)
                {
                    points.RemoveAt(index);
                    Polynomial = new LagranzhPolynomial(points);
                    RaisePolynomialChanged();
                }
                return;
            }

            if (e.Button != MouseButtons.Left)
                return;

            if (index < 0)
            {
                PointF newPoint = FromClient(e.Location);
                foreach (PointF point in points)
                {
                    if (Math.Abs(point.X - newPoint.X) < MinPointDistance)
                        return;
                }
                points.Add(newPoint);
                Polynomial = new LagranzhPolynomial(points);
                index = Polynomial.Points.IndexOf(newPoint);
            }
            m_DragIndex = index;
            Capture = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (m_DragIndex < 0)
                return;

            List<PointF> points = new List<PointF>(m_Polynomial.Points);
            PointF point = FromClient(e.Location);
            // The ends keep their X; an inner point stays between its neighbours.
            if (m_DragIndex == 0 || m_DragIndex == points.Count - 1)
                point.X = points[m_DragIndex].X;
            else
                point.X = Math.Max(points[m_DragIndex - 1].X + MinPointDistance, Math.Min(points[m_DragIndex + 1].X - MinPointDistance, point.X));
            points[m_DragIndex] = point;
            Polynomial = new LagranzhPolynomial(points);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (m_DragIndex < 0)
                return;

            m_DragIndex = -1;
            Capture = false;
            RaisePolynomialChanged();
        }

        private void RaisePolynomialChanged()
        {
            EventHandler<PolynomialChangedEventArgs> handler = OnPolynomialChanged;
            if (handler != null)
                handler(this, new PolynomialChangedEventArgs(m_Polynomial));
        }
    }
}
