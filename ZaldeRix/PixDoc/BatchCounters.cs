using System;

namespace ZaldeRix.PixDoc
{
	/// <summary>
	/// Document, page and side counts of a batch, advanced by PageProcessing.
	/// </summary>
	[Serializable]
	public class BatchCounters
	{
		public int DocumentCount
		{
			get { return m_DocumentCount; }
			set { m_DocumentCount = value; }
		}

		public int PageCount
		{
			get { return m_PageCount; }
			set { m_PageCount = value; }
		}

		public int SideCount
		{
			get { return m_SideCount; }
			set { m_SideCount = value; }
		}

		public BatchCounters Clone()
		{
			return (BatchCounters)MemberwiseClone();
		}

		private int m_DocumentCount;
		private int m_PageCount;
		private int m_SideCount;
	}
}
