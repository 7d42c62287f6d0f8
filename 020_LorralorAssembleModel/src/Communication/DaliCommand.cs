/*
 * DataItem carries one property value: a ConfigProperties id and a byte payload. It is addressed
 * by function block guid, address, connector and connection id, and it serializes in a versioned
 * format. DataPack is a queue of DataItems held in ItemArray between _iPeek and _iTail, guarded by
 * Monitor on the pack itself. In latest-value mode, a new item replaces a queued item with the
 * same identity. A timed enqueue that cannot get the lock within 10 ms parks the item in a wait
 * list, which the next locked timed enqueue drains. Sending runs SerializeBegin, then hands the
 * bytes to a client, then calls SerializeCommit or SerializeRollback depending on the response.
 * Static helpers merge a serialized pack with newer data.
 */
using System;
using System.IO;
using System.Threading;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Communication
{
    [System.Serializable]
    public class DataItem : BaseItem, ISerializeMfc, System.IDisposable
    {
        private ConfigProperties _property;
        private byte[] _value;
        public long? WaitTimeTicks;
        public bool? WaitEnqueAll;

        /// <summary>
        /// Stays byte.MaxValue when a constructor without a modus argument is used, or when a
        /// version 1 stream is read.
        /// </summary>
        private byte _modus = byte.MaxValue;

        /// <summary>
        /// Serialize writes this number first. DeSerialize accepts 1 (without modus) and 2 (with
        /// modus).
        /// </summary>
        private byte _versionNumber = 2;
        public DataItem(ConfigProperties eProperty, byte[] pValue, string pFBGuid, ushort pFBAddress, byte pConnectorID,ushort uConnectionId,byte modus) : base(pFBGuid, pFBAddress, pConnectorID, uConnectionId)
        {
            this._property = eProperty;
            this._value = pValue;
            this._modus = modus;
            
        }

        /// <summary>
        /// Constructors without connector or connection id fill the missing ones with MaxValue.
        /// </summary>
        public DataItem(ConfigProperties eProperty, byte[] pValue, string pFBGuid, ushort pFBAddress, byte pConnectorID,byte modus) : base(pFBGuid, pFBAddress, pConnectorID, ushort.MaxValue)
        {
            this._property = eProperty;
            this._value = pValue;
            this._modus = modus;
        }
        public DataItem(ConfigProperties eProperty, byte[] pValue, string pFBGuid, ushort pFBAddress, byte pConnectorID) : base(pFBGuid, pFBAddress, pConnectorID, ushort.MaxValue)
        {
            this._property = eProperty;
            this._value = pValue;
        }
        public DataItem(ConfigProperties eProperty, byte[] pValue, string pFBGuid, ushort pFBAddress) : base(pFBGuid, pFBAddress, byte.MaxValue, ushort.MaxValue)
        {
            this._property = eProperty;
            this._value = pValue;
        }
        public DataItem(ConfigProperties eProperty, byte[] pValue, string pFBGuid) : base(pFBGuid, ushort.MaxValue, byte.MaxValue, ushort.MaxValue)
        {
            this._property = eProperty;
            this._value = pValue;
        }

        public DataItem()
        {
        }
        /// <summary>
        /// FBAddress takes the bits above the low 8 and ConnectorID, a byte, the low 8, so the two
        /// never overlap. Address 3 with connector 5 gives 0x305 = 773. Property and ConnectionID
        /// are not part of the key.
        /// </summary>
        public uint GetKey()
        {
            return ((uint)this.FBAddress << 8) + this.ConnectorID;
        }

        public byte Modus
        {
            get { return _modus; }
        }
        public ConfigProperties Property
        {
            get
            {
                return this._property;
            }
        }
        public byte[] Value
        {
            get
            {
                return this._value;
            }
        }
        /// <summary>
        /// Field order is version, base fields, property as ushort, payload, modus. DeSerialize
        /// reads them back in this same order.
        /// </summary>
        public void Serialize(Serializer.SerializeMfc serializer, Stream stream)
        {
            stream.Write(serializer.SerializeByte(_versionNumber));

            base.Serialize(serializer, stream);
            stream.Write(serializer.SerializeUshort((ushort)this._property));
            stream.Write(serializer.SerializeByteArray(this._value));
            stream.Write(serializer.SerializeByte(_modus));
        }
        public void DeSerialize(Serializer.SerializeMfc serializer, Stream stream)
        {
            // ReadByte returns -1 at end of stream, which casts to 255 and falls into the
            // NotSupportedException branch.
            byte version = (byte) stream.ReadByte();

            switch (version)
            {
                case 1:
                    base.DeSerialize(serializer, stream);
                    this._property = (ConfigProperties)serializer.DeSerializeUshort(stream);
                    this._value = serializer.DeSerializeByteArray(stream);
                    break;
               
                case 2:
                    base.DeSerialize(serializer, stream);
                    this._property = (ConfigProperties)serializer.DeSerializeUshort(stream);
                    this._value = serializer.DeSerializeByteArray(stream);
                    this._modus = (byte) stream.ReadByte();
                    break;
                default:
                    throw new System.NotSupportedException("untested versions ;) " + version);
            }
        }

        /// <summary>
        /// Releases the payload and wait ticks. DataPack calls this on items it discards, replaces
        /// or commits.
        /// </summary>
        public void Dispose()
        {
            this._value = null;
            WaitTimeTicks = null;

        }
    }
    [System.Serializable]
    public class DataPack : BasePack, ISerializeMfc
    {
        /// <summary>
        /// Item times at or before this value are rejected by Enqueue(DataPack) and removed by
        /// SetEndTicks. SerializeBegin sets it to the current local time.
        /// </summary>
        public long EndTicks;

        private bool _bLatestValueOnly = true;

        /// <summary>
        /// Counts items evicted by the DataItemsLimit check in EnqueueIntern and travels with the
        /// serialized pack.
        /// </summary>
        public uint DataItemsDropped;
        /// <summary>
        /// Maximum queued count. A timed enqueue that pushes past it evicts the oldest items. The
        /// sized constructors raise it when the size limit is larger.
        /// </summary>
        public uint DataItemsLimit = 2000;
        public int FullLimit = 1000;
        private bool _fullInitialPack = false;

        /// <summary>
        /// Holding area for items whose enqueue could not get the pack lock in time. _waitInd is
        /// the next free slot and also the number of parked items.
        /// </summary>
        private DataItem[] _waitList;
        private int _waitInd = 0;

        private byte _versionNumber = 1;
        public DataPack()
        {
            this.ItemArray = new DataItem[this._iFreeSizeLimit];


            this._waitList = new DataItem[this._iFreeSizeLimit];

        }
        public DataPack(bool pLatestValueOnly) {
            this._bLatestValueOnly = pLatestValueOnly;
            this.ItemArray = new DataItem[this._iFreeSizeLimit];
            this._waitList = new DataItem[this._iFreeSizeLimit];

        }
        /// <summary>
        /// The size limit is raised to at least 200: a request of 50 becomes 200. A request of 5000
        /// also lifts DataItemsLimit to 5000.
        /// </summary>
        public DataPack(bool pLatestValueOnly,int iFreeSizeLimit)
        {
            this._iFreeSizeLimit = iFreeSizeLimit;
            if (this._iFreeSizeLimit < 200)
            {
                this._iFreeSizeLimit = 200;
            }
            if (this._iFreeSizeLimit > DataItemsLimit)
            {
                this.DataItemsLimit = (uint) this._iFreeSizeLimit;
            }
            this._bLatestValueOnly = pLatestValueOnly;
            this.ItemArray = new DataItem[this._iFreeSizeLimit];
            this._waitList = new DataItem[this._iFreeSizeLimit];
        }

        public DataPack(bool pLatestValueOnly, int iFreeSizeLimit, string csGuid, string fbGuid)
            :base(fbGuid, csGuid)
        {
            this._iFreeSizeLimit = iFreeSizeLimit;
            if (this._iFreeSizeLimit < 200)
            {
                this._iFreeSizeLimit = 200;
            }
            if (this._iFreeSizeLimit > DataItemsLimit)
            {
                this.DataItemsLimit = (uint)this._iFreeSizeLimit;
            }
            this._bLatestValueOnly = pLatestValueOnly;
            this.ItemArray = new DataItem[this._iFreeSizeLimit];
            this._waitList = new DataItem[this._iFreeSizeLimit];
        }
        public bool LatestValueOnly
        {
            get
            {
                return this._bLatestValueOnly;
            }
        }
        public bool FullInitialPack
        {
            get
            {
                return this._fullInitialPack;
            }
            set
            {
                this._fullInitialPack = value;
            }
        }



        protected override BaseItem[] CreateItemArray(int iSize)
        {
            BaseItem[] BI = new DataItem[iSize];
            return (BI);
        }
        /// <summary>
        /// Disposes only the live range from _iPeek to _iTail before the base clear, then allocates
        /// a fresh array of the size limit.
        /// </summary>
        public new void Clear()
        {
            for (int i = this._iPeek; i < this._iTail; i++)
            {
                ((DataItem)this.ItemArray[i]).Dispose();
                this.ItemArray[i] = null;
            }

            base.Clear();

            this.ItemArray = this.CreateItemArray(this._iFreeSizeLimit);
        }
        new public DataItem Peek()
        {
            DataItem di = (DataItem)base.Peek();

            return (di);
        }
        new public DataItem Peek(int i)
        {
            DataItem di = (DataItem)base.Peek(i);

            return (di);
        }
        /// <summary>
        /// Takes the pack lock and passes true as the resize flag, unlike the eviction and
        /// SetEndTicks paths, which pass false.
        /// </summary>
        new public DataItem Dequeue()
        {
            MonitorExt.Enter(this);
            try
            {
                DataItem di = (DataItem)this.DequeueIntern(true);

                return (di);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
        new public DataItem Dequeue(bool resize)
        {
            MonitorExt.Enter(this);
            try
            {
                DataItem di = (DataItem)this.DequeueIntern(resize);

                return (di);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
        /// <summary>
        /// The lock is tried for 10 ms. On success, the wait list is drained before and after this
        /// item, so items parked by other threads during the call are still queued. On failure, the
        /// item is parked together with its ticks and flag, or disposed if the wait list is full.
        /// </summary>
        public void Enqueue(DataItem item, long lTicks, bool enqueueAllItems = false)
        {
          


            if (Monitor.TryEnter(this, 10))
            {
                try
                {
                    this.WaitListIntern();
                    this.EnqueueIntern(item, lTicks, enqueueAllItems);
                    this.WaitListIntern();
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
            else
            {
                if (this._waitInd < this._waitList.Length)
                {
                    lock (this._waitList)
                    {
                        item.WaitTimeTicks = lTicks;
                        item.WaitEnqueAll = enqueueAllItems;
                        this._waitList[this._waitInd] = item;
                        this._waitInd++;
                    }
                }
                else
                {
                    item.Dispose();
                }
                
           
            }
        }

        /// <summary>
        /// The caller must already hold the pack lock. The count is checked again inside the
        /// wait-list lock so that a concurrent drain does not replay items. WaitTimeTicks and
        /// WaitEnqueAll are always set when an item is parked, so .Value does not fail here.
        /// </summary>
        private void WaitListIntern()
        {
            if (this._waitInd > 0)
            {
                lock (this._waitList)
                {
                    if (this._waitInd > 0)
                    {
                        for (int i = 0; i < this._waitInd; i++)
                        {
                            DataItem item = this._waitList[i];
                            this._waitList[i] = null;
                            this.EnqueueIntern(item, item.WaitTimeTicks.Value, item.WaitEnqueAll.Value);
                        }
                        this._waitInd = 0;

                    }
                }
            }
        }

        /// <summary>
        /// Appends the item under the lock with no doublet replacement and no limit eviction. Used
        /// when items keep their own timing.
        /// </summary>
        new public void Enqueue(DataItem item)
        {
            MonitorExt.Enter(this);
            try
            {
                this.EnqueueIntern(item);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Drains the whole source pack, including items it drops. Each item's time is resolved
        /// against the source pack's StartTicks and kept only if later than this EndTicks. With
        /// EndTicks 1000, items at 900 and 1100 give one drop, one insert and true. A source pack
        /// whose EndTicks is not later is refused whole.
        /// </summary>
        public bool Enqueue(DataPack pack)
        {
            if (pack.EndTicks <= this.EndTicks)
            {
                LogMfc.Debug("enqueue " + pack.ControlSystemGuid + " were nothing");
                return (false);
            }

            MonitorExt.Enter(this);
            try
            {
                int ins = 0;
                int drop = 0;

                while (pack.Count > 0)
                {
                    DataItem item = pack.Dequeue();

                    long ticks = item.GetTimeTicks(pack.StartTicks);

                    if (ticks > this.EndTicks)
                    {
                        ins++;

                        this.EnqueueIntern(item, ticks);
                    }
                    else
                    {
                        drop++;
                    }
                }

                if (drop > 0)
                {
                    LogMfc.Debug("enqueue " + pack.ControlSystemGuid + " dropped " + drop + " and ins  ");
                }

                if (ins > 0)
                {
                    return (true);
                }
                else
                {
                    return (false);
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        // IMPORTANT THAT IS BLOCKED BY LOCK THIS !
        protected void EnqueueIntern(DataItem value, long timeTicks,bool enqueueAllItems = false)
        {
            try
            {
               

                this.SetInternalItemValues(value, timeTicks);

                if (this._bLatestValueOnly && !enqueueAllItems)
                {
                    // check if we have an entry for this property and fb

                    for (int i = this._iPeek; i < this._iTail; i++)
                    {
                        // Identity is connector, property, address, guid and connection id.
                        // Payload and modus are ignored.
                        if (this.IsDoublet((DataItem)this.ItemArray[i], value))
                        {
                            if (this.ItemArray[i].GetTicks() > value.GetTicks())
                            {
                                // we have the latest data item
                                value.Dispose();
                                return;
                            }
                            else
                            {
                                ((DataItem)this.ItemArray[i]).Dispose();
                                // replace node after doublet
                                for (int j = i + 1; j < this._iTail; j++)
                                {
                                    this.ItemArray[j - 1] = this.ItemArray[j];
                                }
                                this.ItemArray[this._iTail - 1] = value;
                                // refresh sorting only last item may be off sort pos
                                // because sorted before value
                                this.SortLastEntry();
                                return;
                            }
                        }
                    }
                }

                // enqueue 
                this.ItemArray[this._iTail] = value;
                this._iCount++;
                this._iTail++;

                if (this._bLatestValueOnly && !enqueueAllItems)
                {
                    this.SortLastEntry();
                }

                
               
              
                    // next the limit protection
                    while (this._iCount > this.DataItemsLimit)
                    {
                        // fifo
                        ((DataItem)this.DequeueIntern(false)).Dispose();

                        this.DataItemsDropped++;
                    }

                    this.Resize();
                

            }
            catch (Exception exc)
            {
                LogMfc.Debug("ENQUEUEINTERN FEHLER BY ENQUEUE ITEM " + exc.Message + " count " + this._iCount + " tail " + this._iTail + " array items " + this.ItemArray.Length);
            }
        }
        /// <summary>
        /// Items from another function block, or from any block when the pack has no guids, get
        /// their ticks recomputed from StartTicks. Items from the pack's first FBGuid reuse the
        /// pack's tick values.
        /// </summary>
        protected void EnqueueIntern(DataItem value)
        {
            try
            {
                if (this.FBGuids.Length < 1 || value.FBGuid != this.FBGuids[0])
                {


                    this.SetInternalItemValues(value, value.GetTimeTicks(this.StartTicks));
                }
                else
                {
                    value.SetUseTickValuesFromPack();
                }

                // enqueue 
                this.ItemArray[this._iTail] = value;
                this._iCount++;
                this._iTail++;


                this.Resize();
                


            }
            catch (Exception exc)
            {
                LogMfc.Debug("ENQUEUEINTERN FEHLER BY DESERIALIZING ITEM " + exc.Message + " count " + this._iCount + " tail " + this._iTail + " array items " + this.ItemArray.Length);
            }
        }

        /// <summary>
        /// An empty stream, a one-byte stream or a stream already at its end yields an empty
        /// default pack.
        /// </summary>
        public static DataPack Create(SerializeMfc serializer, MemoryTributary stream)
        {
            var datapack = new DataPack();
            if (stream.Length > 1 && stream.Position < stream.Length)
            {
                datapack.DeSerialize(serializer, stream);
            }
            return datapack;
        }
        public static DataPack Create(SerializeMfc serializer, MemoryTributary stream, uint dataItemsLimit)
        {
            var datapack = new DataPack();
            datapack.DataItemsLimit = dataItemsLimit;
            if (stream.Length > 1 && stream.Position < stream.Length)
            {
                datapack.DeSerialize(serializer, stream);
            }
            return datapack;
        }

        /// <summary>
        /// When old bytes and new data both exist, the old pack absorbs the new one under
        /// Enqueue(DataPack) rules and is serialized again. Without old bytes, the unread bytes are
        /// copied raw from the current position: length 100 at position 20 gives 80 bytes.
        /// </summary>
        public static byte[] MergeDataPacks(SerializeMfc serializer, byte[] oldBytes, MemoryTributary stream)
        {
            var toReadBytes = (int) (stream.Length - stream.Position);
            if (oldBytes != null && oldBytes.Length > 0)
            {
                if (toReadBytes < 1) return oldBytes;

                using (var oldStream = new MemoryTributary(oldBytes))
                {
                    var oldPack = Create(serializer, oldStream);
                    oldPack.Enqueue(Create(serializer, stream));
                    return serializer.Serialize(oldPack);
                }
            }
            if (toReadBytes < 1) return new byte[0];
            var b = new byte[toReadBytes];
            System.Array.Copy(stream.ToArray(), stream.Position, b, 0, toReadBytes);
            return b;
        }

        /// <summary>
        /// Unlike the stream overload, this one moves the merged pack's EndTicks to the new pack's.
        /// </summary>
        public static byte[] MergeDataPacks(SerializeMfc serializer, byte[] oldBytes, DataPack newPack)
        {
            if (oldBytes != null && oldBytes.Length > 0)
            {
                if (newPack.Count < 1) return oldBytes;

                using (var oldStream = new MemoryTributary(oldBytes))
                {
                    var oldPack = Create(serializer, oldStream);
                    oldPack.Enqueue(newPack);
                    oldPack.EndTicks = newPack.EndTicks;
                    return serializer.Serialize(oldPack);
                }
            }
            if (newPack.Count < 1) return new byte[0];
            return serializer.Serialize(newPack);
        }
        /// <summary>
        /// The limit applies to the reloaded old pack, so merged items beyond it evict the oldest.
        /// </summary>
        public static byte[] MergeDataPacks(SerializeMfc serializer, byte[] oldBytes, DataPack newPack,uint dataItemsLimit)
        {
            if (oldBytes != null && oldBytes.Length > 0)
            {
                if (newPack.Count < 1) return oldBytes;

                using (var oldStream = new MemoryTributary(oldBytes))
                {
                    var oldPack = Create(serializer, oldStream,dataItemsLimit);
                    oldPack.Enqueue(newPack);
                    oldPack.EndTicks = newPack.EndTicks;
                    return serializer.Serialize(oldPack);
                }
            }
            if (newPack.Count < 1) return new byte[0];
            return serializer.Serialize(newPack);
        }
        private bool IsDoublet(DataItem b, DataItem c)
        {
            if (b.ConnectorID != c.ConnectorID) return (false);
            if (b.Property != c.Property) return (false);
            if (b.FBAddress != c.FBAddress) return (false);
            if (b.FBGuid != c.FBGuid) return (false);
            if (b.ConnectionID != c.ConnectionID) return (false);
            return (true);
        }


        /// <summary>
        /// Removes head items whose time is before endticks. It stops at the first item that is not
        /// older, which assumes head-first time order.
        /// </summary>
        public void SetEndTicks(long endticks)
        {
            MonitorExt.Enter(this);
            try
            {
                this.EndTicks = endticks;

                DataItem item;

                while ((item = this.Peek()) != null && item.GetTimeTicks(this.StartTicks) < this.EndTicks)
                {
                    this.DequeueIntern(false);
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// An unavailable client returns false. An empty pack returns true without sending, except
        /// for StatisticData, which is sent even when empty. Only a DataReceivedOk response runs
        /// the callback and commits. Any other response rolls back, so the items stay queued.
        /// </summary>
        public bool SendToDataClient(MessageType typ, SerializeMfc serializer, IProcessDataClient ipdc, string remoteAddress, BeforeCommitFunctionDelegate bcf)
        {
            if (ipdc.IsAvailable(typ) == false)
            {
                return (false);
            }

            if (Count < 1 && typ != MessageType.StatisticData)
            {
                return (true);
            }
            if (ipdc.Trace)
            {
                LogMfc.Debug("sending to client " + Count);
            }

            var bytes = this.SerializeBegin(serializer);

            ipdc.ProcessType(typ, bytes, remoteAddress);

            if (ipdc.ResponseType == MessageType.DataReceivedOk)
            {
                bcf?.Invoke(this);
                this.SerializeCommit();
                return (true);
            }
            else
            {
                this.SerializeRollback();
                return (false);
            }
        }

        /// <summary>
        /// EndTicks is stamped before serializing, so the sent end time is the moment of sending.
        /// The lock is held for the whole serialization.
        /// </summary>
        public byte[] SerializeBegin(SerializeMfc serializer)
        {
            MonitorExt.Enter(this);
            try
            {
                this.EndTicks = System.DateTime.Now.Ticks;

                using (var stream = new MemoryTributary())
                {
                    this.Serialize(serializer, stream);

                    var ba = stream.ToArray();

                    return (ba);
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Disposes and removes head items marked as serialized, stopping at the first unmarked
        /// one. Items enqueued after SerializeBegin therefore survive the commit.
        /// </summary>
        public new void SerializeCommit()
        {
            MonitorExt.Enter(this);
            try
            {
                while (this._iCount > 0 && this.ItemArray[this._iPeek].WasSerialized)
                {
                    ((DataItem)this.ItemArray[this._iPeek]).Dispose();
                    this.ItemArray[this._iPeek] = null;
                    this._iPeek++;
                    this._iCount--;
                }
                base.SerializeCommit();
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// EndTicks is written as it is in server mode and converted to UTC otherwise. DeSerialize
        /// reverses this with ToLocalTime.
        /// </summary>
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.Write(serializer.SerializeByte(_versionNumber));
            base.Serialize(serializer, stream);
            stream.Write(serializer.SerializeBool(this._bLatestValueOnly));
            stream.Write(serializer.SerializeBool(this._fullInitialPack));
            stream.Write(serializer.SerializeCount(this.DataItemsDropped));

            for (int i = this._iPeek; i < this._iTail; i++)
            {
                ((DataItem)this.ItemArray[i]).Serialize(serializer, stream);
                ThreadManager.Wait4Single();
            }
            if (serializer.SERVERMODE)
            {
                stream.Write(serializer.SerializeDateTime(new System.DateTime(EndTicks)));
            }
            else
            {
                stream.Write(serializer.SerializeDateTime(new System.DateTime(EndTicks).ToUniversalTime()));
            }
        }
        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte) stream.ReadByte();
            if (version == 1)
            {
                base.DeSerialize(serializer, stream);
                this._bLatestValueOnly = serializer.DeSerializeBool(stream);
                this._fullInitialPack = serializer.DeSerializeBool(stream);
                this.DataItemsDropped = serializer.DeSerializeCount(stream);

                // base.DeSerialize has set count, peek and tail. Each item needs at least one
                // byte, so count cannot exceed the bytes left; for a non-seekable stream this
                // bound is skipped. The array has count+1 slots, so every index below tail fits:
                // count 3, peek 0, tail 3 gives 4 slots.
                long remaining = stream.CanSeek ? stream.Length - stream.Position : long.MaxValue;
                if (this._iCount < 0 || this._iCount > remaining || this._iPeek < 0 || this._iTail < this._iPeek || (long)this._iTail > (long)this._iCount + 1)
                {
                    throw new InvalidDataException("invalid item count " + this._iCount + " peek " + this._iPeek + " tail " + this._iTail);
                }

                this.ItemArray = new DataItem[this._iCount + 1];

                for (int i = this._iPeek; i < this._iTail; i++)
                {
                    this.ItemArray[i] = new DataItem();

                    ((DataItem)this.ItemArray[i]).DeSerialize(serializer, stream);

                    this.GetInternalItemValues((DataItem)this.ItemArray[i]);

                    ThreadManager.Wait4Single();

              
                }
                if (serializer.SERVERMODE)
                {
                    this.EndTicks = ((System.DateTime) serializer.DeSerialize(stream, typeof(DateTime))).Ticks;
                }
                else
                {
                    this.EndTicks = ((System.DateTime) serializer.DeSerialize(stream, typeof(DateTime))).ToLocalTime().Ticks;
                }
            }
            else
            {
                throw new System.NotSupportedException("untested versions ;) " + version);
            }
        }

        /// <summary>
        /// Called after a DataReceivedOk response and before SerializeCommit, while the sent items
        /// are still in the pack.
        /// </summary>
        public delegate void BeforeCommitFunctionDelegate(DataPack pack);
    }
}
