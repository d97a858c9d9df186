/*
 * Wraps the native line-correction call for a BinaryLineRemoval filter, passing the mode and
 * separate horizontal and vertical settings under the shared library lock; a negative status
 * raises PixFilterException.
 */
using ZaldeRix.Data;
using ZaldeRix;
using ZaldeRix.PixIp;

internal unsafe partial struct BinaryLineRemovalImpl
{
	public BinaryLineRemovalImpl(BinaryLineRemoval filter)
	{
		m_Filter = filter;
	}

	private void CorrectLines(
		int inlitePage,
		int mode,
		tag_LINES* horzLineSettingsPtr,
		tag_LINES* vertLineSettingsPtr)
	{
		InlitePageWrapper.InliteLib.Lock();
		try
		{
			if (PixIpLib.IRI_CorrectLines(
				inlitePage,
				mode,
				horzLineSettingsPtr,
				vertLineSettingsPtr) < 0)
				throw new PixFilterException(m_Filter.Name);
		}
		finally
		{
			InlitePageWrapper.InliteLib.Unlock();
		}
	}

	private BinaryLineRemoval m_Filter;
}
