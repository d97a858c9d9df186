/*
 * Keeps a thumbnail view scrolling while the cursor stays where the view asks to scroll. Each
 * check maps the cursor to client coordinates and hands it to the view. A 100 ms timer repeats the
 * check until the view reports no scroll is needed, the handler is disabled, or the view is
 * disposed. Checks start when Enable is set true, on each tick, and when the view loses focus.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;


namespace ZaldeRix.WinControls
{
	public class AutoScrollInputHandler : ThumbnailViewInputHandler
	{
		private readonly Timer m_ScrollingTimer = new Timer();
		private bool m_Enabled;

		public AutoScrollInputHandler()
		{
			m_ScrollingTimer.Tick += ScrollingTimer_Tick;
		}


		public override void Subscribe(ThumbnailView view)
		{
			base.Subscribe(view);

			AssociatedView.Leave += ViewLeave;
		}


		public override void Unsubscribe()
		{
			m_ScrollingTimer.Stop();
			
			AssociatedView.Leave -= ViewLeave;
			
			base.Unsubscribe();
		}


		public bool Enable
		{
			get
			{
				return m_Enabled;
			}
			set
			{
				m_Enabled = value;

				if (!m_Enabled)
				{
					m_ScrollingTimer.Stop();
					return;
				}

				ScrollIfNeeded();
			}
		}


		public bool IsScrolling
		{
			get
			{
				return m_ScrollingTimer.Enabled;
			}
		}

		
		private void ScrollIfNeeded()
		{
			if (!m_Enabled)
				return;

			Point mousePosition = AssociatedView.PointToClient(Control.MousePosition);

			if (AssociatedView.ScrollIfNeeded(mousePosition))
			{
				// The interval is set only on start, so repeated successful checks do not restart
				// the 100 ms count.
				if (!m_ScrollingTimer.Enabled)
				{
					m_ScrollingTimer.Interval = 100;
					m_ScrollingTimer.Start();
				}					
			}
			else
				m_ScrollingTimer.Stop();
		}
		

		private void ScrollingTimer_Tick(object sender, EventArgs e)
		{
			if (AssociatedView.IsDisposed)
			{
				m_ScrollingTimer.Stop();
				return;
			}
				
			ScrollIfNeeded();
		}
		

		private void ViewLeave(object sender, EventArgs e)
		{
			ScrollIfNeeded();
		}
	}
}
