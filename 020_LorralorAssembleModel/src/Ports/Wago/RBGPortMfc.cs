using System;
using System.IO;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Wago
{
    /// <summary>
    /// Room control unit on a Wago Modbus module: its Modbus register list (ModbusConfig, the
    /// first register unlocks the unit when its configuration is written) and the unit's value on
    /// Current.
    /// </summary>
    public class RBGPortMfc : BasicPortBaseMfc, ITimedGetValue, IModbusPortConfig, ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;
        private ModbusPortConfig modbusConfig = new ModbusPortConfig();

        public RBGPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.WagoRBG)
        {
            Current = new PortConnector(this, 1, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 1, -50, 150));
            ConnectorList.Add(Current);
            modbusConfig.Create(1);
            GetValueInterval = 10;
        }

        public ModbusPortConfig ModbusConfig
        {
            get { return modbusConfig; }
        }

        public new void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            serializer.Serialize(stream, modbusConfig);
            base.Serialize(serializer, stream);
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("RBGPortMfc: Version not supported: " + version.ToString());
            modbusConfig = new ModbusPortConfig();
            serializer.DeSerialize(stream, modbusConfig);
            base.DeSerialize(serializer, stream);
        }
    }
}
