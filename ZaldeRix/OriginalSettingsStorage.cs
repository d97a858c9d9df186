/*
 * Remembers the original Invert, Smoothing and Overscan values of a PixmSettings object so they
 * can be put back later. Each Save method copies the current value and sets a matching flag.
 * Restore then writes back only the values whose flag is set and leaves the others as they are.
 */
using System.Drawing;
namespace ZaldeRix
{
    internal class OriginalSettingsStorage
    {
        public OriginalSettingsStorage(PixmPageWrapper page, PixmSettings settings)
        {
            m_PixmPage = page;
            m_Settings = settings;

            m_InvertChanged = false;
            m_SmoothingChanged = false;
            m_OverscanChanged = false;
            m_OriginalSmoothing = false;
            m_OriginalInvert = false;

            // Restore writes this Black back only after SaveOverscan has replaced it with the
            // captured value, because m_OverscanChanged starts false.
            Color color = Color.Black;
            m_OriginalOverscan = color;
        }

        public void Restore()
        {
            if (m_InvertChanged)
            {
                m_Settings.Invert = m_OriginalInvert;
            }
            if (m_SmoothingChanged)
            {
                m_Settings.Smoothing = m_OriginalSmoothing;
            }
            if (m_OverscanChanged)
            {
                m_Settings.Overscan = m_OriginalOverscan;
            }
        }

        /// <summary>
        /// Calling a Save method a second time overwrites the value captured earlier, so Restore
        /// returns to the most recent capture, not the first.
        /// </summary>
        private void SaveSmoothing()
        {
            m_OriginalSmoothing = m_Settings.Smoothing;
            m_SmoothingChanged = true;
        }

        private void SaveInvert()
        {
            m_OriginalInvert = m_Settings.Invert;
            m_InvertChanged = true;
        }

        private void SaveOverscan()
        {
            Color color = m_Settings.Overscan;
            m_OriginalOverscan = color;
            m_OverscanChanged = true;
        }

        private PixmPageWrapper m_PixmPage = null;
        private PixmSettings m_Settings = null;
        private bool m_InvertChanged;
        private bool m_SmoothingChanged;
        private bool m_OverscanChanged;

        private bool m_OriginalSmoothing;
        private bool m_OriginalInvert;
        private Color m_OriginalOverscan;
    }
}
