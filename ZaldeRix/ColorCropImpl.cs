using System.Drawing;
using ZaldeRix.PixIp;
using ZaldeRix.PixImaging;
using ZaldeRix.PixCore;
using ZaldeRix.PixIp.Statistics;

/// <summary>
/// This is the impl class that performs the Crop operations on color images.
/// </summary>
internal class ColorCropImpl : CropImpl
{
	public ColorCropImpl(Crop filter) : base(filter){}

	protected override IPixIpImage DoAutoCrop(PixIpImage srcImage, PixIpResult filterResult)
	{
		PixmImage pixmImage = GetPixmImageForFilter(srcImage);
		using (InliteImage binaryImage = ConvertImageToBinary(pixmImage))
			return pixmImage.GetImageRegion(DetectMargins(binaryImage, filterResult), Color.White);
	}

	protected override IPixIpImage DoDetectOnly(PixIpImage srcImage, PixIpResult filterResult)
	{
		using (InliteImage binaryImage = ConvertImageToBinary(GetPixmImageForFilter(srcImage)))
			DetectMargins(binaryImage, filterResult);
		return null;
	}

	protected override IPixIpImage DoCropMargins(PixIpImage srcImage, PixIpResult filterResult)
	{
		PixmImage pixmImage = GetPixmImageForFilter(srcImage);
		return pixmImage.GetImageRegion(GetRectForMargins(pixmImage), Color.White);
	}

	protected override IPixIpImage DoFixedCrop(PixIpImage srcImage,	PixIpResult filterResult)
	{
		PixmImage pixmImage = GetPixmImageForFilter(srcImage);
		// Get the rect we should send to PixmImage.GetImageRegion
		Rectangle pixmRect = GetRectForFixedCrop(pixmImage);
		// See if we need to crop
		if (Rectangle.Empty == pixmRect)
			// Return null to indicate that we leave the image unchanged
			return null;

		// Call GetImageRegion, it already adds the filter result
		Color fillColor = Color.White;
		return pixmImage.GetImageRegion(pixmRect, fillColor);
	}
}
