using System.IO;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Communication
{
    /// <summary>
    /// Names the network receive port a network send port writes to. Hint is where the receiving
    /// controller found the name last time (its index in the port list), so the next lookup starts
    /// there; the receiver updates it and sends it back.
    /// </summary>
    public class ReceivePort : ISerializeMfc
    {
        public string Name = string.Empty;
        public int Hint;

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.Write(serializer.SerializeString(Name));
            stream.Write(serializer.SerializeInt(Hint));
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            Name = serializer.DeSerializeString(stream);
            Hint = serializer.DeSerializeInt(stream);
        }
    }
}
