using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Drarivan.BarcodeXpressSdk;
using ZaldeRix.PixScan;

namespace ZaldeRix.PixIp
{
    public sealed partial class BarcodeDetection
    {
        #region Constructors

        /// <summary>
        /// Creates a barcode detection filter that looks for every supported type, horizontally and
        /// vertically, decodes the barcodes and does not check checksums.
        /// </summary>
        public BarcodeDetection()
        {
            PixIpPermissions.Check(PixIpPermissions.Flags.Barcodes1D);

            m_Types = BarcodeTypes.All();
            m_Orientation = BarcodeOrientation.HorizontalVertical;
            m_Decode = true;
            m_IncludeControlCharacters = false;
            m_UseExtendedFeatures = false;
            m_UseChecksum = false;
            m_ScanDistance1D = 5;
            m_Mode = BarcodeDetectionMode.Normal;
        }

        internal BarcodeDetection(BarcodeDetection other)
            : base(other)
        {
            PixIpPermissions.Check(PixIpPermissions.Flags.Barcodes1D);

            // The type list is copied so the copy and the original do not share it.
            m_Types = other.m_Types != null ? other.m_Types.Clone() : null;
            m_Orientation = other.m_Orientation;
            m_Decode = other.m_Decode;
            m_IncludeControlCharacters = other.m_IncludeControlCharacters;
            m_UseExtendedFeatures = other.m_UseExtendedFeatures;
            m_UseChecksum = other.m_UseChecksum;
            m_ScanDistance1D = other.m_ScanDistance1D;
            m_Mode = other.m_Mode;
        }

        #endregion

        #region Barcode engine

        private void InitBarcodeEngine(ref BarcodeXpress pegasusBarcodeEngine)
        {
            pegasusBarcodeEngine = new BarcodeXpress();
        }

        /// <summary>
        /// Reads the barcodes of the requested types in the area of the bitmap (an empty area is
        /// the whole bitmap). Results whose checksum fails, when checksums are used, are left out;
        /// positions are given in pixels of the image before resolution alignment.
        /// </summary>
        private List<Barcode> DoRunBarcodeEngine(ref BarcodeXpress pegasusBarcodeEngine, Bitmap bitmapImage, Rectangle area)
        {
            List<Barcode> barcodes = new List<Barcode>();
            BarcodeType[] pegasusBarcodeTypes = GetPegasusBarcodeTypes(Types);
            if (IsEmptyBarcodeList(pegasusBarcodeTypes))
                return barcodes;

            Reader reader = pegasusBarcodeEngine.reader;
            reader.BarcodeTypes = pegasusBarcodeTypes;
            reader.Orientation = GetPegasusOrientation(Orientation);
            reader.Area = area;
            reader.IncludeControlCharacters = IncludeControlCharacters;

            foreach (Result result in reader.Analyze(bitmapImage))
            {
                if (!ValidateChecksum(result))
                    continue;

                Barcode barcode = new Barcode();
                barcode.Type = GetTorravoBarcodeType(result.BarcodeType);
                if (Decode)
                {
                    barcode.Text = result.BarcodeValue;
                    barcode.Data = Encoding.GetEncoding(28591).GetBytes(result.BarcodeValue);
                }
                barcode.PosX = result.Area.X;
                barcode.PosY = result.Area.Y;
                barcode.Width = result.Area.Width;
                barcode.Height = result.Area.Height;
                barcode.Orientation = GetReadingOrientation(result.Skew);
                barcode.Confidence = result.Confidence;
                barcode.Point1 = result.Point1;
                barcode.Point2 = result.Point2;
                barcode.Point3 = result.Point3;
                barcode.Point4 = result.Point4;
                // Along the reading direction, and across it.
                barcode.BarcodeWidth = CalculateDistance(result.Point1.X, result.Point1.Y, result.Point2.X, result.Point2.Y);
                barcode.BarcodeHeight = CalculateDistance(result.Point2.X, result.Point2.Y, result.Point3.X, result.Point3.Y);
                m_ScaleCoefficients.AdjustBarcodeResult(ref barcode);
                barcodes.Add(barcode);
            }
            return barcodes;
        }

        /// <summary>
        /// The page orientation nearest to the reading direction (degrees counter-clockwise from
        /// left-to-right): 0 as stored, 90 turned 270 degrees clockwise, and so on.
        /// </summary>
        private static PixOrientation GetReadingOrientation(int skew)
        {
            switch ((((skew + 45) % 360 + 360) % 360) / 90)
            {
                case 1:
                    return PixOrientation.Rotated270;
                case 2:
                    return PixOrientation.Rotated180;
                case 3:
                    return PixOrientation.Landscape;
                default:
                    return PixOrientation.Portrait;
            }
        }

        #endregion
    }
}
