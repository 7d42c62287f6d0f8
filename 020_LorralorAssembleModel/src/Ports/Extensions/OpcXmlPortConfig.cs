using System;
using System.Globalization;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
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

    /// <summary>
    /// One item of an OPC XML or OPC UA server. As IOpcXmlItem it carries its values between the
    /// server and its connectors (one, or one per element of an array item): a read value is
    /// divided by Divisor, a written one multiplied by it.
    /// </summary>
    public class OpcXmlPortConfigItem : IOpcXmlItem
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

        /// <summary>
        /// The connectors of the item's elements; the port sets them when it builds its connectors.
        /// </summary>
        internal PortConnector[] Connectors = new PortConnector[0];

        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// The value the logic gave the item, an array for an array item.
        /// </summary>
        public object GetValue()
        {
            object[] values = new object[Connectors.Length];
            for (int i = 0; i < values.Length; i++)
            {
                DoubleN value = Connectors[i].Value;
                double number = value.HasValue ? value.Value * Divisor : 0d;
                values[i] = ItemType == OpcXmlDataTypes.Boolean ? (object)(number > 0) : number;
            }
            return values.Length == 1 ? values[0] : values;
        }

        /// <summary>
        /// Takes a value from the server: a number, a boolean or their text, an array for an array item.
        /// </summary>
        public void SetValue(object value)
        {
            Array array = value as Array;
            for (int i = 0; i < Connectors.Length; i++)
            {
                object element = array == null ? value : i < array.Length ? array.GetValue(i) : null;
                double number;
                if (element is bool)
                    number = (bool)element ? 1d : 0d;
                else if (element == null || !double.TryParse(Convert.ToString(element, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    bool flag;
                    if (element == null || !bool.TryParse(element.ToString(), out flag))
                    {
                        Connectors[i].SetValueFromPin(NullReasons.ConversionError, false);
                        continue;
                    }
                    number = flag ? 1d : 0d;
                }
                Connectors[i].SetValueFromPin(ItemType == OpcXmlDataTypes.Boolean ? (number > 0 ? Connectors[i].Max : Connectors[i].Min) : number / Divisor, false);
            }
        }

        public void TimeError(DateTime wrongTime)
        {
            SetNull(NullReasons.Invalid);
        }

        public void QualityError(string badQuality)
        {
            SetNull(NullReasons.Invalid);
        }

        public void CommunicationError()
        {
            SetNull(NullReasons.CommunicationError);
        }

        private void SetNull(NullReasons reason)
        {
            foreach (PortConnector connector in Connectors)
                connector.SetValueFromPin(reason, false);
        }
    }
}
