using System;
using System.IO;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    /// <summary>
    /// Logic port that puts a colour together from its channels or splits it into them
    /// (ColorPortTypes); the designer edits Current with a colour picker.
    /// </summary>
    public class ColorPort : LogicPortBase, ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;

        public ColorPort(ColorPortMfc mfcPort) : base(mfcPort)
        {
            ResourceName = "Port.Logic.ColorPort";
            foreach (ColorPortTypes type in Enum.GetValues(typeof(ColorPortTypes)))
                AddDesignerType((byte)type, type.ToString());
        }

        public override object GetPortControl()
        {
            return new Controls.Logic.Color();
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
                throw new NotSupportedException("ColorPort: version not supported: " + version);
            base.DeSerialize(serializer, stream);
        }
    }
}
