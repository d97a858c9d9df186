using System;
using System.Drawing;

namespace ZaldeRix.PixCore
{
    /// <summary>
    /// Orientation, rotation and scaling arithmetic shared by pages and the items drawn on them.
    /// Orientations 1 to 4 turn the page 0, 1, 2 or 3 quarter turns clockwise; orientations 5 to 8
    /// make the same turn and then mirror the result horizontally. Rotations happen inside a page
    /// whose size is given before the turn, so rotated coordinates stay positive.
    /// </summary>
    public abstract class Transformation
    {
        protected Transformation()
        {
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for a value that is none of the eight orientations.
        /// </summary>
        public static void CheckOrientation(PixOrientation orientation)
        {
            if ((int)orientation < 1 || (int)orientation > 8)
            {
                throw new ArgumentOutOfRangeException("orientation");
            }
        }

        /// <summary>
        /// True when the orientation makes an odd number of quarter turns, which swaps width and
        /// height.
        /// </summary>
        public static bool IsOrientationLandscaped(PixOrientation orientation)
        {
            return QuarterTurns(orientation) % 2 == 1;
        }

        /// <summary>
        /// Gives the orientation that undoes the given one. A mirrored orientation undoes itself.
        /// </summary>
        public static PixOrientation ReverseOrientation(PixOrientation orientation)
        {
            if (IsMirrored(orientation))
            {
                return orientation;
            }
            return MakeOrientation(-QuarterTurns(orientation), false);
        }

        /// <summary>
        /// Gives the orientation equal to applying <paramref name="first"/> and then
        /// <paramref name="second"/>. A mirror taken first turns the later rotation the other way.
        /// </summary>
        public static PixOrientation SumOrientation(PixOrientation first, PixOrientation second)
        {
            int turns = IsMirrored(first)
                ? QuarterTurns(first) - QuarterTurns(second)
                : QuarterTurns(first) + QuarterTurns(second);
            return MakeOrientation(turns, IsMirrored(first) != IsMirrored(second));
        }

        /// <summary>
        /// Turns a distance (a vector with no origin) by the orientation; e.g. (3, 1) becomes
        /// (-1, 3) for one clockwise quarter turn.
        /// </summary>
        public static PointF RotateOffset(PointF offset, PixOrientation orientation)
        {
            PointF result;
            switch (QuarterTurns(orientation))
            {
                case 1:
                    result = new PointF(-offset.Y, offset.X);
                    break;
                case 2:
                    result = new PointF(-offset.X, -offset.Y);
                    break;
                case 3:
                    result = new PointF(offset.Y, -offset.X);
                    break;
                default:
                    result = offset;
                    break;
            }
            if (IsMirrored(orientation))
            {
                result.X = -result.X;
            }
            return result;
        }

        /// <summary>
        /// Turns a point of a page of the given size; e.g. in a 100x50 page one clockwise quarter
        /// turn moves (0, 0) to (50, 0), the top right corner of the 50x100 result.
        /// </summary>
        public static PointF RotatePoint(PointF point, PixOrientation orientation, SizeF page)
        {
            PointF result;
            int turns = QuarterTurns(orientation);
            switch (turns)
            {
                case 1:
                    result = new PointF(page.Height - point.Y, point.X);
                    break;
                case 2:
                    result = new PointF(page.Width - point.X, page.Height - point.Y);
                    break;
                case 3:
                    result = new PointF(point.Y, page.Width - point.X);
                    break;
                default:
                    result = point;
                    break;
            }
            if (IsMirrored(orientation))
            {
                result.X = (turns % 2 == 1 ? page.Height : page.Width) - result.X;
            }
            return result;
        }

        /// <summary>
        /// Turns a rectangle of a page of the given size; the result is normalized, so its
        /// location is again the top left corner.
        /// </summary>
        public static RectangleF RotateRectangle(RectangleF rectangle, PixOrientation orientation, SizeF page)
        {
            PointF p1 = RotatePoint(rectangle.Location, orientation, page);
            PointF p2 = RotatePoint(new PointF(rectangle.Right, rectangle.Bottom), orientation, page);
            return RectangleF.FromLTRB(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y),
                Math.Max(p1.X, p2.X), Math.Max(p1.Y, p2.Y));
        }

        /// <summary>
        /// Turns a pixel rectangle of a page of the given size; whole pixels stay whole.
        /// </summary>
        public static Rectangle RotateRectangle(Rectangle rectangle, PixOrientation orientation, Size page)
        {
            return Rectangle.Round(RotateRectangle((RectangleF)rectangle, orientation, (SizeF)page));
        }

        public static PointF ScalePoint(PointF point, PointF scale)
        {
            return new PointF(point.X * scale.X, point.Y * scale.Y);
        }

        public static SizeF ScaleSize(SizeF size, PointF scale)
        {
            return new SizeF(size.Width * scale.X, size.Height * scale.Y);
        }

        public static RectangleF ScaleRectangle(RectangleF rectangle, PointF scale)
        {
            return new RectangleF(rectangle.X * scale.X, rectangle.Y * scale.Y,
                rectangle.Width * scale.X, rectangle.Height * scale.Y);
        }

        /// <summary>
        /// With <paramref name="fixSize"/> the rectangle keeps its own size and is centred where
        /// the scaled rectangle would be centred; e.g. (10, 10, 20, 20) at scale 2 gives
        /// (30, 30, 20, 20).
        /// </summary>
        public static RectangleF ScaleRectangle(RectangleF rectangle, PointF scale, bool fixSize)
        {
            if (!fixSize)
            {
                return ScaleRectangle(rectangle, scale);
            }
            return new RectangleF(
                (rectangle.X + rectangle.Width / 2) * scale.X - rectangle.Width / 2,
                (rectangle.Y + rectangle.Height / 2) * scale.Y - rectangle.Height / 2,
                rectangle.Width,
                rectangle.Height);
        }

        /// <summary>
        /// Scales a pixel rectangle. The edges are scaled and rounded half away from zero, so
        /// neighbouring rectangles keep sharing edges; a side may round down to zero.
        /// </summary>
        public static Rectangle ScaleRectangle(Rectangle rectangle, Rational xScale, Rational yScale)
        {
            double sx = (double)xScale;
            double sy = (double)yScale;
            return Rectangle.FromLTRB(
                (int)Math.Round(rectangle.Left * sx, MidpointRounding.AwayFromZero),
                (int)Math.Round(rectangle.Top * sy, MidpointRounding.AwayFromZero),
                (int)Math.Round(rectangle.Right * sx, MidpointRounding.AwayFromZero),
                (int)Math.Round(rectangle.Bottom * sy, MidpointRounding.AwayFromZero));
        }

        private static int QuarterTurns(PixOrientation orientation)
        {
            return ((int)orientation - 1) % 4;
        }

        private static bool IsMirrored(PixOrientation orientation)
        {
            return (int)orientation > 4;
        }

        private static PixOrientation MakeOrientation(int quarterTurns, bool mirrored)
        {
            return (PixOrientation)(((quarterTurns % 4) + 4) % 4 + (mirrored ? 5 : 1));
        }
    }
}
