using System;
using System.IO;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Communication
{
    /// <summary>
    /// Common part of the items a pack queues: the point it belongs to (function block GUID and
    /// address, connector and connection) and its time. The time is kept absolute in the item and
    /// written as milliseconds from the pack's StartTicks, so the pack must set it
    /// (SetInternalItemValues) before the item is written and after it is read
    /// (GetInternalItemValues).
    /// </summary>
    [Serializable]
    public abstract class BaseItem
    {
        private string _fbGuid = string.Empty;
        private ushort _fbAddress = ushort.MaxValue;
        private byte _connectorID = byte.MaxValue;
        private ushort _connectionID = ushort.MaxValue;
        private long _ticks;
        private int _offsetMs;

        /// <summary>
        /// Set while the item is part of a sent but not yet acknowledged pack.
        /// </summary>
        public bool WasSerialized;

        /// <summary>
        /// Position in which the item came into its pack.
        /// </summary>
        public int Index;

        protected BaseItem()
        {
        }

        protected BaseItem(string pFBGuid, ushort pFBAddress, byte pConnectorID, ushort pConnectionID)
        {
            _fbGuid = pFBGuid ?? string.Empty;
            _fbAddress = pFBAddress;
            _connectorID = pConnectorID;
            _connectionID = pConnectionID;
        }

        public string FBGuid
        {
            get { return _fbGuid; }
        }

        public ushort FBAddress
        {
            get { return _fbAddress; }
        }

        public byte ConnectorID
        {
            get { return _connectorID; }
        }

        public ushort ConnectionID
        {
            get { return _connectionID; }
        }

        /// <summary>
        /// The item's time as ticks.
        /// </summary>
        public long GetTicks()
        {
            return _ticks;
        }

        /// <summary>
        /// The item's time in a pack that starts at startTicks.
        /// </summary>
        public long GetTimeTicks(long startTicks)
        {
            return startTicks + _offsetMs * TimeSpan.TicksPerMillisecond;
        }

        internal void SetTicks(long ticks, long startTicks)
        {
            _ticks = ticks;
            _offsetMs = (int)((ticks - startTicks) / TimeSpan.TicksPerMillisecond);
        }

        internal void SetTicksFromPack(long startTicks)
        {
            _ticks = GetTimeTicks(startTicks);
        }

        /// <summary>
        /// For an item that comes from a pack of the same function block and start time: its
        /// stored offset stays as read and only the send state is reset.
        /// </summary>
        public void SetUseTickValuesFromPack()
        {
            WasSerialized = false;
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.Write(serializer.SerializeString(_fbGuid));
            stream.Write(serializer.SerializeUshort(_fbAddress));
            stream.WriteByte(_connectorID);
            stream.Write(serializer.SerializeUshort(_connectionID));
            stream.Write(serializer.SerializeInt(_offsetMs));
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            _fbGuid = serializer.DeSerializeString(stream) ?? string.Empty;
            _fbAddress = serializer.DeSerializeUshort(stream);
            _connectorID = (byte)stream.ReadByte();
            _connectionID = serializer.DeSerializeUshort(stream);
            _offsetMs = serializer.DeSerializeInt(stream);
        }
    }
}
