/*
 * Start screen control that creates its StartScreenViewModel in a field initializer, so ViewModel
 * is set before InitializeComponent runs.
 */
namespace Lorralor.Assemble.View.StartScreen.View
{
    using System.Windows.Controls;
    using Lorralor.Assemble.View.StartScreen.ViewModel;
    using Lorralor.Assemble.ViewModel;

    /// <summary>
    /// Interaktionslogik für StartScreenView.xaml
    /// </summary>
    public partial class StartScreenView : UserControl, IView
    {
        private ViewModelBase _viewModel = new StartScreenViewModel();
        public StartScreenView()
        {
            InitializeComponent();
        }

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
        /// The cast throws InvalidCastException if ViewModel was replaced with another
        /// ViewModelBase type; this code does not assign DataContext.
        /// </summary>
        internal StartScreenViewModel ConvertedViewModel
        {
            get
            {
                return (StartScreenViewModel)this._viewModel;
            }
        }
    }
}
