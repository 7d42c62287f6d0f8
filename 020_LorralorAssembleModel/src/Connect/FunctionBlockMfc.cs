using System;
using System.Collections.Generic;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Connect
{
    /// <summary>
    /// A (nested) logic block of a schema: it owns its ports, the connections between them and its
    /// child blocks, and the modes its connectors switch between. Ports register themselves when
    /// they are given the block (PortBaseMfc.FunctionBlock), connections when they attach.
    /// Serialized order: header and modes, the child blocks, the ports (type and address first, so
    /// the schema's port factory can create them) and last the connections, which may reach into
    /// the child blocks.
    /// </summary>
    public class FunctionBlockMfc : IFunctionBlockMfc, ISerializeMfc, IDisposable
    {
        private const byte SERIALIZE_VERSION = 1;

        private SchemaMfc schema;
        private string guid = System.Guid.NewGuid().ToString();
        private string name = string.Empty;
        private bool freigabeExt = true;
        private bool freigabeInt = true;
        private int modes = 1;
        private byte modus;
        private bool isModeChanging;
        private readonly List<PortConnectorModeClient> connectorModeClients = new List<PortConnectorModeClient>();
        private readonly List<PortConnectionModeClient> connectionModeClients = new List<PortConnectionModeClient>();

        public SortedList<string, FunctionBlockMfc> FunctionBlockList = new SortedList<string, FunctionBlockMfc>();
        public PortBaseMfcList PortListMfc = new PortBaseMfcList();
        public SchemaConnectionList PortConnectionList = new SchemaConnectionList();
        public SchemaPacks Packs;

        /// <summary>
        /// With a mode array, connectors send the values of all their active modes to the
        /// visualization, not only the current value.
        /// </summary>
        public bool SendModusArray;

        public event RssEventHandler FreigabeExtChanged;

        public event RssEventHandler ModeChanged;

        /// <summary>
        /// Raised with the connector a port of this block now offers to the enclosing block.
        /// </summary>
        public event RssEventHandler FreeConnectorAdded;

        /// <summary>
        /// Raised with the array of connectors this block no longer offers.
        /// </summary>
        public event RssEventHandler FreeConnectorsRemoved;

        /// <summary>
        /// Raised when the labels of this block's connectors change (the designer redraws them).
        /// </summary>
        public event RssEventHandler ConnectorRenamed;

        public FunctionBlockMfc(SchemaMfc schema)
        {
            this.schema = schema;
            Packs = new SchemaPacks(this);
        }

        public SchemaMfc Schema
        {
            get { return schema; }
        }

        public SerializeMfc Serializer
        {
            get { return schema.Serializer; }
        }

        public string Guid
        {
            get { return guid; }
            set
            {
                guid = value ?? string.Empty;
                Packs.SetFBGuid(guid);
            }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// The external enable of the block; switching it re-evaluates the enable of every port.
        /// </summary>
        public bool FreigabeExt
        {
            get { return freigabeExt; }
            set
            {
                if (freigabeExt != value)
                {
                    freigabeExt = value;
                    VerifyFreigabeChanged();
                    Packs.SendVisual(new DataItem(ConfigProperties.FreigabeExt, Serializer.SerializeBool(freigabeExt), Guid, ushort.MaxValue), DateTime.Now.Ticks);
                    if (FreigabeExtChanged != null)
                        FreigabeExtChanged(this);
                }
            }
        }

        /// <summary>
        /// The internal enable, set by the port that stands for this block in its parent.
        /// </summary>
        public bool FreigabeInt
        {
            get { return freigabeInt; }
            set
            {
                if (freigabeInt != value)
                {
                    freigabeInt = value;
                    VerifyFreigabeChanged();
                }
            }
        }

        private void VerifyFreigabeChanged()
        {
            PortBaseMfc[] ports = PortListMfc.Values;
            for (int i = 0; i < ports.Length; i++)
                ports[i].VerifyFreigabeChanged();
        }

        /// <summary>
        /// A block loaded from a newer file than this program knows is not compatible.
        /// </summary>
        public bool IsCompatible
        {
            get { return schema == null || schema.LoadedVersionNumber <= SchemaMfc.CurrentVersionNumber; }
        }

        #region Modes

        public byte Modus
        {
            get { return modus; }
            set
            {
                if (value == modus || value >= modes)
                    return;
                isModeChanging = true;
                try
                {
                    modus = value;
                    foreach (PortConnectorModeClient client in connectorModeClients.ToArray())
                        client.ClientObject.DoModeChanged(client.ClientList.Values[modus], modus);
                    foreach (PortConnectorModeClient client in connectorModeClients.ToArray())
                        client.ClientObject.SignalModeChanged();
                    foreach (PortConnectionModeClient client in connectionModeClients.ToArray())
                        client.ClientObject.SignalModeChanged();
                }
                finally
                {
                    isModeChanging = false;
                }
                Packs.SendVisual(new DataItem(ConfigProperties.Modus, Serializer.SerializeByte(modus), Guid, ushort.MaxValue), DateTime.Now.Ticks);
                if (ModeChanged != null)
                    ModeChanged(this);
            }
        }

        /// <summary>
        /// The number of modes (at least 1). Each connector keeps one set of values per mode;
        /// new modes start as copies of the default mode.
        /// </summary>
        public int Modes
        {
            get { return modes; }
            set
            {
                int count = Math.Max(1, value);
                if (count == modes)
                    return;
                if (modus >= count)
                    Modus = 0;
                modes = count;
                foreach (PortConnectorModeClient client in connectorModeClients)
                    client.ClientList.AdjustCountClone(modes, (PortConnectorValues)client.ClientList.Values[0].Clone(), -1);
            }
        }

        public bool IsModeChanging
        {
            get { return isModeChanging; }
        }

        /// <summary>
        /// Registers a connector's mode values: the list gets one entry per mode, the current
        /// mode holding currentMode itself.
        /// </summary>
        public void AddConnectorModeClient(IModeObject connector, PortConnectorValues currentMode, PortConnectorValuesList modeProps)
        {
            modeProps.AdjustCountClone(modes, currentMode, modus);
            foreach (PortConnectorModeClient client in connectorModeClients)
            {
                if (client.ClientObject == connector)
                {
                    client.ClientList = modeProps;
                    return;
                }
            }
            connectorModeClients.Add(new PortConnectorModeClient { ClientObject = connector, ClientList = modeProps });
        }

        public void RemoveConnectorModeClient(IModeObject connector)
        {
            connectorModeClients.RemoveAll(c => c.ClientObject == connector);
        }

        public void RemoveConnectionModeClient(IModeObject connection)
        {
            connectionModeClients.RemoveAll(c => c.ClientObject == connection);
        }

        #endregion

        #region Ports, connections and blocks

        public virtual void AddPort(PortBaseMfc port)
        {
            PortListMfc.Add(port);
        }

        public virtual void RemovePort(PortBaseMfc port)
        {
            PortListMfc.Remove(port);
        }

        /// <summary>
        /// The port of this block at the given address, or null.
        /// </summary>
        public PortBaseMfc FindFBAddress(ushort fbAddress)
        {
            return PortListMfc.FindFBAddress(fbAddress);
        }

        /// <summary>
        /// This block or the block below it with the given GUID, or null.
        /// </summary>
        public FunctionBlockMfc FindFBGuid(string fbGuid)
        {
            if (string.IsNullOrEmpty(fbGuid))
                return null;
            if (fbGuid == guid)
                return this;
            FunctionBlockMfc fb;
            if (FunctionBlockList.TryGetValue(fbGuid, out fb))
                return fb;
            foreach (FunctionBlockMfc child in FunctionBlockList.Values)
            {
                fb = child.FindFBGuid(fbGuid);
                if (fb != null)
                    return fb;
            }
            return null;
        }

        public virtual void AddFunctionBlock(FunctionBlockMfc fb)
        {
            FunctionBlockList[fb.Guid] = fb;
        }

        public virtual void RemoveFunctionBlock(FunctionBlockMfc fb)
        {
            FunctionBlockList.Remove(fb.Guid);
        }

        /// <summary>
        /// Creates an empty child block; the designer's blocks create their own kind.
        /// </summary>
        protected virtual FunctionBlockMfc CreateFunctionBlock()
        {
            return new FunctionBlockMfc(schema);
        }

        public void AddConnection(PortConnectionMfc connection)
        {
            PortConnectionList.Connections.Add(connection);
            connectionModeClients.Add(new PortConnectionModeClient { ClientObject = connection });
        }

        public void RemoveConnection(PortConnectionMfc connection)
        {
            PortConnectionList.Connections.Remove(connection);
            RemoveConnectionModeClient(connection);
        }

        /// <summary>
        /// Drops the connection lists of a connector that no longer exists.
        /// </summary>
        public void RemoveSchemaConnectionItem(ushort fbAddress, byte conId)
        {
            SchemaConnectionListItem item = PortConnectionList.Get(guid, fbAddress, conId);
            if (item != null)
            {
                PortConnectionList.Remove(item);
                item.Dispose();
            }
        }

        public void OnFreeConnectorAdded(PortConnector connector)
        {
            if (FreeConnectorAdded != null)
                FreeConnectorAdded(connector);
        }

        public void OnFreeConnectorRemoved(PortConnector[] connectors)
        {
            if (FreeConnectorsRemoved != null)
                FreeConnectorsRemoved(connectors);
        }

        public void OnConnectorRenamed()
        {
            if (ConnectorRenamed != null)
                ConnectorRenamed(this);
        }

        /// <summary>
        /// Calls action for every port of this block and of the blocks below it.
        /// </summary>
        public void ForEachPort(Action<PortBaseMfc> action)
        {
            foreach (FunctionBlockMfc child in FunctionBlockList.Values)
                child.ForEachPort(action);
            PortBaseMfc[] ports = PortListMfc.Values;
            for (int i = 0; i < ports.Length; i++)
                action(ports[i]);
        }

        /// <summary>
        /// Calls action for every connector owned by a port of this block and of the blocks below.
        /// </summary>
        public void ForEachConnector(Action<PortConnector> action)
        {
            ForEachPort(port =>
            {
                PortConnectorEntry[] entries = port.ConnectorList.Values;
                for (int i = 0, n = port.ConnectorList.Count; i < n; i++)
                {
                    PortConnector connector = entries[i] != null ? entries[i].Connector : null;
                    if (connector != null && connector.Port == port)
                        action(connector);
                }
            });
        }

        #endregion

        #region Visualization

        /// <summary>
        /// Queues the changed values of this block's connectors for the offline visualization
        /// (only those used on a visualization with appOnly).
        /// </summary>
        public void GetVisualOffline(bool appOnly)
        {
            PortBaseMfc[] ports = PortListMfc.Values;
            for (int i = 0; i < ports.Length; i++)
            {
                PortConnectorEntry[] entries = ports[i].ConnectorList.Values;
                for (int j = 0, n = ports[i].ConnectorList.Count; j < n; j++)
                {
                    PortConnector connector = entries[j] != null ? entries[j].Connector : null;
                    if (connector != null && connector.Port == ports[i] && (!appOnly || connector.IsUsedOnVisualization))
                        connector.GetVisualOffline();
                }
            }
        }

        /// <summary>
        /// Queues the changed values of this block's connectors for the online visualization.
        /// </summary>
        public void GetVisualOnline()
        {
            PortBaseMfc[] ports = PortListMfc.Values;
            for (int i = 0; i < ports.Length; i++)
            {
                PortConnectorEntry[] entries = ports[i].ConnectorList.Values;
                for (int j = 0, n = ports[i].ConnectorList.Count; j < n; j++)
                {
                    PortConnector connector = entries[j] != null ? entries[j].Connector : null;
                    if (connector != null && connector.Port == ports[i])
                        connector.GetVisualOnline();
                }
            }
        }

        #endregion

        #region Serialization

        public void SetSerializeCompatiblity(SerializeVersion version)
        {
            foreach (FunctionBlockMfc child in FunctionBlockList.Values)
                child.SetSerializeCompatiblity(version);
            PortBaseMfc[] ports = PortListMfc.Values;
            for (int i = 0; i < ports.Length; i++)
                ports[i].SetSerializeCompatiblity(version);
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            stream.Write(serializer.SerializeString(guid));
            stream.Write(serializer.SerializeString(name));
            stream.WriteByte(serializer.SerializeBoolToByte(freigabeExt));
            serializer.SerializeCount(stream, (uint)modes);
            stream.WriteByte(modus);

            serializer.SerializeCount(stream, (uint)FunctionBlockList.Count);
            foreach (FunctionBlockMfc child in FunctionBlockList.Values)
                child.Serialize(serializer, stream);

            PortBaseMfc[] ports = PortListMfc.Values;
            serializer.SerializeCount(stream, (uint)ports.Length);
            for (int i = 0; i < ports.Length; i++)
            {
                stream.Write(serializer.SerializeUshort((ushort)ports[i].PortType));
                stream.Write(serializer.SerializeUshort(ports[i].FBAddress));
                serializer.Serialize(stream, ports[i]);
            }

            PortConnectionMfcList connections = PortConnectionList.Connections;
            int count = connections.Count;
            serializer.SerializeCount(stream, (uint)count);
            for (int i = 0; i < count; i++)
                serializer.Serialize(stream, connections.Value(i));
        }

        /// <summary>
        /// A connection whose ends are not found is reported and left out; the rest of the block
        /// still loads.
        /// </summary>
        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("FunctionBlockMfc: Version not supported: " + version.ToString());
            Guid = serializer.DeSerializeString(stream);
            name = serializer.DeSerializeString(stream) ?? string.Empty;
            freigabeExt = serializer.DeSerializeBool(stream);
            Modes = (int)serializer.DeSerializeCount(stream);
            // Set before the ports load, so each connector takes the values of this mode.
            modus = (byte)stream.ReadByte();
            if (modus >= modes)
                modus = 0;

            uint childCount = serializer.DeSerializeCount(stream);
            for (int i = 0; i < childCount; i++)
            {
                FunctionBlockMfc child = CreateFunctionBlock();
                child.DeSerialize(serializer, stream);
                AddFunctionBlock(child);
            }

            uint portCount = serializer.DeSerializeCount(stream);
            for (int i = 0; i < portCount; i++)
            {
                PortTypes portType = (PortTypes)serializer.DeSerializeUshort(stream);
                ushort fbAddress = serializer.DeSerializeUshort(stream);
                PortBaseMfc port = FindFBAddress(fbAddress);
                if (port == null || port.PortType != portType)
                    port = schema.PortFactory.CreatePort(portType, this, fbAddress);
                serializer.DeSerialize(stream, port);
            }

            uint connectionCount = serializer.DeSerializeCount(stream);
            for (int i = 0; i < connectionCount; i++)
            {
                PortConnectionMfc connection = new PortConnectionMfc(this);
                try
                {
                    serializer.DeSerialize(stream, connection);
                }
                catch (InvalidDataException ex)
                {
                    MsgMfc.SendMessage(this, SystemMessageId.ConfigPackLoaderConnectionNotFound, ex.Message);
                }
            }
        }

        #endregion

        /// <summary>
        /// Disposes the child blocks, the connections and the ports.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (FunctionBlockMfc child in new List<FunctionBlockMfc>(FunctionBlockList.Values))
                child.Dispose();
            FunctionBlockList.Clear();
            PortConnectionMfcList connections = PortConnectionList.Connections;
            while (connections != null && connections.Count > 0)
            {
                PortConnectionMfc connection = connections.Value(connections.Count - 1);
                connection.Dispose();
                connections.Remove(connection);
            }
            PortBaseMfc[] ports = PortListMfc.Values;
            for (int i = 0; i < ports.Length; i++)
                ports[i].Dispose();
            PortListMfc.Dispose();
            PortConnectionList.Dispose();
            Packs.Dispose();
            FreigabeExtChanged = null;
            ModeChanged = null;
            FreeConnectorAdded = null;
            FreeConnectorsRemoved = null;
        }
    }
}
