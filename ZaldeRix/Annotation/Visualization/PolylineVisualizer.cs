/*
 * Builds a polyline one vertex per click and lets its vertices be dragged afterwards, reusing
 * FreehandVisualizer for drawing and hit testing. During creation, the last point is a rubber band
 * that follows the mouse, and each left click fixes it and appends a new one. While the control is
 * selected, UpdateResizeBoxes keeps one ResizeBox child control per vertex in m_BoxesList, whose
 * index matches the vertex index and the box Tag. Dragging a box raises LineResizeBoxMoved, which
 * moves that vertex.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZaldeRix.Annotation.Visualization
{
	/// <summary>
	/// Visualizes the polyline.
	/// </summary>
	internal class PolylineVisualizer : FreehandVisualizer
	{
		/// <summary>
		/// Slot i holds the box for vertex i, or null once it has been disposed. UpdateResizeBoxes
		/// trims trailing slots.
		/// </summary>
		private List<Controls.ResizeBox> m_BoxesList = new List<Controls.ResizeBox>( 10 );

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="PolylineVisualizer"/> class.
		/// </summary>
		public PolylineVisualizer( Controls.AnnotationControl control )
			: base( control )
		{
		}

		#endregion

		#region Implementation of item creation

		internal override bool DoCreationMouseDown( MouseEventArgs pe )
		{
			if ( pe.Button == MouseButtons.Left )
			{
				PolylineAnnotation line = (PolylineAnnotation) Control.Item;
				ItemPoints points = line.Points;
				if ( !CreationMode )
				{
					// Two identical points are added: the first is fixed and the second is the
					// rubber band that mouse moves overwrite.
					CreationMode = true;
					points.Points.Clear();
					points.Points.Add( Transformer.TransformPoint( pe.Location, Control.ReverseTransform ) );
                    points.Points.Add( Transformer.TransformPoint(pe.Location, Control.ReverseTransform));
				}
				else
				{
					// A later click first snaps the rubber band to the click, then appends a fresh
					// rubber band at the same spot.
					DoCreationMouseMove( pe );
					points.Points.Add( Transformer.TransformPoint( pe.Location, Control.ReverseTransform ) );
				}
				line.Points = points;
			}
			else
				if ( pe.Button == MouseButtons.Right )
					return true;
				else
					if ( !CreationMode )
						return true;
			return false;
		}

		internal override bool DoCreationMouseUp( MouseEventArgs pe )
		{
			if ( !CreationMode )
				return true;
			if ( pe.Button == MouseButtons.Left )
			{
				// Releasing the button only updates the rubber band and never finishes creation;
				// DoCreationEnd does that.
				DoCreationMouseMove( pe );
			}
			return false;
		}

		internal override bool DoCreationMouseMove( MouseEventArgs pe )
		{
			if ( !CreationMode )
				return true;

			PolylineAnnotation line = (PolylineAnnotation) Control.Item;
			ItemPoints points = line.Points;
            // The last point is overwritten, not appended, so moving the mouse between clicks only
            // updates the rubber band.
            points.Points[points.Points.Count - 1] = Transformer.TransformPoint(pe.Location, Control.ReverseTransform);
			line.Points = points;
			return false;
		}

		internal override bool DoCreationMouseCaptureChanged( EventArgs pe )
		{
			return false;
		}

		internal override void DoCreationEnd()
		{
			CreationMode = false;
		}

		#endregion

		#region Implementation of added resizing methods

		/// <summary>
		/// Update resize boxes bounds and visibility according to the video-annotation item bounds
		/// </summary>
		/// <param name="item"></param>
		public override void UpdateResizeBoxes( AnnotationItem item )
		{
			PolylineAnnotation PolylineAnnotation = (PolylineAnnotation) item;

			ItemPoints points = PolylineAnnotation.Points;
			bool state = Control.Selected;

			// When the control is not selected, cnt is 0, so every existing box is removed below.
			int cnt = ! state ? 0 : points.Points.Count;

			// Indices are walked from 0 upward, so UpdateLineBox never sees an index beyond the
			// end of the list.
			for ( int i = 0; i < cnt; i++ )
				UpdateLineBox( PolylineAnnotation, i, Transformer.RoundPoint( points.Points[ i ] ), state );

			// Boxes for vertices that no longer exist, or for every vertex when deselected, are
			// disposed; their slots are cut off next.
			for ( int i = cnt; i < m_BoxesList.Count; i++ )
				UpdateLineBox( PolylineAnnotation, i, Point.Empty, false );

			if ( cnt < m_BoxesList.Count )
				m_BoxesList.RemoveRange( cnt, m_BoxesList.Count - cnt );

			base.UpdateResizeBoxes( item );
		}

		/// <summary>
		/// Updates the line box with the specified index.
		/// </summary>
		protected virtual void UpdateLineBox( PolylineAnnotation item, int index, Point point, bool state )
		{
			if ( state )
			{
				// get the location of the box to be created
				point.Offset( -ResizeBoxSize / 2, -ResizeBoxSize / 2 );
				point.Offset( -Control.Left, -Control.Top );

				// re-add box in case it is not present in the boexes list anymore
				// due to some unknown reasons
				if ( index >= m_BoxesList.Count || m_BoxesList[index] == null )
				{
					// add resizing box for the point
                    Controls.ResizeBox box = new Controls.ResizeBox();
					box.BackColor = SystemColors.Window;
					box.FillColor = SystemColors.Info;
					box.ForeColor = SystemColors.WindowText;
					box.Size = new Size( ResizeBoxSize, ResizeBoxSize );
					box.Location = point;
					box.Anchor = AnchorStyles.Left | AnchorStyles.Top;
					box.Cursor = Cursors.SizeNESW;
					// The Tag carries the vertex index that LineResizeBoxMoved reads back.
					box.Tag = index;
					Control.Controls.Add( box );
					// The box is placed in the child order at its vertex index.
					Control.Controls.SetChildIndex( box, index );
                    if ( index < m_BoxesList.Count )
                        m_BoxesList[ index ] = box;
                    else
                        m_BoxesList.Add( box );
					// The handler is attached only when a box is created, so reused boxes are not
					// subscribed twice.
					box.ControlMoved += LineResizeBoxMoved;
				}
				else
				{
                    Controls.ResizeBox resizingBox = m_BoxesList[index];
					resizingBox.Location = point;
					resizingBox.Size = new Size( ResizeBoxSize, ResizeBoxSize );
					resizingBox.BackColor = SystemColors.Window;
					resizingBox.FillColor = SystemColors.Info;
					resizingBox.ForeColor = SystemColors.WindowText;
				}
			}
			else
			{
				// Removal requires index to be inside the list; UpdateResizeBoxes only passes such
				// indices.
				if ( m_BoxesList[index] != null )
				{
					Control.Controls.Remove( m_BoxesList[index] );
					m_BoxesList[index].Dispose();
					m_BoxesList[index] = null;
				}
			}
		}

		/// <summary>
		/// Called when a point's resize box has moved.
		/// </summary>
		protected virtual void LineResizeBoxMoved( object sender, MouseEventArgs e )
		{
			int type = (int) ( (Controls.ResizeBox) sender ).Tag;

			// The event coordinates are used as a drag offset, not as a position.
			int dX = e.X;
			int dY = e.Y;

			if ( ! ( dX == 0 && dY == 0 ) )
			{
				ItemPoints points = ( (PolylineAnnotation) Control.Item ).Points;
				// The vertex is moved in transformed (display) coordinates, where the image bounds
				// are known.
				PointF point = ( (PolylineAnnotation) Control.TransformedItem ).Points.Points[ type ];

				// move the x coordinate of specified point
				point.X += dX;
				// Each coordinate is clamped to the image area shifted by the drawing offset. For
				// example, with offset 10 and width 200, X = 205 dragged by +10 becomes 210.
				if ( point.X < Control.DrawingTransform.Offset.X )
					point.X = Control.DrawingTransform.Offset.X;

				if ( point.X > Control.TransformedItem.ReferencedImageSize.Width + Control.DrawingTransform.Offset.X )
					point.X = Control.TransformedItem.ReferencedImageSize.Width + Control.DrawingTransform.Offset.X;

				// move the y coordinate of specified point
				point.Y += dY;
				if ( point.Y < Control.DrawingTransform.Offset.Y )
					point.Y = Control.DrawingTransform.Offset.Y;

				if ( point.Y > Control.TransformedItem.ReferencedImageSize.Height + Control.DrawingTransform.Offset.Y )
					point.Y = Control.TransformedItem.ReferencedImageSize.Height + Control.DrawingTransform.Offset.Y;

				// The clamped point is mapped back to item coordinates before it is stored.
				points.Points[ type ] = Transformer.TransformPoint( point, Control.ReverseTransform );

				// A SecurityException thrown by the Points setter is swallowed, so a refused
				// change does not abort the drag.
				try
				{
                    ( (PolylineAnnotation)Control.Item ).Points = points;
				}
				catch ( System.Security.SecurityException )
				{
					// the change may be disallowed; it is ignored then
				}
			} // if
		}
		#endregion
	}
}
