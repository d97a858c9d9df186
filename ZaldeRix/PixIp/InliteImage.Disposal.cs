namespace ZaldeRix.PixIp
{
	internal partial class InliteImage
	{
		/// <summary>
		/// Frees the page and the callback handle; later calls do nothing.
		/// </summary>
		private void DisposeManagedObjects()
		{
			if (!m_Disposed)
			{
				DisposeUnmanagedResources();
				if (m_inlitePage != null)
				{
					m_inlitePage.Dispose();
					m_inlitePage = null;
				}
				if (m_delegateHandle.HasValue)
				{
					m_delegateHandle.Value.Free();
					m_delegateHandle = null;
				}
				m_Disposed = true;
			}
		}

		/// <summary>
		/// Called by the target driver with the page it made (lParam); this image owns it from
		/// now on.
		/// </summary>
		private void EZoneCallbackInlite(long pDriver, long lParam)
		{
			InlitePage = new InlitePageWrapper((int)lParam);
		}
	}
}
