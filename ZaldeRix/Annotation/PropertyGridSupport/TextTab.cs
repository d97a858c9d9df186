using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;
using System.ComponentModel.Design.Serialization;


namespace ZaldeRix.Annotation.PropertyGridSupport
{
	/// <summary>
	/// Class to remve a warning given by the ItemCollectionEditor when AcceptsTab is active
	/// </summary>
	class TextTab
	{
		/// <summary>
		/// Holds one tab stop so the collection editor edits an object with a Value property
		/// instead of a bare float.
		/// </summary>
		private float m_Value;

		public TextTab(float value)
		{
			m_Value = value;
		}

		[PixAnnDisplayName("PropValue")]
		[TypeConverter(typeof(PositiveFloatConverter))]
		public float Value
		{
			get { return m_Value; }
			set { m_Value = value; }
		}

		/// <summary>
		/// Shows the number itself as the entry's text in the editor's member list.
		/// </summary>
		public override string ToString()
		{
			return m_Value.ToString();
		}
	}	
}
