/*
 * Rectangular annotation with a border line and optional rounded corners, serving as the base for
 * the highlight and redact items. Most constructors pass null to the AnnotationItem copy
 * constructor, which only creates the user data dictionaries. They then set the border and call
 * this class's Initialize, which copies base state plus border and rounding from a source.
 * Transforms extend the base step by also transforming the border and swapping the rounding for
 * landscape.
 */
using System;

using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using ZaldeRix.Annotation.PropertyGridSupport;
using ZaldeRix.Annotation.Controls;
using ZaldeRix.Annotation.Visualization;
using ZaldeRix.Annotation.Properties;

namespace ZaldeRix.Annotation
{
	[Serializable]
  [AnnotationItem]
	[AnnotationControl(typeof(AnnotationControl))]
  [AnnotationVisualizer(typeof(BoxVisualizer))]
  public class BoxAnnotation : AnnotationItem
	{
    /// <summary>
    /// A registered default BoxAnnotation, when one exists, replaces the black visible frame set
    /// here.
    /// </summary>
    public BoxAnnotation()
      : base(null)
		{
			// use default frame
		  ItemLine l = new ItemLine(Color.Black);
			l.Visible = true;
			m_Line = l;

			Initialize(AnnotationEnvironment.GetDefaultItemSafe(GetType()));
		}

		/// <summary>
		/// Applies no registered default; the black frame is shown only when frame is true.
		/// </summary>
		public BoxAnnotation(Color backColor, bool frame) //user-defined use
      : base(backColor)
		{
			ItemLine l = new ItemLine(Color.Black);
			l.Visible=frame;
			m_Line = l;

			Initialize(null);
		}

		public BoxAnnotation(SizeF rounded)
      : base(null)
		{
			// Each rounding component must lie between 0 and 0.5 inclusive; for example, (0.1,
			// 0.25) passes and (0.6, 0) throws.
			if(rounded.Width < 0f || rounded.Height < 0f || rounded.Width > 0.5 || rounded.Height > 0.5)
				throw(new ArgumentException(AnnStrings.InvalidArgument,"rounded"));

			// use default frame
			ItemLine l = new ItemLine(Color.Black);
			l.Visible = true;
			m_Line = l;

			m_Rounded = rounded;

			Initialize(null);
		}

    public BoxAnnotation(BoxAnnotation source)
      : base(null)
		{
			Initialize(source);
		}

    #region extended properties

    public override Image DefaultIcon
    {
      get
      {
        return (Resources.Box_Icon);
      }
    }

    public override Cursor DefaultCursor
    {
      get
      {
        return (ms_Cursor);
      }
    }

    [PixAnnDisplayName("PropBorder"), PixAnnDescription("DescBorderLineProps"), PixAnnCategory("CatAppearance")]
    [Browsable(true)]
    public virtual ItemLine Border
    {
      get
      {
        lock (SyncRoot)
        {
          return (m_Line);
        }
      }
      set
      {
        Lock();

        try
        {
          // The new border is validated before any comparison or event.
          value.Validate();

          if (m_Line.Equals(value))
            return;

          ChangeEventArgs args = new ChangeEventArgs(this, Document, this, System.Reflection.MethodBase.GetCurrentMethod().Name, value);

          OnChanging(args);

          m_Line = value;

          OnChanged(args);
        }
        finally
        {
          Unlock();
        }
      }
    }

		[PixAnnDisplayName("PropRounded"), PixAnnDescription("DescItemCornerRoundingProps"), PixAnnCategory("CatAppearance")]
		[TypeConverter(typeof(ZaldeRix.Annotation.PropertyGridSupport.RoundedConverter))]
    [Browsable(true)]
    public virtual SizeF Rounded
    {
			get
			{
				lock(SyncRoot)
				{
					return(m_Rounded);
				}
			}
			set
			{
				Lock();

				try
				{
					if(m_Rounded.Equals(value))
						return;

					if(value.Width < 0f || value.Height < 0f || value.Width > 0.5 || value.Height > 0.5)
						throw(new ArgumentException(AnnStrings.InvalidArgument,"Rounded"));

					ChangeEventArgs args = new ChangeEventArgs(this, Document, this, System.Reflection.MethodBase.GetCurrentMethod().Name, value);

					OnChanging(args);

					m_Rounded = value;

					OnChanged(args);
				}
				finally
				{
					Unlock();
				}
			}
		}

    public override bool IsBlackAndWhite
    {
      get
      {
        lock (SyncRoot)
        {
          // Evaluated as (base and border) or hidden, so a hidden box always counts as black and
          // white.
          return (base.IsBlackAndWhite && m_Line.IsBlackAndWhite || Visible == false);
        }
      }
    }

    public override AnnotationItem Clone()
    {
      return (new BoxAnnotation(this));
    }

    #endregion

    #region template methods

    protected override void DoTransform(AnnotationTransform factors)
    {
      base.DoTransform(factors);

      // The border is transformed along with the caption and bounds.
      m_Line.Transform(factors);

      // transform the rounded edges (they belong to width and height)
      if (factors.OrientationIsLandscaped == true)
      {
        // The rounding components belong to width and height, so a landscape turn swaps them,
        // turning (0.1, 0.3) into (0.3, 0.1).
        m_Rounded = new SizeF(m_Rounded.Height, m_Rounded.Width);
      }
    }

    #endregion

    #region misc


    /// <summary>
    /// Hides AnnotationItem.Initialize. A non-null source must be a BoxAnnotation or subclass,
    /// because its border and rounding are read through a cast.
    /// </summary>
    protected void Initialize(AnnotationItem source)
    {
      if (source == null)
        return;

      lock (source.SyncRoot)
      {
        base.Initialize(source);

        m_Line = ((BoxAnnotation)(source)).m_Line;

        //appearance
        m_Rounded = ((BoxAnnotation)(source)).m_Rounded;
      }

    }

    #endregion


    /// <summary>
    /// One cursor shared by every box, built from the embedded cursor bytes.
    /// </summary>
    private static System.Windows.Forms.Cursor ms_Cursor = new System.Windows.Forms.Cursor(new System.IO.MemoryStream(Resources.BoxCursor, false));

    private ItemLine m_Line = new ItemLine(Color.Black);

    private SizeF m_Rounded = new SizeF(0, 0);
	}
}
