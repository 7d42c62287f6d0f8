using System.Windows;
using System.Windows.Controls;

namespace Lorralor.Core.Controls.Wpf
{
    /// <summary>
    /// A slider for a port value between MinValue and MaxValue; Value is null until a value is set.
    /// ValueChanged is raised when the user (or the code) moves it.
    /// </summary>
    public class AdvancedSlider : UserControl
    {
        private readonly Slider slider = new Slider();
        private bool hasValue;

        public event RoutedEventHandler ValueChanged;

        public AdvancedSlider()
        {
            Content = slider;
            slider.ValueChanged += (sender, e) =>
            {
                hasValue = true;
                ValueChanged?.Invoke(this, new RoutedEventArgs());
            };
        }

        public double MinValue
        {
            get { return slider.Minimum; }
            set { slider.Minimum = value; }
        }

        public double MaxValue
        {
            get { return slider.Maximum; }
            set { slider.Maximum = value; }
        }

        public double? Value
        {
            get { return hasValue ? slider.Value : (double?)null; }
            set
            {
                hasValue = value.HasValue;
                slider.Value = value ?? slider.Minimum;
                hasValue = value.HasValue;
            }
        }
    }
}
