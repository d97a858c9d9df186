/*
 * Two deskew strategies that DeskewImpl.RunFilter calls according to the filter mode. Both measure
 * skew on the image's bilevel form and rotate the PixM form of the image. The color strategy also
 * replaces detect-and-deskew, measuring through the PixIpImage overload.
 */
using ZaldeRix.PixScan;
using ZaldeRix.PixIp;


class BinaryDeskewImpl : DeskewImpl
{
    public BinaryDeskewImpl(Deskew filter) : base(filter)
    {
    }

    protected override IPixIpImage DoDetectAngle(PixIpImage srcImage, PixIpResult filterResult)
    {
        InliteImage inliteImage = GetInliteImage(srcImage);
        double imgSkew = GetImageSkew(inliteImage);
        StoreFilterResult(filterResult, imgSkew);
        // Detection only records the angle in filterResult. Null means no new image is produced.
        return null;
    }

    protected override IPixIpImage DoRotateImage(PixIpImage srcImage, PixIpResult filterResult)
    {
        double angle = GetRotateAngleFromFilterSettings();
        // A fixed angle of exactly 0.0 skips rotation and returns null. Any other value, such as
        // -2.5, goes to RotateImage unchanged.
        return (angle == 0.0) ? null :
            RotateImage(GetCREImage(srcImage), angle);
    }
}


class ColorDeskewImpl : DeskewImpl
{
    public ColorDeskewImpl(Deskew filter) : base(filter)
    {
    }

    protected override IPixIpImage DoDetectAngle(PixIpImage srcImage, PixIpResult filterResult)
    {
        double imgSkew = GetImageSkew(srcImage);
        StoreFilterResult(filterResult, imgSkew);
        return null;
    }

    protected override IPixIpImage DoDetectAndDeskew(PixIpImage srcImage, PixIpResult filterResult)
    {
        double imgSkew = GetImageSkew(srcImage);
        StoreFilterResult(filterResult, imgSkew);
        // A zero or out-of-range angle is still stored in the result but yields null instead of a
        // rotated image.
        return IsSkewAngleAcceptable(imgSkew) ? 
            RotateImage(GetCREImage(srcImage), imgSkew) : null;
    }

    protected override IPixIpImage DoRotateImage(PixIpImage srcImage, PixIpResult filterResult)
    {
        double angle = GetRotateAngleFromFilterSettings();
        return angle == 0.0 ? null :
            RotateImage(GetCREImage(srcImage), angle);
    }
}
