/*
 * UserControl that shows the text given to its constructor. DisplayText holds that text as a
 * dependency property, and DataContext points at the control itself for the XAML bindings.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lorralor.Assemble.View.Connect
{
    /// <summary>
    /// Interaction logic for InfoControl.xaml
    /// </summary>
    public partial class InfoControl : UserControl
    {
        public static readonly DependencyProperty DisplayTextProperty = DependencyProperty.Register("DisplayText", typeof(string), typeof(InfoControl), new UIPropertyMetadata(string.Empty));

        public InfoControl(string text)
        {
            // Assigning before InitializeComponent works because the value lives on the instance,
            // and the bindings read it once DataContext is set.
            DisplayText = text;
            InitializeComponent();

            DataContext = this;
        }

        public string DisplayText
        {
            get { return (string)GetValue(DisplayTextProperty); }
            set { SetValue(DisplayTextProperty, value); }
        }
    }
}
