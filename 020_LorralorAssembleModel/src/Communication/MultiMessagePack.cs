using System;
using System.IO;
using System.Threading;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Communication
{
    /// <summary>
    /// The online message pack of a whole schema: items keep the GUID of the function block they
    /// come from, and a message that is already queued for the same point within
    /// MessageRepeatInterval seconds is not queued again but counted on the queued item
    /// (MultiMessageItem.Count and LastChange).
    /// </summary>
    [Serializable]
    public class MultiMessagePack : MessagePack, ISerializeMfc
    {
        /// <summary>
        /// Seconds in which a repeated message is counted instead of queued; 0 queues every one.
        /// </summary>
        public uint MessageRepeatInterval;

        private byte _versionNumber = 1;

        public MultiMessagePack()
        {
            AllowMultiGuid = true;
            ItemArray = new MultiMessageItem[_iFreeSizeLimit];
        }

        protected override BaseItem[] CreateItemArray(int iSize)
        {
            return new MultiMessageItem[iSize];
        }

        public new void Clear()
        {
            base.Clear();
            ItemArray = new MultiMessageItem[_iFreeSizeLimit];
        }

        protected override void EnqueueInternal(MessageItem value)
        {
            long since = DateTime.Now.Ticks - MessageRepeatInterval * TimeSpan.TicksPerSecond;
            for (int i = _iPeek; MessageRepeatInterval > 0 && i < _iTail; i++)
            {
                MultiMessageItem item = (MultiMessageItem)ItemArray[i];
                if (item.LastChange.Ticks >= since && IsRepeat(item, value))
                {
                    item.Count++;
                    item.LastChange = DateTime.Now;
                    value.Dispose();
                    return;
                }
            }
            base.EnqueueInternal(value as MultiMessageItem ?? new MultiMessageItem(value));
        }

        private static bool IsRepeat(MessageItem a, MessageItem b)
        {
            if (a.MessageID != b.MessageID || a.ResultType != b.ResultType || a.FBGuid != b.FBGuid || a.FBAddress != b.FBAddress || a.ConnectorID != b.ConnectorID)
                return false;
            string[] x = a.MessageText ?? new string[0];
            string[] y = b.MessageText ?? new string[0];
            if (x.Length != y.Length)
                return false;
            for (int i = 0; i < x.Length; i++)
            {
                if (x[i] != y[i])
                    return false;
            }
            return true;
        }

        public new byte[] SerializeBegin(SerializeMfc serializer)
        {
            MonitorExt.Enter(this);
            try
            {
                using (MemoryTributary stream = new MemoryTributary())
                {
                    Serialize(serializer, stream);
                    return stream.ToArray();
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public new void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(_versionNumber);
            SerializePackProperties(serializer, stream);
            for (int i = _iPeek; i < _iTail; i++)
                ((MultiMessageItem)ItemArray[i]).Serialize(serializer, stream);
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != _versionNumber)
                throw new NotSupportedException("MultiMessagePack version not supported " + version.ToString());
            DeserializePackProperties(serializer, stream);
            if (_iCount < 0 || (stream.CanSeek && _iCount > stream.Length - stream.Position))
                throw new InvalidDataException("Inconsistent MultiMessagePack item count: " + _iCount.ToString());
            ItemArray = new MultiMessageItem[_iCount + 1];
            for (int i = _iPeek; i < _iTail; i++)
            {
                MultiMessageItem item = new MultiMessageItem();
                item.DeSerialize(serializer, stream);
                ItemArray[i] = item;
                GetInternalItemValues(item);
            }
        }
    }
}
