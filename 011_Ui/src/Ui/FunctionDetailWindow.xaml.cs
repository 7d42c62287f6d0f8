/*
 * Shows the details of one Function in a separate, draggable window bound to itself. The
 * constructor stores the function before InitializeComponent so bindings see it on first load.
 * Loaded then attaches the template close button, and the mouse handlers drag the window and
 * scroll its content.
 */
using LANRERO.Generator.Model.Classes;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ui
{
    /// <summary>
    /// Interaction logic for FunctionDetailWindow.xaml
    /// </summary>
    public sealed partial class FunctionDetailWindow : Window, INotifyPropertyChanged
    {
        //-------------------------------------------------------
        //
        // Constructor
        //
        //-------------------------------------------------------
        #region Constructor
        public FunctionDetailWindow(Function function)
        {
            // Needs Application.Current.MainWindow to be set, or this line throws.
            this.Icon = Application.Current.MainWindow.Icon;

            // The Function property raises no change notification, so it must be assigned here,
            // before DataContext and InitializeComponent, for bindings to pick it up.
            this.Function = function;

            this.DataContext = this;

            InitializeComponent();

            // The close button is part of the template and can only be found once the window has
            // loaded.
            this.Loaded += InitializeControls;
        } // FunctionDetailWindow
        #endregion // Constructor

        //-------------------------------------------------------
        //
        // Public Properties
        //
        //-------------------------------------------------------
        #region Public Properties
        #region  Function
        public Function Function { get; set; }
        #endregion // Function
        #endregion // Public Properties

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
        }
        #endregion // Window

        #region Buttons
        /// <summary>
        /// Only closes and sets no DialogResult, because this window is opened with Show rather
        /// than ShowDialog.
        /// </summary>
        private void CancelClicked(object sender, RoutedEventArgs e)
        {
            (this as Window)?.Close();
        }
        #endregion // Buttons

        #region Borders        
        /// <summary>
        /// Lets the user move the window by pressing on a border.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is currently down, so both the changed button
            // and its current state are checked.
            if (e.ChangedButton == MouseButton.Left)
                if (e.LeftButton == MouseButtonState.Pressed)
                    this.DragMove();
        } // Border_MouseDown   
        #endregion // Borders

        #region ListViews
        private void Border_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Delta is positive when the wheel turns away from the user, so one notch of 120
            // lowers the offset by 120 and scrolls up. Handled is not set, so inner controls still
            // see the event.
            ContentScroller.ScrollToVerticalOffset(ContentScroller.VerticalOffset - e.Delta);
        } // Border_PreviewMouseWheel
        #endregion // ListViews
        #endregion // Controls

        //-------------------------------------------------------
        //
        // INotifyPropertyChanged
        //
        //-------------------------------------------------------
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call makes raising the event harmless when nothing is
            // subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion // INotifyPropertyChanged

    } // FunctionDetailWindow
} // Ui
