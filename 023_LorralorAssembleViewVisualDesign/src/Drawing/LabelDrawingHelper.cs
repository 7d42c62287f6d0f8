/*
 * Builds a Label sized by two opposite corner points, previewed as a Rectangle outline stretched
 * from the first point to the cursor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Lorralor.Assemble.View.VisualDesigner.Drawing
{

    public class LabelDrawingHelper : DrawingHelper
    {

        Rectangle preImg;
        public LabelDrawingHelper()
        {
            _minPoints = 2;
            _maxPoints = 2;
        }

        public override bool AddPoint(Point point)
        {
            _points.Add(point);
            IsFinished = (_points.Count >= _minPoints) && !(_points.Count > _maxPoints);
            return IsFinished;
        }

        /// <summary>
        /// This is declared with its own Label return type, not as an override. Called through a
        /// DrawingHelper reference, it resolves to the base method, which throws
        /// NotSupportedException. Only the size is set, so points (10, 50) and (40, 20) give a 30
        /// by 30 label with no position. The point is appended even when null is returned.
        /// </summary>
        public Label FinishDrawing(Point point)
        {

            _points.Add(point);
            if (_points.Count != 2)
            {
                return null;
            }

            Label label = new Label()
            {
                IsEnabled = true,
                IsHitTestVisible = true,
                Foreground = Brushes.Black
            ,
            };

            label.Height = Math.Abs(_points[0].Y - _points[1].Y);
            label.Width = Math.Abs(_points[0].X - _points[1].X);

            return label;
        }

        /// <summary>
        /// Returns null before the first point or once two points are stored. Otherwise the single
        /// Rectangle is reused and moved with a TranslateTransform.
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
    }
}
