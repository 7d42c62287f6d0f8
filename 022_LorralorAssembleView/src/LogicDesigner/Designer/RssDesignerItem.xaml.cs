/*
 * Event handlers and refresh callbacks for a logic-designer item that shows a single Port, moving
 * values from its WPF controls into the Port model and its PortMfc object. Many commands first ask
 * LogicDesignerViewModel.ChangeAllList for a list of items. When that list is not null, the change
 * goes to every listed item, sometimes filtered by a DesignerTypeFilters predicate or
 * IsConfigTypeTarget; when it is null, only this item's Port changes. The Refresh* callbacks write
 * model state back into combo boxes and check boxes. While they do, they raise isEditing,
 * isExpanded or isLoaded, so the matching change handlers return early instead of writing the same
 * value back. Device-chooser and same-connector dialogs are modal, so the code after ShowDialog
 * runs only once the dialog has closed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DevComponents.WPF.Controls;
using DevComponents.WpfEditors;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Bacnet;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.View.Common;
using Lorralor.Assemble.View.Controls;
using Lorralor.Assemble.View.Controls.Bacnet;
using Lorralor.Assemble.View.Controls.Codesys;
using Lorralor.Assemble.View.Controls.CustomProtocol;
using Lorralor.Assemble.View.Controls.Dali;
using Lorralor.Assemble.View.Controls.FileIO;
using Lorralor.Assemble.View.Controls.Lists;
using Lorralor.Assemble.View.Controls.MBus;
using Lorralor.Assemble.View.Controls.Modbus;
using Lorralor.Assemble.View.Controls.MQTTIO;
using Lorralor.Assemble.View.Controls.OpcXml;
using Lorralor.Assemble.View.Controls.Snmp;
using Lorralor.Assemble.View.LogicDesigner.ViewModel;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Library;
using Lorralor.Assemble.ViewModel.Ports;
using Lorralor.Assemble.ViewModel.Ports.Extensions;
using Lorralor.Assemble.ViewModel.Ports.Logic;
using Lorralor.Assemble.ViewModel.Ports.Wago;
using Lorralor.Core.Designer;
using Lorralor.Core.Logging;
using Binding = System.Windows.Data.Binding;
using Control = System.Windows.Controls.Control;
using TextBox = System.Windows.Controls.TextBox;

namespace Lorralor.Assemble.View.LogicDesigner.Designer
{
    public partial class RssDesignerItem : DesignerItem, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Opens a modal dialog for the connector stored in the clicked control's Tag. Connectors
        /// whose value type is String, Object or Array get no dialog, and neither does a sender
        /// whose Tag is not a PortConnector.
        /// </summary>
        private void OpenSameConnectorDialog(object sender, MouseButtonEventArgs e)
        {
            // Any exception in building or showing the dialog is logged and swallowed. This
            // includes a FormatException from parsing OriginalGuid, or a failing cast of sender to
            // Control.
            try
            {
                PortConnector connector = ((Control)sender).Tag as PortConnector;
                if (connector != null
                    && connector.ValueType != PortConnectorValueTypes.String
                    && connector.ValueType != PortConnectorValueTypes.Object
                    && connector.ValueType != PortConnectorValueTypes.Array)
                {
                    ListChangeSameConnector list = new ListChangeSameConnector();
                    list.Connector = connector;
                    // OriginalGuid is parsed from its string form, so the function block must
                    // carry a valid GUID text here.
                    list.OriginalFBGuid = new Guid(Port.FunctionBlock.OriginalGuid);
                    list.Schema = Globals.CurrentSchema;

                    // The dialog window is titled from a resource lookup. It can be resized with a
                    // grip, and it will not shrink below 600 by 650 units because SizeToContent is
                    // set to Manual.
                    Window window = Helper.GetApplicationWindow(Globals.GetResourceValue(ResourceKeys.fu(-1519558612)));
                    window.ResizeMode = ResizeMode.CanResizeWithGrip;
                    window.SizeToContent = SizeToContent.Manual;
                    window.MinHeight = 650d;
                    window.MinWidth = 600d;
                    window.Content = list;
                    // ShowDialog blocks until the list control's window is closed.
                    window.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ResourceKeys.fu(-1519558560), ex);
            }
        }

        /// <summary>
        /// Applies to ColorPort only. The picked colour is packed into an unsigned integer by
        /// ConvertExt.Color2UInt, widened to double and stored as the port's Current value.
        /// </summary>
        private void ColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            if (Port is ColorPort)
            {
                ((PortBase)(Port as ColorPort)).Current.Value = (DoubleN)(double)ConvertExt.Color2UInt(colorControl.Color);
            }
        }

        /// <summary>
        /// Opens the device chooser that matches the port's concrete type. At most one branch runs,
        /// the first type test that matches. RefreshUI is called afterwards in every case, even
        /// when no branch matched.
        /// </summary>
        private void ShowDeviceChooser(object sender, RoutedEventArgs e)
        {
            if (Port is ModbusPort)
            {
                // Only the Modbus path snapshots the port's connections before the chooser and
                // reloads them afterwards. This lets connections survive changes the chooser makes
                // to the port.
                List<object> connections = Globals.SaveConnectionsForPortInLD(Port);
                ModbusDeviceChooser chooser = new ModbusDeviceChooser(Port as ModbusPort);
                chooser.ShowDialog();
                Globals.ReLoadConnectionsForPortInLD(new PortParameter(Port, connections));
            }
            else if (Port is BacnetPort)
            {
                BacnetDeviceChooser chooser = new BacnetDeviceChooser(Port as BacnetPort);
                chooser.ShowDialog();
            }
            else if (Port is DaliPort)
            {
                DaliDeviceChooser chooser = new DaliDeviceChooser(Port as DaliPort);
                chooser.ShowDialog();
            }
            else if (Port is MBusPort)
            {
                MBusDeviceChooser chooser = new MBusDeviceChooser(Port as MBusPort);
                chooser.ShowDialog();
            }
            else if (Port is CustomProtocolPort)
            {
                CustomProtocolDeviceChooser chooser = new CustomProtocolDeviceChooser(Port as CustomProtocolPort);
                chooser.ShowDialog();
            }
            else if (Port is CodesysPort)
            {
                CodesysDeviceChooser chooser = new CodesysDeviceChooser(Port as CodesysPort);
                chooser.ShowDialog();
            }
            else if (Port is OpcXmlPort)
            {
                OpcXmlDeviceChooser chooser = new OpcXmlDeviceChooser(Port as OpcXmlPort);
                chooser.ShowDialog();
            }
            else if (Port is MQTTIOPort)
            {
                MQTTIODeviceChooser chooser = new MQTTIODeviceChooser(Port as MQTTIOPort);
                chooser.ShowDialog();
            }
            else if (Port is SnmpPort)
            {
                SnmpDeviceChooser chooser = new SnmpDeviceChooser(Port as SnmpPort);
                chooser.ShowDialog();
            }
            else if (Port is FilePort)
            {
                FileDeviceChooser chooser = new FileDeviceChooser(Port as FilePort);
                chooser.ShowDialog();
            }
            RefreshUI();
        }

        /// <summary>
        /// Callback that pushes the port's CurrentPortMode into dataTypeCombo and tells the
        /// function block the port was renamed. isEditing stays true during the combo update, so
        /// PortModeChanged ignores the selection change it causes.
        /// </summary>
        private void RefreshPortMode(object obj)
        {
            isEditing = true;
            dataTypeCombo.SelectedValue = Port.CurrentPortMode;
            Port.FunctionBlock.OnPortRenamed(Port);
            isEditing = false;
        }

        /// <summary>
        /// Writes a user-chosen port mode back to the port. A null selection is ignored, and so is
        /// any change made while RefreshPortMode is running.
        /// </summary>
        private void PortModeChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isEditing)
                return;

            if (dataTypeCombo.SelectedValue != null)
            {
                // SelectedValue is unboxed as byte, so the combo's values must be bytes.
                Port.CurrentPortMode = (byte)dataTypeCombo.SelectedValue;
            }
        }

        /// <summary>
        /// Makes dataTypeCombo match the port's current mode. Kombi selects value 1 and any other
        /// mode selects value 0. The cast means Port must be a KombiPortBase.
        /// </summary>
        private void ToggleKombiMode(object sender, RoutedEventArgs e)
        {
            if (((KombiPortBase)Port).CurrentPortMode == KombiPortModes.Kombi)
            {
                dataTypeCombo.SelectedValue = (byte)1;
                return;
            }
            dataTypeCombo.SelectedValue = (byte)0;
        }

        /// <summary>
        /// directionCombo can still be null while the XAML is being built, and the method then does
        /// nothing.
        /// </summary>
        private void KombiModeChanged(object sender, SelectionChangedEventArgs e)
        {
            if (directionCombo == null)
                return;

            // The selected item must be a KeyValuePair<byte, string>. Key 1 enables the direction
            // list and fills it from the port's Kombi mode ports.
            if (((KeyValuePair<byte, string>)dataTypeCombo.SelectedItem).Key == 1)
            {
                directionCombo.IsEnabled = true;
                directionCombo.ItemsSource = ((KombiPortBase)Port).GetKombiModePorts();
                // Preselects the port's stored address, so reopening the list shows the current
                // choice.
                directionCombo.SelectedValue = ((KombiPortBase)Port).CurrentKombiMAddress;
                return;
            }
            // Any other key disables the direction list and clears its selection with index -1.
            // ApplyKombiMode then keeps the stored address.
            directionCombo.IsEnabled = false;
            directionCombo.SelectedIndex = -1;
        }

        /// <summary>
        /// Commits both combos to a KombiPortBase. The mode and the optional address are set before
        /// SetPortKombiMode, so the PortMfc reads the new values.
        /// </summary>
        private void ApplyKombiMode(object sender, RoutedEventArgs e)
        {
            if (Port is KombiPortBase)
            {
                KombiPortBase kombiPort = Port as KombiPortBase;
                // The byte in SelectedValue is converted to KombiPortModes. With no selection the
                // unboxing throws, so a mode must be chosen first.
                kombiPort.CurrentPortMode = (KombiPortModes)(byte)dataTypeCombo.SelectedValue;
                if (directionCombo.SelectedValue != null)
                {
                    kombiPort.CurrentKombiMAddress = (ushort)directionCombo.SelectedValue;
                }
                kombiPort.PortMfc.SetPortKombiMode();
            }
        }

        /// <summary>
        /// Callback that reloads the config type into configComboBox, refreshes the port name and
        /// notifies the function block. isExpanded stays true for the whole update, so
        /// ConfigTypeChanged skips the selection change caused here.
        /// </summary>
        private void RefreshConfigType(object obj)
        {
            isExpanded = true;
            configComboBox.SelectedValue = Port.PortMfc.ConfigType;
            Port.RefreshName();
            Port.FunctionBlock.OnPortRenamed(Port);
            // The full UI is rebuilt only for ports that ask for it through RefreshAtConfigChange.
            if (Port.RefreshAtConfigChange)
            {
                RefreshUI();
            }
            isExpanded = false;
        }

        /// <summary>
        /// Applies the chosen config type. Nothing happens while isExpanded is set or while the
        /// combo, its value or Port is null.
        /// </summary>
        private void ConfigTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isExpanded)
                return;

            if (configComboBox != null && configComboBox.SelectedValue != null && Port != null)
            {
                List<RssDesignerItem> items = LogicDesignerViewModel.ChangeAllList<RssDesignerItem>();
                if (items != null)
                {
                    // In the list case only items accepted by IsConfigTypeTarget change. Each gets
                    // the same byte value, and SetPortConfig runs only for BasicPortBase ports.
                    foreach (RssDesignerItem item in items.Where(IsConfigTypeTarget))
                    {
                        item.Port.PortMfc.ConfigType = (byte)configComboBox.SelectedValue;
                        if (item.Port is BasicPortBase)
                        {
                            ((BasicPortBase)item.Port).PortMfc.SetPortConfig();
                        }
                    }
                }
                else
                {
                    Port.PortMfc.ConfigType = (byte)configComboBox.SelectedValue;
                    if (Port is BasicPortBase)
                    {
                        ((BasicPortBase)Port).PortMfc.SetPortConfig();
                    }
                }
            }
        }

        /// <summary>
        /// Return commits the formula text of a CalcPort. CalcFormularChanged writes the same
        /// property, so either event leaves the same value.
        /// </summary>
        private void CalcFormularKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && Port is CalcPort)
            {
                (Port as CalcPort).Formular = (sender as TextBox).Text;
            }
        }

        private void CalcFormularChanged(object sender, RoutedEventArgs e)
        {
            if (Port is CalcPort)
            {
                (Port as CalcPort).Formular = (sender as TextBox).Text;
            }
        }

        /// <summary>
        /// On Return, copies the text box into the message field of every port type it matches. The
        /// tests are separate ifs, so a port that passes several of them gets each assignment.
        /// </summary>
        private void MessageKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (Port is MessagePort)
                {
                    (Port as MessagePort).DefaultMessageText = (sender as TextBox).Text;
                }
                if (Port is LanPort)
                {
                    (Port as LanPort).Message = (sender as TextBox).Text;
                }
                if (Port is CustomProtocolPort)
                {
                    (Port as CustomProtocolPort).Message = (sender as TextBox).Text;
                }
                if (Port is SmsPort)
                {
                    (Port as SmsPort).Message = (sender as TextBox).Text;
                }
            }
        }

        /// <summary>
        /// Same writes as MessageKeyDown, but with no key condition.
        /// </summary>
        private void MessageTextChanged(object sender, RoutedEventArgs e)
        {
            if (Port is MessagePort)
            {
                (Port as MessagePort).DefaultMessageText = (sender as TextBox).Text;
            }
            if (Port is LanPort)
            {
                (Port as LanPort).Message = (sender as TextBox).Text;
            }
            if (Port is CustomProtocolPort)
            {
                (Port as CustomProtocolPort).Message = (sender as TextBox).Text;
            }
            if (Port is SmsPort)
            {
                (Port as SmsPort).Message = (sender as TextBox).Text;
            }
        }

        /// <summary>
        /// On Return, stores the text as the MessagePort subject.
        /// </summary>
        private void MessageSubjectKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && Port is MessagePort)
            {
                (Port as MessagePort).DefaultMessageSubject = (sender as TextBox).Text;
            }
        }

        /// <summary>
        /// Writes the text into the MessagePort's DefaultMessageSubject, the same property
        /// MessageSubjectKeyDown sets.
        /// </summary>
        private void ReceivePortNameChanged(object sender, RoutedEventArgs e)
        {
            if (Port is MessagePort)
            {
                (Port as MessagePort).DefaultMessageSubject = (sender as TextBox).Text;
            }
        }

        /// <summary>
        /// On Return, stores the text as the NetSndPort's receive port name.
        /// </summary>
        private void ReceivePortNameKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && Port is NetSndPort)
            {
                (Port as NetSndPort).ReceivePortName = (sender as TextBox).Text;
            }
        }

        /// <summary>
        /// Writes the text into the NetSndPort's ReceivePortName, the same property
        /// ReceivePortNameKeyDown sets.
        /// </summary>
        private void HostnameChanged(object sender, RoutedEventArgs e)
        {
            if (Port is NetSndPort)
            {
                (Port as NetSndPort).ReceivePortName = (sender as TextBox).Text;
            }
        }

        /// <summary>
        /// On Return, applies the text as host names. For NetSndPort the text must pass
        /// CheckHostname; otherwise the box is emptied and the port keeps its old value.
        /// </summary>
        private void HostnameKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (Port is NetSndPort)
                {
                    NetSndPort netSndPort = Port as NetSndPort;
                    if (netSndPort.CheckHostname((sender as TextBox).Text))
                    {
                        netSndPort.Hostnames = (sender as TextBox).Text;
                    }
                    else
                    {
                        (sender as TextBox).Text = string.Empty;
                    }
                }
                if (Port is LanPort)
                {
                    (Port as LanPort).Hostnames = (sender as TextBox).Text;
                }
                // For CustomProtocolPort this box supplies MessageAnswerBegin rather than a host
                // name.
                if (Port is CustomProtocolPort)
                {
                    (Port as CustomProtocolPort).MessageAnswerBegin = (sender as TextBox).Text;
                }
            }
        }

        /// <summary>
        /// Same validation and writes as HostnameKeyDown, with no key condition.
        /// </summary>
        private void HostnameTextChanged(object sender, RoutedEventArgs e)
        {
            if (Port is NetSndPort)
            {
                NetSndPort netSndPort = Port as NetSndPort;
                if (netSndPort.CheckHostname((sender as TextBox).Text))
                {
                    netSndPort.Hostnames = (sender as TextBox).Text;
                }
                else
                {
                    (sender as TextBox).Text = string.Empty;
                }
            }
            if (Port is LanPort)
            {
                (Port as LanPort).Hostnames = (sender as TextBox).Text;
            }
            if (Port is CustomProtocolPort)
            {
                (Port as CustomProtocolPort).MessageAnswerBegin = (sender as TextBox).Text;
            }
        }

        /// <summary>
        /// On Return, stores the text in a CommentPort. CommentTextChanged writes the same
        /// property.
        /// </summary>
        private void CommentKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && Port is CommentPort)
            {
                (Port as CommentPort).Text = (sender as TextBox).Text;
            }
        }

        private void CommentTextChanged(object sender, RoutedEventArgs e)
        {
            if (Port is CommentPort)
            {
                (Port as CommentPort).Text = (sender as TextBox).Text;
            }
        }

        /// <summary>
        /// Turns tracing off for every listed item with no type filter, or for this port alone when
        /// no list is returned.
        /// </summary>
        private void DisableTrace(object sender, RoutedEventArgs e)
        {
            List<RssDesignerItem> items = LogicDesignerViewModel.ChangeAllList<RssDesignerItem>();
            if (items != null)
            {
                foreach (RssDesignerItem item in items)
                {
                    item.Port.PortMfc.Trace = false;
                }
            }
            else
            {
                Port.PortMfc.Trace = false;
            }
        }

        /// <summary>
        /// Turns tracing on, in the same way as DisableTrace.
        /// </summary>
        private void EnableTrace(object sender, RoutedEventArgs e)
        {
            List<RssDesignerItem> items = LogicDesignerViewModel.ChangeAllList<RssDesignerItem>();
            if (items != null)
            {
                foreach (RssDesignerItem item in items)
                {
                    item.Port.PortMfc.Trace = true;
                }
            }
            else
            {
                Port.PortMfc.Trace = true;
            }
        }

        /// <summary>
        /// Clears ClearAtError on each target whose PortMfc is a BasicPortBaseMfc. Other ports are
        /// skipped without notice.
        /// </summary>
        private void DisableClearAtError(object sender, RoutedEventArgs e)
        {
            List<RssDesignerItem> items = LogicDesignerViewModel.ChangeAllList<RssDesignerItem>();
            if (items != null)
            {
                foreach (RssDesignerItem item in items)
                {
                    BasicPortBaseMfc mfc = item.Port.PortMfc as BasicPortBaseMfc;
                    if (mfc != null)
                    {
                        mfc.ClearAtError = false;
                    }
                }
            }
            else
            {
                BasicPortBaseMfc mfc = Port.PortMfc as BasicPortBaseMfc;
                if (mfc != null)
                {
                    mfc.ClearAtError = false;
                }
            }
        }

        /// <summary>
        /// Sets ClearAtError, with the same type check as DisableClearAtError.
        /// </summary>
        private void EnableClearAtError(object sender, RoutedEventArgs e)
        {
            List<RssDesignerItem> items = LogicDesignerViewModel.ChangeAllList<RssDesignerItem>();
            if (items != null)
            {
                foreach (RssDesignerItem item in items)
                {
                    BasicPortBaseMfc mfc = item.Port.PortMfc as BasicPortBaseMfc;
                    if (mfc != null)
                    {
                        mfc.ClearAtError = true;
                    }
                }
            }
            else
            {
                BasicPortBaseMfc mfc = Port.PortMfc as BasicPortBaseMfc;
                if (mfc != null)
                {
                    mfc.ClearAtError = true;
                }
            }
        }

        /// <summary>
        /// Hides BACnet for the targets and drops their BacnetConfig. ShowBacnet does not restore
        /// the dropped config.
        /// </summary>
        private void HideBacnet(object sender, RoutedEventArgs e)
        {
            List<RssDesignerItem> items = LogicDesignerViewModel.ChangeAllList<RssDesignerItem>();
            if (items != null)
            {
                foreach (RssDesignerItem item in items)
                {
                    item.Port.PortMfc.VisibleBacnet = false;
                    item.Port.PortMfc.BacnetConfig = null;
                }
            }
            else
            {
                Port.PortMfc.VisibleBacnet = false;
                Port.PortMfc.BacnetConfig = null;
            }
        }

        /// <summary>
        /// Marks the targets visible for BACnet, then rebuilds the BACnet object list once from the
        /// current schema's function block, passing null for the dictionary.
        /// </summary>
        private void ShowBacnet(object sender, RoutedEventArgs e)
        {
            List<RssDesignerItem> items = LogicDesignerViewModel.ChangeAllList<RssDesignerItem>();
            if (items != null)
            {
                foreach (RssDesignerItem item in items)
                {
                    item.Port.PortMfc.VisibleBacnet = true;
                }
            }
            else
            {
                Port.PortMfc.VisibleBacnet = true;
            }
            BacnetServer.CreateObjectList((FunctionBlockMfc)Globals.CurrentSchema.FunctionBlock, (Dictionary<ulong, PortBaseMfc>)null);
        }

        /// <summary>
        /// Returns while isLoaded is set, so check-box updates made by refresh callbacks do not
        /// trigger it.
        /// </summary>
        private void DeactivateManualMode(object sender, RoutedEventArgs e)
        {
            if (isLoaded)
                return;

            List<RssDesignerItem> items = LogicDesignerViewModel.ChangeAllList<RssDesignerItem>();
            if (items != null)
            {
                // Only items accepted by CanDeactivateManualMode are changed, and each one
                // refreshes its own UI.
                foreach (RssDesignerItem item in items.Where(DesignerTypeFilters.CanDeactivateManualMode))
                {
                    ((IManualModeMfc)item.Port.PortMfc).ManualModeIsActive = false;
                    item.RefreshUI();
                }
            }
            else
            {
                ((IManualModeMfc)Port.PortMfc).ManualModeIsActive = false;
                RefreshUI();
            }
        }

        /// <summary>
        /// Mirror of DeactivateManualMode that sets manual mode on, filtered by
        /// CanActivateManualMode.
        /// </summary>
        private void ActivateManualMode(object sender, RoutedEventArgs e)
        {
            if (isLoaded)
                return;

            List<RssDesignerItem> items = LogicDesignerViewModel.ChangeAllList<RssDesignerItem>();
            if (items != null)
            {
                foreach (RssDesignerItem item in items.Where(DesignerTypeFilters.CanActivateManualMode))
                {
                    ((IManualModeMfc)item.Port.PortMfc).ManualModeIsActive = true;
                    item.RefreshUI();
                }
            }
            else
            {
                ((IManualModeMfc)Port.PortMfc).ManualModeIsActive = true;
                RefreshUI();
            }
        }

        /// <summary>
        /// Callback that copies FreigabeExt into firstCheckBox. isLoaded is set during the write so
        /// the Enable/Disable handlers return early.
        /// </summary>
        private void RefreshFreigabe(object obj)
        {
            isLoaded = true;
            firstCheckBox.IsChecked = Port.FreigabeExt;
            isLoaded = false;
        }

        /// <summary>
        /// Clears FreigabeExt on items passing CanDisableFreigabe, or on this port when no list is
        /// returned.
        /// </summary>
        private void DisableFreigabe(object sender, RoutedEventArgs e)
        {
            if (isLoaded)
                return;

            List<RssDesignerItem> items = LogicDesignerViewModel.ChangeAllList<RssDesignerItem>();
            if (items != null)
            {
                foreach (RssDesignerItem item in items.Where(DesignerTypeFilters.CanDisableFreigabe))
                {
                    item.Port.FreigabeExt = false;
                }
            }
            else
            {
                Port.FreigabeExt = false;
            }
        }

        /// <summary>
        /// Sets FreigabeExt on items passing CanEnableFreigabe, or on this port when no list is
        /// returned.
        /// </summary>
        private void EnableFreigabe(object sender, RoutedEventArgs e)
        {
            if (isLoaded)
                return;

            List<RssDesignerItem> items = LogicDesignerViewModel.ChangeAllList<RssDesignerItem>();
            if (items != null)
            {
                foreach (RssDesignerItem item in items.Where(DesignerTypeFilters.CanEnableFreigabe))
                {
                    item.Port.FreigabeExt = true;
                }
            }
            else
            {
                Port.FreigabeExt = true;
            }
        }

        /// <summary>
        /// Same as RefreshFreigabe, but it reads the sub function block's FreigabeExt. The PortMfc
        /// must be a FunctionBlockPortMfc.
        /// </summary>
        private void RefreshSubFunctionFreigabe(object obj)
        {
            isLoaded = true;
            firstCheckBox.IsChecked = ((FunctionBlockPortMfc)Port.PortMfc).SubFunctionBlock.FreigabeExt;
            isLoaded = false;
        }

        /// <summary>
        /// Clears FreigabeExt on the sub function block of filtered items, or of this port's
        /// FunctionBlockPortMfc.
        /// </summary>
        private void DisableSubFunctionFreigabe(object sender, RoutedEventArgs e)
        {
            if (isLoaded)
                return;

            List<RssDesignerItem> items = LogicDesignerViewModel.ChangeAllList<RssDesignerItem>();
            if (items != null)
            {
                foreach (RssDesignerItem item in items.Where(DesignerTypeFilters.CanDisableSubFunctionFreigabe))
                {
                    ((FunctionBlockPortMfc)item.Port.PortMfc).SubFunctionBlock.FreigabeExt = false;
                }
            }
            else
            {
                ((FunctionBlockPortMfc)Port.PortMfc).SubFunctionBlock.FreigabeExt = false;
            }
        }

        /// <summary>
        /// Sets FreigabeExt on the sub function block, filtered by CanEnableSubFunctionFreigabe.
        /// </summary>
        private void EnableSubFunctionFreigabe(object sender, RoutedEventArgs e)
        {
            if (isLoaded)
                return;

            List<RssDesignerItem> items = LogicDesignerViewModel.ChangeAllList<RssDesignerItem>();
            if (items != null)
            {
                foreach (RssDesignerItem item in items.Where(DesignerTypeFilters.CanEnableSubFunctionFreigabe))
                {
                    ((FunctionBlockPortMfc)item.Port.PortMfc).SubFunctionBlock.FreigabeExt = true;
                }
            }
            else
            {
                ((FunctionBlockPortMfc)Port.PortMfc).SubFunctionBlock.FreigabeExt = true;
            }
        }

        /// <summary>
        /// On Return, stores the custom name and redraws the displayed name through ShowName.
        /// </summary>
        private void CustomNameKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Port.CustomName = (sender as TextBox).Text;
                ShowName();
            }
        }

        /// <summary>
        /// Same as CustomNameKeyDown, with no key condition.
        /// </summary>
        private void CustomNameChanged(object sender, RoutedEventArgs e)
        {
            Port.CustomName = (sender as TextBox).Text;
            ShowName();
        }

        /// <summary>
        /// Writes the integer control's value into the numeric field of the matching port type. It
        /// is skipped while isChecked is set, and the tests are independent ifs.
        /// </summary>
        private void IntegerValueChanged(object sender, RoutedEventArgs e)
        {
            if (isChecked)
                return;

            // Value.Value requires a value to be present. Casting to ushort keeps the low 16 bits
            // in an unchecked context, so 70000 would become 4464.
            if (Port is NetSndPort)
            {
                ((NetSndPort)Port).Port = (ushort)(sender as IntegerInput).Value.Value;
            }
            if (Port is BusSlaveSndPort)
            {
                ((BusSlaveSndPort)Port).RegisterID = (ushort)(sender as IntegerInput).Value.Value;
            }
            if (Port is BusSlaveRcvPort)
            {
                ((BusSlaveRcvPort)Port).RegisterID = (ushort)(sender as IntegerInput).Value.Value;
            }
            if (Port is LanPort)
            {
                ((LanPort)Port).Port = (ushort)(sender as IntegerInput).Value.Value;
            }
            if (Port is CustomProtocolPort)
            {
                ((CustomProtocolPort)Port).MessageAnswerLength = (ushort)(sender as IntegerInput).Value.Value;
            }
            // For Enocean the value is cast to byte and stored on the PortMfc rather than on the
            // port itself.
            if (Port is EnoceanPort)
            {
                ((EnoceanPortMfc)((EnoceanPort)Port).PortMfc).SendChannelThermokon = (byte)(sender as IntegerInput).Value.Value;
            }
        }
    }
}
