/*
 * Builds an ellipse from two opposite corners of its bounding box. AddPoint stores the first
 * corner, GetPreviewItem stretches one reused Ellipse from that corner to the cursor, and
 * FinishDrawing adds the second corner and returns a new Ellipse.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Lorralor.Assemble.View.VisualDesigner.Drawing
{

    public class EllipseDrawingHelper : DrawingHelper
    {
        Ellipse preImg;
        public EllipseDrawingHelper()
        {
            _minPoints = 2;
            _maxPoints = 2;
        }
        /// <summary>
        /// Unlike the base method, this has no cap, so a third point is still stored and IsFinished
        /// then becomes false.
        /// </summary>
        public override bool AddPoint(Point point)
        {
            _points.Add(point);
            IsFinished = (_points.Count >= _minPoints) && !(_points.Count > _maxPoints);


            return IsFinished;

        }
        /// <summary>
        /// Builds the ellipse only when exactly two points are stored after appending this one,
        /// that is, after one earlier AddPoint; the point is appended even when null is returned.
        /// Points (10, 50) and (40, 20) give a 30 by 30 ellipse, moved to (10, 20) by a
        /// TranslateTransform rather than by Canvas.Left and Canvas.Top.
        /// </summary>
        public override Shape FinishDrawing(Point point)
        {
            _points.Add(point);
            if (_points.Count != 2)
            {
                return null;
            }

            Ellipse ellipse = new Ellipse();
            ellipse.StrokeThickness = 1;
            ellipse.Stroke = Brushes.Black;
            ellipse.Height = Math.Abs(_points[0].Y - _points[1].Y);
            ellipse.Width = Math.Abs(_points[0].X - _points[1].X);




            Transform transform = new TranslateTransform(Math.Min(_points[0].X, _points[1].X), Math.Min(_points[0].Y, _points[1].Y));
            ellipse.RenderTransform = transform;
            return ellipse;

        }

        public override Shape GetPreviewItem(Point point)
        {
            // Returns no preview before the first point or once two points are stored.
            if (_points.Count <= 0 || _points.Count >= _maxPoints)
            {
                return null;
            }

            if (preImg == null)
            {
                preImg = new Ellipse();
                preImg.StrokeThickness = 1;
                preImg.Stroke = Brushes.Black;
            }
            preImg.Height = Math.Abs(_points[0].Y - point.Y);
            preImg.Width = Math.Abs(_points[0].X - point.X);

            Transform transform = new TranslateTransform(Math.Min(_points[0].X, point.X), Math.Min(_points[0].Y, point.Y));
            preImg.RenderTransform = transform;



            return preImg;
        }
    }
}
