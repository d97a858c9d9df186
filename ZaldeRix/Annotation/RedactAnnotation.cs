/*
 * Box annotation preset for redaction: a black fill with a visible black frame. Its
 * FilterBackColor override keeps the fill opaque wherever a back colour is stored.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ZaldeRix.Annotation.Controls;
using ZaldeRix.Annotation.Properties;
using ZaldeRix.Annotation.Visualization;

namespace ZaldeRix.Annotation
{
	[Serializable]
  [AnnotationItem]
	[AnnotationControl(typeof(AnnotationControl))]
  [AnnotationVisualizer(typeof(BoxVisualizer))]
  public class RedactAnnotation : BoxAnnotation
	{
    public RedactAnnotation()
      : base(Color.Black, true)
		{
			Initialize(AnnotationEnvironment.GetDefaultItemSafe(GetType()));
		}

    public RedactAnnotation(BoxAnnotation source)
      : base(Color.Black, true)
		{
			Initialize(source);
		}

    #region extended properties

    public override Image DefaultIcon
    {
      get
      {
        return (Resources.Redact_Icon);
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
      return (new RedactAnnotation(this));
    }

    #endregion

    protected internal override Color FilterBackColor(Color color)
    {
      // Keeps the RGB values and forces alpha to 255, so a highlight's 127-alpha yellow copied
      // into a redaction becomes solid yellow.
      if (color.A < 255)
        return (Color.FromArgb(255, color));

      return (color);
    }

    private static Cursor ms_Cursor = new Cursor(new MemoryStream(Resources.RedactCursor, false));
	}
}
