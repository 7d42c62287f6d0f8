using System;
using System.Globalization;
using System.Windows.Data;

namespace Ui
{
    /// <summary>
    /// Converts an unsigned integer to true when it is greater than zero.
    /// </summary>
    public sealed class UintToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a boxed uint, null included, becomes false.
            var number = value as uint?;
            if (!number.HasValue)
            {
                return false;
            }

            return number.Value > 0u;
        }

        /// <summary>
        /// One-way only; a two-way binding that writes back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    } // UintToBoolConverter
} // Ui
