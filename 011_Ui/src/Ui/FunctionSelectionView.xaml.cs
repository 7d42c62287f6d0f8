/*
 * A user control that shows a Configuration and a list of selected functions, bound to itself.
 * Load sets both properties and raises change notifications. The function list's ItemsSource is
 * assigned directly, once, when the control loads, so Load must run before loading for the list to
 * show the functions.
 */
using LANRERO.Generator.Model.Classes;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Ui
{
    /// <summary>
    /// Interaction logic for FunctionSelectionView.xaml
    /// </summary>
    public sealed partial class FunctionSelectionView : UserControl, INotifyPropertyChanged
    {
        //-------------------------------------------------------
        //
        // Constructor
        //
        //-------------------------------------------------------
        #region Constructor
        public FunctionSelectionView()
        {
            // Set before InitializeComponent so the markup's bindings resolve against this
            // control.
            this.DataContext = this;

            InitializeComponent();
        }
        #endregion // Constructor

        //-------------------------------------------------------
        //
        // Public Properties
        //
        //-------------------------------------------------------
        #region Public Properties
        #region Configuration
        private Configuration _Configuration;
        public Configuration Configuration
        {
            get
            {
                return _Configuration;
            }
            set
            {
                _Configuration = value;
                // Lets bindings on Configuration refresh when a new instance is assigned.
                OnPropertyChanged(nameof(Configuration));
            }
        }
        #endregion // Configuration

        #region SelectedFunctions
        private List<Function> _SelectedFunctions;
        /// <summary>
        /// A plain List gives no collection notifications, so adding to or removing from it does
        /// not update the displayed list.
        /// </summary>
        public List<Function> SelectedFunctions
        {
            get
            {
                return _SelectedFunctions;
            }
            set
            {
                _SelectedFunctions = value;
                // Notifies bindings, but FunctionList.ItemsSource is not reassigned when this
                // property changes after load.
                OnPropertyChanged(nameof(SelectedFunctions));
            }
        }
        #endregion // SelectedFunctions        

        #region Load
        public void Load(Configuration configuration, List<Function> selectedFunctions)
        {
            this.Configuration = configuration;
            // Both assignments raise PropertyChanged, in the order configuration then functions.
            this.SelectedFunctions = selectedFunctions;
        }
        #endregion // Load
        #endregion // Public Properties

        //-------------------------------------------------------
        //
        // Event Handlers
        //
        //-------------------------------------------------------
        #region Controls
        #region Window
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Assigned once, with no binding, so the list shows whatever SelectedFunctions held at
            // load time. If that is null, the list stays empty.
            FunctionList.ItemsSource = this.SelectedFunctions;
        }
        #endregion // Window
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
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion // INotifyPropertyChanged
    } // FunctionSelectionView
} // Ui
