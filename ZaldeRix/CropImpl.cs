/*
 * Implements the four crop modes of the Crop filter for concrete image types. RunFilter picks one
 * abstract Do method from the filter's Mode, and subclasses build on the shared helpers here.
 * DetectMargins finds content margins on a bilevel image, GetRectForMargins and
 * GetRectForFixedCrop turn the filter's distances into pixel rectangles, and CropImage cuts a
 * bilevel image through the native page handle. Colour images first pass through
 * ConvertImageToBinary, and the caller then owns and disposes the returned bilevel image.
 */
using System.Drawing;
using ZaldeRix;
using ZaldeRix.PixImaging;
using ZaldeRix.PixCore;
using ZaldeRix.PixIp;
using ZaldeRix.PixIp.Statistics;

internal abstract class CropImpl
{
	private Crop m_Filter;

	// Implementation functions
	protected abstract IPixIpImage DoAutoCrop(PixIpImage srcImage, PixIpResult filterResult);
	protected abstract IPixIpImage DoFixedCrop(PixIpImage srcImage, PixIpResult filterResult);
	protected abstract IPixIpImage DoDetectOnly(PixIpImage srcImage, PixIpResult filterResult);
	protected abstract IPixIpImage DoCropMargins(PixIpImage srcImage, PixIpResult filterResult);

	public CropImpl(Crop filter)
	{
		m_Filter = filter;
	}

	public IPixIpImage RunFilter(PixIpImage srcImage, PixIpResult filterResult)
	{
		// Any mode other than the four listed ends in a PixFilterException carrying the filter's
		// name.
		switch (m_Filter.Mode)
		{
			case Crop.CropMode.Auto :
				return DoAutoCrop(srcImage, filterResult);

			case Crop.CropMode.Fixed :
				return DoFixedCrop(srcImage, filterResult);
			case Crop.CropMode.DetectOnly :
				return DoDetectOnly(srcImage, filterResult);
			case Crop.CropMode.CropMargins :
				return DoCropMargins(srcImage, filterResult);

			default :
				throw new PixFilterException(m_Filter.Name);
		}
	}

	protected static PixmImage GetPixmImage(PixIpImage srcImage)
	{
		return srcImage.GetImageForFilter(typeof(PixmImage)) as PixmImage;
	}

	protected static InliteImage GetInliteImage(PixIpImage srcImage)
	{
		return srcImage.GetImageForFilter(typeof(InliteImage)) as InliteImage;
	}

	unsafe protected static ImageRECT* GetImageMargins(ImageRECT* a, InliteImage binaryImage)
	{
		// The native call writes the margins into the caller's struct, and the same pointer is
		// returned so the call can be nested.
		InlitePageWrapper.InliteLib.GetImageMargins(a, binaryImage.InlitePageHandle);
		return a;
	}

	protected PixmImage GetPixmImageForFilter(PixIpImage srcImage)
	{
		return srcImage.GetImageForFilter(m_Filter) as PixmImage;
	}

	unsafe protected static InliteImage CropImage(InliteImage binaryImage, ImageRECT* margins)
	{
		int result = InlitePageWrapper.InliteLib.CropImage(binaryImage.InlitePageHandle, margins);

		// A positive result is a new page handle, wrapped in a new image; zero or a negative value
		// gives null.
		if (result > 0)
			return new InliteImage(result);
		else
			return null;
	}

	protected Rectangle GetRectForFixedCrop(IPixIpImage pixmImage)
	{
		Rectangle result = new Rectangle();

		Rational xResolution = pixmImage.XResolution;
		result.Width = m_Filter.FixedWidth.ToPixels(xResolution);
		Rational yResolution = pixmImage.YResolution;
		result.Height = m_Filter.FixedHeight.ToPixels(yResolution);
		int imageWidth = pixmImage.Width;
		int imageHeight = pixmImage.Height;

		// Negative deltas mean the fixed size is smaller than the image. For example, a fixed
		// width of 800 on a 1000 pixel image gives deltaX = -200.
		int deltaX = result.Width - imageWidth;
		int deltaY = result.Height - imageHeight;

		// If the image would need no cropping by this filter, return the image unchanged
		if (deltaX == 0 && deltaY == 0)
			return Rectangle.Empty;

		// We need a crop. 
		// If needed, compute the X position
		Crop.CropHorzAlignment horzAlignment = m_Filter.HorzAlignment;
		// An alignment not listed leaves X at the new Rectangle's default of 0.
		switch (horzAlignment)
		{
			case Crop.CropHorzAlignment.Left:
				result.X = 0;
				break;
			case Crop.CropHorzAlignment.Center:
				// Integer division truncates toward zero: a deltaX of -200 gives X = 100, and -201
				// also gives 100. A larger fixed size gives a negative X, so the rectangle starts
				// left of the image.
				result.X = deltaX / -2;
				break;
			case Crop.CropHorzAlignment.Right:
				result.X = -deltaX;
				break;
		}

		// If needed, computer the Y position
		Crop.CropVertAlignment vertAlignment = m_Filter.VertAlignment;
		switch (vertAlignment)
		{
			case Crop.CropVertAlignment.Top:
				result.Y = 0;
				break;

			case Crop.CropVertAlignment.Center:
				result.Y = deltaY / -2;
				break;

			case Crop.CropVertAlignment.Bottom:
				result.Y = -deltaY;
				break;
		}

		return result;
	}

	/// <summary>
	/// Finds the margins around the content of a bilevel image (made equal on opposite sides when
	/// ForceSymmetry is set), stores them in the result, and returns the rectangle inside them.
	/// </summary>
	unsafe protected Rectangle DetectMargins(InliteImage binaryImage, PixIpResult filterResult)
	{
		ImageRECT content;
		GetImageMargins(&content, binaryImage);
		int left = content.left, top = content.top;
		// The native rectangle holds content coordinates, so the right and bottom margins are
		// measured back from the image size. For example, with a width of 1000 and content from 50
		// to 900, the margins are left 50 and right 100.
		int right = binaryImage.Width - content.right, bottom = binaryImage.Height - content.bottom;
		if (m_Filter.ForceSymmetry)
		{
			// Taking the smaller margin keeps all content inside. In the example above, both
			// margins become 50 and the rectangle spans 50 to 950.
			left = right = System.Math.Min(left, right);
			top = bottom = System.Math.Min(top, bottom);
		}

		if (filterResult != null)
		{
			filterResult.Add(ResultTopMargin, top);
			filterResult.Add(ResultLeftMargin, left);
			filterResult.Add(ResultRightMargin, right);
			filterResult.Add(ResultBottomMargin, bottom);
		}
		return Rectangle.FromLTRB(left, top, binaryImage.Width - right, binaryImage.Height - bottom);
	}

	/// <summary>
	/// The rectangle inside the filter's Top, Left, Right and Bottom margins.
	/// </summary>
	protected Rectangle GetRectForMargins(IPixIpImage image)
	{
		int left = m_Filter.Left.ToPixels(image.XResolution);
		int top = m_Filter.Top.ToPixels(image.YResolution);
		return Rectangle.FromLTRB(left, top, image.Width - m_Filter.Right.ToPixels(image.XResolution),
			image.Height - m_Filter.Bottom.ToPixels(image.YResolution));
	}

	unsafe protected static InliteImage CropImage(InliteImage binaryImage, Rectangle rect)
	{
		// The converted struct lives on this method's stack, so its address is valid only for the
		// nested CropImage call.
		ImageRECT margins = InlitePageWrapper.InliteLib.ToImageRECT(rect);
		return CropImage(binaryImage, &margins);
	}

	protected static InliteImage ConvertImageToBinary(PixmImage pixmImage)
	{
		InliteImage outputImage = null;
		PixmImage binaryPixmImage = null;
		try
		{
			Threshold threshold = new Threshold();
			threshold.Mode = ThresholdMode.WithinANumericalRange;
			threshold.Algorithm = ThresholdAlgorithm.GlobalResidual;
			// The threshold intermediate is always disposed in the finally block. The bilevel copy
			// is returned to the caller, who must dispose it.
			threshold.Brightness = 24;
			threshold.Contrast = 100;
			threshold.Dither = false;

			binaryPixmImage = threshold.Run(pixmImage, null, false);

			outputImage = new InliteImage();

			PixIpImage.CopyImage(binaryPixmImage, outputImage, ColorFormat.BlackWhite0);
		}
		finally
		{
			if (null != binaryPixmImage)
				binaryPixmImage.Dispose();
		}

		return outputImage;
	}

	/// <summary>
	/// These are the keys under which DetectMargins stores the four margins, in pixels, in the
	/// filter result.
	/// </summary>
	private static string ResultTopMargin = "Top Margin",
	ResultLeftMargin = "Left Margin",
	ResultRightMargin = "Right Margin",
	ResultBottomMargin = "Bottom Margin";
}
