/*
 * Backs a window that lists and edits the virtual connections of one port connector, which is
 * identified by a function-block GUID, a port address and a connector id. A caller first calls
 * SetSource or SetSink. These record that identity together with the group, port type and value
 * type, and take the schema's virtual connection list. When the window loads,
 * PopulateActualConnections fills the assigned rows from that list. PopulatePossibleConnections
 * then fills candidate rows from the schema's group and leaves out any already assigned.
 * Double-clicking a row in either grid adds or removes the matching entry in
 * Schema.Configuration.VirtualConnections and moves the row to the other collection, so the grids
 * follow the model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Ports;
using Lorralor.Core.Logging;
using DevComponents.WPF.Controls;
using DevComponents.WpfRibbon;
using System.Windows.Shell;

namespace Lorralor.Assemble.View.Controls
{
   /// <summary>
   /// Interaction logic for VirtualConnectionWindow.xaml
   /// </summary>
   public partial class VirtualConnectionWindow : AdvWindow
   {
      /// <summary>
      /// Both row collections are created here, before anything fills them, so the populate methods
      /// and the double-click handlers can add to them directly. DataContext is the window itself,
      /// so XAML bindings resolve against its own properties.
      /// </summary>
      public VirtualConnectionWindow()
      {
         ActualVirtualItems = new ObservableCollection<VirtualConnectionDisplayItem>();
         PossibleVirtualItems = new ObservableCollection<VirtualConnectionDisplayItem>();
         InitializeComponent();
         this.Resources.AddResource("Overall.VirtualConnectionWindow.Title");
         this.Resources.AddResource("Overall.VirtualConnectionWindow.Label");         

         // The label text comes from the same resource key registered above, with a colon
         // appended.
         lVirtual.Content = Globals.GetResourceValue("Overall.VirtualConnectionWindow.Label") + ":";
         this.DataContext = this;       
      }

      private SchemaRss schema = null;
      public SchemaRss Schema
      {
         get
         {
            return schema;
         }
         set
         {

            schema = value;
         }
      }

      /// <summary>
      /// Assigned by Initialise from schema.Configuration.VirtualConnections, the same list the
      /// double-click handlers edit through Schema. PopulateActualConnections reads it, so it must
      /// be set before the window loads.
      /// </summary>
      public VirtualPortConnectionList VirtualConnections;
      // the items will containing the assigned line for the schema
      private ObservableCollection<VirtualConnectionDisplayItem> virtualItems;
      /// <summary>
      /// Rows for connections in which this window's connector already takes part. Each row
      /// describes the connector at the other end, and its Item holds the model entry so that a
      /// double click can remove it.
      /// </summary>
      public ObservableCollection<VirtualConnectionDisplayItem> ActualVirtualItems
      {
         get
         {
            return virtualItems;
         }
         set
         {
            virtualItems = value;
         }
      }

      // all avaliable 
      private ObservableCollection<VirtualConnectionDisplayItem> possibleItems;
      /// <summary>
      /// Candidate connectors that could be attached. Rows move between this collection and
      /// ActualVirtualItems on double click, and a row sits in only one of the two at a time.
      /// </summary>
      public ObservableCollection<VirtualConnectionDisplayItem> PossibleVirtualItems
      {
         get
         {
            return possibleItems;
         }
         set
         {
            possibleItems = value;
         }
      }

      private bool isSource = false;
      /// <summary>
      /// True after SetSource, false after SetSink. It decides which end of a connection this
      /// window's connector fills: it selects the source or the sink fields when filtering, it
      /// picks which end is displayed, and it sets the argument order when a new connection is
      /// built.
      /// </summary>
      public bool IsSource
      {
         get
         {
            return isSource;
         }
         set
         {
            isSource = value;
         }
      }

      private string fbGuid = null;
      /// <summary>
      /// FBGuid, FBAddress and ConId together are the key of this window's connector. A connection,
      /// candidate or row refers to the same connector only when all three values are equal.
      /// </summary>
      public string FBGuid
      {
         get
         {
            return fbGuid;
         }
         set
         {
            fbGuid = value;
         }
      }

      private ushort fbAddress = 0;
      public ushort FBAddress
      {
         get
         {
            return fbAddress;
         }
         set
         {
            fbAddress = value;
         }
      }

      private byte conId = 0;
      public byte ConId
      {
         get
         {
            return conId;
         }
         set
         {
            conId = value;
         }
      }


      private string fbname = null;
      /// <summary>
      /// FBName, PortName and ConnectorName are display strings built by Initialise, with the id in
      /// parentheses when a name exists. No matching uses them.
      /// </summary>
      public string FBName
      {
         get
         {
            return fbname;
         }
         set
         {

            fbname = value;
         }
      }

      private string portname;
      public string PortName
      {
         get
         {
            return portname;
         }
         set
         {

            portname = value;
         }
      }

      private string connectorname;
      public string ConnectorName
      {
         get
         {
            return connectorname;
         }
         set
         {
            connectorname = value;
         }
      }

      // can only connect in the same group
      private string group;
      /// <summary>
      /// Passed to Schema.GetVirtualConnectorForGroup, so candidates come only from this group.
      /// </summary>
      public string Group
      {
         get
         {
            return group;
         }
         set
         {
            group = value;
         }
      }

      private string hardwareAssignment;
      public string HardwareAssignment
      {
         get
         {
            return hardwareAssignment;
         }
         set
         {
            hardwareAssignment = value;
         }
      }

      private PortTypes portType;
      /// <summary>
      /// Compared with each candidate's port type, so that two System ports, or two
      /// FbMessageExchangeOutput ports, are never offered as a pair.
      /// </summary>
      public PortTypes PortType
      {
         get
         {
            return portType;
         }
         set
         {
            portType = value;
         }
      }

      private PortConnectorValueTypes valueType;
      /// <summary>
      /// A candidate is offered only when its ValueType equals this value exactly.
      /// </summary>
      public PortConnectorValueTypes ValueType
      {
         get
         {
            return valueType;
         }
         set
         {
            valueType = value;
         }
      }

      // on initial, find the current connections and pupolate the lists.
      private void HandleLoaded(object sender, RoutedEventArgs e)
      {
         // Routed-event entry point; the parameterless overload does the work.
         HandleLoaded();
      }


      // on initial, find the current connections and pupolate the lists.
      private void HandleLoaded()
      {
         // Any exception is logged and swallowed. The window stays open and keeps whatever rows
         // were added before the failure.
         try
         {
            // Order matters: PopulatePossibleConnections skips candidates already in
            // ActualVirtualItems, so running it first would list assigned connectors as possible
            // as well.
            PopulateActualConnections();
            PopulatePossibleConnections();
         }
         catch (Exception e)
         {
            Log.Error("VirtualConnectionWindow.Initialise: ", e);
         }
      }

      // populates the actual grid
      private void PopulateActualConnections()
      {
         VirtualConnectionDisplayItem item = null;
         List<VirtualPortConnectionListItem> connections = null;
         // As source, this selects entries whose SourceFBGuid, SourceFBAddress and SourceConId
         // equal this connector's key. As sink, the else branch matches the Sink fields instead.
         // Example: a window opened by SetSource with GUID "A", address 3 and ConId 1 picks every
         // entry whose source end is A/3/1, whatever its sink.
         if (this.IsSource)
         {
            // we are looking at connections we have - and are defining the sink connections that are attached to us
            // so we look where we are the sink to find the source connections.
            // this is cos the sink knows nothing about the source. .... 
            connections = (from source in VirtualConnections.Values where (!string.IsNullOrEmpty(source.SourceFBGuid) && source.SourceFBGuid.Equals(this.FBGuid) &&
               (source.SourceFBAddress == this.FBAddress) && (source.SourceConId == this.ConId)) select source).ToList<VirtualPortConnectionListItem>();
         }
         else
         {
            connections = (from sink in VirtualConnections.Values where (!string.IsNullOrEmpty(sink.SinkFBGuid) && sink.SinkFBGuid.Equals(this.FBGuid) &&
               (sink.SinkFBAddress == this.FBAddress) && sink.SinkConId == this.ConId) select sink).ToList<VirtualPortConnectionListItem>();
         }

         foreach (VirtualPortConnectionListItem connection in connections)
         {
            if (connection != null)
            {
               // Entries lacking either GUID produce no row at all.
               if (!string.IsNullOrEmpty(connection.SourceFBGuid) && !string.IsNullOrEmpty(connection.SinkFBGuid))
               {
                  item = new VirtualConnectionDisplayItem();
                  item.Item = connection;
                  // find the port connector
                  PortBase sourcePort = this.Schema.FunctionBlock.FindPortRecursive(connection.SourceFBAddress, connection.SourceFBGuid);
                  PortBase sinkPort = this.Schema.FunctionBlock.FindPortRecursive(connection.SinkFBAddress, connection.SinkFBGuid);

                  if (sourcePort != null && sinkPort != null)
                  {
                     PortConnector sourceConnector = sourcePort.FindConnector(connection.SourceConId);
                     PortConnector sinkConnector = sinkPort.FindConnector(connection.SinkConId);

                     if (sourceConnector != null && sinkConnector != null)
                     {
                        PortBase targetPort = null;
                        PortConnector targetConnector = null;

                        // The row shows the opposite end: the sink when this connector is the
                        // source, and the source otherwise.
                        if (this.IsSource)
                        {
                           targetPort = sinkPort;
                           targetConnector = sinkConnector;
                        }
                        else
                        {
                           targetPort = sourcePort;
                           targetConnector = sourceConnector;
                        }

                        // Each display value falls back to an identifier when its name is empty:
                        // the function-block name falls back to its GUID, the port name to its
                        // FBAddress, and the connector label to its ConID.
                        if (string.IsNullOrEmpty(targetConnector.Port.FunctionBlock.Name))
                        {
                           item.FBName = targetConnector.Port.FunctionBlock.Guid;
                        }
                        else
                        {
                           item.FBName = targetConnector.Port.FunctionBlock.Name;
                        }

                        if (string.IsNullOrEmpty(targetConnector.Port.Name))
                        {
                           item.PortName = targetConnector.Port.FBAddress.ToString();
                        }
                        else
                        {
                           item.PortName = targetConnector.Port.Name;
                        }

                        string cpr = targetPort.GetConnectorLabel(targetConnector.ConID);
                        if (string.IsNullOrEmpty(cpr))
                        {
                           item.ConnectorName = targetConnector.ConID.ToString();
                        }
                        else
                        {
                           item.ConnectorName = cpr;
                        }
                        item.PortTyp = targetConnector.Port.PortType.ToString();
                        // Only BasicPortBase ports carry a module assignment to show. Any other
                        // port type is shown with the fixed text "VM".
                        if (targetPort is BasicPortBase)
                        {
                           BasicPortBase bpb = (BasicPortBase)targetPort;
                           item.HardwareAddress = bpb.DisplayModulAssignment;
                        }
                        else
                        {
                           item.HardwareAddress = "VM";
                        }

                        // These three values form the row's key, which PopulatePossibleConnections
                        // compares against and HandlePossibleDoubleClick uses to build a
                        // connection.
                        item.FBGuid = targetPort.FunctionBlock.Guid;
                        item.FBAddress = targetPort.PortMfc.FBAddress;
                        item.ConId = targetConnector.ConID;

                     }
                     else
                     {
                        item.NotFound = true;
                     }
                  }
                  else
                  {
                     item.NotFound = true;
                  }
                  // Added whether or not the ends were resolved.
                  ActualVirtualItems.Add(item);
               }
            }
         }
      }

      // populates the list of possible connections base on the selected source or suck fb
      private void PopulatePossibleConnections()
      {
         // IsSource is passed through, so the schema returns candidates for the opposite role
         // within the same group.
         List<PortConnector> possibleConnections = Schema.GetVirtualConnectorForGroup(this.Group, IsSource);
         foreach (PortConnector connRef in possibleConnections)
         {
            if (connRef != null)
            {
               // ensure it is not the current one
               if (!connRef.Port.FunctionBlock.Guid.Equals(FBGuid) || connRef.Port.FBAddress != FBAddress || connRef.ConID != ConId)
               {
                  // ensure the data flow is the saame
                  if (connRef.ValueType == this.ValueType)
                  {
                     // ensure we are not making a connection between 2 system ports
                     if ((connRef.Port.PortType != PortTypes.System) || (this.PortType != PortTypes.System))
                     {
                        if ((connRef.Port.PortType != PortTypes.FbMessageExchangeOutput) || (this.PortType != PortTypes.FbMessageExchangeOutput))
                        {
                           // do not add it if we have ( in the actual list with the conips )
                           if (ActualVirtualItems.FirstOrDefault(s => s.FBGuid.Equals(connRef.Port.FunctionBlock.Guid) && s.FBAddress == connRef.Port.FBAddress
                              && s.ConId == connRef.ConID) == null)
                           {
                              // or we already have it in the possible list
                              if (PossibleVirtualItems.FirstOrDefault(s => s.FBGuid.Equals(connRef.Port.FunctionBlock.Guid) && s.FBAddress == connRef.Port.FBAddress
                                 && s.ConId == connRef.ConID) == null)
                              {
                                 // create the item
                                 VirtualConnectionDisplayItem item = new VirtualConnectionDisplayItem();

                                 if (string.IsNullOrEmpty(connRef.Port.FunctionBlock.Name))
                                 {
                                    item.FBName = connRef.Port.FunctionBlock.Guid;
                                 }
                                 else
                                 {
                                    item.FBName = connRef.Port.FunctionBlock.Name;
                                 }

                                 if (string.IsNullOrEmpty(connRef.Port.Name))
                                 {
                                    item.PortName = connRef.Port.FBAddress.ToString();
                                 }
                                 else
                                 {
                                    item.PortName = connRef.Port.Name;
                                 }

                                 // The port is looked up again through the schema's root function
                                 // block, and that lookup supplies the connector label, hardware
                                 // address and key fields.
                                 PortBase port = Schema.FunctionBlock.FindPortRecursive(connRef.Port.FBAddress, connRef.Port.FunctionBlock.Guid);
                                 string cpl = port.GetConnectorLabel(connRef.ConID);
                                 if (string.IsNullOrEmpty(cpl))
                                 {
                                    item.ConnectorName = connRef.ConID.ToString();
                                 }
                                 else
                                 {
                                    item.ConnectorName = cpl;
                                 }
                                 item.PortTyp = connRef.Port.PortType.ToString();
                                 if (port is BasicPortBase)
                                 {
                                    BasicPortBase bpb = (BasicPortBase)port;
                                    item.HardwareAddress = bpb.DisplayModulAssignment;
                                 }
                                 else
                                 {
                                    item.HardwareAddress = "VM";
                                 }

                                 item.FBGuid = port.FunctionBlock.Guid;
                                 item.FBAddress = port.PortMfc.FBAddress;
                                 item.ConId = connRef.ConID;
                                 PossibleVirtualItems.Add(item);
                              }
                           }
                        }
                     }
                  }
               }
            }
         }
      }

      /// <summary>
      /// set the control as the source
      /// </summary>
      /// <param name="schema"></param>
      /// <param name="group"></param>
      public void SetSource(SchemaRss schema, string group, PortTypes porttype, PortConnectorValueTypes valuetype, string hardwareAssignment,
        string fbGuid, ushort fbAddress, byte conId, string fbName, string portname, string connectorname)
      {
         // Must be called before the window loads, because the load handler reads the schema, the
         // connection list and the identity stored here. IsSource is set first, so this window's
         // connector is treated as the source end.
         this.IsSource = true;
         Initialise(schema, group, porttype, valuetype, hardwareAssignment, fbGuid, fbAddress, conId, fbName, portname, connectorname);
      }

      // set the possible connections from the sink, showing the possible source.
      public void SetSink(SchemaRss schema, string group, PortTypes porttype, PortConnectorValueTypes valuetype, string hardwareAssignment,
        string fbGuid, ushort fbAddress, byte conId, string fbName, string portname, string connectorname)
      {
         this.IsSource = false;
         Initialise(schema, group, porttype, valuetype, hardwareAssignment, fbGuid, fbAddress, conId, fbName, portname, connectorname);
      }

      /// <summary>
      /// Stores everything that the populate methods and the handlers read, then builds the header
      /// strings. Example: fbName "Pump", fbGuid "G1", empty portname, fbAddress 7, connectorname
      /// "Out" and conId 2 give "Pump (G1)", "7" and "Out (2)".
      /// </summary>
      private void Initialise(SchemaRss schema, string group, PortTypes porttype, PortConnectorValueTypes valuetype, string hardwareAssignment,
        string fbGuid, ushort fbAddress, byte conId, string fbName, string portname, string connectorname)
      {
         this.Schema = schema;
         this.PortType = porttype;
         this.ValueType = valuetype;
         this.HardwareAssignment = hardwareAssignment;
         this.VirtualConnections = schema.Configuration.VirtualConnections;
         this.Group = group;

         this.FBGuid = fbGuid;
         this.FBAddress = fbAddress;
         this.ConId = conId;

         if (string.IsNullOrEmpty(fbName))
         {
            this.FBName = this.FBGuid;
         }
         else
         {
            this.FBName = fbName + " (" + this.FBGuid + ")";
         }

         if (string.IsNullOrEmpty(portname))
         {
            this.PortName = fbAddress + "";
         }
         else
         {
            this.PortName = portname + " (" + fbAddress + ")";
         }

         if (string.IsNullOrEmpty(connectorname))
         {
            this.ConnectorName = conId.ToString();
         }
         else
         {
            this.ConnectorName = connectorname + " (" + conId + ")";
         }
      }

      /// <summary>
      /// Double clicked one of the possible sinks - add it to the actual connections
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void HandlePossibleDoubleClick(object sender, MouseButtonEventArgs e)
      {
         // The constructor arguments are always in the order source key, then sink key. As source,
         // this connector comes first and the chosen row second; as sink, the order is reversed.
         VirtualConnectionDisplayItem item = this.possibleGrid.SelectedItem as VirtualConnectionDisplayItem;

         if (item != null)
         {
            VirtualPortConnectionListItem connection;

            if (this.IsSource)
            {
               connection = new VirtualPortConnectionListItem(this.FBGuid, this.FBAddress, this.ConId, item.FBGuid, item.FBAddress, item.ConId);
            }
            else
            {
               connection = new VirtualPortConnectionListItem(item.FBGuid, item.FBAddress, item.ConId, this.FBGuid, this.FBAddress, this.ConId);
            }

            this.Schema.Configuration.VirtualConnections.Add(connection);

            // remove and re-add it to the actual connections
            this.PossibleVirtualItems.Remove(item);
            // Keeping the new entry on the row lets HandleActualDoubleClick remove this exact
            // object from the model later.
            item.Item = connection;
            this.ActualVirtualItems.Add(item);
         }
      }

      /// <summary>
      /// Double clicked one of the allocated connections - remove it and add it to the list of possible sinks.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void HandleActualDoubleClick(object sender, MouseButtonEventArgs e)
      {
         VirtualConnectionDisplayItem item = this.actualGrid.SelectedItem as VirtualConnectionDisplayItem;

         if (item != null)
         {
            // Removes the model entry by the reference stored on the row, then clears Item and
            // moves the row back to the candidates.
            this.Schema.Configuration.VirtualConnections.Remove(item.Item);

            // remove and re-add it to the possible connections
            this.ActualVirtualItems.Remove(item);
            item.Item = null;
            this.PossibleVirtualItems.Add(item);
         }
      }
   }
}
