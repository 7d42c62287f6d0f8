/*
 * Lists rows that GroupingDataProvider builds from a schema's function block, a port connector and
 * an original function-block Guid, and copies that connector's value onto the matching connector
 * of every selected row. Assigning Schema is the trigger: it hides innerGrid and rebuilds the rows
 * at once, reading Connector and OriginalFBGuid at that moment, so those two must be set before
 * Schema. The constructor decides once, from the OS version, whether the grid binds the provider's
 * items directly or through a virtualizing wrapper, and InitializeData follows that choice.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Ports;
using Lorralor.Assemble.Model.Connect;
using DevComponents.WPF.Controls;

namespace Lorralor.Assemble.View.Controls.Lists
{
    /// <summary>
    /// Interaction logic for ListChangeSameConnector.xaml
    /// </summary>
    public partial class ListChangeSameConnector : UserControl
    {
        /// <summary>
        /// Set only in the constructor and read by InitializeData to pick the binding path.
        /// </summary>
        bool _doNotVirtualizate = false;

        /// <summary>
        /// Also serves as the control's DataContext, so XAML bindings and the grid rows come from
        /// the same provider.
        /// </summary>
        private GroupingDataProvider _dataProvider = new GroupingDataProvider();

        public ListChangeSameConnector()
        {
            InitializeComponent();
            Globals.AddResource(this.Resources, "Assemble");
            Globals.AddResource(this.Resources, "CommonResources_Data");

            this.DataContext = _dataProvider;

            // Only the VA and VE layouts switch the grid to the Windows7 style; every other layout
            // keeps the grid's own style.
            switch (Globals.Layout)
            {
                case CorporateDesign.VA:
                case CorporateDesign.VE:
                    expandAdvGrid.VisualStyle = VisualStyle.Windows7;
                    break;
                default:
                    break;
            }

            // Remove Column from Columnheader-Grid
            this.expandAdvGrid.ColumnDefinitions.ContextMenuOptions = ColumnHeaderContextMenuOptions.AlignLeft | ColumnHeaderContextMenuOptions.AllowToGroup | ColumnHeaderContextMenuOptions.AllowToSort;

            // Versions below 6.1 turn virtualization off: 6.0 gives Major 6 and Minor 0, so it is
            // off; 6.1 and 10.0 take the else branch.
            if ((Environment.OSVersion.Version.Major < 6) || (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor < 1))
            {
                this.expandAdvGrid.VirtualizingMode = VirtualizingMode.Off;
                _doNotVirtualizate = true;
            }
            else
            {
                this.expandAdvGrid.VirtualizingMode = VirtualizingMode.WpfImplementation;
                _doNotVirtualizate = false;
            }

        }

        SchemaRss schema;
        public SchemaRss Schema
        {
            // Setting this immediately rebuilds the list, so a null schema would fail in
            // InitializeData when it reads FunctionBlock.
            set
            {
                schema = value;
                innerGrid.Visibility = Visibility.Hidden;
                InitializeData();
            }
            get { return schema; }
        }

        PortConnector _connector;

        public PortConnector Connector
        {
            get { return _connector; }
            set { _connector = value; }
        }


        Guid _orginalFBGuid;

        public Guid OriginalFBGuid
        {
            get { return _orginalFBGuid; }
            set { _orginalFBGuid = value; }
        }
        
        /// <summary>
        /// Fills the provider first, then resets ItemsSource to null before assigning, so the grid
        /// lets go of the previous source before taking the new one.
        /// </summary>
        private void InitializeData()
        {
            _dataProvider.CreateDataMultiChange(schema.FunctionBlock, Connector, OriginalFBGuid);

            if (_doNotVirtualizate)
            {
                this.expandAdvGrid.ItemsSource = null;
                this.expandAdvGrid.ItemsSource = _dataProvider.Items;
            }
            else
            {
                VirtualizingListDataProvider dataProvider = new VirtualizingListDataProvider(new ListRowItemsProvider(_dataProvider));
                this.expandAdvGrid.ItemsSource = null;
                this.expandAdvGrid.ItemsSource = dataProvider.ItemsSource;
            }
            
        }

        /// <summary>
        /// For each selected row, looks up the port by FBAddress and FBID, copies Connector.Value
        /// to that port's connector with the same ConID, and clears Changed. Example: five selected
        /// rows where four ports are found gives 4 changed and 1 not available in the message.
        /// </summary>
        private void buttonDropDown_Click(object sender, RoutedEventArgs e)
        {
            
            try
            {
                int _counter = 0;
                int _counter1 = 0;

                // OfType skips selected items that are not ListDisplayItem, and they are counted
                // in neither total.
                foreach (ListDisplayItem displayItem in expandAdvGrid.SelectedItems.OfType<ListDisplayItem>())
                {
                    PortBase _port = schema.FunctionBlock.FindPortRecursive(displayItem.FBAddress, displayItem.FBID);
                    if (_port != null)
                    {
                        PortConnector _conector = _port.FindConnector(Connector.ConID);
                        _conector.Value = Connector.Value;
                        displayItem.Value = _conector.Value.ToString();
                        _counter++;
                        displayItem.Changed = false;
                    }
                    else 
                        _counter1++;
                }
                // The summary puts the two counts on separate lines below the standard text, with
                // a blank line in between.
                MessageBox.Show(Globals.GetResourceValue("StandardMsg") + "\r" + "\n" + "\r" + "\n" + _counter.ToString() + ". " + Globals.GetResourceValue("Changedir") + "\r" + "\n" + _counter1.ToString() + " "  + Globals.GetResourceValue("Notavailable"), Globals.GetResourceValue("ChangeGotSame"), MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception) { MessageBox.Show(Globals.GetResourceValue("Error"), Globals.GetResourceValue("ChangeGotSame"), MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        private void expandAdvGrid_SelectionChanged(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
