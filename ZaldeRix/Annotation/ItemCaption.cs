using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using ZaldeRix.PixCore;
using ZaldeRix.Annotation.PropertyGridSupport;

namespace ZaldeRix.Annotation
{
	/// <summary>
	/// Describes a geometry independant caption an <see cref="AnnotationItem"/> may hold at the time.
	/// </summary>
	[TypeConverter(typeof(ItemCaptionConverter))]
	[Serializable]
	public struct ItemCaption
	{
		// Private members
		private bool m_Visible;
		private Color m_BackColor;
		private ItemText m_Text;
		private TransformOptions m_Options;
		private PixOrientation m_ReferenceOrientation;
		private bool m_Relative;
		private HorizontalAlignment m_HorizontalAnchor;
		private VerticalAlignment m_VerticalAnchor;
		private PointF m_Offset;

		// Constructors
		/// <summary>
		/// Constructs an <see cref="ItemCaption"/> object, initializing the
		/// <see cref="Text"/> property to the <paramref name="text"/> value
		/// and the <see cref="Options"/>, the <see cref="HorizontalAnchor"/>
		/// and the <see cref="VerticalAnchor"/>, properties to
		/// <see cref="TransformOptions.None"/>,
		/// <see cref="System.Windows.Forms.HorizontalAlignment.Center"/>,
		/// <see cref="System.Windows.Forms.VisualStyles.VerticalAlignment.Bottom"/> respectively.
		/// <para>
		/// Other members are initialized to their default value.
		/// </para>
		/// </summary>
		/// <param name="text">The caption's text.</param>
		public ItemCaption(string text)
		{
			this.m_Visible = false;
			this.m_BackColor = Color.Transparent;
			this.m_Text = new ItemText(text);
			this.m_Text.HorizontalAlignment = HorizontalAlignment.Center;
			// Text is centred vertically inside the caption, while the caption itself anchors to
			// the item bottom.
			this.m_Text.VerticalAlignment = VerticalAlignment.Center;
			this.m_Options = TransformOptions.None;
			this.m_ReferenceOrientation = PixOrientation.Normal;
			this.m_Relative = false;
			this.m_HorizontalAnchor = HorizontalAlignment.Center;
			this.m_VerticalAnchor = VerticalAlignment.Bottom;
			// The offset starts at zero, so the caption sits exactly on its anchor.
			this.m_Offset = new Point(0,0);
		}

		/// <summary>
		/// Gets or sets caption visibility.
		/// </summary>
		[
		PixAnnDisplayName("PropVisible"),
		]
		public bool Visible
		{
			get
			{
				return this.m_Visible;
			}
			set
			{
				this.m_Visible = value;
			}
		}

		/// <summary>
		/// Gets or sets caption back color.
		/// </summary>
		[
		PixAnnDisplayName("PropBackColor"),
		]
		public Color BackColor
		{
			get
			{
				return this.m_BackColor;
			}
			set
			{
				this.m_BackColor = value;
			}
		}

		/// <summary>
		/// Gets or sets caption  text properties (see <see cref="ItemText"/>).
		/// </summary>
		[PixAnnDisplayName("PropText")]
		public ItemText Text
		{
			set
			{
				// Text is validated on set, but this struct's other fields take any value.
				value.Validate();
				this.m_Text = value;
			}
			get
			{
				return this.m_Text;
			}
		}

		/// <summary>
		/// Gets or sets caption text rotation and scale options (see <see cref="TransformOptions"/>).
		/// <para>
		/// Choosing <see cref="TransformOptions.FitCaptionToPixel"/> or <see cref="TransformOptions.FitCaptionToInch"/>
		/// as an option value, will result in a static caption text layout, since when that happens,
		/// otherwise free geometries associated to rotation or scaling factors are calculated constrained
		/// to the last known <see cref="AnnotationSize"/> of the item.
		/// </para>
		/// <para>
		/// Also when <see cref="TransformOptions.AlignResize"/> is used, the result is that aligns as
		/// applied considering the <see cref="AnnotationSize"/> of the item, no more according with the actual
		/// client area graphic metrics. If only one of the dimensions of the client area has been
		/// resized - among width and height - and the '<i>the other one</i>' did not change, the effect
		/// should be not relevant to the user.
		/// </para>
		/// </summary>
		[PixAnnDisplayName("PropOptions")]
		[TypeConverter(typeof(LocalizedEnumConverter))]
		public TransformOptions Options
		{
			get
			{
				return this.m_Options;
			}
			set
			{
				this.m_Options = value;
			}
		}

		/// <summary>
		/// Gets the reference orientation as it has been processed through to the last <see cref="Transform"/> call.
		/// This value can be different from <see cref="PixOrientation.Normal"/> when <see cref="Transform"/>
		/// has been called passing an <see cref="AnnotationTransform"/> value different from
		/// <see cref="PixOrientation.Normal"/> in its <see cref="AnnotationTransform.Orientation"/> field, like
		/// by rotating the client area.
		/// </summary>
		[Browsable(false)]
		public PixOrientation ReferenceOrientation
		{
			get
			{
				return this.m_ReferenceOrientation;
			}
			set
			{
				// Only orientations accepted by CheckOrientation can be stored.
				Transformation.CheckOrientation(value);
				this.m_ReferenceOrientation = value;
			}
		}

		/// <summary>
		/// Gets or sets if <see cref="HorizontalAnchor"/>, <see cref="VerticalAnchor"/> and <see cref="Offset"/> properties are relative.
		/// <para>
		/// Example: when making use of percent <see cref="Offset"/> values, <see cref="Relative"/> must be false.
		/// </para>
		/// </summary>
		[PixAnnDisplayName("PropRelative")]
		public bool Relative
		{
			get
			{
				return this.m_Relative;
			}
			set
			{
				this.m_Relative = value;
			}
		}

		/// <summary>
		/// Gets or sets the base horizontal alignment.
		/// </summary>
		[PixAnnDisplayName("PropHorizontalAnchor")]
		[TypeConverter(typeof(LocalizedEnumConverter))]
		public HorizontalAlignment HorizontalAnchor
		{
			get
			{
				return this.m_HorizontalAnchor;
			}
			set
			{
				this.m_HorizontalAnchor = value;
			}
		}

		/// <summary>
		/// Gets or sets the base vertical alignment.
		/// </summary>
		[PixAnnDisplayName("PropVerticalAnchor")]
		[TypeConverter(typeof(LocalizedEnumConverter))]
		public VerticalAlignment VerticalAnchor
		{
			get
			{
				return this.m_VerticalAnchor;
			}
			set
			{
				this.m_VerticalAnchor = value;
			}
		}

		/// <summary>
		/// Gets or sets how many <see cref="PixOrientation"/> units the caption should be inset from its
		/// original alignment position.
		/// </summary>
		[TypeConverter(typeof(LimitedPointFConverter))]
		[PixAnnDisplayName("PropOffset")]
		public PointF Offset
		{
			get
			{
				return this.m_Offset;
			}
			set
			{
				this.m_Offset = value;
			}
		}

		/// <summary>
		/// Checks with black and white standards (see <see cref="AnnotationItem.IsBW"/> and <see cref="ItemText.IsBlackAndWhite" qualify="true"/>).
		/// </summary>
		[Browsable(false)]
		public bool IsBlackAndWhite
		{
			get
			{
				// && binds tighter than ||: a hidden caption counts as black and white, otherwise
				// both text and back colour must pass.
				return
					this.Text.IsBlackAndWhite &&
					AnnotationItem.IsBW(m_BackColor) ||
					!this.m_Visible;
			}
		}

		/// <summary>
		/// Transforms an <see cref="ItemCaption"/> applying the specified transformation factors.
		/// </summary>
		public void Transform(AnnotationTransform factors)
		{
			// Options are applied against a fixed 300 by 300 box, not the item's real size.
			Transformer.ApplyOptions(ref factors, this.m_Options, new RectangleF(0f, 0f, 300, 300f));
			this.m_Text.Transform(factors);
			// Orientations accumulate, so the reference orientation stays the total rotation
			// applied.
			this.m_ReferenceOrientation = ZaldeRix.PixCore.Transformation.SumOrientation(
													this.m_ReferenceOrientation, factors.Orientation);

			// The offset rotates before scaling so each scale factor lands on the rotated axis.
			this.m_Offset = ZaldeRix.PixCore.Transformation.RotateOffset(this.m_Offset, factors.Orientation);

			if(factors.HasScale)
				this.m_Offset = ZaldeRix.PixCore.Transformation.ScalePoint(
					this.m_Offset, factors.Scale);

			// Anchors rotate too, so a bottom anchor follows the edge it was attached to.
			Transformer.RotateAligns(ref this.m_HorizontalAnchor,
				ref this.m_VerticalAnchor, factors.Orientation);
		}

		/// <summary>
		/// Validates the object; throws an exception if an unacceptable condition was encountered.
		/// </summary>
		public void Validate()
		{
			// Validate checks only text and orientation; colours and anchors are not checked.
			this.m_Text.Validate();
			Transformation.CheckOrientation(this.m_ReferenceOrientation);
		}
	}
}
