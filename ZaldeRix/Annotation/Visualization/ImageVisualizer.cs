/*
 * Draws image annotations and handles their hit testing, resizing and placement while they are
 * being created. InternalDrawItem fills an optional background and draws the image inside the
 * item's margins, rotating the graphics for non-normal orientations and applying a color key when
 * dropout is on. ResizeBoxMoved gets candidate bounds from GetBoundsOnResizeBoxMoved, adds the
 * group offset, stores the width-to-height ratio in m_Proportion and pulls the result back inside
 * the referenced image. Creation runs mouse-down (centers the item on the click), mouse-move
 * (drags it by the screen delta), mouse-up (a final move), then DoCreationEnd clears CreationMode.
 */
namespace ZaldeRix.Annotation.Visualization {
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Drawing.Printing;
    using System.Security;
    using System.Windows.Forms;

    using ZaldeRix.Annotation.Controls;
    using ZaldeRix.PixCore;

    internal class ImageVisualizer : AnnotationVisualizer {
        public ImageVisualizer(AnnotationControl control) : base(control) {}
        protected override void InternalDrawItem(Graphics graphics, AnnotationItem item, bool usePatternedBrush, Bitmap bitmap) {
            ImageAnnotation theItem = (ImageAnnotation)item;
            // The background fill uses rounded integer bounds, while the image itself is drawn at
            // the float bounds.
            Rectangle rectangle = Transformer.RoundRectangle(theItem.Bounds);

            // A fully transparent back color (alpha 0) skips the fill entirely.
            if (item.BackColor.A > 0) {
                using (Brush backBrush = GetBrush(item.BackColor, usePatternedBrush)) {
                    graphics.FillRectangle(backBrush, rectangle);
                }
            }

            if (theItem.Image.Image != null) {
                RectangleF imageBounds = theItem.Bounds;
                // The image is drawn only if both margins leave positive room; for example, width
                // 10 with Margin.X 5 fails because 10 < 10 is false, so nothing is drawn.
                if (theItem.Margin.X*2 < imageBounds.Width) {
                    if (theItem.Margin.Y*2 < imageBounds.Height) {
                        imageBounds.Inflate(-theItem.Margin.X, -theItem.Margin.Y);
                        ItemImage itemImage = theItem.Image;

                        if (itemImage.Orientation != PixOrientation.Normal) {
                            // Save and Restore in a finally block keep the rotation from leaking
                            // into later drawing, even if DrawImage throws.
                            GraphicsState gs = graphics.Save();
                            try {
                                // RotateGraphics receives the bounds by reference, so the image is
                                // drawn into whatever rectangle it leaves there after rotating.
                                RotateGraphics(graphics, itemImage.Orientation, ref imageBounds);
                                DrawImage(graphics, itemImage.Image, imageBounds, itemImage.UseDropout, itemImage.DropoutColor);
                            }
                            finally {
                                graphics.Restore(gs);
                            }
                        } else {
                            DrawImage(graphics, itemImage.Image, imageBounds, itemImage.UseDropout, itemImage.DropoutColor);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Per-channel tolerance around the dropout color; only R, G and B are used.
        /// </summary>
        private static Color msc_DropOutDistance = Color.FromArgb(4, 4, 4);

        private static void DrawImage(Graphics graphics, Image image, RectangleF bounds, bool useDropout, Color dropoutColor) {
            if (useDropout) {
                using (ImageAttributes imAtt = new ImageAttributes()) {
                    // Pixels whose channels all lie between the low and high keys become
                    // transparent. For dropout color (250,10,0) the range is (246,6,0) to
                    // (254,14,4).
                    imAtt.SetColorKey(SubColors(dropoutColor, msc_DropOutDistance), AddColors(dropoutColor, msc_DropOutDistance));
                    // This DrawImage overload takes the destination as upper-left, upper-right and
                    // lower-left points plus a pixel source rectangle, which is needed to pass the
                    // ImageAttributes.
                    graphics.DrawImage(image, new PointF[] {bounds.Location, new PointF(bounds.Right, bounds.Y), new PointF(bounds.X, bounds.Bottom)}, new RectangleF(0, 0, image.Width, image.Height), GraphicsUnit.Pixel, imAtt);
                }
            } else {
                graphics.DrawImage(image, bounds);
            }
        }

        /// <summary>
        /// Subtracts each channel and clamps it at 0, so 0 minus 4 gives 0; alpha comes out as 255.
        /// </summary>
        private static Color SubColors(Color c1, Color c2) {
            return Color.FromArgb(c1.R > c2.R ? c1.R - c2.R : 0, c1.G > c2.G ? c1.G - c2.G : 0, c1.B > c2.B ? c1.B - c2.B : 0);
        }

        private static Color AddColors(Color c1, Color c2) {
            // Adds each channel and clamps it at 255; for example, 252 plus 4 fails the test 3 > 4
            // and yields 255.
            return Color.FromArgb(255 - c1.R > c2.R ? c1.R + c2.R : 255, 255 - c1.G > c2.G ? c1.G + c2.G : 255, 255 - c1.B > c2.B ? c1.B + c2.B : 255);
        }

        protected override bool InternalIncludes(Point point, AnnotationItem item, bool selected) {
            ImageAnnotation theItem = (ImageAnnotation)item;
            bool contains = false;
            RectangleF bounds = item.Bounds;
            // The hit area is widened by FocusDistance on every side before either test.
            bounds.Inflate(AnnotationEnvironment.FocusDistance, AnnotationEnvironment.FocusDistance);
            if (item.BackColor.A > 0) {
                // With a visible background, the whole widened rectangle counts as a hit.
                contains = bounds.Contains(point);
            } else if (theItem.Image.Image != null) {
                // Unlike drawing, the margins are checked against the widened bounds, so the
                // image-only hit area is the widened rectangle shrunk by the margins.
                if (theItem.Margin.X*2 < bounds.Width) {
                    if (theItem.Margin.Y*2 < bounds.Height) {
                        bounds.Inflate(-theItem.Margin.X, -theItem.Margin.Y);
                        contains = bounds.Contains(point);
                    }
                }
            }
            // A selected item that misses its body can still be hit through its selection handles.
            if (selected && !(contains)) {
                contains = SelectionIncludes(point, item);
            }
            return contains;
        }

        /// <summary>
        /// Turns a handle drag, given as a screen offset, into new bounds in item coordinates;
        /// ImageVisualizer's ResizeBoxMoved calls it and PopupVisualizer refines it.
        /// </summary>
        protected virtual RectangleF GetBoundsOnResizeBoxMoved(AnchorStyles anchor, PointF offset, TransformOptions options, bool correctProportion) {
            ImageAnnotation itemImage = (ImageAnnotation)Control.Item;
            RectangleF newBounds = Control.Item.Bounds;
            AnnotationTransform transform = Control.ReverseTransform;

            // A popup with transform options is displayed with those options applied, so the
            // reverse transform is rebuilt from the drawing transform with them.
            if (itemImage is PopupAnnotation && ((PopupAnnotation)itemImage).Options != TransformOptions.None) {
                transform = Control.DrawingTransform;
                Transformer.ApplyOptions(ref transform, ((PopupAnnotation)itemImage).Options, itemImage.Bounds);
                transform = Transformer.GetReverseTransformation(transform);
            }

            // The offset and the anchor are both rotated into item space, so a screen edge maps to
            // the item edge it really shows.
            offset = Transformation.RotateOffset(offset, transform.Orientation);
            offset = Transformation.ScalePoint(offset, transform.Scale);
            anchor = Transformer.RotateAnchor(anchor, transform.Orientation);

            float newWidth = offset.X;
            float newHeight = offset.Y;

            // AnchorStyles.None means the whole box is dragged, so only the position changes.
            if (anchor == AnchorStyles.None) {
                newBounds.X += newWidth;
                newBounds.Y += newHeight;
            } else {
                if ((anchor & AnchorStyles.Left) == AnchorStyles.Left) {
                    // Width never goes below zero; for width 50 and a left-edge drag of +80,
                    // newWidth becomes 50, X moves by 50 and the width is 0.
                    if (newBounds.Width - newWidth < 0) {
                        newWidth = newBounds.Width;
                    }

                    newBounds.X += newWidth;
                    newBounds.Width -= newWidth;
                }

                if ((anchor & AnchorStyles.Right) == AnchorStyles.Right) {
                    // Mirror of the left case: for width 50 and offset -80, newWidth becomes -50
                    // and the width ends at 0.
                    if (newBounds.Width + newWidth < 0) {
                        newWidth = -newBounds.Width;
                    }

                    newBounds.Width += newWidth;
                }

                if ((anchor & AnchorStyles.Top) == AnchorStyles.Top) {
                    if (newBounds.Height - newHeight < 0) {
                        newHeight = newBounds.Height;
                    }

                    newBounds.Y += newHeight;
                    newBounds.Height -= newHeight;
                }

                if ((anchor & AnchorStyles.Bottom) == AnchorStyles.Bottom) {
                    if (newBounds.Height + newHeight < 0) {
                        newHeight = -newBounds.Height;
                    }
                    newBounds.Height += newHeight;
                }
            }

            if (correctProportion) {
                // Ratio correction runs only when an image is present and the handle isn't a
                // single edge; for a plain move the size is unchanged, so newSize stays zero.
                if (itemImage.Image.Image != null && anchor != AnchorStyles.Left && anchor != AnchorStyles.Right && anchor != AnchorStyles.Top && anchor != AnchorStyles.Bottom) {
                    RectangleF curBounds = itemImage.Bounds;
                    SizeF newSize = new Size(0, 0);
                    if (curBounds.Width != newBounds.Width || curBounds.Height != newBounds.Height) {
                        SizeF trySize = new SizeF(0, 0);
                        // m_Proportion is the fallback ratio when the current bounds have no area.
                        float proportion = m_Proportion;
                        if (curBounds.Width > 0 && curBounds.Height > 0) {
                            proportion = curBounds.Width/curBounds.Height;
                        }
                        // The dimension that is too large shrinks. For current 100x50 (ratio 2)
                        // and new 120x80, trySize is 160x60; only 60 < 80 holds, so the height
                        // drops by 20 to give 120x60.
                        trySize.Width = newBounds.Height*proportion;
                        trySize.Height = newBounds.Width/proportion;
                        if (trySize.Width < newBounds.Width) {
                            newSize.Width = trySize.Width - newBounds.Width;
                        }
                        if (trySize.Height < newBounds.Height) {
                            newSize.Height = trySize.Height - newBounds.Height;
                        }
                    }
                    newBounds.Width += newSize.Width;
                    newBounds.Height += newSize.Height;
                    // When the left or top edge was dragged, the origin moves too so the opposite
                    // edge stays put; with the 20 cut above and a top anchor, Y grows by 20.
                    if ((anchor & AnchorStyles.Left) == AnchorStyles.Left) {
                        newBounds.X -= newSize.Width;
                    }
                    if ((anchor & AnchorStyles.Top) == AnchorStyles.Top) {
                        newBounds.Y -= newSize.Height;
                    }
                }
            }
            return newBounds;
        }

        /// <summary>
        /// Last positive width-to-height ratio applied by ResizeBoxMoved.
        /// </summary>
        private float m_Proportion = 1.0F;

        public override void ResizeBoxMoved(AnchorStyles anchor, PointF offset, PointF groupOffset, bool inGroup) {
            // Inside a group, proportion correction is turned off by passing !inGroup.
            RectangleF newBounds = GetBoundsOnResizeBoxMoved(anchor, offset, (Control.Item is PopupAnnotation) ? ((PopupAnnotation)Control.Item).Options : TransformOptions.None, !inGroup);

            // The group offset is converted from screen to item space in the same way as the
            // handle offset.
            groupOffset = Transformation.RotateOffset(groupOffset, Control.ReverseTransform.Orientation);
            groupOffset = Transformation.ScalePoint(groupOffset, Control.ReverseTransform.Scale);

            try {
                newBounds.X += groupOffset.X;
                newBounds.Y += groupOffset.Y;

                if (newBounds.Width > 0 && newBounds.Height > 0) {
                    m_Proportion = newBounds.Width/newBounds.Height;
                }

                AnnotationItem item = Control.Item;

                // The box is shifted, not shrunk, to fit the referenced image: with width 1000, X
                // 950 and width 100, X becomes 900.
                if (newBounds.X + newBounds.Width > item.ReferencedImageSize.Width) {
                    newBounds.X = newBounds.X - (newBounds.X + newBounds.Width - item.ReferencedImageSize.Width);
                }

                if (newBounds.Y + newBounds.Height > item.ReferencedImageSize.Height) {
                    newBounds.Y = newBounds.Y - (newBounds.Y + newBounds.Height - item.ReferencedImageSize.Height);
                }
                // The zero clamp runs last, so a box wider than the image keeps X at 0 and
                // overhangs on the right.
                newBounds.X = newBounds.X < 0 ? 0 : newBounds.X;
                newBounds.Y = newBounds.Y < 0 ? 0 : newBounds.Y;
                // A SecurityException raised in this block is swallowed, so the resize ends
                // silently.
                Control.Item.Bounds = newBounds;
            }
            catch (SecurityException) {}
        }

        /// <summary>
        /// The first left press starts creation and places the item; a press with another button
        /// before creation has started returns true, and every other path returns false.
        /// </summary>
        internal override bool DoCreationMouseDown(MouseEventArgs pe) {
            if (pe.Button == MouseButtons.Left) {
                if (!(CreationMode)) {
                    CreationMode = true;
                    CreationStartPoint = pe.Location;
                    // The item keeps its size and is centered on the click, converted into item
                    // coordinates.
                    RectangleF bounds = new RectangleF(Transformer.TransformPoint(pe.Location, Control.ReverseTransform), Control.Item.Bounds.Size);
                    bounds.Offset(-bounds.Width/2, -bounds.Height/2);
                    // Subtracting X from itself sets it to 0, and likewise for Y below.
                    if (bounds.X < 0) {
                        bounds.X -= bounds.X;
                    }
                    if (bounds.Y < 0) {
                        bounds.Y -= bounds.Y;
                    }
                    // The page-edge checks run after the zero clamp, so an item larger than the
                    // page ends with a negative position.
                    if (bounds.Right > Control.DrawingTransform.PageSize.Width) {
                        bounds.X = bounds.X - (bounds.Right - Control.DrawingTransform.PageSize.Width);
                    }
                    if (bounds.Bottom > Control.DrawingTransform.PageSize.Height) {
                        bounds.Y = bounds.Y - (bounds.Bottom - Control.DrawingTransform.PageSize.Height);
                    }
                    Control.Item.Bounds = bounds;
                    Control.Selected = true;
                }
            } else {
                if (!(CreationMode)) {
                    return true;
                }
            }
            return false;
        }

        internal override bool DoCreationMouseUp(MouseEventArgs pe) {
            if (!(CreationMode)) {
                return true;
            }
            if (pe.Button == MouseButtons.Left) {
                // A left release applies the last pointer movement before returning true.
                DoCreationMouseMove(pe);
                return true;
            }
            return false;
        }

        internal override bool DoCreationMouseMove(MouseEventArgs pe) {
            if (!(CreationMode)) {
                return true;
            }
            // The delta is measured from the previous event, and CreationStartPoint is updated at
            // the end, so each move adds only its own step.
            PointF dif = new PointF(pe.Location.X - CreationStartPoint.X, pe.Location.Y - CreationStartPoint.Y);
            dif = Transformation.RotateOffset(dif, Control.ReverseTransform.Orientation);
            dif = Transformation.ScalePoint(dif, Control.ReverseTransform.Scale);
            RectangleF newbounds = Control.Item.Bounds;
            newbounds.X += dif.X;
            newbounds.Y += dif.Y;
            Control.Item.Bounds = newbounds;
            CreationStartPoint = pe.Location;
            return false;
        }

        internal override void DoCreationEnd() {
            CreationMode = false;
        }
    }
}
