/*
 * Turns a Base64 string from a binding into a BitmapImage for display, one way only.
 */
using LANRERO.Generator.Model.Classes;
using System;
using System.Windows.Data;

namespace Ui
{
   public sealed class Base64ToImageConverter : System.Windows.Data.IValueConverter
   {
      public Base64ToImageConverter()
      {
      }

      public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         string text = value as string;
         // Non-string values, null included, give a null image instead of an error.
         if (text == null)
         {
            return null;
         }
         System.Windows.Media.Imaging.BitmapImage image = new System.Windows.Media.Imaging.BitmapImage();
         image.BeginInit();
         // FromBase64String throws FormatException on text that is not valid Base64; the stream
         // has to be set between BeginInit and EndInit.
         image.StreamSource = new System.IO.MemoryStream(System.Convert.FromBase64String(text));
         image.EndInit();
         return image;
      }

      public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         // Bindings that use this converter must be one-way, since writing back throws.
         throw new System.NotSupportedException();
      }
   }
}
