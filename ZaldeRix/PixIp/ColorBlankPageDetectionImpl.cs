/*
 * Blank page detection for color sources: it builds its own black-and-white copy with the filter's
 * threshold settings, runs DoDetectBlankPageImpl on it, and disposes the copy in finally even if
 * detection throws.
 */
using ZaldeRix;
using ZaldeRix.PixImaging;

namespace ZaldeRix.PixIp
{
    class ColorBlankPageDetectionImpl : BlankPageDetectionImpl
    {        
        public ColorBlankPageDetectionImpl(BlankPageDetection filter)
            : base(filter)
        {
        }

        protected override void DoDetectBlankPage(PixIpImage srcImage, PixIpResult filterResult)
        {
            PixmImage binaryImage = ConvertImageToBinary(srcImage);
            try
            {
                DoDetectBlankPageImpl(binaryImage, filterResult); 
            }
            finally
            {
                if (null != binaryImage)
                {
                    binaryImage.Dispose();
                }
            }
        }
    }
} // namespace ZaldeRix.PixIp
