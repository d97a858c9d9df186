namespace ZaldeRix.Annotation.Controls
{
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// The point drag delta event args.
    /// </summary>
    public class PointDragDeltaEventArgs : DragDeltaEventArgs
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PointDragDeltaEventArgs"/> class.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="horizontalChange">The horizontal change.</param>
        /// <param name="verticalChange">The vertical change.</param>
        public PointDragDeltaEventArgs(int index, double horizontalChange, double verticalChange)
            : base(horizontalChange, verticalChange)
        {
            // Index is the position of the dragged point in the polyline's point list, matching
            // the order of the point thumbs.
            this.Index = index;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the index.
        /// </summary>
        public int Index { get; private set; }
        #endregion
    }
}
