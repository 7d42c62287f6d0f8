/*
 * Plain holder that pairs a numeric value with a WPF PointCollection; both properties set and get
 * without checks, and Points is null until assigned.
 */
namespace Lorralor.Assemble.View.Controls
{
    public class ValueToPointCollection
    {
        double _value;
        System.Windows.Media.PointCollection _points;

        public ValueToPointCollection()
        {
        }

        public double Value
        {
            get { return this._value; }
            set { this._value = value; }
        }

        public System.Windows.Media.PointCollection Points
        {
            get { return this._points; }
            set { this._points = value; }
        }
    }
}
