/*
 * Lets a property grid edit a collection of PointF values as LinePoint wrappers, each exposing X
 * and Y. GetItems wraps each stored point, so (3.5, 2) becomes a LinePoint with X 3.5 and Y 2.
 * SetItems unwraps the edited wrappers back to PointF before the base stores them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;


namespace ZaldeRix.Annotation.PropertyGridSupport
{
	#region Class PointsCollectionEditor

	class PointsCollectionEditor: WrappingCollectionEditor<LinePoint>
	{
		/// <summary>
		/// The base is always given the LinePoint collection type, so the editor's items are
		/// wrappers rather than raw points.
		/// </summary>
		public PointsCollectionEditor(Type t)
			: base(typeof(System.Collections.ObjectModel.Collection<LinePoint>))
		{
		}


		protected override object CreateInstance(Type itemType)
		{
			// New items start at the origin.
			return new LinePoint(new PointF(0f, 0f));
		}
		protected override object SetItems(object editValue, object[] value)
		{
			var items = new object[value.Length];

			for (int index = 0; index < value.Length; index++)
				items[index] = ((LinePoint)value[index]).Value;

            return new System.Collections.ObjectModel.Collection<System.Drawing.PointF>((IList<System.Drawing.PointF>)base.SetItems(editValue, items));
		}
		
		protected override object[] GetItems(object editValue)
		{
			var baseItems = base.GetItems(editValue);
			var items = new LinePoint[baseItems.Length];
			for (int index = 0; index < baseItems.Length; index++)
				items[index] = new LinePoint((PointF)baseItems[index]);
			return items;
		}
	}
	#endregion
}
