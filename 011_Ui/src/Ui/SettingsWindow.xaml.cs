/*
 * Edits an AppConfig in place. The constructor builds one collection with a SystemCostType for
 * each SystemCostTypes value and hands that same collection to every SystemToCostType. HasChanged
 * turns true when a cost-type checkbox is toggled or a new functionblock directory is picked. A
 * directory choice is written straight into the passed AppConfig, so cancelling afterwards does
 * not undo it.
 */
using LANRERO.Generator.Model.Classes;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ui
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public sealed partial class SettingsWindow : Window, INotifyPropertyChanged
    {
        //-------------------------------------------------------
        //
        // Constructor
        //
        //-------------------------------------------------------
        #region Constructor
        public SettingsWindow(AppConfig appConfiguration)
        {
            // Needs an existing main window to copy its icon from.
            this.Icon = Application.Current.MainWindow.Icon;

            this.AppConfig = appConfiguration;

            // A fresh collection per window, which every SystemToCostType entry below shares.
            var costTypes = new ObservableCollection<SystemCostType>();
            foreach (SystemCostTypes costType in Enum.GetValues(typeof(SystemCostTypes)).Cast<SystemCostTypes>())
            {
                // Each enum member is passed to SystemCostType as its integer value.
                costTypes.Add(new SystemCostType((int)costType));
            }
            // Every entry gets the same collection instance, not a copy per entry.
            foreach (SystemToCostType systemToCostType in this.AppConfig.SystemToCostTypes)
            {
                //Update the SystemCostType values
                systemToCostType.SystemCostTypes = costTypes;
            }

            // DataContext is set before InitializeComponent so the markup binds to this window and
            // its AppConfig.
            this.DataContext = this;

            InitializeComponent();

            // The checkboxes only exist in the visual tree after loading, so they are hooked up in
            // the Loaded handler.
            this.Loaded += InitializeControls;
        } // SettingsWindow
        #endregion // Constructor

        //-------------------------------------------------------
        //
        // Public Properties
        //
        //-------------------------------------------------------
        #region Public Properties
        #region AppConfig
        private AppConfig _AppConfig;
        /// <summary>
        /// The setter raises no PropertyChanged, so replacing AppConfig after load does not refresh
        /// bindings.
        /// </summary>
        public AppConfig AppConfig
        {
            get
            {
                return _AppConfig;
            }
            set
            {
                _AppConfig = value;
            }
        } // AppConfig
        #endregion // AppConfig

        #region HasChanged
        private bool _HasChanged;
        public bool HasChanged
        {
            get
            {
                return _HasChanged;
            }
            set
            {
                _HasChanged = value;
                // Notifies bindings that depend on whether anything was edited.
                OnPropertyChanged(nameof(HasChanged));                
            }
        } // HasChanged
        #endregion // HasChanged        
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

            //I don't like this but we have to find all the CheckBox in all the SystemToCostTypes to mark as changed
            foreach (var checkBox in VisualTreeHelpers.Descendants<CheckBox>(CostTypeBorder))
            {
                // Only checkboxes under CostTypeBorder when the window loads are hooked, and both
                // directions of a toggle count as a change.
                checkBox.Checked += ChangedHandler;
                checkBox.Unchecked += ChangedHandler;
            }
        } // InitializeControls   

        private void ChangedHandler(object sender, RoutedEventArgs e)
        {
            // Stays true once set. Toggling a checkbox back does not clear it.
            this.HasChanged = true;
        }

        private void CancelClicked(object sender, RoutedEventArgs e)
        {
            (this as Window).DialogResult = false;
            (this as Window)?.Close();
        }
        #endregion // Window

        #region Border
        private void Border_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                {
                    // The checks above ensure the left button is down, which DragMove requires.
                    DragMove();
                }
            }
        } // Border_MouseDown
        #endregion // Border

        #region AppButtons
        /// <summary>
        /// Meaningful only when the window was opened with ShowDialog, which then returns true.
        /// </summary>
        private void OKClicked(object sender, RoutedEventArgs e)
        {
            (this as Window).DialogResult = true;
            (this as Window)?.Close();
        }

        private void PART_FunctionblockDirButton_Click(object sender, RoutedEventArgs e)
        {
            // Uses the Windows Forms folder dialog, which opens at the current FunctionblockDir.
            var dialog = new System.Windows.Forms.FolderBrowserDialog()
            {
                ShowNewFolderButton = false,
                Description = "Select the directory for the Functionblocks",
                SelectedPath = this.AppConfig.FunctionblockDir
            };

            // Show folder browser dialog
            var result = dialog.ShowDialog();

            // Any result other than OK leaves both the path and HasChanged untouched.
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                this.AppConfig.FunctionblockDir = dialog.SelectedPath;

                // Set even if the same folder is chosen again.
                this.HasChanged = true;
            }
        } // PART_FunctionblockDirButton_Click
        #endregion // AppButtons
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
            // Safe when nothing is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion // INotifyPropertyChanged

    } // SettingsWindow
} // Ui
