using System;

using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using System.Reflection;
using ZaldeRix.PixCore;
using ZaldeRix.Annotation.Controls;
using ZaldeRix.Annotation.Visualization;
using ZaldeRix.Annotation.PropertyGridSupport;

namespace ZaldeRix.Annotation
{
	/// <summary>
	/// Polyline-based annotation items have Line and Points properties.
	/// </summary>
	[Serializable]
	[AnnotationItem()]
	[AnnotationControl(typeof(AnnotationControl))]
	[AnnotationVisualizer(typeof(PolylineVisualizer))]

	public class PolylineAnnotation : AnnotationItem
	{
		// Cursor stored in a memory stream
		static private Cursor ms_Cursor = new Cursor(new System.IO.MemoryStream(Properties.Resources.PolylineCursor, false));

		// Private members
		private ItemLine m_Line = new ItemLine(Color.Black);
		/// <summary>
		/// Points start open; the protected constructor changes this before initialization.
		/// </summary>
		private ItemPoints m_Points = new ItemPoints(false);
		private ItemArrowTip m_HeadTip = new ItemArrowTip(false);
		private ItemArrowTip m_TailTip = new ItemArrowTip(false);

		// Constructors
		/// <summary>
		/// Constructs a <see cref="PolylineAnnotation"/> object having
		/// <see cref="ItemPoints.Closed"/> the <see cref="Points"/> property,
		/// and <see cref="ItemArrowTip.Visible"/> the <see cref="HeadTip"/> and <see cref="TailTip"/>
		/// properties, set to <see langword="false"/> (unless modified by
		/// <see cref="AnnotationEnvironment.InitializeItem"/>), all the other
		/// members having the default value.
		/// </summary>
		public PolylineAnnotation() : base(null)
		{
			Initialize(AnnotationEnvironment.GetDefaultItemSafe(GetType()));
		}

		/// <summary>
		/// Constructs a <see cref="PolylineAnnotation"/> object having the <see cref="Points"/>
		/// <see cref="ItemPoints.Closed"/>, and the <see cref="HeadTip"/> and <see cref="TailTip"/>
		/// <see cref="ItemArrowTip.Visible"/>, properties equal to the values specified, all the
		/// other members having the default value, unless explicitely set up.
		/// <para>
		/// This <paramref name="protected"/> constructor can be useful when one or more of those
		/// three properties need a different value from its default one, or when one wants to customize
		/// particular aspects (<paramref name="superclass"/>)s of <see cref="ItemPoints"/>.
		/// </para>
		/// </summary>
		/// <param name="pointsClosed">The <see cref="Points"/> property <see cref="ItemPoints.Closed"/> value.</param>
		/// <param name="headTip">The <see cref="HeadTip"/> property <see cref="ItemArrowTip.Visible"/> value.</param>
		/// <param name="tailTip">The <see cref="TailTip"/> property <see cref="ItemArrowTip.Visible"/> value.</param>
		protected PolylineAnnotation(bool pointsClosed, bool headTip, bool tailTip) : base(null)
		{
			// The flags are set before Initialize(null), which leaves them untouched and only
			// makes the line visible.
			m_Points.Closed = pointsClosed;
			m_HeadTip.Visible = headTip;
			m_TailTip.Visible = tailTip;
			Initialize(null);
		}

		/// <summary>
		/// Constructs a <see cref="PolylineAnnotation"/> object, having
		/// all the members cloned from the <paramref name="source"/> object.
		/// </summary>
		/// <param name="source">The value to clone.</param>
		public PolylineAnnotation(PolylineAnnotation source) : base(null)
		{
			Initialize(source);
		}

		// Overridable properties

		/// <summary>
		/// Gets the default icon for polyline items.
		/// </summary>
		public override Image DefaultIcon
		{
			get
			{
				return Properties.Resources.Polyline_Icon;
			}
		}

		/// <summary>
		/// Gets the cursor associated to polyline items.
		/// </summary>
		public override Cursor DefaultCursor
		{
			get
			{
				return ms_Cursor;
			}
		}

		/// <summary>
		/// Line attributes.
		/// </summary>
		[Browsable(true)]
		[
		PixAnnDescription("DescLineProperties"),
		PixAnnCategory("CatAppearance"),
		PixAnnDisplayName("PropLine")
		]

		public virtual ItemLine Line
		{
			get
			{
				lock(SyncRoot)
				{
					return this.m_Line;
				}
			}
			set
			{
				this.Lock();
				try
				{
					value.Validate();

					if(this.m_Line.Equals(value))
						return;

					ChangeEventArgs ea = new ChangeEventArgs(this, this.Document, this, MethodBase.GetCurrentMethod().Name, value);
					this.OnChanging(ea);
					this.m_Line = value;
					this.OnChanged(ea);
				}
				finally
				{
					this.Unlock();
				}
			}
		}

		/// <summary>
		/// Points defining the item; when there is only one, the <see cref="ItemPoints.Closed"/>
		/// property is ignored.
		/// </summary>
		[Browsable(true)]
		[
		PixAnnDescription("DescPointsOfTheLine"),
		PixAnnCategory("CatAppearance"),
		PixAnnDisplayName("PropPoints")
		]

		public virtual ItemPoints Points
		{
			get
			{
				lock(SyncRoot)
				{
					// A clone is returned so editing the result does not change the item without
					// notification.
					return this.m_Points.Clone();
				}
			}
			set
			{
				this.Lock();
				try
				{
					value.Validate();

					// Unlike the other setters this compares with ==, not Equals.
					if(this.m_Points == value)
						return;

					ChangeEventArgs ea = new ChangeEventArgs(this, this.Document, this, MethodBase.GetCurrentMethod().Name, value);
					this.OnChanging(ea);
					this.m_Points = value.Clone();
					// Cached bounds follow the new points before listeners are told.
					this.m_Bounds = this.m_Points.Bounds;
					this.OnChanged(ea);
				}
				finally
				{
					this.Unlock();
				}
			}
		}

		/// <summary>
		/// The smallest rectangle including all the item points (please note that
		/// 0&nbsp;<see cref="RectangleF.Width"/> and 0&nbsp;<see cref="RectangleF.Height"/>
		/// values are not allowed).
		/// </summary>
		public override RectangleF Bounds
		{
			get
			{
				// Bounds always come from the points, so they cannot drift from the geometry.
				return this.Points.Bounds;
			}
			set
			{
				this.Lock();
				try
				{
					RectangleF oldBounds = Bounds;

					if(oldBounds.Equals(value))
						return;

					// Negative sizes throw; sizes near zero are raised to 0.001 to avoid dividing
					// by zero.
					if(value.Width < 0f || value.Height < 0f)
						throw new ArgumentException(AnnStrings.InvalidArgument, "Bounds");

					if(value.Width < 0.001F)
						value.Width = 0.001F;
					if(value.Height < 0.001F)
						value.Height = 0.001F;

					if(oldBounds.Width < 0.001F)
						oldBounds.Width = 0.001F;
					if(oldBounds.Height < 0.001F)
						oldBounds.Height = 0.001F;

					// The test is repeated because clamping can make two different rectangles
					// equal.
					if(oldBounds.Equals(value))
						return;

					ItemPoints p = Points;
					// With no points there is nothing to scale and the request is dropped.
					if(p.Points.Count > 0)
					{
						// Each point maps to offset plus scale times point, sending old bounds
						// onto new ones: old x 10 width 20 to new x 0 width 40 gives scale 2 and
						// offset -20.
						PointF scale = new PointF(
										value.Width/oldBounds.Width, 
										value.Height/oldBounds.Height);

						PointF offset = value.Location -
											new SizeF(
												scale.X*oldBounds.X,
												scale.Y*oldBounds.Y);

						p.Transform(new AnnotationTransform(PixOrientation.Normal, scale, offset, ReferencedImageSize));
						// Assigning through Points raises the change events and refreshes the
						// cached bounds.
						Points = p;
					}
				}
				finally
				{
					this.Unlock();
				}
			}
		}

		/// <summary>
		/// Arrow tips properties relative to the item head.
		/// </summary>
		[Browsable(true)]
		[
		PixAnnDescription("DescHeadArrowTipProps"),
		PixAnnCategory("CatAppearance"),
		PixAnnDisplayName("PropHeadTip")
		]
		public virtual ItemArrowTip HeadTip
		{
			get
			{
				lock(SyncRoot)
				{
					return this.m_HeadTip;
				}
			}
			set
			{
				this.Lock();
				try
				{
					value.Validate();

					if(this.m_HeadTip.Equals(value))
						return;

					ChangeEventArgs ea = new ChangeEventArgs(this, this.Document, this, MethodBase.GetCurrentMethod().Name, value);
					this.OnChanging(ea);
					this.m_HeadTip = value;
					this.OnChanged(ea);
				}
				finally
				{
					this.Unlock();
				}
			}
		}

		/// <summary>
		/// Arrow tips properties relative to the item tail.
		/// </summary>
		[Browsable(true)]
		[
		PixAnnDescription("DescTailArrowTipProps"),
		PixAnnCategory("CatAppearance"),
		PixAnnDisplayName("PropTailTip")
		]
		public virtual ItemArrowTip TailTip
		{
			get
			{
				lock(SyncRoot)
				{
					return this.m_TailTip;
				}
			}
			set
			{
				this.Lock();
				try
				{
					value.Validate();

					if(this.m_TailTip.Equals(value))
						return;

					ChangeEventArgs ea = new ChangeEventArgs(this, this.Document, this, MethodBase.GetCurrentMethod().Name, value);
					this.OnChanging(ea);
					this.m_TailTip = value;
					this.OnChanged(ea);
				}
				finally
				{
					this.Unlock();
				}
			}
		}

		// Overridden properties
		/// <summary>
		/// Checks with the black-and-white standard (see <see cref="AnnotationItem.IsBlackAndWhite"/> and <see cref="ItemLine.IsBlackAndWhite"/>).
		/// </summary>
		public override bool IsBlackAndWhite
		{
			get
			{
				lock(SyncRoot)
				{
					return (base.IsBlackAndWhite && this.m_Line.IsBlackAndWhite) || !Visible;
				}
			}
		}

		// Overridden methods
		/// <summary>
		/// Clones the item.
		/// </summary>
		public override AnnotationItem Clone()
		{
			return new PolylineAnnotation(this);
		}

		/// <summary>
		/// Transforms the geometry of an annotation using the passed factors.
		/// </summary>
		/// <param name="factors">The position change to apply.</param>
		protected override void DoTransform(AnnotationTransform factors)
		{
			base.DoTransform(factors);

			this.m_Line.Transform(factors);
			// Line, points and both tips are transformed together so stroke widths and tip sizes
			// keep proportion.
			this.m_Points.Transform(factors);
			this.m_HeadTip.Transform(factors);
			this.m_TailTip.Transform(factors);
		}

		// Protected methods
		/// <summary>
		/// Method useful to simplify constructors.
		/// </summary>
		/// <param name="source">Optional source item to be cloned.</param>
		protected void Initialize(AnnotationItem source)
		{
			// Polyline items force a visible line, the reverse of text items' hidden border.
			this.m_Line.Visible = true;

			if(source == null)
				return;

			lock(source.SyncRoot)
			{
				base.Initialize(source);

				this.m_Line = ((PolylineAnnotation)source).m_Line;
				// Points are cloned since they are referenced; line and tips are copied by value.
				this.m_Points = ((PolylineAnnotation)source).m_Points.Clone();
				this.m_HeadTip = ((PolylineAnnotation)source).m_HeadTip;
				this.m_TailTip = ((PolylineAnnotation)source).m_TailTip;
			}
		}
	}
}
