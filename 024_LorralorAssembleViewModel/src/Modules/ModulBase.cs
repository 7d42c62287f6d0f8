using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Communication;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Ports;

namespace Lorralor.Assemble.ViewModel.Modules
{
    /// <summary>
    /// Keys of a module's or interface's settings that the designer adds to the model's.
    /// </summary>
    public enum DeviceProperty : byte
    {
        /// <summary>
        /// A presence sensor that is also a KNX/IP sensor (bool).
        /// </summary>
        IS_COMBINED_KNX_IP_SENSOR = 200
    }

    /// <summary>
    /// The designer's view of a model module (ModulMfc): the ports assigned to it by their module
    /// address (PortListRss), its firmware, name and order number, the kinds of ports its pins
    /// take and the designer data saved after the model (SchemaRss writes the module view models
    /// after the schema).
    /// </summary>
    public abstract class ModulBase : ISerializeMfc, IDisposable, INotifyPropertyChanged
    {
        private const byte SERIALIZE_VERSION = 2;

        public SortedList<ushort, BasicPortBase> PortListRss = new SortedList<ushort, BasicPortBase>();

        private string firmware = string.Empty;
        private string displayName;
        private string textAddress;

        protected ModulBase(SchemaRss schema)
            : this(schema, new AnyModulMfc(schema))
        {
        }

        protected ModulBase(SchemaRss schema, AnyModulMfc modulMfc)
        {
            Schema = schema;
            ModulMfc = modulMfc;
            ModulPortsFactory = new ModulPortsFactory();
            FullFirmware = string.Empty;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public SchemaRss Schema { get; private set; }

        /// <summary>
        /// The model module; ModulFactory gives a module read from a project the model module that
        /// was read.
        /// </summary>
        public AnyModulMfc ModulMfc { get; internal set; }

        /// <summary>
        /// Sets the port kinds the module's pins take (ValidPortTypes) from its type.
        /// </summary>
        public ModulPortsFactory ModulPortsFactory { get; private set; }

        public ulong ID
        {
            get { return ModulMfc.ID; }
        }

        public ulong Address
        {
            get { return ModulMfc.Address; }
            set { ModulMfc.Address = value; }
        }

        public ModulTypes ModulType
        {
            get { return (ModulTypes)ModulMfc.ModulType; }
            set { ModulMfc.ModulType = (ushort)value; }
        }

        public HWSeries HWSerie
        {
            get { return ModulMfc.HWSerie; }
            set { ModulMfc.HWSerie = value; }
        }

        public ushort FirmwareID
        {
            get { return ModulMfc.FirmwareID; }
            set { ModulMfc.FirmwareID = value; }
        }

        /// <summary>
        /// The firmware the module reports (its type string), e.g. "455-001".
        /// </summary>
        public string Firmware
        {
            get { return firmware; }
            set { firmware = value ?? string.Empty; }
        }

        /// <summary>
        /// The firmwares the module's class knows.
        /// </summary>
        public string[] Firmwares { get; set; }

        /// <summary>
        /// The full firmware version a bus scan read from the module.
        /// </summary>
        public string FullFirmware { get; set; }

        public int PinCount
        {
            get { return ModulMfc.PinCount; }
            set { ModulMfc.PinCount = value; }
        }

        public ModulSettings Options
        {
            get { return ModulMfc.Options; }
            set { ModulMfc.Options = value; }
        }

        public ModulUISettings UISettings { get; set; }

        public ModulExtras Extras { get; set; }

        /// <summary>
        /// The port kinds the module's pins take (ModulPortsFactory.CreateValidPortTypes).
        /// </summary>
        public AssignablePortTypes ValidPortTypes { get; set; }

        /// <summary>
        /// The interface kinds the module can be on: the one it is on.
        /// </summary>
        public CommunicationInterfaceTypeFlags CompatibleInterfaces
        {
            get
            {
                if (ConnectionObject == null)
                    return CommunicationInterfaceTypeFlags.None;
                CommunicationInterfaceTypeFlags flag;
                return Enum.TryParse(ConnectionObject.Type.ToString(), out flag) ? flag : CommunicationInterfaceTypeFlags.None;
            }
        }

        public CommunicationInterface ConnectionObject
        {
            get { return ModulMfc.ConnectionObject; }
            set { ModulMfc.ConnectionObject = value; }
        }

        public ushort InterfaceId
        {
            get { return ConnectionObject.ID; }
        }

        /// <summary>
        /// The view model of the interface the module is on.
        /// </summary>
        public CommunicationInterfaceRSS ComInterface
        {
            get
            {
                if (ConnectionObject == null)
                    return null;
                // A module on an interface the schema doesn't list (the "no module" one) still answers with its interface.
                return Schema.InterfacesRss.FirstOrDefault(i => i.ComInterface == ConnectionObject)
                    ?? new CommunicationInterfaceRSS(ConnectionObject);
            }
        }

        /// <summary>
        /// The module's name as the designer shows it (set by CreateModulControl).
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (displayName == null)
                    CreateModulControl();
                return displayName;
            }
            set
            {
                displayName = value;
                OnPropertyChanged("DisplayName");
            }
        }

        public string DisplayNameWithOrderNumber
        {
            get
            {
                string orderNumber = OrderNumber;
                return string.IsNullOrEmpty(orderNumber) ? DisplayName : DisplayName + " (" + orderNumber + ")";
            }
        }

        /// <summary>
        /// The address as the designer shows it.
        /// </summary>
        public string DisplayAddress
        {
            get { return GetTextAddress(); }
        }

        public virtual string OrderNumber
        {
            get { return GetOrderNumber(ModulType); }
        }

        public virtual string ClassTypeName
        {
            get { return GetType().Name; }
        }

        /// <summary>
        /// The pins no port is assigned to.
        /// </summary>
        public int FreePorts
        {
            get { return Math.Max(0, PinCount - PortListRss.Count); }
        }

        /// <summary>
        /// Sets the module's name; module classes name themselves after their type.
        /// </summary>
        public virtual void CreateModulControl()
        {
            DisplayName = Globals.GetResourceViewModelValue("Module_" + ModulType + "_Name_Text");
        }

        /// <summary>
        /// Whether the module switches 230 V and has power contacts (its extras unless a module
        /// knows better from its firmware).
        /// </summary>
        public virtual void GetModuleProperties(out bool is230V, out bool hasPowerContacts)
        {
            is230V = (Extras & ModulExtras.Is230VDevice) != 0;
            hasPowerContacts = (Extras & ModulExtras.HasPowerContacts) != 0;
        }

        /// <summary>
        /// The port kinds pin (0 based) takes.
        /// </summary>
        public virtual AssignablePortTypes GetPortTypesForPin(int pin)
        {
            return pin >= 0 && (PinCount == 0 || pin < PinCount) ? ValidPortTypes : AssignablePortTypes.None;
        }

        internal virtual void InitializeFirmware(string firmware, ushort firmwareID)
        {
            if (firmware == string.Empty)
                FirmwareID = firmwareID;
            else
                Firmware = firmware;
        }

        /// <summary>
        /// Names the pins after the module's address (modules with pins of their own override it).
        /// </summary>
        public virtual void InitializePinNames()
        {
            OnPropertyChanged("PinCount");
        }

        public void RefreshFreeCount()
        {
            OnPropertyChanged("FreePorts");
        }

        /// <summary>
        /// The order number of a module type: the article number its name holds (AnalogIn750_455
        /// is 750-455), else none.
        /// </summary>
        public static string GetOrderNumber(ModulTypes type)
        {
            Match match = Regex.Match(type.ToString(), @"(7\d\d)_(?:[A-Za-z]+\d*_)?(\d{3,4})");
            return match.Success ? match.Groups[1].Value + "-" + match.Groups[2].Value : string.Empty;
        }

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public void AddPort(BasicPortBase port)
        {
            PortListRss[port.MAddress] = port;
        }

        public void RemovePort(BasicPortBase port)
        {
            int index = PortListRss.IndexOfValue(port);
            if (index >= 0)
                PortListRss.RemoveAt(index);
        }

        /// <summary>
        /// The pin a module address stands for (one pin per address unless a module says else).
        /// </summary>
        public virtual ushort GetPinFromMAddress(ushort mAddress)
        {
            return mAddress;
        }

        /// <summary>
        /// The address as text: the one set by SetTextAddress (a KNX group address), else the
        /// number.
        /// </summary>
        public virtual string GetTextAddress()
        {
            return string.IsNullOrEmpty(textAddress) ? Address.ToString() : textAddress;
        }

        public void SetTextAddress(string address)
        {
            textAddress = address;
            OnPropertyChanged("DisplayAddress");
        }

        public virtual void SetSerializeCompatiblity(SerializeVersion version)
        {
        }

        /// <summary>
        /// The designer data: firmware, full firmware and text address.
        /// </summary>
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY)
                return;
            stream.WriteByte(SERIALIZE_VERSION);
            stream.Write(serializer.SerializeString(Firmware));
            stream.Write(serializer.SerializeString(FullFirmware));
            stream.Write(serializer.SerializeString(textAddress ?? string.Empty));
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version == 1)
                return;
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("ModulBase: version not supported: " + version);
            Firmware = serializer.DeSerializeString(stream);
            FullFirmware = serializer.DeSerializeString(stream);
            string text = serializer.DeSerializeString(stream);
            textAddress = string.IsNullOrEmpty(text) ? null : text;
        }

        public virtual void Dispose()
        {
            PortListRss.Clear();
        }
    }

    /// <summary>
    /// The module that holds the hardware ports not yet assigned to a module (Schema.NoModule).
    /// It belongs to the default series (a module of series 0 is an old one that a project
    /// converts when it is loaded).
    /// </summary>
    public class UnassignedModul : ModulBase, ISerializeMfc
    {
        public UnassignedModul(SchemaRss schema)
            : base(schema)
        {
            ModulType = ModulTypes.Unassigned;
            ModulMfc.HWSerie = HWSeries.Default;
        }

        public UnassignedModul(SchemaRss schema, AnyModulMfc modulMfc)
            : base(schema, modulMfc)
        {
        }
    }
}
