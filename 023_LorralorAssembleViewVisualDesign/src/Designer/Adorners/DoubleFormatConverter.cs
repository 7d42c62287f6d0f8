/*
 * Value converter that rounds a bound double to a whole number for display; midpoints go to even,
 * so 12.5 shows as 12.
 */
using System;
using System.Globalization;
using System.Windows.Data;
namespace Lorralor.Assemble.View.VisualDesigner.Designer.Adorners;

public class DoubleFormatConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		// The value must be a boxed double, or the cast throws.
		return Math.Round((double)value);
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		return null;
	}
}
