using ZaldeRix.Data;
using ZaldeRix.PixIp;

internal unsafe partial struct BinaryLineRemovalImpl
{
	/// <summary>
	/// Corrects the lines as the filter's settings say; lengths and gaps are turned into pixels
	/// of the source image, horizontal ones by its X resolution and vertical ones by its Y
	/// resolution.
	/// </summary>
	public void RunFilter(InliteImage sourceImage, int pageHandle, PixIpResult filterResult)
	{
		tag_LINES horzLines;
		horzLines.enable = m_Filter.HorzEnable ? 1 : 0;
		horzLines.straight = m_Filter.HorzStraightLine ? 1 : 0;
		horzLines.minLength = m_Filter.HorzMinLength.ToPixels(sourceImage.XResolution);
		horzLines.maxGap = m_Filter.HorzMaxGap.ToPixels(sourceImage.XResolution);
		horzLines.curvature = m_Filter.HorzCurvature;

		tag_LINES vertLines;
		vertLines.enable = m_Filter.VertEnable ? 1 : 0;
		vertLines.straight = m_Filter.VertStraightLine ? 1 : 0;
		vertLines.minLength = m_Filter.VertMinLength.ToPixels(sourceImage.YResolution);
		vertLines.maxGap = m_Filter.VertMaxGap.ToPixels(sourceImage.YResolution);
		vertLines.curvature = m_Filter.VertCurvature;

		CorrectLines(pageHandle, (int)m_Filter.Mode, &horzLines, &vertLines);
	}
}
