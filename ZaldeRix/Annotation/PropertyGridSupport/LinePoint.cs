using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;
using System.ComponentModel.Design.Serialization;


namespace ZaldeRix.Annotation.PropertyGridSupport
{
	/// <summary>
	/// Wraps a line point so that its coordinates can be edited in the ItemCollectionEditor
	/// </summary>
	class LinePoint
	{
		/// <summary>
		/// Stored as a struct, so X and Y setters change this wrapper's copy; the edited point only
		/// comes back through Value.
		/// </summary>
		private PointF m_Value;

		public LinePoint(PointF value)
		{
			m_Value = value;
		}

		/// <summary>
		/// X and Y are the only public properties, so they are what the property grid shows for
		/// each point.
		/// </summary>
		[TypeConverter(typeof(LimitedFloatConverter))]
		public float X
		{
			get { return m_Value.X; }
			set { m_Value.X = value; }
		}

		[TypeConverter(typeof(LimitedFloatConverter))]
		public float Y
		{
			get { return m_Value.Y; }
			set { m_Value.Y = value; }
		}

		/// <summary>
		/// Internal so the grid does not show it; the points editor reads and writes through it.
		/// </summary>
		internal PointF Value
		{
			get { return m_Value; }
			set { m_Value = value; }
		}

		public override string ToString()
		{
			return m_Value.ToString();
		}
	}	
}
