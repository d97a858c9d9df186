using System.Drawing;
using System.Runtime.InteropServices;
using ZaldeRix.PixImaging;

namespace ZaldeRix.PixIp
{
    /// <summary>
    /// A detector of the native blank-page library (detectblank); used by pointer only.
    /// </summary>
    internal struct CDetectBlank
    {
    }

    /// <summary>
    /// The results of a detector's last run; they belong to the detector.
    /// </summary>
    internal struct CDetectBlankResults
    {
    }

    abstract partial class BlankPageDetectionImpl
    {
        private const string DetectBlankLibrary = "detectblank";

        /// <summary>
        /// Runs the detector on a bilevel image (1 meaning black), inside the filter's margins,
        /// and stores whether the page is blank with the detector's findings.
        /// </summary>
        protected unsafe void DoDetectBlankPageImpl(PixmImage binaryImage, PixIpResult filterResult)
        {
            TraceFilterSettings();

            PixImage image = binaryImage.InternalImage;
            ColorFormat colorFormat = new ColorFormat(1, 1, PixPhotometric.White0);
            PixPalette palette;
            byte[] bits = image.GetRegionData(new Rectangle(0, 0, image.Width, image.Height), ref colorFormat, out palette);

            CDetectBlank* detectBlank = CDetectBlank_Create(
                m_Filter.MarginLeft.ToPixels(image.XResolution),
                m_Filter.MarginTop.ToPixels(image.YResolution),
                m_Filter.MarginRight.ToPixels(image.XResolution),
                m_Filter.MarginBottom.ToPixels(image.YResolution),
                GetBlackAreaRatio());
            if (detectBlank == null)
                throw new PixFilterException(m_Filter.Name);
            try
            {
                BlankPageDetectionExtendedSettings settings = m_Filter.ExtendedSettings;
                if (settings != null)
                {
                    CDetectBlank_SetExtendedSettings(detectBlank, settings.AutoDespeckle ? 1 : 0, settings.NoiseSize,
                        settings.MinClumpLength, settings.MaxClumps, settings.LineNoiseLevel, settings.MaxTransitions,
                        settings.BlackRunReject ? 1 : 0, settings.MaxBlackRun);
                }

                CDetectBlankResults* blankResults;
                int blank;
                fixed (byte* pBits = bits)
                {
                    blank = CDetectBlank_Detect(detectBlank, pBits, image.Width, image.Height, bits.Length / image.Height, &blankResults);
                }
                if (blank < 0)
                    throw new PixFilterException(m_Filter.Name);

                TraceAlgorithmResultsInfo(detectBlank);
                StoreFilterResultEx(filterResult, blank != 0, blankResults);
            }
            finally
            {
                CDetectBlank_Delete(detectBlank);
            }
        }

        /// <summary>
        /// The largest part of the page that may be black on a blank page: the preset's share, or
        /// the filter's BlackAreaRatio.
        /// </summary>
        private float GetBlackAreaRatio()
        {
            if (m_Filter.Mode == BlankPageDetection.BlankPageDetectionMode.BlackAreaRatio)
                return m_Filter.BlackAreaRatio;

            switch (m_Filter.Preset)
            {
                case BlankPageDetection.BlankPageDetectionPreset.PristineWhite:
                    return 0.003f;
                case BlankPageDetection.BlankPageDetectionPreset.DirtyWhite:
                    return 0.005f;
                case BlankPageDetection.BlankPageDetectionPreset.VeryDirtyWhite:
                    return 0.01f;
                case BlankPageDetection.BlankPageDetectionPreset.OneLineOK:
                    return 0.06f;
                default:
                    return 0.12f;
            }
        }

        #region Native blank-page detector

        /// <summary>
        /// Creates a detector that looks inside the margins (pixels) and calls a page blank when at
        /// most blackAreaRatio of it is black.
        /// </summary>
        [DllImport(DetectBlankLibrary)]
        private static extern unsafe CDetectBlank* CDetectBlank_Create(int marginLeft, int marginTop, int marginRight, int marginBottom, float blackAreaRatio);

        [DllImport(DetectBlankLibrary)]
        private static extern unsafe void CDetectBlank_SetExtendedSettings(CDetectBlank* detectBlank, int autoDespeckle, int noiseSize,
            int minClumpLength, int maxClumps, int lineNoiseLevel, float maxTransitions, int blackRunReject, int maxBlackRun);

        /// <summary>
        /// Checks a bilevel page (rows of bytesPerLine bytes, most significant bit first, 1 meaning
        /// black). Returns 1 if it is blank, 0 if not, a negative value on failure.
        /// </summary>
        [DllImport(DetectBlankLibrary)]
        private static extern unsafe int CDetectBlank_Detect(CDetectBlank* detectBlank, byte* bits, int width, int height,
            int bytesPerLine, CDetectBlankResults** results);

        [DllImport(DetectBlankLibrary)]
        private static extern unsafe void CDetectBlank_Delete(CDetectBlank* detectBlank);

        /// <summary>
        /// A text describing the algorithm and its last run; it belongs to the detector.
        /// </summary>
        [DllImport(DetectBlankLibrary)]
        private static extern unsafe sbyte* GetAlgorithmInfo(CDetectBlank* detectBlank);

        [DllImport(DetectBlankLibrary)]
        private static extern unsafe int CDetectBlankResult_GetDirtyLines(CDetectBlankResults* results);

        [DllImport(DetectBlankLibrary)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern unsafe bool CDetectBlankResult_GetClumpsTestPassed(CDetectBlankResults* results);

        [DllImport(DetectBlankLibrary)]
        private static extern unsafe int CDetectBlankResult_GetClumpsNumber(CDetectBlankResults* results);

        [DllImport(DetectBlankLibrary)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern unsafe bool CDetectBlankResult_GetTransitionsTestPassed(CDetectBlankResults* results);

        [DllImport(DetectBlankLibrary)]
        private static extern unsafe float CDetectBlankResult_GetTransitions(CDetectBlankResults* results);

        [DllImport(DetectBlankLibrary)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern unsafe bool CDetectBlankResult_GetBlackAreaTestPassed(CDetectBlankResults* results);

        [DllImport(DetectBlankLibrary)]
        private static extern unsafe float CDetectBlankResult_GetBlackAreaRatio(CDetectBlankResults* results);

        #endregion
    }
} // namespace ZaldeRix.PixIp
