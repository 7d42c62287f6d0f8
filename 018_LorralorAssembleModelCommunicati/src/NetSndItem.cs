using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Communication
{
    /// <summary>
    /// One value a network send port of another controller writes to a network receive port of
    /// this one; Trace asks the receiver to trace the write.
    /// </summary>
    public class NetSndItem : ISerializeMfc
    {
        public DoubleN Value;
        public ReceivePort NetRcvPort = new ReceivePort();
        public bool Trace;

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            Value.Serialize(serializer, stream);
            NetRcvPort.Serialize(serializer, stream);
            stream.Write(serializer.SerializeBool(Trace));
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            Value.DeSerialize(serializer, stream);
            NetRcvPort.DeSerialize(serializer, stream);
            Trace = serializer.DeSerializeBool(stream);
        }
    }
}
