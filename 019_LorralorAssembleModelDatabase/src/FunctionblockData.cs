using System;
using System.Collections.Generic;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Database
{
    /// <summary>
    /// Holds the converted history of one function block: a start time, the block's Guid and one
    /// ConnectorData per item key. It can be filled from an uploaded pack or read back from a
    /// stream in either of two layouts.
    /// </summary>
    public class FunctionblockData
    {
        /// <summary>
        /// When set, the stored start time is converted from UTC into this zone on every
        /// DeSerialize and DeSerializeUI. When null, the start time is kept as read.
        /// </summary>
        private TimeZoneInfo _timeZone;

        public TimeZoneInfo TimeZone
        {
            get { return _timeZone; }
            set { _timeZone = value; }
        }
        private DateTime _startDateTime;
        private Guid _fbGuid;
        /// <summary>
        /// The dictionary is created once and exposed without a setter. Callers add to this same
        /// instance, and DeSerialize appends to it rather than replacing it.
        /// </summary>
        private readonly Dictionary<uint, ConnectorData> _connectors=new Dictionary<uint, ConnectorData>();
        // ReSharper disable once InconsistentNaming
        private byte _v = 0x01;
           // ReSharper disable once InconsistentNaming
        private byte _v_UI = 0x01;

        public FunctionblockData(TimeZoneInfo timeZone)
        {
            TimeZone = timeZone;
        }

        public DateTime StartDateTime
        {
            get { return _startDateTime; }
            set { _startDateTime = value; }
        }

        public Guid FbGuid
        {
            get { return _fbGuid; }
            set { _fbGuid = value; }
        }


        public Dictionary<uint, ConnectorData> Connectors
        {
            get { return _connectors; }
        }
        public void CreateFromDataPack(Communication.DataPack pack,Serializer.SerializeMfc serializer)
        {
            // StartDateTime is built from the pack's raw ticks with no time-zone conversion.
            // AddDataPack measures the 14-day window from this value, so it must be set before
            // that call.
            StartDateTime=new DateTime(pack.StartTicks);
            // Only the first entry of FBGuids is used. An empty array throws here, before any item
            // is read.
            FbGuid = new Guid(pack.FBGuids[0]);
            // A null end means nothing is filtered as already stored. Only the 14-day window
            // limits which items are taken.
            AddDataPack(pack, serializer, null);
        }

        // ReSharper disable once UnusedMethodReturnValue.Local
        public bool AddDataPack(Communication.DataPack pack, Serializer.SerializeMfc serializer, DateTime? currentEnd)
        {
            // Returns true only when at least one connector gained data or was newly created. A
            // false return also covers the early exit when the pack adds nothing after the current
            // end.
            var changed = false;
            // A null currentEnd means nothing is stored yet, so every item is taken. With an end
            // given, a pack whose end is at or before it holds nothing new and is dropped before
            // any item is dequeued.
            if (currentEnd!=null)
            {
                var endTimestamp = new DateTime(pack.EndTicks);
                if (endTimestamp <= currentEnd.Value)
                {
                    Compatibility.LogMfc.Debug("Converting history from ControlSytem '" + pack.ControlSystemGuid + "' is not done. Full history is uploaded.");
                    return false;
                }
            }
            // Counts every item that is not stored. That covers items already covered by
            // currentEnd and items past the window, and both feed the one log line below.
            var count = 0;
            // The accepted window is 14 days from StartDateTime. For example, if StartDateTime is
            // day 0 at 00:00, the last accepted stamp is just before day 14 at 00:00, and an item
            // exactly at day 14 at 00:00 is rejected.
            var lastDay = StartDateTime.AddDays(14);
            // This loop drains the pack. Afterwards pack.Count is zero, whatever was kept, so the
            // same pack cannot be fed in twice.
            while (pack.Count > 0)
            {
                var item = pack.Dequeue();
                var key = item.GetKey();
                // Item times are offsets from the pack's StartTicks, not from this block's
                // StartDateTime. The two can differ when the pack is appended to existing data.
                var timeStamp = new DateTime(item.GetTimeTicks(pack.StartTicks));
                    
                // Stamps earlier than the start are moved up to the start, not dropped. Such items
                // are stored at StartDateTime itself.
                if (timeStamp < StartDateTime)
                        timeStamp = StartDateTime;

                // Items at or before the current end are already stored, so they are skipped and
                // counted. The test is done after the clamp above, so a clamped stamp is compared
                // at StartDateTime.
                if (currentEnd != null && timeStamp <= currentEnd.Value)
                {
                        count++;
                        continue;
                }
                // Only items inside the window reach a connector. Later items fall to the else
                // branch and are only counted.
                if (timeStamp < lastDay)
                {
                    // Connectors are keyed by item.GetKey(). The first item with a new key creates
                    // the connector, and later items with that key are merged into it.
                    if (Connectors.ContainsKey(key))
                    {
                        // OR-ing keeps changed true once any connector reports a change. A later
                        // unchanged connector does not reset it.
                        var change = Connectors[key].AddDataItem(item, serializer, timeStamp);
                        changed |= change;
                    }
                    else
                    {
                        var connectorData = new ConnectorData();
                        connectorData.CreateFromDataItem(item, serializer, timeStamp);
                        Connectors.Add(key, connectorData);
                        // A new connector always counts as a change, even though
                        // CreateFromDataItem returns nothing.
                        changed = true;
                    }
                }
                else
                    count++;
            }
            // Logged only when at least one item was skipped. The message is written at debug
            // level, and the method still returns normally.
            if (count>0)
            {
                Compatibility.LogMfc.Debug("Converting history from ControlSytem '" + pack.ControlSystemGuid + "' some items are not converted because are too old (" + count + "). To get full history the system must be restarted");    
            }
            return changed;

        }

        public void Serialize(Serializer.SerializeMfc serializer, System.IO.Stream stream)
        {
            // The leading byte is the format version. DeSerialize accepts only 0x01, so a change
            // to the layout needs a new value here and a matching branch there.
            stream.WriteByte(_v);
            // The count is written before the connectors so the reader knows how many to read.
            // This layout carries neither the start time nor the Guid; the reader must supply
            // both.
            serializer.SerializeCount(stream, (uint) Connectors.Count);
            foreach (var cons in Connectors.Values)
            {
                // Each connector gets this instance as well, and DeSerialize hands the same parent
                // back when reading.
                cons.Serialize(this,serializer, stream);
            }
        }

        public void DeSerialize(Serializer.SerializeMfc serializer, System.IO.Stream stream, DateTime startDate, Guid fbGuid)
        {
            // Exactly one byte is read for the version. An empty stream returns -1, which the cast
            // turns into 0xFF, and that value falls to the NotSupportedException branch.
            var vers = (byte) stream.ReadByte();
            if (vers == 0x01)
            {
                // The start date is taken from the caller because this layout does not store it.
                StartDateTime = startDate;
                // The given date is treated as UTC. ConvertTimeFromUtc throws if its Kind is
                // Local, so callers should pass UTC or Unspecified values.
                if (TimeZone != null)
                    StartDateTime=TimeZoneInfo.ConvertTimeFromUtc(StartDateTime, TimeZone);

                FbGuid = fbGuid;
                var count = serializer.DeSerializeCount(stream);
                // Connectors are read in the order they were written. Each one consumes its own
                // bytes from the shared stream, so the count must match what Serialize wrote.
                for (var t = 0; t < count; ++t)
                {
                    var connector = new ConnectorData();
                    connector.DeSerialize(this, serializer, stream);
                    // Dictionary.Add throws on a key that is already present. A stream with two
                    // connectors of the same key fails here, as does reading into an instance that
                    // already holds that key.
                    Connectors.Add(connector.GetKey(), connector);         
                }
            }
            else 
                throw new NotSupportedException("Deserialize FunctionBlockData: Version not supported:" + vers);
        }

        public void SerializeUI(Serializer.SerializeMfc serializer, System.IO.Stream stream)
        {
            // The UI layout has its own version byte, separate from the storage layout.
            // DeSerializeUI checks it against 0x01 only.
            stream.WriteByte(_v_UI);
            // Unlike Serialize, this layout writes the start time and the Guid text in front of
            // the connectors, so a reader needs no outside values. The start time is written as
            // held, which may already be converted to the local zone.
            stream.Write(serializer.SerializeDateTime(StartDateTime));
            // The Guid is written as text in the default "D" format. DeSerializeUI parses it back
            // with new Guid(string).
            stream.Write(serializer.SerializeString(FbGuid.ToString()));
            serializer.SerializeCount(stream, (uint)Connectors.Count);
            foreach (var cons in Connectors.Values)
            {
                cons.Serialize(this, serializer, stream);
            }
        }

        public void DeSerializeUI(Serializer.SerializeMfc serializer, System.IO.Stream stream)
        {
            var vers = (byte)stream.ReadByte();
            if (vers == 0x01)
            {
                // The stored start time is taken as UTC and converted when a zone is set, the same
                // rule as DeSerialize.
                StartDateTime = serializer.DeSerializeDateTime(stream);
                if (TimeZone != null)
                    StartDateTime = TimeZoneInfo.ConvertTimeFromUtc(StartDateTime, TimeZone);
                var guidString = serializer.DeSerializeString(stream);
                // new Guid(string) throws FormatException on text that is not a Guid, before any
                // connector is read.
                FbGuid = new Guid(guidString);
                var count = serializer.DeSerializeCount(stream);
                for (var t = 0; t < count; ++t)
                {
                    var connector = new ConnectorData();
                    connector.DeSerialize(this, serializer, stream);
                    // As in DeSerialize, a duplicate connector key throws ArgumentException here.
                    Connectors.Add(connector.GetKey(), connector);
                }
            }
            else
                throw new NotSupportedException("Deserialize FunctionBlockData: Version not supported:" + vers);
        }


    }
}
