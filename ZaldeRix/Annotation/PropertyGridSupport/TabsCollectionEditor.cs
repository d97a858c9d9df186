/*
 * Lets a property grid edit a collection of float tab positions as TextTab wrappers, each exposing
 * a single Value. GetItems wraps each stored float. SetItems unwraps the edited wrappers back to
 * floats before the base stores them, and returns the result as a Collection of Single.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;


namespace ZaldeRix.Annotation.PropertyGridSupport
{
	#region Class TabsCollectionEditor

	class TabsCollectionEditor: WrappingCollectionEditor<TextTab>
	{
		public TabsCollectionEditor(Type t)
			: base(typeof(System.Collections.ObjectModel.Collection<TextTab>))
		{
		}

		protected override object CreateInstance(Type itemType)
		{
			// A newly added tab gets the value 1.
			return new TextTab(1);
		}

		protected override object SetItems(object editValue, object[] value)
		{
			var items = new object[value.Length];

			for (int index = 0; index < value.Length; index++)
				items[index] = ((TextTab)value[index]).Value;

			return new System.Collections.ObjectModel.Collection<System.Single>(
				(IList<System.Single>)base.SetItems(editValue, items));
		}

		protected override object[] GetItems(object editValue)
		{
			var baseItems = base.GetItems(editValue);
			var items = new TextTab[baseItems.Length];
			for (int index = 0; index < baseItems.Length; index++)
				items[index] = new TextTab((float)baseItems[index]);
			return items;
		}
	}
	#endregion
}
