/*
 * Button with an extra string Image property for use in styles and templates.
 */
using System.Windows;
namespace Ui {
public sealed class ImageButton : System.Windows.Controls.Button {
static ImageButton() {
ImageProperty = DependencyProperty.Register("Image", typeof (string), typeof
(ImageButton));
// Overriding the default style key makes WPF look up a style keyed by ImageButton instead of
// Button.
FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof
(ImageButton), new FrameworkPropertyMetadata(typeof(ImageButton)));
}
public static readonly System.Windows.DependencyProperty ImageProperty;
public string Image {
get {
return (string)GetValue(ImageProperty);
}
set {
SetValue(ImageProperty, value);
}
}
}
}
