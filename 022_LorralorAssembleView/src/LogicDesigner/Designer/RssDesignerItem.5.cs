/*
 * Builds the WPF editors for a designer item's port connectors and links each editor back to the
 * connector model. BuildPropertyPanel stacks rows for one connector entry. Which rows appear
 * depends on the connector's capabilities, its value type, the port type, Config.FullModus and the
 * current schema's SerializeVersion. Several buttons route to OpenVirtualConnectionWindow, which
 * opens a modal dialog unless the schema is running or starting. CreateConnectorControl picks one
 * value editor per connector value type, tags it with the connector and hooks right-click.
 * SetDynamicConnectorEvents and RemoveDynamicConnectorEvents attach and detach sub function block
 * handlers, so added, removed or renamed free connectors refresh the UI.
 */
#region Usings

using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lorralor.Assemble.Model.Common.Designer.Diagram;
using Lorralor.Assemble.Model.Common.Plugin;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.LogicMng;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.View.Controls;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Common.Designer;
using Lorralor.Assemble.ViewModel.Ports;
using Lorralor.Assemble.ViewModel.Ports.Logic;
using Lorralor.Core;
using Lorralor.Core.Designer;

#endregion Usings

namespace Lorralor.Assemble.View.LogicDesigner.Designer
{
    public partial class RssDesignerItem : DesignerItem, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns a vertical StackPanel for one connector entry, with rows added in a fixed order:
        /// time range, scale, Zallavo and module-changeable, send-to-flash, module output and
        /// input, full-mode rows, limits, history interval, then the virtual connection button. The
        /// change handlers write straight into the connector (item) or into paramEntry, so the
        /// panel has no separate apply step.
        /// </summary>
        private object BuildPropertyPanel(PortConnectorEntry paramEntry, Window window, bool isSink)
        {
            var panel = PropertyRowFactory.GetRow<StackPanel>(Orientation.Vertical);
            var item = paramEntry.Connector;
            // The Zallavo row further down uses this as its top margin. A time range control placed
            // above it leaves 5 instead of 10.
            int topMargin = 10;
            // A time range connector gets its own control as the first row, and the later Zallavo
            // row then sits 5 units below it instead of 10.
            if (item.ValueType == PortConnectorValueTypes.TimeRange)
            {
                var timerControl = TimeRangeControl.GetTimeRangeControl(item);
                topMargin = 5;
                panel.Children.Add(timerControl);
            }

            if (item.CanScale)
            {
                // The scale editor starts at item.Scale. Each ValueChanged event converts the box
                // value to double and stores it back into item.Scale.
                var scaleBox = PropertyControlFactory.GetValueControl<DevComponents.WpfEditors.DoubleInput>("scaleBox", item.Scale, 120, false, 0.000001, 1000000000, 6);
                scaleBox.AllowEmptyState = false;
                scaleBox.ValueChanged +=
                    delegate { item.Scale = RSS.Common.Extensions.Convert<double>(scaleBox.Value); };
                var scaleBoxRow = PropertyRowFactory.GetRow<StackPanel>("scaleBoxRow", scaleBox, Globals.GetPropertyLabel("Scale"));
                scaleBoxRow.Margin = new Thickness(10, 2.5, 10, 2.5);
                panel.Children.Add(scaleBoxRow);
            }
            // These are declared outside the if so that a row built here can be added further
            // down, below the Zallavo rows.
            CheckBox send2FlashCheckBox = null;
            StackPanel send2FlashRow = null;
            if (item.CanSend2Flash)
            {
                send2FlashCheckBox = PropertyControlFactory.GetValueControl<CheckBox>(string.Format("Send2FlashBox_{0}", item.ConID),
                    item.Send2Flash, -1,
                    Globals.GetPropertyLabel("Value"));

                // The checkbox starts from item.Send2Flash, but its handlers write StopUpdate in
                // reverse: checking sets StopUpdate to false and unchecking sets it to true.
                send2FlashCheckBox.Checked += delegate { item.StopUpdate = false; };
                send2FlashCheckBox.Unchecked += delegate { item.StopUpdate = true; };
                send2FlashRow = PropertyRowFactory.GetRow<StackPanel>(send2FlashCheckBox, 5);
                // With ShowExternChangeable true, the Zallavo rows sit above this row, so it gets
                // a 2.5 top margin. Otherwise it may come first and gets 10.
                if (item.ShowExternChangeable)
                    send2FlashRow.Margin = new Thickness(10, 2.5, 10, 2.5);
                else
                    send2FlashRow.Margin = new Thickness(10, 10, 10, 2.5);
                if (item.ValueType == PortConnectorValueTypes.TimeRange)
                    send2FlashCheckBox.IsEnabled = false;
            }

            if (item.ShowExternChangeable)
            {
                // ZallavoConnectorsSettings holds connector IDs as one string joined by
                // Globals.Separator. The box starts checked when that string contains this
                // connector's ID text.
                bool check = Port.ZallavoConnectorsSettings.Contains(item.ConID);
                var zallavoChangeableBox = PropertyControlFactory.GetValueControl<CheckBox>(string.Format("zallavoChangeableBox_{0}", item.ConID),
                    check, -1, Globals.GetPropertyLabel("GetFromZallavo"));

                zallavoChangeableBox.Checked +=
                    delegate
                    {
                        var sep = Globals.Separator;

                        // The ID is appended only if it isn't already present. For example,
                        // settings "3" and ConID 7 become "3", the separator, then "7". Empty
                        // settings would begin with the separator.
                        if (!Port.ZallavoConnectorsSettings.Contains(item.ConID+""))
                        {
                            Port.ZallavoConnectorsSettings += sep + item.ConID;
                        }
                    };

                zallavoChangeableBox.Unchecked +=
                    delegate
                    {
                        var sep = Globals.Separator;
                        // Unchecking splits the list, drops every entry equal to the ID text and
                        // rejoins the rest. Entries 3, 7 and 9 with ConID 7 become 3 and 9. If the
                        // ID is absent, the list is rejoined unchanged.
                        var ss = Port.ZallavoConnectorsSettings.Split(sep);
                        var s = ss.Contains(item.ConID + "") ? ss.Where(t => t != item.ConID + "") : ss;
                        Port.ZallavoConnectorsSettings = string.Join(sep, s);
                    };

                var zallavoChangeableBoxRow = PropertyRowFactory.GetRow<StackPanel>(zallavoChangeableBox, 5);
                // topMargin is 10, or 5 when a time range control was added above.
                zallavoChangeableBoxRow.Margin = new Thickness(10, topMargin, 10, 2.5);
                panel.Children.Add(zallavoChangeableBoxRow);

                var assemblyCreateChangeableBox = PropertyControlFactory.GetValueControl<CheckBox>(string.Format("assemblyCreateChangeableBox_{0}", item.ConID),
                   item.IsExternChangeable, -1, Globals.GetPropertyLabel("ModuleChangeable"));

                // This box maps straight onto item.IsExternChangeable, unlike the Zallavo box,
                // which edits the port-level settings string.
                assemblyCreateChangeableBox.Checked +=
                    delegate
                    {
                        item.IsExternChangeable = true;
                    };

                assemblyCreateChangeableBox.Unchecked +=
                    delegate
                    {
                        item.IsExternChangeable = false;
                    };

                var assemblyCreateChangeableBoxRow = PropertyRowFactory.GetRow<StackPanel>(assemblyCreateChangeableBox, 5);
                assemblyCreateChangeableBoxRow.Margin = new Thickness(10, 2.5, 10, 2.5);
                panel.Children.Add(assemblyCreateChangeableBoxRow);
            }

            // The send-to-flash row is built whenever CanSend2Flash is true, but it is shown only
            // in full mode.
            if (item.CanSend2Flash && Config.FullModus)
                panel.Children.Add(send2FlashRow);

            // The module output row is left out for time range connectors and for ports whose type
            // is Logic. When the entry doesn't use outputs, the box still shows IsFBOutput but is
            // disabled.
            if (item.ValueType != PortConnectorValueTypes.TimeRange && Port.PortMfc.PortType != PortTypes.Logic)
            {
                var outputBox = PropertyControlFactory.GetValueControl<CheckBox>(string.Format("FBOutputBox_{0}", item.ConID),
                    paramEntry.IsFBOutput, -1, Globals.GetPropertyLabel("ModuleOutput"));
                if (!paramEntry.UseOutput)
                    outputBox.IsEnabled = false;
                outputBox.Checked += delegate
                {
                    paramEntry.IsFBOutput = true;
                };
                outputBox.Unchecked +=
                    delegate { paramEntry.IsFBOutput = false; };
                var outputRow = PropertyRowFactory.GetRow<StackPanel>(outputBox, 5);
                // The row takes a 10 top margin only when no Zallavo or send-to-flash row can come
                // before it.
                if (item.ShowExternChangeable || item.CanSend2Flash)
                    outputRow.Margin = new Thickness(10, 2.5, 10, 2.5);
                else
                    outputRow.Margin = new Thickness(10, 10, 10, 2.5);
                panel.Children.Add(outputRow);
            }
            // The module input row follows the same rule as the output row and is disabled when
            // paramEntry.UseInput is false.
            if (item.ValueType != PortConnectorValueTypes.TimeRange && Port.PortMfc.PortType != PortTypes.Logic)
            {
                var inputBox = PropertyControlFactory.GetValueControl<CheckBox>(string.Format("FBInputBox_{0}", item.ConID),
                    paramEntry.IsFBInput, -1, Globals.GetPropertyLabel("ModuleInput"));
                if (!paramEntry.UseInput)
                    inputBox.IsEnabled = false;
                inputBox.Checked += delegate
                {
                    paramEntry.IsFBInput = true;
                };
                inputBox.Unchecked +=
                    delegate { paramEntry.IsFBInput = false; };
                var inputRow = PropertyRowFactory.GetRow<StackPanel>(inputBox, 5);
                inputRow.Margin = new Thickness(10, 2.5, 10, 2.5);
                panel.Children.Add(inputRow);
            }
            // These stay null unless the matching row below is created.
            TextBox virtualGroupBox = null;
            TextBox autoConnectNameBox = null;
            DevComponents.WpfEditors.DoubleInput minBox = null;
            DevComponents.WpfEditors.DoubleInput maxBox = null;
            DevComponents.WpfEditors.IntegerInput historyIntervalBox = null;
            DevComponents.WpfEditors.IntegerInput decimalPlacesBox = null;
            // The rows in this block appear only in full mode. Their SerializeVersion checks hide
            // features the current schema format can't store.
            if (Config.FullModus)
            {
                // The box reflects and sets item.SignalUnchangedValues. It is disabled for time
                // range connectors.
                var signalBox = PropertyControlFactory.GetValueControl<CheckBox>(string.Format("SignalBox_{0}", item.ConID),
                    item.SignalUnchangedValues, -1, Globals.GetPropertyLabel("SendOnChange"));

                signalBox.Checked += delegate { item.SignalUnchangedValues = true; };
                signalBox.Unchecked +=
                    delegate { item.SignalUnchangedValues = false; };
                if (item.ValueType == PortConnectorValueTypes.TimeRange)
                    signalBox.IsEnabled = false;

                var signalRow = PropertyRowFactory.GetRow<StackPanel>(signalBox, 5);
                signalRow.Margin = new Thickness(10, 2.5, 10, 2.5);
                panel.Children.Add(signalRow);

                // The ignore-value row needs SerializeVersion 5 or higher and is skipped for time
                // range and logic connectors. Version 4, for instance, shows the virtual group row
                // but not this one.
                if ((int)Globals.CurrentSchema.SerializeVersion >= 5 && item.ValueType != PortConnectorValueTypes.TimeRange && item.ValueType != PortConnectorValueTypes.Logic)
                {
                    var ignoreZeroOrNegativeValuesBox = PropertyControlFactory.GetValueControl<CheckBox>(string.Format("IgnoreEmptyValuesBox_{0}", item.ConID),
                        item.IgnoreEmptyValues, -1, Globals.GetPropertyLabel("IgnoreValue"));

                    ignoreZeroOrNegativeValuesBox.Checked += delegate { item.IgnoreEmptyValues = true; };
                    ignoreZeroOrNegativeValuesBox.Unchecked +=
                        delegate { item.IgnoreEmptyValues = false; };
                    if (item.ValueType == PortConnectorValueTypes.TimeRange)
                        ignoreZeroOrNegativeValuesBox.IsEnabled = false;

                    var ignoreZeroOrNegativeRow =
                        PropertyRowFactory.GetRow<StackPanel>(ignoreZeroOrNegativeValuesBox, 5);
                    ignoreZeroOrNegativeRow.Margin = new Thickness(10, 2.5, 10, 2.5);
                    panel.Children.Add(ignoreZeroOrNegativeRow);
                }

                #region VirtualConnector

                // The virtual group row needs SerializeVersion 4 or higher and excludes time range
                // and logic connectors.
                if ((int) Globals.CurrentSchema.SerializeVersion >= 4 &&
                    item.ValueType != PortConnectorValueTypes.TimeRange &&item.ValueType != PortConnectorValueTypes.Logic)
                {
                    Label vGroupLabel = PropertyControlFactory.GetControl<Label>("VirtualConnectionGroupVGlbl",
                        string.Concat("VC-", Globals.GetResourceValue("VirtualGroup")), 120);
                    virtualGroupBox = PropertyControlFactory.GetValueControl<TextBox>("VirtualConnectionGroupVGname",
                         item.VirtualConnectionGroup, 120, false, 0, 5);
                    // Each keystroke is written into item.VirtualConnectionGroup, so the model
                    // tracks the text box without a confirm step.
                    virtualGroupBox.TextChanged += delegate { item.VirtualConnectionGroup = virtualGroupBox.Text; };

                    Button btnVirtualFind = null;
                    btnVirtualFind = PropertyControlFactory.GetControl<Button>("VirtualConnectionGroupVGBtn",
                        Globals.GetResourceValue("Find"), 100);
                    btnVirtualFind.Margin = new Thickness(0, 0, 0, 0);
                    btnVirtualFind.Height = 24;
                    // Find opens the virtual connection dialog in sink mode (isSet false) for this
                    // connector.
                    btnVirtualFind.Click += delegate { OpenVirtualConnectionWindow(false, item); };

                    // The label and text box form an inner row, and the Find button is placed
                    // beside that row.
                    var vGConV = PropertyRowFactory.GetRow<StackPanel>(PropertyRowFactory.GetRow<StackPanel>(vGroupLabel, virtualGroupBox, 5), btnVirtualFind, 5);
                    panel.Children.Add(vGConV);
                }
                #endregion
                #region VirtualConnectorName
                // The auto-connect name row needs SerializeVersion 7 or higher. Each text change
                // is copied into item.AutoConnectName.
                if ((int)Globals.CurrentSchema.SerializeVersion >= 7 && item.ValueType != PortConnectorValueTypes.TimeRange && item.ValueType != PortConnectorValueTypes.Logic)
                {
                    var label = PropertyControlFactory.GetControl<Label>("VirtualConnectionGroupName", "VC-Name:", 120);

                    autoConnectNameBox = PropertyControlFactory.GetValueControl<TextBox>("VirtualnConGname",
                         item.AutoConnectName, 120, false, 0, 5);
                    autoConnectNameBox.TextChanged += delegate { item.AutoConnectName = autoConnectNameBox.Text; };
                    var autoConV = PropertyRowFactory.GetRow<StackPanel>(label, autoConnectNameBox, 5);
                    panel.Children.Add(autoConV);
                }
                #endregion
            }

            // When the connector allows limit changes, min, max and decimal-places rows are added,
            // each starting from the connector's current value.
            if (item.CanChangeLimits)
            {
                Label decimalPlacesLabel = PropertyControlFactory.GetControl<Label>("decimalPlacesLabel", Globals.GetPropertyLabel("DecimalPlaces"), 100);
                Label minLabel = PropertyControlFactory.GetControl<Label>("minLabel", Globals.GetPropertyLabel("Min"), 100);
                Label maxLabel = PropertyControlFactory.GetControl<Label>("maxLabel", Globals.GetPropertyLabel("Max"), 100);

                minBox = PropertyControlFactory.GetValueControl<DevComponents.WpfEditors.DoubleInput>("minBox", item.Min, 120);
                minBox.AllowEmptyState = false;
                minBox.ShowClearButton = false;
                var minVRow = PropertyRowFactory.GetRow<StackPanel>(minLabel, minBox, 5);
                panel.Children.Add(minVRow);

                maxBox = PropertyControlFactory.GetValueControl<DevComponents.WpfEditors.DoubleInput>("maxBox",
                    item.Max, 120);
                maxBox.AllowEmptyState = false;
                maxBox.ShowClearButton = false;
                var maxVRow = PropertyRowFactory.GetRow<StackPanel>(maxLabel, maxBox, 5);
                panel.Children.Add(maxVRow);


                // The decimal places editor is an IntegerInput seeded from item.DecimalPlaces.
                decimalPlacesBox = PropertyControlFactory.GetValueControl<DevComponents.WpfEditors.IntegerInput>("decimalPlacesBox", item.DecimalPlaces, 120, false, 0, 5);
                decimalPlacesBox.AllowEmptyState = false;
                decimalPlacesBox.ShowClearButton = false;

                var decPlacesRow = PropertyRowFactory.GetRow<StackPanel>(decimalPlacesLabel, decimalPlacesBox, 5);
                panel.Children.Add(decPlacesRow);
            }

            // The history interval row appears only for value types other than logic, string and
            // time range, and only when the port type isn't Logic.
            if (item.ValueType != PortConnectorValueTypes.Logic && item.ValueType != PortConnectorValueTypes.String && item.ValueType != PortConnectorValueTypes.TimeRange && Port.PortMfc.PortType != PortTypes.Logic)
            {
                string displayText = Globals.GetResourceValue("HistoryTimeVL");
                int maxValue = 86400;
                // Schemas below SerializeVersion 9 use the HistoryTimeM label and an upper bound
                // of 1440. Version 9 and above use HistoryTimeVL and 86400.
                if ((int)Globals.CurrentSchema.SerializeVersion < 9)
                {
                    displayText = Globals.GetResourceValue("HistoryTimeM");
                    maxValue = 1440;
                }
                var getHistoryLabel = PropertyControlFactory.GetControl<Label>("GetHistoryInterval", string.Concat(Globals.GetResourceValue("GetHistoryInterval"), "*",  displayText), 120);
                // A stored uint.MaxValue is shown as -1, and the box's minimum of -1 lets that
                // value be entered. Any other stored interval is shown as it is.
                object i = item.GetHistoryInterval1;
                if (item.GetHistoryInterval1 == uint.MaxValue) i = -1;
                historyIntervalBox = PropertyControlFactory.GetValueControl<DevComponents.WpfEditors.IntegerInput>("HistoryIntervalBox",
                    i, 120);
                historyIntervalBox.MinValue = -1;
                historyIntervalBox.MaxValue = maxValue;
                historyIntervalBox.AllowEmptyState = false;
                historyIntervalBox.ShowClearButton = false;

                var historyIntervalRow =
                    PropertyRowFactory.GetRow<StackPanel>(getHistoryLabel, historyIntervalBox, 5);
                panel.Children.Add(historyIntervalRow);
            }
            // Every connector except a time range one gets this button. It opens the dialog in
            // sink mode for paramEntry.Connector.
            if (item.ValueType != PortConnectorValueTypes.TimeRange)
            {
                Button vConnectionButton = null;
                vConnectionButton = PropertyControlFactory.GetControl<Button>("CreateVirtualConnectionButton",
                  Globals.GetResourceValue("CreateVirtualConnection"), 220);
                vConnectionButton.Margin = new Thickness(0, 10, 0, 0);
                vConnectionButton.Height = 30;
                vConnectionButton.Click +=
                    delegate { OpenVirtualConnectionWindow(false, paramEntry.Connector); };
                panel.Children.Add(vConnectionButton);
            }
            return panel;
        }

        /// <summary>
        /// Opens the modal virtual connection dialog for a connector. It returns early with an
        /// information message while the schema is running or starting. isSet chooses SetSource
        /// over SetSink. Both receive the same arguments. Any exception, including a failed cast to
        /// SchemaMfc, is logged, and the method then returns normally.
        /// </summary>
        internal void OpenVirtualConnectionWindow(bool isSet, PortConnector item)
        {
            try
            {
                if (((SchemaMfc)ParentCanvas.CanvasFunctionBlock.Schema).IsRunning || ((SchemaMfc)ParentCanvas.CanvasFunctionBlock.Schema).IsStarting)
                {
                    MessageBox.Show(Globals.GetResourceValue("VirtualConnectionError"), Globals.GetResourceValue("BadActionError"), MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                var window = new VirtualConnectionWindow();
                string standardModus = "Standard";
                // The mode passed to the dialog is "Standard" unless the port is a BasicPortBase,
                // in which case its DisplayModulAssignment is used.
                if (Port is BasicPortBase)
                {
                    standardModus = ((BasicPortBase) Port).DisplayModulAssignment;
                }
                if (isSet)
                {
                    // The dialog gets the connector's group, port type, value type, owning
                    // function block's Guid and name, port address and name, ConID, and the
                    // connector's label from this item's Port.
                    window.SetSource(Port.FunctionBlock.Schema, item.VirtualConnectionGroup, item.Port.PortType, item.ValueType, standardModus,
                                     item.Port.FunctionBlock.Guid, item.Port.FBAddress, item.ConID, item.Port.FunctionBlock.Name, item.Port.Name, Port.GetConnectorLabel(item.ConID));
                }
                else
                {
                    window.SetSink(Port.FunctionBlock.Schema, item.VirtualConnectionGroup, item.Port.PortType, item.ValueType, standardModus,
                                   item.Port.FunctionBlock.Guid, item.Port.FBAddress, item.ConID, item.Port.FunctionBlock.Name, item.Port.Name, Port.GetConnectorLabel(item.ConID));
                }
                // ShowDialog blocks until the user closes the window.
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                Logging.Log.Error("CreateVirtualConnection", ex);
            }

        }

        /// <summary>
        /// Builds the control name used for bool and text editors. ConID 12 gives "value_id_12".
        /// </summary>
        private string GetConnectorKey( PortConnector connector)
        {
            return "value_id_" + connector.ConID;
        }

        /// <summary>
        /// Returns the value editor for one connector and reports through multiline how it was
        /// classified. Each case assigns multiline. Every case but the default tags the control
        /// with the connector and adds the right-click handler. Unknown value types return null.
        /// </summary>
        private Control CreateConnectorControl(PortConnector PC, int width, bool isReadOnly, out bool multiline)
        {
            Control control = null;
            switch (PC.ValueType)
            {
                case PortConnectorValueTypes.Bool:
                    // Some bool connectors on function block ports get a three-choice combo
                    // instead of a checkbox: ConIDs 12, 14 and 15 when ConfigType is 3, and ConID
                    // 12 when ConfigType is 2.
                    if (PC.Port.PortType == PortTypes.FunctionBlock)
                    {
                        if ((PC.Port.ConfigType == 3 && (PC.ConID == 12 || PC.ConID == 14 || PC.ConID == 15))
                            || (PC.Port.ConfigType == 2 && PC.ConID == 12))
                        {
                            var values = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<double, string>>();
                            // Choice keys are -1 for Standard, PC.Max for Maximum and PC.Min for
                            // LockOff. The combo is created with PC.Value and the display and
                            // value member names "Value" and "Key".
                            values.Add(new System.Collections.Generic.KeyValuePair<double, string> (-1, Globals.GetResourceViewModelValue("ConfigModusAddresses","Standard")));
                            values.Add(new System.Collections.Generic.KeyValuePair<double, string>(PC.Max , Globals.GetResourceViewModelValue("ConfigModusAddresses","Maximum")));
                            values.Add(new System.Collections.Generic.KeyValuePair<double, string>(PC.Min, Globals.GetResourceViewModelValue("ConfigModusAddresses", "LockOff")));
                            control = PropertyControlFactory.GetValueControl<ComboBox>("boolCombo", PC.Value, 87, values,"Value","Key");
                            var  boolCombo = control as ComboBox;
                            boolCombo.SelectionChanged += delegate(object sender, SelectionChangedEventArgs e) {
                                var newValue = System.Convert.ToDouble(((System.Collections.Generic.KeyValuePair<double, string>)(boolCombo.SelectedItem)).Key);
                            };
                            multiline = true;
                            // break leaves the switch, so the combo still gets the Tag and
                            // right-click handler below.
                            break;
                        }
                    }
                    var boolBox = PropertyControlFactory.GetValueControl<CheckBox>(GetConnectorKey(PC), 
                        PC.Value, width, isReadOnly);
                    control = boolBox as CheckBox;
                    // A checked box stores 1 and an unchecked box stores -1, not 0.
                    boolBox.Checked += delegate
                                           {
                                               PC.Value = 1;
                                           };
                    boolBox.Unchecked += delegate
                                             {
                                                 PC.Value = -1;
                                             };
                    multiline = true;
                    break;

                case PortConnectorValueTypes.String:
                    control = CreateTextConnectorControl(PC, width, isReadOnly);
                    multiline = true;
                    break;

                // Double connectors use the up-down editor from GetUpDown.
                case PortConnectorValueTypes.Double:
                    control = GetUpDown(PC, width, isReadOnly);
                    multiline = true;
                    break;

                // A logic connector gets an empty label with multiline false.
                case PortConnectorValueTypes.Logic:
                    control = new Label();
                    multiline = false;
                    break;
                case PortConnectorValueTypes.TimeRange:
                    // A time range connector shows a LogikModus label that is 35 wider than
                    // requested and padded 32 on the left.
                    control = PropertyControlFactory.GetValueControl<Label>("FBControlName",(object)string.Empty, width + 35, Globals.GetResourceValue("LogikModus"));
                    control.Padding = new Thickness(32, 0, 0, 0);
                    multiline = true;
                    break;
                // This returns before the tagging step, so unsupported types yield null with no
                // handler.
                default:
                    multiline = false;
                   return control;
            }
            if (control != null)
            {
                // The Tag keeps the connector on the control that received the right-click.
                control.MouseRightButtonDown += OpenSameConnectorDialog;
                control.Tag = PC;
            }
            return control;
        }
        #region Events
        #region EventRegistration
        /// <summary>
        /// Subscribes to the sub function block's connector events and returns true only when the
        /// port is a FunctionBlockPort with a non-null SubFunctionBlock. Each call adds another
        /// subscription, so calling it again without RemoveDynamicConnectorEvents would run each
        /// handler more than once.
        /// </summary>
        public bool SetDynamicConnectorEvents()
        {
            if (Port is FunctionBlockPort && ((FunctionBlockPort)Port).PortMfc.SubFunctionBlock != null)
            {
                ((FunctionBlockPort)Port).PortMfc.SubFunctionBlock.FreeConnectorAdded += OnFreeConnectorAdded;
                ((FunctionBlockPort)Port).PortMfc.SubFunctionBlock.FreeConnectorsRemoved += OnFreeConnectorsRemoved;
                ((FunctionBlockPort)Port).PortMfc.SubFunctionBlock.ConnectorRenamed += OnConnectorRenamed;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Detaches the same three handlers. In .NET, removing a handler that was never added has
        /// no effect, so this can run even if the Set call returned false.
        /// </summary>
        public void RemoveDynamicConnectorEvents()
        {
            if (Port is FunctionBlockPort)
            {
                var fb = ((FunctionBlockPort)Port).PortMfc.SubFunctionBlock;
                if (fb != null)
                {
                    fb.FreeConnectorAdded -= OnFreeConnectorAdded;
                    fb.FreeConnectorsRemoved -= OnFreeConnectorsRemoved;
                    fb.ConnectorRenamed -= OnConnectorRenamed;
                }
            }
        }

        #endregion

        /// <summary>
        /// The sender carries the removed connectors as a PortConnector array. Their UI is deleted
        /// and refreshed before the function block is told about the removal. A sender of any other
        /// type makes the cast throw.
        /// </summary>
        private void OnFreeConnectorsRemoved(object sender)
        {
            DeleteConnectors((PortConnector[])sender);
            RefreshUI();
            ((FunctionBlockMfc)Port.FunctionBlock).OnFreeConnectorRemoved((PortConnector[])sender);
        }

        /// <summary>
        /// A rename only needs a UI refresh, because the labels are re-read from the port.
        /// </summary>
        private void OnConnectorRenamed(object sender)
        {
            RefreshUI();
        }

        /// <summary>
        /// An added free connector only triggers a refresh. The new editors come from rebuilding
        /// the UI.
        /// </summary>
        private void OnFreeConnectorAdded(object sender)
        {
            RefreshUI();
        }

        #endregion Events
        #region PropertyControlFactory

        /// <summary>
        /// Creates a text box named by GetConnectorKey from the connector's Value, Min, Max and
        /// DecimalPlaces (cast to int), and attaches this item's TextChanged handler.
        /// </summary>
        private Control CreateTextConnectorControl(PortConnector param, int width, bool isReadOnly)
        {
            var control = PropertyControlFactory.GetValueControl<TextBox>(GetConnectorKey(param), param.Value, width, isReadOnly, param.Min,
                                                                 param.Max, (int)param.DecimalPlaces);
            (control as TextBox).TextChanged += TextChanged;
            return control;
        }
        #endregion


        #region Logic
        /// <summary>
        /// Value Changed Event
        /// </summary>
        private void TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        #endregion Logic
    }
}
