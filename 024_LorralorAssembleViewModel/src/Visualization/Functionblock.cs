using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.ViewModel.Visualization
{
    /// <summary>
    /// A function block in the visualization: its ports, its pages (Visualizations), the texts of
    /// its message ports and the blocks below it, with the enable, trace and mode the user may
    /// change (New*).
    /// </summary>
    public class Functionblock : ViewModelBase, ISerializeMfc, IDisposable, Common.IInitialized
    {
        private const byte SERIALIZE_VERSION = 1;

        private bool freigabeExt = true;
        private bool trace;
        private byte modeKey;

        public Schema Schema { get; set; }
        public string Guid { get; set; }
        public string Name { get; set; }
        public ObservableCollection<Functionblock> Functionblocks { get; set; } = new ObservableCollection<Functionblock>();
        public ObservableCollection<Port> Ports { get; set; } = new ObservableCollection<Port>();
        public ObservableCollection<Visualizationblock> Visualizations { get; set; } = new ObservableCollection<Visualizationblock>();
        public List<Message> Messages { get; set; } = new List<Message>();

        /// <summary>
        /// The names of the block's modes, by mode key.
        /// </summary>
        public List<string> ModeNames { get; set; } = new List<string>();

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

        public byte ModeKey
        {
            get { return modeKey; }
            set { modeKey = value; NewModeKey = value; OnPropertyChanged("ModeKey"); }
        }

        public byte NewModeKey { get; set; }

        public bool IsInitialized { get; private set; }

        public Port FindPort(ushort fbAddress)
        {
            return Ports.FirstOrDefault(p => p.FBAddress == fbAddress);
        }

        /// <summary>
        /// The connectors of this block and those below that belong to a virtual connection group,
        /// as sources or as sinks.
        /// </summary>
        public List<Connector> GetVirtualConnectorForGroup(string group, bool source)
        {
            List<Connector> result = new List<Connector>();
            foreach (Port port in Ports)
            {
                foreach (Connector connector in port.Connectors)
                {
                    if (connector != null && connector.VirtualConnectionGroup == group && (source ? connector.IsOutput : connector.IsInput))
                        result.Add(connector);
                }
            }
            foreach (Functionblock child in Functionblocks)
                result.AddRange(child.GetVirtualConnectorForGroup(group, source));
            return result;
        }

        /// <summary>
        /// Links the ports, pages and blocks below to their owners once the schema is read.
        /// </summary>
        public void Initialize()
        {
            foreach (Port port in Ports)
            {
                port.Functionblock = this;
                port.Initialize();
            }
            foreach (Visualizationblock block in Visualizations)
                block.Initialize(Schema);
            foreach (Functionblock child in Functionblocks)
            {
                child.Schema = Schema;
                child.Initialize();
            }
            IsInitialized = true;
        }

        public void ResetChanges()
        {
            NewFreigabeExt = freigabeExt;
            NewTrace = trace;
            NewModeKey = modeKey;
            foreach (Port port in Ports)
                port.ResetChanges();
            foreach (Functionblock child in Functionblocks)
                child.ResetChanges();
        }

        public void SetSerializeCompatiblity(SerializeVersion version)
        {
            foreach (Port port in Ports)
                port.SetSerializeCompatiblity(version);
            foreach (Functionblock child in Functionblocks)
                child.SetSerializeCompatiblity(version);
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            stream.Write(serializer.SerializeString(Guid));
            stream.Write(serializer.SerializeString(Name));
            stream.WriteByte(serializer.SerializeBoolToByte(freigabeExt));
            stream.WriteByte(serializer.SerializeBoolToByte(trace));
            stream.WriteByte(modeKey);
            serializer.SerializeCount(stream, (uint)ModeNames.Count);
            foreach (string mode in ModeNames)
                stream.Write(serializer.SerializeString(mode));
            serializer.SerializeCount(stream, (uint)Ports.Count);
            foreach (Port port in Ports)
                port.Serialize(serializer, stream);
            serializer.SerializeCount(stream, (uint)Visualizations.Count);
            foreach (Visualizationblock block in Visualizations)
                block.Serialize(serializer, stream);
            serializer.SerializeCount(stream, (uint)Messages.Count);
            foreach (Message message in Messages)
                message.Serialize(serializer, stream);
            serializer.SerializeCount(stream, (uint)Functionblocks.Count);
            foreach (Functionblock child in Functionblocks)
                child.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("Functionblock: version not supported: " + version);
            Guid = serializer.DeSerializeString(stream);
            Name = serializer.DeSerializeString(stream);
            FreigabeExt = serializer.DeSerializeBool(stream);
            Trace = serializer.DeSerializeBool(stream);
            ModeKey = (byte)stream.ReadByte();
            ModeNames.Clear();
            uint count = serializer.DeSerializeCount(stream);
            for (int i = 0; i < count; i++)
                ModeNames.Add(serializer.DeSerializeString(stream));
            Ports.Clear();
            count = serializer.DeSerializeCount(stream);
            for (int i = 0; i < count; i++)
            {
                Port port = new Port { Functionblock = this };
                port.DeSerialize(serializer, stream);
                Ports.Add(port);
            }
            Visualizations.Clear();
            count = serializer.DeSerializeCount(stream);
            for (int i = 0; i < count; i++)
            {
                Visualizationblock block = new Visualizationblock();
                block.DeSerialize(serializer, stream);
                Visualizations.Add(block);
            }
            Messages.Clear();
            count = serializer.DeSerializeCount(stream);
            for (int i = 0; i < count; i++)
            {
                Message message = new Message();
                message.DeSerialize(serializer, stream);
                Messages.Add(message);
            }
            Functionblocks.Clear();
            count = serializer.DeSerializeCount(stream);
            for (int i = 0; i < count; i++)
            {
                Functionblock child = new Functionblock();
                child.DeSerialize(serializer, stream);
                Functionblocks.Add(child);
            }
        }

        public void Dispose()
        {
            foreach (Port port in Ports)
                port.Dispose();
            foreach (Functionblock child in Functionblocks)
                child.Dispose();
            Ports.Clear();
            Functionblocks.Clear();
            Visualizations.Clear();
        }
    }

    /// <summary>
    /// The text a message port sends (its subject and body, with placeholders for its values).
    /// </summary>
    public class Message : ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;

        public ushort Address { get; set; }
        public byte ConfigType { get; set; }
        public string DefaultMessageText { get; set; }
        public string DefaultMessageSubject { get; set; }

        public ushort FBAddress
        {
            get { return Address; }
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            stream.Write(serializer.SerializeUshort(Address));
            stream.WriteByte(ConfigType);
            stream.Write(serializer.SerializeString(DefaultMessageText));
            stream.Write(serializer.SerializeString(DefaultMessageSubject));
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("Message: version not supported: " + version);
            Address = serializer.DeSerializeUshort(stream);
            ConfigType = (byte)stream.ReadByte();
            DefaultMessageText = serializer.DeSerializeString(stream);
            DefaultMessageSubject = serializer.DeSerializeString(stream);
        }
    }
}
