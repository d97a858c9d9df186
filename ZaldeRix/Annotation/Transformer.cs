/*
 * Adjusts and combines annotation transformation factors (orientation, scale, offset and page
 * size) and maps bounds, points, anchors and alignments through them. ApplyOptions folds
 * fixed-orientation or fixed-scale behaviour into the factors, while GetReverseTransformation and
 * MultiplyFactors build inverted and composed factors. TransformRectangle and TransformPoint apply
 * the factors in the order rotate within the page, scale, then offset. RotateAligns turns
 * alignments into anchor flags so that RotateAnchor's per-orientation side mapping serves both.
 * The rounding helpers convert float geometry to integers, rounding halves away from zero.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using ZaldeRix.PixCore;


namespace ZaldeRix.Annotation
{
    /// <summary>
    /// Abstract with only a private constructor, so it cannot be created and nothing outside it can
    /// derive from it; it is used only through static members, including those inherited from
    /// Transformation.
    /// </summary>
    internal abstract class Transformer : Transformation
    {
        // making that abstract class sealed (just private constructor)
        private Transformer()
        {
        }

        /// <summary>
        /// Options are tested in a fixed priority, and each test needs all bits of its flag value:
        /// FixedItemScaleAndOrientation, then FixedItemOrientation, then FixedItemScaling. Only the
        /// first match is applied; with no match, the factors are left unchanged. itemBounds is a
        /// RectangleF value, so reassigning it only affects later steps here.
        /// </summary>
        public static void ApplyOptions(
            ref AnnotationTransform factors,
            TransformOptions options,
            RectangleF itemBounds)
        {
            // Depending on behaviour options different transformation
            // will be applied. If more than one option is selected then
            // first applied option will be fixed scale and orientation if it
            // is presented in selected options. If there is no fixed scale and
            // orientation then fixed orientation will be applied. The last
            // option to fix item is a scaling.
            if ((options & TransformOptions.FixedItemScaleAndOrientation)
                == TransformOptions.FixedItemScaleAndOrientation)
            {
                // move and rotate, then scale an item for a page painting
                RectangleF integralBounds = RotateRectangle(
                    itemBounds,
                    factors.Orientation,
                    factors.PageSize,
                    true);//fix orientation

                // The offset takes up how far the orientation-fixed rectangle moved from the
                // original bounds, so the item keeps its own shape but lands where its rotated
                // version would be.
                PointF offset = factors.Offset;
                offset.X += integralBounds.X - itemBounds.X;
                offset.Y += integralBounds.Y - itemBounds.Y;
                itemBounds = integralBounds;

                // This step works on the rectangle already moved by rotation, and its shift is
                // added on top of the rotation shift.
                integralBounds = ScaleRectangle(
                    itemBounds,
                    factors.Scale,
                    true); //fix original size

                offset.X += integralBounds.X - itemBounds.X;
                offset.Y += integralBounds.Y - itemBounds.Y;
                factors.Offset = offset;

                // Orientation and scale are reset because their positional effect now lives only
                // in the offset; the item is then drawn unrotated and unscaled.
                factors.Orientation = PixOrientation.Normal;
                factors.Scale = new PointF(1f, 1f);
            }
            else if ((options & TransformOptions.FixedItemOrientation)
                    == TransformOptions.FixedItemOrientation)
            {
                // move and rotate item for a page painting
                RectangleF integralRect = RotateRectangle(
                    itemBounds,
                    factors.Orientation,
                    factors.PageSize,
                    true); //fix orientation

                PointF offset = factors.Offset;
                // Unlike the first branch, Scale stays in the factors, so the shift in item units
                // is multiplied by it; for example, a shift of 10 at Scale.X 2 adds 20 to
                // Offset.X.
                offset.X += (integralRect.X - itemBounds.X) * factors.Scale.X;
                offset.Y += (integralRect.Y - itemBounds.Y) * factors.Scale.Y;
                factors.Offset = offset;
                factors.Orientation = PixOrientation.Normal;
            }
            else if ((options & TransformOptions.FixedItemScaling)
                == TransformOptions.FixedItemScaling)
            {
                // scale and rotate item without changing orientation
                // move item for a page painting
                RectangleF rotatedRect = RotateRectangle(
                    itemBounds,
                    factors.Orientation,
                    factors.PageSize);

                // Rotation here uses the overload without the fixed flag, so the orientation stays
                // in effect. Only the scaling is undone, its shift from the rotated rectangle
                // moves into the offset, and Scale is reset to 1.
                RectangleF integralRect = ScaleRectangle(
                    rotatedRect,
                    factors.Scale,
                    true);//fix size

                PointF offset = factors.Offset;
                offset.X += integralRect.X - rotatedRect.X;
                offset.Y += integralRect.Y - rotatedRect.Y;
                factors.Offset = offset;
                factors.Scale = new PointF(1f,1f);
            }
        }

        public static int Round(double value)
        {
            // Rounds halves away from zero: 2.5 gives 3 and -2.5 gives -3, while -2.4 gives
            // (int)(-2.9) = -2 because the cast truncates toward zero. Math.Round's default
            // rounding would give 2 for 2.5.
            return value >= 0.0 ? (int)(value + 0.5) : (int)(value - 0.5);
        }
        public static AnnotationTransform GetReverseTransformation(
            AnnotationTransform factors)
        {
            AnnotationTransform reverseTransform = factors;
            // For a landscape orientation, the page width and height are swapped before scaling.
            if (factors.OrientationIsLandscaped)
            {
                reverseTransform.PageSize =
                    new SizeF(factors.PageSize.Height, factors.PageSize.Width);
            }
            // The page size is scaled by the forward scale, before Scale is inverted below; doing
            // this after the inversion would give a different size.
            reverseTransform.PageSize = ScaleSize(
                reverseTransform.PageSize, factors.Scale);
            reverseTransform.Orientation =
                ReverseOrientation(factors.Orientation);
            // Each scale component becomes its reciprocal, and for landscape orientations X and Y
            // also trade places. Scale (2,4) gives (0.5,0.25) normally and (0.25,0.5) when
            // landscaped; a zero component yields an infinite factor.
            if (factors.OrientationIsLandscaped)
            {
                reverseTransform.Scale = new PointF(
                   1f / reverseTransform.Scale.Y, 1f / reverseTransform.Scale.X);
            }
            else
            {
                reverseTransform.Scale = new PointF(
                   1f / reverseTransform.Scale.X, 1f / reverseTransform.Scale.Y);
            }
            // The offset is negated, rotated by the reversed orientation, then scaled by the
            // inverted scale, so this depends on Orientation and Scale having been replaced above.
            reverseTransform.Offset = RotateOffset(
                new PointF(-reverseTransform.Offset.X, -reverseTransform.Offset.Y),
                reverseTransform.Orientation);
            reverseTransform.Offset = ScalePoint(
                reverseTransform.Offset, reverseTransform.Scale);
            return reverseTransform;
        }
        public static AnnotationTransform MultiplyFactors(
            AnnotationTransform primaryFactors,
            AnnotationTransform postFactors)
        {
            // Composes primary followed by post; the result keeps primary's PageSize.
            AnnotationTransform result = primaryFactors;

            result.Orientation = SumOrientation(result.Orientation, postFactors.Orientation);
            // When post's orientation is landscaped, primary's X and Y scales swap axes before
            // multiplying. Primary (2,3) with post (5,7) gives (3·5, 2·7) = (15,14) when
            // landscaped and (10,21) otherwise.
            if (postFactors.OrientationIsLandscaped)
            {
                result.Scale = new PointF(result.Scale.Y * postFactors.Scale.X,
                                          result.Scale.X * postFactors.Scale.Y);
            }
            else
            {
                result.Scale = new PointF(result.Scale.X * postFactors.Scale.X,
                                          result.Scale.Y * postFactors.Scale.Y);
            }

            // Primary's offset goes through post's rotation and scale, then post's own offset is
            // added, matching the rotate, scale, offset order used by TransformPoint.
            result.Offset = RotateOffset(result.Offset, postFactors.Orientation);
            result.Offset = ScalePoint(result.Offset, postFactors.Scale);
            result.Offset += new SizeF(postFactors.Offset);

            return result;
        }

        public static RectangleF TransformRectangle(
            RectangleF rectangle,
            AnnotationTransform factors)
        {
            // Order matters: rotation uses the untransformed page size, scaling applies to the
            // rotated rectangle, and the offset is added last.
            RectangleF result =
                RotateRectangle(rectangle, factors.Orientation, factors.PageSize);
            result = ScaleRectangle(result, factors.Scale);
            result.Offset(factors.Offset);
            return result;
        }

        public static PointF TransformPoint(
            PointF point,
            AnnotationTransform factors)
        {
            return ScalePoint(
                RotatePoint(point, factors.Orientation, factors.PageSize),
                factors.Scale) + new SizeF(factors.Offset);
        }

        public static AnchorStyles RotateAnchor(
            AnchorStyles anchor,
            PixOrientation orientation)
        {
            // Starts empty and gathers one output side for each side set in anchor. Only Left,
            // Right, Top and Bottom are read, and an orientation not named in a case returns None.
            AnchorStyles result = AnchorStyles.None;
            switch (orientation)
            {
            case PixOrientation.Normal:
                result = anchor;
                break;
            // Left becomes Top, Top becomes Right, Right becomes Bottom and Bottom becomes Left;
            // for example, Left|Top becomes Top|Right.
            case PixOrientation.Rotate90:
                if ((anchor & AnchorStyles.Left) == AnchorStyles.Left)
                {
                    result |= AnchorStyles.Top;
                }
                if ((anchor & AnchorStyles.Right) == AnchorStyles.Right)
                {
                    result |= AnchorStyles.Bottom;
                }
                if ((anchor & AnchorStyles.Top) == AnchorStyles.Top)
                {
                    result |= AnchorStyles.Right;
                }
                if ((anchor & AnchorStyles.Bottom) == AnchorStyles.Bottom)
                {
                    result |= AnchorStyles.Left;
                }
                break;
            // Both pairs swap: Left with Right and Top with Bottom.
            case PixOrientation.Rotate180:
                if ((anchor & AnchorStyles.Left) == AnchorStyles.Left)
                {
                    result |= AnchorStyles.Right;
                }
                if ((anchor & AnchorStyles.Right) == AnchorStyles.Right)
                {
                    result |= AnchorStyles.Left;
                }
                if ((anchor & AnchorStyles.Top) == AnchorStyles.Top)
                {
                    result |= AnchorStyles.Bottom;
                }
                if ((anchor & AnchorStyles.Bottom) == AnchorStyles.Bottom)
                {
                    result |= AnchorStyles.Top;
                }
                break;
            // Left becomes Bottom, Bottom becomes Right, Right becomes Top and Top becomes Left.
            case PixOrientation.Rotate270:
                if ((anchor & AnchorStyles.Left) == AnchorStyles.Left)
                {
                    result |= AnchorStyles.Bottom;
                }
                if ((anchor & AnchorStyles.Right) == AnchorStyles.Right)
                {
                    result |= AnchorStyles.Top;
                }
                if ((anchor & AnchorStyles.Top) == AnchorStyles.Top)
                {
                    result |= AnchorStyles.Left;
                }
                if ((anchor & AnchorStyles.Bottom) == AnchorStyles.Bottom)
                {
                    result |= AnchorStyles.Right;
                }
                break;
            // Left and Right swap, while Top and Bottom stay as they are.
            case PixOrientation.InvertedUp:
                if ((anchor & AnchorStyles.Left) == AnchorStyles.Left)
                {
                    result |= AnchorStyles.Right;
                }
                if ((anchor & AnchorStyles.Right) == AnchorStyles.Right)
                {
                    result |= AnchorStyles.Left;
                }
                if ((anchor & AnchorStyles.Top) == AnchorStyles.Top)
                {
                    result |= AnchorStyles.Top;
                }
                if ((anchor & AnchorStyles.Bottom) == AnchorStyles.Bottom)
                {
                    result |= AnchorStyles.Bottom;
                }
                break;
            // The axes exchange: Left and Top map to each other, as do Right and Bottom.
            case PixOrientation.Rotate90Inverted:
                if ((anchor & AnchorStyles.Left) == AnchorStyles.Left)
                {
                    result |= AnchorStyles.Top;
                }
                if ((anchor & AnchorStyles.Right) == AnchorStyles.Right)
                {
                    result |= AnchorStyles.Bottom;
                }
                if ((anchor & AnchorStyles.Top) == AnchorStyles.Top)
                {
                    result |= AnchorStyles.Left;
                }
                if ((anchor & AnchorStyles.Bottom) == AnchorStyles.Bottom)
                {
                    result |= AnchorStyles.Right;
                }
                break;
            // Left and Right stay, while Top and Bottom swap.
            case PixOrientation.InvertedDown:
                if ((anchor & AnchorStyles.Left) == AnchorStyles.Left)
                {
                    result |= AnchorStyles.Left;
                }
                if ((anchor & AnchorStyles.Right) == AnchorStyles.Right)
                {
                    result |= AnchorStyles.Right;
                }
                if ((anchor & AnchorStyles.Top) == AnchorStyles.Top)
                {
                    result |= AnchorStyles.Bottom;
                }
                if ((anchor & AnchorStyles.Bottom) == AnchorStyles.Bottom)
                {
                    result |= AnchorStyles.Top;
                }
                break;
            // Left becomes Bottom, Right becomes Top, Top becomes Right and Bottom becomes Left.
            case PixOrientation.Rotate270Inverted:
                if ((anchor & AnchorStyles.Left) == AnchorStyles.Left)
                {
                    result |= AnchorStyles.Bottom;
                }
                if ((anchor & AnchorStyles.Right) == AnchorStyles.Right)
                {
                    result |= AnchorStyles.Top;
                }
                if ((anchor & AnchorStyles.Top) == AnchorStyles.Top)
                {
                    result |= AnchorStyles.Right;
                }
                if ((anchor & AnchorStyles.Bottom) == AnchorStyles.Bottom)
                {
                    result |= AnchorStyles.Left;
                }
                break;
            }

            return result;
        }

        public static void RotateAligns(
            ref HorizontalAlignment horizontalAlign,
            ref VerticalAlignment verticalAlign,
            PixOrientation orientation)
        {
            // A centred alignment sets no flag, so that axis comes back as Center on whichever
            // axis it lands.
            AnchorStyles anchor = AnchorStyles.None;
            // convert align to anchor like selection
            if (verticalAlign == VerticalAlignment.Bottom)
            {
                anchor |= AnchorStyles.Bottom;
            }
            else if (verticalAlign == VerticalAlignment.Top)
            {
                anchor |= AnchorStyles.Top;
            }
            if (horizontalAlign == HorizontalAlignment.Left)
            {
                anchor |= AnchorStyles.Left;
            }
            else if (horizontalAlign == HorizontalAlignment.Right)
            {
                anchor |= AnchorStyles.Right;
            }
            // For example, Left/Top under Rotate90 becomes Left|Top, then Top|Right, giving Right
            // and Top. Center/Bottom becomes Bottom, then Left, so horizontal becomes Left and
            // vertical becomes Center.
            anchor = RotateAnchor(anchor, orientation);
            // convert back to align
            if ((anchor & AnchorStyles.Left) == AnchorStyles.Left)
            {
                horizontalAlign = HorizontalAlignment.Left;
            }
            else if ((anchor & AnchorStyles.Right) == AnchorStyles.Right)
            {
                horizontalAlign = HorizontalAlignment.Right;
            }
            else
            {
                horizontalAlign = HorizontalAlignment.Center;
            }
            if ((anchor & AnchorStyles.Top) == AnchorStyles.Top)
            {
                verticalAlign = VerticalAlignment.Top;
            }
            else if ((anchor & AnchorStyles.Bottom) == AnchorStyles.Bottom)
            {
                verticalAlign = VerticalAlignment.Bottom;
            }
            else
            {
                verticalAlign = VerticalAlignment.Center;
            }
        }

        public static RectangleF RotateRectangle(
            RectangleF bounds,
            PixOrientation orientation,
            SizeF page,
            bool fixedOrientation)
        {
            // Reuses the plain rotation and, only for landscape orientations with the flag set,
            // restores the original width and height. If the rotated rectangle has the size of
            // bounds swapped, shifting by half the size difference keeps its centre. For bounds
            // 100×40 rotated to X 10, Y 20, this gives X 10+(40−100)/2 = −20, Y 20+(100−40)/2 = 50
            // and size 100×40.
            RectangleF result = RotateRectangle(bounds, orientation, page);
            if (fixedOrientation && IsOrientationLandscaped(orientation))
            {
                result = new RectangleF(
                    result.X + (bounds.Height - bounds.Width) / 2,
                    result.Y + (bounds.Width - bounds.Height) / 2,
                    bounds.Width,
                    bounds.Height);
            }
            return result;
        }

        public static Size RoundSize(SizeF size)
        {
            return new Size(Transformer.Round(size.Width),
                            Transformer.Round(size.Height));
        }

        public static Rectangle RoundRectangle(RectangleF rect)
        {
            // Edges are rounded rather than the size. X 0.4 with Width 1.2 gives left 0 and right
            // 1.6, rounded to 2, so the width is 2 rather than Round(1.2) = 1; rectangles that
            // share an edge still share it after rounding.
            Point pt1 = new Point(Transformer.Round(rect.X),
                                  Transformer.Round(rect.Y));
            Point pt2 = new Point(Transformer.Round(rect.Right),
                                  Transformer.Round(rect.Bottom));
            return new Rectangle(pt1, (Size)pt2 - (Size)pt1);
        }

        public static Point RoundPoint(PointF point)
        {
            return new Point(
                Transformer.Round(point.X),
                Transformer.Round(point.Y));
        }
    }

}
