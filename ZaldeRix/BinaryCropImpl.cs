using System.Drawing;
using ZaldeRix.PixIp;
using ZaldeRix.PixImaging;
using ZaldeRix.PixCore;
using ZaldeRix.PixIp.Statistics;

/// <summary>
/// This is the impl class that performs the Crop operation on PixIpImages that 
/// contain binary images.
/// </summary>
internal class BinaryCropImpl : CropImpl
{
	/// <summary>
	/// Binary crop work is inherited from CropImpl.
	/// </summary>
	public BinaryCropImpl(Crop filter) : base(filter){}

	protected override IPixIpImage DoAutoCrop(PixIpImage srcImage, PixIpResult filterResult)
	{
		InliteImage binaryImage = GetInliteImage(srcImage);
		return CropImage(binaryImage, DetectMargins(binaryImage, filterResult));
	}

	protected override IPixIpImage DoDetectOnly(PixIpImage srcImage, PixIpResult filterResult)
	{
		DetectMargins(GetInliteImage(srcImage), filterResult);
		return null;
	}

	protected override IPixIpImage DoCropMargins(PixIpImage srcImage, PixIpResult filterResult)
	{
		InliteImage binaryImage = GetInliteImage(srcImage);
		return CropImage(binaryImage, GetRectForMargins(binaryImage));
	}

	protected override IPixIpImage DoFixedCrop(PixIpImage srcImage, PixIpResult filterResult)
	{
		InliteImage binaryImage = GetInliteImage(srcImage);
		Rectangle rect = GetRectForFixedCrop(binaryImage);
		// An empty rectangle means the image already has the size
		return (Rectangle.Empty == rect) ? null : CropImage(binaryImage, rect);
	}
}
