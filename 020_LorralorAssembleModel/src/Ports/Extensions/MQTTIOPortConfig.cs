using System;
using System.IO;
using Lorralor.Assemble.Model.Serializer;
using Velvodor.MQTTBase;

namespace Lorralor.Assemble.Model.Ports.Extensions
{
    /// <summary>
    /// The items of an MQTT I/O port; an item of ItemCount values has as many connectors.
    /// </summary>
    public class MQTTIOPortConfig : ISerializableList
    {
        public MQTTIOPortConfigItem[] Items = new MQTTIOPortConfigItem[0];

        public void Create(int iCount)
        {
            Items = new MQTTIOPortConfigItem[iCount];
            for (int i = 0; i < Items.Length; i++)
                Items[i] = new MQTTIOPortConfigItem();
        }

        public Array Array
        {
            get { return Items; }
        }

        /// <summary>
        /// The item of the connector at conIndex (0 for connector 32) and the connector's number
        /// within the item (1 for the first); null beyond the last item.
        /// </summary>
        public MQTTIOPortConfigItem GetItemByConIndex(int conIndex, out int subIndex)
        {
            foreach (MQTTIOPortConfigItem item in Items)
            {
                int count = Math.Max((int)item.ItemCount, 1);
                if (conIndex < count)
                {
                    subIndex = conIndex + 1;
                    return item;
                }
                conIndex -= count;
            }
            subIndex = 0;
            return null;
        }
    }

    /// <summary>
    /// One item of an MQTT I/O port: its name on the broker (ItemName), its label (Name), type and
    /// count, the range and decimals of its connectors, the divisor of its raw values, and whether
    /// the schema sends it (IsInput) or receives it (IsOutput).
    /// </summary>
    public class MQTTIOPortConfigItem : IMQTTIOItemSpec, ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;

        public string Name = string.Empty;
        public double Min;
        public double Max = 100;
        public byte DecimalPlaces;
        public uint Divisor = 1;
        public bool IsInput;
        public bool IsOutput;

        public string ItemName { get; set; } = string.Empty;

        public ushort ItemCount { get; set; } = 1;

        public MQTTIODataTypes ItemType { get; set; }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            stream.Write(serializer.SerializeString(Name));
            stream.Write(serializer.SerializeString(ItemName));
            stream.WriteByte((byte)ItemType);
            stream.Write(serializer.SerializeUshort(ItemCount));
            stream.Write(serializer.SerializeDouble(Min));
            stream.Write(serializer.SerializeDouble(Max));
            stream.WriteByte(DecimalPlaces);
            stream.Write(serializer.SerializeUint(Divisor));
            stream.Write(serializer.SerializeBool(IsInput));
            stream.Write(serializer.SerializeBool(IsOutput));
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("MQTTIOPortConfigItem: Version not supported: " + version.ToString());
            Name = serializer.DeSerializeString(stream) ?? string.Empty;
            ItemName = serializer.DeSerializeString(stream) ?? string.Empty;
            ItemType = (MQTTIODataTypes)stream.ReadByte();
            ItemCount = serializer.DeSerializeUshort(stream);
            Min = serializer.DeSerializeDouble(stream);
            Max = serializer.DeSerializeDouble(stream);
            DecimalPlaces = (byte)stream.ReadByte();
            Divisor = serializer.DeSerializeUint(stream);
            IsInput = serializer.DeSerializeBool(stream);
            IsOutput = serializer.DeSerializeBool(stream);
        }
    }
}
