/*
 * Wraps a color array copied at construction, and Colors returns that internal copy, not a fresh
 * one.
 */
using System;
using System.Drawing;

namespace ZaldeRix
{
    [Serializable]
    public class PixPalette
    {
        private readonly Color[] m_Colors;

        public PixPalette(Color[] colors)
        {
            m_Colors = (Color[])colors.Clone();
        }

        public Color[] Colors
        {
            get { return m_Colors; }
        }
    }
}
