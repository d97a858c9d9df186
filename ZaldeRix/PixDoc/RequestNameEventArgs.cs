/*
 * Gives RequestImageName handlers the image and the batch counters, and lets them set Name. Name
 * starts as an empty string, so it stays empty if no handler sets it.
 */
using System;
using ZaldeRix.PixScan;

namespace ZaldeRix.PixDoc
{
	/// <summary>
	/// The RequestNameEventArgs class encapsulates Image and BatchCounters classes.
	/// </summary>
	class RequestNameEventArgs : EventArgs
	{
		public RequestNameEventArgs(PixImage image, BatchCounters counters)
		{
			m_Image = image;
			m_Counters = counters;
		}

		public PixImage Image
		{
			get
			{
				return m_Image;
			}
		}

		public BatchCounters Counters
		{
			get
			{
				return m_Counters;
			}
		}

		public String Name
		{
			get
			{
				return m_Name;
			}
			set
			{
				m_Name = value;
			}
		}

		private string m_Name = String.Empty;
		private readonly PixImage m_Image;
		private readonly BatchCounters m_Counters;
	}
}
