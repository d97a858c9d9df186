using System;
using ZaldeRix;
using ZaldeRix.PixCore;
using ZaldeRix.PixIp;
using ZaldeRix.PixImaging;
using ZaldeRix.PixIp.Statistics;

/// <summary>
/// This is the impl class that performs the BlackOverscanRemoval operations on binary
/// images and images that will be converted to binary images.Implements the methods for 
/// removing/clearing the black overscan from a given Pix Color/Binary Image.
/// </summary>
internal abstract partial class BlackOverscanRemovalImpl
{
	private BlackOverscanRemoval m_Filter;


	// Result Strings
	private static string ResultOverscanBorderTop = "OverscanBorderTop",
		ResultOverscanBorderLeft = "OverscanBorderLeft",
		ResultOverscanBorderRight = "OverscanBorderRight",
		ResultOverscanBorderBottom = "OverscanBorderBottom";

	// Implementation functions
	protected abstract IPixIpImage DoRemoveBlackOverscan(PixIpImage srcImage, PixIpResult filterResult);
	protected abstract IPixIpImage DoClearBlackOverscan(PixIpImage srcImage, PixIpResult filterResult);
	#region Void & Constructor

	/// <summary>
	/// This class is provided to make the implementation independant from the interface methods
	/// </summary>
	/// <param name="filter">The BlackOverscanRemoval Filter</param>
	public BlackOverscanRemovalImpl(BlackOverscanRemoval filter)
	{
		m_Filter = filter;
	}
	#endregion

	public IPixIpImage RunFilter(PixIpImage srcImage, PixIpResult filterResult)
	{
		// Mode is read from the filter for each run, so a value set before the run is the one that
		// counts.
		switch (m_Filter.Mode)
		{
			case BlackOverscanRemoval.FilterMode.RemoveBlackOverscan:
				return DoRemoveBlackOverscan(srcImage, filterResult);

			case BlackOverscanRemoval.FilterMode.ClearBlackOverscan:
				return DoClearBlackOverscan(srcImage, filterResult);

			default:
				throw new PixFilterException(m_Filter.Name);
		}
	}

	protected static InliteImage GetInliteImage(PixIpImage srcImage)
	{
		return srcImage.GetImageForFilter(typeof(InliteImage)) as InliteImage;
	}

	protected static PixmImage GetPixmImage(PixIpImage srcImage)
	{
		return srcImage.GetImageForFilter(typeof(PixmImage)) as PixmImage;
	}

	unsafe protected void DetectBlackBorders(PixmImage pixmImage, ImageRECT* blackBorders,
		IriBorderParams* pBorderParams)
	{
		// Borders are found on a thresholded binary copy, which is always disposed, even if
		// detection throws.
		InliteImage binaryImage = ConvertImageToBinary(pixmImage);

		try
		{
			CleanBorders(binaryImage, blackBorders, pBorderParams);
		}
		finally
		{
			if (null != binaryImage)
				binaryImage.Dispose();
		}
	}

	unsafe protected static InliteImage CropImage(InliteImage binaryImage, ImageRECT* margins)
	{
		int result = InlitePageWrapper.InliteLib.CropImage(binaryImage.InlitePageHandle, margins);

		// Only a positive handle counts as success here; zero or a negative error code yields
		// null.
		if (result > 0)
			return new InliteImage(result);
		else
			return null;
	}

	/// <summary>
	/// This methos converts a PixmImage (not necessarily a binary image) into a binary
	/// image, by Thresholding it.
	/// </summary>
	protected static InliteImage ConvertImageToBinary(PixmImage pixmImage)
	{
		InliteImage outputImage = null;
		PixmImage binaryPixmImage = null;
		try
		{
			Threshold threshold = new Threshold();
			threshold.Mode = ThresholdMode.WithinANumericalRange;
			threshold.Algorithm = ThresholdAlgorithm.GlobalResidual;
			// Brightness 70 is used for single-sample images and 97 for multi-sample ones.
			int defaultBrightness = (pixmImage.SamplesPerPixel == 1) ? 70 : 97;
			threshold.Brightness = defaultBrightness;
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
}
