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
	/// An image based annotation with text.
	/// <para>
	/// Somehow similar to a slide a post-slide, but with an image instead of a yellow background.
	/// </para>
	/// </summary>
	[Serializable]
	[AnnotationItem()]
	[AnnotationControl(typeof(AnnotationControl))]
	[AnnotationVisualizer(typeof(PopupVisualizer))]

	public class PopupAnnotation : ImageAnnotation
	{
		// Cursor stored in a memory stream
		static private Cursor ms_Cursor = new Cursor(new System.IO.MemoryStream(Properties.Resources.PopupCursor, false));

		// Private members
		private TransformOptions m_Options;
		private ItemText m_Text = new ItemText(string.Empty);

		// Constructors
		/// <summary>
		/// Constructs a <see cref="PopupAnnotation"/> object, having all its members
		/// having their default value, unless explicitely set up.
		/// <para>
		/// Through <see cref="AnnotationEnvironment.InitializeItem"/> it is possible to
		/// make some changes on all the items created with this constructor.
		/// </para>
		/// </summary>
		public PopupAnnotation() : base(null)
		{
			// When no default item is registered, Initialize loads the built-in popup bitmap
			// instead.
			this.Initialize(AnnotationEnvironment.GetDefaultItemSafe(GetType()));
		}

		/// <summary>
		/// Constructs a <see cref="PopupAnnotation"/> object, having
		/// all the members cloned from the <paramref name="source"/> object.
		/// </summary>
		/// <param name="source">The value to clone.</param>
		public PopupAnnotation(PopupAnnotation source) : base(null)
		{
			// A null source here also triggers the built-in bitmap path rather than an empty item.
			Initialize(source);
		}

		// Overridable properties
		/// <summary>
		/// Gets the default icon for popup items.
		/// </summary>
		public override Image DefaultIcon
		{
			get
			{
				return Properties.Resources.Popup_Icon;
			}
		}

		/// <summary>
		/// Gets the cursor associated to popup items.
		/// </summary>
		public override Cursor DefaultCursor
		{
			get
			{
				return ms_Cursor;
			}
		}

		/// <summary>
		/// Visual offset associated to the annotation item, expressed as an multiple of <see cref="ImageAnnotation.Margin"/>,
		/// so it is not zoom dependent. This property is useful for positioning the item's text
		/// over the image, leaving the <see cref="AnnotationItem.GetHitTestSubject">hit test area</see> unalterated.
		/// </summary>
		[Browsable(true)]
		[
		TypeConverter(typeof(LimitedPointFConverter))
		]
		public PointF Margin
		{
			get
			{
				return base.Margin;
			}
			set
			{
				base.Margin = value;
			}
		}

		/// <summary>
		/// Gets or sets item's text properties.
		/// </summary>
		[Browsable(true)]
		[
		PixAnnDescription("DescPopupTextPropsOfItem"),
		PixAnnCategory("CatAppearance"),
		PixAnnDisplayName("PropText")
		]
		public ItemText Text
		{
			get
			{
				lock(SyncRoot)
				{
					return this.m_Text;
				}
			}
			set
			{
				this.Lock();
				try
				{
					value.Validate();

					if(this.m_Text.Equals(value))
						return;

					ChangeEventArgs ea = new ChangeEventArgs(this, this.Document, this, MethodBase.GetCurrentMethod().Name, value);
					this.OnChanging(ea);
					this.m_Text = value;
					this.OnChanged(ea);
				}
				finally
				{
					this.Unlock();
				}
			}
		}

		/// <summary>
		/// Gets or sets text rotation and scale options (see <see cref="TransformOptions"/>).
		/// </summary>
		[Browsable(true)]
		[
		PixAnnDescription("DescItemScalingAndTotationOptions"),
		PixAnnCategory("CatAppearance"),
		PixAnnDisplayName("PropOptions")
		]
		[TypeConverter(typeof(LocalizedEnumConverter))]
		public TransformOptions Options
		{
			get
			{
				lock(SyncRoot)
				{
					return this.m_Options;
				}
			}
			set
			{
				this.Lock();
				try
				{
					if(this.m_Options.Equals(value))
						return;

					ChangeEventArgs ea = new ChangeEventArgs(this, this.Document, this, MethodBase.GetCurrentMethod().Name, value);
					this.OnChanging(ea);
					this.m_Options = value;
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
		/// Checks with the black-and-white standard (see <see cref="AnnotationItem.IsBlackAndWhite"/>
		/// and <see cref="ImageAnnotation.IsBlackAndWhite"/> and <see cref="ItemText.IsBlackAndWhite"/>).
		/// </summary>
		public override bool IsBlackAndWhite
		{
			get
			{
				lock(SyncRoot)
				{
					return (base.IsBlackAndWhite && this.m_Text.IsBlackAndWhite) || !Visible;
				}
			}
		}

		// Overridden methods
		/// <summary>
		/// Clones the item.
		/// </summary>
		public override AnnotationItem Clone()
		{
			return new PopupAnnotation(this);
		}

		/// <summary>
		/// Method useful to simplify constructors.
		/// </summary>
		/// <param name="source">Optional source item to be cloned.</param>
		protected void Initialize(AnnotationItem source)
		{
			if(source == null)
			{
				// The resource bitmap is cloned so the item can dispose its copy without harming
				// the shared resource.
				Bitmap bmp = (Bitmap)Properties.Resources.DefaultPopup_Icon.Clone();
				// The pixel at (1, 1) gives the dropout colour, so that background colour is drawn
				// transparent.
				this.m_Image.DropoutColor = bmp.GetPixel(1, 1);
				this.m_Image.UseDropout = true;
				this.m_Image.Image = bmp;
				// Size and referenced resolution are taken from the bitmap so it shows at its
				// native physical size.
				this.Size = m_Image.Image.Size;
				ReferencedDpi = new PointF(m_Image.Image.HorizontalResolution, m_Image.Image.VerticalResolution);
			}
			else
			{
				lock(source.SyncRoot)
				{
					base.Initialize(source);

					// Text and options are structs copied by value; the image was already cloned
					// by the base Initialize.
					this.m_Text = ((PopupAnnotation)source).m_Text;
					this.m_Options = ((PopupAnnotation)source).m_Options;
				}
			}
		}

		internal override void PreprocessTransformFactors(ref AnnotationTransform factors)
		{
			// Text transforms are adjusted by the options using the current bounds.
			Transformer.ApplyOptions(ref factors, this.m_Options, this.Bounds);
		}

		internal override bool IsPreprocessTransformFactorsRequired
		{
			get
			{
				// Preprocessing is skipped only when no option is set.
				return this.m_Options != TransformOptions.None;
			}
		}

		protected override void OnDpiChanging(float vDpi)
		{
			// Font size is rescaled only on a real resolution change, keeping the physical size:
			// 10 pt at 96 dpi becomes 5 pt at 192 dpi.
			if(vDpi != ReferencedDpi.Y)
			{
				base.OnDpiChanging (vDpi);
				// ItemText is copied, changed and stored back because editing the property copy
				// would be lost.
				ItemText t = this.m_Text;
				FontInfo fi = t.FontInfo;
				fi.Size = fi.Size * (ReferencedDpi.Y/vDpi);
				t.FontInfo = fi;
				this.m_Text = t;
			}
		}
	}
}
