/*
 * Abstract base for annotation items that holds visibility, layer, colour, caption, bounds, and
 * the DPI and image size the bounds refer to. Every setter follows one pattern: Lock, return early
 * on an equal value, build a ChangeEventArgs, call OnChanging (which can veto by throwing), store
 * the value, call OnChanged, then Unlock. When an item is attached to an AnnotationDocument, Lock
 * takes the document lock before the item lock, and attachment ties the referenced DPI and image
 * size to the document's values. Serialization callbacks rebuild the non-serialized state and
 * clear Modified for persistent storage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Security;
using System.Threading;
using System.Windows.Forms;

namespace ZaldeRix.Annotation
{

	/// <summary>
	/// base class of all annotation items
	/// </summary>
	[Serializable]
	public abstract class AnnotationItem : IDisposable
	{

		#region members

		// visibility

		[NonSerialized]
		private EventHandler<ChangeEventArgs> m_ChangingHandlers;
		[NonSerialized]
		private EventHandler<ChangeEventArgs> m_ChangedHandlers;

		private bool m_Visible = true;

		// appearance

		private Color m_BackColor = Color.Transparent;
		/// <summary>
		/// Resolution the bounds are expressed in; it stays 300 by 300 until attachment, a setter,
		/// Transform or deserialization replaces it.
		/// </summary>
		private PointF m_ReferencedDpi = new PointF(300,300);
		/// <summary>
		/// Float twin of m_ReferencedImageSize. Transform scales it without rounding, while every
		/// other assignment copies it from the integer size.
		/// </summary>
		[NonSerialized]
		private SizeF m_ReferencedImageSizeF = new SizeF(1000,2000);
		private Size m_ReferencedImageSize = new Size(1000,2000);

		// layout

		protected RectangleF m_Bounds = new RectangleF(0,0,300,300);

		// annotation

		private ItemCaption m_Caption = new ItemCaption("");

		private string m_Layer = AnnStrings.PropValBracedUntitled;




		// misc

		private List<byte[]> m_UnknownData = new List<byte[]>();
		/// <summary>
		/// Unlike m_UserData, this dictionary is serialized and carried over by Initialize. Both
		/// dictionaries are built on m_SyncRoot.
		/// </summary>
		private SyncDictionary<object,object> m_PersistentUserData;
		[NonSerialized]
    private SyncDictionary<object, object> m_UserData;

		/// <summary>
		/// New items start as modified; OnChanged sets the flag again and the serialization
		/// callbacks clear it.
		/// </summary>
		private bool m_Modified = true;

		[NonSerialized]
		private object m_SyncRoot = new object();
		[NonSerialized]
		private AnnotationDocument m_Document;
		[NonSerialized]
		private bool m_Disposed;

		#endregion

		#region ctors

		protected AnnotationItem()
		{
			// Copies settings from the registered default of the concrete type. When none exists
			// yet, it only creates the user data dictionaries.
			Initialize(AnnotationEnvironment.GetDefaultItemSafe(this.GetType()));
		}

		protected AnnotationItem(Color backColor) //custom user
		{
			// FilterBackColor is virtual and runs before any derived constructor body, so an
			// override sees only derived field initializers.
			m_BackColor = FilterBackColor(backColor);
			Initialize(null);
		}

		protected AnnotationItem(AnnotationItem source) //copy ctor
		{
			// A null source keeps the field defaults and only creates the user data dictionaries.
			Initialize(source);
		}

		#endregion

		#region properties

    [Browsable(false)]
    public IDictionary<object, object> PersistentUserData
    {
      get { return (m_PersistentUserData); }
    }

    [Browsable(false)]
    public IDictionary<object, object> UserData
		{
      get { return (m_UserData); }
		}

		#region visibility

		[PixAnnDisplayName("PropVisible"), PixAnnDescription("DescDeterminesItemsVisible"), PixAnnCategory("CatBehavior")]
    [Browsable(true)]
    public bool Visible
    {
			get
			{
				lock(m_SyncRoot)
				{
					return(m_Visible);
				}
			}
			set
			{
				Lock();

				try
				{
					if(m_Visible == value)
						return;

					// GetCurrentMethod().Name yields the accessor name, such as set_Visible, which
					// is passed along in the event arguments.
					ChangeEventArgs args = new ChangeEventArgs(this, m_Document, this, System.Reflection.MethodBase.GetCurrentMethod().Name, value);

					// If a handler denies the change, OnChanging throws. The field then stays
					// unchanged, and the finally block still releases the locks.
					OnChanging(args);

					m_Visible = value;

					OnChanged(args);
				}
				finally
				{
					Unlock();
				}
			}
		}

		#endregion

		#region appearance

		[PixAnnDisplayName("PropLayer"), PixAnnDescription("DescSetsALayerName"), PixAnnCategory("CatBehavior")]
    [Browsable(true)]
    public string Layer
    {
			get
			{
				lock(m_SyncRoot)
				{
					return(m_Layer);
				}
			}
			set
			{
				Lock();

				try
				{
					// Only null is rejected; an empty string is accepted, and an equal name raises
					// no events.
					if(value == null)
            throw new ArgumentNullException("Layer");

					if(value.Equals(m_Layer))
						return;

					ChangeEventArgs args = new ChangeEventArgs(this, m_Document, this, System.Reflection.MethodBase.GetCurrentMethod().Name, value);

					OnChanging(args);

					m_Layer = value;

					OnChanged(args);
				}
				finally
				{
					Unlock();
				}
			}
		}

		[PixAnnDisplayName("PropBackColor"), PixAnnDescription("DescBackgroundColorOfItem"), PixAnnCategory("CatAppearance")]
    [Browsable(true)]
    public Color BackColor
    {
			get
			{
				lock(m_SyncRoot)
				{
					return(m_BackColor);
				}
			}
			set
			{
				Lock();

				try
				{
					// Filtering first means the comparison and the event both use the colour that
					// is actually stored, which a RedactAnnotation forces to be opaque.
					Color color = FilterBackColor(value);

					if(m_BackColor.Equals(color))
						return;

					ChangeEventArgs args = new ChangeEventArgs(this, m_Document, this, System.Reflection.MethodBase.GetCurrentMethod().Name, color);

					OnChanging(args);

					m_BackColor = color;

					OnChanged(args);
				}
				finally
				{
					Unlock();
				}
			}
		}

		[PixAnnDisplayName("PropCaption"), PixAnnDescription("DescCaptionOfTheItem"), PixAnnCategory("CatAppearance")]
    [Browsable(true)]
    public ItemCaption Caption
    {
			get
			{
				lock(m_SyncRoot)
				{
					return(m_Caption);
				}
			}
			set
			{
				Lock();

				try
				{
					if(m_Caption.Equals(value))
            return;

					ChangeEventArgs args = new ChangeEventArgs(this, m_Document, this, System.Reflection.MethodBase.GetCurrentMethod().Name, value);

					OnChanging(args);

					m_Caption = value;

					OnChanged(args);
				}
				finally
				{
					Unlock();
				}
			}
		}

		[Browsable(false)]
    public PointF ReferencedDpi
    {
			get
			{
				lock(m_SyncRoot)
				{
					return(m_ReferencedDpi);
				}
			}
			set
			{
				Lock();

				try
				{
					if(m_ReferencedDpi.Equals(value))
						return;

					// Both components must be positive. An attached item may only be set to the
					// document's own DPI, for example (300,300) on a 300 by 300 document; any
					// other value throws.
					if(value.X <= 0 || value.Y <= 0)
						throw new ArgumentException(AnnStrings.InvalidArgument,"ReferencedDpi");

					if(m_Document != null)
					{
						if(m_Document.ReferencedDpi.Equals(value) == false)
              throw new ArgumentException(AnnStrings.InvalidArgument, "ReferencedDpi");
					}

					ChangeEventArgs args = new ChangeEventArgs(this, m_Document, this, System.Reflection.MethodBase.GetCurrentMethod().Name, value);

					OnChanging(args);

					m_ReferencedDpi = value;

					OnChanged(args);
				}
				finally
				{
					Unlock();
				}
			}
		}

		[Browsable(false)]
    public Size ReferencedImageSize
    {
			get
			{
				lock(m_SyncRoot)
				{
					return(m_ReferencedImageSize);
				}
			}
			set
			{
				Lock();

				try
				{
					if(m_ReferencedImageSize.Equals(value))
						return;

					if(value.Width <= 0 || value.Height <= 0)
            throw new ArgumentException(AnnStrings.InvalidArgument, "ReferencedImageSize");

					if(m_Document != null)
					{
            if (m_Document.ReferencedImageSize.Equals(value) == false)
              throw new ArgumentException(AnnStrings.InvalidArgument, "ReferencedImageSize");
					}

					ChangeEventArgs args = new ChangeEventArgs(this, m_Document, this, System.Reflection.MethodBase.GetCurrentMethod().Name, value);

					OnChanging(args);

					m_ReferencedImageSize = value;
					// Keeps the float size in step with the integer size, discarding any fraction
					// Transform had kept.
					m_ReferencedImageSizeF = m_ReferencedImageSize;

					OnChanged(args);
				}
				finally
				{
					Unlock();
				}
			}
		}

		[Browsable(false)]
    internal SizeF ReferencedImageSizeF
    {
			get
			{
				lock(m_SyncRoot)
				{
					return(m_ReferencedImageSizeF);
				}
			}
		}

		#endregion

		#region layout

		[Browsable(false)]
    public int Left
    {
			get
			{
        // Reads through Bounds under the item lock only and rounds with Transformer.Round.
        return (Transformer.Round(Bounds.Left));
			}
			set
			{
				Lock();

				try
				{
					// The read-modify-write runs under Lock, so no other locker can change Bounds
					// in between. The nested Lock in the Bounds setter succeeds because Monitor is
					// reentrant, and only one Changing and Changed pair is raised.
					RectangleF r = Bounds;
					r.X = value;
					Bounds = r;
				}
				finally
				{
					Unlock();
				}
			}
		}

		[Browsable(false)]
    public int Top
    {
			get
			{
        return (Transformer.Round(Bounds.Y));
			}
			set
			{
				Lock();

				try
				{
					RectangleF r = Bounds;
					r.Y = value;
					Bounds = r;
				}
				finally
				{
					Unlock();
				}
			}
		}

		[Browsable(false)]
    public int Width
    {
			get
			{
        return (Transformer.Round(Bounds.Width));
			}
			set
			{
				Lock();

				try
				{
					RectangleF r = Bounds;
					r.Width = value;
					Bounds = r;
				}
				finally
				{
					Unlock();
				}
			}
		}

		[Browsable(false)]
    public int Height
    {
			get
			{
        return (Transformer.Round(Bounds.Height));
			}
			set
			{
				Lock();

				try
				{
					RectangleF r = Bounds;
					r.Height = value;
					Bounds = r;
				}
				finally
				{
					Unlock();
				}
			}
		}

		[PixAnnDisplayName("PropSize"), PixAnnDescription("DescSizeOfTheItem"), PixAnnCategory("CatLayout")]
    [TypeConverter(typeof(ZaldeRix.Annotation.PropertyGridSupport.LimitedSizeConverter))]
    [Browsable(true)]
    public Size Size
    {
      get { return (Transformer.RoundSize(Bounds.Size)); }
			set
			{
				Lock();

				try
				{
					RectangleF r = Bounds;
					r.Size = value;
					Bounds = r;
				}
				finally
				{
					Unlock();
				}
			}
		}

		[PixAnnDisplayName("PropLocation"), PixAnnDescription("DescCoordinatesOfUpperLeftCorner"), PixAnnCategory("CatLayout")]
    [TypeConverter(typeof(ZaldeRix.Annotation.PropertyGridSupport.LimitedPointConverter))]
    [Browsable(true)]
    public Point Location
    {
      get { return (Transformer.RoundPoint(Bounds.Location)); }
			set
			{
				Lock();

				try
				{
					RectangleF r = Bounds;
					r.Location = value;
					Bounds = r;
				}
				finally
				{
					Unlock();
				}
			}
		}

		[Browsable(false)]
    public virtual RectangleF Bounds
    {
			get
			{
				lock(m_SyncRoot)
				{
					return(m_Bounds);
				}
			}
			set
			{
				Lock();

				try
				{
					if(m_Bounds.Equals(value))
						return;

					ChangeEventArgs args = new ChangeEventArgs(this, m_Document, this, System.Reflection.MethodBase.GetCurrentMethod().Name, value);

					OnChanging(args);

					m_Bounds = value;

					OnChanged(args);
				}
				finally
				{
					Unlock();
				}
			}
		}

		#endregion

		#region misc

		[Browsable(false)]
    public virtual bool IsBlackAndWhite
    {
			get
			{
				lock(m_SyncRoot)
				{
					// A hidden item counts as black and white whatever its colours.
					return
						(
						(IsBW(m_BackColor) && m_Caption.IsBlackAndWhite) ||
						m_Visible == false
						);
				}
			}
		}

		[Browsable(false)]
    protected IList<byte[]> UnknownData
    {
      // Raw byte blocks kept with the item; Initialize gives a copy its own clone of each array.
      get { return (m_UnknownData); }
		}

		[Browsable(false)]
    public bool Modified
    {
			get
			{
				lock(m_SyncRoot)
				{
					return(m_Modified);
				}
			}
			set
			{
				lock(m_SyncRoot)
				{
					m_Modified = value;
				}
			}
		}

		[Browsable(false)]
    public object SyncRoot
    {
			get
			{
				// Returned without locking; this is the object Lock enters, the events lock on and
				// the user data dictionaries use.
				return(m_SyncRoot);
			}
		}

		[Browsable(false)]
    public AnnotationDocument Document
    {
			get
			{
				lock(m_SyncRoot)
				{
					return(m_Document);
				}
			}
			internal set
			{
				lock(m_SyncRoot)
				{
					// An item belongs to at most one document. Attaching while already attached
					// throws, and assigning null detaches without touching the referenced values.
					if(m_Document != null && value != null)
						throw new ArgumentException(AnnStrings.AlreadyAttached,"Document");

					m_Document = value;

					if(m_Document != null)
					{
						// Attaching overwrites the DPI and image size directly, without raising
						// Changing or Changed.
						m_ReferencedDpi = m_Document.ReferencedDpi;
						m_ReferencedImageSize = m_Document.ReferencedImageSize;
						m_ReferencedImageSizeF = m_ReferencedImageSize;
					}
				}
			}
		}

		#endregion

		#endregion

		#region methods

		#region abstract

		[Browsable(false)]
		[PixAnnDisplayName("PropBorder")]
		public abstract Image DefaultIcon { get; }
    [Browsable(false)]
    public abstract Cursor DefaultCursor { get; }
    internal virtual void PreprocessTransformFactors(ref AnnotationTransform factors)
		{
		}

    internal virtual bool IsPreprocessTransformFactorsRequired
		{
			get
			{
				return(false);
			}
		}

		public abstract AnnotationItem Clone();

		#endregion

		#region methods

		/// <summary>
		/// applies the given transformation
		/// </summary>
		public void Transform(AnnotationTransform factors)
		{
			Lock();

			try
			{
				ChangeEventArgs args = new ChangeEventArgs(this, m_Document, this, System.Reflection.MethodBase.GetCurrentMethod().Name, factors);

				OnChanging(args);

				// A detached item carries its own reference frame and rotates and scales it here.
				// An attached item instead adopts the document's current DPI and size.
				if(m_Document == null)
				{
					// Landscape orientation swaps the DPI components and both sizes' width and
					// height before scaling.
					if(factors.OrientationIsLandscaped)
					{
						m_ReferencedDpi = new PointF(m_ReferencedDpi.Y, m_ReferencedDpi.X);
						m_ReferencedImageSize = new Size(m_ReferencedImageSize.Height, m_ReferencedImageSize.Width);
						m_ReferencedImageSizeF = new SizeF(m_ReferencedImageSizeF.Height, m_ReferencedImageSizeF.Width);
					}

					// Example: DPI (300,300) with Scale (2,2) becomes (600,600), and size
					// 1000x2000 becomes 2000x4000. OnDpiChanging runs before the assignment so it
					// still compares against the old vertical DPI.
					PointF rdpi = new PointF(m_ReferencedDpi.X * factors.Scale.X, m_ReferencedDpi.Y * factors.Scale.Y);
					OnDpiChanging(rdpi.Y);

					m_ReferencedDpi = rdpi;

					m_ReferencedImageSize = Transformer.RoundSize(new SizeF(m_ReferencedImageSize.Width * factors.Scale.X, m_ReferencedImageSize.Height * factors.Scale.Y));
					m_ReferencedImageSizeF = new SizeF(m_ReferencedImageSizeF.Width * factors.Scale.X, m_ReferencedImageSizeF.Height * factors.Scale.Y);
				}
				else
				{
					PointF dpi = m_Document.ReferencedDpi;
					OnDpiChanging(dpi.Y);

					m_ReferencedDpi = dpi;
					m_ReferencedImageSize = m_Document.ReferencedImageSize;
					m_ReferencedImageSizeF = m_ReferencedImageSize;
				}

				// Runs after the reference frame is updated and moves the caption and bounds.
				DoTransform(factors);

				OnChanged(args);
			}
			finally
			{
				Unlock();
			}
		}

		/// <summary>
		/// Must be paired with Unlock, normally in try/finally. When attached, Lock releases the
		/// item lock, takes the document lock, and then retakes the item lock, so every locker
		/// takes them in document-then-item order.
		/// </summary>
		public void Lock()
		{
			Monitor.Enter(m_SyncRoot);

			if(m_Document != null)
			{
				// the document lock has to be taken before the item lock,
				// so release the item lock and wait until the document
				// is ready to be accessed.

 				object docSync = m_Document.SyncRoot;

				// Exit to enter the document lock.
				Monitor.Exit(m_SyncRoot);
				Monitor.Enter(docSync);

				// lock this again.
				try
				{
					Monitor.Enter(m_SyncRoot);
				}
				catch
				{
					// entering the item lock failed.
					// release the document lock and pass the error on
					
					Monitor.Exit(docSync);
					throw;
				}

				// caller locks the item, then the doc and at last he continues,
				// so everything should be ok.
			}
		}

		/// <summary>
		/// Reads m_Document again to decide what to release, so the attachment must stay the same
		/// between Lock and Unlock.
		/// </summary>
		public void Unlock()
		{
			// see above

			if(m_Document != null)
			{
				object docSync = m_Document.SyncRoot;
				Monitor.Exit(m_SyncRoot);
				Monitor.Exit(docSync);
			}
			else
			{
				Monitor.Exit(m_SyncRoot);
			}
		}

    public virtual void Invalidate()
    {
      // Raises only Changed, with no Changing veto and no lock, and thereby sets Modified.
      ChangeEventArgs args = new ChangeEventArgs(this, m_Document, this, System.Reflection.MethodBase.GetCurrentMethod().Name, null);

      OnChanged(args);
    }

		protected virtual void OnChanging(ChangeEventArgs args)
		{
			// Without subscribers nothing can veto. With subscribers, a handler that leaves
			// AllowChange false turns into a SecurityException for the setter's caller.
			if(m_ChangingHandlers != null)
			{
				m_ChangingHandlers(this, args);

				if(args.AllowChange == false)
					throw new SecurityException(AnnStrings.ItemModificationDenied);
			}
		}

		protected virtual void OnChanged(ChangeEventArgs args)
		{
			// Set even with no subscribers, so every completed change marks the item modified.
			m_Modified = true;

			if(m_ChangedHandlers != null)
				m_ChangedHandlers(this, args);
		}

		protected virtual void OnDpiChanging(float vDpi)
		{
			// Scales the caption font by old over new vertical DPI: going from 300 to 600 halves
			// it, so size 12 becomes 6. Equal DPI leaves the caption untouched.
			if(vDpi != m_ReferencedDpi.Y)
			{
				ItemText t = m_Caption.Text;
				FontInfo f = t.FontInfo;

				f.Size *= m_ReferencedDpi.Y / vDpi;

				t.FontInfo = f;

				m_Caption.Text = t;
			}
		}

		protected virtual void DoTransform(AnnotationTransform factors)
		{
			// Changes only fields; Transform raises the change events around this call.
			m_Caption.Transform(factors);

			m_Bounds = Transformer.TransformRectangle(m_Bounds,factors);
		}

		protected void Initialize(AnnotationItem source)
		{
			// Created before the null check so every constructor path has the dictionaries, both
			// bound to this item's m_SyncRoot.
			m_PersistentUserData = new SyncDictionary<object,object>(m_SyncRoot);
      m_UserData = new SyncDictionary<object, object>(m_SyncRoot);

 			if(source == null)
				return;

			// The source is locked while it is read, so a setter running on it cannot interleave
			// with the copy.
			lock(source.SyncRoot)
			{
				//visibility

				m_Layer = source.m_Layer;
				m_Visible = source.m_Visible;

				//appearance

				m_BackColor = FilterBackColor(source.m_BackColor);
				m_ReferencedDpi = source.m_ReferencedDpi;
				m_ReferencedImageSize = source.m_ReferencedImageSize;
				// Rebuilt from the integer size, dropping any fraction the source's float size
				// held.
				m_ReferencedImageSizeF = m_ReferencedImageSize;

				//misc
				m_Modified = source.m_Modified;

				//layout
				m_Bounds = source.m_Bounds;

				//annotation
				m_Caption = source.m_Caption;


				//userdata, etc.
				m_UnknownData.Clear();

				// Each byte array is cloned so edits to the copy do not reach the source.
				// m_UserData is not copied and stays empty.
				for(int i = 0; i < source.m_UnknownData.Count; i++)
				{
					m_UnknownData.Add((byte[])source.m_UnknownData[i].Clone());
				}

        // Replaces the empty dictionary made above with one built from the source's persistent
        // data, locked by this item's m_SyncRoot.
        m_PersistentUserData = new SyncDictionary<object, object>(source.m_PersistentUserData, m_SyncRoot);
			}
		}

		internal static bool IsBW(Color color)
		{
			// Opaque black or white counts, and so does any fully transparent colour. For example,
			// alpha-0 red counts, but half-transparent black does not.
			bool isBw = (color.Equals(Color.Black) || color.Equals(Color.White)) && color.A == 255;
			isBw = isBw || color.A == 0;

			return(isBw);
		}

		/// <summary>
		/// Applied by the colour constructor, the BackColor setter and Initialize; the base version
		/// returns the colour as is.
		/// </summary>
		protected internal virtual Color FilterBackColor(Color color)
		{
			return(color);
		}

		#endregion

		#region serialization

		[OnSerialized]
		private void OnSerializedHandler(StreamingContext context)
		{ 
			StreamingContextStates sc = context.State;

			// Only an exact File or Persistence state clears Modified; other states, such as
			// Clone, keep it.
			if(sc == StreamingContextStates.File || sc == StreamingContextStates.Persistence)
			{
				m_Modified = false;
			}
		}

		[OnDeserializing]
		private void OnDeserializingHandler(StreamingContext context)
		{
			// Runs before stored fields are read back. Non-serialized state is recreated, and
			// defaults are set for fields the stream may lack.
			m_SyncRoot = new object();
			m_PersistentUserData = new SyncDictionary<object, object>(m_SyncRoot);
      m_UserData = new SyncDictionary<object, object>(m_SyncRoot);

			m_Visible = true;
			m_BackColor = Color.Transparent;
			m_Bounds = new RectangleF(0,0,300,300);
			m_Caption = new ItemCaption("");

			m_UnknownData = new List<byte[]>();

			// An AnnotationSerializationContext supplies the image DPI and size; otherwise the 300
			// DPI and 1000x2000 defaults apply.
			if(context.Context is AnnotationSerializationContext) //specific type
			{
				AnnotationSerializationContext asc = (AnnotationSerializationContext)context.Context;

				m_ReferencedDpi = asc.ImageDpi;
				m_ReferencedImageSize = asc.ImageSize;
				m_ReferencedImageSizeF = m_ReferencedImageSize;
			}
			else //default values
			{
				m_ReferencedDpi = new PointF(300,300);
				m_ReferencedImageSize = new Size(1000,2000);
				m_ReferencedImageSizeF = m_ReferencedImageSize;
			}
		}

		[OnDeserialized]
		private void OnDeserializedHandler(StreamingContext context)
		{
			// The persistent dictionary read from the stream replaces the one made in
			// OnDeserializingHandler, so both dictionaries are pointed back at this item's
			// m_SyncRoot.
			m_PersistentUserData.SyncRoot = m_SyncRoot;
      m_UserData.SyncRoot = m_SyncRoot;

			StreamingContextStates sc = context.State;

			if(sc == StreamingContextStates.File || sc == StreamingContextStates.Persistence)
			{
				m_Modified = false;
			}
		}

		#endregion

    /// <summary>
    /// Handlers are added and removed under the item lock. The delegate fields are not serialized,
    /// so a deserialized item starts without subscribers.
    /// </summary>
    public event EventHandler<ChangeEventArgs> Changing
    {
      add
      {
        lock (m_SyncRoot)
        {
          m_ChangingHandlers += value;
        }
      }
      remove
      {
        lock (m_SyncRoot)
        {
          m_ChangingHandlers -= value;
        }
      }
    }
    public event EventHandler<ChangeEventArgs> Changed
    {
      add
      {
        lock (m_SyncRoot)
        {
          m_ChangedHandlers += value;
        }
      }
      remove
      {
        lock (m_SyncRoot)
        {
          m_ChangedHandlers -= value;
        }
      }
    }

		[Browsable(false)]
		public bool IsDisposed
		{
			get
			{
				return(m_Disposed);
			}
		}
		/// <summary>
		/// Only sets IsDisposed. The finalizer does the same, so suppressing finalization merely
		/// skips a repeat.
		/// </summary>
		public void Dispose()
		{
			lock(m_SyncRoot)
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}
		}

		~AnnotationItem()
		{
			Dispose(false);
		}

		protected virtual void Dispose(bool disposing)
		{
			m_Disposed = true;
		}

		#endregion

	}
}
