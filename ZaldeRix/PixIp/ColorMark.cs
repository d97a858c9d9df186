namespace ZaldeRix.PixIp
{
    /// <summary>
    /// Defines a color mark with the average color of a specified rectangular 
    /// area on a rectilinear grid.
    /// </summary>
    public class ColorMark
    {
        /// <summary>
        /// Grid bounds of the averaged area, as plain public fields with no validation or ordering
        /// enforced.
        /// </summary>
        public int Left;
        public int Right;
        public int Top;
        public int Bottom;
        public System.Drawing.Color Color;
    }
}
