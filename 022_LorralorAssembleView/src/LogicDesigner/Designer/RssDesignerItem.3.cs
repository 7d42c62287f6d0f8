/*
 * Builds the property rows that the designer shows for the port behind this item. It first tears
 * down the previous rows, then walks a long chain of sections. Each section decides from the
 * port's runtime type, its PortMfc port type and config type, the schema's SerializeVersion and
 * Config.FullModus whether to create a row. Every row is wrapped in an RssDesignerItemControls
 * entry, tagged with a host panel name and a localized group header, and appended to
 * PropertyControls. Handlers push edits back into the port model, and model change events are
 * subscribed so the controls can follow. The method ends by redisplaying the rows when this item
 * is the canvas's current item.
 */
namespace Lorralor.Assemble.View.LogicDesigner.Designer
{
    #region Usings

    using DevComponents.WpfEditors;
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Threading;


    using Lorralor.Assemble.Model.Common;
    using Lorralor.Assemble.Model.Connect;
    using Lorralor.Assemble.Model.Ports;
    using Lorralor.Assemble.View.Common;
    using Lorralor.Assemble.ViewModel.Common;
    using Lorralor.Assemble.ViewModel.Common.Designer;
    using Lorralor.Assemble.ViewModel.Ports;
    using Core.Controls.Wpf.PropertyGrid.Attributes;
    using Lorralor.Core;
    using System.Windows.Input;
    using Lorralor.Assemble.ViewModel.Ports.Extensions;
    using DevComponents.WPF.Controls;
    using System.Drawing;
    using Lorralor.Assemble.Model.Ports.Extensions;
    using System.ComponentModel;
    using Lorralor.Assemble.ViewModel.Ports.Logic;
    using Lorralor.Core.Designer;
    using Lorralor.Assemble.Model.Ports.Logic;
    using Lorralor.Assemble.ViewModel.Ports.Torvonix;
    using Lorralor.Assemble.ViewModel.Ports.Wago;

    #endregion
    #region Public Classes

    public partial class RssDesignerItem : DesignerItem, IDisposable, INotifyPropertyChanged
    {
        #region Private Methods

        /// <summary>
        /// Rebuilds the whole property row set from the current Port. The result reaches the rest
        /// of the class through PropertyControls and through the control fields assigned here
        /// (descriptionBox, firstCheckBox, connectorCountInput, configComboBox and so on). The
        /// event handlers subscribed below use those fields. The sections run in a fixed order, and
        /// that order is the order in which rows are appended within each host panel.
        /// </summary>
        private void BuildPropertyControls()
        {
            // The three teardown helpers run before anything else, including before the null-port
            // check. A call with no port, or one made while the schema is disposing, still leaves
            // the item with its previous controls removed rather than showing stale rows.
            DetachEventHandlers();
            ClearPropertyControls();
            ReleaseControls();

            // Nothing is built without a port. Nothing is built while the current schema is
            // disposing either, because every section below reads Port and Globals.CurrentSchema.
            if (Port == null || Globals.CurrentSchema.IsDisposing)
                return;

            // The port's own PropertyChanged notifications are routed to OnPortPropertyChanged.
            // The subscription is made only after the early return, so an item that builds no rows
            // does not subscribe.
            Port.PropertyChanged += OnPortPropertyChanged;

            #region Init - Variables

            // These pairs are the grouping keys used by every row: a fixed panel name and a
            // localized header read from resources. The Port group holds general settings and
            // Port-DesignerValues holds type-specific settings. The input, output and isolated
            // groups receive connector rows and the delay and simulator rows. The three connector
            // names are plain locals, not const like the first two, but they are used the same
            // way.
            const string PORT_HOST_NAME = "Port";
            string PORT_HOST_NAME_VALUE = Globals.GetResourceValue("CONTROL_GROUP_PORT");

            const string PORT_DESIGN_HOST_NAME = "Port-DesignerValues";
            string PORT_DESIGN_HOST_VALUE = Globals.GetResourceValue("CONTROL_GROUP_PORT_VALUES");

            string inputPropertyHostPanelName = "Port-InputProperties";
            string inputPropertyHostPanelValue = Globals.GetResourceValue("CONTROL_GROUP_INPUT_PORT_VALUES");

            string outputPropertyHostPanelName = "Port-OutputProperties";
            string outputPropertyHostPanelValue = Globals.GetResourceValue("CONTROL_GROUP_OUTPUT_PORT_VALUES");

            string isolatedPropertyHostPanelName = "Port-IsolatedProperties";
            string isolatedPropertyHostPanelValue = Globals.GetResourceValue("CONTROL_GROUP_ISOLATED_PORT_VALUES");

            #endregion
            #region Generischer Control

            // Only link items get a Hostname row. Its text box is bound to the Name property of
            // the port's function block through BindingFactory, so it reflects the block name
            // instead of a value copied once.
            if (IsLink)
            {
                var txtHostname = PropertyControlFactory.GetValueControl<TextBox>("Hostname", Port.FunctionBlock.Name, 120, true);
                BindingFactory.Bind("Name", Port.FunctionBlock, txtHostname, TextBox.TextProperty);
                var txtHostRow = PropertyRowFactory.GetRow<StackPanel>("Hostname", txtHostname);
                txtHostRow.Name = PropertyLabelNames.HOSTNAME.ToString();
                PropertyControls.Add(new RssDesignerItemControls() { Control = txtHostRow, HostPanelName = PORT_HOST_NAME, HostPanelGroupHeader = PORT_HOST_NAME_VALUE });
            }

            // The name box is created for every port and kept in the descriptionBox field. The
            // Events section later subscribes to it without a null check, so this assignment must
            // happen on every path that gets past the early return.
            descriptionBox = PropertyControlFactory.GetValueControl<TextBox>("Name", Port.CustomName, 120);

            var txtNameRow = PropertyRowFactory.GetRow<StackPanel>("Name", descriptionBox);
            txtNameRow.Name = PropertyLabelNames.NAME.ToString();
            PropertyControls.Add(new RssDesignerItemControls() { Control = txtNameRow, HostPanelName = PORT_HOST_NAME, HostPanelGroupHeader = PORT_HOST_NAME_VALUE });

            #endregion Generischer Control

            #region Spezifischer Control Take value every

            // The interval row is considered only for ports that take timed values. A
            // CustomProtocol port also needs IsSlave false. The cast to CustomProtocolPortMfc runs
            // only when the port type really is CustomProtocol, because the || short-circuits for
            // every other type.
            if (Port.PortMfc.IsTimedGetValue())
                if (Port.PortMfc.PortType != PortTypes.CustomProtocol || !((CustomProtocolPortMfc)Port.PortMfc).IsSlave)
                {
                    // This local stays null when no branch below creates a row. The guard after
                    // the branches relies on that to add nothing.
                    Panel panTakeValueEvery = null;

                    // Snmp and OpcUa ports skip every interval branch, so they never get this row
                    // even though they pass the timed-value test.
                    if (Port.PortMfc.PortType != PortTypes.Snmp &&
                        Port.PortMfc.PortType != PortTypes.OpcUa
                        )
                    {
                        // && binds tighter than ||, so this reads as "not a KombiPort, or a
                        // KombiPort whose config is neither PING nor Undefiend". A KombiPort
                        // configured for PING therefore gets no interval row, while one in any
                        // other defined config does.
                        if (Port.PortMfc.PortType != PortTypes.KombiPort ||
                            Port.PortMfc.ConfigType != (byte)KombiPortConfig.PING &&
                            Port.PortMfc.ConfigType != (byte)KombiPortConfig.Undefiend)
                        {
                            if (Port.PortMfc.PortType == PortTypes.MBUSProtocol)
                            {
                                // MBus ports edit the interval in hours through
                                // GetValueIntervalHours and get their own label. Changes go to
                                // OnGetValueIntervalHoursChanged instead of the handler used by
                                // the other branches.
                                firstIntegerInput = PropertyControlFactory.GetValueControl<IntegerInput>("ValueInterval", (Port as MBusPort).GetValueIntervalHours, 120, false, 0, 2147483647);
                                panTakeValueEvery = PropertyRowFactory.GetRow<StackPanel>("ValueInterval", firstIntegerInput, Globals.GetPropertyLabel("MBUSValueIntervalHours"));
                                firstIntegerInput.ValueChanged += OnGetValueIntervalHoursChanged;
                            }
                            else if (Port.PortMfc.PortType == PortTypes.OCPPClient ||
                                Port.PortMfc.PortType == PortTypes.RssModbusPC ||
                                (Port.PortMfc.PortType == PortTypes.RssModbus &&
                                    ((Globals.Layout == CorporateDesign.FenteTro) ||
                                    (Globals.CurrentSchema.CurrentVersion > 21))))
                            {
                                // OCPPClient and RssModbusPC always take this branch. RssModbus
                                // takes it only under the listed corporate layout or when the
                                // schema's CurrentVersion is above 21. This branch passes 20 where
                                // the other interval branches pass 0, and it uses the
                                // Modbus-specific label.
                                firstIntegerInput = PropertyControlFactory.GetValueControl<IntegerInput>("ValueInterval", Port.GetValueInterval, 120, false, 20, 2147483647);
                                panTakeValueEvery = PropertyRowFactory.GetRow<StackPanel>("ValueInterval", firstIntegerInput, Globals.GetPropertyLabel("ModbusValueInterval"));
                                firstIntegerInput.ValueChanged += OnGetValueIntervalChanged;
                            }
                            else if (Port is KNXBasePort)
                            {
                                // KNX ports get the interval row only from SerializeVersion 4 on.
                                // Below that, panTakeValueEvery stays null and the guard after the
                                // branches adds nothing.
                                if (Globals.CurrentSchema.SerializeVersion >= 4)
                                {
                                    firstIntegerInput = PropertyControlFactory.GetValueControl<IntegerInput>("ValueInterval", Port.GetValueInterval, 120, false, 0, 2147483647);
                                    panTakeValueEvery = PropertyRowFactory.GetRow<StackPanel>("ValueInterval", firstIntegerInput, Globals.GetPropertyLabel("ValueInterval"));
                                    firstIntegerInput.ValueChanged += OnGetValueIntervalChanged;
                                }
                            }
                            else
                            {
                                // Any other timed port that reached this point gets the generic
                                // interval row. It has the same range and handler as the KNX case
                                // but no version gate.
                                firstIntegerInput = PropertyControlFactory.GetValueControl<IntegerInput>("ValueInterval", Port.GetValueInterval, 120, false, 0, 2147483647);
                                panTakeValueEvery = PropertyRowFactory.GetRow<StackPanel>("ValueInterval", firstIntegerInput, Globals.GetPropertyLabel("ValueInterval"));
                                firstIntegerInput.ValueChanged += OnGetValueIntervalChanged;
                            }
                        }
                    }

                    // Both references are checked because the row is added only if a branch built
                    // one. AllowEmptyState is switched off so the interval field cannot be left
                    // blank.
                    if (firstIntegerInput != null && panTakeValueEvery != null)
                    {
                        firstIntegerInput.AllowEmptyState = false;
                        PropertyControls.Add(new RssDesignerItemControls() { Control = panTakeValueEvery, HostPanelName = PORT_HOST_NAME, HostPanelGroupHeader = PORT_HOST_NAME_VALUE });
                    }
                }

            #endregion Spezifischer Control Take value every

            #region Spezifischer Control Heartbeat

            // The field is reset before the gate so that a port outside the Modbus family is left
            // with no heartbeat input from this build. The row needs SerializeVersion 3 or higher,
            // full mode, and one of the three RssModbus port types.
            positionYInput = null;
            if (Globals.CurrentSchema.SerializeVersion >= 3 && Config.FullModus
                && (Port.PortMfc.PortType == PortTypes.RssModbus
                || Port.PortMfc.PortType == PortTypes.RssModbusSlave
                || Port.PortMfc.PortType == PortTypes.RssModbusPC))
            {
                var modbusPort = Port.PortMfc as BasicPortBaseMfc;
                // The heartbeat value comes from the PortMfc viewed as BasicPortBaseMfc and is
                // offered from 0 to ushort.MaxValue (65535). Edits go to OnHeartBeatChanged.
                positionYInput = PropertyControlFactory.GetValueControl<IntegerInput>("HeartBeat", modbusPort.HeartBeat, 120, false, 0, ushort.MaxValue);
                var layPanModbucsHeartBeat = PropertyRowFactory.GetRow<StackPanel>(
                    "HeartBeat",
                    positionYInput,
                    Globals.GetPropertyLabel("HeartBeat"));
                positionYInput.AllowEmptyState = false;
                positionYInput.ValueChanged += OnHeartBeatChanged;
                PropertyControls.Add(new RssDesignerItemControls() { Control = layPanModbucsHeartBeat, HostPanelName = PORT_HOST_NAME, HostPanelGroupHeader = PORT_HOST_NAME_VALUE });
            }

            #endregion Spezifischer Control Heartbeat

            #region Spezifischer Control Wert für Extern setzen

            // Comment ports get no external-release row. For function block ports, both the value
            // shown and the checkbox's DataContext come from the sub function block. Every other
            // port shows Port.FreigabeExt with PortMfc as its context. The Events section repeats
            // the same split when it wires the handlers.
            if (!(Port is CommentPort))
            {
                if (Port is FunctionBlockPort)
                {
                    firstCheckBox = PropertyControlFactory.GetValueControl<CheckBox>("FreigabeExt", (Port.PortMfc as FunctionBlockPortMfc).SubFunctionBlock.FreigabeExt, 120);
                    firstCheckBox.DataContext = (Port.PortMfc as FunctionBlockPortMfc).SubFunctionBlock;
                }
                else
                {
                    firstCheckBox = PropertyControlFactory.GetValueControl<CheckBox>("FreigabeExt", Port.FreigabeExt, 120);
                    firstCheckBox.DataContext = Port.PortMfc;
                }

                var panExtValue = PropertyRowFactory.GetRow<StackPanel>(
                    "FreigabeExt",
                    firstCheckBox,
                    Globals.GetPropertyLabel("FreigabeExt"));
                PropertyControls.Add(new RssDesignerItemControls() { Control = panExtValue, HostPanelName = PORT_HOST_NAME, HostPanelGroupHeader = PORT_HOST_NAME_VALUE });
            }

            #endregion Spezifischer Control Wert für Extern setzen

            #region Spezifischer Control Trace Checkbox

            // The Trace checkbox is bound to the Trace property of PortMfc after its DataContext
            // is set. Model-side changes to Trace therefore update the box, and the Checked and
            // Unchecked handlers wired later write user changes back.
            if (!(Port is CommentPort))
            {
                secondCheckBox = null;
                secondCheckBox = PropertyControlFactory.GetValueControl<CheckBox>("Trace", Port.PortMfc.Trace, 120);
                secondCheckBox.DataContext = Port.PortMfc;
                secondCheckBox.SetBinding(CheckBox.IsCheckedProperty, "Trace");
                var trace = PropertyRowFactory.GetRow<StackPanel>(
                    "Trace",
                    secondCheckBox,
                    Globals.GetPropertyLabel("Trace"));
                PropertyControls.Add(new RssDesignerItemControls() { Control = trace, HostPanelName = PORT_HOST_NAME, HostPanelGroupHeader = PORT_HOST_NAME_VALUE });
            }

            #endregion Spezifischer Control Trace Checkbox

            #region Spezifischer Control Clear at error

            if (!(Port is CommentPort))
            {
                // The field is reset first because the Events section subscribes only when it is
                // non-null. The gate is the same as the heartbeat row's: SerializeVersion 3 or
                // higher, full mode, and an RssModbus, RssModbusSlave or RssModbusPC port.
                showRangeCheck = null;
                if (Globals.CurrentSchema.SerializeVersion >= 3 && Config.FullModus)
                    if (Port.PortMfc.PortType == PortTypes.RssModbus
                        || Port.PortMfc.PortType == PortTypes.RssModbusSlave
                        || Port.PortMfc.PortType == PortTypes.RssModbusPC)
                    {
                        var modbusPort = Port.PortMfc as BasicPortBaseMfc;
                        showRangeCheck = PropertyControlFactory.GetValueControl<CheckBox>("ClearatError", modbusPort.ClearAtError, 120);
                        var panClearatError = PropertyRowFactory.GetRow<StackPanel>(
                            "ClearatError",
                            showRangeCheck,
                            Globals.GetPropertyLabel("ClearAtError"));
                        PropertyControls.Add(new RssDesignerItemControls() { Control = panClearatError, HostPanelName = PORT_HOST_NAME, HostPanelGroupHeader = PORT_HOST_NAME_VALUE });
                    }
            }

            #endregion Spezifischer Control Clear at error

            #region Spezifischer Control Visible in BACnet network

            if (!(Port is CommentPort))
            {
                // The BACnet visibility row needs SerializeVersion 4 or higher and full mode. It
                // is left out for function block ports and RssModbusSlave ports. The field is
                // reset to null so that the later null check skips the handler wiring when the row
                // was not built.
                fourthCheckBox = null;
                if (Globals.CurrentSchema.SerializeVersion >= 4 && Config.FullModus
                    && Port.PortMfc.PortType != PortTypes.FunctionBlock
                    && Port.PortMfc.PortType != PortTypes.RssModbusSlave)
                {
                    fourthCheckBox = PropertyControlFactory.GetValueControl<CheckBox>("VisibleBacnet", Port.PortMfc.VisibleBacnet, 120);
                    fourthCheckBox.DataContext = Port.PortMfc;
                    // Binding IsChecked to VisibleBacnet on PortMfc keeps the box in step with the
                    // model. ShowBacnet and HideBacnet, attached later, handle the user's clicks.
                    fourthCheckBox.SetBinding(CheckBox.IsCheckedProperty, "VisibleBacnet");
                    var panVisibleBACnet = PropertyRowFactory.GetRow<StackPanel>(
                        "VisibleBacnet",
                        fourthCheckBox,
                        Globals.GetPropertyLabel("VisibleBacnet"));
                    PropertyControls.Add(new RssDesignerItemControls() { Control = panVisibleBACnet, HostPanelName = PORT_HOST_NAME, HostPanelGroupHeader = PORT_HOST_NAME_VALUE });
                }
            }

            #endregion Spezifischer Control Visible in BACnet network

            #region Spezifischer Control Pin Attachen

            // A pin-count row is shown only for ports that have connectors and do not hide their
            // count.
            if (Port.ConnectorCount != 0 && !Port.HideConnectorCount)
            {
                // The upper limit starts at 16 and is raised by version-gated checks on distinct
                // port types. For example, a KnxPort in a schema with SerializeVersion 12 keeps
                // 16, and the same port at version 15 gets 200. An RssRelayOut8Control port gets
                // 60 only from version 10. Heating, relay box and MQTT ports get 60 from version
                // 3.
                byte max = 16;
                if (Globals.CurrentSchema.SerializeVersion >= 3)
                {
                    if (Port.PortMfc.PortType == PortTypes.HeatingController ||
                        Port.PortMfc.PortType == PortTypes.RelayBoxTxd ||
                        Port.PortMfc.PortType == PortTypes.RelayBoxRxd ||
                        Port.PortMfc.PortType == PortTypes.MqttPort ||
                        Port.PortMfc.PortType == PortTypes.MqttToGpio)
                        max = 60;
                }

                if (Globals.CurrentSchema.SerializeVersion >= 10 &&
                    Port.PortMfc.PortType == PortTypes.RssRelayOut8Control)
                    max = 60;

                if (Globals.CurrentSchema.SerializeVersion >= 15 &&
                    Port.PortMfc.PortType == PortTypes.KnxPort)
                    max = 200;

                // The pin input is narrow (30) and starts at 1, so a port with connectors cannot
                // be set to zero pins here. Empty input is disallowed.
                connectorCountInput = PropertyControlFactory.GetValueControl<IntegerInput>("Pins", Port.ConnectorCount, 30, false, 1, max);
                connectorCountInput.AllowEmptyState = false;

                // The input and an Update button share one horizontal panel, which becomes the
                // control of a single Pins row.
                var panPinCount = new StackPanel()
                {
                    Orientation = Orientation.Horizontal
                };
                var btnSetPin = new Button()
                {
                    Content = Globals.GetResourceValue("Update"),
                    Margin = new Thickness(2.5),
                    Width = 50
                };

                panPinCount.Children.Add(connectorCountInput);
                panPinCount.Children.Add(btnSetPin);

                var panConnectorCount = PropertyRowFactory.GetRow<StackPanel>(
                    "Pins",
                    panPinCount, Globals.GetPropertyLabel("Pins"));

                PropertyControls.Add(new RssDesignerItemControls() { Control = panConnectorCount, HostPanelName = PORT_HOST_NAME, HostPanelGroupHeader = PORT_HOST_NAME_VALUE });

                // Without the clear button and spinner, the count is changed only by typing. It is
                // committed through OnConnectorCountChanged when focus leaves, or through
                // OnConnectorCountKeyDown on key-up.
                connectorCountInput.ShowClearButton = false;
                connectorCountInput.ShowUpDown = false;
                connectorCountInput.LostFocus += OnConnectorCountChanged;
                connectorCountInput.PreviewKeyUp += this.OnConnectorCountKeyDown;
            }

            #endregion Spezifischer Control Pin Attachen

            #region Spezifischer Control ManualMode

            // Manual mode needs SerializeVersion 10 or higher, and PortMfc must implement
            // IManualModeMfc and report ManualModeIsAvailable. A port whose model lacks the
            // interface simply gets no row.
            if (Globals.CurrentSchema.SerializeVersion >= 10)
            {
                var mPort = Port.PortMfc as IManualModeMfc;
                if (mPort != null && mPort.ManualModeIsAvailable)
                {
                    showNameCheck = null;

                    showNameCheck = PropertyControlFactory.GetValueControl<CheckBox>("IsManuellModeActive", mPort.ManualModeIsActive, 120);

                    showNameCheck.DataContext = mPort;

                    // While manual mode is connected, the checkbox is shown but cannot be toggled.
                    // Its initial state still reflects ManualModeIsActive.
                    showNameCheck.IsEnabled = !mPort.ManualModeIsConnected;

                    var manualmodactive = PropertyRowFactory.GetRow<StackPanel>(
                        "IsManuellModeActive",
                        showNameCheck,
                        Globals.GetPropertyLabel("IsManuellModeActive"));

                    PropertyControls.Add(new RssDesignerItemControls() { Control = manualmodactive, HostPanelName = PORT_HOST_NAME, HostPanelGroupHeader = PORT_HOST_NAME_VALUE });

                    // The handlers are attached after the initial value is set. Creating the box
                    // therefore does not itself trigger ActivateManualMode or
                    // DeactivateManualMode.
                    showNameCheck.Checked += ActivateManualMode;
                    showNameCheck.Unchecked += DeactivateManualMode;
                }
            }

            #endregion Spezifischer Control ManualMode

            #region Events

            // The name is committed on focus loss or key-up. descriptionBox is always assigned
            // above, so no null check is needed.
            descriptionBox.LostFocus += CustomNameChanged;
            descriptionBox.PreviewKeyUp += CustomNameKeyDown;

            // This mirrors the FreigabeExt split above. Function block ports react to the sub
            // function block's FreigabeExtChanged event, and other ports react to PortMfc's event.
            // In both cases a change made elsewhere in the model refreshes the checkbox.
            if (!(Port is CommentPort))
            {
                if (Port is FunctionBlockPort)
                {
                    firstCheckBox.Checked += EnableSubFunctionFreigabe;
                    firstCheckBox.Unchecked += DisableSubFunctionFreigabe;
                    (Port.PortMfc as FunctionBlockPortMfc).SubFunctionBlock.FreigabeExtChanged += new RssEventHandler(RefreshSubFunctionFreigabe);
                }
                else
                {
                    firstCheckBox.Checked += EnableFreigabe;
                    firstCheckBox.Unchecked += DisableFreigabe;
                    Port.PortMfc.FreigabeExtChanged += new RssEventHandler(RefreshFreigabe);
                }

                // secondCheckBox is built for every non-comment port in the Trace section, so it
                // is always non-null here.
                secondCheckBox.Checked += EnableTrace;
                secondCheckBox.Unchecked += DisableTrace;

                // These two boxes exist only when their version and mode gates passed. The null
                // checks depend on the resets done in their sections.
                if (showRangeCheck != null)
                {
                    showRangeCheck.Checked += EnableClearAtError;
                    showRangeCheck.Unchecked += DisableClearAtError;
                }

                if (fourthCheckBox != null)
                {
                    fourthCheckBox.Checked += ShowBacnet;
                    fourthCheckBox.Unchecked += HideBacnet;
                }
            }

            #region Connectors

            // Connector rows are built in ConnectorList order by index. The index is passed to
            // GetPortConnectorControl with the entry, and null entries are skipped.
            for (var fcc = 0; fcc < Port.PortMfc.ConnectorList.Count; fcc++)
            {
                PortConnectorEntry connector = Port.PortMfc.ConnectorList.Get(fcc);

                if (connector != null)
                {
                    // A connector needs at least one of the input, output or parameter flags.
                    // Connectors whose ConID is 32 or higher and whose value type is RichPID are
                    // left out. For example, ConID 31 with RichPID is shown, while ConID 32 with
                    // RichPID is not.
                    if (
                        ((connector.Connector.IsInput ||
                        connector.Connector.IsOutput ||
                        connector.Connector.IsParameter)
                        ) && !(connector.Connector.ConID >= 32 && connector.Connector.ValueType == PortConnectorValueTypes.RichPID)
                        )
                    {
                        var itemCtrl = GetPortConnectorControl(connector, fcc);

                        // The checks run in priority order. A connector that is both input and
                        // output goes to the isolated group. Input alone goes to the input group,
                        // and output alone to the output group. A connector with only the
                        // parameter flag goes to the designer-values group. Because input is
                        // tested first, an input that is also a parameter lands in the input
                        // group.
                        if (connector.Connector.IsInput)
                        {
                            if (connector.Connector.IsOutput)
                            {
                                itemCtrl.HostPanelName = isolatedPropertyHostPanelName;
                                itemCtrl.HostPanelGroupHeader = isolatedPropertyHostPanelValue;
                            }
                            else
                            {
                                itemCtrl.HostPanelName = inputPropertyHostPanelName;
                                itemCtrl.HostPanelGroupHeader = inputPropertyHostPanelValue;
                            }
                        }
                        else if (connector.Connector.IsOutput)
                        {
                            itemCtrl.HostPanelName = outputPropertyHostPanelName;
                            itemCtrl.HostPanelGroupHeader = outputPropertyHostPanelValue;
                        }
                        else if (connector.Connector.IsParameter)
                        {
                            itemCtrl.HostPanelName = PORT_DESIGN_HOST_NAME;
                            itemCtrl.HostPanelGroupHeader = PORT_DESIGN_HOST_VALUE;
                        }
                        PropertyControls.Add(itemCtrl);
                    }
                }
            }

            #endregion Connectors

            #region Spezifischer Control Texteditor

            // Custom temperature ports get a button whose click is handled by a
            // TemperatureButtonHandler holding a reference to the port. The handler object stays
            // reachable only through the Click subscription.
            if (Port is TemperaturePortCustom)
            {
                var temperatureSensor = new TemperatureButtonHandler();
                temperatureSensor.TemperaturePort = Port as TemperaturePortCustom;

                var btnTextInfoNew = new Button()
                {
                    Width = 125,
                    Height = 23
                };
                btnTextInfoNew.Content = Globals.GetResourceValue("InformationTexteditor");

                var stackPanelAdditionalTextEditor = PropertyRowFactory.GetRow<StackPanel>("Rule2", btnTextInfoNew);
                PropertyControls.Add(new RssDesignerItemControls() { Control = stackPanelAdditionalTextEditor, HostPanelName = PORT_DESIGN_HOST_NAME, HostPanelGroupHeader = PORT_DESIGN_HOST_VALUE });

                btnTextInfoNew.Click += temperatureSensor.OnClick;
            }

            #endregion Spezifischer Control Texteditor

            #region Spezifischer Control Formuleingabefeld

            // Calc ports get a formula box kept in thirdTextBox. The formula is committed on focus
            // loss or key-up, like the other text fields.
            if (Port is CalcPort)
            {
                var calcPort = (Port as CalcPort);

                var formelControl = PropertyControlFactory.GetValueControl<TextBox>("Formel", calcPort.Formular, 125);
                thirdTextBox = formelControl as TextBox;

                var formelRow = PropertyRowFactory.GetRow<StackPanel>("Formel", thirdTextBox);

                PropertyControls.Add(new RssDesignerItemControls() { Control = formelRow, HostPanelName = PORT_DESIGN_HOST_NAME, HostPanelGroupHeader = PORT_DESIGN_HOST_VALUE });

                thirdTextBox.LostFocus += new RoutedEventHandler(CalcFormularChanged);
                thirdTextBox.PreviewKeyUp += CalcFormularKeyDown;
            }

            #endregion Spezifischer Control Formuleingabefeld

            #region Spezifischer Control Message

            if (Port is MessagePort)
            {
                var messagePort = (Port as MessagePort);

                // The subject box exists only when SerializeVersion is above 2. Its handlers are
                // attached further down, after the message text box.
                if (Globals.CurrentSchema.SerializeVersion > 2)
                {
                    //subject
                    var messageSubjectControl = PropertyControlFactory.GetValueControl<TextBox>("MessageSubject", messagePort.DefaultMessageSubject, 125);
                    secondTextBox = messageSubjectControl as TextBox;

                    var messageSubjectRow = PropertyRowFactory.GetRow<StackPanel>("MessageSubject", messageSubjectControl);

                    PropertyControls.Add(new RssDesignerItemControls() { Control = messageSubjectRow, HostPanelName = PORT_DESIGN_HOST_NAME, HostPanelGroupHeader = PORT_DESIGN_HOST_VALUE });
                }

                //Hinweis kann lang werden muss vergrößert werden
                var messageControl = PropertyControlFactory.GetValueControl<TextBox>("MessageText", messagePort.DefaultMessageText, 125);
                firstTextBox = messageControl as TextBox;

                //Auf 3 Zeilen beschränken und anzeigen
                firstTextBox.TextWrapping = TextWrapping.Wrap;
                // MinLines and MaxLines both set to 3 fix the box at three visible lines. Wrapping
                // and Return keep longer text inside it.
                firstTextBox.AcceptsReturn = true;
                firstTextBox.MinLines = 3;
                firstTextBox.MaxLines = 3;

                var messageTextRow = PropertyRowFactory.GetRow<StackPanel>("MessageText", messageControl);

                PropertyControls.Add(new RssDesignerItemControls() { Control = messageTextRow, HostPanelName = PORT_DESIGN_HOST_NAME, HostPanelGroupHeader = PORT_DESIGN_HOST_VALUE });

                firstTextBox.LostFocus += MessageTextChanged;
                firstTextBox.PreviewKeyUp += MessageKeyDown;

                // The subject handlers are attached only when a subject box is present.
                if (secondTextBox != null)
                {
                    secondTextBox.LostFocus += ReceivePortNameChanged;
                    secondTextBox.PreviewKeyUp += MessageSubjectKeyDown;
                }
            }

            // SMS ports reuse the message-text layout and the firstTextBox field with the same
            // three-line box. The text comes from smsPort.Message and uses the same
            // MessageTextChanged and MessageKeyDown handlers as message ports.
            if (Port is SmsPort)
            {
                var smsPort = (Port as SmsPort);

                var messageControl = PropertyControlFactory.GetValueControl<TextBox>("MessageText", smsPort.Message, 125);
                firstTextBox = messageControl as TextBox;

                firstTextBox.TextWrapping = TextWrapping.Wrap;
                firstTextBox.AcceptsReturn = true;
                firstTextBox.MinLines = 3;
                firstTextBox.MaxLines = 3;

                var messageTextRow = PropertyRowFactory.GetRow<StackPanel>("MessageText", messageControl);

                PropertyControls.Add(new RssDesignerItemControls() { Control = messageTextRow, HostPanelName = PORT_DESIGN_HOST_NAME, HostPanelGroupHeader = PORT_DESIGN_HOST_VALUE });

                firstTextBox.LostFocus += MessageTextChanged;
                firstTextBox.PreviewKeyUp += MessageKeyDown;
            }

            #endregion Spezifischer Control Message

            #region Spezifischer Scale Message

            if (Port is ScalePort)
            {
                //Scale Button
                var btnSetScale = new ScaleButtonHandler();
                btnSetScale.ScalePort = Port as ScalePort;
                var btnSetScaleControl = new Button()
                {
                    Width = 125,
                    Height = 23
                };
                btnSetScaleControl.Content = Globals.GetResourceValue("SetScale");

                var btnScale = PropertyRowFactory.GetRow<StackPanel>("SetScale", btnSetScaleControl);
                PropertyControls.Add(new RssDesignerItemControls() { Control = btnScale, HostPanelName = PORT_DESIGN_HOST_NAME, HostPanelGroupHeader = PORT_DESIGN_HOST_VALUE });

                btnSetScaleControl.Click += btnSetScale.OnClick;
            }

            #endregion Spezifischer Scale Message

            #region Spezifischer NetSnd Hostname

            // NetSnd ports get three rows in the designer-values group. minBox holds the
            // hostnames, heightInput the port number, and maxBox the receive port name.
            if (Port is NetSndPort)
            {
                var netSnd = (Port as NetSndPort);

                var mailHostControl = PropertyControlFactory.GetValueControl<TextBox>("Mailhostname", netSnd.Hostnames, 125);
                minBox = mailHostControl as TextBox;

                var mailHostRow = PropertyRowFactory.GetRow<StackPanel>("Mailhostname", minBox);

                PropertyControls.Add(new RssDesignerItemControls() { Control = mailHostRow, HostPanelName = PORT_DESIGN_HOST_NAME, HostPanelGroupHeader = PORT_DESIGN_HOST_VALUE });

                // Here the port number is limited to 1024 to 65535. The LAN port section below
                // allows 1 to 65535.
                var portControl = PropertyControlFactory.GetValueControl<IntegerInput>("Port", netSnd.Port, 120, false, 1024, 65535);
                heightInput = portControl as IntegerInput;
                heightInput.AllowEmptyState = false;
                heightInput.ValueChanged += IntegerValueChanged;

                var portRow = PropertyRowFactory.GetRow<StackPanel>("Port1", portControl);

                PropertyControls.Add(new RssDesignerItemControls() { Control = portRow, HostPanelName = PORT_DESIGN_HOST_NAME, HostPanelGroupHeader = PORT_DESIGN_HOST_VALUE });

                var rcvPortNameControl = PropertyControlFactory.GetValueControl<TextBox>("ReceivePortName", netSnd.ReceivePortName, 125);
                maxBox = rcvPortNameControl as TextBox;

                var rcvPortNameRow = PropertyRowFactory.GetRow<StackPanel>("ReceivePortName", rcvPortNameControl);

                PropertyControls.Add(new RssDesignerItemControls() { Control = rcvPortNameRow, HostPanelName = PORT_DESIGN_HOST_NAME, HostPanelGroupHeader = PORT_DESIGN_HOST_VALUE });

                // The hostnames box commits through HostnameTextChanged and HostnameKeyDown. The
                // receive port name box commits through HostnameChanged and
                // ReceivePortNameKeyDown.
                minBox.LostFocus += HostnameTextChanged;
                minBox.PreviewKeyUp += HostnameKeyDown;

                maxBox.LostFocus += HostnameChanged;
                maxBox.PreviewKeyUp += ReceivePortNameKeyDown;
            }

            #endregion Spezifischer NetSnd Hostname

            #region Spezifischer Bus Slave Identifier

            // Both bus slave port kinds show their RegisterID from 1 to 9998 under the
            // SlaveIdentifier label. They share heightInput and IntegerValueChanged. The else if
            // ensures that only the first matching kind builds a row.
            if (Port is BusSlaveSndPort)
            {
                var busSlavePort = (Port as BusSlaveSndPort);

                var rcvIdControl = PropertyControlFactory.GetValueControl<IntegerInput>("RegisterID", busSlavePort.RegisterID, 120, false, 1, 9998);
                heightInput = rcvIdControl as IntegerInput;
                heightInput.AllowEmptyState = false;
                heightInput.ValueChanged += IntegerValueChanged;

                var rcvIdRow = PropertyRowFactory.GetRow<StackPanel>("RegisterID", rcvIdControl, Globals.GetResourceValue("SlaveIdentifier"));

                PropertyControls.Add(new RssDesignerItemControls() { Control = rcvIdRow, HostPanelName = PORT_DESIGN_HOST_NAME, HostPanelGroupHeader = PORT_DESIGN_HOST_VALUE });
            }
            else if (Port is BusSlaveRcvPort)
            {
                var busSlavePort = (Port as BusSlaveRcvPort);

                var rcvIdControl = PropertyControlFactory.GetValueControl<IntegerInput>("RegisterID", busSlavePort.RegisterID, 120, false, 1, 9998);
                heightInput = rcvIdControl as IntegerInput;
                heightInput.AllowEmptyState = false;
                heightInput.ValueChanged += IntegerValueChanged;

                var rcvIdRow = PropertyRowFactory.GetRow<StackPanel>("RegisterID", rcvIdControl, Globals.GetResourceValue("SlaveIdentifier"));

                PropertyControls.Add(new RssDesignerItemControls() { Control = rcvIdRow, HostPanelName = PORT_DESIGN_HOST_NAME, HostPanelGroupHeader = PORT_DESIGN_HOST_VALUE });
            }

            #endregion Spezifischer Bus Slave Identifier

            #region Spezifischer Control Comment

            // Only comment ports get the comment text box. Because the earlier sections exclude
            // CommentPort, a comment port shows little beyond its name row and this text.
            if (Port is CommentPort)
            {
                var comment = (Port as CommentPort);

                var commentControl = PropertyControlFactory.GetValueControl<TextBox>("Text", comment.Text, 125);
                commentBox = commentControl as TextBox;

                var commentRow = PropertyRowFactory.GetRow<StackPanel>("Comment", commentControl);

                PropertyControls.Add(new RssDesignerItemControls() { Control = commentRow, HostPanelName = PORT_DESIGN_HOST_NAME, HostPanelGroupHeader = PORT_DESIGN_HOST_VALUE });

                commentBox.LostFocus += CommentTextChanged;
                commentBox.PreviewKeyUp += CommentKeyDown;
            }

            #endregion Spezifischer Control Comment
            #region TCPLAN Control

            // LAN ports combine a three-line message box, a hostnames box and a port number. They
            // reuse firstTextBox, minBox and heightInput with the same handlers as the message and
            // NetSnd sections.
            if (Port is LanPort)
            {
                var tcplanPort = (Port as LanPort);

                var messageControl = PropertyControlFactory.GetValueControl<TextBox>("MessageText", tcplanPort.Message, 125);
                firstTextBox = messageControl as TextBox;

                firstTextBox.TextWrapping = TextWrapping.Wrap;
                firstTextBox.AcceptsReturn = true;
                firstTextBox.MinLines = 3;
                firstTextBox.MaxLines = 3;

                var messageTextRow = PropertyRowFactory.GetRow<StackPanel>("MessageText", messageControl);

                PropertyControls.Add(new RssDesignerItemControls() { Control = messageTextRow, HostPanelName = PORT_DESIGN_HOST_NAME, HostPanelGroupHeader = PORT_DESIGN_HOST_VALUE });

                var mailHostControl = PropertyControlFactory.GetValueControl<TextBox>("Mailhostname", tcplanPort.Hostnames, 125);
                minBox = mailHostControl as TextBox;

                var mailHostRow = PropertyRowFactory.GetRow<StackPanel>("Mailhostname", minBox);

                PropertyControls.Add(new RssDesignerItemControls() { Control = mailHostRow, HostPanelName = PORT_DESIGN_HOST_NAME, HostPanelGroupHeader = PORT_DESIGN_HOST_VALUE });

                // The lower limit here is 1, unlike the 1024 used for NetSnd ports.
                var portControl = PropertyControlFactory.GetValueControl<IntegerInput>("Port", tcplanPort.Port, 120, false, 1, 65535);
                heightInput = portControl as IntegerInput;
                heightInput.AllowEmptyState = false;
                heightInput.ValueChanged += IntegerValueChanged;

                var portRow = PropertyRowFactory.GetRow<StackPanel>("Port1", portControl);

                PropertyControls.Add(new RssDesignerItemControls() { Control = portRow, HostPanelName = PORT_DESIGN_HOST_NAME, HostPanelGroupHeader = PORT_DESIGN_HOST_VALUE });

                firstTextBox.LostFocus += MessageTextChanged;
                firstTextBox.PreviewKeyUp += MessageKeyDown;

                minBox.LostFocus += HostnameTextChanged;
                minBox.PreviewKeyUp += HostnameKeyDown;
            }

            #endregion TCPLAN Control

            #region Spezifischer port config

            // The type row appears only when the port lists designer types and is not a function
            // block port. From SerializeVersion 10 on, relay and time relay ports also need
            // CanChangeConfig. The next test picks a read-only label when the port is a
            // BasicPortBase or PluginPort outside the listed kinds, or when only one designer type
            // exists. The listed kinds fall through to the alternatives below.
            if (Port.DesignerTypes != null && Port.DesignerTypes.Count > 0 && !(Port is FunctionBlockPort))
                if (Globals.CurrentSchema.SerializeVersion < 10
                    || (!(Port is RelaisPort) && !(Port is TimeRelaisPort))
                    || Port.PortMfc.CanChangeConfig
                    )
                    if ((Port is BasicPortBase || Port is PluginPort)
                        && (!(Port is TemperaturePort)
                        && !(Port is PhasePort)
                        && !(Port is TimePhasePort)
                        && !(Port is MixingPort)
                        && !(Port is DundHPort)
                        && !(Port is DaliPort)

                        && !(Port is SmsPort)
                        && !(Port is TimeRelaisPort)
                        && !(Port is RelaisPort)
                        && !(Port is OCPPClientPort)
                        && !(Port is MQTTPort)
                        && !(Port is MQTTIOPort)
                        && !(Port is CpuPIDPort)
                        && !(Port is PID010VPort)
                        && !(Port is ThreePowerMeasurePort)
                        && !(Port is KNXOutPort)
                        && !(Port is KNXInPort)
                        && !(Port is EnoceanPort))
                        || Port.DesignerTypes.Count <= 1)
                    {
                        // DesignerTypes is looked up with the current ConfigType as key, and the
                        // result is shown as a plain label, so the type cannot be changed here.
                        var name = Port.DesignerTypes[Port.PortMfc.ConfigType];

                        var content = PropertyControlFactory.GetControl<Label>("Type", name);
                        var propertyRowContent = PropertyRowFactory.GetRow<StackPanel>("Erlg3", content);
                        PropertyControls.Add(new RssDesignerItemControls()
                        {
                            Control = propertyRowContent,
                            HostPanelName = PORT_HOST_NAME,
                            HostPanelGroupHeader = PORT_HOST_NAME_VALUE
                        });
                    }
                    else if (Port is TemperaturePort
                    &&
                    (Port.PortMfc.ConfigType != 2 //S3
                    && Port.PortMfc.ConfigType != 58 //t5
                    && Port.PortMfc.ConfigType != 57
                    && Port.PortMfc.ConfigType != 59
                    && Port.PortMfc.ConfigType != 56
                    && Port.PortMfc.ConfigType != 51
                    && Port.PortMfc.ConfigType != 54
                    && Port.PortMfc.ConfigType != 52
                    && Port.PortMfc.ConfigType != 55
                    && Port.PortMfc.ConfigType != 53
                    && Port.PortMfc.ConfigType != 50
                    && Port.PortMfc.ConfigType != 1))
                    {
                        // A temperature port whose ConfigType is not one of the listed values also
                        // gets a read-only label. Only the listed values reach the combo box
                        // below.
                        var content = PropertyControlFactory.GetControl<Label>("Type", Port.DesignerTypes[Port.PortMfc.ConfigType]);
                        var propertyRowContent = PropertyRowFactory.GetRow<StackPanel>("Erlg3", content);
                        PropertyControls.Add(new RssDesignerItemControls() { Control = propertyRowContent, HostPanelName = PORT_HOST_NAME, HostPanelGroupHeader = PORT_HOST_NAME_VALUE });
                    }
                    else
                    {
                        // configComboBox is reset so that the later null checks decide whether a
                        // row and handlers are added. hostPanelName here is only the row key
                        // passed to GetRow. The entry itself still goes to the Port group.
                        configComboBox = null;
                        string hostPanelName = string.Empty;

                        if (Port is TemperaturePort)
                        {
                            // Temperature ports offer only designer types whose key is 50 or
                            // above.
                            configComboBox = PropertyControlFactory.GetValueControl<ComboBox>("Type", Port.PortMfc.ConfigType, 120, Port.DesignerTypes.Where(i => i.Key >= 50));
                            hostPanelName = "Erlg3-Content";
                        }
                        else if (Port is CpuPIDPort)
                        {
                            // CPU PID ports offer every designer type except the entry with key
                            // 144.
                            configComboBox = PropertyControlFactory.GetValueControl<ComboBox>("Type", Port.PortMfc.ConfigType, 120, Port.DesignerTypes.Where(i => i.Key != 144));
                            hostPanelName = "Erlg3-Content-CPUParameter";
                        }
                        else if (Port is EnoceanPort)
                        {
                            // EnOcean ports list their types sorted by display value instead of in
                            // the collection's own order.
                            configComboBox = PropertyControlFactory.GetValueControl<ComboBox>("Type", Port.PortMfc.ConfigType, 120, Port.DesignerTypes.OrderBy(i => i.Value));
                            hostPanelName = "Erlg3";

                        }
                        else
                        {
                            configComboBox = PropertyControlFactory.GetValueControl<ComboBox>("Type", Port.PortMfc.ConfigType, 120, Port.DesignerTypes);
                            hostPanelName = "Erlg3";
                        }

                        if (configComboBox != null)
                        {
                            var propertyRowContent = PropertyRowFactory.GetRow<StackPanel>(hostPanelName, configComboBox);
                            PropertyControls.Add(new RssDesignerItemControls()
                            {
                                Control = propertyRowContent,
                                HostPanelName = PORT_HOST_NAME,
                                HostPanelGroupHeader = PORT_HOST_NAME_VALUE
                            });
                        }

                        // The combo box writes the user's choice through ConfigTypeChanged.
                        // RefreshConfigType is subscribed to PortMfc.ConfigChanged so that a
                        // config change made elsewhere updates the selection.
                        if (configComboBox != null)
                        {
                            configComboBox.SelectionChanged += ConfigTypeChanged;
                            Port.PortMfc.ConfigChanged += new RssEventHandler(RefreshConfigType);
                        }
                    }
            #endregion Spezifischer port config
                    #region DRV Control

            // File ports get an upload button in the Port group. The device-style ports in the
            // following blocks get a Register button. All of them open ShowDeviceChooser, and each
            // assignment replaces the colorButton field with the newest button.
            if (Port is FilePort)
            {
                colorButton = new Button() { Width = 125, Height = 23 };
                colorButton.Content = Globals.GetResourceValue("UploadControllerFile");
                colorButton.Click += ShowDeviceChooser;

                var dayProfilesRow = PropertyRowFactory.GetRow<StackPanel>("FileData", colorButton);
                PropertyControls.Add(new RssDesignerItemControls() { Control = dayProfilesRow, HostPanelName = PORT_HOST_NAME, HostPanelGroupHeader = PORT_HOST_NAME_VALUE });
            }

            if (Port is MBusPort)
            {
                colorButton = new Button() { Width = 125, Height = 23 };
                colorButton.Content = Globals.GetResourceValue("Register");
                colorButton.Click += ShowDeviceChooser;

                var dayProfilesRow = PropertyRowFactory.GetRow<StackPanel>("FileData", colorButton);
                PropertyControls.Add(new RssDesignerItemControls() { Control = dayProfilesRow, HostPanelName = PORT_HOST_NAME, HostPanelGroupHeader = PORT_HOST_NAME_VALUE });
            }

            if (Port is ModbusPort)
            {
                colorButton = new Button() { Width = 125, Height = 23 };
                colorButton.Content = Globals.GetResourceValue("Register");
                colorButton.Click += ShowDeviceChooser;

                var dayProfilesRow = PropertyRowFactory.GetRow<StackPanel>("FileData", colorButton);
                PropertyControls.Add(new RssDesignerItemControls() { Control = dayProfilesRow, HostPanelName = PORT_HOST_NAME, HostPanelGroupHeader = PORT_HOST_NAME_VALUE });
            }

            if (Port is BacnetPort)
            {
                colorButton = new Button() { Width = 125, Height = 23 };
                colorButton.Content = Globals.GetResourceValue("Register");
                colorButton.Click += ShowDeviceChooser;

                var dayProfilesRow = PropertyRowFactory.GetRow<StackPanel>("FileData", colorButton);
                PropertyControls.Add(new RssDesignerItemControls() { Control = dayProfilesRow, HostPanelName = PORT_HOST_NAME, HostPanelGroupHeader = PORT_HOST_NAME_VALUE });
            }

            // DALI ports get the Register button only when their ConfigType is 4.
            if (Port is DaliPort)
            {
                if (Port.PortMfc.ConfigType == 4)
                {
                    colorButton = new Button() { Width = 125, Height = 23 };
                    colorButton.Content = Globals.GetResourceValue("Register");
                    colorButton.Click += ShowDeviceChooser;

                    var dayProfilesRow = PropertyRowFactory.GetRow<StackPanel>("FileData", colorButton);
                    PropertyControls.Add(new RssDesignerItemControls() { Control = dayProfilesRow, HostPanelName = PORT_HOST_NAME, HostPanelGroupHeader = PORT_HOST_NAME_VALUE });
                }
            }
            if (Port is CustomProtocolPort)
            {
                colorButton = new Button() { Width = 125, Height = 23 };
                colorButton.Content = Globals.GetResourceValue("Register");
                colorButton.Click += ShowDeviceChooser;

                var dayProfilesRow = PropertyRowFactory.GetRow<StackPanel>("FileData", colorButton);
                PropertyControls.Add(new RssDesignerItemControls() { Control = dayProfilesRow, HostPanelName = PORT_HOST_NAME, HostPanelGroupHeader = PORT_HOST_NAME_VALUE });
            }

            if (Port is CodesysPort)
            {
                colorButton = new Button() { Width = 125, Height = 23 };
                colorButton.Content = Globals.GetResourceValue("Register");
                colorButton.Click += ShowDeviceChooser;

                var dayProfilesRow = PropertyRowFactory.GetRow<StackPanel>("FileData", colorButton);
                PropertyControls.Add(new RssDesignerItemControls() { Control = dayProfilesRow, HostPanelName = PORT_HOST_NAME, HostPanelGroupHeader = PORT_HOST_NAME_VALUE });
            }

            if (Port is OpcXmlPort)
            {
                colorButton = new Button() { Width = 125, Height = 23 };
                colorButton.Content = Globals.GetResourceValue("Register");
                colorButton.Click += ShowDeviceChooser;

                var dayProfilesRow = PropertyRowFactory.GetRow<StackPanel>("FileData", colorButton);
                PropertyControls.Add(new RssDesignerItemControls() { Control = dayProfilesRow, HostPanelName = PORT_HOST_NAME, HostPanelGroupHeader = PORT_HOST_NAME_VALUE });
            }

            if (Port is MQTTIOPort)
            {
                colorButton = new Button() { Width = 125, Height = 23 };
                colorButton.Content = Globals.GetResourceValue("Register");
                colorButton.Click += ShowDeviceChooser;

                var dayProfilesRow = PropertyRowFactory.GetRow<StackPanel>("FileData", colorButton);
                PropertyControls.Add(new RssDesignerItemControls() { Control = dayProfilesRow, HostPanelName = PORT_HOST_NAME, HostPanelGroupHeader = PORT_HOST_NAME_VALUE });
            }
            #endregion DRV Control
            #region color test

            if (Port is ColorPort)
            {
                var color = Port as ColorPort;


                // The colour picker hides the alpha and RGB sliders and has a fixed height of 100.
                colorControl = new ColorControl();
                colorControl.ShowAlphaSlider = false;
                colorControl.ShowRGBSliders = false;
                colorControl.Height = 100d;

                // When the port holds a value, it is turned into a colour with
                // ConvertExt.UIntToColor, and only R, G and B are kept, so any alpha component is
                // dropped. Without a value, the picker keeps its default colour.
                if (color.Current.Value.HasValue)
                {
                    var c = ConvertExt.UIntToColor((uint)color.Current.Value.Value);
                    colorControl.Color = System.Windows.Media.Color.FromRgb(c.R, c.G, c.B);
                }

                // ColorChanged is attached after the initial colour is set, so the setup itself
                // does not run that handler.
                colorControl.ColorChanged += ColorChanged;
                var row = PropertyRowFactory.GetRow<StackPanel>("Deletetrace", colorControl, Globals.GetResourceValue("NewRuleMessage"));
                PropertyControls.Add(new RssDesignerItemControls() { Control = row, HostPanelName = PORT_HOST_NAME, HostPanelGroupHeader = PORT_HOST_NAME_VALUE });

            }

            #endregion color test
            #region S.N.M.P Control

            if (Port is SnmpPort)
            {
                colorButton = new Button() { Width = 125, Height = 23 };
                colorButton.Content = Globals.GetResourceValue("Register");
                colorButton.Click += ShowDeviceChooser;

                var dayProfilesRow = PropertyRowFactory.GetRow<StackPanel>("FileData", colorButton);
                PropertyControls.Add(new RssDesignerItemControls() { Control = dayProfilesRow, HostPanelName = PORT_HOST_NAME, HostPanelGroupHeader = PORT_HOST_NAME_VALUE });
            }

            #endregion S.N.M.P Control

            #region Kombi Port

            // Mode rows need a non-empty PortModes list. Kombi ports get three rows named
            // ModePanel, FunctionblockPanel and EparamPanel. Other ports get a single ModePanel
            // row.
            if (Port.PortModes != null && Port.PortModes.Count > 0)
                if (Port is KombiPortBase)
                {
                    var kombi = Port as KombiPortBase;
                    //port mode
                    dataTypeCombo = PropertyControlFactory.GetValueControl<ComboBox>("Mode", kombi.CurrentPortMode, 120, Port.PortModes);
                    var comContent = PropertyRowFactory.GetRow<StackPanel>("Mode-Designer", dataTypeCombo);
                    comContent.Name = "ModePanel";
                    PropertyControls.Add(new RssDesignerItemControls() { Control = comContent, HostPanelName = PORT_HOST_NAME, HostPanelGroupHeader = PORT_HOST_NAME_VALUE });

                    //registration funtion block
                    directionCombo = PropertyControlFactory.GetValueControl<ComboBox>("Functionblock", kombi.CurrentKombiMAddress, 120, kombi.GetKombiModePorts());
                    // ushort.MaxValue as the current address leaves the function-block combo
                    // visible but disabled.
                    if (kombi.CurrentKombiMAddress == ushort.MaxValue)
                    {
                        directionCombo.IsEnabled = false;
                    }
                    var comContentFunctionBlock = PropertyRowFactory.GetRow<StackPanel>("Functionblock-Content", directionCombo);
                    comContentFunctionBlock.Name = "FunctionblockPanel";
                    PropertyControls.Add(new RssDesignerItemControls() { Control = comContentFunctionBlock, HostPanelName = PORT_HOST_NAME, HostPanelGroupHeader = PORT_HOST_NAME_VALUE });

                    //eparam
                    actionButton = PropertyControlFactory.GetControl<Button>("Einstellungen", "configButton");
                    var comContentEParam = new StackPanel();
                    comContentEParam.Children.Add(actionButton);
                    comContentEParam.Name = "EparamPanel";
                    PropertyControls.Add(new RssDesignerItemControls() { Control = comContentEParam, HostPanelName = PORT_HOST_NAME, HostPanelGroupHeader = PORT_HOST_NAME_VALUE });

                    // While manual mode is active on the kombi port's model, the settings button
                    // is disabled. A model without IManualModeMfc leaves the button enabled.
                    var mPort = kombi.PortMfc as IManualModeMfc;
                    if (mPort != null)
                    {
                        if (mPort.ManualModeIsActive)
                        {
                            actionButton.IsEnabled = false;
                        }
                    }
                    // The kombi mode combo reports selection changes to KombiModeChanged and runs
                    // ToggleKombiMode when it is loaded. The settings button applies the mode
                    // through ApplyKombiMode.
                    actionButton.Click += ApplyKombiMode;
                    dataTypeCombo.SelectionChanged += KombiModeChanged;
                    dataTypeCombo.Loaded += ToggleKombiMode;
                }
                else if (!(Port is SmsPort) || Port.PortMfc.ConfigType != (byte)SmsPortConfig.ECON_OUTBOUND)
                {
                    dataTypeCombo = PropertyControlFactory.GetValueControl<ComboBox>("Mode", Port.CurrentPortMode, 120, Port.PortModes);
                    var comContent = PropertyRowFactory.GetRow<StackPanel>("Mode-Designer", dataTypeCombo);
                    comContent.Name = "ModePanel";
                    PropertyControls.Add(new RssDesignerItemControls() { Control = comContent, HostPanelName = PORT_HOST_NAME, HostPanelGroupHeader = PORT_HOST_NAME_VALUE });

                    // PortModeChanged writes the user's choice. RefreshPortMode follows
                    // CurrentPortModeChanged on PortMfc so that the combo tracks mode changes made
                    // elsewhere.
                    dataTypeCombo.SelectionChanged += PortModeChanged;
                    Port.PortMfc.CurrentPortModeChanged += new RssEventHandler(RefreshPortMode);
                }

            #endregion Kombi Port
            #region PluginPort

            // Plugin ports show their instance GUID as a read-only label in the Port group.
            if (Port is PluginPort)
            {
                var pluginPortMfc = Port.PortMfc as PluginPortMfc;
                var pluginGuidLabel = PropertyControlFactory.GetControl<System.Windows.Controls.Label>("Plugin-GUID", pluginPortMfc.InstanceGuid.ToString());
                var pluginGuidRow = PropertyRowFactory.GetRow<StackPanel>("Plugin-GUID", pluginGuidLabel);

                PropertyControls.Add(new RssDesignerItemControls() { Control = pluginGuidRow, HostPanelName = PORT_HOST_NAME, HostPanelGroupHeader = PORT_HOST_NAME_VALUE });
            }

            #endregion PluginPort

            #region Spezifischer Ethenoc Control - Thermokon device address

            if (Port is EnoceanPort)
            {
                var enocean = Port as EnoceanPort;
                // Only EnOcean ports with ConfigType 115 get this input. It edits
                // SendChannelThermokon from 0 to 127 through the shared heightInput field and
                // IntegerValueChanged.
                if (enocean.PortMfc.ConfigType == 115) //thermokon
                {
                    var thermokon = PropertyControlFactory.GetValueControl<IntegerInput>("AdressRange", ((EnoceanPortMfc)enocean.PortMfc).SendChannelThermokon, 120, false, 0, 127);
                    heightInput = thermokon as IntegerInput;
                    heightInput.AllowEmptyState = false;

                    heightInput.ValueChanged += IntegerValueChanged;

                    var portRow = PropertyRowFactory.GetRow<StackPanel>("Port1", thermokon);
                    PropertyControls.Add(new RssDesignerItemControls() { Control = portRow, HostPanelName = PORT_HOST_NAME, HostPanelGroupHeader = PORT_HOST_NAME_VALUE });
                }
            }

            #endregion Spezifischer Ethenoc Control - Thermokon device address
            #region NEwInput Delay Control seconds

            // The delay and runtime rows require a PortMfc that implements IAbsPortConfig. Analog
            // ports qualify only with ConfigType 2, 7 or 8. KNX output ports with ConfigType 16
            // are excluded. All of these rows go to the input group.
            if (Port.PortMfc is IAbsPortConfig && (!(Port is AnalogPort) || Port.PortMfc.ConfigType == 2 || Port.PortMfc.ConfigType == 7 || Port.PortMfc.ConfigType == 8))
            {
                if (!(Port is KNXOutPort) || Port.PortMfc.ConfigType != 16)
                {
                    var portMfc = (Port.PortMfc as IAbsPortConfig);

                    // The delay is stored in seconds and edited in hours. For example, a DelaySEC
                    // of 5400 appears as 1.5, since 5400 / 3600 = 1.5. ApplyDelayHoursToAll
                    // handles the change.
                    delayHoursInput = PropertyControlFactory.GetValueControl<DoubleInput>("Delay", portMfc.DelaySEC / 3600d, 120, false, 0, int.MaxValue, 1);
                    var donet = PropertyRowFactory.GetRow<StackPanel>("NewInput1", delayHoursInput, Globals.GetPropertyLabel("NewInput1"));

                    PropertyControls.Add(new RssDesignerItemControls() { Control = donet, HostPanelName = inputPropertyHostPanelName, HostPanelGroupHeader = inputPropertyHostPanelValue });

                    delayHoursInput.ValueChanged += ApplyDelayHoursToAll;

                    // The runtime is edited directly in seconds as an integer from 0 upward, and
                    // ApplyRuntimeSecondsToAll handles the change.
                    cornerRadiusInput = PropertyControlFactory.GetValueControl<IntegerInput>("Runtime", portMfc.RuntimeSEC, 120, false, 0, int.MaxValue);

                    var inputRuntime = PropertyRowFactory.GetRow<StackPanel>("Runtime", cornerRadiusInput, Globals.GetPropertyLabel("Peakburden"));

                    PropertyControls.Add(new RssDesignerItemControls() { Control = inputRuntime, HostPanelName = inputPropertyHostPanelName, HostPanelGroupHeader = inputPropertyHostPanelValue });

                    cornerRadiusInput.ValueChanged += ApplyRuntimeSecondsToAll;

                    // Phase, time phase and analog ports also get an on-value whose range is taken
                    // from the current value's Min and Max on PortMfc.
                    if (Port is TimePhasePort || Port is PhasePort || Port is AnalogPort)
                    {
                        marginInput = PropertyControlFactory.GetValueControl<DoubleInput>("NewInput2", portMfc.OnValue, 120, false, Port.PortMfc.Current.Min, Port.PortMfc.Current.Max);
                        var delay2StackPanel = PropertyRowFactory.GetRow<StackPanel>("NewInput2", marginInput, Globals.GetPropertyLabel("NewInput2"));

                        PropertyControls.Add(new RssDesignerItemControls() { Control = delay2StackPanel, HostPanelName = inputPropertyHostPanelName, HostPanelGroupHeader = inputPropertyHostPanelValue });
                        marginInput.ValueChanged += ApplyOnValueToAll;
                    }
                }
            }

            #endregion NEwInput Delay Control seconds
            #region Simulateor

            // Simulator rows require full mode and a port implementing ISimulate. They exclude
            // analog ports with ConfigType 2, 7 or 8, the same configs that do get delay rows
            // above. They also exclude NTC inputs with ConfigType 4, 5 or 7. The rows go to the
            // isolated group.
            if (Config.FullModus && Port is ISimulate)
            {
                if (Port.PortMfc.PortType != PortTypes.AnalogPort || (Port.PortMfc.ConfigType != 2 && Port.PortMfc.ConfigType != 7 && Port.PortMfc.ConfigType != 8))
                {
                    if (Port.PortMfc.PortType != PortTypes.NtcInput || (Port.PortMfc.ConfigType != 5 && Port.PortMfc.ConfigType != 4 && Port.PortMfc.ConfigType != 7))
                    {
                        var simControl = Port as ISimulate;

                        /*simulate*/
                        showAssignmentCheck = PropertyControlFactory.GetValueControl<CheckBox>("Simulate", simControl.Simulate, 120);
                        var simRow = PropertyRowFactory.GetRow<StackPanel>("Simulate", showAssignmentCheck, Globals.GetPropertyLabel("Simulate"));
                        PropertyControls.Add(new RssDesignerItemControls() { Control = simRow, HostPanelName = isolatedPropertyHostPanelName, HostPanelGroupHeader = isolatedPropertyHostPanelValue });

                        // RelaisByKey ports get only the Simulate checkbox. The max, min, raise
                        // and fall rows are built for every other simulated port. Max and min are
                        // bounded by the port's current range and use its decimal places.
                        if (Port.PortMfc.PortType != PortTypes.RelaisByKey)
                        {
                            /*simulate max*/
                            fontSizeInput = PropertyControlFactory.GetValueControl<DoubleInput>("SimulateMax", simControl.SimulateMax, 120, false, Port.Current.Min, Port.Current.Max, Port.Current.DecimalPlaces);
                            var simMax = PropertyRowFactory.GetRow<StackPanel>("SimulateMax", fontSizeInput, Globals.GetPropertyLabel("SimulateMax"));
                            PropertyControls.Add(new RssDesignerItemControls() { Control = simMax, HostPanelName = isolatedPropertyHostPanelName, HostPanelGroupHeader = isolatedPropertyHostPanelValue });

                            /*simulate min*/
                            lineWidthInput = PropertyControlFactory.GetValueControl<DoubleInput>("SimulateMin", simControl.SimulateMin, 120, false, Port.Current.Min, Port.Current.Max, Port.Current.DecimalPlaces);
                            var simMin = PropertyRowFactory.GetRow<StackPanel>("SimulateMin", lineWidthInput, Globals.GetPropertyLabel("SimulateMin"));
                            PropertyControls.Add(new RssDesignerItemControls() { Control = simMin, HostPanelName = isolatedPropertyHostPanelName, HostPanelGroupHeader = isolatedPropertyHostPanelValue });

                            /*Simulate Raise*/
                            showDescriptionCheck = PropertyControlFactory.GetValueControl<CheckBox>("SimulateRaise", simControl.SimulateRaise, 120);
                            var simRaise = PropertyRowFactory.GetRow<StackPanel>("SimulateRaise", showDescriptionCheck, Globals.GetPropertyLabel("SimulateRaise"));
                            PropertyControls.Add(new RssDesignerItemControls() { Control = simRaise, HostPanelName = isolatedPropertyHostPanelName, HostPanelGroupHeader = isolatedPropertyHostPanelValue });

                            /*Simulate Fall*/
                            showTypeCheck = PropertyControlFactory.GetValueControl<CheckBox>("SimulateFall", simControl.SimulateFall, 120);
                            var simFall = PropertyRowFactory.GetRow<StackPanel>("SimulateFall", showTypeCheck, Globals.GetPropertyLabel("SimulateFall"));
                            PropertyControls.Add(new RssDesignerItemControls() { Control = simFall, HostPanelName = isolatedPropertyHostPanelName, HostPanelGroupHeader = isolatedPropertyHostPanelValue });

                            /*Simulate Raise value*/
                            opacityInput = PropertyControlFactory.GetValueControl<DoubleInput>("SimulateRaiseValue", simControl.SimulateRaiseValue, 120, false, 0, int.MaxValue, Port.Current.DecimalPlaces);
                            var simRaiseValue = PropertyRowFactory.GetRow<StackPanel>("SimulateRaiseValue", opacityInput, Globals.GetPropertyLabel("SimulateRaiseValue"));
                            PropertyControls.Add(new RssDesignerItemControls() { Control = simRaiseValue, HostPanelName = isolatedPropertyHostPanelName, HostPanelGroupHeader = isolatedPropertyHostPanelValue });

                            /*Simulate Fall value*/
                            rotationInput = PropertyControlFactory.GetValueControl<DoubleInput>("SimulateFallValue", simControl.SimulateFallValue, 120, false, 0, int.MaxValue, Port.Current.DecimalPlaces);
                            var simFallValue = PropertyRowFactory.GetRow<StackPanel>("SimulateFallValue", rotationInput, Globals.GetPropertyLabel("SimulateFallValue"));
                            PropertyControls.Add(new RssDesignerItemControls() { Control = simFallValue, HostPanelName = isolatedPropertyHostPanelName, HostPanelGroupHeader = isolatedPropertyHostPanelValue });
                        }

                        #region Setup Simulator

                        // The Simulate checkbox exists on every path into this block, so it is
                        // wired unconditionally.
                        showAssignmentCheck.Checked += EnableSimulateToAll;
                        showAssignmentCheck.Unchecked += DisableSimulateToAll;

                        // The same RelaisByKey test guards this wiring. The six controls it uses
                        // are created only when that test passed above.
                        if (Port.PortMfc.PortType != PortTypes.RelaisByKey)
                        {
                            showDescriptionCheck.Checked += EnableSimulateRaiseToAll;
                            showDescriptionCheck.Unchecked += DisableSimulateRaiseToAll;

                            showTypeCheck.Checked += EnableSimulateFallToAll;
                            showTypeCheck.Unchecked += DisableSimulateFallToAll;

                            opacityInput.ValueChanged += ApplySimulateRaiseValueToAll;
                            rotationInput.ValueChanged += ApplySimulateFallValueToAll;

                            fontSizeInput.ValueChanged += ApplySimulateMaxToAll;
                            lineWidthInput.ValueChanged += ApplySimulateMinToAll;
                        }

                        #endregion Setup Simulator
                    }
                }
            }
            // PropertyControls is rebuilt on every call, but the visible panel is redrawn here
            // only when this item is the canvas's current item. Other items keep their new rows
            // until they are displayed.
            if (RssDesignerCanvas.CurrentDesignerItem == this)
            {
                DisplayProperties();
            }
            #endregion Simulateor
            #endregion Events
        }

        #endregion
    }

    #endregion
}
