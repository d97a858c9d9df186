using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace ZaldeRix.PixIp.Dialogs
{
    /// <summary>
    /// The polynomial that passes through a set of control points (Lagrange interpolation), on
    /// input and output intensities from 0 to 1. The points are kept sorted by X, and no two
    /// share an X.
    /// </summary>
    public class LagranzhPolynomial
    {
        private readonly List<PointF> m_Points;

        public LagranzhPolynomial(IEnumerable<PointF> points)
        {
            m_Points = new List<PointF>(points);
            m_Points.Sort(delegate(PointF a, PointF b) { return a.X.CompareTo(b.X); });
        }

        /// <summary>
        /// Makes the curve of a polynomial given by its coefficients, the constant term first:
        /// a polynomial of degree n passes through n + 1 points evenly spread from 0 to 1 (at
        /// least the two ends).
        /// </summary>
        public static LagranzhPolynomial FromCoefficients(IEnumerable<double> coefficients)
        {
            List<double> c = new List<double>(coefficients);
            int count = Math.Max(2, c.Count);
            List<PointF> points = new List<PointF>();
            for (int k = 0; k < count; ++k)
            {
                double x = (double)k / (count - 1);
                double y = 0;
                for (int i = c.Count - 1; i >= 0; --i)
                    y = y * x + c[i];
                points.Add(new PointF((float)x, (float)y));
            }
            return new LagranzhPolynomial(points);
        }

        /// <summary>
        /// The control points, sorted by X.
        /// </summary>
        public ReadOnlyCollection<PointF> Points
        {
            get { return m_Points.AsReadOnly(); }
        }

        /// <summary>
        /// The value of the polynomial at x.
        /// </summary>
        public double GetValue(double x)
        {
            double result = 0;
            for (int i = 0; i < m_Points.Count; ++i)
            {
                double term = m_Points[i].Y;
                for (int j = 0; j < m_Points.Count; ++j)
                {
                    if (j != i)
                        term *= (x - m_Points[j].X) / (m_Points[i].X - m_Points[j].X);
                }
                result += term;
            }
            return result;
        }

        /// <summary>
        /// The coefficients of the polynomial, the constant term first; one for each point.
        /// </summary>
        public double[] GetCoefficients()
        {
            double[] result = new double[m_Points.Count];
            for (int i = 0; i < m_Points.Count; ++i)
            {
                // The product of (x - xj) over j != i, built up one factor at a time.
                double[] basis = new double[m_Points.Count];
                basis[0] = 1;
                double denominator = 1;
                int degree = 0;
                for (int j = 0; j < m_Points.Count; ++j)
                {
                    if (j == i)
                        continue;
                    for (int k = ++degree; k > 0; --k)
                        basis[k] = basis[k - 1] - m_Points[j].X * basis[k];
                    basis[0] *= -m_Points[j].X;
                    denominator *= m_Points[i].X - m_Points[j].X;
                }
                for (int k = 0; k < result.Length; ++k)
                    result[k] += m_Points[i].Y * basis[k] / denominator;
            }
            return result;
        }
    }
}
