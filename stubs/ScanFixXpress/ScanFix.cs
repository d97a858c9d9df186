// Stand-in for the ScanFix imaging SDK (outside code, not part of this project), with only the
// members PixIp's BarcodeDetection calls. Its licence stays locked: License.UnlockRuntime accepts no
// key, and SmoothZoom then refuses with a ScanFixException, which BarcodeDetection reports as a
// PixFilterException. Behind the licence, SmoothZoom doubles the image with smoothing.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Drarivan.ScanFixXpressSdk
{
    /// <summary>
    /// Licence editions.
    /// </summary>
    public enum LicenseChoice
    {
        DrarivanProbe
    }

    /// <summary>
    /// Raised when a ScanFix operation fails.
    /// </summary>
    public class ScanFixException : Exception
    {
        public ScanFixException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The licence of one ScanFix object.
    /// </summary>
    public class License
    {
        /// <summary>
        /// True once a runtime key has been accepted, for every ScanFix object. UnlockRuntime
        /// accepts no key, so nothing in this stand-in sets it; a test gets behind the licence by
        /// setting it with its own call.
        /// </summary>
        private static bool ms_Unlocked = false;

        public LicenseChoice LicenseEdition { get; set; }

        /// <summary>
        /// Checks the runtime key. No key is accepted: the licence stays locked.
        /// </summary>
        public void UnlockRuntime(int key1, int key2, int key3, int key4)
        {
        }

        internal bool Unlocked
        {
            get { return ms_Unlocked; }
        }
    }

    /// <summary>
    /// Holds one image and processes it.
    /// </summary>
    public class ScanFix : IDisposable
    {
        private readonly License m_License = new License();
        private Bitmap m_Image;

        public License License
        {
            get { return m_License; }
        }

        /// <summary>
        /// Takes a copy of the bitmap as the current image.
        /// </summary>
        public void FromBitmap(Bitmap bitmap)
        {
            SetImage((Bitmap)bitmap.Clone());
        }

        /// <summary>
        /// Doubles the width and height of the current image, interpolating between pixels so that
        /// edges come out smooth; the resolution doubles too, so the page keeps its size.
        /// </summary>
        public void SmoothZoom()
        {
            if (!m_License.Unlocked)
            {
                throw new ScanFixException("ScanFix is not licensed.");
            }
            Bitmap zoomed = new Bitmap(m_Image.Width * 2, m_Image.Height * 2, PixelFormat.Format24bppRgb);
            // A bitmap without a resolution (0, as Mono gives new bitmaps) keeps none.
            if (m_Image.HorizontalResolution > 0 && m_Image.VerticalResolution > 0)
            {
                zoomed.SetResolution(m_Image.HorizontalResolution * 2, m_Image.VerticalResolution * 2);
            }
            using (Graphics graphics = Graphics.FromImage(zoomed))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBilinear;
                graphics.PixelOffsetMode = PixelOffsetMode.Half;
                using (ImageAttributes attributes = new ImageAttributes())
                {
                    // Edge pixels are repeated rather than blended with the outside (libgdiplus
                    // ignores the wrap mode and lets the outermost pixels fade a little).
                    attributes.SetWrapMode(WrapMode.TileFlipXY);
                    graphics.DrawImage(m_Image, new Rectangle(0, 0, zoomed.Width, zoomed.Height),
                        0, 0, m_Image.Width, m_Image.Height, GraphicsUnit.Pixel, attributes);
                }
            }
            SetImage(zoomed);
        }

        /// <summary>
        /// Returns a copy of the current image; the caller owns it.
        /// </summary>
        public Bitmap ToBitmap()
        {
            return (Bitmap)m_Image.Clone();
        }

        public void Dispose()
        {
            SetImage(null);
        }

        private void SetImage(Bitmap image)
        {
            if (m_Image != null)
            {
                m_Image.Dispose();
            }
            m_Image = image;
        }
    }
}
