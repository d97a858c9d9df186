using System;
using System.Drawing;
using System.Windows.Forms;

using ZaldeRix.Annotation.Visualization;
using ZaldeRix.Annotation.Controls;

namespace ZaldeRix.Annotation
{
	/// <summary>
	/// An ellipse having a box as bounding object.
	/// </summary>
	[Serializable]
	[AnnotationItem()]
	[AnnotationControl(typeof(AnnotationControl))]
	[AnnotationVisualizer(typeof(BoxVisualizer))]

	public class EllipseAnnotation : BoxAnnotation
	{
		// Cursor stored in a memory stream
		static private Cursor ms_Cursor = new Cursor(new System.IO.MemoryStream(Properties.Resources.EllipseCursor, false));

		// Constructors
		/// <summary>
		/// Constructs an <see cref="EllipseAnnotation"/> object, having all its members
		/// having their default value, unless explicitely set up.
		/// <para>
		/// Through <see cref="AnnotationEnvironment.InitializeItem"/> it is possible to
		/// make some changes on all the items created with this constructor.
		/// </para>
		/// </summary>
		public EllipseAnnotation() : base(new SizeF(0.5f, 0.5f))
		{
			// A new ellipse starts with a 0.5 by 0.5 size before any environment default replaces
			// it.
			Initialize(AnnotationEnvironment.GetDefaultItemSafe(GetType()));
		}

		/// <summary>
		/// Constructs an <see cref="EllipseAnnotation"/> object, having
		/// all the members cloned from the <paramref name="source"/> object.
		/// </summary>
		/// <param name="source">The value to clone.</param>
		public EllipseAnnotation(EllipseAnnotation source) : base(null)
		{
			// The base gets null because the whole state, including size, comes from the source.
			Initialize(source);
		}

		// Overridable properties
		/// <summary>
		/// Gets the default icon for ellipse items.
		/// </summary>
		public override Image DefaultIcon
		{
			get
			{
				return Properties.Resources.Ellipse_Icon;
			}
		}

		/// <summary>
		/// Gets the cursor associated to ellipse items.
		/// </summary>
		public override Cursor DefaultCursor
		{
			get
			{
				return ms_Cursor;
			}
		}

		// Overridden methods
		/// <summary>
		/// Clones the item.
		/// </summary>
		public override AnnotationItem Clone()
		{
			// Cloning through the copy constructor keeps the ellipse type and its box state.
			return new EllipseAnnotation(this);
		}
	}
}
