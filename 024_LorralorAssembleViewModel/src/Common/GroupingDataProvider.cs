/*
 * Builds rows of ListDisplayItem for list dialogs and table exports from a schema of function
 * blocks, ports, connectors and hardware modules. Each public CreateData… method walks the blocks,
 * mostly recursing into FunctionBlockList. It filters ports or connectors for one report and
 * appends rows to the shared Items collection. None of these methods clears Items, so callers use
 * Reset before filling a new report. The matching GetExportData… method then turns whatever Items
 * holds into a header row followed by one string row per item, with ExcludeFB deciding whether the
 * FB column appears. An export only lines up with its header when Items was filled by the
 * CreateData… call of the same kind.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Futus;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Modules.Assignment;
using Lorralor.Assemble.ViewModel.Ports;
using Lorralor.Assemble.ViewModel.Ports.Extensions;
using Lorralor.Assemble.ViewModel.Ports.Futus;
using Lorralor.Assemble.ViewModel.Ports.Logic;

namespace Lorralor.Assemble.ViewModel.Common
{
    /// <summary>
    /// Kapselt die Funktionalität um die Daten für den Gruppierungskanal zu erstellen
    /// </summary>
    public class GroupingDataProvider
    {
        //**********************************************************************
        // Fields
        //**********************************************************************
        #region Fields

        private bool _excludeFB;

        /// <summary>
        /// Backing store of Items. It is assigned only in the constructor and the setter is
        /// private, so views bound to the collection stay attached across Reset and refills.
        /// </summary>
        private ObservableCollection<ListDisplayItem> _items;

        #endregion Fields

        //**********************************************************************
        // Constructors
        //**********************************************************************
        #region Constructors

        public GroupingDataProvider()
        {
            // Created once here and afterwards only cleared or appended to by the methods of this
            // class.
            Items = new ObservableCollection<ListDisplayItem>();
            Items.CollectionChanged += (sender, args) => { };
        }

        #endregion Constructors

        //**********************************************************************
        // Properties
        //**********************************************************************
        #region Properties

        /// <summary>
        /// Gibt an ob die Spalte FB in die Exportdaten aufgenommen wird
        /// </summary>
        public bool ExcludeFB
        {
            get { return _excludeFB; }
            // Read only by the GetExportData… methods. It does not change what the CreateData…
            // methods collect, so it can be set between filling Items and exporting.
            set { _excludeFB = value; }
        }

        /// <summary>
        /// Die Gesamtdaten der Dialogboxen
        /// </summary>
        public ObservableCollection<ListDisplayItem> Items
        {
            get { return _items; }
            private set { _items = value; }
        }

        #endregion Properties

        //**********************************************************************
        // Methods
        //**********************************************************************
        #region Methods

        /// <summary>
        /// Leert die Gesamtdaten
        /// </summary>
        public void Reset()
        {
            // Clear raises a single reset notification on the observable collection. Because no
            // CreateData… method clears on its own, skipping this call leaves the rows of the
            // previous report in front of the new ones.
            Items.Clear();
        }

        /// <summary>
        /// Erstellt die Daten für die Dialogbox des Einzelverbindungskanals
        /// </summary>
        /// <param name="fb"></param>
        /// <param name="connector"></param>
        /// <param name="originalFBGuid"></param>
        public void CreateDataMultiChange(FunctionBlockRss fb, PortConnector connector, Guid originalFBGuid)
        {
            // Runs the full recursive walk with the MultiChange type. Only blocks whose
            // OriginalGuid equals originalFBGuid contribute rows, and within those only ports
            // whose type and FB address match those of the connector's port.
            CreateDataConstantValues(ConstantTypes.MultiChange, fb, true, connector, originalFBGuid);
        }

        /// <summary>
        /// Erstellr die Daten für den Konstantenkanal 
        /// </summary>
        /// <param name="type"></param>
        /// <param name="fb"></param>
        public void CreateDataConstantValues(ConstantTypes type, FunctionBlockRss fb)
        {
            // Always recurses into child blocks and passes no connector or original GUID; only the
            // MultiChange type reads those two arguments.
            CreateDataConstantValues(type, fb, true);
        }

        /// <summary>
        /// Dispatches each non-null port of fb to one filter per ConstantTypes value. When
        /// recurisve is true, it then repeats the walk for every non-null child block with the same
        /// arguments. Rows are appended depth-first: a block's own ports come before those of its
        /// children. For MultiChange the ports of a block are only examined when originalFBGuid is
        /// given and equals the block's parsed OriginalGuid. Child blocks are still visited either
        /// way, so a matching block nested under a non-matching one is found.
        /// </summary>
        public void CreateDataConstantValues(ConstantTypes type, FunctionBlockRss fb, bool recurisve, PortConnector connector = null, Guid? originalFBGuid = null)
        {
            bool processFB = false;

            if (type == ConstantTypes.MultiChange)
            {
                // new Guid throws FormatException when OriginalGuid is not a GUID string; the
                // IsNullOrEmpty test only keeps null and empty values away from the parse. With
                // originalFBGuid null, no block qualifies.
                if (originalFBGuid != null && !string.IsNullOrEmpty(fb.OriginalGuid) && new Guid(fb.OriginalGuid) == originalFBGuid)
                {
                    processFB = true;
                }
            }
            else
            {
                // Every type other than MultiChange processes each block the walk reaches.
                processFB = true;
            }
            if (processFB)
            {
                foreach (var port in fb.PortListRss.Values)
                {
                    // Null entries of PortListRss are skipped. The switch has no default branch,
                    // so a ConstantTypes value that is not listed adds nothing.
                    if (port != null)
                    {
                        // geht jeden Port durch, die einen Typ haben für den Konstantenkanal

                        switch (type)
                        {
                            case ConstantTypes.Constant:
                                CreateDataConstantValues_Constant(fb, port);
                                break;
                            case ConstantTypes.Time:
                                CreateDataConstantValues_Time(fb, port);
                                break;
                            case ConstantTypes.Freigaben:
                                CreateDataConstantValues_Freigaben(fb, port);
                                break;
                            case ConstantTypes.Output:
                                CreateDataConstantValues_Output(fb, port);
                                break;
                            case ConstantTypes.Input:
                                CreateDataConstantValues_Input(fb, port);
                                break;
                            case ConstantTypes.Message:
                                CreateDataConstantValues_Message(fb, port);
                                break;
                            case ConstantTypes.Summary:
                                CreateDataConstantValues_Summary(fb, port);
                                break;
                            case ConstantTypes.Network:
                                CreateDataConstantValues_Network(fb, port);
                                break;
                            case ConstantTypes.BusSlaves:
                                CreateDataConstantValues_BusSlaves(fb, port);
                                break;
                            case ConstantTypes.BacnetObjects:
                                CreateDataConstantValues_BacnetObjects(fb, port);
                                break;
                            case ConstantTypes.StatisticIntervals:
                                CreateDataConstantValues_StatisticIntervals(fb, port);
                                break;
                            case ConstantTypes.SaveToFlash:
                                CreateDataConstantValues_SaveToFlash(fb, port);
                                break;
                            case ConstantTypes.MultiChange:
                                // The connector argument is only used here. When it is null,
                                // CreateData returns without adding a row.
                                CreateData(fb, port, connector);
                                break;
                        }
                    }
                }
            }

            //Rekursiv die FBs durchsuchen
            if (recurisve)
            {
                // Recursion into children happens regardless of whether processFB was true for
                // this block.
                foreach (var fbl in fb.FunctionBlockList.Values)
                {
                    if (fbl != null)
                    {
                        // The direct cast requires every child to be a FunctionBlockRss; a child
                        // of another class throws InvalidCastException.
                        CreateDataConstantValues(type, (FunctionBlockRss)fbl, recurisve, connector, originalFBGuid);
                    }
                }
            }
        }

        /// <summary>
        /// Selects Parameter ports whose Current connector reports SinkConnectionsCount of zero. A
        /// parameter port with one or more sink connections is left out.
        /// </summary>
        private void CreateDataConstantValues_Constant(FunctionBlockRss fb, PortBase port)
        {
            // Ist es ein Konstantenport ohne abgehende Verbindung
            if (port.PortMfc.PortType == PortTypes.Parameter && port.Current.SinkConnectionsCount == 0)
            {
                // CreateDataValue takes the value from Current, and the string overload it ends in
                // also makes Current the connector for ConID, label and history interval.
                CreateDataValue(fb, port, port.Current);
            }
        }

        private void CreateDataConstantValues_Freigaben(FunctionBlockRss fb, PortBase port)
        {
            // A port is listed unless both FreigabeExt and FreigabeInt are true. For example, Ext
            // true with Int false is listed, while both true is not.
            if (!port.PortMfc.FreigabeExt || !port.PortMfc.FreigabeInt)
            {
                CreateDataValue(fb, port, port.Current);
            }
        }

        private void CreateDataConstantValues_Output(FunctionBlockRss fb, PortBase port)
        {
            // Prüft ob die Konfiguration IOutputPort aufgeführt wird 
            // geprüft wird auch auf den PortType 28 (Mixing)
            if (port.PortMfc is IOutputPort || port.PortMfc.PortType == PortTypes.Mixing)
            {
                //Bei Analog (22) nur die Konfigurationen 2, 7 und 8 berücksichtigen
                if (port.PortMfc.PortType != PortTypes.Analog || port.PortMfc.ConfigType == 2 || port.PortMfc.ConfigType == 7 || port.PortMfc.ConfigType == 8)
                {
                    // Together with the Input filter this splits analog ports by ConfigType. An
                    // Analog port with ConfigType 2, 7 or 8 is listed here, while other analog
                    // ConfigTypes are listed by the Input filter instead. A non-analog port that
                    // implements IOutputPort or has the Mixing type is listed whatever its
                    // ConfigType.
                    CreateDataValue(fb, port, port.Current);
                }
            }
        }

        private void CreateDataConstantValues_Input(FunctionBlockRss fb, PortBase port)
        {
            // Because && binds tighter than ||, this reads as: every Analog port, or else a port
            // implementing ITimedGetValue whose Current is an output but not an input and whose
            // type is none of the six gate types. An Analog port therefore passes without the
            // ITimedGetValue, direction or gate checks.
            if (port.PortMfc.PortType == PortTypes.Analog || port.PortMfc is ITimedGetValue && port.Current.IsOutput && !port.Current.IsInput &&
                port.PortMfc.PortType != PortTypes.AndLogicGate && port.PortMfc.PortType != PortTypes.OrLogicGate && port.PortMfc.PortType != PortTypes.MinMaxGate &&
                port.PortMfc.PortType != PortTypes.Xor34LogicGate && port.PortMfc.PortType != PortTypes.And34LogicGate && port.PortMfc.PortType != PortTypes.Or34LogicGate)
            {
                //Ignorieren falls das LM Network oder LM Seriell ist (22)
                if (port.PortMfc.PortType != PortTypes.Analog || (port.PortMfc.ConfigType != 2 && port.PortMfc.ConfigType != 7 && port.PortMfc.ConfigType != 8))
                {
                    // Analog ports with ConfigType 2, 7 or 8 are dropped, which is the complement
                    // of the Output filter. For example, an Analog port with ConfigType 3 appears
                    // as input, and one with ConfigType 7 does not.
                    CreateDataValue(fb, port, port.Current);
                }
            }
        }

        private void CreateDataConstantValues_Message(FunctionBlockRss fb, PortBase port)
        {
            // Ist es ein Nachrichtport
            if (port.PortMfc.PortType == PortTypes.Message)
            {
                // CreateData also copies the default message text for Message ports, which the
                // Message export writes with its line breaks joined.
                CreateDataValue(fb, port, port.Current);
            }
        }

        private void CreateDataConstantValues_Network(FunctionBlockRss fb, PortBase port)
        {
            // Ist es ein NetRcvPort  oder ein NetSndPort
            if (port.PortMfc.PortType == PortTypes.NetRcv || port.PortMfc.PortType == PortTypes.NetSnd)
            {
                // Both network types are listed, but CreateData fills host, port and receive-port
                // fields only for NetSnd. NetRcv rows leave those fields unset.
                CreateDataValue(fb, port, port.Current);
            }
        }

        private void CreateDataConstantValues_BusSlaves(FunctionBlockRss fb, PortBase port)
        {
            // Ist es ein BusSlaveRcvPort oder BusSlaveSndPort
            if (port.PortMfc.PortType == PortTypes.BusSlaveRcv || port.PortMfc.PortType == PortTypes.BusSlaveSnd)
            {
                // CreateData fills RegisterID for both bus slave types.
                CreateDataValue(fb, port, port.Current);
            }
        }

        private void CreateDataConstantValues_BacnetObjects(FunctionBlockRss fb, PortBase port)
        {
            // Port ist ein BACnetObject
            if (port.PortMfc.VisibleBacnet)
            {
                // Selection looks only at VisibleBacnet. CreateData copies the object fields only
                // when BacnetConfig is also non-null, so a visible port without a config yields a
                // row with those fields unset.
                CreateDataValue(fb, port, port.Current);
            }
        }

        /// <summary>
        /// Ist es ein TimeRangePort der eine Schaltzeit beschreibt
        /// </summary>
        /// <param name="fb"></param>
        /// <param name="port"></param>
        private void CreateDataConstantValues_Time(FunctionBlockRss fb, PortBase port)
        {
            // Ist es ein TimeRangePort der eine Schaltzeit besitzt?
            if (port.PortMfc.PortType == PortTypes.TimeRange)
            {
                // The cast relies on each port of type TimeRange being a TimeRangePort; any other
                // class throws InvalidCastException.
                var trp = (TimeRangePort)port;
                // The time string becomes the row value and pb.Current becomes the connector,
                // through the connector-less overload of CreateData. The Time export later removes
                // or replaces the line breaks in this string.
                CreateData(fb, port, trp.GetTimeString());
            }
        }

        private void CreateDataConstantValues_Summary(FunctionBlockRss fb, PortBase port)
        {
            // Ist es ein oder Gatter/Ist es ein und Gatter oder Ist es ein MinMaxGate
            if (port.PortMfc.PortType == PortTypes.OrLogicGate || port.PortMfc.PortType == PortTypes.AndLogicGate || port.PortMfc.PortType == PortTypes.MinMaxGate)
            {
                // Wird auf den Eingang mit der ConId = 14 gefiltert
                var connector = port.FindConnector(14);

                // When FindConnector finds nothing, the gate adds no row. Only the value text
                // comes from connector 14; CreateDataValue still ties ConID, label and interval to
                // Current.
                if (connector != null)
                {
                    CreateDataValue(fb, port, connector);
                }
            }

            // Ist es ein LogicGate3 - 4 Typ
            if (port.PortMfc.PortType == PortTypes.And34LogicGate || port.PortMfc.PortType == PortTypes.Or34LogicGate || port.PortMfc.PortType == PortTypes.Xor34LogicGate)
            {
                // Wird auf den Eingang mit der ConId = 18 gefiltert
                var connector = port.FindConnector(18);

                // The two groups of gate types share no member, so a port adds at most one row in
                // this method. Here that row is based on connector 18.
                if (connector != null)
                {
                    CreateDataValue(fb, port, connector);
                }
            }
        }

        /// <summary>
        /// Unlike the filters above, this walks every connector of the port and can add several
        /// rows per port. One row is added for each connector flagged Send2Flash whose value type
        /// is neither AnalogUShort nor DigitalBool. VisuPort ports are skipped entirely.
        /// </summary>
        private void CreateDataConstantValues_SaveToFlash(FunctionBlockRss fb, PortBase port)
        {
            if (port.PortMfc.PortType != PortTypes.VisuPort)
            {
                foreach (var item in port.PortMfc.ConnectorList.Values)
                {
                    if (item != null)
                    {
                        if (item.Connector.Send2Flash)
                        {
                            if (item.Connector.ValueType != PortConnectorValueTypes.AnalogUShort && item.Connector.ValueType != PortConnectorValueTypes.DigitalBool)
                            {
                                // Passing item.Connector makes the row carry that connector's
                                // ConID, label and history interval rather than those of Current.
                                CreateData(fb, port, item.Connector.Value.ToString(), item.Connector);
                            }                            
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same walk as SaveToFlash but without the Send2Flash test. Every connector of a
        /// non-VisuPort port whose value type is not AnalogUShort, DigitalBool or Null gives a row.
        /// Its StatisticInterval comes from that connector's GetHistoryInterval1.
        /// </summary>
        private void CreateDataConstantValues_StatisticIntervals(FunctionBlockRss fb, PortBase port)
        {
            if (port.PortMfc.PortType != PortTypes.VisuPort)
            {
                foreach (var item in port.PortMfc.ConnectorList.Values)
                {
                    if (item != null)
                    {
                        if (item.Connector.ValueType != PortConnectorValueTypes.AnalogUShort
                            && item.Connector.ValueType != PortConnectorValueTypes.DigitalBool
                            && item.Connector.ValueType != PortConnectorValueTypes.Null)
                        {
                            
                            // Each qualifying connector becomes its own row, so a port with three
                            // such connectors adds three rows that differ in connector label and
                            // interval.
                            CreateData(fb, port, item.Connector.Value.ToString(), item.Connector);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Erstellt Die Daten für einen einzelne Port und überprüft ob es sich dabei um den angeforderten Bezug handelt 
        /// </summary>
        /// <param name="fb"></param>
        /// <param name="pb"></param>
        private void CreateData(FunctionBlockRss fb, PortBase pb, PortConnector connector)
        {
            // Without a reference connector nothing can be matched, so no row is added.
            if (connector == null)
            {
                return;
            }
            // Wenn der Port die gleiche Hardware Adresse und Typ übereinstimmen wird der Eintrag erstellt
            if (pb.PortMfc.PortType == connector.Port.PortType && pb.PortMfc.FBAddress == connector.Port.FBAddress)
            {
                // The row uses this port's own connector with the reference ConID, not the
                // reference connector itself. FindConnector must find one, because its Value is
                // read without a null check.
                var con = pb.FindConnector(connector.ConID);
                CreateData(fb, pb, con.Value.ToString(), con);
            }
        }

        /// <summary>
        /// Erstellt die Daten mit dem Wert des Konnektors
        /// </summary>
        /// <param name="fb"></param>
        /// <param name="pb"></param>
        /// <param name="connector"></param>
        private void CreateDataValue(FunctionBlockRss fb, PortBase pb, PortConnector connector)
        {
            // The given connector supplies only the value text. The string overload it calls
            // attaches pb.Current as the connector, so ConID, connector label and history interval
            // come from Current.
            CreateData(fb, pb, connector.Value.ToString());
        }

        /// <summary>
        /// pb.Current is the default connector for ConID, connector label and history interval.
        /// </summary>
        private void CreateData(FunctionBlockRss fb, PortBase pb, string value)
        {
            CreateData(fb, pb, value, pb.Current);
        }

        /// <summary>
        /// Erstellt die Daten und packt sie in die ObservableList um
        /// </summary>
        /// <param name="fb"></param>
        /// <param name="pb"></param>
        /// <param name="value"></param>
        /// <param name="connector"></param>
        private void CreateData(FunctionBlockRss fb, PortBase pb, string value, PortConnector connector)
        {
            // Central row builder reached by every constant-value filter. Common columns come from
            // the block, the port and the given connector. The further columns below are filled
            // only when the port's PortMfc implements a given interface or has a given PortType;
            // otherwise they stay unset.
            var item = new ListDisplayItem();
            item.FB = fb.Name;
            item.FBID = fb.Guid;
            item.FBAddress = pb.PortMfc.FBAddress;
            item.Port = pb.DisplayCustomPortNameFB;
            item.Value = value;
            item.Connector = pb.GetConnectorLabel(connector.ConID);
            item.ConId = connector.ConID;
            // Only uint.MaxValue is mapped to -1; other values are cast to int. For example, 60000
            // stays 60000, while 4294967295 becomes -1.
            item.StatisticInterval = connector.GetHistoryInterval1 == uint.MaxValue ? -1 : (int)connector.GetHistoryInterval1;
            // Taken from pb.Current even when another connector was passed, so this flag always
            // describes the current connector.
            item.IsExternChangeable = pb.Current.IsExternChangeable;

            #region Options

            //Ist da ein ConfigType angegeben
            if (pb.DesignerTypes != null && pb.DesignerTypes.Count > 0)
            {
                // Wir greifen auf den im Port zugweordneten ConfigType zu 
                if (pb.DesignerTypes.ContainsKey(pb.PortMfc.ConfigType))
                {
                    // DesignerTypes maps a ConfigType number to a text. When the port's ConfigType
                    // has no entry, or the map is null or empty, ConfigType stays unset.
                    item.ConfigType = pb.DesignerTypes[pb.PortMfc.ConfigType];
                }
            }

            var alarmBase = pb.PortMfc as IAlarmBaseMfc;
            if (alarmBase != null)
            {
                // The limits are copied only when GetAlarmBase returns an AlarmBaseMfc; any other
                // result leaves AlarmMax and AlarmMin unset.
                var alarmBaseMfc = alarmBase.GetAlarmBase() as AlarmBaseMfc;

                if (alarmBaseMfc != null)
                {
                    item.AlarmMax = alarmBaseMfc.GetAlarmMaxValue();
                    item.AlarmMin = alarmBaseMfc.GetAlarmMinValue();
                }
            }

            var absConfig = pb.PortMfc as IAbsPortConfig;
            if (absConfig != null)
            {
                // The runtime is written unchanged, while the delay is divided by 3600 before
                // formatting. For example, a DelaySEC of 7200 is shown as 2.
                item.ABSLaufzeit = absConfig.RuntimeSEC.ToString();
                item.ABSStehzeit = (absConfig.DelaySEC / 3600).ToString();
            }

            var timed = pb.PortMfc as ITimedGetValue;
            if (timed != null)
            {
                // Every port implementing ITimedGetValue gets this field, not only those listed by
                // the Input filter; only the Input export writes it.
                item.AbfrageInterval = timed.GetValueInterval.ToString();
            }

            if (pb.PortMfc.PortType == PortTypes.Temperature)
            {
                // The cast relies on Temperature ports always carrying a TemperaturePortMfc.
                // Kalibri.Value becomes the calibration column of the Input export.
                var tp = (TemperaturePortMfc)pb.PortMfc;

                item.Kalibrierung = tp.Kalibri.Value.ToString();
            }

            if (pb.PortMfc.PortType == PortTypes.Message)
            {
                // The cast relies on the Message PortType; the default message text is what the
                // Message export writes.
                var mp = (MessagePort)pb;

                item.Message = mp.DefaultMessageText;
            }

            if (pb.PortMfc.PortType == PortTypes.NetSnd)
            {
                // The three network fields are cleared before the cast and then overwritten from
                // the NetSndPort: Hostnames as is, the port number as text and the name of the
                // receiving port.
                item.NetHost = string.Empty;
                item.NetRcvPort = string.Empty;
                item.NetPort = string.Empty;

                var nsp = (NetSndPort)pb;
                
                item.NetHost = nsp.Hostnames;
                item.NetPort = nsp.Port.ToString();
                item.NetRcvPort = nsp.ReceivePortName;
            }

            if (pb.PortMfc.PortType == PortTypes.BusSlaveRcv)
            {
                item.RegisterID = string.Empty;

                // The cast follows the PortType tested above; the send type below uses the same
                // pattern with its own class.
                var bsrp = (BusSlaveRcvPort)pb;

                item.RegisterID = bsrp.RegisterID.ToString();
            }

            if (pb.PortMfc.PortType == PortTypes.BusSlaveSnd)
            {
                item.RegisterID = string.Empty;

                var bssp = (BusSlaveSndPort)pb;

                item.RegisterID = bssp.RegisterID.ToString();
            }

            if (pb.PortMfc.VisibleBacnet && pb.PortMfc.BacnetConfig != null)
            {
                // All five object fields come from BacnetConfig and feed only the BacnetObjects
                // export.
                item.ObjectID = pb.PortMfc.BacnetConfig.ObjectID.ToString();
                item.ObjectType = pb.PortMfc.BacnetConfig.ObjectType.ToString();
                item.Min = pb.PortMfc.BacnetConfig.Min.ToString();
                item.Max = pb.PortMfc.BacnetConfig.Max.ToString();
                item.DecimalPlaces = pb.PortMfc.BacnetConfig.DecimalPlaces.ToString();
            }
            #endregion
            // Changed is set after all column assignments and before the row enters Items.
            item.Changed = false;
            // Each Add raises one collection-changed notification, so bound views update row by
            // row during a walk.
            Items.Add(item);
        }

        /// <summary>
        /// Erstellt ALLE Konnektoren die extern verändert werden können (Visualisierung)
        /// </summary>
        /// <param name="fb"></param>
        public void CreateDataChangeableByVisu(FunctionBlockRss fb)
        {
            // Recurses into child blocks by default.
            CreateDataChangeableByVisu(fb, true);
        }

        /// <summary>
        /// Adds one row per connector whose IsExternChangeable is set, across all non-null ports of
        /// fb and, when recurisve is true, of every descendant block. A port with several such
        /// connectors yields several rows that differ only in connector label.
        /// </summary>
        public void CreateDataChangeableByVisu(FunctionBlockRss fb, bool recurisve)
        {
            foreach (var port in fb.PortListRss.Values)
            {
                if (port != null)
                {
                    foreach (var item in port.PortMfc.ConnectorList.Values)
                    {
                        if (item != null)
                        {
                            if (item.Connector.IsExternChangeable)
                            {
                                CreateDataChangeableByVisu(fb, port, item.Connector);
                            }
                        }
                    }
                }
            }

            if (recurisve)
            {
                foreach (var item in fb.FunctionBlockList.Values)
                {
                    if (item != null)
                    {
                        CreateDataChangeableByVisu(item as FunctionBlockRss, recurisve);
                    }
                }
            }
        }

        /// <summary>
        /// Erstellt einen einzelnen Konnektor Visualisierungsmäßig
        /// </summary>
        /// <param name="fb"></param>
        /// <param name="pb"></param>
        /// <param name="connector"></param>
        private void CreateDataChangeableByVisu(FunctionBlockRss fb, PortBase pb, PortConnector connector)
        {
            // These rows carry only FB, Port and Connector, the three columns that
            // GetExportDataChangeableByVisu writes.
            var cLabel = pb.GetConnectorLabel(connector.ConID);
            var item = new ListDisplayItem();
            item.FB = fb.Name;
            item.Port = pb.DisplayCustomPortNameFB;
            item.Connector = cLabel;
            Items.Add(item);
        }

        /// <summary>
        /// Erzeugt ZUR ÜBERSICHT ALLE FBs die genutzt werden!!!
        /// </summary>
        /// <param name="fb"></param>
        public void CreateDataUsedOnVisu(FunctionBlockRss fb)
        {
            // Recurses into child blocks by default.
            CreateDataUsedOnVisu(fb, true);
        }

        /// <summary>
        /// Walks every assigned object of every visualization item in fb's own visualization
        /// blocks. Each object is resolved to a port by FBAddress and block GUID, searching from
        /// the schema's root block. Objects that resolve to no port are skipped. A row that already
        /// matches has its Count raised; otherwise a new row starts with Count 1.
        /// </summary>
        public void CreateDataUsedOnVisu(FunctionBlockRss fb, bool recurisve)
        {
            foreach (var vb in fb.VisualizationBlocks)
            {
                foreach (var vi in vb.VisualizationItems)
                {
                    foreach (var oi in vi.AssignedObjects)
                    {
                        // Hier ist der Parent FB angesprochen => ParentFB für die Adresse findPortRec angeben!
                        var pb = fb.Schema.FunctionBlock.FindPortRecursive(oi.FBAddress, oi.FunctionBlockGuid);

                        if (pb != null)
                        {
                            // The match compares the row's FBAddress with the address of the
                            // port's block and the row's View with the visualization block's name.
                            var item = Items.FirstOrDefault(x => x.FBAddress == pb.FunctionBlock.Address && x.View == vb.Name);
                            if (item != null)
                            {
                                item.Count++;
                            }
                            else
                            {
                                var newitem = new ListDisplayItem();
                                newitem.FB = pb.FunctionBlock.Name;
                                newitem.Port = pb.DisplayCustomPortNameFB;
                                newitem.View = vb.Name;
                                newitem.Count = 1;
                                Items.Add(newitem);
                            }
                        }
                    }
                }
            }

            if (recurisve)
            {
                foreach (var item in fb.FunctionBlockList.Values)
                {
                    if (item != null)
                    {
                        CreateDataUsedOnVisu(item as FunctionBlockRss, recurisve);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike CreateDataUsedOnVisu, this scans the visualization blocks of the schema's root
        /// block, so every view in the schema. It keeps only objects whose resolved port belongs to
        /// fb itself. With recurisve set, each descendant block repeats the full scan for its own
        /// ports.
        /// </summary>
        public void CreateDataUsedOnVisuForDocu(FunctionBlockRss fb, bool recurisve)
        {
            foreach (var vb in fb.Schema.FunctionBlock.VisualizationBlocks)
            {
                foreach (var vi in vb.VisualizationItems)
                {
                    foreach (var oi in vi.AssignedObjects)
                    {
                        var pb = fb.Schema.FunctionBlock.FindPortRecursive(oi.FBAddress, oi.FunctionBlockGuid);

                        if (pb != null)
                        {
                            if (pb.FunctionBlock.Guid == fb.Guid) //nur die Objekte berücksichtigen, auf die die Funktion fb zugreift!
                            {
                                var item = Items.FirstOrDefault(x => x.FBAddress == pb.FunctionBlock.Address && x.View == vb.Name);
                                if (item != null)
                                {
                                    item.Count++;
                                }
                                else
                                {
                                    var newitem = new ListDisplayItem();
                                    newitem.FB = pb.FunctionBlock.Name;
                                    newitem.Port = pb.DisplayCustomPortNameFB;
                                    newitem.View = vb.Name;
                                    newitem.Count = 1;
                                    Items.Add(newitem);
                                }
                            }
                        }
                    }
                }
            }

            if (recurisve)
            {
                foreach (var item in fb.FunctionBlockList.Values)
                {
                    if (item != null)
                    {
                        CreateDataUsedOnVisuForDocu(item as FunctionBlockRss, recurisve);
                    }
                }
            }
        }

        /// <summary>
        /// Erstellt die übersichtsdaten aller Betriebsmode fähigen PortConnectoren
        /// </summary>
        /// <param name="fb"></param>
        public void CreateDataModusChangeable(FunctionBlockRss fb)
        {
            // Recurses into child blocks by default.
            CreateDataModusChangeable(fb, true);
        }

        /// <summary>
        /// A block with fewer than two entries in ModeInfoList adds nothing, but its children are
        /// still visited when recurisve is set. Each connector with IsModusConfigurated yields one
        /// row per mode, in the order of ModeInfoList.Values. Each row holds the mode name, block,
        /// port, connector label and the value for that mode.
        /// </summary>
        public void CreateDataModusChangeable(FunctionBlockRss fb, bool recurisve)
        {
            if (fb.ModeInfoList.Count > 1)
            {
                foreach (var port in fb.PortListRss.Values)
                {
                    if (port != null)
                    {
                        // timeAdded limits a TimeRange port to one set of time rows. Once
                        // connector 11 or 32 has been written for all modes, the check at the top
                        // of the next iteration stops the walk over that port's remaining
                        // connectors.
                        bool timeAdded = false;
                        foreach (var item in port.PortMfc.ConnectorList.Values)
                        {
                            if (timeAdded)
                            {
                                break;
                            }

                            if (item != null)
                            {
                                if (item.Connector.IsModusConfigurated)
                                {
                                    var conLabel = port.GetConnectorLabel(item.Connector.ConID);
                                    // mi is both the position in ModeInfoList.Values and the mode
                                    // index passed to GetTimeString and GetModusValue. With three
                                    // modes, a configured connector yields rows for 0, 1 and 2.
                                    for (byte mi = 0; mi < fb.ModeInfoList.Count; mi++)
                                    {
                                        var iItem = new ListDisplayItem();
                                        iItem.Modus = fb.ModeInfoList.Values[mi].Name;
                                        iItem.FB = fb.Name;
                                        iItem.Port = port.DisplayCustomPortNameFB;
                                        iItem.Connector = conLabel;

                                        if (port.PortMfc.PortType == PortTypes.TimeRange && (item.Connector.ConID == 11 || item.Connector.ConID == 32))
                                        {
                                            var trp = (TimeRangePort)port;

                                            // The full time string for mode mi stands in for the
                                            // connector value; the cast rests on the TimeRange
                                            // PortType.
                                            iItem.Value = trp.GetTimeString(mi);

                                            timeAdded = true;
                                        }
                                        else
                                        {
                                            // Other connectors show the value stored for mode mi,
                                            // formatted with ToString.
                                            iItem.Value = item.Connector.GetModusValue(mi).Value.ToString();
                                        }

                                        Items.Add(iItem);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (recurisve)
            {
                foreach (var item in fb.FunctionBlockList.Values)
                {
                    if (item != null)
                    {
                        CreateDataModusChangeable(item as FunctionBlockRss, recurisve);
                    }
                }
            }
        }

        /// <summary>
        /// Erstellt die Hardwarezuweisung
        /// </summary>
        /// <param name="fb"></param>
        public void CreateDataHardwareAssignment(FunctionBlockRss fb)
        {
            // Recurses into child blocks by default.
            CreateDataHardwareAssignment(fb, true);
        }

        /// <summary>
        /// Adds one row per non-null port of fb that is a BasicPortBase; other port classes are
        /// left out. A port without a module yields a row carrying only FB and Port. With a module,
        /// the row gets the module type, formatted description, IDs and interface, plus a pin text
        /// worked out in one of three ways depending on the module type.
        /// </summary>
        public void CreateDataHardwareAssignment(FunctionBlockRss fb, bool recurisve)
        {
            foreach (var port in fb.PortListRss.Values)
            {
                if (port != null && port is BasicPortBase)
                {
                    var item1 = (BasicPortBase)port;

                    var item = new ListDisplayItem();
                    item.FB = fb.Name;
                    item.Port = port.DisplayCustomPortNameFB;

                    if (item1.Modul != null)
                    {
                        item.ModulType = item1.Modul.DisplayNameWithOrderNumber;
                        item.Modul = FormatModulDescription(item1.Modul);
                        item.ModulID = item1.Modul.ID;
                        item.Interface = item1.Modul.ConnectionObject.DetailName;
                        item.InterfaceID = item1.Modul.ConnectionObject.ID;

                        if (item1.Modul.ModulType == ModulTypes.FutusProcessModul)
                        {
                            // Hier darf nur eine ganz bestimmte Information rauskommen und für die anderen reicht der standart wert ",?, null"

                            if (((PortBaseMfc)item1.PortMfc).PortType == PortTypes.CpuPID)
                            {
                                // For the two PID port types, the pin text comes from the static
                                // PinAddress helper of the port's class; each cast follows its
                                // PortType check.
                                item.Pin = CpuPIDPort.PinAddress((CpuPIDPort)item1);
                            }
                            else if (((PortBaseMfc)item1.PortMfc).PortType == PortTypes.PID010V)
                            {
                                item.Pin = CpuPID010VPort.PinAddress((CpuPID010VPort)item1);
                            }
                            else
                            {
                                // Other ports on this module type show GetPinFromMAddress plus
                                // one, so a returned 0 is written as "1".
                                item.Pin = (item1.Modul.GetPinFromMAddress(item1.MAddress) + 1).ToString();
                            }
                        }
                        else if(item1.Modul.ModulType == ModulTypes.PFS340MFD || item1.Modul.ModulType == ModulTypes.PFS340MFD3P)
                        {
                            // For these two module types, MAddress is a 1-based index into
                            // AddressAssignment, so MAddress 1 reads element 0. The cast assumes
                            // both module types implement IDynamicPins. An MAddress of 0, or one
                            // past the array, throws.
                            item.Pin = ((IDynamicPins)item1.Modul).AddressAssignment[item1.MAddress - 1].ToString();
                        }
                        else
                        {
                            // Every other module type shows MAddress unchanged.
                            item.Pin = item1.MAddress.ToString();
                        }
                    }

                    // The row is added whether or not a module is assigned.
                    Items.Add(item);
                }
            }

            if (recurisve)
            {
                foreach (var item in fb.FunctionBlockList.Values)
                {
                    if (item != null)
                    {
                        CreateDataHardwareAssignment(item as FunctionBlockRss, recurisve);
                    }
                }
            }
        }

        /// <summary>
        /// Schema-wide hardware assignment that starts from the modules instead of the block tree.
        /// Only ports listed under some module in ModulesRss appear, and the FB name comes from
        /// each port's own FunctionBlock. It also records the module's DisplayAddress, which the
        /// matching export writes as a separate column. There is no recursion and no recurisve
        /// parameter, since the module list already covers the schema.
        /// </summary>
        public void CreateDataHardwareAssignmentPhoenixPrint(SchemaRss schema)
        {
            foreach (var item in schema.ModulesRss.Values)
            {
                // The foreach casts every entry to BasicPortBase. A null entry passes the cast and
                // is skipped below, while an entry of another class throws InvalidCastException.
                foreach (BasicPortBase item1 in item.PortListRss.Values)
                {
                    if (item1 != null)
                    {
                        var item2 = new ListDisplayItem();
                        item2.FB = item1.FunctionBlock.Name;
                        item2.Port = item1.DisplayCustomPortNameFB;

                        // The pin rules repeat those of CreateDataHardwareAssignment, so a change
                        // to one belongs in both.
                        if (item1.Modul != null)
                        {
                            item2.ModulType = item1.Modul.DisplayNameWithOrderNumber;
                            item2.Modul = FormatModulDescription(item1.Modul);
                            item2.ModulID = item1.Modul.ID;
                            item2.ModulAddress = item1.Modul.DisplayAddress;
                            item2.Interface = item1.Modul.ConnectionObject.DetailName;
                            item2.InterfaceID = item1.Modul.ConnectionObject.ID;

                            if (item1.Modul.ModulType == ModulTypes.FutusProcessModul)
                            {
                                // Hier darf nur eine ganz bestimmte Information rauskommen und für die anderen reicht der standart wert ",?, null"

                                if (((PortBaseMfc)item1.PortMfc).PortType == PortTypes.CpuPID)
                                {
                                    item2.Pin = CpuPIDPort.PinAddress((CpuPIDPort)item1);
                                }
                                else if (((PortBaseMfc)item1.PortMfc).PortType == PortTypes.PID010V)
                                {
                                    item2.Pin = CpuPID010VPort.PinAddress((CpuPID010VPort)item1);
                                }
                                else
                                {
                                    item2.Pin = (item1.Modul.GetPinFromMAddress(item1.MAddress) + 1).ToString();
                                }
                            }
                            else if(item1.Modul.ModulType == ModulTypes.PFS340MFD || item1.Modul.ModulType == ModulTypes.PFS340MFD3P)
                            {
                                item2.Pin = ((IDynamicPins)item1.Modul).AddressAssignment[item1.MAddress - 1].ToString();
                            }
                            else
                            {
                                item2.Pin = item1.MAddress.ToString();
                            }
                        }
                        Items.Add(item2);
                    }
                }
            }
        }

        /// <summary>
        /// Erstellung der Bestellliste ()
        /// </summary>
        /// <param name="schema"></param>
        public void CreateDataOrderList(SchemaRss schema)
        {
            // Two of the listed layouts share AddBackbones and the third uses the other backbone
            // builder. For any other Globals.Layout this adds nothing.
            switch (Globals.Layout)
            {
                case CorporateDesign.Torvonix:
                case CorporateDesign.Mec:
                    AddBackbones(schema);
                    break;
                case CorporateDesign.Oblerio:
                    AddBackbonesWago(schema);
                    break;
            }
        }

        private void AddBackbones(SchemaRss schema)
        {
            // Module list used below to add the rows of the modules attached to each interface.
            var existingModules = HWSeriesManager.GetExistingModules(schema);         

            // These flags keep the first interface of certain kinds free of the extra row added
            // for later ones. They are shared by the ComPort, ModBusTcp and ModBusSeriel cases, so
            // the order of schema.Interfaces decides which interface gets the extra row.
            var hasInterfaceModuls = false;
            var hasInterfaces = false;

            // Opening row added for every schema. All fixed rows use Position "-51" or "-53", and
            // the export sorts by Position text, then Name.
            AddItem("-51", "\t\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Core.Texts.3091"));

            // Controller rows depend on schema.Controller: Dione adds three rows, each other
            // listed type adds one, and an unlisted type adds none.
            switch (schema.Controller)
            {
                case ControllerTypes.Nereus:
                    AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Assemble.Texts.565"));
                    break;
                case ControllerTypes.Dione:
                    AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Core.Texts.4054"));
                    AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Assemble.Texts.380"));
                    AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Core.Texts.4081"));
                    break;
                case ControllerTypes.Rhea:
                    AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Assemble.Texts.76") + "(" + Globals.GetResourceValue("Assemble.Texts.77") + ")");
                    break;
                case ControllerTypes.Bert:
                    AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Assemble.Texts.7"));
                    break;
                case ControllerTypes.BertMini:
                    AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Assemble.Texts.6"));
                    break;
                case ControllerTypes.ControllerIO:
                    AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Assemble.Texts.3"));
                    break;
                case ControllerTypes.TorvonixController:
                    AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Assemble.Texts.471"));
                    break;
            }

            // Interfaces are taken in the order of schema.Interfaces.Values, which matters for the
            // flags above.
            var intcollect = schema.Interfaces.Values.ToArray();
            for (int i = 0; i < intcollect.Length; i++)
            {
                var comInterface = intcollect[i];

                switch (comInterface.Type)
                {
                    #region CommunincationTypesCase

                    #region Unknown
                    case CommunicationInterfaceTypes.Unknown:
                    case CommunicationInterfaceTypes.ComPort:
                        // On a controller other than Dione or Nereus, the first such interface
                        // only sets hasInterfaces. A later one then either sets
                        // hasInterfaceModuls, once, for the one controller type tested inside, or
                        // adds the extra row. On Dione and Nereus, every such interface goes
                        // straight to the inner test.
                        if (hasInterfaces || schema.Controller == ControllerTypes.Dione || schema.Controller == ControllerTypes.Nereus)
                        {
                            if (!hasInterfaceModuls && schema.Controller == ControllerTypes.TorvonixController)
                            {
                                hasInterfaceModuls = true;
                            }
                            else
                            {
                                AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Core.Texts.6008"));
                            }
                        }
                        else
                        {
                            hasInterfaces = true;
                        }
                        // Modules whose interface has the same type are listed in HAddress order,
                        // followed by two closing rows. Matching is by interface type, so two
                        // interfaces of the same type each list the modules of both.
                        AddItem(existingModules.Where(x => x.ConnectionObject.ComInterface != null && x.ConnectionObject.ComInterface.Type == comInterface.Type).OrderBy(x => x.HAddress).ToList());
                        AddItem("-53", Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Core.Texts.3091"));
                        AddItem("-53", Globals.GetResourceValue("Core.Texts.3042") + " " + Globals.GetResourceValue("Core.Texts.5373"), string.Empty);
                        break;
                    #endregion

                    #region RS485
                    case CommunicationInterfaceTypes.RS485:
                        // RS485 adds an optional controller-specific row, then one of two rows
                        // depending on whether the controller is Nereus.
                        if (schema.Controller == ControllerTypes.Dione)
                        {
                            AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Core.Texts.4054"));
                        }
                        if (schema.Controller == ControllerTypes.Rhea || schema.Controller == ControllerTypes.Bert || schema.Controller == ControllerTypes.BertMini)
                        {
                            AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Core.Texts.5425"));
                        }
                        if (schema.Controller == ControllerTypes.Nereus)
                        {
                            AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Assemble.Texts.419"));
                        }
                        else
                        {
                            AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Assemble.Texts.476"));
                        }
                        break;
                    #endregion

                    #region PFC100
                    case CommunicationInterfaceTypes.PFC100:
                        AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Assemble.Texts.76") + "(" + Globals.GetResourceValue("Assemble.Texts.77") + ")");
                        break;
                    #endregion

                    #region ModBusTcp
                    case CommunicationInterfaceTypes.ModBusTcp:
                        // On controllers other than Dione and Nereus, the first ModBusTcp
                        // interface only sets hasInterfaceModuls. Later ones, or any on those two
                        // controllers, add the extra row.
                        if (hasInterfaceModuls || schema.Controller == ControllerTypes.Dione || schema.Controller == ControllerTypes.Nereus)
                        {
                            AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Core.Texts.6008"));
                        }
                        else
                        {
                            hasInterfaceModuls = true;
                        }
                        break;
                    #endregion

                    #region PFC200
                    case CommunicationInterfaceTypes.PFC200:
                        AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + "PFC200");
                        break;
                    #endregion

                    #region ModBusSeriel
                    case CommunicationInterfaceTypes.ModBusSeriel:
                        // ModBusSeriel shares the flag without a controller test, so after a
                        // ModBusTcp interface has set it, every ModBusSeriel interface adds the
                        // row.
                        if (hasInterfaceModuls)
                        {
                            AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Core.Texts.6008"));
                        }
                        else
                        {
                            hasInterfaceModuls = true;
                        }
                        break;
                    #endregion

                    #region Emonscan
                    case CommunicationInterfaceTypes.EmonScan:
                        AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Core.Texts.4085"));
                        break;
                    #endregion

                    #region AnalogIP
                    case CommunicationInterfaceTypes.AnalogIP:
                        AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Assemble.Texts.117"));
                        break;
                    #endregion

                    #region Bacnet
                    case CommunicationInterfaceTypes.BACnet:
                        // BACnet adds the same optional controller-specific rows as RS485 before
                        // its own row.
                        if (schema.Controller == ControllerTypes.Dione)
                        {
                            AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Core.Texts.4054"));
                        }
                        if (schema.Controller == ControllerTypes.Rhea || schema.Controller == ControllerTypes.Bert || schema.Controller == ControllerTypes.BertMini)
                        {
                            AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Core.Texts.5425"));
                        }
                        AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Core.Texts.4077"));
                        break;
                    #endregion

                    #region PFC
                    case CommunicationInterfaceTypes.PFC:
                        AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Assemble.Texts.173"));
                        break;
                    #endregion

                    #endregion
                }
            }
        }

        /// <summary>
        /// Builds the order list for the remaining layout. Interfaces are regrouped into a fixed
        /// order by type: ControllerA first, then RS485IO, Gateway and ComPortRadioW, then the
        /// remaining listed types in their original relative order. Interfaces of types not named
        /// in these queries are dropped. Each interface then adds rows according to its type.
        /// </summary>
        private void AddBackbonesWago(SchemaRss schema)
        {
            var existingModules = HWSeriesManager.GetExistingModules(schema);

            var interfaces = new List<CommunicationInterface>();
            interfaces.AddRange(schema.Interfaces.Values.Where(x => x.Type == CommunicationInterfaceTypes.ControllerA));
            interfaces.AddRange(schema.Interfaces.Values.Where(x => x.Type == CommunicationInterfaceTypes.RS485IO));
            interfaces.AddRange(schema.Interfaces.Values.Where(x => x.Type == CommunicationInterfaceTypes.Gateway));
            interfaces.AddRange(schema.Interfaces.Values.Where(x => x.Type == CommunicationInterfaceTypes.ComPortRadioW));
            interfaces.AddRange(schema.Interfaces.Values.Where(x => x.Type == CommunicationInterfaceTypes.PFC100 || x.Type == CommunicationInterfaceTypes.EmonScan || x.Type == CommunicationInterfaceTypes.AnalogIP || x.Type == CommunicationInterfaceTypes.BACnet || x.Type == CommunicationInterfaceTypes.PFC));

            #region für den Assemble Block

            foreach (var comInterface in interfaces)
            {
                // Number of modules attached to an interface of the same type. It repeats a
                // per-module row, so three modules give three identical rows.
                var moduleCount = existingModules.Count(x => x.ConnectionObject.ComInterface != null && x.ConnectionObject.ComInterface.Type == comInterface.Type);

                switch (comInterface.Type)
                {
                    #region CommunincationTypesCase

                    #region ControllerA
                    case CommunicationInterfaceTypes.ControllerA:
                        AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("SDK.Texts.3196"));
                        for (int i = 0; i < moduleCount; i++)
                        {
                            AddItem("-51", "\t" + Globals.GetResourceValue("Assemble.Texts.3926"), string.Empty);
                        }
                        // The presence of any RS485IO interface takes priority over the two
                        // controller-type branches below; those are tested only when there is
                        // none.
                        if (interfaces.Count(x => x.Type == CommunicationInterfaceTypes.RS485IO) > 0)
                        {
                            AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Assemble.Texts.3193"));
                            AddItem("-51", "\t" + Globals.GetResourceValue("Assemble.Texts.3193"), string.Empty);
                            // Which text is added depends on whether an SmsPort exists anywhere in
                            // the schema's block tree.
                            if (schema.FunctionBlock.FindPortsRecursive<SmsPort>().Count > 0)
                            {
                                AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Assemble.Texts.119"));
                            }
                            else
                            {
                                AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Assemble.Texts.118"));
                            }
                            AddItem("-51", "\t" + Globals.GetResourceValue("Assemble.Texts.118"), string.Empty);
                        }
                        else if (schema.Controller == ControllerTypes.PFC100)
                        {
                            AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Assemble.Texts.76") + "(" + Globals.GetResourceValue("Assemble.Texts.77") + ")");
                            AddItem("-51", "\t" + Globals.GetResourceValue("Assemble.Texts.3"), string.Empty);
                        }
                        else if (schema.Controller == ControllerTypes.PFC200)
                        {
                            if (schema.FunctionBlock.FindPortsRecursive<SmsPort>().Count > 0)
                            {
                                AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Assemble.Texts.119"));
                            }
                            else
                            {
                                AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Assemble.Texts.118"));
                            }
                            AddItem("-51", "\t" + Globals.GetResourceValue("Assemble.Texts.118"), string.Empty);
                        }
                        // The modules follow in HAddress order, then two closing rows with
                        // Position "-53".
                        AddItem(existingModules.Where(x => x.ConnectionObject.ComInterface != null && x.ConnectionObject.ComInterface.Type == comInterface.Type).OrderBy(x => x.HAddress).ToList());
                        AddItem("-53", Globals.GetResourceValue("Core.Texts.3042") + " " + Globals.GetResourceValue("Core.Texts.4055"), "\t" + Globals.GetResourceValue("Core.Texts.3091"));
                        AddItem("-53", Globals.GetResourceValue("Core.Texts.3042") + " " + Globals.GetResourceValue("Core.Texts.5373"), string.Empty);
                        break;
                    #endregion

                    #region RS485IO
                    case CommunicationInterfaceTypes.RS485IO:
                        AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("SDK.Texts.3196"));
                        for (int i = 0; i < moduleCount; i++)
                        {
                            AddItem("-51", "\t" + Globals.GetResourceValue("Assemble.Texts.3926"), string.Empty);
                        }
                        AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Assemble.Texts.476"));
                        AddItem(existingModules.Where(x => x.ConnectionObject.ComInterface != null && x.ConnectionObject.ComInterface.Type == comInterface.Type).OrderBy(x => x.HAddress).ToList());
                        AddItem("-53", Globals.GetResourceValue("Core.Texts.3042") + " " + Globals.GetResourceValue("Core.Texts.4055"), "\t" + Globals.GetResourceValue("Core.Texts.3091"));
                        AddItem("-53", Globals.GetResourceValue("Core.Texts.3042") + " " + Globals.GetResourceValue("Core.Texts.5373"), string.Empty);
                        break;
                    #endregion

                    #region Gateway
                    case CommunicationInterfaceTypes.Gateway:
                        AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("SDK.Texts.3196"));
                        AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.3042"), "\t" + Globals.GetResourceValue("Core.Texts.4056"));
                        break;
                    #endregion

                    #region ComPortRadioW
                    case CommunicationInterfaceTypes.ComPortRadioW:
                        // Radio interfaces add only their modules and one closing row.
                        AddItem(existingModules.Where(x => x.ConnectionObject.ComInterface != null && x.ConnectionObject.ComInterface.Type == comInterface.Type).OrderBy(x => x.HAddress).ToList());
                        AddItem("-53", Globals.GetResourceValue("Core.Texts.3042") + " " + Globals.GetResourceValue("Core.Texts.5373"), string.Empty);
                        break;
                    #endregion

                    #region PFC100
                    case CommunicationInterfaceTypes.PFC100:
                        // The remaining types each add a single row with an empty order-number
                        // column.
                        AddItem("-51", "\t" + Globals.GetResourceValue("Assemble.Texts.76"), string.Empty);
                        break;
                    #endregion

                    #region Emonscan
                    case CommunicationInterfaceTypes.EmonScan:
                        AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.4085"), string.Empty);
                        break;
                    #endregion

                    #region AnalogIP
                    case CommunicationInterfaceTypes.AnalogIP:
                        AddItem("-51", "\t" + Globals.GetResourceValue("Assemble.Texts.117"), string.Empty);
                        break;
                    #endregion

                    #region Bacnet
                    case CommunicationInterfaceTypes.BACnet:
                        AddItem("-51", "\t" + Globals.GetResourceValue("Core.Texts.4077"), string.Empty);
                        break;
                    #endregion

                    #region PFC
                    case CommunicationInterfaceTypes.PFC:
                        AddItem("-51", "\t" + Globals.GetResourceValue("Assemble.Texts.173"), string.Empty);
                        break;
                    #endregion

                    #endregion
                }
            }

            #endregion
        }

        /// <summary>
        /// Turns modules into order-list rows and skips two controller module types. Position is
        /// the module's DisplayAddress, and the description includes the name of the module's
        /// interface. It reads ConnectionObject.ComInterface without a null check, so callers pass
        /// only modules filtered on a non-null ComInterface, as the queries above do.
        /// </summary>
        private void AddItem(List<ModulDummy> list)
        {
            foreach (var item in list)
            {
                if (item.Type != ModulTypes.PFS310MFDController && item.Type != ModulTypes.PFS310MFD3PController)
                {
                    string cartDescription;
                    string OrderNumber = item.OrderNumber;
                    if (!string.IsNullOrEmpty(OrderNumber))
                    {
                        // A non-empty order number gets a "; " prefix, so "123" becomes "; 123".
                        OrderNumber = "; " + OrderNumber;
                    }

                    if (item.Type == ModulTypes.UniversalModulMFC)
                    {
                        // For these two module types, the order number is replaced by a resource
                        // text without the prefix, even when the module had no number.
                        OrderNumber = Globals.GetResourceValue("Core.Texts.5343");
                    }
                    else if (item.Type ==ModulTypes.PFS620UMFC)
                    {
                        OrderNumber = Globals.GetResourceValue("Core.Texts.5334");
                    }

                    if (string.IsNullOrEmpty(OrderNumber))
                    {
                        // With no order number, the description is the tab-separated address,
                        // name, interface name and a fixed resource label.
                        cartDescription = string.Format("\t{0} \t {1} \t {2} \t {3}", item.DisplayAddress, item.DisplayName, item.ConnectionObject.ComInterface.DetailName, Globals.GetResourceValue("Assemble.Texts.1890"));
                    }
                    else if (Globals.Layout == CorporateDesign.Oblerio)
                    {

                        if (item.Type == ModulTypes.PFS004Q1 || item.Type == ModulTypes.PFS340MFD3P || item.Type == ModulTypes.PFS004Q2 || item.Type == ModulTypes.PFS620UMFCF)
                        {
                            cartDescription = string.Format("{0} {1} \t {2} \t {3} \u00AC{4} \t {5}", Globals.GetResourceValue("Assemble.Texts.3926"), item.DisplayAddress, item.DisplayName, OrderNumber, item.ConnectionObject.ComInterface.DetailName, Globals.GetResourceValue("Assemble.Texts.1890"));
                        }
                        else
                        {
                            cartDescription = string.Format("{0} {1} \t {2} \t {3} \u00AC{4} \t {5}", Globals.GetResourceValue("Assemble.Texts.3926"), item.DisplayAddress, item.DisplayName, OrderNumber, item.ConnectionObject.ComInterface.DetailName, Globals.GetResourceValue("Assemble.Texts.1890"));
                        }
                    }
                    else
                    {
                        cartDescription = string.Format("{0} {1} \t {2} \t {3} \u00AC{4} \t {5}", Globals.GetResourceValue("Assemble.Texts.3926"), item.DisplayAddress, item.DisplayName, OrderNumber, item.ConnectionObject.ComInterface.DetailName, Globals.GetResourceValue("Assemble.Texts.1890"));
                    }
                    // Trim removes only surrounding whitespace, so a prefixed number reaches the
                    // order-number column as "; 123".
                    AddItem(item.DisplayAddress, cartDescription, OrderNumber.Trim());
                }
            }
        }

        private void AddItem(string item1, string item2, string item3)
        {
            var item = new ListDisplayItem();
            // Position is the first export column and the primary sort key of
            // GetExportDataOrderList.
            item.Position = item1;
            item.Name = item2;
            item.OrderNumber = item3;
            Items.Add(item);
        }

        /// <summary>
        /// Builds the module text for hardware-assignment rows. With an order number, the text is a
        /// resource label, the address, the name and the wrapped number. For example, number 42 is
        /// wrapped as "; 42" in one layout and as " / Bestellnummer: 42 / " in the others. Without
        /// a number, the result is the address and name separated by a tab.
        /// </summary>
        private string FormatModulDescription(ModulBase modul)
        {
            var OrderNumber = modul.OrderNumber;
            if (!string.IsNullOrEmpty(OrderNumber))
            {
                if (Globals.Layout == CorporateDesign.Oblerio)
                {
                    OrderNumber = "; " + OrderNumber;
                }
                else
                {
                    OrderNumber = " / Bestellnummer: " + OrderNumber + " / ";
                }
            }
            string result;
            if (string.IsNullOrEmpty(OrderNumber))
            {
                result = string.Format("{0} \t {1}", modul.DisplayAddress, modul.DisplayName);
            }
            else if (Globals.Layout == CorporateDesign.Oblerio)
            {
                result = string.Format("{0} {1} \t {2} \t{3}", Globals.GetResourceValue("Assemble.Texts.3926"), modul.DisplayAddress, modul.DisplayName, OrderNumber);
            }
            else
            {
                result = string.Format("{0} {1} \t {2} \t{3}", Globals.GetResourceValue("Assemble.Texts.3926"), modul.DisplayAddress, modul.DisplayName, OrderNumber);
            }            
            return result;
        }
        #endregion Methods

        // Anzeige des Datagrids

        #region Exports

        public List<List<string>> GetExportDataConstantValues(ConstantTypes type, bool removeLineBreaks)
        {
            // The first row is the header, built to match the columns each data row receives for
            // the given type, so both parts must be changed together. Data rows follow in Items
            // order. The caller passes the type that filled Items, because several columns read
            // fields that only that type's filter sets.
            var result = new List<List<string>>();
            var list1 = new List<string>();
            // The FB column is present unless ExcludeFB is set. The BacnetObjects layout below has
            // no FB column at all.
            if (!this.ExcludeFB)
            {
                list1.Add(Globals.GetResourceValue("Core.Texts.3097")); // "FB"
            }
            list1.Add(Globals.GetResourceValue("Core.Texts.1796")); // "Port"
            list1.Add(Globals.GetResourceValue("Assemble.Texts.139")); // "Konfigurationsart"
            list1.Add(Globals.GetResourceValue("Assemble.Texts.457")); // "Inhalt (Wert)"
            if (type == ConstantTypes.Constant || type == ConstantTypes.Time || type == ConstantTypes.Freigaben)
            {
                list1.Add(Globals.GetResourceValue("Assemble.Texts.1796")); // "Extern änderbar"
            }
            if (type == ConstantTypes.Input)
            {
                list1.Add(Globals.GetResourceValue("Assemble.Texts.428")); // "Kalibrierung"
                list1.Add(Globals.GetResourceValue("Assemble.Texts.390")); // "Bus-Abfrageintervall in ms"
                list1.Add(Globals.GetResourceValue("Assemble.Texts.377")); // "Alarm max"
                list1.Add(Globals.GetResourceValue("Assemble.Texts.376")); // "Alarm min"
            }
            if (type == ConstantTypes.Output)
            {
                list1.Add(Globals.GetResourceValue("Assemble.Texts.3066")); // "Laufzeit"
                list1.Add(Globals.GetResourceValue("Assemble.Texts.3067")); // "Ruhezeit"
            }
            if (type == ConstantTypes.Message)
            {
                list1.Add(Globals.GetResourceValue("Assemble.Texts.5359")); // "Text"
            }
            if (type == ConstantTypes.Network)
            {
                list1.Add(Globals.GetResourceValue("Assemble.Texts.3068")); // "Host(en)"
                list1.Add(Globals.GetResourceValue("Assemble.Texts.3069")); // "Port"
                list1.Add(Globals.GetResourceValue("Assemble.Texts.5301")); // "RxPort"
            }
            if (type == ConstantTypes.BusSlaves)
            {
                list1.Add(Globals.GetResourceValue("Assemble.Texts.505")); // "Register"
            }
            if (type == ConstantTypes.BacnetObjects)
            {
                // BacnetObjects, StatisticIntervals and SaveToFlash discard the header built so
                // far and use their own layouts.
                list1.Clear();
                list1.Add(Globals.GetResourceValue("Assemble.Texts.1887")); // "Objekttyp"
                list1.Add(Globals.GetResourceValue("Assemble.Texts.1881")); // "Instanz"
                list1.Add(Globals.GetResourceValue("Assemble.Texts.17")); // "Name"
                list1.Add(Globals.GetResourceValue("Assemble.Texts.326")); // "Min"
                list1.Add(Globals.GetResourceValue("Assemble.Texts.327")); // "Max"
                list1.Add(Globals.GetResourceValue("Assemble.Texts.1761")); // "Nachkommastellen"
            }
            if (type == ConstantTypes.StatisticIntervals)
            {
                list1.Clear();
                if (!this.ExcludeFB)
                {
                    list1.Add(Globals.GetResourceValue("Core.Texts.3097")); // "FB"
                }
                list1.Add(Globals.GetResourceValue("Core.Texts.1796")); // "Port"
                list1.Add(Globals.GetResourceValue("Assemble.Texts.715")); //Anschluss
                string milliSec = Globals.GetResourceValue("Assemble.Texts.5908");
                // Schemas with a SerializeVersion below 9 get a different unit text for the
                // interval column.
                if ((byte)Globals.CurrentSchema.SerializeVersion < 9)
                {
                    milliSec = Globals.GetResourceValue("Assemble.Texts.2937");

                }
                // The header text and the unit are joined with a semicolon into a single cell.
                list1.Add(Globals.GetResourceValue("Assemble.Texts.123") + ";" + milliSec); //Intervall in Millisekunden
            }
            if (type == ConstantTypes.SaveToFlash)
            {
                list1.Clear();
                if (!this.ExcludeFB)
                {
                    list1.Add(Globals.GetResourceValue("Core.Texts.3097")); // "FB"
                }
                list1.Add(Globals.GetResourceValue("Core.Texts.1796")); // "Port"
                list1.Add(Globals.GetResourceValue("Assemble.Texts.715")); //Anschluss
            }
            result.Add(list1);
            foreach (var item in this.Items)
            {
                var inner = new List<string>();
                if (!this.ExcludeFB)
                {
                    inner.Add(item.FB);
                }
                inner.Add(item.Port);
                // ConfigType stays unset when DesignerTypes had no entry for the port.
                inner.Add(item.ConfigType);
                // The exported text only: the items keep their lines for the display. With
                // removeLineBreaks the lines run together with no separator, otherwise they are
                // joined with ", ".
                string value = item.Value;
                if (removeLineBreaks && type == ConstantTypes.Time)
                {
                    value = value.Replace("\r\n", string.Empty);
                }
                else if (type == ConstantTypes.Time)
                {
                    value = value.Replace("\r\n", ", ");

                }
                inner.Add(value);
                if (type == ConstantTypes.Constant || type == ConstantTypes.Time || type == ConstantTypes.Freigaben)
                {
                    // Written from the flag taken from pb.Current when the row was built.
                    if (item.IsExternChangeable)
                    {
                        inner.Add(Globals.GetResourceValue("Core.Texts.1736")); // "Ja"
                    }
                    else
                    {
                        inner.Add(Globals.GetResourceValue("Core.Texts.1737")); // "Nein"
                    }
                }
                if (type == ConstantTypes.Input)
                {
                    inner.Add(item.Kalibrierung);
                    inner.Add(item.AbfrageInterval);
                    inner.Add(item.AlarmMax);
                    inner.Add(item.AlarmMin);
                }
                if (type == ConstantTypes.Output)
                {
                    inner.Add(item.ABSLaufzeit);
                    inner.Add(item.ABSStehzeit);
                }

                if (type == ConstantTypes.Message)
                {
                    // Like the time value above, only the exported text is joined.
                    if (removeLineBreaks)
                    {
                        inner.Add(item.Message.Replace("\r\n", string.Empty));
                    }
                    else
                    {
                        inner.Add(item.Message.Replace("\r\n", ", "));
                    }
                }

                if (type == ConstantTypes.Network)
                {
                    inner.Add(item.NetHost);
                    inner.Add(item.NetPort);
                    inner.Add(item.NetRcvPort);
                }
                if (type == ConstantTypes.BusSlaves)
                {
                    inner.Add(item.RegisterID);
                }

                if (type == ConstantTypes.BacnetObjects)
                {
                    // Each data row layout replaced here mirrors the header replaced above for the
                    // same type.
                    inner.Clear();
                    inner.Add(item.ObjectType);
                    inner.Add(item.ObjectID);
                    inner.Add(item.Port);
                    inner.Add(item.Min);
                    inner.Add(item.Max);
                    inner.Add(item.DecimalPlaces);
                }
                if (type == ConstantTypes.StatisticIntervals)
                {
                    inner.Clear();

                    if (!this.ExcludeFB)
                    {
                        inner.Add(item.FB);
                    }

                    inner.Add(item.Port);
                    inner.Add(item.Connector);
                    // A value of -1 here stands for a history interval of uint.MaxValue.
                    inner.Add(item.StatisticInterval.ToString());
                }
                if (type == ConstantTypes.SaveToFlash)
                {
                    inner.Clear();

                    if (!this.ExcludeFB)
                    {
                        inner.Add(item.FB);
                    }

                    inner.Add(item.Port);
                    inner.Add(item.Connector);

                }
                result.Add(inner);
            }
            return result;
        }

        public List<List<string>> GetExportDataConstantValues(ConstantTypes type)
        {
            // Keeps the line breaks of Time and Message values as ", " separators.
            return GetExportDataConstantValues(type, false);
        }

        /// <summary>
        /// Pairs with CreateDataChangeableByVisu: an optional FB column, then the port and
        /// connector label.
        /// </summary>
        public List<List<string>> GetExportDataChangeableByVisu()
        {
            var result = new List<List<string>>();
            var list1 = new List<string>();
            if (!this.ExcludeFB)
            {
                list1.Add(Globals.GetResourceValue("Core.Texts.3097")); // "FB"
            }
            list1.Add(Globals.GetResourceValue("Core.Texts.1796")); // "Port"
            list1.Add(Globals.GetResourceValue("Assemble.Texts.715")); // "Anschluss"
            result.Add(list1);
            foreach (var item in this.Items)
            {
                var inner = new List<string>();
                if (!this.ExcludeFB)
                {
                    inner.Add(item.FB);
                }
                inner.Add(item.Port);
                inner.Add(item.Connector);
                result.Add(inner);
            }
            return result;
        }

        /// <summary>
        /// Pairs with both UsedOnVisu builders. The view name leads each row and Count is written
        /// as text.
        /// </summary>
        public List<List<string>> GetExportDataUsedOnVisu()
        {
            var result = new List<List<string>>();
            var list1 = new List<string>();
            list1.Add(Globals.GetResourceValue("Core.Texts.4080")); // "Visu"
            if (!this.ExcludeFB)
            {
                list1.Add(Globals.GetResourceValue("Core.Texts.3097")); // "FB"
            }
            list1.Add(Globals.GetResourceValue("Core.Texts.1796")); // "Port"
            list1.Add(Globals.GetResourceValue("Assemble.Texts.189")); // "Anzahl"
            result.Add(list1);
            foreach (var item in this.Items)
            {
                var inner = new List<string>();
                inner.Add(item.View);
                if (!this.ExcludeFB)
                {
                    inner.Add(item.FB);
                }
                inner.Add(item.Port);
                inner.Add(item.Count.ToString());
                result.Add(inner);
            }
            return result;
        }

        /// <summary>
        /// Pairs with CreateDataModusChangeable: one row per connector and mode, in the order they
        /// were built.
        /// </summary>
        public List<List<string>> GetExportDataModusChangeable()
        {
            var result = new List<List<string>>();
            var list1 = new List<string>();
            if (!this.ExcludeFB)
            {
                list1.Add(Globals.GetResourceValue("Core.Texts.3097")); // "FB"
            }
            list1.Add(Globals.GetResourceValue("Core.Texts.1796")); // "Port"
            list1.Add(Globals.GetResourceValue("Assemble.Texts.715")); // "Anschluss"
            list1.Add(Globals.GetResourceValue("Assemble.Texts.387")); // "Betriebsmodus"
            list1.Add(Globals.GetResourceValue("Assemble.Texts.457")); // "Inhalt (Wert)"
            result.Add(list1);
            foreach (var item in this.Items)
            {
                var inner = new List<string>();
                if (!this.ExcludeFB)
                {
                    inner.Add(item.FB);
                }
                inner.Add(item.Port);
                inner.Add(item.Connector);
                inner.Add(item.Modus);
                inner.Add(item.Value);
                result.Add(inner);
            }
            return result;
        }

        /// <summary>
        /// Rows are sorted by interface text, then module description, so ports on the same module
        /// stay together whatever order the block walk produced.
        /// </summary>
        public List<List<string>> GetExportDataHardwareAssignment()
        {
            var result = new List<List<string>>();
            var list1 = new List<string>();
            list1.Add(Globals.GetResourceValue("Assemble.Texts.1890")); // "Schnittstelle"
            list1.Add(Globals.GetResourceValue("Assemble.Texts.2360")); // "Steckplatz"
            list1.Add(Globals.GetResourceValue("Assemble.Texts.1905")); // "(Ein-)Ausgang"
            list1.Add(Globals.GetResourceValue("Core.Texts.3097")); // "FB"
            list1.Add(Globals.GetResourceValue("Core.Texts.1796")); // "Port"
            result.Add(list1);

            foreach (var item in Items.OrderBy(x => x.Interface).ThenBy(y => y.Modul))
            {
                var inner = new List<string>();
                inner.Add(item.Interface);
                inner.Add(item.Modul);
                inner.Add(item.Pin);
                inner.Add(item.FB);
                inner.Add(item.Port);
                result.Add(inner);
            }

            return result;
        }

        /// <summary>
        /// Rows are not sorted and keep the order in which the schema-wide hardware builder added
        /// them. InterfaceID and ModulID are written as text.
        /// </summary>
        public List<List<string>> GetExportDataHardwareAssignmentPhoenixPrint()
        {
            var result = new List<List<string>>();
            var list1 = new List<string>();
            list1.Add(Globals.GetResourceValue("Assemble.Texts.1890")); //schnittstelle
            list1.Add(Globals.GetResourceValue("Assemble.Texts.1890") + Globals.GetResourceValue("Core.Texts.2995")); // "Schnittstelle ID"
            list1.Add(Globals.GetResourceValue("Assemble.Texts.2360")); //steckplatz
            list1.Add(Globals.GetResourceValue("Assemble.Texts.2360") + Globals.GetResourceValue("Core.Texts.2995"));//"Bus Ebene"
            list1.Add(Globals.GetResourceValue("Assemble.Texts.2360") + Globals.GetResourceValue("Assemble.Texts.2485"));//"Steckplatz ID"
            list1.Add(Globals.GetResourceValue("Assemble.Texts.1905"));//"(Ein-)Ausgang"
            list1.Add(Globals.GetResourceValue("Core.Texts.3097")); // "FB"
            list1.Add(Globals.GetResourceValue("Core.Texts.1796")); // "Port"
            result.Add(list1);

            foreach (var item in Items)
            {
                var inner = new List<string>();
                inner.Add(item.Interface);
                inner.Add(item.InterfaceID.ToString());
                inner.Add(item.Modul);
                inner.Add(item.ModulID.ToString());
                inner.Add(item.ModulAddress);
                inner.Add(item.Pin);
                inner.Add(item.FB);
                inner.Add(item.Port);
                result.Add(inner);
            }
            return result;
        }

        /// <summary>
        /// Rows are ordered by Position text, then Name, using the default string comparer. The
        /// fixed rows at "-51" and "-53" and the module rows keyed by DisplayAddress therefore
        /// interleave by text comparison, not by insertion order.
        /// </summary>
        public List<List<string>> GetExportDataOrderList()
        {
            var result = new List<List<string>>();
            var list1 = new List<string>();
            list1.Add(Globals.GetResourceValue("Assemble.Texts.5298")); // "Modularität"
            list1.Add(Globals.GetResourceValue("Assemble.Texts.5300")); // Backbone
            result.Add(list1);
            foreach (var item in this.Items.OrderBy(x => x.Position).ThenBy(x => x.Name))
            {
                var inner = new List<string>();
                inner.Add(item.Position);
                inner.Add(item.Name);
                result.Add(inner);
            }
            return result;
        }

        #endregion Exports
    }
}
