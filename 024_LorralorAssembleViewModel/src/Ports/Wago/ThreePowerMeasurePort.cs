using System;
using System.IO;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Wago;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.ViewModel.Ports.Wago
{
    /// <summary>
    /// View-model of one phase of a Wago power measurement module; ConfigType is the
    /// ThreePowerMeasurePortTypes.
    /// </summary>
    public class ThreePowerMeasurePort : BasicPortBase, ITimedGetValue, ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;

        public ThreePowerMeasurePort(ThreePowerMeasurePortMfc mfcPort) : base(mfcPort)
        {
            ResourceName = "Port.Wago.ThreePowerMeasurePort";
            foreach (ThreePowerMeasurePortTypes type in Enum.GetValues(typeof(ThreePowerMeasurePortTypes)))
                AddDesignerType((byte)type, type.ToString());
        }

        public override object GetPortControl()
        {
            return new Controls.Wago.ThreePowerMeasure();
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
                throw new NotSupportedException("ThreePowerMeasurePort: version not supported: " + version);
            base.DeSerialize(serializer, stream);
        }
    }
}
