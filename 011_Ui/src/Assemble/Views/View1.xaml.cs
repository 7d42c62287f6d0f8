/*
 * Small window that shows a TimeRangeRss in its rangeControl and closes through a button found in
 * its template. The constructor stores the range, but the range is only passed to the control once
 * the window has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using Lorralor.Assemble.View.Common;

namespace Assemble.Views
{
    /// <summary>Interaktionslogik für TimeRangeWindow.xaml</summary>
    public sealed partial class TimeRangeWindow : Window
    {
        private TimeRangeRss timeRange;

        /// <summary>Initialisiert eine neue Instanz der <see cref="TimeRangeWindow"/> Klasse.</summary>
        public TimeRangeWindow(TimeRangeRss range)
        {
            // Copies the icon of the application's main window, so a main window must exist before
            // this window is created.
            Icon = Application.Current.MainWindow.Icon;
            SetTimeRange(range);
            this.DataContext = this;
            this.InitializeComponent();
            this.Loaded += TimeRangeWindow_Loaded;
        }

        public TimeRangeRss GetTimeRange() =>
            timeRange;

        public void SetTimeRange(TimeRangeRss range) =>
            timeRange = range;

        /// <summary>
        /// Template parts can only be found once the template is applied, so the close button is
        /// wired up here.
        /// </summary>
        private void TimeRangeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ((TemplateButton)this.Template.FindName(ResourceUris.GetString(-583731047), this)).Click += Button_Click;
            rangeControl.Zeiten = GetTimeRange();
        }

        private void Button_Click(object sender, RoutedEventArgs e) =>
            this.Close();
    }
}
