/*
 * Base for helpers that build a WPF Shape from points clicked in the designer. AddPoint collects
 * the points and reports when enough exist, GetPreviewItem returns a shape that follows the
 * cursor, and FinishDrawing turns the last point into the final shape. The base versions of the
 * last two throw NotSupportedException.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Shapes;

namespace Lorralor.Assemble.View.VisualDesigner.Drawing
{


    public abstract class DrawingHelper
    {

        protected List<Point> _points;
        public bool IsFinished { get; set; }

        protected int _maxPoints = 2;
        protected int _minPoints = 2;

        protected DrawingHelper()
        {
            _points = new List<Point>();

        }

        public virtual Shape FinishDrawing(Point point)
        {

            throw new System.NotSupportedException();
        }
        public virtual Shape GetPreviewItem(Point point)
        {
            throw new System.NotSupportedException();
        }
        /// <summary>
        /// add a new point to list while creating designer item
        /// </summary>
        /// <param name="point"></param>
        /// <returns>returns true if item is complete</returns>
        public virtual bool AddPoint(Point point)
        {
            // Once _maxPoints are stored, further points are dropped and false is returned. With
            // the default 2 and 2, the second point returns true and a third returns false.
            if (_points.Count >= _maxPoints)
            {
                return false;
            }


            _points.Add(point);
            IsFinished = (_points.Count >= _minPoints) && !(_points.Count > _maxPoints);


            return IsFinished;

        }
    }
}
