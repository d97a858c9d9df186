/*
 * Wraps the native punch-hole removal call for a BinaryHoleRemoval filter, holding the shared
 * library lock and turning a negative native status into a PixFilterException named after the
 * filter.
 */
using ZaldeRix.Data;
using ZaldeRix;
using ZaldeRix.PixIp;

internal unsafe partial struct BinaryHoleRemovalImpl
{
	public BinaryHoleRemovalImpl(BinaryHoleRemoval filter)
	{
		m_Filter = filter;
	}

	private void RemoveHoles(int inlitePage, tag_EDGES* imageEdges, tag_HOLES* holeSettings)
	{
		// PixIpLib_IMPORT short IRI_RemovePunchHolesEx( HPX_PAGE pHead, void * ptPageEdges, void * pPageHolesInfoPar, __int64 lReserved );
		InlitePageWrapper.InliteLib.Lock();
		try
		{
			if (PixIpLib.IRI_RemovePunchHolesEx(inlitePage, imageEdges, holeSettings, 0L) < 0)
				throw new PixFilterException(m_Filter.Name);
		}
		finally
		{
			// Released in finally, so a failing native call still unlocks the library.
			InlitePageWrapper.InliteLib.Unlock();
		}
	}

	private BinaryHoleRemoval m_Filter;
}
