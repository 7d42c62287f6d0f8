using System;
using System.IO;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Communication
{
    /// <summary>
    /// A message of the multi message pack: how often it came (Count) and when it came last.
    /// </summary>
    [Serializable]
    public class MultiMessageItem : MessageItem, ISerializeMfc
    {
        public uint Count = 1;
        public DateTime LastChange = DateTime.Now;
        private byte _versionNumber = 1;

        public MultiMessageItem()
        {
        }

        public MultiMessageItem(MessageItem item)
            : base(item.ResultType, item.FBGuid, item.FBAddress, item.ConnectorID, item.ConnectionID, item.MessageID, item.MessageText, item.StackTrace)
        {
        }

        public new void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(_versionNumber);
            base.Serialize(serializer, stream);
            stream.Write(serializer.SerializeUint(Count));
            stream.Write(serializer.SerializeDateTime(LastChange.ToUniversalTime()));
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != _versionNumber)
                throw new NotSupportedException("MultiMessageItem version not supported " + version.ToString());
            base.DeSerialize(serializer, stream);
            Count = serializer.DeSerializeUint(stream);
            LastChange = serializer.DeSerializeDateTime(stream).ToLocalTime();
        }
    }
}
