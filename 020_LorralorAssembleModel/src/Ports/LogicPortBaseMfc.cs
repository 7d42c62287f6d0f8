using System;
using System.IO;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports
{
    /// <summary>
    /// Common base of the logic ports, which compute their outputs from their inputs and have no
    /// pin on a module. It adds its own version byte between each port's version byte and the
    /// PortBaseMfc data.
    /// </summary>
    public abstract class LogicPortBaseMfc : PortBaseMfc, ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;

        public LogicPortBaseMfc(FunctionBlockMfc fb, ushort iFBAddress, PortTypes portType)
            : base(fb, iFBAddress, portType)
        {
        }

        public new void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            base.Serialize(serializer, stream);
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("LogicPortBaseMfc: Version not supported: " + version.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
