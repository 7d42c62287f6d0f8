/*
 * Value converter that turns an image name into a relative URI under /Resources with a .JPG
 * extension; it converts one way only.
 */
using LANRERO.Generator.Model.Classes;
using System;
using System.Windows.Data;

namespace Ui
{
    public sealed class StringToUriConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null stays null; otherwise the name is trimmed, so " pump " becomes
            // /Resources/pump.JPG.
            if (value == null)
                return null;
            string input= value as string;
            Uri fileUri = new Uri(@"/Resources/" + input.Trim() + ".JPG", UriKind.Relative);
            return fileUri;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Always throws, so the converter is usable only in one-way bindings.
            throw new NotSupportedException();
        }
    }
}
