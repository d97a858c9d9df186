/*
 * Finds barcodes in an image and adds them to the filter result under the "BarcodeList" key, using
 * the BarcodeXpress engine and, in Enhanced mode, a second pass over a ScanFix smooth-zoomed copy.
 * Run rejects images smaller than 10 pixels in either dimension, scales images with unequal
 * horizontal and vertical resolution so both match, converts the image to a Bitmap and hands it to
 * RunBarcodeEngine. Requested PixBarcodeType values are translated to engine types through two
 * static dictionaries that are inverses of each other; engine results are translated back the same
 * way. Every public setting is read and written under the filter's Lock/Unlock pair.
 */
using ZaldeRix.PixCore;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Drarivan.BarcodeXpressSdk;
using ZaldeRix.PixScan;
using System.Diagnostics;
using System.ComponentModel;
using Drarivan.ScanFixXpressSdk;
using Point = System.Drawing.Point;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using System.Xml.XPath;
using System.Collections.ObjectModel;

namespace ZaldeRix.PixIp
{
    /// <summary>
    /// Runs the Barcode Detection filter.
    /// </summary>
    [Serializable]
    [PixIpFilter(nameof(BarcodeDetection), PixIpPermissions.Flags.Barcodes1D)]
    public sealed partial class BarcodeDetection : PixIpFilter
    {
        /// <summary>
        /// Mutable value type holding the per-axis factors used to equalize resolution. It is
        /// stored in the m_ScaleCoefficients field and its methods are called on that field
        /// directly, so the coefficients written by ScaleImageToAlignResolution persist there; a
        /// local copy would keep the changes to itself.
        /// </summary>
        private struct ImageScaleCoefficients
        {
            public ImageScaleCoefficients(double scaleCoefficientX, double scaleCoefficientY)
            {
                m_ScaleCoefficientX = scaleCoefficientX;
                m_ScaleCoefficientY = scaleCoefficientY;
            }

            /// <summary>
            /// Returns a new image scaled so both resolutions equal the larger one, or null when no
            /// scaling is needed. The caller keeps the original image on null and owns (and must
            /// dispose) any image returned.
            /// </summary>
            public PixmImage ScaleImageToAlignResolution(PixmImage pixmImage)
            {
                PixmImage pixmImageToAlign = null;

                // The comparison below uses the exact resolutions, but the zero guard and the
                // scale factors use these truncated integer values.
                int intXRes = (int)pixmImage.XResolution;
                int intYRes = (int)pixmImage.YResolution;

                // When either truncated resolution is 0 no factor can be computed, so the image is
                // left unscaled and both coefficients fall back to 1.
                if (pixmImage.XResolution != pixmImage.YResolution && intXRes != 0 && intYRes != 0)
                {
                    // Only the lower-resolution axis is stretched. Example: XResolution 200 and
                    // YResolution 100 give dblRes 200, dblScaleX 1 and dblScaleY 2, so the image
                    // height doubles and the width stays the same.
                    double dblRes = Math.Max(intXRes, intYRes);

                    double dblScaleX = dblRes / intXRes;
                    m_ScaleCoefficientX = dblScaleX;
                    double dblScaleY = dblRes / intYRes;
                    m_ScaleCoefficientY = dblScaleY;

                    // The factors are recorded before scaling, so AdjustBarcodeResult can later
                    // divide positions by exactly the same values.
                    pixmImageToAlign = PixmLib.ScaleImage(pixmImage, dblScaleX, dblScaleY);
                }
                else
                {
                    // Resetting here matters because the struct is reused across runs; without it,
                    // factors from a previous anisotropic image would still be applied to barcodes
                    // found on an unscaled one.
                    m_ScaleCoefficientX = 1;
                    m_ScaleCoefficientY = 1;
                }

                // Stays null on the equal-resolution path, which tells the caller no intermediate
                // image exists.
                return pixmImageToAlign;
            }

            /// <summary>
            /// Maps a barcode rectangle found on the scaled image back to original image
            /// coordinates by dividing by the recorded factors and rounding. Example with dblScaleY
            /// 2: PosY 301 becomes 150.5, rounded to 150 (Math.Round rounds halves to even); Height
            /// 40 becomes 20. An axis with factor 1 is left untouched.
            /// </summary>
            public void AdjustBarcodeResult(ref Barcode barcode)
            {
                double dblScaleX = m_ScaleCoefficientX;
                // Skips all work when neither axis was scaled, which is the common
                // equal-resolution case.
                if (1 != dblScaleX || 1 != m_ScaleCoefficientY)
                {
                    if (1 != dblScaleX)
                    {
                        barcode.PosX = (int)Math.Round(barcode.PosX / dblScaleX);
                        barcode.Width = (int)Math.Round(barcode.Width / m_ScaleCoefficientX);
                    }

                    double dblScaleY = m_ScaleCoefficientY;
                    if (1 != dblScaleY)
                    {
                        barcode.PosY = (int)Math.Round(barcode.PosY / dblScaleY);
                        barcode.Height = (int)Math.Round(barcode.Height / m_ScaleCoefficientY);
                    }
                }
            }

            private static bool IsImageNeedScaling(PixmImage pixmImage)
            {
                return pixmImage.XResolution != pixmImage.YResolution;
            }

            /// <summary>
            /// Both default to 0 until ScaleImageToAlignResolution first runs, which Run does
            /// before any detection.
            /// </summary>
            private double m_ScaleCoefficientX;
            private double m_ScaleCoefficientY;
        }

        /// <summary>
        /// Barcode types
        /// </summary>
        [Serializable]
        public class BarcodeTypes : Collection<PixBarcodeType>, IXmlSerializable
        {
            /// <summary>
            /// Types a BarcodeTypes instance will accept; filled once by the static constructor, so
            /// the permission checks below are evaluated only once per process, when the class is
            /// first used.
            /// </summary>
            private static Collection<PixBarcodeType> ms_AllSupportedTypes;
            /// <summary>
            /// Types accepted by InsertItem but left out of All(); AllWithExtendedTypes and the
            /// extended-feature checks in the enclosing filter use this list.
            /// </summary>
            private static Collection<PixBarcodeType> ms_ExtendedTypes;

            static BarcodeTypes()
            {
                ms_AllSupportedTypes = new Collection<PixBarcodeType>();
                ms_AllSupportedTypes.Add(PixBarcodeType.Add2);
                ms_AllSupportedTypes.Add(PixBarcodeType.Add5);
                ms_AllSupportedTypes.Add(PixBarcodeType.Aztec);
                ms_AllSupportedTypes.Add(PixBarcodeType.BCDMatrix);
                ms_AllSupportedTypes.Add(PixBarcodeType.Codabar);
                ms_AllSupportedTypes.Add(PixBarcodeType.Datalogic2of5);
                ms_AllSupportedTypes.Add(PixBarcodeType.IATA2of5);
                ms_AllSupportedTypes.Add(PixBarcodeType.Industry2of5);
                ms_AllSupportedTypes.Add(PixBarcodeType.Invert2of5);
                ms_AllSupportedTypes.Add(PixBarcodeType.Interleaved2of5);
                ms_AllSupportedTypes.Add(PixBarcodeType.Matrix2of5);
                ms_AllSupportedTypes.Add(PixBarcodeType.Code32);
                ms_AllSupportedTypes.Add(PixBarcodeType.Code39);
                ms_AllSupportedTypes.Add(PixBarcodeType.Code93);
                // DataMatrix is only insertable when the BarcodesDataMatrix permission is granted
                // at the time this constructor runs.
                if (PixIpPermissions.IsCheck(PixIpPermissions.Flags.BarcodesDataMatrix))
                {
                    ms_AllSupportedTypes.Add(PixBarcodeType.DataMatrix);
                }
                ms_AllSupportedTypes.Add(PixBarcodeType.EAN13);
                ms_AllSupportedTypes.Add(PixBarcodeType.EAN8);
                // PDF417 and MicroPDF417 share the single BarcodesPDF417 permission.
                if (PixIpPermissions.IsCheck(PixIpPermissions.Flags.BarcodesPDF417))
                {
                    ms_AllSupportedTypes.Add(PixBarcodeType.PDF417);
                    ms_AllSupportedTypes.Add(PixBarcodeType.MicroPDF417);
                }
                ms_AllSupportedTypes.Add(PixBarcodeType.Postnet);
                ms_AllSupportedTypes.Add(PixBarcodeType.Code128);
                ms_AllSupportedTypes.Add(PixBarcodeType.EAN128);
                ms_AllSupportedTypes.Add(PixBarcodeType.UPCA);
                ms_AllSupportedTypes.Add(PixBarcodeType.UPCE);
                ms_AllSupportedTypes.Add(PixBarcodeType.QRCode);
                ms_AllSupportedTypes.Add(PixBarcodeType.RoyalPost4State);
                ms_AllSupportedTypes.Add(PixBarcodeType.AustralianPost4State);
                ms_AllSupportedTypes.Add(PixBarcodeType.IntelligentMail);
                ms_AllSupportedTypes.Add(PixBarcodeType.PharmaCode);
                ms_AllSupportedTypes.Add(PixBarcodeType.GS1DataBar);
                ms_AllSupportedTypes.Add(PixBarcodeType.MicroQR);
                ms_AllSupportedTypes.Add(PixBarcodeType.PlanetCode);

                // Code39Extended, Code93Extended and PatchCode are honored by the engine only when
                // UseExtendedFeatures is true; otherwise GetPegasusBarcodeType turns them into
                // UnknownBarcode.
                ms_ExtendedTypes = new Collection<PixBarcodeType>();
                ms_ExtendedTypes.Add(PixBarcodeType.Code39Extended);
                ms_ExtendedTypes.Add(PixBarcodeType.Code93Extended);
                ms_ExtendedTypes.Add(PixBarcodeType.PatchCode);
            }

            /// <summary>
            /// Copy constructor used by Clone; each Add goes through InsertItem, so the copy passes
            /// the same support and duplicate checks as the source.
            /// </summary>
            private BarcodeTypes(BarcodeTypes other)
            {
                foreach (var type in other)
                {
                    this.Add(type);
                }
            }

            /// <summary>
            /// Creates an empty BarcodeList.
            /// </summary>
            public BarcodeTypes()
            {
            }

            /// <summary>
            /// Inserts an item to the <see cref="BarcodeDetection.BarcodeTypes"/> at the specified index.
            /// Items already in the collection are not inserted again.
            /// </summary>
            /// <param name="index">The zero-based index at which the item should be inserted.</param>
            /// <param name="item">The item to insert.</param>
            /// <exception cref="NotSupportedException">Barcode type is not supported; cannot insert the item into the collection.</exception>
            protected override void InsertItem(int index, PixBarcodeType item)
            {
                // Collection<T>.Add and Insert both route through InsertItem, so this check covers
                // every way items enter the collection, including XML reading. A type in neither
                // static list throws instead of being added.
                if (!ms_AllSupportedTypes.Contains(item) && !ms_ExtendedTypes.Contains(item))
                {
                    throw new NotSupportedException(PixIpStrings.String("TypeOfBrcodeIsNotSupported"));
                }

                // Duplicates are dropped silently rather than rejected, so adding the same type
                // twice leaves one entry and no exception.
                if (!Contains(item))
                {
                    base.InsertItem(index, item);
                }
            }

            /// <summary>
            /// Returns an independent collection with the same items in the same order; later
            /// changes to either collection do not affect the other.
            /// </summary>
            public BarcodeTypes Clone()
            {
                return new BarcodeTypes(this);
            }

            /// <summary>
            /// Creates a BarcodeList containing all supported types.
            /// </summary>
            /// <returns>BarcodeList containing all supported types</returns>
            public static BarcodeTypes All()
            {
                // Builds a fresh instance on each call, so callers may modify the result without
                // changing the static list.
                BarcodeTypes barcodeTypes = new BarcodeTypes();

                foreach (PixBarcodeType type in ms_AllSupportedTypes)
                {
                    barcodeTypes.Add(type);
                }

                return barcodeTypes;
            }

            /// <summary>
            /// Creates a BarcodeList containing all types
            /// </summary>
            /// <returns>BarcodeList containing all types</returns>
            public static BarcodeTypes AllWithExtendedTypes()
            {
                // The extended types come after the supported ones; no value occurs in both lists,
                // so the duplicate filter removes nothing here.
                BarcodeTypes barcodeTypes = All();

                foreach (PixBarcodeType type in ExtendedTypes())
                {
                    barcodeTypes.Add(type);
                }

                return barcodeTypes;
            }

            /// <summary>
            /// Returns a new instance each time; GetPegasusBarcodeType and GetTorravoBarcodeType
            /// call this on every lookup just to test membership.
            /// </summary>
            internal static BarcodeTypes ExtendedTypes()
            {
                BarcodeTypes barcodeTypes = new BarcodeTypes();

                foreach (PixBarcodeType type in ms_ExtendedTypes)
                {
                    barcodeTypes.Add(type);
                }

                return barcodeTypes;
            }

            #region IXmlSerializable

            /// <summary>
            /// Writes one element per item, named by XmlNameBarcodeType and holding the enum member
            /// name, in collection order.
            /// </summary>
            public virtual void WriteXml(XmlWriter writer)
            {
                foreach (Enum item in this)
                {
                    writer.WriteElementString(XmlNameBarcodeType, item.ToString());
                }
            }

            /// <summary>
            /// Replaces the whole contents with what the XML holds. Element text that names no
            /// PixBarcodeType member makes Enum.Parse throw, an unsupported type makes InsertItem
            /// throw, and a repeated type is ignored.
            /// </summary>
            public virtual void ReadXml(XmlReader reader)
            {
                this.Clear();

                // Must be read before ReadStartElement moves past the element; an empty wrapper
                // element has no end tag to consume.
                bool isEmptyElement = reader.IsEmptyElement;

                // Consumes the wrapper element, leaving the reader on the first child element (if
                // any).
                reader.ReadStartElement();

                if (!isEmptyElement)
                {
                    // Stops at the first non-element node, normally the wrapper's end tag, which
                    // ReadEndElement then consumes.
                    while (reader.NodeType == XmlNodeType.Element)
                    {
                        // ReadElementString reads a child with the expected name and advances past
                        // it; a child with any other name makes it throw.
                        this.Add((PixBarcodeType)Enum.Parse(typeof(PixBarcodeType), reader.ReadElementString(XmlNameBarcodeType)));
                    }

                    reader.ReadEndElement();
                }
            }

            /// <summary>
            /// Returning null is the convention for IXmlSerializable when no schema is supplied.
            /// </summary>
            public virtual XmlSchema GetSchema()
            {
                return null;
            }

            /// <summary>
            /// Element name shared by WriteXml and ReadXml; the two must agree for a written list
            /// to read back.
            /// </summary>
            private static string XmlNameBarcodeType = "PixBarcodeType";

            #endregion
        }

        /// <summary>
        /// Barcode orientations.
        /// </summary>
        public enum BarcodeOrientation
        {
            /// <summary>
            /// Barcodes oriented to the right on the page. Text runs from left to right.
            /// </summary>
            Horizontal = 0,

            /// <summary>
            /// Barcodes oriented upward on the page. Text runs from bottom to top.
            /// </summary>
            Vertical = 1,

            /// <summary>
            /// Barcodes oriented to the right or upward on the page. 
            /// Text running right to left (upside down) without preprocessing will not be detected.
            /// </summary>
            [Obsolete("Use HorizontalVertical", true)]
            Both = 2,

            /// <summary>
            /// Barcodes oriented to the right or upward on the page. 
            /// Text running right to left (upside down) without preprocessing will not be detected.
            /// </summary>
            HorizontalVertical = 2,

            /// <summary>
            /// Barcodes oriented to the right, upward, or diagonal on the page. 
            /// Text running right to left (upside down) without preprocessing will not be detected.
            /// </summary>
            HorizontalVerticalDiagonal = 3,
            /// <summary>
            /// Aliases with the same underlying values as HorizontalVertical (2) and
            /// HorizontalVerticalDiagonal (3), so GetPegasusOrientation maps them through the same
            /// case labels.
            /// </summary>
            HorizontalAndVertical = HorizontalVertical,
            HorizontalAndVerticalAndBarcode45 = HorizontalVerticalDiagonal
        }

        /// <summary>
        /// Selects how many reading passes RunBarcodeEngine makes. Normal runs one pass; Improved
        /// turns on the engine's additional reading pass; Enhanced does that too and, for 1-bit
        /// images, adds a pass over a smooth-zoomed copy.
        /// </summary>
        public enum BarcodeDetectionMode
        {
            Normal,
            Enhanced,
            Improved,
            /// <summary>
            /// Aliases share values with the three base members, so Fast behaves exactly like
            /// Normal, BestSuited like Improved, and Exhaustive like Enhanced.
            /// </summary>
            Fast = Normal,
            BestSuited = Improved,
            Exhaustive = Enhanced
        }

        /// <summary>
        /// Gets or sets a value indicating whether control characters are included in the BarcodeResult.Text string.
        /// </summary>
        public bool IncludeControlCharacters
        {
            get
            {
                // Lock and Unlock bracket each accessor, and the finally block releases the lock
                // even if the body throws; every property below follows this pattern.
                this.Lock();
                try
                {
                    return m_IncludeControlCharacters;
                }
                finally
                {
                    this.Unlock();
                }
            }

            set
            {
                this.Lock();
                try
                {
                    m_IncludeControlCharacters = value;
                }
                finally
                {
                    this.Unlock();
                }
            }
        }

        /// <summary>
        /// Gets or sets the flag indicating if you want to use the extended barcode features. 
        /// (True = extended features are available. False = extended features are unavailable.)
        /// </summary>
        public bool UseExtendedFeatures
        {
            get
            {
                this.Lock();
                try
                {
                    return m_UseExtendedFeatures;
                }
                finally
                {
                    this.Unlock();
                }
            }

            set
            {
                this.Lock();
                try
                {
                    m_UseExtendedFeatures = value;
                }
                finally
                {
                    this.Unlock();
                }
            }
        }

        /// <summary>
        /// Gets or sets barcode types.
        /// </summary>
        public BarcodeTypes Types
        {
            get
            {
                this.Lock();
                try
                {
                    // Returns the stored collection itself, not a copy, so changes made through
                    // the returned reference happen outside the lock; Clone gives an independent
                    // copy.
                    return m_Types;
                }
                finally
                {
                    this.Unlock();
                }
            }

            set
            {
                this.Lock();
                try
                {
                    m_Types = value;
                }
                finally
                {
                    this.Unlock();
                }
            }
        }

        /// <summary>
        /// Gets or sets the orientation of the barcodes on the image.
        /// </summary>
        public BarcodeOrientation Orientation
        {
            get
            {
                this.Lock();
                try
                {
                    return m_Orientation;
                }
                finally
                {
                    this.Unlock();
                }
            }

            set
            {
                this.Lock();
                try
                {
                    m_Orientation = value;
                }
                finally
                {
                    this.Unlock();
                }
            }
        }

        /// <summary>
        /// Gets or sets the flag indicating if barcodes will be decoded.
        /// </summary>
        public bool Decode
        {
            get
            {
                this.Lock();
                try
                {
                    return m_Decode;
                }
                finally
                {
                    this.Unlock();
                }
            }

            set
            {
                this.Lock();
                try
                {
                    m_Decode = value;
                }
                finally
                {
                    this.Unlock();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a checksum is used to confirm the validity of a barcode.
        /// </summary>
        public bool UseChecksum
        {
            get
            {
                this.Lock();
                try
                {
                    return m_UseChecksum;
                }
                finally
                {
                    this.Unlock();
                }
            }

            set
            {
                this.Lock();
                try
                {
                    m_UseChecksum = value;
                }
                finally
                {
                    this.Unlock();
                }
            }
        }

        /// <summary>
        /// Gets or sets the scan distance.  This property trades off speed for exhaustiveness.  
        /// If you need to speed up your search but still want to find many 1D barcode, increase the 
        /// ScanDistance1D.  If you want to find every barcode on the image, set the ScanDistance1D 
        /// to 1.
        /// </summary>
        [DefaultValue(5)]
        public int ScanDistance1D
        {
            get
            {
                this.Lock();
                try
                {
                    return m_ScanDistance1D;
                }
                finally
                {
                    this.Unlock();
                }
            }

            set
            {
                this.Lock();
                try
                {
                    // Accepts 1 through 10 inclusive. Out-of-range values throw before assignment,
                    // so the previous value is kept; the finally block still releases the lock.
                    if (value < 1 || value > 10)
                    {
                        throw new ArgumentOutOfRangeException();
                    }

                    m_ScanDistance1D = value;
                }
                finally
                {
                    this.Unlock();
                }
            }
        }

        public BarcodeDetectionMode Mode
        {
            get
            {
                this.Lock();
                try
                {
                    return m_Mode;
                }
                finally
                {
                    this.Unlock();
                }
            }

            set
            {
                this.Lock();
                try
                {
                    m_Mode = value;
                }
                finally
                {
                    this.Unlock();
                }
            }
        }

        /// <summary>
        /// Reports results only through filterResult and returns null on every path, so the input
        /// image is never replaced. Steps run in order: size check, engine creation, resolution
        /// alignment, Bitmap conversion, early release of the scaled image, detection, then cleanup
        /// of the engine, any remaining scaled image and the Bitmap in the finally block.
        /// </summary>
        internal sealed override PixmImage Run(PixmImage pixmImage, PixIpResult filterResult, bool allowModify)
        {
            System.Diagnostics.Debug.Assert(pixmImage != null);

            PixmImage pixmImageIntermediate = null;
            BarcodeXpress pegasusBarcodeEngine = null;

            // Images narrower or shorter than 10 pixels skip the engine entirely but still get an
            // empty BarcodeList, so consumers always find the "BarcodeList" key after a run with a
            // result object.
            if (!IsImageCorrect(pixmImage))
            {
                if (filterResult != null)
                {
                    filterResult.Add("BarcodeList", BarcodeList.Create(new List<Barcode>()));
                }

                return null;
            }

            // Create Pegasus object to recognize barcodes.
            pegasusBarcodeEngine = null;
            // Passed by ref so the engine reference can be assigned for use here; the finally
            // block below disposes it.
            InitBarcodeEngine(ref pegasusBarcodeEngine);

            // If input image has different XResolution and YResolution,
            // first create the scaled image where resolutions are equal.
            pixmImageIntermediate = m_ScaleCoefficients.ScaleImageToAlignResolution(pixmImage);
            // Only when scaling produced a new image does detection switch to it; otherwise the
            // caller's image is used as is.
            if (null != pixmImageIntermediate)
            {
                pixmImage = pixmImageIntermediate;
            }

            Bitmap bitmapImage = null;

            try
            {
                // Maps the image's color format to one of the three formats GetBitmapColorFormat
                // produces before the Bitmap is created.
                ColorFormat bitmapColorFormat = GetBitmapColorFormat(pixmImage.ColorFormat);
                bitmapImage = pixmImage.GetBitmap(bitmapColorFormat);

                // Disposing here and nulling the reference stops the finally block from disposing
                // the same image twice.
                if (null != pixmImageIntermediate)
                {
                    // Remove temp image from memmory to make free space for Pegasus
                    pixmImageIntermediate.Dispose();
                    pixmImageIntermediate = null;
                }

                // Receives the Bitmap of the possibly rescaled image, so barcode positions it
                // reports are in scaled-image coordinates.
                RunBarcodeEngine(ref pegasusBarcodeEngine, bitmapImage, filterResult);
            }
            finally
            {
                // Cleanup runs whether detection succeeded or threw; each disposal is guarded for
                // the cases where that object was never created or was already released.
                if (null != pegasusBarcodeEngine)
                {
                    pegasusBarcodeEngine.Dispose();
                    pegasusBarcodeEngine = null;
                }
                if (null != pixmImageIntermediate)
                {
                    pixmImageIntermediate.Dispose();
                }
                if (null != bitmapImage)
                {
                    bitmapImage.Dispose();
                }
            }

            return null;
        }

        /// <summary>
        /// Asks the source for its PixmImage form and runs with allowModify false.
        /// </summary>
        internal sealed override IPixIpImage RunFilter(PixIpImage srcImage, PixIpResult filterResult)
        {
            System.Diagnostics.Debug.Assert(srcImage != null);

            // The "as" cast yields null if the returned object is not a PixmImage, and Run's debug
            // assertion checks for null.
            IPixIpImage imageForFilter = srcImage.GetImageForFilter(typeof(PixmImage));
            return Run(imageForFilter as PixmImage, filterResult, false);
        }

        /// <summary>
        /// Holds the lock while the copy constructor reads the settings, so the copy reflects a
        /// single consistent state.
        /// </summary>
        public sealed override PixIpFilter Clone()
        {
            this.Lock();
            try
            {
                return new BarcodeDetection(this);
            }
            finally
            {
                this.Unlock();
            }
        }

        /// <summary>
        /// Accepts every color format because Run converts the image through GetBitmapColorFormat
        /// before detection.
        /// </summary>
        internal sealed override bool CanProcessColorFormat(ColorFormat colorFormat)
        {
            return true;
        }

        /// <summary>
        /// Advertises the same format mapping Run applies, so an upstream conversion to this format
        /// leaves nothing further to convert.
        /// </summary>
        internal sealed override ColorFormat GetPreferredColorFormat(ColorFormat colorFormat)
        {
            return GetBitmapColorFormat(colorFormat);
        }

        internal override Type UsedImageType
        {
            get
            {
                return typeof(PixmImage);
            }
        }

        /// <summary>
        /// Only include regions, or null to clear the region, are allowed; an exclude region throws
        /// before the base region is changed.
        /// </summary>
        public override PixIpRegion Region
        {
            set
            {
                if (value != null && value.RegionType != PixIpRegionType.Include)
                {
                    throw new NotSupportedException(PixIpStrings.String("FilterDoesnotSupportExcludeRegions"));
                }

                base.Region = value;
            }
        }

        /// <summary>
        /// Runs one engine pass over the region and, in Enhanced mode on a 1-bit Bitmap, a second
        /// pass on a smooth-zoomed copy whose results are halved back to original coordinates. The
        /// first-pass list is what goes into filterResult.
        /// </summary>
        private void RunBarcodeEngine(ref BarcodeXpress pegasusBarcodeEngine, Bitmap bitmapImage, PixIpResult filterResult)
        {
            // Empty when no Region is set or the region misses the image; see
            // GetAnalyzeBarcodeRegion.
            Rectangle area = GetAnalyzeBarcodeRegion(bitmapImage);

            // The additional reading pass is on for Improved and Enhanced (and their aliases)
            // during the first pass only.
            pegasusBarcodeEngine.reader.AdditionalReadingPass = Mode != BarcodeDetectionMode.Normal;
            List<Barcode> barcodes = DoRunBarcodeEngine(ref pegasusBarcodeEngine, bitmapImage, area);

            // Turned off before the enhanced pass, so the zoomed image is read once.
            pegasusBarcodeEngine.reader.AdditionalReadingPass = false;
            // The zoom pass needs both Enhanced mode and a 1-bit Bitmap; Enhanced on palette or
            // BGR images gets only the first pass.
            if (Mode == BarcodeDetectionMode.Enhanced &&
                PixelFormat.Format1bppIndexed == bitmapImage.PixelFormat)
            {
                Bitmap bitmapEnhanced = null;
                try
                {
                    // Returns a new Bitmap and doubles area in place, so the region passed to the
                    // second pass matches the zoomed image.
                    bitmapEnhanced = DoImageEnhancement(bitmapImage, ref area);

                    // Reuses the same engine instance; only the image and region differ from the
                    // first pass.
                    List<Barcode> barcodesEnhanced = DoRunBarcodeEngine(ref pegasusBarcodeEngine, bitmapEnhanced, area);
                    // Halves each rectangle so it lines up with the first-pass results before
                    // merging.
                    CorrectEnhancementBarcodeResults(barcodesEnhanced);

                    // The merge object is built over the first-pass list, and that same list
                    // object is what is reported below.
                    CMergeBarcodeResults mergeBarcodeResults = new CMergeBarcodeResults(barcodes);
                    mergeBarcodeResults.MergeWith(barcodesEnhanced);
                }
                finally
                {
                    if (null != bitmapEnhanced)
                    {
                        bitmapEnhanced.Dispose();
                    }
                }
            }

            // With no result object the detected barcodes are discarded; detection still runs.
            if (filterResult != null)
            {
                filterResult.Add("BarcodeList", BarcodeList.Create(barcodes));
            }
        }

        /// <summary>
        /// Euclidean distance truncated toward zero. Example: (0,0) to (3,4) gives sqrt(25) = 5;
        /// (0,0) to (1,1) gives 1.41, truncated to 1.
        /// </summary>
        private int CalculateDistance(int x1, int y1, int x2, int y2)
        {
            int dx = x1 - x2;
            return (int)Math.Sqrt((y1 - y2) * (y1 - y2) + dx * dx);
        }

        /// <summary>
        /// Returns a new smooth-zoomed Bitmap owned by the caller and doubles bitmapImageRegion to
        /// match. If processing fails, the region is left unchanged because the exception comes
        /// before the transform.
        /// </summary>
        private Bitmap DoImageEnhancement(Bitmap bitmapImage, ref Rectangle bitmapImageRegion)
        {
            ScanFix pScanFix = null;
            Bitmap bitmapScanFixSpecific = null;

            try
            {
                // The ScanFix object is created and licensed inside the try, so the finally block
                // disposes it even when processing throws.
                pScanFix = ScanFixLib.CreateObject();
                bitmapScanFixSpecific = ScanFixLib.ProcessImageSmoothAndZoom(pScanFix, bitmapImage);
                // Runs only after processing succeeds; an Empty region stays Empty because every
                // field is 0 and 0 * 2 = 0.
                ScanFixLib.TransformRectToSmoothZoomImage(ref bitmapImageRegion);
            }
            catch (ScanFixException exScanFix)
            {
                if (PixIpTracer.Tracer.Enabled())
                {
                    PixIpTracer.Tracer.Info("Pegasus error: {0}", exScanFix.Message);
                }
                // Wraps the ScanFix error in a PixFilterException that carries this filter's Name,
                // after tracing the message when tracing is enabled.
                throw new PixFilterException(this.Name, exScanFix);
            }
            finally
            {
                // DisposeObject ignores null, which covers failures inside CreateObject.
                ScanFixLib.DisposeObject(pScanFix);
            }

            return bitmapScanFixSpecific;
        }

        /// <summary>
        /// Halves each barcode rectangle in place to undo the 2x smooth zoom; integer division
        /// truncates, so PosX 301 becomes 150. An empty list is left untouched because of the count
        /// check.
        /// </summary>
        private static void CorrectEnhancementBarcodeResults(List<Barcode> enhancmentResults)
        {
            int index = 0;

            if (0 < enhancmentResults.Count)
            {
                Barcode barcode = default(Barcode);
                // These ref locals point at fields of the local barcode variable itself, not at
                // any list element; each assignment of a list element into barcode refreshes what
                // they see.
                ref int width = ref barcode.Width;
                ref int height = ref barcode.Height;
                ref int y = ref barcode.PosY;
                ref int x = ref barcode.PosX;
                do
                {
                    // The element is copied into the local, changed through the ref locals, then
                    // written back at the same index; the change does not reach the list without
                    // that write-back.
                    barcode = enhancmentResults[index];
                    x /= 2;
                    y /= 2;
                    height /= 2;
                    width /= 2;
                    enhancmentResults[index] = barcode;
                    ++index;
                } while (index < enhancmentResults.Count);
            }
        }

        /// <summary>
        /// Merges enhanced-pass results using the same two steps RunBarcodeEngine performs inline.
        /// </summary>
        private static void MergeBarcodeResults(List<Barcode> barcodeResults, List<Barcode> enhancmentResults)
        {
            CMergeBarcodeResults mergeBarcodeResults = new CMergeBarcodeResults(barcodeResults);
            mergeBarcodeResults.MergeWith(enhancmentResults);
        }

        /// <summary>
        /// Disposes the engine and clears the caller's reference through ref; a null reference is
        /// ignored, so calling it again has no effect.
        /// </summary>
        private void DoneBarcodeEngine(ref BarcodeXpress pegasusBarcodeEngine)
        {
            if (pegasusBarcodeEngine != null)
            {
                pegasusBarcodeEngine.Dispose();
                pegasusBarcodeEngine = null;
            }
        }

        /// <summary>
        /// A minimum of 10 pixels on each side; the boundary is inclusive, so a 10x10 image is
        /// processed.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private static bool IsImageCorrect(PixmImage srcImage)
        {
            return srcImage.Width >= 10 &&
                   srcImage.Height >= 10;
        }

        /// <summary>
        /// True for an empty array or one whose entries are all UnknownBarcode, the value
        /// GetPegasusBarcodeType returns for unmapped, disabled or unpermitted types. Example:
        /// {UnknownBarcode, UnknownBarcode} gives true; any real type makes it false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool IsEmptyBarcodeList(Array barcodeList)
        {
            bool bIsEmpty = true;

            // The foreach casts each element to BarcodeType, so the array must hold BarcodeType
            // values.
            foreach (BarcodeType item in barcodeList)
            {
                if (item != BarcodeType.UnknownBarcode)
                {
                    bIsEmpty = false;
                    break;
                }
            }

            return bIsEmpty;
        }

        /// <summary>
        /// Converts the filter Region to pixels and clips it to the Bitmap; returns Rectangle.Empty
        /// when there is no Region or the clipped area has zero width or height.
        /// </summary>
        private Rectangle GetAnalyzeBarcodeRegion(Bitmap bitmapImage)
        {
            Rectangle intersectRegion = Rectangle.Empty;

            if (Region != null)
            {
                // Uses the Bitmap's own DPI, which is the resolution of the possibly rescaled
                // image passed in by Run.
                Rational imageXResolution = (Rational)(double)bitmapImage.HorizontalResolution;
                Rational imageYResolution = (Rational)(double)bitmapImage.VerticalResolution;
                Rectangle regionRectangle = this.Region.GetRectangle(imageXResolution, imageYResolution);

                // The image rectangle starts at the origin with width and height one less than the
                // Bitmap's.
                Rectangle imageRectangle = new Rectangle(0, 0, bitmapImage.Width - 1, bitmapImage.Height - 1);
                intersectRegion = PixIpRegion.Intersect(imageRectangle, regionRectangle);

                // Intersect can return a zero-size rectangle at a real position; collapsing it to
                // Empty gives the caller a single empty value to handle.
                if (0 == intersectRegion.Height || 0 == intersectRegion.Width)
                {
                    intersectRegion = Rectangle.Empty;
                }
            }

            return intersectRegion;
        }

        /// <summary>
        /// Translates the filter orientation to the engine's OrientationInfo; any value outside the
        /// four base members falls back to HorizontalVertical.
        /// </summary>
        private OrientationInfo GetPegasusOrientation(BarcodeOrientation orientation)
        {
            switch (orientation)
            {
                case BarcodeOrientation.Horizontal:
                    return OrientationInfo.Horizontal;

                case BarcodeOrientation.Vertical:
                    return OrientationInfo.Vertical;

                case BarcodeOrientation.HorizontalVertical:
                    return OrientationInfo.HorizontalVertical;

                case BarcodeOrientation.HorizontalVerticalDiagonal:
                    return OrientationInfo.HorizontalVerticalDiagonal;

                default:
                    return OrientationInfo.HorizontalVertical;
            }
        }

        /// <summary>
        /// Returns the engine type for one requested type, or UnknownBarcode when no mapping
        /// exists, the type is extended while UseExtendedFeatures is off, or a PDF417/DataMatrix
        /// permission is not granted now.
        /// </summary>
        private BarcodeType GetPegasusBarcodeType(PixBarcodeType captiveBarcodeType)
        {
            BarcodeType pegasusBarcodeType = BarcodeType.UnknownBarcode;

            // Types without a dictionary entry keep UnknownBarcode.
            if (ms_TorravoToPegasusBarcodeType.ContainsKey(captiveBarcodeType))
            {
                pegasusBarcodeType = ms_TorravoToPegasusBarcodeType[captiveBarcodeType];
            }

            // Reads the field directly rather than through the locked property.
            if (!m_UseExtendedFeatures && BarcodeTypes.ExtendedTypes().Contains(captiveBarcodeType))
            {
                pegasusBarcodeType = BarcodeType.UnknownBarcode;
            }
            else
            {
                // Permissions are checked again at call time, in addition to the check when
                // BarcodeTypes was first initialized.
                switch (pegasusBarcodeType)
                {
                    case BarcodeType.PDF417Barcode:
                    case BarcodeType.MicroPDF417Barcode:
                    {
                        if (!PixIpPermissions.IsCheck(PixIpPermissions.Flags.BarcodesPDF417))
                        {
                            pegasusBarcodeType = BarcodeType.UnknownBarcode;
                        }

                        break;
                    }
                    case BarcodeType.DataMatrixBarcode:
                    {
                        if (!PixIpPermissions.IsCheck(PixIpPermissions.Flags.BarcodesDataMatrix))
                        {
                            pegasusBarcodeType = BarcodeType.UnknownBarcode;
                        }

                        break;
                    }
                }
            }

            return pegasusBarcodeType;
        }

        /// <summary>
        /// Produces one engine type per requested type, in order, with UnknownBarcode kept for
        /// rejected entries; a null collection gives an empty array.
        /// </summary>
        private BarcodeType[] GetPegasusBarcodeTypes(BarcodeTypes barcodeTypes)
        {
            List<BarcodeType> pegasusBarcodeTypes = new List<BarcodeType>();

            if (barcodeTypes != null)
            {
                foreach (PixBarcodeType captiveBarcodeType in barcodeTypes)
                {
                    BarcodeType pegasusBarcodeType = this.GetPegasusBarcodeType(captiveBarcodeType);

                    // Without extended features, Code39 and Code93 are requested from the engine
                    // in their extended variants when decoding, and in their plain variants
                    // otherwise. GetTorravoBarcodeType maps the extended results back to the
                    // plain type names.
                    if (!m_UseExtendedFeatures)
                    {
                        if (captiveBarcodeType == PixBarcodeType.Code39)
                        {
                            pegasusBarcodeType = Decode ? BarcodeType.Code39ExtendedBarcode : BarcodeType.Code39Barcode;
                        }
                        else if (captiveBarcodeType == PixBarcodeType.Code93)
                        {
                            pegasusBarcodeType = Decode ? BarcodeType.Code93ExtendedBarcode : BarcodeType.Code93Barcode;
                        }
                    }

                    // Example with UseExtendedFeatures false and Decode true: {Code39, PatchCode}
                    // gives {Code39ExtendedBarcode, UnknownBarcode}.
                    pegasusBarcodeTypes.Add(pegasusBarcodeType);
                }
            }

            return pegasusBarcodeTypes.ToArray();
        }

        /// <summary>
        /// Maps an engine result type back to a PixBarcodeType; engine types with no entry give
        /// Undefined.
        /// </summary>
        private PixBarcodeType GetTorravoBarcodeType(BarcodeType pegasusBarcodeType)
        {
            PixBarcodeType torravoBarcodeType = PixBarcodeType.Undefined;

            if (ms_PegasusToTorravoBarcodeType.ContainsKey(pegasusBarcodeType))
            {
                torravoBarcodeType = ms_PegasusToTorravoBarcodeType[pegasusBarcodeType];
            }

            // When extended features are off, extended results are reported under their plain
            // names so callers see only the types they asked for.
            if (!m_UseExtendedFeatures && BarcodeTypes.ExtendedTypes().Contains(torravoBarcodeType))
            {
                if (pegasusBarcodeType == BarcodeType.Code39ExtendedBarcode)
                {
                    torravoBarcodeType = PixBarcodeType.Code39;
                }
                else
                {
                    // Example: Code93ExtendedBarcode becomes Code93. PatchCodeBarcode matches
                    // neither branch here and stays PatchCode.
                    torravoBarcodeType = pegasusBarcodeType == BarcodeType.Code93ExtendedBarcode
                                             ? PixBarcodeType.Code93
                                             : torravoBarcodeType;
                }
            }

            return torravoBarcodeType;
        }

        /// <summary>
        /// Accepts every result when UseChecksum is off. When it is on, results with no checksum
        /// characters pass, and the rest pass only if the engine marked the checksum valid.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool ValidateChecksum(Result barcodeResult)
        {
            bool bValidate = UseChecksum != false;
            bool bIsValid = true;

            if (!bValidate)
            {
                bIsValid = true;
            }
            else
            {
                // Symbologies without a checksum would otherwise always fail validation, so zero
                // checksum characters counts as valid.
                if (barcodeResult.NumberCheckSumChars != 0)
                {
                    bIsValid = barcodeResult.ValidCheckSum;
                }
            }

            return bIsValid;
        }

        /// <summary>
        /// Chooses the Bitmap format from total bits per pixel: 1 gives BlackWhite1; 2, 3, 4 and 8
        /// give Palette8; anything else gives Bgr.
        /// </summary>
        private static ColorFormat GetBitmapColorFormat(ColorFormat colorFormat)
        {
            // Example: 8 bits per sample times 3 samples gives 24, so the default branch picks
            // Bgr; 4 bits times 1 sample gives 4, so Palette8.
            int iBitCount = colorFormat.BitsPerSample * colorFormat.SamplesPerPixel;

            ColorFormat bitmapColorFormat;

            // The 1-bit case yields a Format1bppIndexed Bitmap, which is what RunBarcodeEngine
            // tests before running the Enhanced zoom pass.
            switch (iBitCount)
            {
                case 1:
                    bitmapColorFormat = ColorFormat.BlackWhite1;
                    break;

                case 2:
                case 3:
                case 4:
                case 8:
                    bitmapColorFormat = ColorFormat.Palette8;
                    break;

                default:
                    bitmapColorFormat = ColorFormat.Bgr;
                    break;
            }

            return bitmapColorFormat;
        }

        /// <summary>
        /// Helpers around the ScanFix object used by the Enhanced pass, together with the
        /// coordinate transforms between the original image and the image after a 2x smooth zoom.
        /// </summary>
        class ScanFixLib
        {
            private const int RuntimeUnlockCode1 = 0;
            private const int RuntimeUnlockCode2 = 0;
            private const int RuntimeUnlockCode3 = 0;
            private const int RuntimeUnlockCode4 = 0;

            /// <summary>
            /// Returns a licensed ScanFix object; the caller owns it and must release it through
            /// DisposeObject.
            /// </summary>
            public static ScanFix CreateObject()
            {
                ScanFix ScanFix = new ScanFix();
                ScanFix.License.LicenseEdition = LicenseChoice.DrarivanProbe;
                ScanFix.License.UnlockRuntime(RuntimeUnlockCode1, RuntimeUnlockCode2, RuntimeUnlockCode3, RuntimeUnlockCode4);

                return ScanFix;
            }

            /// <summary>
            /// Ignores null, so it can run in a finally block even when CreateObject failed.
            /// </summary>
            public static void DisposeObject(ScanFix pScanFix)
            {
                if (null != pScanFix)
                {
                    pScanFix.Dispose();
                }
            }

            /// <summary>
            /// Loads the Bitmap into ScanFix, applies SmoothZoom and returns a new Bitmap. The
            /// transforms below assume this doubles each dimension.
            /// </summary>
            public static Bitmap ProcessImageSmoothAndZoom(ScanFix pScanFix, Bitmap bitmapImage)
            {
                pScanFix.FromBitmap(bitmapImage);
                pScanFix.SmoothZoom();
                return pScanFix.ToBitmap();
            }

            /// <summary>
            /// Scales a rectangle from original to zoomed coordinates. Example: (10, 20, 30, 40)
            /// becomes (20, 40, 60, 80).
            /// </summary>
            public static void TransformRectToSmoothZoomImage(ref Rectangle rect)
            {
                rect.X *= 2;
                rect.Y *= 2;
                rect.Width *= 2;
                rect.Height *= 2;
            }

            /// <summary>
            /// Inverse of the transform above with truncating division, so odd values lose a pixel:
            /// 301 becomes 150.
            /// </summary>
            public static void TransformRectToOriginalImage(ref int x, ref int y, ref int width, ref int height)
            {
                x /= 2;
                y /= 2;
                width /= 2;
                height /= 2;
            }
        }

        #region Data Members

        /// <summary>
        /// Forward map used when building engine requests; the reverse map below is derived from
        /// it, so an engine type may appear as the value of only one entry.
        /// </summary>
        [NonSerialized]
        private static readonly Dictionary<PixBarcodeType, BarcodeType> ms_TorravoToPegasusBarcodeType;
        [NonSerialized]
        private static readonly Dictionary<BarcodeType, PixBarcodeType> ms_PegasusToTorravoBarcodeType;

        /// <summary>
        /// Not serialized; it is rewritten by ScaleImageToAlignResolution at the start of each Run,
        /// so a deserialized filter starts with zero coefficients until its first run.
        /// </summary>
        [NonSerialized]
        private ImageScaleCoefficients m_ScaleCoefficients;

        #region Serializable Data Members

        /// <summary>
        /// These fields make up the filter's serialized state.
        /// </summary>
        private BarcodeTypes m_Types;
        private BarcodeOrientation m_Orientation;
        private bool m_Decode;
        private bool m_IncludeControlCharacters;
        private bool m_UseExtendedFeatures;
        private bool m_UseChecksum;
        private int m_ScanDistance1D;
        private BarcodeDetectionMode m_Mode;

        #endregion Serializable Data Members
        #endregion Data Members

        #region Constructors
        /// <summary>
        /// Fills both type maps once, before the filter type is first used.
        /// </summary>
        static BarcodeDetection()
        {
            ms_TorravoToPegasusBarcodeType = new Dictionary<PixBarcodeType, BarcodeType>();

            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.Code39, BarcodeType.Code39Barcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.Interleaved2of5, BarcodeType.Interleaved2of5Barcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.Code128, BarcodeType.Code128Barcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.Codabar, BarcodeType.CodabarBarcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.UPCA, BarcodeType.UPCABarcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.EAN8, BarcodeType.EAN8Barcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.Code93, BarcodeType.Code93Barcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.UPCE, BarcodeType.UPCEBarcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.EAN13, BarcodeType.EAN13Barcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.Add2, BarcodeType.Add2Barcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.Add5, BarcodeType.Add5Barcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.PDF417, BarcodeType.PDF417Barcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.DataMatrix, BarcodeType.DataMatrixBarcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.Industry2of5, BarcodeType.Industry2of5Barcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.IATA2of5, BarcodeType.IATA2of5Barcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.Datalogic2of5, BarcodeType.DataLogic2of5Barcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.Invert2of5, BarcodeType.Invert2of5Barcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.BCDMatrix, BarcodeType.BCDMatrixBarcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.Matrix2of5, BarcodeType.Matrix2of5Barcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.Code32, BarcodeType.Code32Barcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.EAN128, BarcodeType.EAN128Barcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.Postnet, BarcodeType.PostNetBarcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.QRCode, BarcodeType.QRCodeBarcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.RoyalPost4State, BarcodeType.RoyalPost4StateBarcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.AustralianPost4State, BarcodeType.AustralianPost4StateBarcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.IntelligentMail, BarcodeType.IntelligentMailBarcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.Aztec, BarcodeType.AztecBarcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.Code39Extended, BarcodeType.Code39ExtendedBarcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.Code93Extended, BarcodeType.Code93ExtendedBarcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.PatchCode, BarcodeType.PatchCodeBarcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.MicroPDF417, BarcodeType.MicroPDF417Barcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.PharmaCode, BarcodeType.PharmaCodeBarcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.GS1DataBar, BarcodeType.GS1DataBarBarcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.MicroQR, BarcodeType.MicroQRCodeBarcode);
            ms_TorravoToPegasusBarcodeType.Add(PixBarcodeType.PlanetCode, BarcodeType.PlanetBarcode);

            ms_PegasusToTorravoBarcodeType = new Dictionary<BarcodeType, PixBarcodeType>();

            // Dictionary.Add throws on a duplicate key, so two Pix types mapped to the same engine
            // type would make this static constructor fail.
            foreach (var item in ms_TorravoToPegasusBarcodeType)
            {
                ms_PegasusToTorravoBarcodeType.Add(item.Value, item.Key);
            }
        }
        #endregion Constructors
    }
}
