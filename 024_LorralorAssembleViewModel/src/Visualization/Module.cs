using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.ViewModel.Visualization
{
    /// <summary>
    /// A module of the controller in the visualization, with the ports assigned to it; the user
    /// may assign other ports to its pins (sent with the next config pack).
    /// </summary>
    public class Module : ViewModelBase, ISerializeMfc, IDisposable, Common.IInitialized
    {
        private const byte SERIALIZE_VERSION = 1;

        public event EventHandler PortAdded;
        public event EventHandler PortRemoved;

        public Schema Schema { get; set; }
        public ulong Address { get; set; }
        public ushort InterfaceID { get; set; }
        public ModulTypes ModulType { get; set; }

        /// <summary>
        /// The module's type as its firmware reports it.
        /// </summary>
        public ushort TypeId { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// The labels of the module's pins, by pin.
        /// </summary>
        public List<string> PinNames { get; set; } = new List<string>();

        /// <summary>
        /// Not saved: the ports assigned to the module (Port.Initialize).
        /// </summary>
        public ObservableCollection<Port> Ports { get; } = new ObservableCollection<Port>();

        public bool IsInitialized { get; private set; }

        public void Initialize()
        {
            IsInitialized = true;
        }

        /// <summary>
        /// The pin a module address stands for: addresses count the pins from 1.
        /// </summary>
        public uint GetPinFromMAddress(ulong mAddress)
        {
            return mAddress > 0 ? (uint)(mAddress - 1) : 0;
        }

        /// <summary>
        /// Assigns port (with its NewMAddress) to this module.
        /// </summary>
        public void AddPortByUser(Port port)
        {
            port.NewModul = this;
            if (!Ports.Contains(port))
                Ports.Add(port);
            if (PortAdded != null)
                PortAdded(this, EventArgs.Empty);
        }

        public void RemovePort(Port port)
        {
            if (Ports.Remove(port) && PortRemoved != null)
                PortRemoved(this, EventArgs.Empty);
            if (port.NewModul == this)
                port.NewModul = null;
        }

        public void SetSerializeCompatiblity(SerializeVersion version)
        {
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            stream.Write(serializer.SerializeUlong(Address));
            stream.Write(serializer.SerializeUshort(InterfaceID));
            stream.Write(serializer.SerializeUshort((ushort)ModulType));
            stream.Write(serializer.SerializeUshort(TypeId));
            stream.Write(serializer.SerializeString(Name));
            serializer.SerializeCount(stream, (uint)PinNames.Count);
            foreach (string pin in PinNames)
                stream.Write(serializer.SerializeString(pin));
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("Module: version not supported: " + version);
            Address = serializer.DeSerializeULong(stream);
            InterfaceID = serializer.DeSerializeUshort(stream);
            ModulType = (ModulTypes)serializer.DeSerializeUshort(stream);
            TypeId = serializer.DeSerializeUshort(stream);
            Name = serializer.DeSerializeString(stream);
            PinNames.Clear();
            uint count = serializer.DeSerializeCount(stream);
            for (int i = 0; i < count; i++)
                PinNames.Add(serializer.DeSerializeString(stream));
        }

        public void Dispose()
        {
            Ports.Clear();
            PortAdded = null;
            PortRemoved = null;
        }
    }

    /// <summary>
    /// An interface of the controller in the visualization; TempInfo is what its driver last
    /// reported for the user (e.g. the last EnOcean ID received).
    /// </summary>
    public class CommunicationInterface : ViewModelBase, ISerializeMfc, IDisposable, Common.IInitialized
    {
        private const byte SERIALIZE_VERSION = 1;

        private string tempInfo;

        public Schema Schema { get; set; }
        public ushort ID { get; set; }
        public Model.Communication.Interfaces.CommunicationInterfaceTypes Type { get; set; }
        public string Name { get; set; }

        public string TempInfo
        {
            get { return tempInfo; }
            set
            {
                tempInfo = value;
                OnPropertyChanged("TempInfo");
            }
        }

        public bool IsInitialized { get; private set; }

        public void Initialize()
        {
            IsInitialized = true;
        }

        public void SetSerializeCompatiblity(SerializeVersion version)
        {
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            stream.Write(serializer.SerializeUshort(ID));
            stream.WriteByte((byte)Type);
            stream.Write(serializer.SerializeString(Name));
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("CommunicationInterface: version not supported: " + version);
            ID = serializer.DeSerializeUshort(stream);
            Type = (Model.Communication.Interfaces.CommunicationInterfaceTypes)stream.ReadByte();
            Name = serializer.DeSerializeString(stream);
        }

        public void Dispose()
        {
        }
    }
}
