/*
 * Declares settable WPF point, rectangle and size members for placement.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZaldeRix.Annotation.Controls
{
	public interface ICanvasChild
	{
		Point Location { get; set; }
		Rect Bounds { get; set; }
		Size Size { get; set; }
	}
}
