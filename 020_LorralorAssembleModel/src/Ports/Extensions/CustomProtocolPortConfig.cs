using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Lorralor.Assemble.Model.Communication.CustomProtocol;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Extensions
{
    /// <summary>
    /// The values a custom protocol port cuts out of the device's answer, one connector each.
    /// </summary>
    public class CustomProtocolPortConfig : ISerializableList
    {
        public CustomProtocolPortConfigItem[] Items = new CustomProtocolPortConfigItem[0];

        public void Create(int iCount)
        {
            Items = new CustomProtocolPortConfigItem[iCount];
            for (int i = 0; i < Items.Length; i++)
                Items[i] = new CustomProtocolPortConfigItem();
        }

        public Array Array
        {
            get { return Items; }
        }
    }

    /// <summary>
    /// Where a field stands in an answer: Quantity bytes from StartPos, coded as ByteOrder.
    /// </summary>
    public class CustomProtocolPortAddressItem
    {
        public ushort StartPos;
        public ushort Quantity;
        public ByteOrders ByteOrder;
    }

    /// <summary>
    /// A value of the answer; IsOutput values are read into the logic, divided by Divisor.
    /// </summary>
    public class CustomProtocolPortConfigItem : CustomProtocolPortAddressItem
    {
        public string Name = string.Empty;
        public bool IsInput;
        public bool IsOutput = true;
        public byte DecimalPlaces;
        public uint Divisor = 1;
        public double Min;
        public double Max = 100;

        /// <summary>The connector that shows the value.</summary>
        public PortConnector Connector { get; internal set; }
    }

    /// <summary>
    /// A message of the custom protocol as the designer enters it: bytes in hex ("01 03 0A") or,
    /// when it is not all hex pairs, the text itself.
    /// </summary>
    public class CustomProtocolMessage
    {
        private readonly string _text;

        public CustomProtocolMessage(string text)
        {
            _text = text ?? string.Empty;
        }

        public byte[] GetCustomMessageBytes()
        {
            string[] tokens = _text.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            byte b;
            if (tokens.Length > 0 && tokens.All(t => t.Length == 2 && byte.TryParse(t, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out b)))
                return tokens.Select(t => byte.Parse(t, NumberStyles.HexNumber, CultureInfo.InvariantCulture)).ToArray();
            return Encoding.ASCII.GetBytes(_text);
        }

        /// <summary>
        /// The request sent to a device of the schema; its bytes are those of the message.
        /// </summary>
        public byte[] GetCustomMessageBytes(SchemaMfc schema)
        {
            return GetCustomMessageBytes();
        }
    }
}
