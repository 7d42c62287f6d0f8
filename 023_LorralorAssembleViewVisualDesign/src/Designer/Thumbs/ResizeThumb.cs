/*
 * Resizes the selected designer items when this thumb, which sits on an edge or corner of an item,
 * is dragged. ResizeThumb_DragStarted records the item bound through DataContext, its parent
 * Canvas, its rotation in radians and its RenderTransformOrigin, and shows a SizeAdorner.
 * ResizeThumb_DragDelta reads those fields on every mouse move, clamps the drag so no unlocked
 * selected item shrinks below its MinWidth or MinHeight, and applies the same size change to all
 * of them. ResizeThumb_DragCompleted removes the adorner. The thumb's own VerticalAlignment and
 * HorizontalAlignment decide which edges change, so a corner thumb changes both axes, and holding
 * Ctrl alone changes width and height by the same amount.
 */
using Lorralor.Assemble.View.VisualDesigner.Designer.Adorners;
using Lorralor.Core;
using Lorralor.Core.Designer;
using Lorralor.Assemble.View.Visualization.Grafics;
using Lorralor.Assemble.View.Visualization.Grafics.Dynamic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Lorralor.Assemble.View.VisualDesigner.Designer.Thumbs
{
    public class ResizeThumb : Thumb
    {
        /// <summary>
        /// Drag state that ResizeThumb_DragStarted fills in and the delta and completed handlers
        /// read. designerItem is set on every start, but the other fields are set only when the
        /// item is unlocked and sits in a Canvas.
        /// </summary>
        RotateTransform rotateTransform;
        /// <summary>
        /// Rotation of the item in radians, or 0 when its RenderTransform is not a RotateTransform.
        /// </summary>
        double angle;
        Adorner adorner;
        Point transformOrigin;
        RssDesignerItem designerItem;
        Canvas canvas;

        public ResizeThumb()
        {
            DragStarted += ResizeThumb_DragStarted;
            DragDelta += new DragDeltaEventHandler(ResizeThumb_DragDelta);
            DragCompleted += new DragCompletedEventHandler(ResizeThumb_DragCompleted);
        }

        /// <summary>
        /// Returns early for a locked item before the canvas, angle and adorner are set, so the
        /// delta handler's own lock check is what stops a locked item from being resized.
        /// </summary>
        private void ResizeThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            designerItem = this.DataContext as RssDesignerItem;

            if (designerItem != null)
            {

                if (designerItem.VisualizationItem.IsLocked) return;

                canvas = VisualTreeHelper.GetParent(designerItem) as Canvas;

                if (canvas != null)
                {
                    transformOrigin = designerItem.RenderTransformOrigin;
                    rotateTransform = designerItem.RenderTransform as RotateTransform;

                    if (rotateTransform != null)
                    {
                        // Converts degrees to radians for Math.Sin and Math.Cos in the delta
                        // handler, so 90 becomes about 1.571.
                        angle = rotateTransform.Angle * Math.PI / 180.0;
                    }
                    else
                    {
                        angle = 0.0d;
                    }

                    // The adorner goes on the layer above the canvas. When no layer exists, no
                    // adorner is shown and DragCompleted has nothing to remove.
                    AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(canvas);

                    if (adornerLayer != null)
                    {
                        adorner = new SizeAdorner(designerItem);
                        adornerLayer.Add(adorner);
                    }
                }
            }
        }

        /// <summary>
        /// The parent is looked up again as a DesignerCanvas, and nothing happens unless the bound
        /// item is selected. The size change then goes to every item in the current selection, not
        /// just the item this thumb belongs to.
        /// </summary>
        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                if (designerItem != null)
                {
                    if (designerItem.VisualizationItem.IsLocked) return;

                    DesignerCanvas designer = VisualTreeHelper.GetParent(designerItem) as DesignerCanvas;

                    if (designerItem != null && designer != null && designerItem.IsSelected)
                    {
                        // The foreach loops below cast each of these items to RssDesignerItem.
                        var selectedItems = designer.SelectionService.CurrentSelection.OfType<DesignerItem>();

                        double minLeft = 0;
                        double minTop = 0;

                        // True only when Control is the sole modifier, so Ctrl+Shift does not
                        // count.
                        bool allowToEquallyAlignment = Keyboard.Modifiers == ModifierKeys.Control;


                        switch (this.VerticalAlignment)
                        {
                            // The drag is negated here, so dragging down by 10 gives -10 and
                            // Height -= -10 grows the item by 10. Dragging up shrinks it, limited
                            // by the smallest slack among the items.
                            case VerticalAlignment.Bottom:
                                minTop = CalculateVerticalDragLimit(-e.VerticalChange, selectedItems, minTop);
                                if (!allowToEquallyAlignment)
                                {
                                    foreach (RssDesignerItem item in selectedItems)
                                    {
                                        if (!item.VisualizationItem.IsLocked)
                                        {
                                            // The Top and Left shifts depend on the angle and on
                                            // transformOrigin.Y. At angle 0 both terms are zero
                                            // and only Height changes, so the top edge stays put.
                                            Canvas.SetTop(item, Canvas.GetTop(item) + transformOrigin.Y * minTop * (1 - Math.Cos(-angle)));
                                            Canvas.SetLeft(item, Canvas.GetLeft(item) - minTop * transformOrigin.Y * Math.Sin(-angle));
                                            item.Height -= minTop;

                                            ArrangeHigherWidth(item);

                                            item.RightFormula();
                                        }
                                    }

                                }
                                break;
                            // e.VerticalChange is used as given. Dragging up by 10 gives -10, so
                            // the item grows by 10 and, at angle 0 (cos 1, sin 0), its Top moves
                            // up by 10 while the bottom edge stays where it was.
                            case VerticalAlignment.Top:
                                minTop = CalculateVerticalDragLimit(e.VerticalChange, selectedItems, minTop);
                                if (!allowToEquallyAlignment)
                                {
                                    foreach (RssDesignerItem item in selectedItems)
                                    {
                                        if (!item.VisualizationItem.IsLocked)
                                        {

                                            // With rotation, the shift follows the item's rotated
                                            // axis, using cos for Top and sin for Left. The
                                            // transformOrigin.Y terms adjust for the rotation
                                            // centre moving as the height changes.
                                            Canvas.SetTop(item,
                                                Canvas.GetTop(item) + minTop * Math.Cos(-angle) +
                                                transformOrigin.Y * minTop * (1 - Math.Cos(-angle)));

                                            Canvas.SetLeft(item,
                                                Canvas.GetLeft(item) + minTop * Math.Sin(-angle) -
                                                transformOrigin.Y * minTop * Math.Sin(-angle));

                                            item.Height -= minTop;

                                            ArrangeHigherWidth(item);

                                            item.RightFormula();
                                        }
                                    }

                                }
                                break;
                        }

                        switch (this.HorizontalAlignment)
                        {
                            // This mirrors the Top case on the horizontal axis. At angle 0, Left
                            // moves by minLeft and Width shrinks by the same amount, so the right
                            // edge stays fixed; Top changes only when the item is rotated.
                            case HorizontalAlignment.Left:
                                minLeft = CalculateHorizontalDragLimit(e.HorizontalChange, selectedItems, minLeft);
                                if (!allowToEquallyAlignment)
                                {
                                    foreach (RssDesignerItem item in selectedItems)
                                    {
                                        if (!item.VisualizationItem.IsLocked)
                                        {
                                            Canvas.SetTop(item, Canvas.GetTop(item) + minLeft * Math.Sin(angle) - transformOrigin.X * minLeft * Math.Sin(angle));
                                            Canvas.SetLeft(item, Canvas.GetLeft(item) + minLeft * Math.Cos(angle) + transformOrigin.X * minLeft * (1 - Math.Cos(angle)));

                                            item.Width -= minLeft;

                                            ArrangeHigherWidth(item);
                                            item.RightFormula();
                                        }
                                    }

                                }
                                break;
                            // The drag is negated as in the Bottom case. At angle 0 neither Top
                            // nor Left changes, and only Width grows or shrinks.
                            case HorizontalAlignment.Right:
                                minLeft = CalculateHorizontalDragLimit(-e.HorizontalChange, selectedItems, minLeft);
                                if (!allowToEquallyAlignment)
                                {
                                    foreach (RssDesignerItem item in selectedItems)
                                    {
                                        if (!item.VisualizationItem.IsLocked)
                                        {

                                            Canvas.SetTop(item, Canvas.GetTop(item) - transformOrigin.X * minLeft * Math.Sin(angle));
                                            Canvas.SetLeft(item, Canvas.GetLeft(item) + minLeft * transformOrigin.X * (1 - Math.Cos(angle)));

                                            item.Width -= minLeft;

                                            ArrangeHigherWidth(item);

                                            item.RightFormula();
                                        }
                                    }

                                }
                                break;
                        }

                        // With Ctrl held, the per-edge loops above were skipped, and both sides
                        // change by Max(minLeft, minTop) with no position shift. A bottom-right
                        // corner dragged out by (10, 6) gives minLeft -10 and minTop -6, so both
                        // sides grow by 6. A right-edge thumb dragged out by 10 leaves minTop at
                        // 0, so the maximum is 0 and nothing changes.
                        if (allowToEquallyAlignment)
                        {
                            double minArrangeHeight;
                            minArrangeHeight = Math.Max(minLeft, minTop);
                            foreach (RssDesignerItem item in selectedItems)
                            {
                                // An item is skipped when either of its sides would fall below 1.
                                if (!item.VisualizationItem.IsLocked && item.Width - minArrangeHeight >= 1 && item.Height - minArrangeHeight >= 1)
                                {
                                    item.Width -= minArrangeHeight;
                                    item.Height -= minArrangeHeight;

                                    ArrangeHigherWidth(item);
                                    item.RightFormula();
                                }
                            }
                        }
                    }
                }
                // The event is marked handled whenever no exception was thrown, even if no item
                // changed.
                e.Handled = true;
            }

            catch (Exception ex)
            {
            }
        }

        private void ArrangeHigherWidth(RssDesignerItem e)
        {
        }
        /// <summary>
        /// Returns the smaller of the requested change and the width slack (ActualWidth - MinWidth)
        /// of the thumb's item and of each unlocked selected item. With slacks of 30 and 5, a
        /// shrink of 12 is cut to 5. A growth is negative, so it passes unchanged as long as no
        /// slack is negative.
        /// </summary>
        private double CalculateHorizontalDragLimit(double e, IEnumerable<DesignerItem> selectedItems, double minLeft)
        {
            minLeft = Math.Min(e, designerItem.ActualWidth - designerItem.MinWidth);

            foreach (RssDesignerItem item in selectedItems)
            {
                if (!item.VisualizationItem.IsLocked)
                {
                    minLeft = Math.Min(minLeft, item.ActualWidth - item.MinWidth);
                }
            }

            return minLeft;
        }

        /// <summary>
        /// Applies the same clamp on the vertical axis, using ActualHeight - MinHeight as the
        /// slack.
        /// </summary>
        private double CalculateVerticalDragLimit(double e, IEnumerable<DesignerItem> selectedItems, double minTop)
        {
            minTop = Math.Min(e, designerItem.ActualHeight - designerItem.MinHeight);

            foreach (RssDesignerItem item in selectedItems)
            {
                if (!item.VisualizationItem.IsLocked)
                {
                    minTop = Math.Min(minTop, item.ActualHeight - item.MinHeight);
                }
            }

            return minTop;
        }

        /// <summary>
        /// Removes the adorner from the layer of the canvas saved at drag start, then clears the
        /// field so the next drag builds a fresh SizeAdorner.
        /// </summary>
        private void ResizeThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (adorner != null)
            {
                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(canvas);
                if (adornerLayer != null)
                {
                    adornerLayer.Remove(adorner);
                }

                adorner = null;
            }

        }

    }
}
