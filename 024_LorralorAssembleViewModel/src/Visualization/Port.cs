using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.ViewModel.Visualization
{
    /// <summary>
    /// A port of a function block in the visualization: its settings as the controller reports
    /// them and the New* settings the user changes (sent with the next config pack), its
    /// connectors and the module it is assigned to.
    /// </summary>
    public class Port : ViewModelBase, ISerializeMfc, IDisposable
    {
        private const byte SERIALIZE_VERSION = 1;

        private object displayControls;
        private object displayControlsExpert;
        private byte configType;
        private byte configMode;
        private bool freigabeExt = true;
        private bool trace;
        private uint getValueInterval;
        private ulong mAddress;
        private Module modul;

        public Functionblock Functionblock { get; set; }
        public ushort FBAddress { get; set; }
        public string Name { get; set; }
        public PortTypes PortType { get; set; }
        public PortBaseType BaseType { get; set; }
        public Dictionary<byte, string> DesignerTypes { get; set; } = new Dictionary<byte, string>();
        public Dictionary<byte, string> PortModes { get; set; } = new Dictionary<byte, string>();
        public ObservableCollection<Connector> Connectors { get; set; } = new ObservableCollection<Connector>();

        /// <summary>
        /// The interface and address of the module the port is assigned to (none: 0 and 0).
        /// </summary>
        public ushort ModulInterfaceID { get; set; }
        public ulong ModulAddress { get; set; }

        /// <summary>
        /// A port the configurator placed without a function (shown only for assignment).
        /// </summary>
        public bool IsDummy { get; set; }

        public byte ConfigType
        {
            get { return configType; }
            set { configType = value; NewConfigType = value; OnPropertyChanged("ConfigType"); }
        }

        public byte NewConfigType { get; set; }

        public byte ConfigMode
        {
            get { return configMode; }
            set { configMode = value; NewConfigMode = value; OnPropertyChanged("ConfigMode"); }
        }

        public byte NewConfigMode { get; set; }

        public bool FreigabeExt
        {
            get { return freigabeExt; }
            set { freigabeExt = value; NewFreigabeExt = value; OnPropertyChanged("FreigabeExt"); }
        }

        public bool NewFreigabeExt { get; set; } = true;

        public bool Trace
        {
            get { return trace; }
            set { trace = value; NewTrace = value; OnPropertyChanged("Trace"); }
        }

        public bool NewTrace { get; set; }

        public uint GetValueInterval
        {
            get { return getValueInterval; }
            set { getValueInterval = value; NewGetValueInterval = value; OnPropertyChanged("GetValueInterval"); }
        }

        public uint NewGetValueInterval { get; set; }

        /// <summary>
        /// Ports that read their value in intervals show and change the interval.
        /// </summary>
        public bool HasGetValueInterval
        {
            get { return getValueInterval > 0; }
        }

        public ulong MAddress
        {
            get { return mAddress; }
            set { mAddress = value; NewMAddress = value; OnPropertyChanged("MAddress"); }
        }

        public ulong NewMAddress { get; set; }

        public Module Modul
        {
            get { return modul; }
            set { modul = value; NewModul = value; OnPropertyChanged("Modul"); }
        }

        public Module NewModul { get; set; }

        public bool IsAssigned
        {
            get { return modul != null; }
        }

        /// <summary>
        /// "module address.pin" of an assigned port.
        /// </summary>
        public string ModulAssignment
        {
            get { return modul == null ? string.Empty : modul.Address + "." + modul.GetPinFromMAddress(mAddress); }
        }

        /// <summary>
        /// The panels the visualization shows the port's settings in (made by the view).
        /// </summary>
        public Expander DisplayControls
        {
            get { return (Expander)displayControls; }
            set { displayControls = value; }
        }

        public Expander DisplayControlsExpert
        {
            get { return (Expander)displayControlsExpert; }
            set { displayControlsExpert = value; }
        }

        public Connector FindConnector(byte conId)
        {
            return Connectors.FirstOrDefault(c => c != null && c.ConId == conId);
        }

        /// <summary>
        /// Links the connectors to the port and the port to its module once the schema is read.
        /// </summary>
        public void Initialize()
        {
            foreach (Connector connector in Connectors)
                connector.Port = this;
            Schema schema = Functionblock != null ? Functionblock.Schema : null;
            if (schema != null && (ModulInterfaceID != 0 || ModulAddress != 0))
            {
                modul = schema.FindModul(ModulInterfaceID, ModulAddress);
                NewModul = modul;
                if (modul != null && !modul.Ports.Contains(this))
                    modul.Ports.Add(this);
            }
        }

        /// <summary>
        /// Drops the changes the user made and has not sent.
        /// </summary>
        public void ResetChanges()
        {
            NewConfigType = configType;
            NewConfigMode = configMode;
            NewFreigabeExt = freigabeExt;
            NewTrace = trace;
            NewGetValueInterval = getValueInterval;
            NewMAddress = mAddress;
            NewModul = modul;
            foreach (Connector connector in Connectors)
                connector.NewValue = connector.Value;
        }

        public void SetSerializeCompatiblity(SerializeVersion version)
        {
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            stream.Write(serializer.SerializeUshort(FBAddress));
            stream.Write(serializer.SerializeString(Name));
            stream.Write(serializer.SerializeUshort((ushort)PortType));
            stream.Write(serializer.SerializeUshort((ushort)BaseType));
            stream.WriteByte(configType);
            stream.WriteByte(configMode);
            stream.WriteByte(serializer.SerializeBoolToByte(freigabeExt));
            stream.WriteByte(serializer.SerializeBoolToByte(trace));
            stream.Write(serializer.SerializeUint(getValueInterval));
            stream.Write(serializer.SerializeUlong(mAddress));
            stream.Write(serializer.SerializeUshort(modul != null ? modul.InterfaceID : ModulInterfaceID));
            stream.Write(serializer.SerializeUlong(modul != null ? modul.Address : ModulAddress));
            stream.WriteByte(serializer.SerializeBoolToByte(IsDummy));
            WriteNames(serializer, stream, DesignerTypes);
            WriteNames(serializer, stream, PortModes);
            serializer.SerializeCount(stream, (uint)Connectors.Count);
            foreach (Connector connector in Connectors)
                connector.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("Port: version not supported: " + version);
            FBAddress = serializer.DeSerializeUshort(stream);
            Name = serializer.DeSerializeString(stream);
            PortType = (PortTypes)serializer.DeSerializeUshort(stream);
            BaseType = (PortBaseType)serializer.DeSerializeUshort(stream);
            ConfigType = (byte)stream.ReadByte();
            ConfigMode = (byte)stream.ReadByte();
            FreigabeExt = serializer.DeSerializeBool(stream);
            Trace = serializer.DeSerializeBool(stream);
            GetValueInterval = serializer.DeSerializeUint(stream);
            MAddress = serializer.DeSerializeULong(stream);
            ModulInterfaceID = serializer.DeSerializeUshort(stream);
            ModulAddress = serializer.DeSerializeULong(stream);
            IsDummy = serializer.DeSerializeBool(stream);
            DesignerTypes = ReadNames(serializer, stream);
            PortModes = ReadNames(serializer, stream);
            Connectors.Clear();
            uint count = serializer.DeSerializeCount(stream);
            for (int i = 0; i < count; i++)
            {
                Connector connector = new Connector { Port = this };
                connector.DeSerialize(serializer, stream);
                Connectors.Add(connector);
            }
        }

        private static void WriteNames(SerializeMfc serializer, Stream stream, Dictionary<byte, string> names)
        {
            serializer.SerializeCount(stream, (uint)names.Count);
            foreach (KeyValuePair<byte, string> name in names)
            {
                stream.WriteByte(name.Key);
                stream.Write(serializer.SerializeString(name.Value));
            }
        }

        private static Dictionary<byte, string> ReadNames(SerializeMfc serializer, Stream stream)
        {
            Dictionary<byte, string> names = new Dictionary<byte, string>();
            uint count = serializer.DeSerializeCount(stream);
            for (int i = 0; i < count; i++)
            {
                byte key = (byte)stream.ReadByte();
                names[key] = serializer.DeSerializeString(stream);
            }
            return names;
        }

        public void Dispose()
        {
            if (modul != null)
                modul.Ports.Remove(this);
            Connectors.Clear();
            displayControls = null;
            displayControlsExpert = null;
        }
    }
}
