/*
 * Shows a borderless, topmost popup of number buttons and records the Tag of the button clicked.
 * The window's top edge sits 5 units below the caller's Y. Once loaded, the window is centred
 * horizontally on the mouse cursor.
 */
namespace Lorralor.Assemble.View.Controls {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for TimeHourPicker.xaml
    /// </summary>
    public partial class TimeHourPicker : Window {
        #region Constructors

        public TimeHourPicker(Point parentPosition) {
            InitializeComponent();
            this.Icon = Application.Current.MainWindow.Icon;

            this.WindowStyle = System.Windows.WindowStyle.None;
            this.Background = Brushes.White;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            this.ShowInTaskbar = false;
            this.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
            this.Topmost = true;

            // The caller's Y is used as given, with no device-to-WPF conversion.
            topPosion = parentPosition.Y + 5;

            this.Loaded += TimeHourPicker_Loaded;
        }

        void TimeHourPicker_Loaded(object sender, RoutedEventArgs e) {
            // Positioning waits for Loaded because ActualWidth and the PresentationSource only
            // exist once the window is laid out.
            UpdatePosition();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Stays 0 if the window closes without a button click.
        /// </summary>
        public int SelectedNumber { get; set; } = 0;
        #endregion Properties

        #region Methods

        private void NumberButton_Click(object sender, RoutedEventArgs e) {
            // Convert.ToInt32 turns a string Tag into its integer value, and a null Tag into 0.
            this.SelectedNumber = Convert.ToInt32((sender as Button).Tag);
            this.DialogResult = true;
            this.Close();
        }
        private void UpdatePosition() {
            var source = PresentationSource.FromVisual(this);
            // The cursor comes back in device pixels and is scaled to WPF units. At 150% scaling,
            // device X 300 becomes 200. With ActualWidth 120, Left is then 200 - 60 = 140.
            var mousePosition = source.CompositionTarget.TransformFromDevice.Transform(GetMousePosition());

            this.Left = mousePosition.X - ActualWidth / 2;
            this.Top = topPosion;
        }

        public Point GetMousePosition() {
            // Uses the Windows Forms screen cursor position, which is in physical pixels.
            var point = System.Windows.Forms.Control.MousePosition;
            return new Point(point.X, point.Y);
        }
        double topPosion = 0;
        #endregion Methods
    }
}
