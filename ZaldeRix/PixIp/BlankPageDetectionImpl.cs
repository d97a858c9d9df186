/*
 * Shared base for blank page detection. RunFilter passes the source image to DoDetectBlankPage. In
 * the binary and color subclasses, that method gets a black-and-white image through
 * GetBinaryPixmImage or ConvertImageToBinary. The first asks the source for a ready one-bit image.
 * The second builds one from the threshold settings of the filter held in m_Filter. Findings are
 * reported through StoreFilterResult or StoreFilterResultEx under the fixed string keys at the end
 * of the class. The tracing helpers write to PixIpTracer only when it is enabled.
 */
using System;
using System.Text;

using ZaldeRix;
using ZaldeRix.PixImaging;

namespace ZaldeRix.PixIp
{
    abstract partial class BlankPageDetectionImpl
    {
        public BlankPageDetectionImpl(BlankPageDetection filter)
        {
            m_Filter = filter;
        }

        /// <summary>
        /// Returns null in every case; the only output of the detection is what DoDetectBlankPage
        /// adds to filterResult.
        /// </summary>
        public IPixIpImage RunFilter(PixIpImage srcImage, PixIpResult filterResult)
        {
            DoDetectBlankPage(srcImage, filterResult);
            return null;
        }
        
        /// <summary>
        /// The as cast yields null if GetImageForFilter returns something other than a PixmImage.
        /// </summary>
        protected static PixmImage GetPixmImage(PixIpImage srcImage)
        {
            return srcImage.GetImageForFilter(typeof (PixmImage)) as PixmImage;
        }

        /// <summary>
        /// Asks the source for a one-bit, one-sample, Black0 image, so none of the filter's
        /// threshold settings are applied here, unlike ConvertImageToBinary.
        /// </summary>
        protected static PixmImage GetBinaryPixmImage(PixIpImage srcImage)
        {
            ColorFormat colorFormat = new ColorFormat(1,
                                                      1,
                                                      PixPhotometric.Black0);

            return srcImage.GetImageForFilter(typeof (PixmImage), colorFormat) as PixmImage;
        }

        /// <summary>
        /// Clones the PixmImage form through a transformer configured from ThresholdSettings, so
        /// the result is a new image; the color subclass disposes it after use.
        /// </summary>
        protected PixmImage ConvertImageToBinary(PixIpImage srcImage)
        {
            PixImageTransformer pixImageTransformer = new PixImageTransformer();

            ThresholdSettings thresholdSettings = m_Filter.ThresholdSettings;
            pixImageTransformer.Brightness = thresholdSettings.Brightness;
            pixImageTransformer.Contrast = thresholdSettings.Contrast;
            pixImageTransformer.Dither = thresholdSettings.Dither;
            pixImageTransformer.Threshold = thresholdSettings.Threshold;

            return GetPixmImage(srcImage).Clone(pixImageTransformer);
        }

        protected abstract void DoDetectBlankPage(PixIpImage srcImage, PixIpResult filterResult);

        /// <summary>
        /// Adds only the blank flag; with a null filterResult nothing is stored or traced.
        /// </summary>
        protected static void StoreFilterResult(PixIpResult filterResult, bool blank)
        {
            if (null == filterResult)
            {
                return;
            }

            filterResult.Add(ResultBlank, blank);

            // The whole result is turned into a string only when tracing is on.
            if (PixIpTracer.Tracer.Enabled())
            {
                PixIpTracer.Tracer.Info(filterResult.ToString());
            }
        }
        
        /// <summary>
        /// Also copies each test outcome and measure from the native blankResults through the
        /// CDetectBlankResult_Get accessors; blankResults must stay valid for the whole call.
        /// </summary>
        protected unsafe static void StoreFilterResultEx(PixIpResult filterResult, bool blank, CDetectBlankResults* blankResults)
        {
            if (null == filterResult)
            {
                return;
            }
            
            filterResult.Add(ResultBlank, blank);
            filterResult.Add(ResultDirtyLines, CDetectBlankResult_GetDirtyLines(blankResults));
            filterResult.Add(ResultClumpsTestPassed, CDetectBlankResult_GetClumpsTestPassed(blankResults));
            filterResult.Add(ResultClumpsNumber, CDetectBlankResult_GetClumpsNumber(blankResults));
            filterResult.Add(ResultTransitionsTestPassed, CDetectBlankResult_GetTransitionsTestPassed(blankResults));
            filterResult.Add(ResultTransitions, CDetectBlankResult_GetTransitions(blankResults));
            filterResult.Add(ResultBlackAreaTestPassed, CDetectBlankResult_GetBlackAreaTestPassed(blankResults));
            filterResult.Add(ResultBlackAreaRatio, CDetectBlankResult_GetBlackAreaRatio(blankResults));

            if (PixIpTracer.Tracer.Enabled())
            {
                PixIpTracer.Tracer.Info(filterResult.ToString());
            }
        }

        /// <summary>
        /// Builds one multi-line trace message with every filter setting; it returns before reading
        /// any setting when tracing is disabled.
        /// </summary>
        void TraceFilterSettings()
        {
            if (!PixIpTracer.Tracer.Enabled())
            {
                return;
            }

            StringBuilder stringBuilder = new StringBuilder("Filter settings:\n");
            stringBuilder.AppendFormat("Mode {0}\n", m_Filter.Mode);
            stringBuilder.AppendFormat("Preset {0}\n", m_Filter.Preset);

            PixIpDistance marginTop = m_Filter.MarginTop;
            stringBuilder.AppendFormat("MarginTop {0}\n", marginTop);

            PixIpDistance marginBottom = m_Filter.MarginBottom;
            stringBuilder.AppendFormat("MarginBottom {0}\n", marginBottom);

            PixIpDistance marginLeft = m_Filter.MarginLeft;
            stringBuilder.AppendFormat("MarginLeft {0}\n", marginLeft);

            PixIpDistance marginRight = m_Filter.MarginRight;
            stringBuilder.AppendFormat("MarginRight {0}\n", marginRight);

            stringBuilder.AppendFormat("BlackAreaRatio {0}\n", m_Filter.BlackAreaRatio);

            PixThreshold threshold = m_Filter.ThresholdSettings.Threshold;
            stringBuilder.AppendFormat("ThresholdAlgorithm {0}\n", threshold.Algorithm);
            stringBuilder.AppendFormat("ThresholdMode {0}\n", threshold.Mode);

            BrightnessContrast brightness = m_Filter.ThresholdSettings.Brightness;
            stringBuilder.AppendFormat("ThresholdBrighntess: red {0}, green {1}, blue {2}\n",
                                       brightness.Red,
                                       brightness.Green,
                                       brightness.Blue);

            BrightnessContrast contrast = m_Filter.ThresholdSettings.Contrast;
            stringBuilder.AppendFormat("ThresholdContrast red {0}, green {1}, blue {2}\n",
                                       contrast.Red,
                                       contrast.Green,
                                       contrast.Blue);

            stringBuilder.AppendFormat("ThresholdDither {0}\n",
                                       m_Filter.ThresholdSettings.Dither);

            PixIpTracer.Tracer.Info(stringBuilder.ToString());
        }

        /// <summary>
        /// Copies the native algorithm info for detectBlank into a managed string and traces it,
        /// labelled with the filter name.
        /// </summary>
        unsafe void TraceAlgorithmResultsInfo(CDetectBlank* detectBlank)
        {
            if (!PixIpTracer.Tracer.Enabled())
            {
                return;
            }

            string blankInfo = new string(GetAlgorithmInfo(detectBlank));
            PixIpTracer.Tracer.Info("{0} algorithm info:\n{1}",
                                    new object[2] { m_Filter.Name, blankInfo });

            // Keeps this instance reachable until GetAlgorithmInfo has returned and its text has
            // been copied.
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Keys under which results are added to PixIpResult; anything reading the result must use
        /// these exact strings.
        /// </summary>
        static String ResultBlank = "Blank";
        static String ResultDirtyLines = "Dirty lines";
        static String ResultClumpsTestPassed = "Clumpls test passed";
        static String ResultClumpsNumber = "Clumps number";
        static String ResultTransitionsTestPassed = "Transitions test passed";
        static String ResultTransitions = "Transitions";
        static String ResultBlackAreaTestPassed = "Black area test passed";
        static String ResultBlackAreaRatio = "Black area ratio";

        /// <summary>
        /// Set once by the constructor; supplies the settings and name read by the helpers above.
        /// </summary>
        BlankPageDetection m_Filter;
    }
} // namespace ZaldeRix.PixIp
