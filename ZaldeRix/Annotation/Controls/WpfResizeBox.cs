using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Forms = System.Windows.Forms;

namespace ZaldeRix.Annotation.Controls
{
    /// <summary>
    /// Used to define dynamic style.
    /// </summary>
    public class WpfResizeBox : Thumb
    {
        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="WpfResizeBox"/> class, 
        /// without a parent.
        /// </summary>
        /// <param name="anchor">The anchor.</param>
        /// <param name="cursor">The cursor.</param>
        /// <param name="thumbSize">Size of the thumb.</param>
        public WpfResizeBox(Forms.AnchorStyles anchor, Cursor cursor, double thumbSize)
            : this(anchor, cursor, thumbSize, thumbSize)
        {
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="WpfResizeBox"/> class,
        /// without a parent.
        /// </summary>
        /// <param name="anchor">The anchor.</param>
        /// <param name="cursor">The cursor.</param>
        /// <param name="width">The width of resize thumb</param>
        /// <param name="height">The height of resize thumb</param>
        public WpfResizeBox(Forms.AnchorStyles anchor, Cursor cursor, double width, double height)
        {
            // Anchor is set only here. Its private setter keeps it fixed for the life of the
            // thumb.
            Anchor = anchor;
            Cursor = cursor;
            // The three-argument constructor passes thumbSize as both width and height, giving a
            // square thumb.
            Width = width;
            Height = height;
        }

        #region Init
        /// <summary>
        /// Drag anchor position.
        /// Defines relative item location
        /// </summary>
        /// <value>The anchor.</value>
        public Forms.AnchorStyles Anchor { get; private set; }
        #endregion
    }
}
