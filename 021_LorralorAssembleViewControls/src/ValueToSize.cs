/*
 * Holds an optional linear mapping from a value range to a height range. It is active only when
 * all four bounds are set; GetHeight then maps a value through MathMfc.ConvertLinear and returns 0
 * otherwise.
 */
using System.Windows;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.ViewModel.Common;

namespace Lorralor.Assemble.View.Controls
{
    public class ValueToSize
    {
        private double? _minToHeight;
        private double? _maxToHeight;
        private double? _minValueHeight;
        private double? _maxValueHeight;

        public ValueToSize()
        {

        }

        public double? MinToHeight
        {
            get { return _minToHeight; }
            set { _minToHeight = value; }
        }
        public double? MaxToHeight
        {
            get { return _maxToHeight; }
            set { _maxToHeight = value; }
        }
        public double? MinValueHeight
        {
            get { return _minValueHeight; }
            set { _minValueHeight = value; }
        }
        public double? MaxValueHeight
        {
            get { return _maxValueHeight; }
            set { _maxValueHeight = value; }
        }

        /// <summary>
        /// Returns true only when MinToHeight, MinValueHeight, MaxToHeight and MaxValueHeight all
        /// have values; any single missing bound turns the mapping off.
        /// </summary>
        public bool IsActive
        {
            get
            {

                if (this.MinToHeight.HasValue == false)
                    return false;
                if (this.MinValueHeight.HasValue == false)
                    return false;
                if (this.MaxToHeight.HasValue == false)
                    return false;
                if (this.MaxValueHeight.HasValue == false)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// The value bounds (MinValueHeight, MaxValueHeight) come before the height bounds
        /// (MinToHeight, MaxToHeight) in the call. When the mapping is inactive the result is 0,
        /// not the input value.
        /// </summary>
        public double GetHeight(double value)
        {
            if (IsActive)
            {
                double height = MathMfc.ConvertLinear(value, MinValueHeight.Value, this.MaxValueHeight.Value,
                   this.MinToHeight.Value, this.MaxToHeight.Value, 0);

                return height;
            }

            return 0;
        }
    }
}
