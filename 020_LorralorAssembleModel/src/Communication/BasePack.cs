using System;
using System.IO;
using System.Threading;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Communication
{
    /// <summary>
    /// Time-ordered queue of items in an array: the items lie between _iPeek and _iTail, _iCount
    /// of them. Item times are kept relative to StartTicks, the time of the first item queued into
    /// an empty pack. Sending follows a begin/commit protocol: Serialize marks the written items,
    /// SerializeCommit (in the subclasses) drops them, SerializeRollback keeps them for the next
    /// try. The subclasses lock the pack instance around their public mutators.
    /// </summary>
    [Serializable]
    public abstract class BasePack
    {
        protected BaseItem[] ItemArray;
        protected int _iFreeSizeLimit = 50;
        protected int _iPeek;
        protected int _iTail;
        protected int _iCount;
        public long StartTicks;
        public string ControlSystemGuid = string.Empty;
        public string[] FBGuids = new string[0];

        /// <summary>
        /// When false the array keeps its size after items were taken out.
        /// </summary>
        public bool AllowShrink = true;
        private int _nextIndex;
        private byte _versionNumber = 1;

        protected BasePack()
        {
        }

        protected BasePack(string pFbGuid, string controlSystemId)
        {
            if (!string.IsNullOrEmpty(pFbGuid))
                FBGuids = new string[] { pFbGuid };
            ControlSystemGuid = controlSystemId ?? string.Empty;
        }

        public int Count
        {
            get { return _iCount; }
        }

        protected abstract BaseItem[] CreateItemArray(int iSize);

        public BaseItem Peek()
        {
            return _iCount > 0 ? ItemArray[_iPeek] : null;
        }

        public BaseItem Peek(int i)
        {
            return i >= 0 && i < _iCount ? ItemArray[_iPeek + i] : null;
        }

        public BaseItem Dequeue()
        {
            MonitorExt.Enter(this);
            try
            {
                return DequeueIntern(true);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Takes the oldest item out. An emptied pack starts again at slot 0 with a new start
        /// time.
        /// </summary>
        protected BaseItem DequeueIntern(bool resize)
        {
            if (_iCount < 1)
                return null;
            BaseItem item = ItemArray[_iPeek];
            ItemArray[_iPeek] = null;
            _iPeek++;
            _iCount--;
            if (_iCount == 0)
            {
                _iPeek = 0;
                _iTail = 0;
                StartTicks = 0;
            }
            if (resize)
                Resize();
            return item;
        }

        /// <summary>
        /// Moves every item of another pack to the end of this one; their times are kept.
        /// </summary>
        public void Append(BasePack pack)
        {
            if (pack == null || pack == this)
                return;
            MonitorExt.Enter(this);
            try
            {
                MonitorExt.Enter(pack);
                try
                {
                    BaseItem item;
                    while ((item = pack.DequeueIntern(false)) != null)
                    {
                        SetInternalItemValues(item, item.GetTicks());
                        ItemArray[_iTail] = item;
                        _iTail++;
                        _iCount++;
                        SortLastEntry();
                        Resize();
                    }
                    pack.Resize();
                }
                finally
                {
                    Monitor.Exit(pack);
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void Clear()
        {
            MonitorExt.Enter(this);
            try
            {
                if (ItemArray != null)
                    Array.Clear(ItemArray, 0, ItemArray.Length);
                _iPeek = 0;
                _iTail = 0;
                _iCount = 0;
                StartTicks = 0;
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Stamps an item that enters the pack with its time (ticks) and order number. The first
        /// item of an empty pack sets StartTicks.
        /// </summary>
        protected void SetInternalItemValues(BaseItem item, long ticks)
        {
            if (_iCount == 0 || StartTicks == 0)
                StartTicks = ticks;
            item.SetTicks(ticks, StartTicks);
            item.WasSerialized = false;
            item.Index = _nextIndex++;
        }

        /// <summary>
        /// Restores the time of an item just read from a stream of this pack.
        /// </summary>
        protected void GetInternalItemValues(BaseItem item)
        {
            item.SetTicksFromPack(StartTicks);
            item.Index = _nextIndex++;
        }

        /// <summary>
        /// Moves the last item back until the items are in time order again.
        /// </summary>
        protected void SortLastEntry()
        {
            int i = _iTail - 1;
            while (i > _iPeek && ItemArray[i - 1].GetTicks() > ItemArray[i].GetTicks())
            {
                BaseItem tmp = ItemArray[i - 1];
                ItemArray[i - 1] = ItemArray[i];
                ItemArray[i] = tmp;
                i--;
            }
        }

        /// <summary>
        /// Keeps a free slot at the tail: the items are moved to the front, or the array grows.
        /// A mostly empty large array shrinks back when AllowShrink is set.
        /// </summary>
        protected void Resize()
        {
            int size = ItemArray.Length;
            if (_iTail >= size - 1)
            {
                if (_iPeek > 0 && _iCount < size / 2)
                    size = Math.Max(size, _iFreeSizeLimit);
                else
                    size = Math.Max(size * 2, _iFreeSizeLimit);
            }
            else if (AllowShrink && size > _iFreeSizeLimit && _iCount * 4 < size)
            {
                size = Math.Max(_iFreeSizeLimit, _iCount * 2);
            }
            else
            {
                return;
            }
            BaseItem[] newArray = CreateItemArray(size);
            Array.Copy(ItemArray, _iPeek, newArray, 0, _iCount);
            ItemArray = newArray;
            _iPeek = 0;
            _iTail = _iCount;
        }

        /// <summary>
        /// Base of the subclasses' commit: an emptied pack starts again at slot 0.
        /// </summary>
        public void SerializeCommit()
        {
            if (_iCount == 0)
            {
                _iPeek = 0;
                _iTail = 0;
                StartTicks = 0;
            }
            Resize();
        }

        /// <summary>
        /// The send failed: the written items stay queued and are sent again.
        /// </summary>
        public void SerializeRollback()
        {
            MonitorExt.Enter(this);
            try
            {
                for (int i = _iPeek; i < _iTail; i++)
                {
                    if (ItemArray[i] != null)
                        ItemArray[i].WasSerialized = false;
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Writes the pack header: version, control system GUID, function block GUIDs, start time
        /// (UTC except in server mode) and the item count. The items that follow are marked as
        /// written.
        /// </summary>
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(_versionNumber);
            stream.Write(serializer.SerializeString(ControlSystemGuid));
            serializer.SerializeCount(stream, (uint)FBGuids.Length);
            for (int i = 0; i < FBGuids.Length; i++)
                stream.Write(serializer.SerializeString(FBGuids[i]));
            DateTime start = new DateTime(StartTicks);
            stream.Write(serializer.SerializeDateTime(serializer.SERVERMODE || StartTicks == 0 ? start : start.ToUniversalTime()));
            serializer.SerializeCount(stream, (uint)_iCount);
            for (int i = _iPeek; i < _iTail; i++)
                ItemArray[i].WasSerialized = true;
        }

        /// <summary>
        /// Reads the header written by Serialize; the items then lie in slots 0 to count - 1.
        /// </summary>
        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != _versionNumber)
                throw new NotSupportedException("BasePack version not supported " + version.ToString());
            ControlSystemGuid = serializer.DeSerializeString(stream) ?? string.Empty;
            uint guidCount = serializer.DeSerializeCount(stream);
            if (stream.CanSeek && guidCount > stream.Length - stream.Position)
                throw new InvalidDataException("invalid guid count " + guidCount.ToString());
            FBGuids = new string[guidCount];
            for (int i = 0; i < FBGuids.Length; i++)
                FBGuids[i] = serializer.DeSerializeString(stream);
            DateTime start = serializer.DeSerializeDateTime(stream);
            StartTicks = serializer.SERVERMODE || start.Ticks == 0 ? start.Ticks : start.ToLocalTime().Ticks;
            _iCount = (int)serializer.DeSerializeCount(stream);
            _iPeek = 0;
            _iTail = _iCount;
        }
    }
}
