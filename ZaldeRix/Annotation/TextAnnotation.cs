using System;
using System.Drawing;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using ZaldeRix.PixCore;
using ZaldeRix.Annotation.Controls;
using ZaldeRix.Annotation.Visualization;

namespace ZaldeRix.Annotation
{
	/// <summary>
	/// Text based annotation	items have Text, Border and Tabs properties.
	/// </summary>
	[Serializable]
	[AnnotationItem()]
	[AnnotationControl(typeof(AnnotationControl))]
	[AnnotationVisualizer(typeof(TextVisualizer))]

	public class TextAnnotation : AnnotationItem
	{
		// Cursor stored in a memory stream
		static private Cursor ms_Cursor = new Cursor(new System.IO.MemoryStream(Properties.Resources.TextCursor, false)); 

		// Private memebers
		private ItemLine m_Line = new ItemLine(Color.Black);
		/// <summary>
		/// Text starts empty and tab stops at the value 200.
		/// </summary>
		private ItemText m_Text = new ItemText(string.Empty);
		private ItemTabs m_Tabs = new ItemTabs(200F);

		// Constructors
		/// <summary>
		/// Constructs a <see cref="TextAnnotation"/> object, having all its members
		/// having their default value, unless explicitely set up.
		/// <para>
		/// Through <see cref="AnnotationEnvironment.InitializeItem"/> it is possible to
		/// make some changes on all the items created with this constructor.
		/// </para>
		/// </summary>
		public TextAnnotation() : base(null)
		{
			Initialize(AnnotationEnvironment.GetDefaultItemSafe(GetType()));
		}

		/// <summary>
		/// Constructs a <see cref="TextAnnotation"/> object, having
		/// all the members cloned from the <paramref name="source"/> object.
		/// </summary>
		/// <param name="source">The value to clone.</param>
		public TextAnnotation(TextAnnotation source) : base(null)
		{
			Initialize(source);
		}

		// Overridable properties
		/// <summary>
		/// Gets the default icon for text items.
		/// </summary>
		public override Image DefaultIcon
		{
			get
			{
				return Properties.Resources.Text_Icon;
			}
		}

		/// <summary>
		/// Gets the cursor associated to text items.
		/// </summary>
		public override Cursor DefaultCursor
		{
			get
			{
				return ms_Cursor;
			}
		}

		/// <summary>
		/// Gets or sets border properties (see <see cref="ItemLine"/>).
		/// </summary>
		[Browsable(true)]
		[
		PixAnnDescription("DescBorderLineProps"),
		PixAnnCategory("CatAppearance"),
		PixAnnDisplayName("PropBorder")
		]

		public virtual ItemLine Border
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
		/// Gets or sets item's text properties (see <see cref="ItemText"/>).
		/// </summary>
		[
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
					// Validation precedes the equality test so invalid text is rejected even when
					// unchanged.
					value.Validate();

					if(this.m_Text.Equals(value))
						return;

					ChangeEventArgs ea = new ChangeEventArgs(this, this.Document, this, MethodBase.GetCurrentMethod().Name, value);
					this.OnChanging(ea);
					this.m_Text = value;
					this.OnChanged(ea);

					// fi is a copy, and the original FontInfo is stored back, so the flag set on
					// fi never reaches the stored text.
					FontInfo fi = this.m_Text.FontInfo;
					fi.VersionFlag = 3;
					this.m_Text.FontInfo = this.m_Text.FontInfo;
				}
				finally
				{
					this.Unlock();
				}
			}
		}

		/// <summary>
		/// Gets or sets item's text tabulations properties (see <see cref="ItemTabs"/>).
		/// </summary>
		[
		PixAnnDisplayName("PropTabs")
		]
		public ItemTabs Tabs
		{
			get
			{
				lock(SyncRoot)
				{
					// A clone is returned so callers cannot change the tabs without raising change
					// events.
					return this.m_Tabs.Clone();
				}
			}
			set
			{
				this.Lock();
				try
				{
					value.Validate();

					if(this.m_Tabs.Equals(value))
						return;

					ChangeEventArgs ea = new ChangeEventArgs(this, this.Document, this, MethodBase.GetCurrentMethod().Name, value);
					this.OnChanging(ea);
					// The value is cloned so the caller's instance cannot later change this item's
					// tabs.
					this.m_Tabs = value.Clone();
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
		/// and <see cref="ItemText.IsBlackAndWhite"/>).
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
			return new TextAnnotation(this);
		}

		protected override void OnDpiChanging(float vDpi)
		{
			// Same rescaling as popups: font size times old dpi over new dpi, applied only when
			// the dpi differs.
			if(vDpi != ReferencedDpi.Y)
			{
				base.OnDpiChanging (vDpi);
				ItemText t = this.m_Text;
				FontInfo fi = t.FontInfo;
				fi.Size = fi.Size * (ReferencedDpi.Y/vDpi);
				t.FontInfo = fi;
				this.m_Text = t;
			}
		}

		/// <summary>
		/// Transforms the geometry of an annotation using the passed factors.
		/// </summary>
		/// <param name="factors">The position change to apply.</param>
		protected override void DoTransform(AnnotationTransform factors)
		{
			base.DoTransform(factors);

			this.m_Line.Transform(factors);
			this.m_Text.Transform(factors);
			// Tab positions run along the text line, so after a quarter-turn the scale axes swap
			// before applying.
			if(factors.OrientationIsLandscaped)
			{
				AnnotationTransform f = factors;
				f.Scale = new PointF(factors.Scale.Y, factors.Scale.X);
				this.m_Tabs.Transform(f);
			}
			else
			{
				this.m_Tabs.Transform(factors);
			}
		}

		// Protected methods
		/// <summary>
		/// Method useful to simplify constructors.
		/// </summary>
		/// <param name="source">Optional source item to be cloned.</param>
		protected void Initialize(AnnotationItem source)
		{
			// Text items start with a hidden border; a source item may turn it back on.
			this.m_Line.Visible = false;

			if(source == null)
				return;

			lock(source.SyncRoot)
			{
				base.Initialize(source);

				this.m_Line = ((TextAnnotation)source).m_Line;
				this.m_Text = ((TextAnnotation)source).m_Text;
				// Tabs are cloned because they are shared by reference, unlike the struct-valued
				// line and text.
				this.m_Tabs = ((TextAnnotation)source).m_Tabs.Clone();
			}
		}
	}
}
