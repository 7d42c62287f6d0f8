using System;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Extensions
{
    /// <summary>
    /// The objects (OIDs in ItemPath) an SNMP port reads and writes, one connector each.
    /// </summary>
    public class SnmpPortConfig : ISerializableList
    {
        public SnmpPortConfigItem[] Items = new SnmpPortConfigItem[0];

        public void Create(int iCount)
        {
            Items = new SnmpPortConfigItem[iCount];
            for (int i = 0; i < Items.Length; i++)
                Items[i] = new SnmpPortConfigItem();
        }

        public Array Array
        {
            get { return Items; }
        }
    }

    public class SnmpPortConfigItem : ISnmpItemSpec
    {
        public string Name = string.Empty;
        public SnmpDataTypes ItemType = SnmpDataTypes.SMI_INTEGER;
        public string ItemPath = string.Empty;
        public double Min;
        public double Max = 100;
        public byte DecimalPlaces;
        public uint Divisor = 1;
        public bool IsInput;
        public bool IsOutput = true;

        string ISnmpItemSpec.ItemPath { get { return ItemPath; } }
        SnmpDataTypes ISnmpItemSpec.ItemType { get { return ItemType; } }
    }
}
