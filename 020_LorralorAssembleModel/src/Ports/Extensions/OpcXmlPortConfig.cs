using System;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Extensions
{
    /// <summary>
    /// The items an OPC XML port reads and writes. An item with ItemCount n is an array and has n
    /// connectors, so connector indices run over the items' counts in turn.
    /// </summary>
    public class OpcXmlPortConfig : ISerializableList
    {
        public OpcXmlPortConfigItem[] Items = new OpcXmlPortConfigItem[0];

        public void Create(int iCount)
        {
            Items = new OpcXmlPortConfigItem[iCount];
            for (int i = 0; i < Items.Length; i++)
                Items[i] = new OpcXmlPortConfigItem();
        }

        public Array Array
        {
            get { return Items; }
        }

        public int ConnectorCount
        {
            get
            {
                int count = 0;
                foreach (OpcXmlPortConfigItem item in Items)
                    count += Math.Max(1, (int)item.ItemCount);
                return count;
            }
        }

        /// <summary>
        /// The item of the conIndex-th connector; index is the element within the item.
        /// </summary>
        public OpcXmlPortConfigItem GetItemByConIndex(int conIndex, out int index)
        {
            foreach (OpcXmlPortConfigItem item in Items)
            {
                int count = Math.Max(1, (int)item.ItemCount);
                if (conIndex < count)
                {
                    index = conIndex;
                    return item;
                }
                conIndex -= count;
            }
            index = -1;
            return null;
        }
    }

    public class OpcXmlPortConfigItem : IOpcXmlItemSpec
    {
        public string Name = string.Empty;
        public OpcXmlDataTypes ItemType = OpcXmlDataTypes.Double;
        public string ItemPath = string.Empty;
        public string ItemName = string.Empty;
        public ushort ItemCount = 1;
        public double Min;
        public double Max = 100;
        public byte DecimalPlaces;
        public uint Divisor = 1;
        public bool IsInput;
        public bool IsOutput = true;

        string IOpcXmlItemSpec.ItemPath { get { return ItemPath; } }
        string IOpcXmlItemSpec.ItemName { get { return ItemName; } }
        ushort IOpcXmlItemSpec.ItemCount { get { return ItemCount; } }
        OpcXmlDataTypes IOpcXmlItemSpec.ItemType { get { return ItemType; } }
    }
}
