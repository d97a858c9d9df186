using System.Drawing;
using ZaldeRix.PixIp;
using ZaldeRix.PixImaging;
using ZaldeRix.PixCore;
using ZaldeRix.PixIp.Statistics;
using PixIpLib;

/// <summary>
/// This is the impl class that performs the Crop operations on color images.
/// </summary>
internal class ColorCropImpl : CropImpl
{
	public ColorCropImpl(Crop filter) : base(filter){}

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
