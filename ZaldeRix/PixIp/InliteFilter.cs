/*
 * Runs a filter's native callback on a page handle and returns the processed image. When
 * allowModify is false, the work goes to inliteImage.Clone() instead of the passed image. An
 * include region narrows the handle to an ROI page. An exclude region is extracted first and
 * pasted back after the callback, undoing any changes inside it. Any other region type throws.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ZaldeRix.PixIp
{
	// Runs a filter delegate against the page handle of an InliteImage,
	// honouring the include/exclude region of the filter.
	internal struct InliteFilter
	{
		public delegate void InliteFilterRun(InliteImage sourceImage, int pageHandle, PixIpResult filterResult);

		public InliteFilter(PixIpFilter inliteFilter, InliteFilterRun inliteFilterRun)
		{
			Debug.Assert(inliteFilter != null);
			Debug.Assert(inliteFilterRun != null);

			m_InliteFilter = inliteFilter;
			m_InliteFilterRun = inliteFilterRun;
		}

		public InliteImage Run(InliteImage inliteImage, PixIpResult filterResult, [MarshalAs(UnmanagedType.U1)] bool allowModify)
		{
			Debug.Assert(inliteImage != null);

			InliteImage targetImage = allowModify ? inliteImage : inliteImage.Clone();
			int pageHandle = targetImage.InlitePageHandle;
			InliteImage excludedArea = null;
			InliteImageROI roi = null;
			try
			{
				if (m_InliteFilter.Region != null)
				{
					if (m_InliteFilter.Region.RegionType == PixIpRegionType.IncludeRegion)
					{
						// If CreateROI returns null, for a region off the page, the page is left as
						// it is.
						roi = targetImage.CreateROI(m_InliteFilter.Region);
						if (roi == null)
							return targetImage;
						pageHandle = roi.PageHandle;
					}
					else if (m_InliteFilter.Region.RegionType == PixIpRegionType.ExcludeRegion)
					{
						excludedArea = targetImage.ExtractArea(m_InliteFilter.Region);
					}
					else
					{
						throw new PixFilterException(m_InliteFilter.Name);
					}
				}

				// The callback receives the original inliteImage, not targetImage; only pageHandle
				// points at the clone or the ROI.
				m_InliteFilterRun(inliteImage, pageHandle, filterResult);

				if (excludedArea != null)
					targetImage.PasteArea(excludedArea, m_InliteFilter.Region.X, m_InliteFilter.Region.Y);
			}
			finally
			{
				// Disposed even when the callback throws; targetImage itself is returned to the
				// caller and not disposed here.
				if (roi != null)
					((IDisposable)roi).Dispose();
				if (excludedArea != null)
					((IDisposable)excludedArea).Dispose();
			}
			return targetImage;
		}

		private PixIpFilter m_InliteFilter;
		private InliteFilterRun m_InliteFilterRun;
	}
}
