using System;
using System.IO;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Wago;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.ViewModel.Ports.Wago
{
    /// <summary>
    /// DALI gear, group, scene or broadcast view-model; ConfigType is the DaliPortType, and an
    /// individual port (type 4) registers its commands in the designer's device chooser.
    /// </summary>
    public class DaliPort : BasicPortBase, ITimedGetValue, ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;

        public DaliPort(DaliPortMfc mfcPort) : base(mfcPort)
        {
            ResourceName = "Port.Wago.DaliPort";
            foreach (DaliPortType type in Enum.GetValues(typeof(DaliPortType)))
                AddDesignerType((byte)type, type.ToString());
        }

        public override object GetPortControl()
        {
            return new Controls.Wago.Dali();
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
                throw new NotSupportedException("DaliPort: version not supported: " + version);
            base.DeSerialize(serializer, stream);
        }
    }
}
