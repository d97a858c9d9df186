using System;
using System.Drawing;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

using ZaldeRix.PixCore;
using ZaldeRix.Annotation.Visualization;
using ZaldeRix.Annotation.PropertyGridSupport;
using ZaldeRix.Annotation.Controls;

namespace ZaldeRix.Annotation
{
	/// <summary>
	/// Image based annotation items have Image and Margin properties.
	/// </summary>
	[Serializable]
	[AnnotationItem()]
	[AnnotationControl(typeof(AnnotationControl))]
	[AnnotationVisualizer(typeof(ImageVisualizer))]
	public class ImageAnnotation : AnnotationItem
	{
		// Cursor stored in a memory stream
		static private Cursor ms_Cursor = new Cursor(new System.IO.MemoryStream(Properties.Resources.ImageCursor, false));

		// Protected memebers
		protected ItemImage m_Image = new ItemImage(null);
		/// <summary>
		/// Margin is kept in floats though built from an integer Point; both components start at
		/// zero.
		/// </summary>
		private PointF m_Margin = new Point(0,0);
		

		// Constructors
		/// <summary>
		/// Constructs an <see cref="ImageAnnotation"/> object, having all the members
		/// having their default value, unless explicitely set up.
		/// <para>
		/// Through <see cref="AnnotationEnvironment.InitializeItem"/> it is possible to
		/// make some changes on all the items created with this constructor.
		/// </para>
		/// </summary>
		public ImageAnnotation() : base(null)
		{
			Initialize(AnnotationEnvironment.GetDefaultItemSafe(GetType()));
		}

		/// <summary>
		/// Constructs an <see cref="ImageAnnotation"/> object, having
		/// all the members cloned from the <paramref name="source"/> object.
		/// </summary>
		/// <param name="source">The value to clone.</param>
		public ImageAnnotation(ImageAnnotation source) : base(null)
		{
			Initialize(source);
		}

		// Overridable properties
		/// <summary>
		/// Gets the default icon for image items.
		/// </summary>
		public override Image DefaultIcon
		{
			get
			{
				return Properties.Resources.Image_Icon;
			}
		}

		/// <summary>
		/// Gets the cursor associated to image items.
		/// </summary>
		public override Cursor DefaultCursor
		{
			get
			{
				return ms_Cursor;
			}
		}

		/// <summary>
		/// The image properties.
		/// </summary>
		[Browsable(true)]
		[
		PixAnnDescription("DescImagePropsOfItem"),
		PixAnnCategory("CatAppearance"),
		PixAnnDisplayName("PropImage")
		]
		public virtual ItemImage Image
		{
			get
			{
				lock(SyncRoot)
				{
					return this.m_Image;
				}
			}
			set
			{
				this.Lock();
				try
				{
					// Validation runs before the equality test so an invalid value throws even
					// when it equals the current one.
					value.Validate();

					if(this.m_Image.Equals(value))
						return;

					ChangeEventArgs ea = new ChangeEventArgs(this, this.Document, this, MethodBase.GetCurrentMethod().Name, value);
					this.OnChanging(ea);

					// The same bitmap instance is kept as is; a different bitmap causes the old
					// one to be disposed and the new value cloned, so the item owns its bitmap.
					if(this.m_Image.Image == value.Image)
					{
						this.m_Image = value;
					}
					else
					{
						// The previous bitmap is disposed before replacement; any outside
						// reference to it becomes unusable.
						if(this.m_Image.Image != null)
							this.m_Image.Image.Dispose();
						this.m_Image = value.Clone();
					}

					this.OnChanged(ea);
				}
				finally
				{
					this.Unlock();
				}
			}
		}

		/// <summary>
		/// How many <see cref="PixOrientation"/> units the image should be inset from its original position.
		/// In practice, this alters the item <see cref="AnnotationItem.Bounds"/> without altering the
		/// <see cref="AnnotationItem.Size"/> and <see cref="AnnotationItem.ReferencedDpi"/> properties.
		/// </summary>
		[Browsable(false)]
		[
		PixAnnDescription("DescImageMargins"),
		PixAnnCategory("CatAppearance"),
		PixAnnDisplayName("PropMargin")
		]
		internal PointF Margin
		{
			get
			{
				lock(SyncRoot)
				{
					return this.m_Margin;
				}
			}
			set
			{
				this.Lock();
				try
				{
					if(this.m_Margin.Equals(value))
						return;

					// The check reads the current margin, not the incoming value, so a negative
					// value passed in is stored without throwing.
					if(this.m_Margin.X < 0f || this.m_Margin.Y < 0f)
						throw new ArgumentException(AnnStrings.InvalidArgument, "Margin");

					ChangeEventArgs ea = new ChangeEventArgs(this, this.Document, this, MethodBase.GetCurrentMethod().Name, value);
					this.OnChanging(ea);
					this.m_Margin = value;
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
		/// Checks with the black-and-white standard (see <see cref="AnnotationItem.IsBlackAndWhite"/> and <see cref="ItemImage.IsBlackAndWhite"/>).
		/// </summary>
		public override bool IsBlackAndWhite
		{
			get
			{
				lock(SyncRoot)
				{
					// An invisible item always counts as black and white, whatever its image.
					return (base.IsBlackAndWhite && this.m_Image.IsBlackAndWhite) || !Visible;
				}
			}
		}

		// Overridden methods
		/// <summary>
		/// Clones the item.
		/// </summary>
		public override AnnotationItem Clone()
		{
			return new ImageAnnotation(this);
		}

		/// <summary>
		/// Transforms the geometry of an annotation using the passed factors.
		/// </summary>
		/// <param name="factors">The position change to apply.</param>
		protected override void DoTransform(AnnotationTransform factors)
		{
			base.DoTransform(factors);

			// The image is transformed along with the geometry so its dropout and layout follow
			// rotation and scale.
			this.m_Image.Transform(factors);

			// A quarter-turn swaps the axes, so the margin components swap; e.g. (4, 10) becomes
			// (10, 4).
			if(factors.OrientationIsLandscaped)
				this.m_Margin = new PointF(
					this.m_Margin.Y,
					this.m_Margin.X);

			// Scaling comes after the swap so each factor applies to the axis it now lies on.
			if(factors.HasScale)
				this.m_Margin = Transformation.ScalePoint(this.m_Margin, factors.Scale);
		}

		// Protected methods
		/// <summary>
		/// Method useful to simplify constructors.
		/// </summary>
		/// <param name="source">Optional source item to be cloned.</param>
		protected void Initialize(AnnotationItem source)
		{
			// A null source leaves the field initializers in place.
			if(source == null)
				return;

			// The source is locked so its image and margin are read as one consistent state.
			lock(source.SyncRoot)
			{
				base.Initialize(source);

				// The image is cloned so the two items never share a bitmap that either might
				// dispose.
				this.m_Image = ((ImageAnnotation)source).m_Image.Clone();
				this.m_Margin = ((ImageAnnotation)source).m_Margin;
			}
		}

		/// <summary>
		/// Releases any resource held by the object.
		/// </summary>
		/// <param name="disposing"><see langword="true"/> if the method was called
		/// from <see cref="AnnotationObject.Dispose()" qualify="true"/>, <see langword="false"/>
		/// if called from <see cref="AnnotationObject.Finalize()" qualify="true"/>.</param>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if(!this.IsDisposed)
				{
					if(disposing)
					{
						// Only the managed path disposes the bitmap; a finalizer must not touch
						// other managed objects.
						if(this.m_Image.Image != null)
							this.m_Image.Image.Dispose();
					}
				}
			}
			finally
			{
				// The base dispose runs even if releasing the bitmap throws.
				base.Dispose(disposing);
			}
		}
	}
}
