using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using ZaldeRix;
using ZaldeRix.PixCore;
using ZaldeRix.PixIp;

/// <summary>
/// Base of the deskew strategies: runs the filter's mode and holds the steps they share. The
/// skew is measured by the bilevel image engine; rotation is drawn on the PixM image.
/// </summary>
abstract class DeskewImpl
{
    private Deskew m_Filter;

    public DeskewImpl(Deskew filter)
    {
        m_Filter = filter;
    }

    public IPixIpImage RunFilter(PixIpImage srcImage, PixIpResult filterResult)
    {
        switch (m_Filter.Mode)
        {
            case Deskew.DeskewMode.DetectAndDeskew:
                return DoDetectAndDeskew(srcImage, filterResult);
            case Deskew.DeskewMode.FixedAngle:
                return DoRotateImage(srcImage, filterResult);
            case Deskew.DeskewMode.DetectOnly:
                return DoDetectAngle(srcImage, filterResult);
            default:
                throw new PixFilterException(m_Filter.Name);
        }
    }

    protected abstract IPixIpImage DoDetectAngle(PixIpImage srcImage, PixIpResult filterResult);

    protected abstract IPixIpImage DoRotateImage(PixIpImage srcImage, PixIpResult filterResult);

    /// <summary>
    /// Measures the skew on the bilevel form of the image and, when the angle is acceptable,
    /// returns the image rotated back by it.
    /// </summary>
    protected virtual IPixIpImage DoDetectAndDeskew(PixIpImage srcImage, PixIpResult filterResult)
    {
        double imgSkew = GetImageSkew(GetInliteImage(srcImage));
        StoreFilterResult(filterResult, imgSkew);
        return IsSkewAngleAcceptable(imgSkew) ?
            RotateImage(GetCREImage(srcImage), imgSkew) : null;
    }

    protected static InliteImage GetInliteImage(PixIpImage srcImage)
    {
        return srcImage.GetImageForFilter(typeof(InliteImage), new ColorFormat(1, 1, PixPhotometric.Black0)) as InliteImage;
    }

    /// <summary>
    /// The image in a form and color format the filter rotates.
    /// </summary>
    protected PixmImage GetCREImage(PixIpImage srcImage)
    {
        return srcImage.GetImageForFilter(m_Filter) as PixmImage;
    }

    /// <summary>
    /// Gets the skew of the text lines in degrees, counter-clockwise.
    /// </summary>
    protected unsafe double GetImageSkew(InliteImage inliteImage)
    {
        double angle;
        InlitePageWrapper.InliteLib.Lock();
        try
        {
            if (PixIpLib.IRI_DetectSkew(inliteImage.InlitePageHandle, (int)m_Filter.Direction, (int)m_Filter.Features,
                (int)m_Filter.Quality, m_Filter.AreaPercent, &angle) < 0)
                throw new PixFilterException(m_Filter.Name);
        }
        finally
        {
            InlitePageWrapper.InliteLib.Unlock();
        }
        return angle;
    }

    /// <summary>
    /// Measures the skew of a gray or color image on its bilevel form.
    /// </summary>
    protected double GetImageSkew(PixIpImage srcImage)
    {
        return GetImageSkew(GetInliteImage(srcImage));
    }

    protected double GetRotateAngleFromFilterSettings()
    {
        return m_Filter.FixedAngle;
    }

    /// <summary>
    /// A skew is corrected when it is not zero and its size lies between MinAngle and MaxAngle.
    /// </summary>
    protected bool IsSkewAngleAcceptable(double angle)
    {
        double size = Math.Abs(angle);
        return size != 0.0 && size >= m_Filter.MinAngle && size <= m_Filter.MaxAngle;
    }

    protected static void StoreFilterResult(PixIpResult filterResult, double angle)
    {
        if (filterResult != null)
            filterResult.Add(ResultSkewAngle, angle);
    }

    /// <summary>
    /// Returns a copy of the image turned clockwise by the angle (degrees) about its center, in
    /// the same size and color format; the corners uncovered are filled with the fill color.
    /// </summary>
    protected IPixIpImage RotateImage(PixmImage pixmImage, double angle)
    {
        ColorFormat colorFormat = pixmImage.ColorFormat;
        PixmImage rotatedImage;
        using (Bitmap source = pixmImage.GetBitmap(ColorFormat.Bgr))
        using (Bitmap rotated = new Bitmap(source.Width, source.Height, PixelFormat.Format24bppRgb))
        {
            rotated.SetResolution((float)pixmImage.XResolution, (float)pixmImage.YResolution);
            using (Graphics graphics = Graphics.FromImage(rotated))
            {
                graphics.Clear(m_Filter.FillColor);
                graphics.InterpolationMode = InterpolationMode.HighQualityBilinear;
                graphics.TranslateTransform(source.Width / 2f, source.Height / 2f);
                graphics.RotateTransform((float)angle);
                graphics.TranslateTransform(-source.Width / 2f, -source.Height / 2f);
                graphics.DrawImage(source, 0, 0, source.Width, source.Height);
            }
            PixImage image = new PixImage();
            image.Import(rotated);
            rotatedImage = new PixmImage(image, true);
        }

        if (rotatedImage.ColorFormat == colorFormat)
            return rotatedImage;

        PixmImage convertedImage = new PixmImage();
        PixmImage.Copy(rotatedImage, convertedImage, colorFormat, new ClrmapInfo());
        rotatedImage.Dispose();
        return convertedImage;
    }

    private static string ResultSkewAngle = "SkewAngle";
}
