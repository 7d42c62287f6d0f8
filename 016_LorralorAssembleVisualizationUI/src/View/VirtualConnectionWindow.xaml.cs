/*
 * Lets the user view, add and remove virtual connections between one connector and other
 * connectors of the same schema group. The constructor copies the connector's identity (function
 * block Guid, FB address, ConId), its value type, port type and group, and fixes one direction,
 * IsSource, which every later step uses. When the window loads, it fills two bound collections:
 * connections that already exist in that direction, and candidates that could be added.
 * Double-clicking a row moves it between the two collections, updates the schema and both
 * connectors' virtual lists, and asks the main window to send the schema if the schema call
 * returns true.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevComponents.WPF.Controls;
using DevComponents.WpfRibbon;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Visualization;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.Visualization.UI.View
{
    /// <summary>
    /// Interaction logic for VirtualConnectionWindow.xaml
    /// </summary>
    public partial class VirtualConnectionWindow : AdvWindow
    {
        #region Public Properties

        public Schema Schema { get; set; }
        public Connector Connector { get; set; }
        /// <summary>
        /// Holds the connector's integer ValueType cast to the enum; CreatePossibleItems casts it
        /// back to int to compare candidates.
        /// </summary>
        public PortConnectorValueTypes ValueType { get; set; }
        public PortTypes PortType { get; set; }
        public string Group { get; set; }
        /// <summary>
        /// Chooses which of the connector's virtual lists is shown and which side the connector
        /// takes in a new connection; the constructor may override the plain IsOutput value.
        /// </summary>
        public bool IsSource { get; set; }
        /// <summary>
        /// FBGuid, FBAddress and ConId together identify a connector; both the candidate filter and
        /// the schema add and remove calls compare or pass this triple.
        /// </summary>
        public string FBGuid { get; set; }
        public ushort FBAddress { get; set; }
        public byte ConId { get; set; }

        /// <summary>
        /// Describes the connector being edited, filled by the same helper that fills each grid
        /// row.
        /// </summary>
        public VirtualConnectionDisplayItem CurrentItem { get; set; }

        /// <summary>
        /// Both collections are bound through DataContext, so adding or removing items updates the
        /// grids directly.
        /// </summary>
        public ObservableCollection<VirtualConnectionDisplayItem> ActualVirtualItems { get; set; }
        public ObservableCollection<VirtualConnectionDisplayItem> PossibleVirtualItems { get; set; }

        #endregion Public Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualConnectionWindow"/> class.
        /// </summary>
        public VirtualConnectionWindow(Connector connector)
        {
            ActualVirtualItems = new ObservableCollection<VirtualConnectionDisplayItem>();
            PossibleVirtualItems = new ObservableCollection<VirtualConnectionDisplayItem>();

            Connector = connector;
            // Requires the connector to have a Port with a Functionblock and Schema; the window
            // reads all of these without null checks.
            Schema = connector.Port.Functionblock.Schema;
            Group = connector.VirtualConnectionGroup;
            FBGuid = connector.Port.Functionblock.Guid;
            FBAddress = connector.Port.FBAddress;
            ConId = connector.ConId;
            ValueType = (PortConnectorValueTypes)connector.ValueType;
            PortType = connector.Port.PortType;
            IsSource = connector.IsOutput;

            CurrentItem = new VirtualConnectionDisplayItem();
            VirtualConnectionControl.CreateDisplayItem(connector, CurrentItem);

            // Shows "-" instead of an empty address for the edited connector.
            if (string.IsNullOrEmpty(CurrentItem.Address))
            {
                CurrentItem.Address = "-";
            }

            // A connector that is both input and output gets its direction from its existing
            // connections. Sink connections are checked first, so a connector with 2 sinks and 1
            // source becomes a source. With no connections at all, an actuator port becomes a
            // source and any other port type becomes a sink.
            if (connector.IsOutput && connector.IsInput)
            {
                if (connector.SinkConnections.Count == 0 && connector.SourceConnections.Count == 0)
                {
                    if (connector.Port.PortType == PortTypes.ENUMActuator)
                    {
                        IsSource = true;
                    }
                    else
                    {
                        IsSource = false;
                    }
                }
                else if (connector.SinkConnections.Count > 0)
                {
                    IsSource = true;
                }
                else if (connector.SourceConnections.Count > 0)
                {
                    IsSource = false;
                }
            }

            // The properties are set before InitializeComponent, and named elements such as
            // labelGroup can be used only after it runs.
            InitializeComponent();

            labelGroup.Content = Globals.GetResourceValue("Lorralor.Assemble.ViewModel.Connectors.Group") + ":";
            // The window binds to itself, so the XAML reads the public properties above.
            DataContext = this;
            // Requires Application.Current.MainWindow to exist when the window is built.
            Icon = Application.Current.MainWindow.Icon;
        }

        #endregion Constructor

        #region Private Methods

        private void AdvWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The lists are built only once, when the window loads, not on each display.
            LoadItems();
        }

        private void LoadItems()
        {
            try
            {
                CreateActualItems();
                CreatePossibleItems();
            }
            catch (System.Exception ex)
            {
                // An exception here is logged and swallowed, so the grids can stay partly filled.
                Log.Error("Error at Virtual Connection Window! ", ex);
            }
        }

        private void CreateActualItems()
        {
            List<Connector> connectors = null;
            if (IsSource)
            {
                // A source shows its VirtualSourceConnections and a sink shows its
                // VirtualSinkConnections.
                connectors = Connector.VirtualSourceConnections.ToList();
            }
            else
            {
                connectors = Connector.VirtualSinkConnections.ToList();
            }
            foreach (var connector in connectors)
            {
                if (connector != null)
                {
                    VirtualConnectionDisplayItem currentItem = new VirtualConnectionDisplayItem();
                    VirtualConnectionControl.CreateDisplayItem(connector, currentItem);

                    // Each row gets the opposite direction of this window;
                    // actualGrid_MouseDoubleClick reads this flag to pick the argument order for
                    // removal.
                    currentItem.IsSource = !IsSource;

                    ActualVirtualItems.Add(currentItem);
                }
            }
        }

        private void CreatePossibleItems()
        {
            // Candidates come from the schema, limited to this group and to the direction in
            // IsSource.
            foreach (var con in Schema.GetVirtualConnectorForGroup(Group, IsSource))
            {
                if (con != null)
                {
                    // Skips the edited connector itself, which matches only when Guid, FB address
                    // and ConId are all equal.
                    if (!con.Port.Functionblock.Guid.Equals(FBGuid) || con.Port.FBAddress != FBAddress || con.ConId != ConId)
                    {
                        // Only connectors with the same value type can be connected.
                        if (con.ValueType == (int)ValueType)
                        {
                            // Rejects actuator-to-actuator and sensor-to-sensor pairs; any other
                            // mix of port types passes.
                            if (!(con.Port.PortType == PortTypes.ENUMActuator && PortType == PortTypes.ENUMActuator))
                            {
                                if (!(con.Port.PortType == PortTypes.ENUMSensor && PortType == PortTypes.ENUMSensor))
                                {
                                    // Drops candidates already linked in either direction, matched
                                    // by the identity triple rather than by object reference.
                                    bool isSinkConnection = Connector.VirtualSinkConnections.FirstOrDefault(i => i.Port.Functionblock.Guid == con.Port.Functionblock.Guid && i.Port.FBAddress == con.Port.FBAddress && i.ConId == con.ConId) != null;
                                    bool isSourceConnection = Connector.VirtualSourceConnections.FirstOrDefault(i => i.Port.Functionblock.Guid == con.Port.Functionblock.Guid && i.Port.FBAddress == con.Port.FBAddress && i.ConId == con.ConId) != null;
                                    if (!isSinkConnection && !isSourceConnection)
                                    {
                                        VirtualConnectionDisplayItem item = new VirtualConnectionDisplayItem();
                                        VirtualConnectionControl.CreateDisplayItem(con, item);

                                        item.IsSource = !IsSource;

                                        PossibleVirtualItems.Add(item);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void possibleGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var item = possibleGrid.SelectedItem as VirtualConnectionDisplayItem;
            if (item != null)
            {
                VirtualPortConnectionListItem conItem;

                // The source's triple always comes first in the new list item: this connector's
                // when IsSource is true, otherwise the selected one's.
                if (IsSource)
                {
                    conItem = new VirtualPortConnectionListItem(FBGuid, FBAddress, ConId, item.Connector.Port.Functionblock.Guid, item.Connector.Port.FBAddress, item.Connector.ConId);
                }
                else
                {
                    conItem = new VirtualPortConnectionListItem(item.Connector.Port.Functionblock.Guid, item.Connector.Port.FBAddress, item.Connector.ConId, FBGuid, FBAddress, ConId);
                }

                // The result is kept only to decide whether to send. The local lists below change
                // whatever it returns.
                bool isSend = Schema.AddVirtualConnection(conItem);

                // Each side records the other, so the link shows when either connector opens this
                // window.
                if (IsSource)
                {
                    Connector.VirtualSourceConnections.Add(item.Connector);
                    item.Connector.VirtualSinkConnections.Add(Connector);
                }
                else
                {
                    Connector.VirtualSinkConnections.Add(item.Connector);
                    item.Connector.VirtualSourceConnections.Add(Connector);
                }

                PossibleVirtualItems.Remove(item);
                // The row moves to the existing list without rebuilding it, so the grids stay in
                // step with the model.
                ActualVirtualItems.Add(item);

                if (isSend)
                {
                    ((VisualizationView)Application.Current.MainWindow).SendChangesSchemaConfiguration();
                }
            }
        }

        private void actualGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var item = actualGrid.SelectedItem as VirtualConnectionDisplayItem;
            if (item != null)
            {
                bool isSend = false;
                // A row flagged as source means this window's connector is the sink. The selected
                // connector's triple is then passed first, matching the order used when the link
                // was added.
                if (item.IsSource)
                {
                    isSend = Connector.Port.Functionblock.Schema.RemoveVirtualConnection(item.Connector.Port.Functionblock.Guid, item.Connector.Port.FBAddress, item.Connector.ConId, Connector.Port.Functionblock.Guid, Connector.Port.FBAddress, Connector.ConId);
                    Connector.VirtualSinkConnections.Remove(item.Connector);
                    item.Connector.VirtualSourceConnections.Remove(Connector);
                }
                else
                {
                    isSend = Connector.Port.Functionblock.Schema.RemoveVirtualConnection(Connector.Port.Functionblock.Guid, Connector.Port.FBAddress, Connector.ConId, item.Connector.Port.Functionblock.Guid, item.Connector.Port.FBAddress, item.Connector.ConId);
                    Connector.VirtualSourceConnections.Remove(item.Connector);
                    item.Connector.VirtualSinkConnections.Remove(Connector);
                }

                ActualVirtualItems.Remove(item);
                // The removed row goes back to the candidates without being checked against the
                // filters in CreatePossibleItems, which it already passed when it was added.
                PossibleVirtualItems.Add(item);

                if (isSend)
                {
                    ((VisualizationView)Application.Current.MainWindow).SendChangesSchemaConfiguration();
                }
            }
        }

        #endregion Private Methods
    }
}
