/*
 * Lazily creates one process-wide DocumentCacheManager the first time it is read.
 */
using ZaldeRix.Caching;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixDoc
{
	/// <summary>
	/// Global class for single instance of the internal components.
	/// </summary>
	public static class DocumentEnvironment
	{
		public static DocumentCacheManager CacheManager
		{
			get
			{
				// Checked before and after taking m_CreateLock. Only early calls take the lock,
				// and concurrent first calls still build a single instance.
				if (m_CacheManager == null)
				{
					lock (m_CreateLock)
					{
						if (m_CacheManager == null)
						{
							m_CacheManager = new DocumentCacheManager();
						}
					}
				}
				return m_CacheManager;
			}
		}

		#region Data members

		private static DocumentCacheManager m_CacheManager = null;
		private static readonly object m_CreateLock = new object();

		#endregion Data members
	}
}
