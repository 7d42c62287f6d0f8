/*
 * Rotates each unlocked, rotatable item in the current selection by the angle the mouse sweeps
 * around the centre of the thumb's item. RotateThumb_DragStarted saves that centre and the vector
 * from it to the mouse. For each item it also records the current angle in RotateInitialAngle and
 * puts a RotateTransform with origin (0.5, 0.5) on the element that will turn.
 * RotateThumb_DragDelta then sets that transform's Angle to the item's initial angle plus the
 * swept angle. The element that turns is either the item itself or a Grid named "e" inside its
 * DynamicControl, and both handlers must pick it the same way.
 */
using Lorralor.Assemble.View.Visualization.Grafics;
using Lorralor.Core;
using Lorralor.Core.Designer;
using Lorralor.Assemble.View.Visualization.Grafics.Dynamic;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Lorralor.Assemble.View.VisualDesigner.Designer.Thumbs
{
    public class RotateThumb : Thumb
    {
        /// <summary>
        /// rotateTransform is only a scratch variable in DragStarted. startVector and centerPoint
        /// are in designerCanvas coordinates and are shared with DragDelta.
        /// </summary>
        RotateTransform rotateTransform;
        Vector startVector;
        Point centerPoint;
        RssDesignerItem designerItem;


        DesignerCanvas designerCanvas;
        public RotateThumb()
        {

            DragDelta += new DragDeltaEventHandler(this.RotateThumb_DragDelta);
            DragStarted += RotateThumb_DragStarted;
        }



        private void RotateThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            designerItem = this.DataContext as RssDesignerItem;

            if (designerItem != null)
            {

                // The canvas is looked up before the lock and DisableRotate check, so DragDelta
                // still sees this item and canvas after an early return. DragDelta therefore
                // repeats that check.
                designerCanvas = VisualTreeHelper.GetParent(designerItem) as DesignerCanvas;


                if (designerItem.DisableRotate || designerItem.VisualizationItem.IsLocked)
                {
                    return;

                }

                if (designerCanvas != null)
                {
                    // Computes the rotation centre in canvas coordinates. For a 100 by 40 item
                    // with RenderTransformOrigin (0.5, 0.5), the local point (50, 20) is
                    // translated onto the canvas. This uses the origin as it is now, before the
                    // loop below sets each item's origin to (0.5, 0.5).
                    centerPoint = designerItem.TranslatePoint(
                        new Point(
                            designerItem.ActualWidth * designerItem.RenderTransformOrigin.X,
                            designerItem.ActualHeight * designerItem.RenderTransformOrigin.Y),
                        designerCanvas);

                    Point startPoint = Mouse.GetPosition(designerCanvas);
                    startVector = Point.Subtract(startPoint, centerPoint);

                    DynamicControl control = designerItem.Content as DynamicControl;
                    foreach (RssDesignerItem item in designerCanvas.SelectionService.CurrentSelection.OfType<DesignerItem>())
                    {
                        if (!item.VisualizationItem.IsLocked && !item.DisableRotate)
                        {
                            control = item.Content as DynamicControl;
                            // These control types, and items whose Content is not a
                            // DynamicControl, turn as a whole. For any other control, the Grid
                            // named "e" turns if it is present.
                            if (control == null || control is ValueArea || control is SensorValueBoxV3 || control is Modus || control is ValueButton
                                || control is ValuePolygon || control is ValueDisplay)
                            {
                                // A RenderTransform that is missing or is not a RotateTransform is
                                // replaced by RotateTransform(0), so DragDelta can cast it and set
                                // Angle.
                                rotateTransform = item.RenderTransform as RotateTransform;
                                if (rotateTransform == null)
                                {
                                    item.RenderTransform = new RotateTransform(0);
                                    item.RotateInitialAngle = 0;
                                }
                                else
                                    item.RotateInitialAngle = rotateTransform.Angle;

                                item.RenderTransformOrigin = new Point(0.5, 0.5);
                            }
                            else
                            {
                                // When FindName finds no Grid, the whole item turns, as in the
                                // branch above.
                                var contentControl = control.FindName("e") as Grid;
                                if (contentControl == null)
                                {
                                    rotateTransform = item.RenderTransform as RotateTransform;
                                    if (rotateTransform == null)
                                    {
                                        item.RenderTransform = new RotateTransform(0);
                                        item.RotateInitialAngle = 0;
                                    }
                                    else
                                        item.RotateInitialAngle = rotateTransform.Angle;

                                    item.RenderTransformOrigin = new Point(0.5, 0.5);
                                }
                                else
                                {
                                    var ro = contentControl.RenderTransform as RotateTransform;
                                    if (ro == null)
                                    {
                                        contentControl.RenderTransform = new RotateTransform(0);
                                        item.RotateInitialAngle = 0;
                                    }

                                    else
                                        item.RotateInitialAngle = ro.Angle;

                                    contentControl.RenderTransformOrigin = new Point(0.5, 0.5);
                                }
                            }

                        }

                    }

                }
            }
        }



        /// <summary>
        /// The angle is recomputed from the current mouse position rather than from the event's
        /// deltas, so every selected item gets the same swept angle added to its own start angle.
        /// </summary>
        private void RotateThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (designerItem != null && designerCanvas != null)
            {

                if (designerItem.DisableRotate || designerItem.VisualizationItem.IsLocked)
                {
                    return;

                }


                DesignerCanvas designer = VisualTreeHelper.GetParent(designerItem) as DesignerCanvas;

                if (designerItem != null && designer != null && designerItem.IsSelected)
                {

                    foreach (RssDesignerItem item in designer.SelectionService.CurrentSelection.OfType<DesignerItem>())
                    {
                        if (!item.VisualizationItem.IsLocked && !item.DisableRotate)
                        {
                            bool allowToEquallyAlignment = Keyboard.Modifiers == ModifierKeys.Control;
                            Point currentPoint = Mouse.GetPosition(designerCanvas);
                            Vector deltaVector = Point.Subtract(currentPoint, centerPoint);

                            // Gives the signed angle in degrees from the start vector to the
                            // current one. Rounding makes the steps whole degrees, so a sweep of
                            // 37.6 becomes 38 and an item that started at 10 goes to 48.
                            double angle = Vector.AngleBetween(startVector, deltaVector);

                            double actualAngle = item.RotateInitialAngle + Math.Round(angle, 0);

                            //! this method will correct the angle if press the ctrl key while rotating the item
                            if (allowToEquallyAlignment)
                            {

                                // Snaps the angle to multiples of 15. An angle of 52 has remainder
                                // 7 and drops to 45, while 53 has remainder 8 and rises to 60. For
                                // negative angles C# % returns a negative remainder, so -53 goes
                                // to -45.
                                if (actualAngle % 15 > 7)
                                {
                                    actualAngle += 15 - (actualAngle % 15);

                                }
                                else
                                {
                                    actualAngle -= (actualAngle % 15);

                                }
                            }

                            // This must take the same branch DragStarted took, because if the
                            // chosen element has no RotateTransform the cast yields null and
                            // setting Angle throws.
                            DynamicControl control = item.Content as DynamicControl;
                            if (control == null || control is ValueArea || control is SensorValueBoxV3 || control is Modus || control is ValueButton
                               || control is ValuePolygon || control is ValueDisplay)
                            {
                                (item.RenderTransform as RotateTransform).Angle = actualAngle;

                            }
                            else
                            {
                                var contentControl = control.FindName("e") as Grid;
                                if (contentControl == null)
                                {
                                    (item.RenderTransform as RotateTransform).Angle = actualAngle;
                                }
                                else
                                {
                                    (contentControl.RenderTransform as RotateTransform).Angle = actualAngle;
                                }

                            }




                            // Requests a new measure pass after the angle change.
                            item.InvalidateMeasure();

                        }
                    }

                }

            }
        }
    }
}
