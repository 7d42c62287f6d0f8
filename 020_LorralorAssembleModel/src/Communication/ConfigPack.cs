/*
 * Keeps a lock-guarded queue of ConfigItem entries, and reads and writes it in a versioned binary
 * form. Items come in three ways. Enqueue merges by target, so its paths hold at most one entry
 * per target. EnqueueQuick only appends. DeSerializeItem adds items when restoring. The static
 * MergeConfigPacks helpers read packs from stored bytes or a stream and fold the newer pack into
 * the older one with a time check, which drops stale items for a target. Serialize writes a
 * version byte, the base header, the queued items and, for version 2, the SchemaConfiguration.
 * DeSerialize reads that layout back and accepts only versions 1 and 2.
 */
namespace Lorralor.Assemble.Model.Communication
{
    using System;
    using System.IO;
    using System.Threading;
    using Lorralor.Assemble.Model.Common;
    using Lorralor.Assemble.Model.Compatibility;
    using Lorralor.Assemble.Model.Connect;
    using Lorralor.Assemble.Model.Serializer;

    [Serializable]
    public class ConfigPack : BasePack, ISerializeMfc
    {
        /// <summary>
        /// Holds the ticks passed to the latest AppendItem or EnqueueMerged call. It is set before
        /// the merge decides anything, so a dropped item still updates it, and DeSerializeItem sets
        /// it to 0.
        /// </summary>
        private long _lastModifiedTicks;
        public SchemaConfiguration SchemaConfiguration = new SchemaConfiguration();
        /// <summary>
        /// Version byte written by Serialize, where 2 also writes SchemaConfiguration.
        /// UpdateVersionNumber overwrites it whenever GlobalsMfc.Schema is set, so
        /// SetSerializeVersion only takes effect when no schema is loaded.
        /// </summary>
        private byte _versionNumber = 2;

        /// <summary>
        /// Starts with _iFreeSizeLimit empty slots. DeSerialize later replaces this array with one
        /// sized from the restored count.
        /// </summary>
        public ConfigPack() => this.ItemArray = new ConfigItem[this._iFreeSizeLimit];

        public ConfigPack(string pFbGuid, string controlSystemId)
          : base(pFbGuid, controlSystemId)
        {
            this.ItemArray = new ConfigItem[this._iFreeSizeLimit];
        }

        public long LastModifiedTicks => this._lastModifiedTicks;

        /// <summary>
        /// This override makes the base class allocate ConfigItem arrays rather than plain BaseItem
        /// ones.
        /// </summary>
        protected override BaseItem[] CreateItemArray(int iSize) => new ConfigItem[iSize];

        public new ConfigItem Peek() => (ConfigItem)base.Peek();

        public new ConfigItem Peek(int iPos) => (ConfigItem)base.Peek(iPos);

        public new ConfigItem Dequeue()
        {
            // Locks on the pack itself, which every mutating method here also does. Exit runs in
            // finally, so an exception cannot leave the monitor held.
            MonitorExt.Enter(this);
            try
            {
                return (ConfigItem)this.DequeueIntern(true);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void Remove(ConfigItem item)
        {
            MonitorExt.Enter(this);
            try
            {
                // Scans from the head. A matching slot is cleared, then each later entry moves one
                // slot to the left and overwrites it.
                for (int index1 = this._iPeek; index1 < this._iCount; ++index1)
                {
                    if (this.ItemArray[index1] == item)
                    {
                        this.ItemArray[index1] = (BaseItem)null;
                        for (int index2 = index1; index2 < this._iCount; ++index2)
                            this.ItemArray[index2] = this.ItemArray[index2 + 1];
                        break;
                    }
                }
                --this._iCount;
                --this._iTail;
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void Enqueue(ConfigPack pack)
        {
            MonitorExt.Enter(this);
            try
            {
                // Drains the other pack item by item, so it is empty afterwards. Each item's time
                // is taken relative to that pack's StartTicks, with the time check on. The other
                // pack's own lock is taken inside its Dequeue while this one is held.
                while (pack.Count > 0)
                {
                    ConfigItem it = pack.Dequeue();
                    this.EnqueueMerged(it, it.GetTimeTicks(pack.StartTicks), true);
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void Enqueue(ConfigItem value, long lTicks)
        {
            MonitorExt.Enter(this);
            try
            {
                this.EnqueueMerged(value, lTicks);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void Enqueue(ConfigItem value)
        {
            MonitorExt.Enter(this);
            try
            {
                // Stamps the item with the current local time.
                this.EnqueueMerged(value, DateTime.Now.Ticks);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Appends without looking for an entry with the same target and without sorting, so one
        /// target can appear more than once.
        /// </summary>
        public void EnqueueQuick(ConfigItem value, long lTicks)
        {
            MonitorExt.Enter(this);
            try
            {
                this.AppendItem(value, lTicks);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void EnqueueQuick(ConfigItem value)
        {
            MonitorExt.Enter(this);
            try
            {
                this.AppendItem(value, DateTime.Now.Ticks);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        private void AppendItem(ConfigItem item, long ticks)
        {
            this._lastModifiedTicks = ticks;
            // Ticks of 0 or less leave the item's internal values as they are. DeSerializeItem
            // relies on this to keep the values it restored.
            if (ticks > 0L)
                this.SetInternalItemValues(item, ticks);
            this.ItemArray[this._iTail] = (BaseItem)item;
            ++this._iCount;
            ++this._iTail;
            this.Resize();
        }

        private void EnqueueMerged(ConfigItem item, long ticks) => this.EnqueueMerged(item, ticks, false);

        /// <summary>
        /// Keeps at most one entry per target. A match is taken out of its slot, the rest shift
        /// left, and the new item goes in the last used slot, so the count stays the same. With
        /// checkTime, an incoming item whose GetTicks() is lower than the queued one is dropped and the
        /// queue is left unchanged.
        /// </summary>
        private void EnqueueMerged(ConfigItem item, long ticks, bool checkTime)
        {
            this._lastModifiedTicks = ticks;
            if (ticks > 0L)
                this.SetInternalItemValues(item, ticks);
            for (int iPeek = this._iPeek; iPeek < this._iTail; ++iPeek)
            {
                if (this.IsSameTarget((ConfigItem)this.ItemArray[iPeek], item))
                {
                    // The comparison is strictly greater, so an incoming item with equal ticks
                    // replaces the queued one.
                    if (checkTime && this.ItemArray[iPeek].GetTicks() > item.GetTicks())
                    {
                        LogMfc.Debug("FBGuid: " + item.FBGuid + ", Address: " + (object)item.FBAddress + ", ConnectorID: " + (object)item.ConnectorID + ", Property: " + (object)item.Property + " -> is not at right time and will be discarded.");
                        return;
                    }
                    // Example: with A, B, C queued and A' for A's target, B and C move down one
                    // slot, A' takes the third slot, and SortLastEntry repositions it. The count
                    // stays 3.
                    for (int index = iPeek + 1; index < this._iTail; ++index)
                        this.ItemArray[index - 1] = this.ItemArray[index];
                    this.ItemArray[this._iTail - 1] = (BaseItem)item;
                    this.SortLastEntry();
                    return;
                }
            }
            // When no target matches, the item is appended and SortLastEntry places the new last
            // entry.
            this.ItemArray[this._iTail] = (BaseItem)item;
            ++this._iCount;
            ++this._iTail;
            this.SortLastEntry();
            this.Resize();
        }

        public new void Clear()
        {
            base.Clear();
            // After the base reset, a fresh array of the initial size replaces the one that may
            // have grown.
            this.ItemArray = new ConfigItem[this._iFreeSizeLimit];
        }

        public static ConfigPack Create(SerializeMfc serializer, Stream stream)
        {
            ConfigPack configPack = new ConfigPack();
            // A stream of zero or one byte, or one already read to its end, yields an empty pack
            // instead of failing on the version byte.
            if (stream.Length > 1L && stream.Position < stream.Length)
                configPack.DeSerialize(serializer, stream);
            return configPack;
        }

        ///  <summary>
        ///  Merges serialized config packs.
        /// 
        ///  It's necessary to serialize a stored config pack (possible)
        ///  with stream (maybe without config pack because its the first one).
        ///  Both of them has to be stored in one instance of
        ///  <see cref="Lorralor.Assemble.Model.Communication.ConfigPack" /> type.
        /// 
        ///  <para>
        ///  Beacause the serialize method adds a version number on front of the
        ///  given stream, you can not append the <c>stream</c> at the right position.
        ///  Therefore both variables will be deserialized.
        ///  </para>
        ///  </summary>
        ///  <param name="oldBytes">The previous stored bytes.</param>
        ///  <param name="stream">The stream that has maybe a config pack on the right position.</param>
        ///  <param name="serializer">The serializer that will be used.</param>
        /// <returns>A serialized config pack consisting out of the service merged with the eventually given serialized one.</returns>
        public static byte[] MergeConfigPacks(
          SerializeMfc serializer,
          byte[] oldBytes,
          MemoryStream stream)
        {
            // Only the bytes from the current position onward count as new data.
            int length = (int)(stream.Length - stream.Position);
            if (oldBytes != null && oldBytes.Length != 0)
            {
                // With nothing new to add, the stored bytes are returned as they are, without
                // being parsed.
                if (length < 1)
                    return oldBytes;
                using (MemoryStream memoryStream = new MemoryStream(oldBytes))
                {
                    ConfigPack configPack = ConfigPack.Create(serializer, (Stream)memoryStream);
                    // The stream's pack is drained into the stored one with the time check, so
                    // stored entries newer than the incoming ones survive. The result is
                    // re-serialized with the version that Serialize picks.
                    configPack.Enqueue(ConfigPack.Create(serializer, (Stream)stream));
                    return serializer.Serialize((object)configPack);
                }
            }
            else
            {
                if (length < 1)
                    return new byte[0];
                // With no stored bytes, the remaining stream bytes are copied unparsed. The stream
                // must expose its buffer, because GetBuffer throws UnauthorizedAccessException
                // otherwise.
                byte[] dst = new byte[length];
                Array.Copy((Array)stream.GetBuffer(), (int)stream.Position, (Array)dst, 0, length);
                return dst;
            }
        }

        /// <summary>
        /// Merges two config packs.
        ///
        /// <para>
        /// It also assumes that there will be no serialized bytes (like restored old data from database).
        /// </para>
        /// </summary>
        /// <param name="serializer">The serializer that will be used.</param>
        /// <param name="oldPack">OLD pack.</param>
        /// <param name="stream">The stream that contains maybe another config pack on right position.</param>
        /// <returns>The given <c>oldPack</c> or a merged instance of <c>oldPack</c> with possible deserialized <c>stream</c> content.</returns>
        public static ConfigPack MergeConfigPacks(
          SerializeMfc serializer,
          ConfigPack oldPack,
          MemoryStream stream)
        {
            // With nothing left in the stream, oldPack comes back unchanged, even when it is null.
            if ((int)(stream.Length - stream.Position) < 1)
                return oldPack;
            ConfigPack configPack = ConfigPack.Create(serializer, (Stream)stream);
            if (oldPack != null && oldPack.Count > 0)
            {
                // Merging changes oldPack in place, draining the freshly read pack into it with
                // the time check.
                oldPack.Enqueue(configPack);
                return oldPack;
            }
            // A null or empty oldPack is replaced by the freshly read pack.
            return configPack;
        }

        private bool IsSameTarget(ConfigItem first, ConfigItem second)
        {
            // Targets match only when address, connector, connection, FB GUID, property and mode
            // are all equal. Two items that differ only in mode are kept as separate entries.
            if (first.FBAddress != second.FBAddress || first.ConnectorID != second.ConnectorID || (first.ConnectionID != second.ConnectionID || first.FBGuid != second.FBGuid) || (first.Property != second.Property || first.Modus != second.Modus))
                return false;
            return true;
        }

        public void DeSerializeItem(SerializeMfc serializer, Stream stream)
        {
            ConfigItem configItem = new ConfigItem();
            configItem.DeSerialize(serializer, stream);
            // Applies the pack's internal values and marks the item as already saved. It then
            // merges with ticks 0, so neither SetInternalItemValues nor the time check runs, and a
            // later item for the same target replaces an earlier one.
            this.GetInternalItemValues((BaseItem)configItem);
            configItem.Saved2Flash = true;
            this.EnqueueMerged(configItem, 0L);
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // The version is chosen just before writing: a loaded schema version above 15 gives 2,
            // any lower one gives 1.
            this.UpdateVersionNumber();
            stream.WriteByte(this._versionNumber);
            base.Serialize(serializer, stream);
            for (int iPeek = this._iPeek; iPeek < this._iTail; ++iPeek)
            {
                ((ConfigItem)this.ItemArray[iPeek]).Serialize(serializer, stream);
                ThreadManager.Wait4Single();
            }
            // Version 1 ends after the items. Only version 2 appends the SchemaConfiguration,
            // which matches what DeSerialize expects.
            if ((int)this._versionNumber <= 1)
                return;
            serializer.Serialize(stream, (object)this.SchemaConfiguration);
        }

        public void SetSerializeVersion(byte version) => this._versionNumber = version;

        private void UpdateVersionNumber()
        {
            if (GlobalsMfc.Schema == null)
                return;
            if (GlobalsMfc.Schema.LoadedVersionNumber > (short)15)
                this._versionNumber = (byte)2;
            else
                this._versionNumber = (byte)1;
        }

        /// <summary>
        /// Writes the version-1 layout with a marker byte from the serializer, the header and the
        /// items. It never writes SchemaConfiguration, whatever schema is loaded.
        /// </summary>
        public void SerializeLower41(SerializeMfc serializer, Stream stream)
        {
            stream.Write(serializer.SerializeByte((byte)1));
            base.Serialize(serializer, stream);
            for (int iPeek = this._iPeek; iPeek < this._iTail; ++iPeek)
            {
                ((ConfigItem)this.ItemArray[iPeek]).Serialize(serializer, stream);
                ThreadManager.Wait4Single();
            }
        }

        /// <summary>
        /// Uses the same layout as SerializeLower41, but each item is written in its own
        /// SerializeLower28 form.
        /// </summary>
        public void SerializeLower28(SerializeMfc serializer, Stream stream)
        {
            stream.Write(serializer.SerializeByte((byte)1));
            base.Serialize(serializer, stream);
            for (int iPeek = this._iPeek; iPeek < this._iTail; ++iPeek)
            {
                ((ConfigItem)this.ItemArray[iPeek]).SerializeLower28(serializer, stream);
                ThreadManager.Wait4Single();
            }
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // ReadByte returns -1 at the end of the stream. The cast turns that into 255, which is
            // rejected like any other unknown version.
            byte count = (byte)stream.ReadByte();
            if (count < (byte)1 || count > (byte)2)
                throw new NotSupportedException("Serialize number '" + count.ToString());
            base.DeSerialize(serializer, stream);
            // The array is sized one above the restored count and replaces whatever the pack held
            // before.
            this.ItemArray = new ConfigItem[this._iCount + 1];
            for (int iPeek = this._iPeek; iPeek < this._iTail; ++iPeek)
            {
                this.ItemArray[iPeek] = (BaseItem)new ConfigItem();
                // Each item is read through the serializer, then GetInternalItemValues is applied
                // to it for this pack.
                serializer.DeSerialize(stream, (object)this.ItemArray[iPeek]);
                this.GetInternalItemValues(this.ItemArray[iPeek]);
                ThreadManager.Wait4Single();
            }
            // Version 1 data has no schema block, so SchemaConfiguration keeps its default
            // instance.
            if (count <= (byte)1)
                return;
            serializer.DeSerialize(stream, (object)this.SchemaConfiguration);
        }
    }
}
