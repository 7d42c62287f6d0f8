using System;
using System.Collections.Generic;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.ViewModel.Visualization
{
    /// <summary>
    /// What a connector carries, as the visualization shows and edits it (the values of the
    /// model's PortConnectorValueTypes).
    /// </summary>
    public enum ValueTypes : byte
    {
        Bool = 1,
        Int = 3,
        LinkOnly = 4,
        TimeRange = 11,
        String = 12
    }

    /// <summary>
    /// A connector of a port in the visualization: its value as the controller reports it
    /// (Value) and the value the user enters to send (NewValue), with the limits and the
    /// connections the visualization shows.
    /// </summary>
    public class Connector : ViewModelBase, ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;

        private DoubleN value;
        private DoubleN newValue;

        public event EventHandler ValueChanged;

        public Port Port { get; set; }
        public byte ConId { get; set; }
        public string ResourceName { get; set; }
        public string Name { get; set; }
        public ValueTypes ValueType { get; set; }
        public bool IsInput { get; set; }
        public bool IsOutput { get; set; }
        public bool IsExternChangeable { get; set; }
        public byte DecimalPlaces { get; set; }
        public double MinValue { get; set; }
        public double MaxValue { get; set; }

        /// <summary>
        /// Connectors of the same group are connected through the controller (virtual
        /// connections, SchemaConfiguration).
        /// </summary>
        public string VirtualConnectionGroup { get; set; }

        /// <summary>
        /// Not saved: the connectors this one feeds and is fed by (real and virtual), and the
        /// state of a button that sends its value.
        /// </summary>
        public List<Connector> SourceConnections { get; } = new List<Connector>();
        public List<Connector> SinkConnections { get; } = new List<Connector>();
        public List<Connector> VirtualSourceConnections { get; } = new List<Connector>();
        public List<Connector> VirtualSinkConnections { get; } = new List<Connector>();
        public bool ForceSend { get; set; }
        public bool ButtonClicked { get; set; }

        public DoubleN Value
        {
            get { return value; }
            set
            {
                this.value = value;
                newValue = value;
                OnPropertyChanged("Value");
                OnPropertyChanged("ValueString");
                if (ValueChanged != null)
                    ValueChanged(this, EventArgs.Empty);
            }
        }

        public DoubleN NewValue
        {
            get { return newValue; }
            set
            {
                newValue = value;
                OnPropertyChanged("NewValue");
            }
        }

        public string ValueString
        {
            get { return value.ToString(); }
        }

        public string NewValueString
        {
            get { return newValue.ToString(); }
            set { NewValue = DoubleN.Parse(value); }
        }

        /// <summary>
        /// The connector's label in the current language.
        /// </summary>
        public string GetConnectorName()
        {
            return string.IsNullOrEmpty(Name) ? Common.Globals.GetConnectorLabel(ResourceName, ConId) : Name;
        }

        public void SetSerializeCompatiblity(Model.Connect.SerializeVersion version)
        {
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            stream.WriteByte(ConId);
            stream.Write(serializer.SerializeString(ResourceName));
            stream.Write(serializer.SerializeString(Name));
            stream.WriteByte((byte)ValueType);
            stream.WriteByte(serializer.SerializeBoolToByte(IsInput));
            stream.WriteByte(serializer.SerializeBoolToByte(IsOutput));
            stream.WriteByte(serializer.SerializeBoolToByte(IsExternChangeable));
            stream.WriteByte(DecimalPlaces);
            stream.Write(serializer.SerializeDouble(MinValue));
            stream.Write(serializer.SerializeDouble(MaxValue));
            stream.Write(serializer.SerializeString(VirtualConnectionGroup));
            value.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("Connector: version not supported: " + version);
            ConId = (byte)stream.ReadByte();
            ResourceName = serializer.DeSerializeString(stream);
            Name = serializer.DeSerializeString(stream);
            ValueType = (ValueTypes)stream.ReadByte();
            IsInput = serializer.DeSerializeBool(stream);
            IsOutput = serializer.DeSerializeBool(stream);
            IsExternChangeable = serializer.DeSerializeBool(stream);
            DecimalPlaces = (byte)stream.ReadByte();
            MinValue = serializer.DeSerializeDouble(stream);
            MaxValue = serializer.DeSerializeDouble(stream);
            VirtualConnectionGroup = serializer.DeSerializeString(stream);
            DoubleN read = new DoubleN();
            read.DeSerialize(serializer, stream);
            value = read;
            newValue = read;
        }
    }
}
