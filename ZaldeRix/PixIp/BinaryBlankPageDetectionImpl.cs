/*
 * Blank page detection for sources that can supply a one-bit black-and-white form: it requests
 * that form and passes it to DoDetectBlankPageImpl.
 */
using ZaldeRix;
using ZaldeRix.PixImaging;

namespace ZaldeRix.PixIp
{
    class BinaryBlankPageDetectionImpl : BlankPageDetectionImpl
    {
        public BinaryBlankPageDetectionImpl(BlankPageDetection filter)
            : base(filter)
        {
        }

        protected override void DoDetectBlankPage(PixIpImage srcImage, PixIpResult filterResult)
        {
            PixmImage binaryImage = GetBinaryPixmImage(srcImage);
            
           DoDetectBlankPageImpl(binaryImage, filterResult); 
        }
    }
} // namespace ZaldeRix.PixIp
