/*
 * Box annotation preset for highlighting: yellow at alpha 127 of 255, with no frame. Both
 * constructors set that preset through the BoxAnnotation colour constructor, then let Initialize
 * overwrite it from the registered default or from a source box.
 */
using System;

using System.Drawing;
using System.Windows.Forms;

using ZaldeRix.Annotation.Controls;
using ZaldeRix.Annotation.Visualization;
using ZaldeRix.Annotation.Properties;

namespace ZaldeRix.Annotation
{
	[Serializable]
  [AnnotationItem]
	[AnnotationControl(typeof(AnnotationControl))]
  [AnnotationVisualizer(typeof(HighlightVisualizer))]
  public class HighlightAnnotation : BoxAnnotation
	{
    public HighlightAnnotation()
      : base(Color.FromArgb(127, Color.Yellow), false) //default use
		{
			Initialize(AnnotationEnvironment.GetDefaultItemSafe(GetType()));
		}

    /// <summary>
    /// Any BoxAnnotation can be the source; its colour, border and rounding replace the yellow
    /// preset.
    /// </summary>
    public HighlightAnnotation(BoxAnnotation source)
      : base(Color.FromArgb(127, Color.Yellow), false)
		{
			Initialize(source);
		}

    #region extended properties

    public override Image DefaultIcon
    {
      get
      {
        return (Resources.Highlight_Icon);
      }
    }

    public override Cursor DefaultCursor
    {
      get
      {
        return (ms_Cursor);
      }
    }

    public override AnnotationItem Clone()
    {
      return (new HighlightAnnotation(this));
    }

    #endregion

    private static System.Windows.Forms.Cursor ms_Cursor = new System.Windows.Forms.Cursor(new System.IO.MemoryStream(Resources.HighlightCursor, false));
	}
}
