using System.Windows;
using System.Windows.Controls;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Visualization;

namespace Lorralor.Assemble.View.Controls
{
    /// <summary>
    /// Interaction logic for VisualizationPartsWindow.xaml
    /// </summary>
    public partial class VisualizationPartsWindow : DevComponents.WpfRibbon.AdvWindow
    {
        /// <summary>
        /// Exposed so callers can read the schema after the dialog closes. The checkboxes edit its
        /// visualization items directly, so changes apply at once and OK only sets DialogResult.
        /// </summary>
        public Schema Schema;

        public VisualizationPartsWindow(Schema schema)
        {
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            Globals.AddResource(this.Resources, "/DevComponents.WPF.Controls;component/Themes/Generic.xaml");
            Globals.AddResource(this.Resources, "/Assemble;component/Themes/AssembleEditor.xaml");

            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Loaded += Visualization_Parts_Window_Loaded;

            // Schema must be set before the loop below. The PC radio button is checked in XAML, so
            // PC_Checked already fired inside InitializeComponent while Schema was still null.
            this.Schema = schema;
            this.DataContext = this.Schema;

            // Applies the PC preset by hand because that early Checked event found no schema. It
            // keeps the list in step with the default radio choice.
            foreach (var visualizationblock in this.Schema.Functionblock.Visualizations)
            {
                if (!visualizationblock.VisiblePC)
                    visualizationblock.IsVisible = false;
                else visualizationblock.IsVisible = true;
            }

        }

        void Visualization_Parts_Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The main window's icon is taken only once the window is loaded.
            this.Icon = Application.Current.MainWindow.Icon;
        }

        /// <summary>
        /// To select all parts making it visible
        /// </summary>
        void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var visualizationblock in this.Schema.Functionblock.Visualizations)
            {
                visualizationblock.IsVisible = true;
            }
        }
        /// <summary>
        /// To deselect all parts making it invisible
        /// </summary>
        void Deselect_Click(object sender, RoutedEventArgs e)
        {
            foreach (var visualizationblock in this.Schema.Functionblock.Visualizations)
            {
                visualizationblock.IsVisible = false;
            }
        }
        /// <summary>
        /// TO close viualization window on clicking of ok button
        /// </summary>
        void OK_Click(object sender, RoutedEventArgs e)
        {
            // No cancel path exists here. Closing the window any other way keeps the IsVisible
            // edits already made, but leaves DialogResult unset.
            this.DialogResult = true; this.Close();
        }

        /// <summary>
        /// Checked event to handle the parts if to display on PC or PC and touch both
        /// </summary>
        private void PC_Checked(object sender, RoutedEventArgs e)
        {
            // This guard is needed because this handler runs during InitializeComponent, before
            // the constructor assigns Schema.
            if (this.Schema != null)
            {
                foreach (var visualizationblock in this.Schema.Functionblock.Visualizations)
                {

                    // Each part's IsVisible is overwritten from its VisiblePC flag, discarding any
                    // manual ticks.
                    if (!visualizationblock.VisiblePC)
                        visualizationblock.IsVisible = false;
                    else visualizationblock.IsVisible = true;
                }
            }
        }
        /// <summary>
        /// Checked event to handle the parts if to display on PC or PC and touch both
        /// </summary>
        private void Both_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Schema != null)
            {
                foreach (var visualizationblock in this.Schema.Functionblock.Visualizations)
                {

                    // Same as the PC preset, but driven by VisibleTouch, so only parts flagged for
                    // touch stay visible.
                    if (!visualizationblock.VisibleTouch)
                        visualizationblock.IsVisible = false;
                    else visualizationblock.IsVisible = true;
                }
            }
        }
    }
}
