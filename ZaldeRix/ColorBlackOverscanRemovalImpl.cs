using System;
using System.Drawing;
using ZaldeRix.PixCore;
using ZaldeRix.PixIp;
using ZaldeRix.PixImaging;
using ZaldeRix.PixIp.Statistics;

/// <summary>
/// This is the impl class that performs the BlackOverscanRemoval operations on color images..
/// </summary>
internal class ColorBlackOverscanRemovalImpl : BlackOverscanRemovalImpl
{
	#region Void & Constructor
	/// <summary>
	/// Color-specific work is inherited from the base.
	/// </summary>
	public ColorBlackOverscanRemovalImpl(BlackOverscanRemoval filter) : base(filter) { }
	#endregion

	/// <summary>
	/// Crops the black borders away.
	/// </summary>
	protected override IPixIpImage DoRemoveBlackOverscan(PixIpImage srcImage, PixIpResult filterResult)
	{
		PixmImage pixmImage = GetPixmImage(srcImage);
		return pixmImage.GetImageRegion(DetectBlackBorders(pixmImage, filterResult), Color.White);
	}

	/// <summary>
	/// Makes the black borders white: the inside is cut out and put back on a white page of the
	/// same size.
	/// </summary>
	protected override IPixIpImage DoClearBlackOverscan(PixIpImage srcImage, PixIpResult filterResult)
	{
		PixmImage pixmImage = GetPixmImage(srcImage);
		Rectangle inside = DetectBlackBorders(pixmImage, filterResult);
		using (PixmImage content = pixmImage.GetImageRegion(inside, Color.White))
			return content.GetImageRegion(new Rectangle(-inside.X, -inside.Y, pixmImage.Width, pixmImage.Height), Color.White);
	}
}
