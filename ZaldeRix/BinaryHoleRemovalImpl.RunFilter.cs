using ZaldeRix.Data;
using ZaldeRix.PixIp;

internal unsafe partial struct BinaryHoleRemovalImpl
{
	/// <summary>
	/// Removes the punch holes of the filter's size range near the filter's edges; the edge
	/// fractions and the sizes are turned into pixels of the source image.
	/// </summary>
	public void RunFilter(InliteImage sourceImage, int pageHandle, PixIpResult filterResult)
	{
		tag_EDGES imageEdges;
		imageEdges.top = (int)(m_Filter.Top * sourceImage.Height);
		imageEdges.bottom = (int)(m_Filter.Bottom * sourceImage.Height);
		imageEdges.left = (int)(m_Filter.Left * sourceImage.Width);
		imageEdges.right = (int)(m_Filter.Right * sourceImage.Width);

		tag_HOLES holeSettings;
		holeSettings.minSize = m_Filter.MinHoleSize.ToPixels(sourceImage.XResolution);
		holeSettings.maxSize = m_Filter.MaxHoleSize.ToPixels(sourceImage.XResolution);

		RemoveHoles(pageHandle, &imageEdges, &holeSettings);
	}
}
