/*
 * Gives a non-focusable WPF control a position and size on a Canvas: Location reads and writes the
 * Canvas.Left and Canvas.Top attached properties, Size maps to Width and Height, and Bounds
 * combines the two.
 */
namespace ZaldeRix.Annotation.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    public class CanvasChild : Control, ICanvasChild
    {
        #region Constructors

        public CanvasChild()
        {
            Focusable = false;
        }

        #endregion

        #region Public Properties

        public Point Location
        {
            get
            {
                // Location reads NaN coordinates until it or Bounds has been set, because NaN is
                // the default of Canvas.Left and Canvas.Top.
                return new Point(Canvas.GetLeft(this), Canvas.GetTop(this));
            }

            set
            {
                Canvas.SetLeft(this, value.X);
                Canvas.SetTop(this, value.Y);
            }
        }

        public Rect Bounds
        {
            get
            {
                return new Rect(Location.X, Location.Y, this.Width, this.Height);
            }

            set
            {
                // The size is set before the position, and then a repaint is requested.
                Size = value.Size;
                Location = value.Location;
                InvalidateVisual();
            }
        }

        public Size Size
        {
            get
            {
                return new Size(Width, Height);
            }

            set
            {
                this.Width = value.Width;
                this.Height = value.Height;
            }
        }
        #endregion
    }
}
