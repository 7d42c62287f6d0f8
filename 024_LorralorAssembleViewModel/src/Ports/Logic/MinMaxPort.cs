using System;
using System.IO;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    /// <summary>
    /// Logic port whose output is the maximum, minimum, average or sum of its inputs (MinMaxPortTypes).
    /// </summary>
    public class MinMaxPort : LogicPortBase, ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;

        public MinMaxPort(MinMaxPortMfc mfcPort) : base(mfcPort)
        {
            ResourceName = "Port.Logic.MinMaxPort";
            foreach (MinMaxPortTypes type in Enum.GetValues(typeof(MinMaxPortTypes)))
                AddDesignerType((byte)type, type.ToString());
        }

        public override object GetPortControl()
        {
            return new Controls.Logic.MinMax();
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
                throw new NotSupportedException("MinMaxPort: version not supported: " + version);
            base.DeSerialize(serializer, stream);
        }
    }
}
