/*
 * Event data giving the page rectangle of a region that is being created.
 */
using System;
using System.Drawing;

namespace ZaldeRix.WinControls
{
	public class RegionCreatingEventArgs : EventArgs
	{
		private Rectangle m_Rect;
		public RegionCreatingEventArgs(Rectangle rect)
		{
			m_Rect = rect;
		}

		public Rectangle PageRect	{get {return m_Rect;}}
	}
}
