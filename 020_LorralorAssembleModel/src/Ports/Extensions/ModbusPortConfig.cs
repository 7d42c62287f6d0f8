using System;
using System.Collections.Generic;
using Lorralor.Assemble.Model.Communication.Modbus;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Extensions
{
    /// <summary>
    /// The registers a Modbus port reads and writes, one item per connector (ConID 32 + index).
    /// </summary>
    public class ModbusPortConfig : ISerializableList
    {
        public ModbusPortConfigItem[] Items = new ModbusPortConfigItem[0];

        public void Create(int iCount)
        {
            Items = new ModbusPortConfigItem[iCount];
            for (int i = 0; i < Items.Length; i++)
                Items[i] = new ModbusPortConfigItem();
        }

        public Array Array
        {
            get { return Items; }
        }
    }

    /// <summary>
    /// One register (or register group) of a Modbus device. The public fields are what the
    /// serializer stores; MultiConfigs and AssignedConnector are set up by the port at run time.
    /// </summary>
    public class ModbusPortConfigItem
    {
        public string Name = string.Empty;
        public ushort RegisterID;
        public ushort RegisterIDWagoInput;
        public ushort RegisterIDWagoOutput;
        public ReadFunctions FunctionRead;
        public WriteFunctions FunctionWrite;
        public ushort Quantity = 1;
        public DataTypes DataType = DataTypes.Register;
        public ByteOrders ByteOrder;
        public bool Signed;
        public uint Divisor = 1;
        public double Min;
        public double Max = 65535;
        public byte DecimalPlaces;
        public byte ReadIntervalFactor = 1;
        public bool MultiReadBegin;
        public bool MultiReadEnd;

        private readonly List<ModbusPortConfigItem> _multiConfigs = new List<ModbusPortConfigItem>();

        /// <summary>
        /// On the first item of a group (MultiReadBegin up to MultiReadEnd): all items of the
        /// group, read or written in one request. Empty on every other item.
        /// </summary>
        public List<ModbusPortConfigItem> MultiConfigs
        {
            get { return _multiConfigs; }
        }

        /// <summary>
        /// The connector that shows this item's value.
        /// </summary>
        public PortConnector AssignedConnector { get; internal set; }
    }
}
