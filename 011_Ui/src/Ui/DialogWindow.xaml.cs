/*
 * A window that takes the main window's icon, binds to itself and, once loaded, sends its
 * template's close button to the cancel path. Cancel and OK set DialogResult to false or true and
 * close the window. Setting DialogResult is only allowed when the window was opened with
 * ShowDialog, which then returns that value.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ui
{
    /// <summary>
    /// Interaction logic for DialogWindow.xaml
    /// </summary>
    public sealed partial class DialogWindow : Window
    {
        //-------------------------------------------------------
        //
        // Constructor
        //
        //-------------------------------------------------------
        #region Constructor
        public DialogWindow()
        {
            // Reads the icon from Application.Current.MainWindow, so a main window must already
            // exist when this window is constructed.
            this.Icon = Application.Current.MainWindow.Icon;

            // Set before InitializeComponent so bindings in the markup resolve against this window
            // from their first evaluation.
            this.DataContext = this;

            InitializeComponent();

            // Template parts such as the close button only exist after the template is applied, so
            // the lookup waits for Loaded.
            this.Loaded += InitializeControls;

        } // DialogWindow
        #endregion // Constructor

        //-------------------------------------------------------
        //
        // Event Handlers
        //
        //-------------------------------------------------------
        #region Controls
        #region Window
        private void InitializeControls(object sender, RoutedEventArgs e)
        {
            (this.Template.FindName("PART_CloseButton", this) as ImageButton).Click += CancelClicked;

        } // InitializeControls   
        #endregion // Window

        #region Buttons
        /// <summary>
        /// The template close button also ends here, so closing by that button reports false to the
        /// caller of ShowDialog.
        /// </summary>
        private void CancelClicked(object sender, RoutedEventArgs e)
        {
            (this as Window).DialogResult = false;
            (this as Window)?.Close();
        }

        /// <summary>
        /// A true DialogResult is what ShowDialog hands back to the caller as acceptance.
        /// </summary>
        private void OKClicked(object sender, RoutedEventArgs e)
        {
            (this as Window).DialogResult = true;
            (this as Window)?.Close();
        }
        #endregion // Buttons
        #endregion // Controls

    } // DialogWindow
} // Ui
