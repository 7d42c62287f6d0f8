/*
 * Builds the module-assignment view: Modul wraps a visualization module and keeps one port item
 * per module port. It rebuilds that list whenever ports are added or removed, and also when the
 * schema configuration changes for MFC2 modules. Each rebuild is queued on the UI dispatcher.
 * ModulPortItemViewModel is one pin slot: its address, the port placed there, and a value
 * connector whose changes feed a display string. TrySetPort moves a port into a slot, then
 * SetCpuPortDummies mirrors serial and MFC2 ports onto sibling slots by fixed index in the
 * parent's PortItems. DeAssignPort reverses an assignment and puts a draggable label back into the
 * shared port panel.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Visualization;
using Lorralor.Assemble.Visualization.UI.Display;
using Lorralor.Assemble.Model.Compatibility;
using VL = Lorralor.Assemble.ViewModel.Visualization;
using Lorralor.Assemble.BusinessLogic.Common;
namespace Lorralor.Assemble.Visualization.UI.ViewModel.ModuleAssignment
{
    public class Modul : Lorralor.Assemble.ViewModel.ViewModelBase
    {
        /// <summary>
        /// The module being shown. The Module setter moves its event subscriptions from the
        /// previous module to the new one.
        /// </summary>
        private VL.Module _module;
        /// <summary>
        /// Rebuilt from scratch by UpdatePortItems, which disposes the old items first so their
        /// port and connector handlers are detached.
        /// </summary>
        private ObservableCollection<Visualization.UI.Display.ModuleAssignment.ModulPortItem> _portItems = new ObservableCollection<Visualization.UI.Display.ModuleAssignment.ModulPortItem>();
        /// <summary>
        /// These defaults are replaced only for the module types listed in the Module setter.
        /// </summary>
        private Int32 _modulWidth = 232;
        private Int32 _titleFontSize = 28;

        public Modul()
        {
           
        }

        public VL.Module Module
        {
            get { return _module; }
            // The new value is expected to be non-null, because its events are subscribed without
            // a null check.
            set
            {
                // Unsubscribing from the previous module stops its port and schema changes from
                // rebuilding this view.
                if (_module != null)
                {
                    _module.Schema.SchemaConfigurationChanged -= Schema_SchemaConfigurationChanged;
                    _module.PortAdded -= ModulPortsChanged;
                    _module.PortRemoved -= ModulPortsChanged;
                }
                _module = value;
                _module.PortAdded += ModulPortsChanged;
                _module.PortRemoved += ModulPortsChanged;

                // Layout depends on module type. For example, a Honeywell module gets width 262
                // and font size 22, and a WMZ module gets width 300 and font size 14.
                if (_module.ModulType == ModulTypes.IR_Reader || _module.ModulType == ModulTypes.WiFi_Gateway)
                {
                    ModulWidth = 262;
                }
                else if (_module.ModulType == ModulTypes.Enoacn_USB_Gateway)
                {
                    TitleFontSize = 22;
                }
                else if (_module.ModulType == ModulTypes.Honeywell_Module)
                {
                    ModulWidth = 262;
                    TitleFontSize = 22;
                }
                else if (_module.ModulType == ModulTypes.WMZ_Modul)
                {
                    TitleFontSize = 14;
                    ModulWidth = 300;
                }
                else if (_module.ModulType == ModulTypes.MFC2)
                {
                    // Only MFC2 listens for schema changes, because its slots show settings read
                    // from the schema configuration. Removing before adding keeps a single
                    // subscription even if the same module is assigned twice.
                    _module.Schema.SchemaConfigurationChanged -= Schema_SchemaConfigurationChanged;
                    _module.Schema.SchemaConfigurationChanged += Schema_SchemaConfigurationChanged;
                }
                OnPropertyChanged("Module");
                // The rebuild happens after the Module notification, so the items are created
                // against the new module.
                UpdatePortItems();
            }
        }

        /// <summary>
        /// Queues the rebuild asynchronously on the application dispatcher, where the bound
        /// ObservableCollection is changed. The rebuild runs after this handler returns.
        /// </summary>
        void Schema_SchemaConfigurationChanged(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                UpdatePortItems();
            }));

        }

        /// <summary>
        /// Same dispatcher queuing as for schema changes, so each port added or removed triggers
        /// one full rebuild.
        /// </summary>
        void ModulPortsChanged(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                UpdatePortItems();
            }));

        }

        public ObservableCollection<Visualization.UI.Display.ModuleAssignment.ModulPortItem> PortItems
        {
            get { return _portItems; }
        }

        /// <summary>
        /// Holds a lock on the module's Ports collection while enumerating it. It disposes and
        /// clears the old items, creates one item per port, then applies CPU port dummies by module
        /// TypeId.
        /// </summary>
        private void UpdatePortItems()
        {
            // The lock is released in the finally block even if building an item throws.
            MonitorExt.Enter(_module.Ports);
            try
            {
                if (_module != null)
                {
                    foreach (var item in PortItems)
                    {
                        // Disposing detaches each discarded item's port and connector handlers
                        // before the list is cleared.
                        item.Dispose();
                    }
                    PortItems.Clear();
                    foreach (var port in _module.Ports)
                    {
                        PortItems.Add(new Visualization.UI.Display.ModuleAssignment.ModulPortItem(port, this));
                    }
                    // Dummies are applied only after every item exists, because SetCpuPortDummies
                    // writes into sibling items by fixed index. TypeId 11 handles M232 and M485
                    // ports.
                    if (_module.TypeId == 11)
                    {
                        foreach (var portitem in PortItems)
                        {
                            if (portitem.ConvertedViewModel.Port.PortType == PortTypes.M232 || portitem.ConvertedViewModel.Port.PortType == PortTypes.M485)
                            {
                                portitem.ConvertedViewModel.SetCpuPortDummies(portitem.ConvertedViewModel.Port);
                            }
                        }

                    }

                    // TypeId 21 handles MFC2 ports the same way, using the MFC2 index layout in
                    // SetCpuPortDummies.
                    if(_module.TypeId == 21)
                    {
                        foreach (var portitem in PortItems)
                        {
                            if (portitem.ConvertedViewModel.Port.PortType == PortTypes.MFC2)
                            {
                                portitem.ConvertedViewModel.SetCpuPortDummies(portitem.ConvertedViewModel.Port);
                            }
                        }

                    }
                }
            }
            finally
            {
                Monitor.Exit(_module.Ports);
            }
        }

        public Int32 ModulWidth
        {
            get { return _modulWidth; }
            set { _modulWidth = value; OnPropertyChanged("ModulWidth"); }
        }

        public Int32 TitleFontSize
        {
            get { return _titleFontSize; }
            set { _titleFontSize = value; OnPropertyChanged("TitleFontSize"); }
        }
    }
}

namespace Lorralor.Assemble.Visualization.UI.ViewModel.ModuleAssignment
{
    /// <summary>
    /// View model for one pin slot of a module. Inside this class, the name Modul refers to the
    /// VL.Module property, not the Modul class.
    /// </summary>
    public class ModulPortItemViewModel : Lorralor.Assemble.ViewModel.ViewModelBase, IDisposable
    {
        /// <summary>
        /// The slot address. PinName maps it through the module to a pin name, and
        /// SetCpuPortDummies uses it to choose which sibling slots to fill.
        /// </summary>
        private UInt32 _mAddress;
        private VL.Module _modul;
        /// <summary>
        /// The parent view whose PortItems list SetCpuPortDummies indexes directly.
        /// </summary>
        private Modul _uimodul;
        private VL.Port _port;
        private VL.Connector _valueConnector;
        private Boolean _canSetPort = false;
        private String _textAppendix = String.Empty;
        private String _textAddress = String.Empty;
        /// <summary>
        /// Value stays "?" until a connector is set. It becomes "..." when no connector exists and
        /// "-" when the connector has no value.
        /// </summary>
        private String _value = "?";
        private Visibility _extraVisibility = Visibility.Collapsed;

        private Int32 _pinWidth = 32;
        private Visibility _SubInfoVisbility = Visibility.Collapsed;
        private String _SubInfoText = "";
        private Thickness _SubInfoMargin = new Thickness(5, 0, 2.5, 0);

        /// <summary>
        /// Address, module and parent are stored before Port is set, because the Port setter
        /// chooses its connector from Modul.ModulType and MAddress.
        /// </summary>
        public ModulPortItemViewModel(VL.Port port, VL.Module modul, UInt32 mAddress, Modul uiModul)
        {
            _mAddress = mAddress; _modul = modul;_uimodul = uiModul;
            this.Port = port;

            if (_modul.ModulType == ModulTypes.IR_Reader || _modul.ModulType == ModulTypes.WiFi_Gateway)
                PinWidth = 60;
            else if (_modul.ModulType == ModulTypes.Honeywell_Module || _modul.ModulType == ModulTypes.usermod_V10 || _modul.ModulType == ModulTypes.usermod_V11)
            {
                PinWidth = 35;
                // Names longer than three characters widen the pin. For example, a four-character
                // name gets width 50 instead of 35.
                if (PinName.Length > 3)
                    PinWidth = 50;
            }

            if (Port.PortType == PortTypes.EnOcean)
            {
                // EnOcean ports configured as SMACK or TEACHIN show a "TeachIn" sub-info line with
                // a 3-unit bottom margin.
                if (EnoceanPortMfc.IsSMACK(Port.ConfigType) || EnoceanPortMfc.IsTEACHIN(Port.ConfigType))
                {
                    SubInfoText = "TeachIn";
                    SubInfoVisbility = Visibility.Visible;
                    SubInfoMargin = new Thickness(5, 0, 2.5, 3);
                }
            }

            // MFC2 slots always show sub-info and override any earlier PinWidth with 60. The text
            // defaults to "0" and is replaced by the schema setting for this slot, if one exists.
            if (_modul.ModulType == ModulTypes.MFC2)
            {
                PinWidth = 60;
                SubInfoText = "0"; //Modbus Gerätenummer
                // The lookup finds the interface by the module's InterfaceID, then the module
                // entry by Address. The settings are keyed by the slot address cast to Byte; for
                // example, address 3 reads Settings[3].
                InterfaceConfiguration mfcInterface = modul.Schema.Configuration.Interfaces.FirstOrDefault(i => i.ID == _modul.InterfaceID);
                if (mfcInterface != null)
                {
                    ModulConfiguration mfcField = mfcInterface.Modules.FirstOrDefault(i => i.Address == _modul.Address);
                    if (mfcField != null && mfcField.Settings.ContainsKey((Byte)mAddress))
                        SubInfoText = mfcField.Settings[(Byte)mAddress].ToString();
                }
                SubInfoVisbility = Visibility.Visible;
                SubInfoMargin = new Thickness(5, 0, 2.5, 3);
            }
        }

        /// <summary>
        /// With a port, the name comes from the module's pin table indexed by the pin derived from
        /// the address. Any exception during that lookup leaves an empty name. Without a port, the
        /// address number is shown instead.
        /// </summary>
        public String PinName
        {
            get
            {
                String pinName = String.Empty;

                if (Port != null)
                {
                    try
                    {
                         UInt32 pinIndex = Modul.GetPinFromMAddress(MAddress);
                         pinName = Modul.PinNames[(Int32)pinIndex];
                    }
                    catch (Exception)
                    {
                        
                     
                    }
                    
                }
                else
                    pinName = MAddress.ToString();
                return pinName;
            }
        }

        public String DisplayName
        {
            // Combines the port name with the appendix, for example "Pump" plus " (Temperatur)".
            // An empty slot shows "-".
            get { return Port != null ? Port.Name + TextAppendix : "-"; }
        }

        public String TextAddress
        { 
            get { return _textAddress; }
            set {  _textAddress = value; OnPropertyChanged("TextAddress"); OnPropertyChanged("DisplayName"); }
        }

        public String TextAppendix
        { 
            get { return _textAppendix; }
            set { _textAppendix = value; OnPropertyChanged("TextAppendix"); OnPropertyChanged("DisplayName"); } 
        }

        /// <summary>
        /// Only PinName is notified, since it is the property derived from the address.
        /// </summary>
        internal void SetNewMAddress(UInt32 mAddress)
        { 
            _mAddress = mAddress; OnPropertyChanged("PinName");
        }

        public UInt32 MAddress
        {
            get { return _mAddress; }
        }

        public VL.Module Modul
        {
            get { return _modul; }
        }

        /// <summary>
        /// Replacing the port detaches the old port's handler and reselects the value connector. A
        /// new port is subscribed only inside SetValueConnectorForPort, and only for WANDTASTER_v2
        /// and the types without a connector.
        /// </summary>
        public VL.Port Port
        {
            get { return _port; }
            set { 
                if(_port != null)
                    _port.PropertyChanged -= _port_PropertyChanged;

                _port = value; 

                OnPropertyChanged("Port");
                OnPropertyChanged("IsPortAssigned");
                if (_port == null)
                    ValueConnector = null;
                else
                    ValueConnector = SetValueConnectorForPort();
            }
        }

        /// <summary>
        /// A color change on the port's connectors re-raises Value, so bindings on Value refresh.
        /// </summary>
        void _port_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ForeColorAllConnectors")
                OnPropertyChanged("Value");
        }

        /// <summary>
        /// Most port types read connector 1. WANDTASTER_v2 reads connector 12 on MuT_MV2_18 at
        /// address 98 or above, or on HUEB at 82 or above, and connector 13 otherwise; address 98
        /// on MuT_MV2_18 therefore gives connector 12. The virtual-channel types return null, so
        /// Value shows "...". Removing the handler before adding it prevents duplicate
        /// subscriptions.
        /// </summary>
        private VL.Connector SetValueConnectorForPort()
        {
            switch (Port.PortType)
            {
                case PortTypes.M485: case PortTypes.M232:
                case PortTypes.M6:
                case PortTypes.N_TASTER_PWM: case PortTypes.R: case PortTypes.HUEB_v2: case PortTypes.WMZ_COUNTER: case PortTypes.MFC2:
                    return Port.FindConnector(1);
                case PortTypes.WANDTASTER_v2:
                    _port.PropertyChanged -= _port_PropertyChanged;
                    _port.PropertyChanged += _port_PropertyChanged;

                    if(Modul.ModulType == ModulTypes.MuT_MV2_18 && MAddress >= 98)
                        return Port.FindConnector(12);
                    if (Modul.ModulType == ModulTypes.HUEB && MAddress >= 82)
                        return Port.FindConnector(12);
                    return Port.FindConnector(13);
                // Geräte ohne ValueConnector (virtueller Einschaltkanal)
                case PortTypes.MODUL_ETHERNET: case PortTypes.FLEX2_INFO: case PortTypes.EnOcean: case PortTypes.EtherBridgeSet:
                case PortTypes.MENTOR_Device: case PortTypes.TECHEM_WMZ: case PortTypes.SysKlein:
                    _port.PropertyChanged -= _port_PropertyChanged;
                    _port.PropertyChanged += _port_PropertyChanged;
                    return null;
                default:
                    return Port.FindConnector(1);
            }
        }

        public VL.Connector ValueConnector
        {
            get { return _valueConnector; }
            // Detaches the old connector, attaches the new one exactly once and refreshes Value.
            // ExtrasVisibility is recomputed whether or not a connector exists.
            set
            {
                if (_valueConnector != null)
                    _valueConnector.ValueChanged -= _valueConnector_ValueChanged;

                _valueConnector = value;
                OnPropertyChanged("ValueConnector");

                if (_valueConnector == null)
                    Value = "...";
                else
                {
                    _valueConnector.ValueChanged -= _valueConnector_ValueChanged;
                    _valueConnector.ValueChanged += _valueConnector_ValueChanged;
                    SetValue();
                }
                SetExtraMarker();
            }
        }

        /// <summary>
        /// The marker is shown only in expert mode when both a connector and a port exist. It
        /// appears for a WANDTASTER_v2 port whose ConfigType is not 3, or for a connector that
        /// belongs to a virtual connection group.
        /// </summary>
        private void SetExtraMarker()
        {
            ExtrasVisibility = Visibility.Collapsed;

            if(DisplayGlobals.IsExpertMode && ValueConnector != null && Port != null)
            {
                if(Port.PortType == PortTypes.WANDTASTER_v2 && Port.ConfigType != 3)
                    ExtrasVisibility = Visibility.Visible;
                if(!String.IsNullOrEmpty(ValueConnector.VirtualConnectionGroup))
                    ExtrasVisibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// ValueType 1 is shown as on or off. For example, a value of 2 gives the On text and 0
        /// gives the Off text. Other types use the value's ToString, and a missing value shows "-".
        /// </summary>
        private void SetValue()
        {
            if (_valueConnector != null)
            {
                if (_valueConnector.NewValue != null)
                {
                    if (_valueConnector.ValueType == 1)
                    {
                        if (_valueConnector.NewValue.Value > 0)
                            Value = Globals.GetResourceValue("Lorralor.Assemble.Buttons.On");
                        else
                            Value = Globals.GetResourceValue("Lorralor.Assemble.Buttons.Off");
                    }
                    else
                        Value = _valueConnector.NewValue.ToString();

                }
                else
                    Value = "-";
            }

        }

        private void _valueConnector_ValueChanged(object sender, EventArgs e)
        {
            SetValue();
        }

        public String Value
        {
            get { return _value; }
            set { _value = value; OnPropertyChanged("Value"); }
        }


        public Boolean CanSetPort
        {
            get { return _canSetPort; }
            set { _canSetPort = value; OnPropertyChanged("CanSetPort"); }
        }

        /// <summary>
        /// The passed port is ignored; CanSetPort is always cleared.
        /// </summary>
        internal void ShowCanSetPort(VL.Port port)
        {
            CanSetPort = false;
        }

        /// <summary>
        /// Order matters here. The port is first taken out of its previous module, then given this
        /// slot's address before AddPortByUser runs. Only after it belongs to this module are its
        /// dummies mirrored onto sibling slots.
        /// </summary>
        internal void TrySetPort(VL.Port port)
        {
            CanSetPort = false;
            {
                if (port.NewModul != null)
                {
                    RemoveCpuPortDummies(port);
                    port.NewModul.RemovePort(port);
                }

                port.NewMAddress = MAddress;
                this.Modul.AddPortByUser(port);
                SetCpuPortDummies(port);

                if (port.PortType == PortTypes.WMZ_COUNTER)
                {
                    // This modal information box blocks until the user closes it, and only WMZ
                    // counter ports trigger it.
                    System.Windows.MessageBox.Show(Globals.GetResourceValue("Lorralor.Assemble.MessageBox.WmzPortInfo"), Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.Info"), MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }

        }

        /// <summary>
        /// Uses this slot's own address to decide which sibling items get the same port. For
        /// example, an M485 port at address 6 or 1 fills items 0, 4 and 5 with appendices Phase,
        /// Temperatur and Strömung, while address 7 or 3 fills items 1, 6 and 7. The parent must
        /// already hold enough items, up to index 7 for M485. Setting Port on a sibling also
        /// selects that sibling's connector.
        /// </summary>
        internal void SetCpuPortDummies(VL.Port portBase)
        {
            if (portBase == null) return;

            if(portBase.PortType == PortTypes.MFC2)
            {
                // MFC2 is mirrored only from address 2, onto items 4, 5 and 2.
                if(_mAddress == 2)
                {
                    _uimodul.PortItems[4].ConvertedViewModel.Port = portBase;
                    _uimodul.PortItems[5].ConvertedViewModel.Port = portBase;
                    _uimodul.PortItems[2].ConvertedViewModel.Port = portBase;

                    //Beschriftung
                    _uimodul.PortItems[4].ConvertedViewModel.TextAppendix = " (Temperatur)";
                    _uimodul.PortItems[5].ConvertedViewModel.TextAppendix = " (Strömung)";
                    _uimodul.PortItems[2].ConvertedViewModel.TextAppendix = " (0-10V)";
                }
            }

            if (portBase.PortType == PortTypes.M485)
            {
                if (_mAddress == 6 || _mAddress == 1)
                {
                    _uimodul.PortItems[0].ConvertedViewModel.Port = portBase;
                    _uimodul.PortItems[4].ConvertedViewModel.Port = portBase;
                    _uimodul.PortItems[5].ConvertedViewModel.Port = portBase;
                    //Beschriftung
                    _uimodul.PortItems[0].ConvertedViewModel.TextAppendix = " (Phase)";
                    _uimodul.PortItems[4].ConvertedViewModel.TextAppendix = " (Temperatur)";
                    _uimodul.PortItems[5].ConvertedViewModel.TextAppendix = " (Strömung)";
                }
                if (_mAddress == 7 || _mAddress == 3)
                {
                    _uimodul.PortItems[1].ConvertedViewModel.Port = portBase;
                    _uimodul.PortItems[6].ConvertedViewModel.Port = portBase;
                    _uimodul.PortItems[7].ConvertedViewModel.Port = portBase;
                    //Beschriftung
                    _uimodul.PortItems[1].ConvertedViewModel.TextAppendix = " (Phase)";
                    _uimodul.PortItems[6].ConvertedViewModel.TextAppendix = " (Temperatur)";
                    _uimodul.PortItems[7].ConvertedViewModel.TextAppendix = " (Strömung)";
                }
            }

            // M232 at address 6 or 1 fills four slots: 0, 3, 4 and 5.
            if (portBase.PortType == PortTypes.M232)
            {
                if (_mAddress == 6 || _mAddress == 1)
                {
                    _uimodul.PortItems[0].ConvertedViewModel.Port = portBase;
                    _uimodul.PortItems[3].ConvertedViewModel.Port = portBase;
                    _uimodul.PortItems[4].ConvertedViewModel.Port = portBase;
                    _uimodul.PortItems[5].ConvertedViewModel.Port = portBase;
                    //Beschriftung
                    _uimodul.PortItems[0].ConvertedViewModel.TextAppendix = " (Phase)";
                    _uimodul.PortItems[3].ConvertedViewModel.TextAppendix = " (0-10V)";
                    _uimodul.PortItems[4].ConvertedViewModel.TextAppendix = " (Temperatur)";
                    _uimodul.PortItems[5].ConvertedViewModel.TextAppendix = " (Strömung)";
                }
            }
        }

        private void RemoveCpuPortDummies(VL.Port portBase)
        { }

        public Boolean IsPortAssigned
        {
            get
            {
                // A slot counts as assigned only when it has a port and that port reports
                // IsAssigned.
                if (Port == null) return false;
                if (Port.IsAssigned) return true;
                return false;
            }
        }

        /// <summary>
        /// Requires Port to be non-null, and dummy ports are left unchanged. The port returned by
        /// the module is detached and its address reset to UInt16.MaxValue (65535). A draggable
        /// label for it is then added to the shared port panel.
        /// </summary>
        internal void DeAssignPort()
        {
            if (Port.IsDummy) return;

            if (Port.NewModul != null)
            {
                RemoveCpuPortDummies(Port);
                // remove assiged port from Module
                VL.Port oldPort = Port.NewModul.DeAssignPort(Port);
                oldPort.NewModul = null;
                oldPort.NewMAddress = UInt16.MaxValue;
                DisplayGlobals.ModulPortsPanel.Children.Add(CreatePortLabel(oldPort));
            }
        }

        /// <summary>
        /// The label carries the port in Tag. Moving the mouse with the left button held shows the
        /// slots that can take this port, then starts a Link drag with the label itself as the
        /// data.
        /// </summary>
        private UIElement CreatePortLabel(VL.Port oldPort)
        {

            Label portLabel = new Label();
            portLabel.Content = oldPort.Name;
            portLabel.Tag = oldPort;
            portLabel.MouseMove += new MouseEventHandler((object sender, MouseEventArgs e) =>
            {
                if (e.LeftButton != MouseButtonState.Pressed)
                    return;
                DisplayGlobals.ShowAssignableModulPortItems(oldPort);
                DragDrop.DoDragDrop(portLabel, portLabel, DragDropEffects.Link);
                e.Handled = true;
            });

            return portLabel;
        }
        #region IDispose
        /// <summary>
        /// Detaching both handlers stops the port and connector from calling into this item after
        /// UpdatePortItems has discarded it.
        /// </summary>
        public void Dispose()
        {
            if (_port!=null)
                _port.PropertyChanged -= _port_PropertyChanged;
            if(_valueConnector!=null)
                _valueConnector.ValueChanged -= _valueConnector_ValueChanged;
        }

        public Visibility ExtrasVisibility
        {
            get { return _extraVisibility; }
            set { _extraVisibility = value; OnPropertyChanged("ExtrasVisibility"); }
        }

        public Int32 PinWidth
        {
            get { return _pinWidth; }
            set { _pinWidth = value; OnPropertyChanged("PinWidth"); }
        }

        public Visibility SubInfoVisbility
        {
            get { return _SubInfoVisbility; }
            set { _SubInfoVisbility = value; OnPropertyChanged("SubInfoVisbility"); }
        }

        public String SubInfoText
        {
            get { return _SubInfoText; }
            set { _SubInfoText = value; OnPropertyChanged("SubInfoText"); }
        }

        public Thickness SubInfoMargin
        {
            get { return _SubInfoMargin; }
            set { _SubInfoMargin = value; OnPropertyChanged("SubInfoMargin"); }
        }
        #endregion
    }
}
