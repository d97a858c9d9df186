using System.Drawing;
using ZaldeRix.PixIp;
using ZaldeRix.PixIp.Statistics;

internal abstract partial class BlackOverscanRemovalImpl
{
	/// <summary>
	/// Finds the black borders of a bilevel image within the limits of the parameters, makes them
	/// white, and gets the rectangle inside them.
	/// </summary>
	unsafe protected void CleanBorders(InliteImage binaryImage, ImageRECT* blackBorders, IriBorderParams* pBorderParams)
	{
		InlitePageWrapper.InliteLib.Lock();
		try
		{
			if (PixIpLib.IRI_CleanBorders(binaryImage.InlitePageHandle, pBorderParams, blackBorders) < 0)
				throw new PixFilterException(m_Filter.Name);
		}
		finally
		{
			InlitePageWrapper.InliteLib.Unlock();
		}
	}

	/// <summary>
	/// The filter's limits in pixels of the image.
	/// </summary>
	protected IriBorderParams GetBorderParams(IPixIpImage image)
	{
		IriBorderParams borderParams;
		borderParams.maxLeft = m_Filter.MaxProcessingLeft.ToPixels(image.XResolution);
		borderParams.maxTop = m_Filter.MaxProcessingTop.ToPixels(image.YResolution);
		borderParams.maxRight = m_Filter.MaxProcessingRight.ToPixels(image.XResolution);
		borderParams.maxBottom = m_Filter.MaxProcessingBottom.ToPixels(image.YResolution);
		borderParams.invertCheck = m_Filter.DoInvertCheck ? 1 : 0;
		return borderParams;
	}

	/// <summary>
	/// Stores the width of each border in the result and returns the rectangle inside them.
	/// </summary>
	unsafe protected static Rectangle StoreFilterResult(PixIpResult filterResult, ImageRECT* inside, IPixIpImage image)
	{
		if (filterResult != null)
		{
			filterResult.Add(ResultOverscanBorderTop, inside->top);
			filterResult.Add(ResultOverscanBorderLeft, inside->left);
			filterResult.Add(ResultOverscanBorderRight, image.Width - inside->right);
			filterResult.Add(ResultOverscanBorderBottom, image.Height - inside->bottom);
		}
		return Rectangle.FromLTRB(inside->left, inside->top, inside->right, inside->bottom);
	}

	/// <summary>
	/// Finds the black borders of a gray or color image on a bilevel copy of it.
	/// </summary>
	unsafe protected Rectangle DetectBlackBorders(PixmImage pixmImage, PixIpResult filterResult)
	{
		ImageRECT inside;
		IriBorderParams borderParams = GetBorderParams(pixmImage);
		DetectBlackBorders(pixmImage, &inside, &borderParams);
		return StoreFilterResult(filterResult, &inside, pixmImage);
	}
}
