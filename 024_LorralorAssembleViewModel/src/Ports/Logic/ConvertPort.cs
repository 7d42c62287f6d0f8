using System;
using System.IO;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    /// <summary>
    /// Logic port that converts its input between number and switch values (ConvertPortTypes).
    /// </summary>
    public class ConvertPort : LogicPortBase, ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;

        public ConvertPort(ConvertPortMfc mfcPort) : base(mfcPort)
        {
            ResourceName = "Port.Logic.ConvertPort";
            foreach (ConvertPortTypes type in Enum.GetValues(typeof(ConvertPortTypes)))
                AddDesignerType((byte)type, type.ToString());
        }

        public override object GetPortControl()
        {
            return new Controls.Logic.Convert();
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
                throw new NotSupportedException("ConvertPort: version not supported: " + version);
            base.DeSerialize(serializer, stream);
        }
    }
}
