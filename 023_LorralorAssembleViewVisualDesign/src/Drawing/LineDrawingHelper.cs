/*
 * Builds a straight Line between two clicked points and writes each point to the console as it
 * goes.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Lorralor.Assemble.View.VisualDesigner.Drawing
{

    public class LineDrawingHelper : DrawingHelper
    {

        Line line;
        public LineDrawingHelper()
        {
            _minPoints = 2;
            _maxPoints = 2;
        }

        /// <summary>
        /// Capped at two points like the base method, so the second point returns true and any
        /// later point is dropped.
        /// </summary>
        public override bool AddPoint(Point point)
        {
            if (_points.Count >= _maxPoints)
            {
                return false;
            }

            _points.Add(point);
            Console.WriteLine(point.X + "   " + point.Y);

            IsFinished = (_points.Count >= _minPoints) && !(_points.Count > _maxPoints);

            return IsFinished;
        }
        /// <summary>
        /// The coordinates go straight into X1, Y1, X2 and Y2, so no transform is needed. The line
        /// is built only when exactly one point was stored before this call, and the point is
        /// appended even when null is returned.
        /// </summary>
        public override Shape FinishDrawing(Point point)
        {

            _points.Add(point);
            if (_points.Count != 2)
            {
                return null;
            }

            return new Line()
            {
                StrokeThickness = 1,
                Stroke = Brushes.Black,
                X1 = _points[0].X,
                Y1 = _points[0].Y,
                X2 = _points[1].X,
                Y2 = _points[1].Y

            };

        }

        /// <summary>
        /// Reuses a single Line from the first point to the cursor, and returns null before the
        /// first point or once two points are stored.
        /// </summary>
        public override Shape GetPreviewItem(Point point)
        {
            if (_points.Count <= 0 || _points.Count >= _maxPoints)
            {
                return null;
            }


            if (line == null)
            {
                line = new Line();
                line.StrokeThickness = 1;
                line.Stroke = Brushes.Black;
            }
            line.X1 = _points[0].X;
            line.Y1 = _points[0].Y;
            line.X2 = point.X;
            line.Y2 = point.Y;
            Console.WriteLine(_points[0].X + "   " + _points[0] + "  --  " + point.X + "   " + point.Y);


            return line;
        }
    }
}
