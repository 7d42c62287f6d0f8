/*
 * Lets the user create many connections between designer items on a schema canvas in one step. The
 * caller fills SourcePorts, and DestinationPorts is filled either directly or by handlers of
 * SelectDestinationPorts. The Connect button then lists the right-side outputs of the first source
 * item and the left-side inputs and top connectors of the first destination item. A side with one
 * item is shown as a checkable list, and a side with several items as a single-choice combo box.
 * The Finish button turns those choices into a one-to-many, many-to-one or position-by-position
 * strategy and links each pair through CreateChildToChildConnection on a parent canvas. Mismatched
 * counts show a validation message, any exception is logged, and the check box handlers spread a
 * check or uncheck to every selected row of the same list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.View.LogicDesigner.Designer;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Core.Designer;
using Lorralor.Core.Logging;
using Lorralor.Assemble.ViewModel.Ports;
using DevComponents.WpfRibbon;

namespace Lorralor.Assemble.View.Controls.ExtraTools
{
    /// <summary>
    /// Interaction logic for MultiConnectWindow.xaml
    /// </summary>
    public partial class MultiConnectWindow : AdvWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Schema whose function block is searched with FindPortRecursive to build the "(Global)"
        /// captions of RSV-type connectors.
        /// </summary>
        SchemaRss _schema = null;

        List<RssDesignerItem> _sourcePorts;

        /// <summary>
        /// Designer items the connections start from. Connect reads element 0, so this needs at
        /// least one item before that click. With more than one item the source side becomes a
        /// combo box, and the chosen connector is used as a template on every item.
        /// </summary>
        public List<RssDesignerItem> SourcePorts
        {
            get { return _sourcePorts; }
            set { _sourcePorts = value; }
        }
        List<RssDesignerItem> _destinationPorts;

        /// <summary>
        /// Designer items the connections end at. Connect does nothing while this is null or empty.
        /// </summary>
        public List<RssDesignerItem> DestinationPorts
        {
            get { return _destinationPorts; }
            set { _destinationPorts = value; }
        }

        List<ConnectorSelection> _sourceConnectors;

        /// <summary>
        /// Rows for the first source item's outputs. A new list is built on every Connect click,
        /// and Finish reads its checked rows or the combo selection.
        /// </summary>
        public List<ConnectorSelection> SourceConnectors
        {
            get { return _sourceConnectors; }
            set { _sourceConnectors = value; }
        }

        List<ConnectorSelection> _destinationConnectors;

        /// <summary>
        /// Rows for the first destination item's connectors. Like the source list, a new list is
        /// built on every Connect click and Finish reads it.
        /// </summary>
        public List<ConnectorSelection> DestinationConnectors
        {
            get { return _destinationConnectors; }
            set { _destinationConnectors = value; }
        }


        /// <summary>
        /// Raised at the start of every Connect click, with this window as its argument.
        /// </summary>
        public event RssEventHandler SelectDestinationPorts;
        /// <summary>
        /// Invokes the handlers only when at least one is attached, so a window with no subscribers
        /// simply skips this step.
        /// </summary>
        private void RaiseRssEvent()
        {
            if (SelectDestinationPorts != null)
                SelectDestinationPorts(this);
        }

        /// <summary>
        /// Builds the window for the given schema. The connection lists stay null until Connect is
        /// clicked.
        /// </summary>
        public MultiConnectWindow(SchemaRss schema)
        {
            // Copies the main window's icon, so Application.Current.MainWindow must already exist
            // when this window is created.
            this.Icon = Application.Current.MainWindow.Icon;
            this.Topmost = true;
            _schema = schema;
            InitializeComponent();

            Globals.AddResource(this.Resources, "Lorralor.Assemble.View.Controls.ExtraTools/MultiConnectWindowResource.xaml");
            Globals.AddResource(this.Resources, "Lorralor.Assemble.View.LogicDesigner.Designer/MultiConnectWindowResource.xaml");

            this.Loaded += new RoutedEventHandler(SelectDestinationPortWizard_Loaded);
            // Only the two listed layouts switch the window and both grids to the VisionPlcV2
            // style. Every other layout keeps the default style.
            switch (Globals.Layout)
            {
                case CorporateDesign.VisuStyle3:
                case CorporateDesign.ControlStar:
                    this.VisualStyle = eRibbonVisualStyle.VisionPlcV2;
                    sourceGrid.VisualStyle = DevComponents.WPF.Controls.VisualStyle.VisionPlcV2;
                    destinationGrid.VisualStyle = DevComponents.WPF.Controls.VisualStyle.VisionPlcV2;
                    break;
            }
        }


        /// <summary>
        /// Sets the DataContext only once the window has loaded, so XAML bindings resolve against
        /// this window's own properties.
        /// </summary>
        void SelectDestinationPortWizard_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Fills the selection controls from the current SourcePorts and DestinationPorts and shows
        /// the selection area, choosing list or combo mode separately for each side.
        /// </summary>
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            // Handlers run before the null/empty check below, so destination items they supply are
            // picked up on this same click.
            RaiseRssEvent();

            if (DestinationPorts != null && DestinationPorts.Count > 0)
            {
                this.SourceConnectors = new List<ConnectorSelection>();
                this.DestinationConnectors = new List<ConnectorSelection>();

                destinationGrid.ItemsSource = DestinationPorts;

                selectionGroupBox.Visibility = System.Windows.Visibility.Visible;
                // Reveals the selection group and enlarges the window to 640 so that the group
                // fits.
                this.Height = 640;

                // Only SourcePorts[0] is read. When there are several source items, these rows
                // serve as a template, and Finish finds the matching connector on every other
                // item.
                foreach (RssConnector item in SourcePorts[0].RssConnectors)
                {
                    if (item.PortConnector.IsOutput && item.Orientation == ConnectorOrientation.Right)
                    {
                        string conCaption = item.ParentDesignerItem.Port.GetConnectorLabel(item.PortConnector.ConID);

                        // For RSV-type ports, the caption is rebuilt from the port found in the
                        // schema: display name, a colon, the connector label, then "(Global)".
                        if (item.ParentDesignerItem.Port.PortMfc.PortType == Model.Ports.PortTypes.RSV)
                        {
                            PortBase portBase = _schema.FunctionBlock.FindPortRecursive(item.PortConnector.Port.FBAddress, item.PortConnector.Port.FunctionBlock.Guid);
                            conCaption = portBase.DisplayCustomPortNameFB + ":" + portBase.GetConnectorLabel(item.PortConnector.ConID) + "(Global)";
                        }

                        this.SourceConnectors.Add(new ConnectorSelection()
                        {
                            Connector = item,
                            IsChecked = true,
                            DisplayName = conCaption,
                        });
                    }
                }

                // Sorting by Orientation groups the rows by side. Because && binds tighter than
                // ||, a Top connector is kept whether or not it is an input, while a Left
                // connector must be an input.
                foreach (RssConnector item in DestinationPorts[0].RssConnectors.OrderBy(r=>r.Orientation))
                {
                    if (item.PortConnector.IsInput && item.Orientation == ConnectorOrientation.Left || item.Orientation == ConnectorOrientation.Top)
                    {
                        string conCaption = item.ParentDesignerItem.Port.GetConnectorLabel(item.PortConnector.ConID);

                        if (item.ParentDesignerItem.Port.PortMfc.PortType == Model.Ports.PortTypes.RSV)
                        {
                            PortBase portBase = _schema.FunctionBlock.FindPortRecursive(item.PortConnector.Port.FBAddress, item.PortConnector.Port.FunctionBlock.Guid);
                            conCaption = portBase.DisplayCustomPortNameFB + ":" + portBase.GetConnectorLabel(item.PortConnector.ConID) + "(Global)";
                        }

                        this.DestinationConnectors.Add(new ConnectorSelection()
                        {
                            Connector = item,
                            IsChecked = true,
                            DisplayName = conCaption
                        });
                    }
                }
                // Several source items: one connector is chosen in a combo box, and the first row
                // is preselected. Finish casts SelectedItem, which stays null if the list is
                // empty.
                if (SourcePorts.Count > 1)
                {
                    sourceComboBox.ItemsSource = SourceConnectors;
                    if (SourceConnectors.Count > 0)
                        sourceComboBox.SelectedItem = SourceConnectors[0];
                    sourceComboBox.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    // Single source item: the rows go into a checkable list box, so any number of
                    // connectors can be chosen.
                    sourceAllowCheck = true;
                    sourceListBox.ItemsSource = SourceConnectors;
                    sourceListBox.Visibility = System.Windows.Visibility.Visible;

                }

                // The destination side follows the same rule: a combo box for several items, a
                // check list for one.
                if (DestinationPorts.Count > 1)
                {
                    destinationComboBox.ItemsSource = DestinationConnectors;
                    if (DestinationConnectors.Count > 0)
                        destinationComboBox.SelectedItem = DestinationConnectors[0];
                    destinationComboBox.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    destAllowCheck = true;
                    destinationListBox.ItemsSource = DestinationConnectors;
                    destinationListBox.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }



        /// <summary>
        /// Turns the selections into connections and closes the window. If the counts on the two
        /// sides cannot be paired, it warns and stays open.
        /// </summary>
        private void btnFinish_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // Every row starts checked in Connect, so rows shown in combo mode still pass this
                // filter unchanged.
                List<ConnectorSelection> sourceConnectors = SourceConnectors.Where(r => r.IsChecked == true).ToList();
                List<ConnectorSelection> destinationConnectors = DestinationConnectors.Where(r => r.IsChecked == true).ToList();

                // The count is the number of checked rows for a single item, otherwise the number
                // of items. For example, one source item with 3 checked rows gives 3, and 4 source
                // items give 4 whatever is checked.
                int sourceCollectionCount;
                if (SourcePorts.Count == 1)
                    sourceCollectionCount = sourceConnectors.Count;
                else
                    sourceCollectionCount = SourcePorts.Count;

                // Same rule for the destination side: checked rows for a single item, otherwise
                // the number of destination items.
                int destCollectionCount;
                if (DestinationPorts.Count == 1)
                    destCollectionCount = destinationConnectors.Count;
                else
                    destCollectionCount = DestinationPorts.Count;

                #region Manual Connection

                // One checked row on a single source item and one on a single destination item are
                // linked directly.
                if (sourceCollectionCount == 1 && destCollectionCount == 1)
                {
                    RssConnector sourceConnector = sourceConnectors[0].Connector;
                    RssConnector destConnector = destinationConnectors[0].Connector;

                    sourceConnector.ParentDesignerItem.ParentCanvas.CreateChildToChildConnection(destConnector, sourceConnector);

                    this.Close();
                }


                // A count of 1 here means exactly one source item with exactly one checked row,
                // because several items would give a count of 2 or more.
                if (sourceCollectionCount == 1)
                {
                    // One source connector fans out to every destination item, on that item's
                    // connector matching the destination combo choice.
                    if (DestinationPorts.Count > 1)
                    {
                        RssConnector sourceConnector = sourceConnectors[0].Connector;
                        RssConnector cboSourceConnector = ((ConnectorSelection)destinationComboBox.SelectedItem).Connector;


                        // RSV-type items must match the template's FBAddress, ConID and
                        // Orientation, while other items need only ConID and Orientation.
                        foreach (RssDesignerItem item in this.DestinationPorts)
                        {
                            RssConnector destConnector = null;

                            //Case Serial Primary Port
                            if (item.Port.PortMfc.PortType == Model.Ports.PortTypes.RSV)
                                destConnector = item.RssConnectors.FirstOrDefault(r => r.PortConnector.Port.FBAddress == cboSourceConnector.PortConnector.Port.FBAddress && r.PortConnector.ConID == cboSourceConnector.PortConnector.ConID && r.Orientation == cboSourceConnector.Orientation);
                            else //Case Serial Port
                                destConnector = item.RssConnectors.FirstOrDefault(r => r.PortConnector.ConID == cboSourceConnector.PortConnector.ConID && r.Orientation == cboSourceConnector.Orientation);

                            // An item with no matching connector is skipped without any message.
                            if (destConnector != null)
                                sourceConnector.ParentDesignerItem.ParentCanvas.CreateChildToChildConnection(destConnector, sourceConnector);
                        }
                    }
                    else
                    {
                        RssConnector sourceConnector = sourceConnectors[0].Connector;

                        // Fill Many dest ports with single source
                        for (int i = 0; i < destinationConnectors.Count; i++)
                        {
                            // The row is looked up again on DestinationPorts[0] by ConnectorLabel,
                            // and the first connector with that label wins.
                            RssConnector destConnector = DestinationPorts[0].RssConnectors.FirstOrDefault(r => r.ConnectorLabel == destinationConnectors[i].Connector.ConnectorLabel);

                            if (destConnector != null && sourceConnector != null)
                                sourceConnector.ParentDesignerItem.ParentCanvas.CreateChildToChildConnection(destConnector, sourceConnector);
                        }
                    }
                    // Closes the window after any path of this branch.
                    this.Close();
                }
                else if (destCollectionCount == 1)
                {
                    // Many-to-one: the source combo choice is matched on every source item, and
                    // each match is linked into the one checked destination connector.
                    if (SourcePorts.Count > 1)
                    {
                        RssConnector destConnector = destinationConnectors[0].Connector;
                        RssConnector cboSourceConnector = ((ConnectorSelection)sourceComboBox.SelectedItem).Connector;

                        foreach (RssDesignerItem item in this.SourcePorts)
                        {
                            RssConnector sourceConnector = null;
                            // Matching follows the same RSV rule as the fan-out case: FBAddress,
                            // ConID and Orientation for RSV items, only ConID and Orientation
                            // otherwise.
                            if (item.Port.PortMfc.PortType == Model.Ports.PortTypes.RSV)
                                sourceConnector = item.RssConnectors.FirstOrDefault(r => r.PortConnector.Port.FBAddress == cboSourceConnector.PortConnector.Port.FBAddress && r.PortConnector.ConID == cboSourceConnector.PortConnector.ConID && r.Orientation == cboSourceConnector.Orientation);
                            else //Case Serial Port
                                sourceConnector = item.RssConnectors.FirstOrDefault(r => r.PortConnector.ConID == cboSourceConnector.PortConnector.ConID && r.Orientation == cboSourceConnector.Orientation);

                            if (sourceConnector != null)
                                sourceConnector.ParentDesignerItem.ParentCanvas.CreateChildToChildConnection(destConnector, sourceConnector);
                        }
                    }
                    else
                    {
                        // Single source item: each checked source row is looked up by
                        // ConnectorLabel on SourcePorts[0] and linked into the one destination
                        // connector.
                        RssConnector destConnector = destinationConnectors[0].Connector;

                        for (int i = 0; i < sourceConnectors.Count; i++)
                        {
                            RssConnector sourceConnector = SourcePorts[0].RssConnectors.FirstOrDefault(r => r.ConnectorLabel == sourceConnectors[i].Connector.ConnectorLabel);

                            if (destConnector != null && sourceConnector != null)
                                sourceConnector.ParentDesignerItem.ParentCanvas.CreateChildToChildConnection(destConnector, sourceConnector);
                        }
                    }
                    this.Close();
                }
                else if (sourceCollectionCount == destCollectionCount)
                {
                    // Both sides are single items: the i-th checked source row pairs with the i-th
                    // checked destination row. For example, checked outputs A, B and inputs X, Y
                    // give A with X and B with Y.
                    if (SourcePorts.Count == 1 && DestinationPorts.Count == 1)
                    {
                        for (int i = 0; i < sourceConnectors.Count; i++)
                        {
                            RssConnector sourceConnector = sourceConnectors[i].Connector;
                            RssConnector destConnector = destinationConnectors[i].Connector;

                            // sourceChild is searched in DestinationPorts[0] with the source row's
                            // FBAddress, ConID and Orientation, and destChild in SourcePorts[0]
                            // with the destination row's keys. A pair is linked only if both
                            // searches succeed.
                            RssConnector sourceChild = DestinationPorts[0].RssConnectors.FirstOrDefault(r => r.PortConnector.Port.FBAddress == sourceConnector.PortConnector.Port.FBAddress && r.PortConnector.ConID == sourceConnector.PortConnector.ConID && r.Orientation == sourceConnector.Orientation);
                            RssConnector destChild = SourcePorts[0].RssConnectors.FirstOrDefault(r => r.PortConnector.Port.FBAddress == destConnector.PortConnector.Port.FBAddress && r.PortConnector.ConID == destConnector.PortConnector.ConID && r.Orientation == destConnector.Orientation);

                            if (sourceChild != null && destChild != null)
                                destChild.ParentDesignerItem.ParentCanvas.CreateChildToChildConnection(sourceChild, destChild);
                        }
                    }
                    else if (SourcePorts.Count == 1)
                    {
                        // One source item and several destination items: checked source row i goes
                        // to DestinationPorts[i], on the connector that matches the destination
                        // combo choice.
                        RssConnector cboSourceConnector = ((ConnectorSelection)destinationComboBox.SelectedItem).Connector;
                        for (int i = 0; i < sourceConnectors.Count; i++)
                        {
                            RssConnector sourceConnector = sourceConnectors[i].Connector;

                            // Index i stays in range because the number of checked source rows
                            // equals the number of destination items in this branch. For example,
                            // 3 checked rows and 3 items.
                            RssDesignerItem destPart = DestinationPorts[i];
                            RssDesignerItem sourcePart = SourcePorts[0];

                            RssConnector destConnector = null;
                            if (destPart.Port.PortMfc.PortType == Model.Ports.PortTypes.RSV)
                                destConnector = destPart.RssConnectors.FirstOrDefault(r => r.PortConnector.Port.FBAddress == cboSourceConnector.PortConnector.Port.FBAddress && r.PortConnector.ConID == cboSourceConnector.PortConnector.ConID && r.Orientation == cboSourceConnector.Orientation);
                            else //Case Serial Port
                                destConnector = destPart.RssConnectors.FirstOrDefault(r => r.PortConnector.ConID == cboSourceConnector.PortConnector.ConID && r.Orientation == cboSourceConnector.Orientation);

                            // The source row is looked up again on the source item by FBAddress,
                            // ConID and Orientation before linking.
                            RssConnector sourceChild = sourcePart.RssConnectors.FirstOrDefault(r => r.PortConnector.Port.FBAddress == sourceConnector.PortConnector.Port.FBAddress && r.PortConnector.ConID == sourceConnector.PortConnector.ConID && r.Orientation == sourceConnector.Orientation);

                            if (destConnector != null && sourceChild != null)
                                sourceChild.ParentDesignerItem.ParentCanvas.CreateChildToChildConnection(destConnector, sourceChild);
                        }
                    }
                    else if (DestinationPorts.Count == 1)
                    {
                        // Several source items and one destination item: checked destination row i
                        // is paired with SourcePorts[i], on the connector matching the source
                        // combo choice.
                        RssConnector cboSourceConnector = ((ConnectorSelection)sourceComboBox.SelectedItem).Connector;

                        for (int i = 0; i < destinationConnectors.Count; i++)
                        {
                            RssConnector destConnector = destinationConnectors[i].Connector;

                            RssDesignerItem destPart = DestinationPorts[0];
                            RssDesignerItem sourcePart = SourcePorts[i];

                            // The destination row is looked up again on the destination item by
                            // FBAddress, ConID and Orientation.
                            RssConnector sourceChild = destPart.RssConnectors.FirstOrDefault(r => r.PortConnector.Port.FBAddress == destConnector.PortConnector.Port.FBAddress && r.PortConnector.ConID == destConnector.PortConnector.ConID && r.Orientation == destConnector.Orientation);

                            RssConnector destChild = null;
                            if (sourcePart.Port.PortMfc.PortType == Model.Ports.PortTypes.RSV)
                                destChild = sourcePart.RssConnectors.FirstOrDefault(r => r.PortConnector.Port.FBAddress == cboSourceConnector.PortConnector.Port.FBAddress && r.PortConnector.ConID == cboSourceConnector.PortConnector.ConID && r.Orientation == cboSourceConnector.Orientation);
                            else //Case Serial Port
                                destChild = sourcePart.RssConnectors.FirstOrDefault(r => r.PortConnector.ConID == cboSourceConnector.PortConnector.ConID && r.Orientation == cboSourceConnector.Orientation);

                            if (sourceChild != null && destChild != null)
                                destChild.ParentDesignerItem.ParentCanvas.CreateChildToChildConnection(sourceChild, destChild);
                        }
                    }
                    else
                    {
                        // Several items on both sides with equal counts: item i is linked to item
                        // i, using both combo choices as templates. No check boxes are involved.
                        RssConnector srcConnector = ((ConnectorSelection)sourceComboBox.SelectedItem).Connector;
                        RssConnector destConnector = ((ConnectorSelection)destinationComboBox.SelectedItem).Connector;

                        for (int i = 0; i < SourcePorts.Count; i++)
                        {
                          
                            RssDesignerItem destPart = DestinationPorts[i];
                            RssDesignerItem sourcePart = SourcePorts[i];

                            RssConnector sourceConnector = null;
                            // The destination template is matched on destPart with the RSV rule:
                            // FBAddress as well when the item is RSV-type, otherwise only ConID
                            // and Orientation.
                            if (destPart.Port.PortMfc.PortType == Model.Ports.PortTypes.RSV)
                                sourceConnector = destPart.RssConnectors.FirstOrDefault(r => r.PortConnector.Port.FBAddress == destConnector.PortConnector.Port.FBAddress && r.PortConnector.ConID == destConnector.PortConnector.ConID && r.Orientation == destConnector.Orientation);
                            else //Case Serial Port
                                sourceConnector = destPart.RssConnectors.FirstOrDefault(r => r.PortConnector.ConID == destConnector.PortConnector.ConID && r.Orientation == destConnector.Orientation);

                            RssConnector destChild = null;
                            // The source template is matched on sourcePart with the same RSV rule.
                            if (sourcePart.Port.PortMfc.PortType == Model.Ports.PortTypes.RSV)
                                destChild = sourcePart.RssConnectors.FirstOrDefault(r => r.PortConnector.Port.FBAddress == srcConnector.PortConnector.Port.FBAddress && r.PortConnector.ConID == srcConnector.PortConnector.ConID && r.Orientation == srcConnector.Orientation);
                            else //Case Serial Port
                                destChild = sourcePart.RssConnectors.FirstOrDefault(r => r.PortConnector.ConID == srcConnector.PortConnector.ConID && r.Orientation == srcConnector.Orientation);

                            if (sourceConnector != null && destChild != null)
                                destChild.ParentDesignerItem.ParentCanvas.CreateChildToChildConnection(sourceConnector, destChild);                      
                        }
                    }
                    this.Close();
                }
                else
                {
                    MessageBox.Show(Globals.GetResourceValue("MultiConnectWindow.Validation.Validation"),
                             Globals.GetResourceValue("MultiConnectWindow.Error.Error"),
                             MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

                #endregion Manual Connection
            }
            catch (Exception ex)
            {
                // Logs any exception. The window stays open, and connections made before the
                // failure remain.
                Log.Error("Error in manually binding destination ", ex);
            }
        }

        #region Multi Check
        bool sourceAllowCheck = false;
        bool destAllowCheck = false;

        /// <summary>
        /// Tag carries the row's ConnectorSelection. If the toggled row is among the list box's
        /// selected rows, every selected row is checked, so a multi-selection is checked in one
        /// click. Otherwise only the clicked row changes, and exceptions are ignored.
        /// </summary>
        private void sourceChk_Checked(object sender, RoutedEventArgs ee)
        {

            try
            {
                // Tag is ConnectorSelection
                ConnectorSelection tag = (ConnectorSelection)((CheckBox)sender).Tag;

                if (sourceListBox.SelectedItems.OfType<ConnectorSelection>().Contains(tag))
                {
                    // If the box is checked, check all other selected items
                    sourceListBox.SelectedItems.OfType<ConnectorSelection>().ForEach(r => r.IsChecked = true);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Mirror of sourceChk_Checked: unchecking a selected row unchecks every selected row of
        /// the source list.
        /// </summary>
        private void sourceChk_Unchecked(object sender, RoutedEventArgs e)
        {

            try
            {
                ConnectorSelection tag = (ConnectorSelection)((CheckBox)sender).Tag;

                if (sourceListBox.SelectedItems.OfType<ConnectorSelection>().Contains(tag))
                {
                    sourceListBox.SelectedItems.OfType<ConnectorSelection>().ForEach(r => r.IsChecked = false);
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Applies the same spread-to-selection rule to the destination list, setting IsChecked to
        /// true.
        /// </summary>
        private void destChk_Checked(object sender, RoutedEventArgs e)
        {

            try
            {
                ConnectorSelection tag = (ConnectorSelection)((CheckBox)sender).Tag;

                if (destinationListBox.SelectedItems.OfType<ConnectorSelection>().Contains(tag))
                {
                    destinationListBox.SelectedItems.OfType<ConnectorSelection>().ForEach(r => r.IsChecked = true);
                }
            }
            catch (Exception ex) { }

        }

        /// <summary>
        /// Unchecking a selected destination row unchecks all selected destination rows, and any
        /// exception is ignored.
        /// </summary>
        private void destChk_Unchecked(object sender, RoutedEventArgs e)
        {

            try
            {
                ConnectorSelection tag = (ConnectorSelection)((CheckBox)sender).Tag;

                if (destinationListBox.SelectedItems.OfType<ConnectorSelection>().Contains(tag))
                {
                    destinationListBox.SelectedItems.OfType<ConnectorSelection>().ForEach(r => r.IsChecked = false);
                }
            }
            catch (Exception ex) { }

        }

        #endregion Multi Check
    }
}
