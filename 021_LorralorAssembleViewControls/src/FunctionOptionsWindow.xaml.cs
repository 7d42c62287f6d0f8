/*
 * Edits the options of a function block schema in one of two modes. When ports or visualization
 * items are passed, a selection list lets each option be ticked as selected or mandatory, and
 * these are stored as uint bit masks where option Id n maps to bit n-1. Otherwise an editable grid
 * shows the schema's options. The constructor fills both collections from the schema and pre-ticks
 * the options from the first item's masks. Button_Click writes the masks back, or rebuilds the
 * schema option list using the new-row and delete flags that the grid handlers set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Ports;
using DevComponents.WPF.Controls;
using DevComponents.WpfRibbon;
using System.ComponentModel;

namespace Lorralor.Assemble.View.Controls
{
    /// <summary>
    ///     Interaction logic for FunctionOptionsWindow.xaml
    /// </summary>
    public partial class FunctionOptionsWindow : AdvWindow, INotifyPropertyChanged
    {
        #region Constructors

        public FunctionOptionsWindow(FunctionBlockRss fb = null, List<PortBase> ports = null, List<VisualizationItem> visualizationItems = null)
        {
            CurrentFB = fb;
            CurrentPorts = ports;
            CurrentVisualizationItems = visualizationItems;
            Icon = Application.Current.MainWindow.Icon;
            InitializeComponent();

            // Passing ports or visualization items switches the window to the selection list; with
            // neither, the editable grid is shown.
            if (CurrentPorts != null || CurrentVisualizationItems != null)
                optionsSelection.Visibility = Visibility.Visible;
            else
                optionsGrid.Visibility = Visibility.Visible;

            Globals.AddResource(Resources, "Resources/SVGImages/Ribbon/Options.xaml");
            Globals.AddResource(Resources, "Resources/SVGImages/Ribbon/AddIconPreview.xaml");
            DataContext = this;

            // With no block passed, ports or visualization items fall back to the current schema's
            // function block, so CurrentFB is only null here if nothing usable was given.
            if (CurrentFB == null && CurrentPorts != null) CurrentFB = Globals.CurrentSchema.FunctionBlock;
            if (CurrentFB == null && CurrentVisualizationItems != null) CurrentFB = Globals.CurrentSchema.FunctionBlock;

            if (CurrentFB == null)
                throw new ArgumentNullException("Functionblock or property is missing as parameter in FunctionOptionsWindow!");

            //Needed to show the options available even if they are not defined by the user in XML
            foreach (var option in CurrentFB.Schema.Options)
            {
                // The schema's own option objects are reset here, because both collections hold
                // those same instances, not copies.
                option.IsSelected = false;
                option.IsMandatory = false;
                Options.Add(option);
                OptionsToSelect.Add(option);
                if (CurrentPorts != null)
                {
                    // Only the first port's masks are read. If both of its masks are zero, the
                    // loop falls through to the visualization item check.
                    if (CurrentPorts.First().OptionFlag > 0 || CurrentPorts.First().OptionFlagMandatory > 0)
                    {
                        // Id 3 tests bit 1 << 2 = 4, so an OptionFlag of 5 (binary 101) selects
                        // Ids 1 and 3.
                        if ((CurrentPorts.First().OptionFlag & (1 << (option.Id - 1))) > 0) option.IsSelected = true;
                        if ((CurrentPorts.First().OptionFlagMandatory & (1 << (option.Id - 1))) > 0) option.IsMandatory = true;
                        // Skips the visualization item check once non-zero port masks have set the
                        // flags.
                        continue;
                    }
                }
                if (CurrentVisualizationItems != null)
                {
                    if (CurrentVisualizationItems.First().OptionFlag > 0 || CurrentVisualizationItems.First().OptionFlagMandatory > 0)
                    {
                        if ((CurrentVisualizationItems.First().OptionFlag & (1 << (option.Id - 1))) > 0) option.IsSelected = true;
                        if ((CurrentVisualizationItems.First().OptionFlagMandatory & (1 << (option.Id - 1))) > 0) option.IsMandatory = true;
                    }
                }
            }

            // A schema without options gets a single placeholder option, which Window_Loaded
            // clears again.
            if (Options.Count == 0)
            {
                useDefaultOption = true;
                Options.Add(new Lorralor.Assemble.ViewModel.Connect.Option());
            }
        }

        #endregion Constructors

        /// <summary>
        /// Set by the constructor and read in Window_Loaded to know that Options holds only the
        /// placeholder.
        /// </summary>
        private bool useDefaultOption = false;
        #region Properties

        public FunctionBlockRss CurrentFB { get; set; }
        public List<PortBase> CurrentPorts { get; set; }
        public List<VisualizationItem> CurrentVisualizationItems { get; set; }
        /// <summary>
        /// Bound to the grid and rebuilt into the schema by Button_Click; shares its instances with
        /// OptionsToSelect.
        /// </summary>
        public ObservableCollection<Option> Options { get; } = new ObservableCollection<Option>();
        public ObservableCollection<Option> OptionsToSelect { get; } = new ObservableCollection<Option>();

        #endregion Properties

        #region Methods

        /// <summary>
        /// Delete default option as it is no longer used.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Options then holds only the placeholder, so clearing it leaves an empty grid.
            if (useDefaultOption)
            {
                //Remove default option Options
                Options.Clear();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentPorts != null)
            {
                // Masks are built from the items shown in the selection list. For example, ticking
                // Ids 1 and 4 gives 1 + 8 = 9.
                uint optionFlag = 0;
                uint optionFlagMandatory = 0;
                foreach (Option curr in optionsSelection.Items)
                {
                    if (curr.IsSelected == true) optionFlag += (uint)(1 << (curr.Id - 1));
                    if (curr.IsMandatory == true) optionFlagMandatory += (uint)(1 << (curr.Id - 1));
                }

                // Every port receives the same masks, replacing the values it had before.
                foreach (var curr in CurrentPorts)
                {
                    curr.OptionFlag = optionFlag;
                    curr.OptionFlagMandatory = optionFlagMandatory;
                }
            }
            else if (CurrentVisualizationItems != null)
            {
                uint optionFlag = 0;
                uint optionFlagMandatory = 0;
                foreach (Option curr in optionsSelection.Items)
                {
                    if (curr.IsSelected == true) optionFlag += (uint)(1 << (curr.Id - 1));
                    if (curr.IsMandatory == true) optionFlagMandatory += (uint)(1 << (curr.Id - 1));
                }

                foreach (var curr in CurrentVisualizationItems)
                {
                    curr.OptionFlag = optionFlag;
                    curr.OptionFlagMandatory = optionFlagMandatory;
                }
            }
            else
            {
                // Options flagged by optionsGrid_DeletingSelectedItems are removed from the
                // function block, and the visualization is refreshed after each removal.
                foreach (var o in CurrentFB.Schema.Options)
                {
                    if (o.ToDelete == true)
                    {
                        CurrentFB.Schema.FunctionBlock.RemoveOption(CurrentFB.Schema.FunctionBlock, o.Id);
                        Globals.DoRefreshVisualization(false);
                    }
                }
                // The schema list is cleared and refilled from the grid's rows in grid order.
                CurrentFB.Schema.Options.Clear();
                foreach (var o in Options)
                {
                    if (o.IsNew)
                    {
                        o.IsNew = false;
                        if (CurrentFB.Schema.Options.Count == 0)
                        {
                            o.Id = 1;
                        }
                        else
                        {
                            // A new row gets the lowest Id from 1 to 32 that is not used by the
                            // options already re-added in this loop. For example, with Ids 1, 2
                            // and 4 present, it gets 3.
                            for (byte i = 1; i < 33; i++)
                            {
                                if (CurrentFB.Schema.Options.FirstOrDefault(x => x.Id == i) == null)
                                {
                                    o.Id = i;
                                    break;
                                }
                            }
                        }
                    }
                    CurrentFB.Schema.Options.Add(o);
                }
            }
            // The dialog result is set before Close, so the caller can tell confirmation from
            // cancellation.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Marks grid-added rows so Button_Click assigns them an Id and the delete handler does not
        /// look them up in the schema.
        /// </summary>
        private void optionsGrid_NewItemAdded(object sender, NewItemAddedEventArgs e)
        {
            ((Option)e.NewItem).IsNew = true;
        }

        private void optionsGrid_DeletingSelectedItems(object sender, RoutedEventArgs e)
        {
            foreach (var o in optionsGrid.SelectedItems)
            {
                // Pre-existing rows are matched by Id in the schema list and flagged; the actual
                // removal waits for Button_Click.
                if (((Option)o).IsNew == false) { CurrentFB.Schema.Options.First(x => x.Id == ((Option)o).Id).ToDelete = true; }
            }
        }

        private void optionsGrid_InitializingNewItem(object sender, InitializingNewItemEventArgs e)
        {
            // Once 32 options exist, further rows are blocked, which matches the 32 bits of the
            // uint masks.
            if (Options.Count > 31)
            {
                e.Handled = true;
            }
        }

        #endregion Methods
    }

    /// <summary>
    /// Helper class to allow function groups to bind Name and DisplayName properties to FB items
    /// </summary>
    public class FunctionTreeItem
    {
        public FunctionTreeItem()
        {
        }

        public string Name { get; set; }
        public string DisplayName { get; set; }
    }
}
