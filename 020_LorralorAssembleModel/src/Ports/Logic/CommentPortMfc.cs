using System;
using System.IO;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// A note on the function block: it holds only Text and has no connector of its own, so it
    /// takes no part in the logic.
    /// </summary>
    public class CommentPortMfc : LogicPortBaseMfc, ISerializeMfc
    {
        private const byte serVersion = 1;

        public string Text = string.Empty;

        public CommentPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Comment)
        {
            AssignFreigabe2Current = false;
        }

        public new void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(serVersion);
            stream.Write(serializer.SerializeString(Text));
            base.Serialize(serializer, stream);
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte v = (byte)stream.ReadByte();
            if (v != serVersion)
                throw new NotSupportedException("CommentPortMfc: Version not supported: " + v.ToString());
            Text = serializer.DeSerializeString(stream);
            base.DeSerialize(serializer, stream);
        }
    }
}
