using System;
using System.IO;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    /// <summary>
    /// Logic gate over its boolean inputs: AND, OR or XOR (BooleanPortTypes).
    /// </summary>
    public class BooleanPort : LogicPortBase, ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;

        public BooleanPort(BooleanPortMfc mfcPort) : base(mfcPort)
        {
            ResourceName = "Port.Logic.BooleanPort";
            foreach (BooleanPortTypes type in Enum.GetValues(typeof(BooleanPortTypes)))
                AddDesignerType((byte)type, type.ToString());
        }

        public override object GetPortControl()
        {
            return new Controls.Logic.Boolean();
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
                throw new NotSupportedException("BooleanPort: version not supported: " + version);
            base.DeSerialize(serializer, stream);
        }
    }
}
