/*
 * Builds a closed Polygon from any number of clicked points, using all stored points plus the
 * current one for both the preview and the final shape.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Lorralor.Assemble.View.VisualDesigner.Drawing
{
    public class PolygonDrawingHelper : DrawingHelper
    {

        Polygon preImg;
        public PolygonDrawingHelper()
        {
            // With _maxPoints at int.MaxValue, AddPoint never reports finished in practice, so the
            // shape is completed by calling FinishDrawing.
            _minPoints = 3;
            _maxPoints = int.MaxValue;
        }
        public override Shape FinishDrawing(Point point)
        {
            // The check runs before appending, so a null result leaves the list unchanged. At
            // least two points must already be stored so the polygon has three; after clicks at A
            // and B, FinishDrawing(C) gives a triangle.
            if (_points.Count == _maxPoints || _points.Count + 1 < _minPoints)
            {
                return null;
            }


            _points.Add(point);

            Polygon polygon = new Polygon();

            polygon.StrokeThickness = 1;
            polygon.Stroke = Brushes.Black;

            var pointCollection = new PointCollection(_points);
            polygon.Points = pointCollection;
            return polygon;
        }

        public override Shape GetPreviewItem(Point point)
        {
            if (_points.Count <= 0 || _points.Count >= _maxPoints)
            {
                return null;
            }

            if (preImg == null)
            {
                preImg = new Polygon();
                preImg.StrokeThickness = 1;
                preImg.Stroke = Brushes.Black;
            }

            // Each move builds a fresh PointCollection holding the stored points plus the cursor.
            // The Polygon draws the closing segment back to the first point itself.
            PointCollection pointCollection = new PointCollection(_points);
            pointCollection.Add(point);
            preImg.Points.Clear();
            preImg.Points = pointCollection;


            return preImg;
        }

        public override bool AddPoint(Point point)
        {
            if (_points.Count >= _maxPoints)
            {
                return false;
            }


            _points.Add(point);

            IsFinished = (_points.Count == _maxPoints);
            return IsFinished;

        }

    }
}
