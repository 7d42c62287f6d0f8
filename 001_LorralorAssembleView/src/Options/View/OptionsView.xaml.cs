namespace Lorralor.Assemble.View.Options.View
{
    using System.Windows;
    using System.Windows.Controls;
    using Lorralor.Assemble.View.Options.ViewModel;
    using Lorralor.Assemble.ViewModel;

    /// <summary>
    /// Interaction logic for OptionsView.xaml
    /// </summary>
    public partial class OptionsView : UserControl, IView
    {
        private ViewModelBase _viewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionsView" /> class.
        /// </summary>
        public OptionsView()
        {
            InitializeComponent();
            // The view model must exist before DataContext is assigned, otherwise the bindings
            // start against a null context.
            this.ViewModel = new OptionsViewModel();
            // DataContext is set once from the current ViewModel; assigning ViewModel later does
            // not rebind the view.
            this.DataContext = this.ViewModel;
        }

        /// <summary>
        /// Gets or sets the view model.
        /// </summary>
        /// <value>The view model.</value>
        public ViewModelBase ViewModel
        {
            get
            {
                return this._viewModel;
            }
            set
            {
                this._viewModel = value;
            }
        }

        /// <summary>
        /// Gets the view model in the correct format.
        /// </summary>
        /// <value>The view model.</value>
        public OptionsViewModel ConvertedViewModel
        {
            get
            {
                // Hard cast: every click handler goes through this, so a ViewModel that is not an
                // OptionsViewModel makes each button throw.
                return (OptionsViewModel)this._viewModel;
            }
        }

        /// <summary>
        /// Handles the Click event of the buttonSave control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            ConvertedViewModel.SaveOptions();
        }

        /// <summary>
        /// Handles the Click event of the buttonFilePath control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void buttonFilePath_Click(object sender, RoutedEventArgs e)
        {
            ConvertedViewModel.GetFilePath();
        }

        /// <summary>
        /// Not wired in OptionsView.xaml; it runs only if a button there hooks its Click to this
        /// handler.
        /// </summary>
        private void buttonTestService_Click(object sender, RoutedEventArgs e)
        {
            ConvertedViewModel.TestCustomerService();
        }

        /// <summary>
        /// Not wired in OptionsView.xaml either; hooking it up tests ActivationServiceUrl as
        /// currently typed, not as saved.
        /// </summary>
        private void buttonTestActivationService_Click(object sender, RoutedEventArgs e)
        {
            ConvertedViewModel.TestActivationService();
        }

        private void buttonOpenLog_Click(object sender, RoutedEventArgs e)
        {
            ConvertedViewModel.OpenLogFile();
        }
    }
}
