using System;
using Lorralor.Assemble.Model.Common;

namespace Lorralor.Assemble.Model.Communication
{
    /// <summary>
    /// The online message pack of a whole schema: items keep the GUID of the function block they
    /// come from, and a message that is already queued for the same point is not queued again
    /// within MessageRepeatInterval seconds.
    /// </summary>
    [Serializable]
    public class MultiMessagePack : MessagePack
    {
        /// <summary>
        /// Seconds in which a repeated message is dropped; 0 queues every message.
        /// </summary>
        public uint MessageRepeatInterval;

        public MultiMessagePack()
        {
            AllowMultiGuid = true;
        }

        protected override void EnqueueInternal(MessageItem value)
        {
            if (MessageRepeatInterval > 0 && IsRepeated(value, DateTime.Now.Ticks - MessageRepeatInterval * TimeSpan.TicksPerSecond))
            {
                value.Dispose();
                return;
            }
            base.EnqueueInternal(value);
        }

        private bool IsRepeated(MessageItem value, long sinceTicks)
        {
            for (int i = _iPeek; i < _iTail; i++)
            {
                MessageItem item = (MessageItem)ItemArray[i];
                if (item.GetTicks() >= sinceTicks && item.MessageID == value.MessageID && item.ResultType == value.ResultType
                    && item.FBGuid == value.FBGuid && item.FBAddress == value.FBAddress && item.ConnectorID == value.ConnectorID
                    && SameText(item.MessageText, value.MessageText))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool SameText(string[] a, string[] b)
        {
            if (a == null || b == null)
                return a == b;
            if (a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                    return false;
            }
            return true;
        }
    }
}
