using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using ZaldeRix;

namespace ZaldeRix.WinControls
{
	/// <summary>
	/// Zooms the PixView to a rectangle region drawn by the user.
	/// </summary>
	public class ZoomingInputHandler : PixViewInputHandler
	{
		#region public members

		/// <summary>
		/// Constructor.
		/// </summary>
		public ZoomingInputHandler()
		{
			// The inner handler does the drawing; cursor changes are turned off because a zoom
			// rectangle is not edited after it is drawn.
			m_Regions = new RegionsInputHandler();
			m_Regions.AllowChangeCursor = false;
		}

		/// <summary>
		/// Subscribe to PixView events.
		/// </summary>
		/// <param name="view">PixView object.</param>
		public override void Subscribe(PixView view)
		{
			if (PixViewTracer.Trace.Enabled())
				PixViewTracer.Trace.Info("ZoomingInputHandler - Subscribe to PixView events.");
			
			base.Subscribe(view);
			m_Regions.Subscribe(view);
			// RegionCreated is subscribed after the inner handler is attached to the view.
			m_Regions.RegionCreated += Regions_RegionCreated;
		}

		/// <summary>
		/// Handler's required key modifier for enabling zooming. Handler will starting zoooming only
		/// if all modifers in value are pressed.
		/// </summary>
		public override Keys RequiredModifiers 
		{
			get
			{
				return base.RequiredModifiers;
			}
			set
			{
				base.RequiredModifiers = value ;
				// Modifier keys are passed to the inner handler, because its own key checks decide
				// whether a drag starts.
				m_Regions.RequiredModifiers = value;
			}
		}

		/// <summary>
		/// Handler's optional key modifier for enabling zooming. Handler will starting zoooming only
		/// if all modifers in value are pressed.
		/// </summary>
		public override Keys OptionalModifiers 
		{
			get
			{
				return base.OptionalModifiers;
			}
			set
			{
				base.OptionalModifiers = value;
				m_Regions.OptionalModifiers = value;
			}
		}
 
		#endregion

		#region private members
		
		/// <summary>
		/// Creates the zooming areas event handler.
		/// </summary>
		/// <param name="sender">The origin of the event.</param>
		/// <param name="e">The event arguments.</param>
		private void Regions_RegionCreated(object sender, RegionEventArgs e)
		{
			if (PixViewTracer.Trace.Enabled())
				PixViewTracer.Trace.Info("Zooming region is created.");
			// The created region is removed at once so zoom rectangles never pile up in the inner
			// collection.
			m_Regions.Remove(e.Region);

			if (e.Region.PageRectangle.Height != 0 && e.Region.PageRectangle.Width != 0)
			{
				SolidColorDrawingStrategy Drawing = new SolidColorDrawingStrategy(e.Region);
				Drawing.RegionBrush = Brushes.Transparent;
				Drawing.RegionPen = Pens.Transparent;
				Drawing.ResizeCornersBrush = Brushes.Transparent;
				e.Region.DrawingStrategy = Drawing;

				// The region is added invisibly only for the ZoomTo call and removed right after.
				m_Regions.Add(e.Region);
				AssociatedView.ZoomTo(e.Region);
				m_Regions.Remove(e.Region);
			}
		}

		/// <summary>
		/// Unsubscribe from PixView events.
		/// </summary>
		public override void Unsubscribe()
		{
			if (PixViewTracer.Trace.Enabled())
				PixViewTracer.Trace.Info("ZoomingInputHandler - Unsubscribe from PixView events.");
			m_Regions.RegionCreated -= Regions_RegionCreated;
			m_Regions.Unsubscribe();

			base.Unsubscribe();
		}

		#endregion

		#region members
		
		/// <summary>
		/// The handler for defining zooming areas in the view.
		/// </summary>
		private RegionsInputHandler m_Regions;

		#endregion
	}
}
