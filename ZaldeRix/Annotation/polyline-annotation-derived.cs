using System;

using System.Drawing;
using System.Windows.Forms;

using ZaldeRix.PixCore;
using ZaldeRix.Annotation.Controls;
using ZaldeRix.Annotation.Visualization;

namespace ZaldeRix.Annotation
{
	/// <summary>
	/// An annotation representing a freehand tracing.
	/// </summary>
	[Serializable]
	[AnnotationItem()]
	[AnnotationControl(typeof(AnnotationControl))]
	[AnnotationVisualizer(typeof(FreehandVisualizer))]

	public class FreehandAnnotation : PolylineAnnotation
	{
		// Cursor stored in a memory stream
		static private Cursor ms_Cursor = new Cursor(new System.IO.MemoryStream(Properties.Resources.FreehandCursor, false));

		// Constructors
		/// <summary>
		/// Constructs a <see cref="FreehandAnnotation"/> object, having all its members
		/// having their default value, unless explicitely set up.
		/// <para>
		/// Through <see cref="AnnotationEnvironment.InitializeItem"/> it is possible to
		/// make some changes on all the items created with this constructor.
		/// </para>
		/// </summary>
		public FreehandAnnotation() : base(false, false, false)
		{
			// The default item registered for this type is copied over the flags passed to the
			// base; a null default leaves the freehand open and without arrow tips.
			Initialize(AnnotationEnvironment.GetDefaultItemSafe(GetType()));
		}

		/// <summary>
		/// Constructs a <see cref="FreehandAnnotation"/> object, having
		/// all the members cloned from the <paramref name="source"/> object.
		/// </summary>
		/// <param name="source">The value to clone.</param>
		public FreehandAnnotation(FreehandAnnotation source) : base(false, false, false)
		{
			// Base flags are all false here, but every field including tips and closure is
			// overwritten from the source by Initialize.
			Initialize(source);
		}

		// Overridable properties
		/// <summary>
		/// Gets the default icon used for freehand items.
		/// </summary>
		public override Image DefaultIcon
		{
			get
			{
				return Properties.Resources.Freehand_Icon;
			}
		}

		/// <summary>
		/// Gets the cursor associated to freehand items.
		/// </summary>
		public override Cursor DefaultCursor
		{
			get
			{
				// One static cursor is shared by every freehand item, so callers must not dispose
				// it.
				return ms_Cursor;
			}
		}

		// Overridden methods
		/// <summary>
		/// Clones the item.
		/// </summary>
		public override AnnotationItem Clone()
		{
			// Cloning goes through the copy constructor so points are deep-copied and line and
			// tips are copied by value.
			return new FreehandAnnotation(this);
		}
	}

	/// <summary>
	/// An annotation representing a line.
	/// </summary>
	[Serializable]
	[AnnotationItem()]
	[AnnotationControl(typeof(AnnotationControl))]
	[AnnotationVisualizer(typeof(PolylineVisualizer))]

	public class LineAnnotation : PolylineAnnotation
	{
		// Cursor stored in a memory stream
		static private Cursor ms_Cursor = new Cursor(new System.IO.MemoryStream(Properties.Resources.LineCursor, false));

		// Constructors
		/// <summary>
		/// Constructs a <see cref="LineAnnotation"/> object, having all its members
		/// having their default value, unless explicitely set up.
		/// <para>
		/// Through <see cref="AnnotationEnvironment.InitializeItem"/> it is possible to
		/// make some changes on all the items created with this constructor.
		/// </para>
		/// </summary>
		public LineAnnotation() : base(false, false, false)
		{
			// A line starts open with no visible tips; the environment default, when present,
			// replaces these.
			Initialize(AnnotationEnvironment.GetDefaultItemSafe(GetType()));
		}

		/// <summary>
		/// A <paramref name="protected"/> constructor that takes the arrow tips as parameters.
		/// </summary>
		/// <param name="headTip">Head arrow visible.</param>
		/// <param name="tailTip">Tail arrow visible.</param>
		protected LineAnnotation(bool headTip, bool tailTip) : base(false, headTip, tailTip)
		{
			// Passing null keeps the tip flags chosen by the derived class, since Initialize
			// returns early on null.
			Initialize(null);
		}

		/// <summary>
		/// Constructs a <see cref="LineAnnotation"/> object, having
		/// all the members cloned from the <paramref name="source"/> object.
		/// </summary>
		/// <param name="source">The value to clone.</param>
		public LineAnnotation(LineAnnotation source) : base(false ,false, false)
		{
			Initialize(source);
		}

		// Overridable properties
		/// <summary>
		/// Gets the default icon for line items.
		/// </summary>
		public override Image DefaultIcon
		{
			get
			{
				return Properties.Resources.Line_Icon;
			}
		}

		/// <summary>
		/// Gets the cursor associated to line items.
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
			// Each subclass overrides Clone so the copy keeps its own runtime type and cursor.
			return new LineAnnotation(this);
		}
	}

	/// <summary>
	/// An annotation representing an arrow.
	/// </summary>
	[Serializable]
	[AnnotationItem()]
	[AnnotationControl(typeof(AnnotationControl))]
	[AnnotationVisualizer(typeof(PolylineVisualizer))]

	public class ArrowAnnotation : LineAnnotation
	{
		// Cursor stored in a memory stream
		static private Cursor ms_Cursor = new Cursor(new System.IO.MemoryStream(Properties.Resources.ArrowCursor, false));

		// Constructors
		/// <summary>
		/// Constructs a <see cref="ArrowAnnotation"/> object, having all its members
		/// having their default value, unless explicitely set up.
		/// <para>
		/// Through <see cref="AnnotationEnvironment.InitializeItem"/> it is possible to
		/// make some changes on all the items created with this constructor.
		/// </para>
		/// </summary>
		public ArrowAnnotation() : base(true, false)
		{
			// The head tip is visible before the environment default is applied; a default item
			// may still change it.
			Initialize(AnnotationEnvironment.GetDefaultItemSafe(GetType()));
		}

		/// <summary>
		/// Constructs a <see cref="ArrowAnnotation"/> object, having
		/// all the members cloned from the <paramref name="source"/> object.
		/// </summary>
		/// <param name="source">The value to clone.</param>
		public ArrowAnnotation(ArrowAnnotation source) : base(true, false)
		{
			// The head tip flag set here is replaced by the source's tip during Initialize.
			Initialize(source);
		}

		// Overridable properties
		/// <summary>
		/// Gets the default icon for arrow items.
		/// </summary>
		public override Image DefaultIcon
		{
			get
			{
				return Properties.Resources.Arrow_Icon;
			}
		}

		/// <summary>
		/// Gets the cursor associated to arrow items.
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
			return new ArrowAnnotation(this);
		}
	}
}
