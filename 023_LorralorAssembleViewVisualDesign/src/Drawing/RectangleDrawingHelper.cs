/*
 * Builds a rectangle from two opposite corner points. AddPoint stores the first corner,
 * GetPreviewItem stretches one reused Rectangle from that corner to the cursor, and FinishDrawing
 * adds the second corner and returns a new Rectangle.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Lorralor.Assemble.View.VisualDesigner.Drawing
{

    public class RectangleDrawingHelper : DrawingHelper
    {

        Rectangle preImg;

        public RectangleDrawingHelper()
        {
            _minPoints = 2;
            _maxPoints = 2;
        }
        /// <summary>
        /// Builds the rectangle only when exactly two points are stored after appending this one;
        /// the point is appended even when null is returned. Points (10, 50) and (40, 20) give a 30
        /// by 30 rectangle, placed at (10, 20) by a TranslateTransform, the smaller coordinate on
        /// each axis.
        /// </summary>
        public override Shape FinishDrawing(Point point)
        {

            _points.Add(point);
            if (_points.Count != 2)
            {
                return null;
            }
            Rectangle rect = new Rectangle()
            {
                StrokeThickness = 1,
                Stroke = Brushes.Black
            };

            rect.Height = Math.Abs(_points[0].Y - _points[1].Y);
            rect.Width = Math.Abs(_points[0].X - _points[1].X);


            Transform transform = new TranslateTransform(Math.Min(_points[0].X, _points[1].X), Math.Min(_points[0].Y, _points[1].Y));
            rect.RenderTransform = transform;
            return rect;
        }

        /// <summary>
        /// Returns null before the first point or once two points are stored. Otherwise it resizes
        /// and moves the same Rectangle on every call.
        /// </summary>
        public override Shape GetPreviewItem(Point point)
        {
            if (_points.Count <= 0 || _points.Count >= _maxPoints)
            {
                return null;
            }

            if (preImg == null)
            {
                preImg = new Rectangle();
                preImg.StrokeThickness = 1;
                preImg.Stroke = Brushes.Black;
            }
            preImg.Height = Math.Abs(_points[0].Y - point.Y);
            preImg.Width = Math.Abs(_points[0].X - point.X);

            Transform preImgTrans = new TranslateTransform(Math.Min(_points[0].X, point.X), Math.Min(_points[0].Y, point.Y));
            preImg.RenderTransform = preImgTrans;


            return preImg;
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
    }
}
