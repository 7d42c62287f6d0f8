/*
 * Lets the user build a selection of functions from a configuration's catalogue while keeping
 * three things in step: the configuration's SelectedFunctions list, one FunctionItemControl per
 * selection in selectedFunctionsPanel, and the SelectedCount of the matching catalogue entry. The
 * panel's children and the list view's items are matched by position, and only the child at the
 * chosen index is visible. Each add or remove ends by reselecting the last item and refreshing the
 * main window's next button and output page.
 */
namespace Ui
{
    using LANRERO.Generator.Model.BusinessLogic;
    using LANRERO.Generator.Model.Classes;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public sealed partial class ConfigurationEditor : UserControl, INotifyPropertyChanged
    {
        Configuration configuration;
        public Configuration Configuration
        {
            get
            {
                return configuration;
            }
            // Setting a configuration rebuilds the panel in SelectedFunctions order and selects
            // the last entry; the value must not be null, as the loop reads it.
            set
            {
                configuration = value;
                selectedFunctionsPanel.Children.Clear();
                foreach (Function function in Configuration.SelectedFunctions)
                {
                    selectedFunctionsPanel.Children.Add(new FunctionItemControl(function));
                }
                if (Configuration.SelectedFunctions.Count > 0) SelectLastFunction();
                // The change notice goes out only after the panel has been rebuilt.
                RaisePropertyChanged(StringDecoder.Resolve(-973173251));
            }
        }

        private string filterText;
        public string FilterText
        {
            get { return filterText; }
            set { filterText = value; }
        }

        public ConfigurationEditor()
        {
            // The control is its own data context, so bindings in its markup resolve against its
            // own properties.
            this.DataContext = this;
            this.InitializeComponent();
        }

        public void SetConfiguration(Configuration configuration)
        {
            Configuration = configuration;
        }

        #region "GENERATE ACTIONS"

        public void OnFunctionItemClicked(object sender, RoutedEventArgs e)
        {
            // The clicked item's position in the list view picks the panel child to show, which
            // relies on both collections sharing one order.
            int index = selectedListView.Items.IndexOf(((ListViewItem)sender).Content);

            if (index >= 0)
            {
                hideFunctionsControl();
                ((FunctionItemControl)DevComponents.WPF.Controls.EnumerableExtensions.GetItemAt(LogicalTreeHelper.GetChildren(selectedFunctionsPanel), index)).Visibility = Visibility.Visible;
                ((FunctionItemControl)DevComponents.WPF.Controls.EnumerableExtensions.GetItemAt(LogicalTreeHelper.GetChildren(selectedFunctionsPanel), index)).VerticalAlignment = VerticalAlignment.Stretch;

            }

        }

        public void OnAddFunctionClicked(object sender, RoutedEventArgs e)
        {
            FunctionIdHolder holder = new FunctionIdHolder();
            holder.FunctionId = ((Button)sender).Tag.ToString();
            Function addFunction = ConfigurationBL.GetFunctionByID(Configuration, holder.FunctionId);
            // The new ID is the catalogue ID, the separator and one more than the number of
            // existing selections oy counts; with two selections of F already present, the third
            // becomes F, separator, 3.
            addFunction.ID = addFunction.ID + StringDecoder.Resolve(-973175332) + (Configuration.SelectedFunctions.Where(holder.oy).Count() + 1).ToString();
            Configuration.SelectedFunctions.Add(addFunction);
            selectedFunctionsPanel.Children.Add(new FunctionItemControl(addFunction));

            // The catalogue ID is passed rather than addFunction.ID, because the latter now
            // carries the suffix.
            UpdateConfigurationFunction(Configuration.Functions, holder.FunctionId, 1);

            SelectLastFunction();
            MainWindow2 win = (MainWindow2)Application.Current.MainWindow;
            win.nextButton.IsEnabled = Configuration.SelectedFunctions.Count > 0;
            win.outputPage.RebuildCaseGroups();
        }

        public void OnRemoveFunctionClicked(object sender, RoutedEventArgs e)
        {
            DialogWindow dialog = new DialogWindow();

            // Nothing is removed unless the confirmation dialog returns true.
            if (dialog.ShowDialog().Value)
            {

                Function removeFunction = (Function)((System.Windows.Controls.Button)sender).Tag;
                string id = removeFunction.ID;
                Configuration.SelectedFunctions.Remove(removeFunction);

                int? selectedIndex = null;
                // Looks for the panel child with the same ID; with several matches the last one
                // wins, and with none the panel stays as it is.
                for (int i = 0; i < selectedFunctionsPanel.Children.Count; i++)
                {
                    if (((FunctionItemControl)selectedFunctionsPanel.Children[i]).Function.ID == id) selectedIndex = i;
                }
                if (selectedIndex != null)
                {
                    selectedFunctionsPanel.Children.Remove(selectedFunctionsPanel.Children[(int)selectedIndex]);
                }

                // Cutting the ID at its last separator gives back the catalogue ID, so F,
                // separator, 2 lowers F's SelectedCount by one; the ID must contain the separator.
                UpdateConfigurationFunction(Configuration.Functions, id.Substring(0, removeFunction.ID.LastIndexOf(StringDecoder.Resolve(-973175332))), -1);

                SelectLastFunction();
                MainWindow2 win = (MainWindow2)Application.Current.MainWindow;
                win.nextButton.IsEnabled = Configuration.SelectedFunctions.Count > 0;
                win.outputPage.RebuildCaseGroups();
            }
        }
        #endregion

        #region "FIND ITEM ACTIONS"
        void FindItembyKey(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                FindItembyKeybtn_Click(null, null);
            }
        }

        void FindItembyKeybtn_Click(object sender, RoutedEventArgs e)
        {
            Configuration.FilterAvailableFunctions(FilterText);
        }

        #endregion

        private void hideFunctionsControl()
        {
            foreach (object o in selectedFunctionsPanel.Children)
            {
                ((FunctionItemControl)o).Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Does nothing on an empty list; otherwise scrolls to, selects and focuses the last item
        /// and shows only the panel child at that index.
        /// </summary>
        public void SelectLastFunction()
        {
            if (selectedListView.Items.Count > 0)
            {
                selectedListView.ScrollIntoView(selectedListView.Items[selectedListView.Items.Count - 1]);
                
                selectedListView.SelectedIndex = selectedListView.Items.Count - 1;
                // UpdateLayout lets the list generate the last item's container so that
                // ContainerFromItem can return it for the focus call.
                selectedListView.UpdateLayout();
                ((ListBoxItem)selectedListView.ItemContainerGenerator.ContainerFromItem(selectedListView.Items[selectedListView.Items.Count - 1])).Focus();                
                selectedListView.SelectedItem = selectedListView.Items[selectedListView.Items.Count - 1];

                hideFunctionsControl();
                ((FunctionItemControl)DevComponents.WPF.Controls.EnumerableExtensions.GetItemAt(LogicalTreeHelper.GetChildren(selectedFunctionsPanel), selectedListView.Items.Count - 1)).Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Depth-first search of the catalogue tree: the first function whose ID matches exactly
        /// gets direction, 1 or -1, added to SelectedCount and ends the search with true. False
        /// means no entry matched and no count changed.
        /// </summary>
        private bool UpdateConfigurationFunction(Function[] Functions, string ID, int direction)
        {
            foreach (Function f in Functions)
            {
                if (f.ID.Equals(ID))
                {
                    f.SelectedCount = f.SelectedCount + direction;
                    return true;
                }               
                else if (f.SubFunctions != null && f.SubFunctions.Length > 0 && UpdateConfigurationFunction(f.SubFunctions, ID, direction)) return true;
            }
            return false;
        }

        #region "#INotifyPropertyChanged"
        public event PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName)
        {            
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        private sealed partial class FunctionIdHolder
        {
            public string FunctionId;

            /// <summary>
            /// True for a selected copy of the catalogue function FunctionId: its ID is that ID,
            /// the separator and a number.
            /// </summary>
            public bool oy(Function function)
            {
                int separator = function.ID.LastIndexOf(StringDecoder.Resolve(-973175332));
                // An ID without the separator gives -1 and never matches.
                return separator >= 0 && function.ID.Substring(0, separator) == FunctionId;
            }
        }
    }
}
