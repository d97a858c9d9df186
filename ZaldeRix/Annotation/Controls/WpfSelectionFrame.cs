/*
 * A CanvasChild control with its own default style key and a dash-pattern dependency property, so
 * styles and bindings can set the frame's border dashes.
 */
using System.Windows;
using System.Windows.Media;

namespace ZaldeRix.Annotation.Controls
{
	/// <summary>
	/// Shows border around annotation item.
	/// </summary>
	public class WpfSelectionFrame : CanvasChild
	{
		public WpfSelectionFrame()
		{
		}

		public static readonly DependencyProperty BorderDashArrayProperty = DependencyProperty.Register("BorderDashArray",
			typeof(DoubleCollection), typeof(WpfSelectionFrame));

		static WpfSelectionFrame()
		{
			// Makes WPF look up a theme style keyed to WpfSelectionFrame rather than reuse the
			// base class style.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(WpfSelectionFrame), new FrameworkPropertyMetadata(typeof(WpfSelectionFrame)));
		}

		public DoubleCollection BorderDashArray
		{
			get { return (DoubleCollection)GetValue(BorderDashArrayProperty); }
			set { SetValue(BorderDashArrayProperty, value); }
		}
	}	
}
