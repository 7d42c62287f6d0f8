using System;
using System.IO;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Wago;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.ViewModel.Ports.Wago
{
    /// <summary>
    /// Wago room control unit view-model; the unit's Modbus register list stays in the model's
    /// ModbusConfig.
    /// </summary>
    public class RBGPort : BasicPortBase, ITimedGetValue, ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;

        public RBGPort(RBGPortMfc mfcPort) : base(mfcPort)
        {
            ResourceName = "Port.Wago.RBGPort";
            AddDesignerType(0, string.Empty);
        }

        public override object GetPortControl()
        {
            return new Controls.Wago.RBG();
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            if (serializer.MFCONLY) return;
            stream.WriteByte(SERIALIZE_VERSION);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("RBGPort: version not supported: " + version);
            base.DeSerialize(serializer, stream);
        }
    }
}
