namespace ZaldeRix.PixIp
{
	internal partial class DibImage
	{
		/// <summary>
		/// Frees the DIB and the callback handle; later calls do nothing.
		/// </summary>
		private void DisposeManagedObjects()
		{
			if (!m_Disposed)
			{
				DisposeUnmanagedResources();
				if (m_DibPage != null)
				{
					m_DibPage.Dispose();
					m_DibPage = null;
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
		/// Called by the RAS2CLIP driver with the DIB it made (lParam, a global memory handle);
		/// this image owns it from now on.
		/// </summary>
		private void EZoneCallbackDib(long pDriver, int lParam)
		{
			DibPage = new DibPageWrapper(lParam);
		}
	}
}
