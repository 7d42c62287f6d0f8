using System.IO;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.ViewModel.Connect
{
    /// <summary>
    /// Names a port (control system, function block, address) that a visualization item shows.
    /// </summary>
    public class ObjectIdentification : ISerializeMfc
    {
        private const byte SERIALIZE_VERSION = 1;

        public string ControlSystemGuid { get; set; }
        public string FunctionBlockGuid { get; set; }
        public ushort FBAddress { get; set; }

        /// <summary>
        /// The port's name when it was assigned (refreshed from the port when shown).
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// The block GUID the item pointed at before blocks were pasted with new GUIDs.
        /// </summary>
        public string TempFBGuid { get; set; }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            stream.Write(serializer.SerializeString(ControlSystemGuid));
            stream.Write(serializer.SerializeString(FunctionBlockGuid));
            stream.Write(serializer.SerializeUshort(FBAddress));
            stream.Write(serializer.SerializeString(DisplayName));
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new System.NotSupportedException("ObjectIdentification: version not supported: " + version);
            ControlSystemGuid = serializer.DeSerializeString(stream);
            FunctionBlockGuid = serializer.DeSerializeString(stream);
            FBAddress = serializer.DeSerializeUshort(stream);
            DisplayName = serializer.DeSerializeString(stream);
        }
    }
}
