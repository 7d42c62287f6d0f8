/*
 * Lets the user pick a view width and height, either typed into two integer inputs or set by
 * preset buttons. After the dialog closes with a true result, the choice is read back through
 * SelectedWidth, SelectedHeight and ResizeItems. The parameterless constructor hides the resize
 * check box and its label. The other constructor leaves them visible and pre-fills whichever of
 * the two sizes is given.
 */
using DevComponents.WpfRibbon;


using System.Windows;
using System.Windows.Controls;

namespace Lorralor.Assemble.View.Controls
{
    /// <summary>
    /// Interaction logic for ViewResolutionWindow.xaml
    /// </summary>
    public partial class ViewResolutionWindow : AdvWindow
    {
        public ViewResolutionWindow()
        {
            InitializeComponent();
            base.Icon = Application.Current.MainWindow.Icon;
            chk.Visibility = System.Windows.Visibility.Hidden;
            lbl.Visibility = System.Windows.Visibility.Hidden;
            this.DataContext = this;
        }

        public ViewResolutionWindow(int? height, int? widht)
        {
            InitializeComponent();
            base.Icon = Application.Current.MainWindow.Icon;
            if(height!=null)
            intInputHeight.Value = (int)height;
            if(widht!=null)
            intInputWidth.Value = (int)widht;

            this.DataContext = this;
        }
         
        /// <summary>
        /// Registered as a dependency property with a default of false so it can take part in
        /// bindings; the window sets itself as its own DataContext.
        /// </summary>
        public static readonly DependencyProperty KeepResolutionProperty = DependencyProperty.Register("KeepResolution", typeof(bool), typeof(ViewResolutionWindow), new PropertyMetadata(false));
        private void btnViewResolution_Click(object sender, RoutedEventArgs e)
        {
            // If either input is empty, the click is ignored and the dialog stays open, so the
            // Selected values are only set together with a true DialogResult.
            if (!intInputWidth.Value.HasValue || !intInputHeight.Value.HasValue)
                return;
            SelectedWidth = (int)intInputWidth.Value;
            SelectedHeight = (int)intInputHeight.Value;
            ResizeItems = (bool)chk.IsChecked;
            DialogResult = true;
            Close();
        }
        int _Width;
        public int SelectedWidth
        {
            get { return _Width; }
            set { _Width = value; }
        }

        int _Height;
        public int SelectedHeight
        {
            get { return _Height; }
            set { _Height = value; }
        }

        bool _resize=false;
        public bool ResizeItems
        {
            get { return _resize; }
            set { _resize = value; }
        }

        public bool KeepResolution
        {
            get { return (bool)GetValue(KeepResolutionProperty); }
            set { SetValue(KeepResolutionProperty, value); }
        }

        /// <summary>
        /// Presets only fill the two inputs; the choice takes effect when the confirm button is
        /// clicked. For example, this button gives 1280 wide by 1024 high.
        /// </summary>
        private void btn1280_Click(object sender, RoutedEventArgs e)
        {
            intInputWidth.Value = 1280;
            intInputHeight.Value = 1024;
        }

        private void btn8x4_Click(object sender, RoutedEventArgs e)
        {
            intInputWidth.Value = 800;
            intInputHeight.Value = 480;
        }

        private void btn1024_Click(object sender, RoutedEventArgs e)
        {
            intInputWidth.Value = 1024;
            intInputHeight.Value = 600;
        }

        private void btn480_Click(object sender, RoutedEventArgs e)
        {
            intInputWidth.Value = 480;
            intInputHeight.Value = 320;
        }
    }
}
