/*
 * Event data naming a region; the changing variant adds a Cancel flag, which stays false until a
 * handler sets it.
 */
using System;

namespace ZaldeRix.WinControls
{
	public class RegionEventArgs : EventArgs
	{
		private PixRegion	m_Region;

		public RegionEventArgs(PixRegion region)
		{
			m_Region = region;
		}

		public PixRegion Region
		{
			get {return m_Region;}
		}
	}

	public class RegionChangingEventArgs : RegionEventArgs
	{
		private bool m_Cancel;
		public RegionChangingEventArgs(PixRegion region)
			: base(region)
		{
		}

		public bool Cancel
		{
			get {return m_Cancel;}
			set	{m_Cancel = value;}
		}
	}
}
