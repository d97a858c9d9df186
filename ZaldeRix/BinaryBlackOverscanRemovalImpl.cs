using System;
using ZaldeRix.PixCore;
using ZaldeRix.PixIp;
using ZaldeRix.PixImaging;
using ZaldeRix.PixIp.Statistics;

/// <summary>
/// This is the impl class that performs the BlackOverscanRemoval operations on binary images and images
/// that will are converted to binary.
/// </summary>
internal class BinaryBlackOverscanRemovalImpl : BlackOverscanRemovalImpl
{
	#region Void & Constructor
	/// <summary>
	/// Binary-specific work is inherited from the base.
	/// </summary>
	public BinaryBlackOverscanRemovalImpl(BlackOverscanRemoval filter) : base(filter) { }

	#endregion

	/// <summary>
	/// Cleans the borders of the bilevel image and crops them away.
	/// </summary>
	protected override unsafe IPixIpImage DoRemoveBlackOverscan(PixIpImage srcImage, PixIpResult filterResult)
	{
		InliteImage binaryImage = GetInliteImage(srcImage);
		ImageRECT inside;
		IriBorderParams borderParams = GetBorderParams(binaryImage);
		CleanBorders(binaryImage, &inside, &borderParams);
		StoreFilterResult(filterResult, &inside, binaryImage);
		return CropImage(binaryImage, &inside);
	}

	/// <summary>
	/// Makes the borders of the bilevel image white, in place.
	/// </summary>
	protected override unsafe IPixIpImage DoClearBlackOverscan(PixIpImage srcImage, PixIpResult filterResult)
	{
		InliteImage binaryImage = GetInliteImage(srcImage);
		ImageRECT inside;
		IriBorderParams borderParams = GetBorderParams(binaryImage);
		CleanBorders(binaryImage, &inside, &borderParams);
		StoreFilterResult(filterResult, &inside, binaryImage);
		return binaryImage;
	}
}
