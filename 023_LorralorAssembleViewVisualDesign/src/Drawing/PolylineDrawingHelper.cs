/*
 * Builds an open Polyline through any number of clicked points, using all stored points plus the
 * current one for both the preview and the final shape.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Lorralor.Assemble.View.VisualDesigner.Drawing
{

    public class PolylineDrawingHelper : DrawingHelper
    {
        Polyline preImg;
        public PolylineDrawingHelper()
        {
            _minPoints = 2;
            // With _maxPoints at int.MaxValue, AddPoint never reports finished in practice, so the
            // line is completed by calling FinishDrawing.
            _maxPoints = int.MaxValue;
        }

        public override bool AddPoint(Point point)
        {
            if (_points.Count >= _maxPoints)
            {
                return false;
            }

            _points.Add(point);
            IsFinished = _points.Count == _maxPoints;
            return IsFinished;
        }
        public override Shape FinishDrawing(Point point)
        {
            // The check runs before appending, so a null result leaves the list unchanged. One
            // stored point plus this one gives a single segment, while no stored point gives null.
            if (_points.Count == _maxPoints || _points.Count + 1 < _minPoints)
            {
                return null;
            }


            _points.Add(point);

            Polyline polyline = new Polyline();

            polyline.StrokeThickness = 1;
            polyline.Stroke = Brushes.Black;

            PointCollection pointCollection = new PointCollection(_points);
            polyline.Points = pointCollection;
            polyline.StrokeThickness = 1;
            return polyline;
        }

        public override Shape GetPreviewItem(Point point)
        {
            if (_points.Count <= 0 || _points.Count >= _maxPoints)
            {
                return null;
            }

            if (preImg == null)
            {
                preImg = new Polyline();
                preImg.StrokeThickness = 1;
                preImg.Stroke = Brushes.Black;
            }

            // Each move builds a fresh collection of the stored points plus the cursor. Unlike a
            // Polygon, the line gets no closing segment.
            PointCollection pointCollection1 = new PointCollection(_points);
            pointCollection1.Add(point);
            preImg.Points.Clear();
            preImg.Points = pointCollection1;


            return preImg;
        }
    }
}
