using System;
using System.Collections.Generic;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Database
{
    /// <summary>
    /// Record of a database port that sends the values of some of its connectors: a version byte,
    /// the port's config type, the count, then each connector's ID and value.
    /// </summary>
    public class ConnectorValuesData : ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;

        public byte DataType;

        public readonly List<KeyValuePair<byte, DoubleN>> Values = new List<KeyValuePair<byte, DoubleN>>();

        public void Set(byte dataType, params PortConnector[] connectors)
        {
            DataType = dataType;
            Values.Clear();
            foreach (PortConnector connector in connectors)
                Values.Add(new KeyValuePair<byte, DoubleN>(connector.ConID, connector.Value));
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            stream.WriteByte(DataType);
            serializer.SerializeCount(stream, (uint)Values.Count);
            foreach (KeyValuePair<byte, DoubleN> value in Values)
            {
                stream.WriteByte(value.Key);
                value.Value.Serialize(serializer, stream);
            }
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("ConnectorValuesData: Version not supported: " + version.ToString());
            DataType = (byte)stream.ReadByte();
            Values.Clear();
            uint count = serializer.DeSerializeCount(stream);
            for (uint i = 0; i < count; i++)
            {
                byte conId = (byte)stream.ReadByte();
                DoubleN value = new DoubleN();
                value.DeSerialize(serializer, stream);
                Values.Add(new KeyValuePair<byte, DoubleN>(conId, value));
            }
        }
    }
}
