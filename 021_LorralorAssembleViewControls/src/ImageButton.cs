/*
 * Extends the WPF Button with ten dependency properties for layout and styling: a content width, a
 * hover brush, an image source with its stretch mode and scale, a font brush and size, corner
 * radii and a canvas bottom offset. Nothing in this class reads them, so they change appearance
 * only through a style or template that binds to them. Each takes its default from its metadata
 * except ImageSource, which starts null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Lorralor.Assemble.View.Controls
{
    public  class ImageButton :Button
    {

        public ImageButton()
        {
        }
        /// <summary>
        /// Each Register call fixes the property's value type, and SetValue refuses values of
        /// another type. The int properties here therefore need int values in code, and 90.0 would
        /// be rejected; XAML converts its text itself.
        /// </summary>
        public static readonly DependencyProperty ContentWidthProperty = DependencyProperty.Register("ContentWidth", typeof(int), typeof(ImageButton), new UIPropertyMetadata(90));
        public static readonly DependencyProperty HoverColorProperty = DependencyProperty.Register("HoverColor", typeof(Brush), typeof(ImageButton), new UIPropertyMetadata(Brushes.WhiteSmoke));
        public static readonly DependencyProperty ImageStretchProperty = DependencyProperty.Register("ImageStretch", typeof(Stretch), typeof(ImageButton), new UIPropertyMetadata(Stretch.Uniform));
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ImageButton), new UIPropertyMetadata());
        /// <summary>
        /// ImageScale is typed double, so unlike the int properties here it accepts a fractional
        /// value such as 1.5.
        /// </summary>
        public static readonly DependencyProperty ImageScaleProperty = DependencyProperty.Register("ImageScale", typeof(double), typeof(ImageButton), new UIPropertyMetadata(1.0));
        public static readonly DependencyProperty FontColorProperty = DependencyProperty.Register("FontColor", typeof(Brush), typeof(ImageButton), new UIPropertyMetadata(Brushes.Black));
        /// <summary>
        /// Registered under ImageButton as its own int property, separate from the inherited double
        /// Control.FontSize. The wrapper below hides the inherited member, so code typed as
        /// ImageButton reaches this one and code typed as Button or Control reaches the inherited
        /// one.
        /// </summary>
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(int), typeof(ImageButton), new UIPropertyMetadata(15));
        public static readonly DependencyProperty RadiusXProperty = DependencyProperty.Register("RadiusX", typeof(int), typeof(ImageButton), new UIPropertyMetadata(10));
        public static readonly DependencyProperty RadiusYProperty = DependencyProperty.Register("RadiusY", typeof(int), typeof(ImageButton), new UIPropertyMetadata(10));
        public static readonly DependencyProperty CanvasBottomPositionProperty = DependencyProperty.Register("CanvasBottomPosition", typeof(int), typeof(ImageButton), new UIPropertyMetadata(10));

        /// <summary>
        /// These wrappers only forward to GetValue and SetValue. Bindings, styles and XAML set the
        /// dependency properties directly without calling them, so logic added to a setter would
        /// not run for those.
        /// </summary>
        public int ContentWidth
        {
            get { return (int)GetValue(ContentWidthProperty); }
            set { SetValue(ContentWidthProperty, value); }
        }
        public Brush HoverColor
        {
            get { return (Brush)GetValue(HoverColorProperty); }
            set { SetValue(HoverColorProperty, value); }
        }
        public Stretch ImageStretch
        {
            get { return (Stretch)GetValue(ImageStretchProperty); }
            set { SetValue(ImageStretchProperty, value); }
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public double ImageScale
        {
            get { return (double)GetValue(ImageScaleProperty); }
            set { SetValue(ImageScaleProperty, value); }
        }

        public Brush FontColor
        {
            get { return (Brush)GetValue(FontColorProperty); }
            set { SetValue(FontColorProperty, value); }
        }

        public int FontSize
        {
            get { return (int)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }
        public int RadiusX
        {
            get { return (int)GetValue(RadiusXProperty); }
            set { SetValue(RadiusXProperty, value); }
        }
        public int RadiusY
        {
            get { return (int)GetValue(RadiusYProperty); }
            set { SetValue(RadiusYProperty, value); }
        }

        public int CanvasBottomPosition
        {
            get { return (int)GetValue(CanvasBottomPositionProperty); }
            set { SetValue(CanvasBottomPositionProperty, value); }
        }
    }
}
