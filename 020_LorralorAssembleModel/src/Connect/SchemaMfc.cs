using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Media;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Connect
{
    /// <summary>
    /// The root of a running schema: its top function block, the packs that carry messages and
    /// values to the visualization, the online server and flash, the command queue for timed
    /// port work, and the schema-wide settings. Start starts the logic processor (so a changed
    /// connector reaches its port's ComputeResult), the command queue and the interfaces; Stop ends
    /// them. The interfaces, modules and COM ports live in SchemaMfc.Interfaces.cs; the
    /// "partial void" hooks there tie them into start, stop and (de)serialization.
    /// </summary>
    public partial class SchemaMfc : ISerializeMfc, IDisposable
    {
        /// <summary>
        /// The schema format this program writes; the ports read version-dependent fields by it.
        /// </summary>
        public const byte CurrentVersionNumber = 31;

        private FunctionBlockMfc functionBlock;
        private string controlSystemGuid = string.Empty;
        private bool isRunning;
        private bool isStarting;
        private bool isLoading;
        private bool startCompleted;
        private readonly TraceLockObject startStopLock = new TraceLockObject("SchemaMfc.StartStop");

        public readonly IPortFactoryMfc PortFactory;
        public readonly SerializeMfc Serializer = new SerializeMfc(true);
        public readonly SchemaPacks Packs;
        public readonly ConfigPack FlashConfigPack = new ConfigPack();
        public readonly TimedCommandQueue CommandQueue;

        /// <summary>
        /// Schema version of the file being read or written (see SetSerializeCompatiblity).
        /// </summary>
        public byte VersionNumber = CurrentVersionNumber;

        /// <summary>
        /// Schema version of the last file loaded.
        /// </summary>
        public short LoadedVersionNumber = CurrentVersionNumber;

        public bool Trace;
        public bool IgnoreLogging;
        public bool ResettingValues;
        public string ClientHostname = string.Empty;
        public ushort ClientPort;
        public uint ClientRequestInterval = ConstMfc.ClientRequestInterval;
        public TimeZoneInfo SchemaTimeZone = TimeZoneInfo.Local;
        public string TwoLetterISORegionName = RegionInfo.CurrentRegion.TwoLetterISORegionName;

        /// <summary>
        /// Failed reads after which a hardware port counts as not available.
        /// </summary>
        public ushort ErrorLimit = 3;

        /// <summary>
        /// Seconds after which a failed hardware port is tried again; UInt32.MaxValue never.
        /// </summary>
        public uint ReactivateInterval = 300;

        /// <summary>
        /// Seconds in which the same message is not sent online again.
        /// </summary>
        public uint MessageRepeatInterval = 3600;

        public bool HasEnoughPoints = true;
        public bool RuntimeActivated;
        public bool SimulateInterfaces;
        public byte[] Points = new byte[0];
        public SchemaConfiguration Configuration = new SchemaConfiguration();

        /// <summary>
        /// When set, Configuration came from the flash config pack and is kept on load.
        /// </summary>
        public bool LoadConfigurationFromFlash;
        public NetworkConfiguration LocalNetworkConfig = new NetworkConfiguration();

        public bool SendVisual2Offline;
        public bool SendVisual2Online;
        public bool SendHistory2Online;
        public bool SendMessage2Online;
        public bool SendPortMessage2Offline;
        public bool SendFullVisualizationPack;
        public bool SendStatisticAtRestart;
        public bool HasImportantLiveData;
        public bool HasRemoteData;
        public bool HistoryIsFull;
        public bool IsServerConnected;

        /// <summary>
        /// Set when the flash config pack must be saved.
        /// </summary>
        public bool SaveFlashConfigPack;

        /// <summary>
        /// When set, DeSerialize reads the header only.
        /// </summary>
        public bool IsHeaderOnlyMF;

        public ushort NextInterfaceId = 1;

        /// <summary>
        /// Where values sent by other controllers (network) and by a Modbus master (bus slave)
        /// arrive.
        /// </summary>
        public readonly NetRcvPortList NetRcvPorts = new NetRcvPortList();
        public readonly BusSlaveRcvPortList BusSlaveRcvPorts = new BusSlaveRcvPortList();

        /// <summary>
        /// The plugins of the schema's plugin ports: the DLLs by file name, their loaded
        /// assemblies, and the plugin objects by name with the DLL each comes from.
        /// </summary>
        public Dictionary<string, byte[]> PluginDllDict = new Dictionary<string, byte[]>();
        public Dictionary<string, System.Reflection.Assembly> PluginAssemblyDict = new Dictionary<string, System.Reflection.Assembly>();
        public Dictionary<string, object> PluginObjectDict = new Dictionary<string, object>();
        public Dictionary<string, string> PluginObject2DllDict = new Dictionary<string, string>();

        /// <summary>
        /// Shared colour of the output connectors in the designer. Held as object, so the
        /// runtime loads this class where WPF is missing (Mono).
        /// </summary>
        public Brush ConnectorOutputBrush
        {
            get { return (Brush)connectorOutputBrush; }
            set { connectorOutputBrush = value; }
        }
        private object connectorOutputBrush;

        /// <summary>
        /// Set on controller images that run as production test.
        /// </summary>
        public static bool IsProductionImage;

        public event RssEventHandler InterfacesLoaded;
        public event RssEventHandler BeforeChangeTime;
        public event RssEventHandler AfterChangeTime;

        public SchemaMfc(IPortFactoryMfc portFactory)
        {
            PortFactory = portFactory;
            Packs = new SchemaPacks(this);
            CommandQueue = new TimedCommandQueue(this, "Schema", 0);
            InitializeInterfaces();
            functionBlock = new FunctionBlockMfc(this);
        }

        partial void InitializeInterfaces();
        partial void SerializeInterfaces(SerializeMfc serializer, Stream stream);
        partial void DeSerializeInterfaces(SerializeMfc serializer, Stream stream);
        partial void InitializeModules();
        partial void StartInterfaces();
        partial void StopInterfaces();
        partial void DisposeInterfaces();
        partial void SetInterfacesSerializeCompatiblity(SerializeVersion version);
        partial void OnReorderInputPorts();
        partial void OnSendBusSlaveValue(int registerId, PortConnector connector);

        /// <summary>
        /// Hands a bus slave send port's value to the Modbus slave, which answers the master's
        /// reads of that register with it.
        /// </summary>
        public void SendBusSlaveValue(int registerId, PortConnector connector)
        {
            OnSendBusSlaveValue(registerId, connector);
        }

        public FunctionBlockMfc FunctionBlock
        {
            get { return functionBlock; }
            set { functionBlock = value; }
        }

        public string ControlSystemGuid
        {
            get { return controlSystemGuid; }
            set
            {
                controlSystemGuid = value ?? string.Empty;
                Packs.SetControlSystemGuid(controlSystemGuid);
                FlashConfigPack.ControlSystemGuid = controlSystemGuid;
                if (functionBlock != null)
                    ForEachFunctionBlock(functionBlock, fb => fb.Packs.SetControlSystemGuid(controlSystemGuid));
            }
        }

        public bool IsRunning
        {
            get { return isRunning; }
        }

        public bool IsStarting
        {
            get { return isStarting; }
        }

        public bool IsLoading
        {
            get { return isLoading; }
        }

        public bool StartCompleted
        {
            get { return startCompleted; }
        }

        /// <summary>
        /// A schema with an online server sends its data there.
        /// </summary>
        public bool IsOnline
        {
            get { return !string.IsNullOrEmpty(ClientHostname); }
        }

        private static void ForEachFunctionBlock(FunctionBlockMfc fb, Action<FunctionBlockMfc> action)
        {
            action(fb);
            foreach (FunctionBlockMfc child in fb.FunctionBlockList.Values)
                ForEachFunctionBlock(child, action);
        }

        #region Start and stop

        /// <summary>
        /// Starts the logic processor and the command queue, tells every port that the schema
        /// starts, lets every enabled port compute its outputs, and starts the interfaces.
        /// </summary>
        public void Start()
        {
            MonitorExt.Enter2(startStopLock, this);
            try
            {
                if (isRunning)
                    return;
                isStarting = true;
                startCompleted = false;
                Processor.LogicQueue.Schema = this;
                Processor.LogicQueue.Trace = Trace;
                Processor.LogicProcessor.Start();
                isRunning = true;
                CommandQueue.Start();
                functionBlock.ForEachPort(port => port.SchemaStarted());
                InitializeModules();
                functionBlock.ForEachPort(port =>
                {
                    port.InitializePort();
                    if (port.FreigabeEuI)
                        port.OnFreigabeChanged();
                });
                StartInterfaces();
                isStarting = false;
                startCompleted = true;
                MsgMfc.SendMessage(this, SystemMessageId.SchemaStarted);
            }
            catch (Exception ex)
            {
                isStarting = false;
                MsgMfc.SendMessage(this, SystemMessageId.SchemaStartError, ex, true);
            }
            finally
            {
                MonitorExt.Exit2(startStopLock, this);
            }
        }

        /// <summary>
        /// Tells every port that the schema stops, then stops the interfaces, the command queue
        /// and the logic processor, which drops what is still queued.
        /// </summary>
        public void Stop()
        {
            MonitorExt.Enter2(startStopLock, this);
            try
            {
                if (!isRunning)
                    return;
                MsgMfc.SendMessage(this, SystemMessageId.SchemaStopping);
                functionBlock.ForEachPort(port => port.SchemaStopping());
                isRunning = false;
                startCompleted = false;
                StopInterfaces();
                CommandQueue.Stop();
                Processor.LogicProcessor.Stop();
                MsgMfc.SendMessage(this, SystemMessageId.Stopped);
            }
            catch (Exception ex)
            {
                MsgMfc.SendMessage(this, SystemMessageId.SchemaStopError, ex, false);
            }
            finally
            {
                MonitorExt.Exit2(startStopLock, this);
            }
        }

        /// <summary>
        /// Resets the values of every port; meanwhile connector changes are not queued for logic.
        /// </summary>
        public void ResetValues(bool complete)
        {
            ResettingValues = true;
            try
            {
                functionBlock.ForEachPort(port => port.ResetValues(complete));
            }
            finally
            {
                ResettingValues = false;
            }
        }

        public void ResetFreigabeErr()
        {
            functionBlock.ForEachPort(port => port.ResetFreigabeErr());
        }

        /// <summary>
        /// The online server connection came up or went down.
        /// </summary>
        public void OnServerIsConnected(bool isConnected)
        {
            if (IsServerConnected == isConnected)
                return;
            IsServerConnected = isConnected;
            MsgMfc.SendMessage(this, isConnected ? SystemMessageId.ControlSystemConnected : SystemMessageId.ControlSystemNotConnected);
        }

        /// <summary>
        /// Called when a timed port's interval changed: the interfaces read their inputs in
        /// interval order.
        /// </summary>
        public void ReorderInputPorts()
        {
            OnReorderInputPorts();
        }

        #endregion

        #region Counts

        public int GetFunctionblockCount()
        {
            int count = 0;
            ForEachFunctionBlock(functionBlock, fb => count++);
            return count;
        }

        public int GetConnectorCount()
        {
            int count = 0;
            functionBlock.ForEachConnector(c => count++);
            return count;
        }

        #endregion

        #region Virtual connections

        /// <summary>
        /// Links the connectors of Configuration.VirtualConnections: the source passes each value
        /// on to the sink without a connection line.
        /// </summary>
        private void ApplyVirtualConnections()
        {
            VirtualPortConnectionList list = Configuration.VirtualConnections;
            for (int i = 0; i < list.Count; i++)
            {
                VirtualPortConnectionListItem item = list.Values[i];
                if (item == null)
                    continue;
                PortConnector source = FindConnector(item.SourceFBGuid, item.SourceFBAddress, item.SourceConId);
                PortConnector sink = FindConnector(item.SinkFBGuid, item.SinkFBAddress, item.SinkConId);
                if (source != null && sink != null && !source.VirtualSourceConnections.Contains(sink))
                    source.VirtualSourceConnections.Add(sink);
            }
        }

        public void RemoveVirtualConnections()
        {
            functionBlock.ForEachConnector(c => c.VirtualSourceConnections.Clear());
            Configuration.VirtualConnections.Dispose();
            Configuration.VirtualConnections.Create(0);
        }

        private PortBaseMfc FindPort(string fbGuid, ushort fbAddress)
        {
            FunctionBlockMfc fb = functionBlock.FindFBGuid(fbGuid);
            return fb != null ? fb.FindFBAddress(fbAddress) : null;
        }

        private PortConnector FindConnector(string fbGuid, ushort fbAddress, byte conId)
        {
            PortBaseMfc port = FindPort(fbGuid, fbAddress);
            return port != null ? port.FindConnector(conId) : null;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Maps a designer version to the schema version written.
        /// </summary>
        public void SetSerializeCompatiblity(SerializeVersion version)
        {
            switch (version)
            {
                case SerializeVersion.V312:
                case SerializeVersion.V32x:
                    VersionNumber = 6;
                    break;
                case SerializeVersion.V33x:
                    VersionNumber = 10;
                    break;
                case SerializeVersion.V400:
                    VersionNumber = 15;
                    break;
                case SerializeVersion.V410:
                    VersionNumber = 18;
                    break;
                case SerializeVersion.V420:
                    VersionNumber = 20;
                    break;
                case SerializeVersion.V500:
                case SerializeVersion.V501:
                case SerializeVersion.V502:
                    VersionNumber = 23;
                    break;
                case SerializeVersion.V510:
                case SerializeVersion.V511:
                    VersionNumber = 26;
                    break;
                case SerializeVersion.V520:
                case SerializeVersion.V521:
                    VersionNumber = 28;
                    break;
                case SerializeVersion.V530:
                case SerializeVersion.V531:
                case SerializeVersion.V532:
                case SerializeVersion.V533:
                case SerializeVersion.V534:
                    VersionNumber = 30;
                    break;
                default:
                    VersionNumber = CurrentVersionNumber;
                    break;
            }
            SetInterfacesSerializeCompatiblity(version);
            functionBlock.SetSerializeCompatiblity(version);
        }

        /// <summary>
        /// Layout: version, header (control system, time zone, online server and port error
        /// settings, points), the interfaces and modules, the function block tree.
        /// </summary>
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(VersionNumber);
            stream.Write(serializer.SerializeString(ControlSystemGuid));
            serializer.SerializeTimeZoneInfo(stream, SchemaTimeZone);
            stream.Write(serializer.SerializeString(ClientHostname));
            stream.Write(serializer.SerializeUshort(ClientPort));
            stream.Write(serializer.SerializeUint(ClientRequestInterval));
            stream.Write(serializer.SerializeUshort(ErrorLimit));
            stream.Write(serializer.SerializeUint(ReactivateInterval));
            stream.Write(serializer.SerializeUint(MessageRepeatInterval));
            stream.Write(serializer.SerializeByteArray(Points));
            SerializeInterfaces(serializer, stream);
            // Through the interface, so a designer block (FunctionBlockRss) adds its own data.
            serializer.Serialize(stream, functionBlock);
        }

        /// <summary>
        /// Reads a schema written by Serialize. While it loads, connector changes run no logic.
        /// InterfacesLoaded is raised once the interfaces are read, before the modules and ports
        /// that use them. A Configuration loaded from flash is kept.
        /// </summary>
        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            isLoading = true;
            try
            {
                byte version = (byte)stream.ReadByte();
                if (version < 1 || version > CurrentVersionNumber)
                    throw new NotSupportedException("SchemaMfc version not supported: " + version.ToString());
                VersionNumber = version;
                LoadedVersionNumber = version;
                ControlSystemGuid = serializer.DeSerializeString(stream);
                SchemaTimeZone = serializer.DeserializeTimeZoneInfo(stream) ?? TimeZoneInfo.Local;
                ClientHostname = serializer.DeSerializeString(stream) ?? string.Empty;
                ClientPort = serializer.DeSerializeUshort(stream);
                ClientRequestInterval = serializer.DeSerializeUint(stream);
                ErrorLimit = serializer.DeSerializeUshort(stream);
                ReactivateInterval = serializer.DeSerializeUint(stream);
                MessageRepeatInterval = serializer.DeSerializeUint(stream);
                Points = serializer.DeSerializeByteArray(stream) ?? new byte[0];
                if (IsHeaderOnlyMF)
                    return;
                DeSerializeInterfaces(serializer, stream);
                DeserializedModules();
                serializer.DeSerialize(stream, functionBlock);
                ApplyVirtualConnections();
            }
            finally
            {
                VersionNumber = CurrentVersionNumber;
                isLoading = false;
            }
        }

        private void OnInterfacesLoaded()
        {
            if (InterfacesLoaded != null)
                InterfacesLoaded(this);
        }

        /// <summary>
        /// Called when the modules have been read, before the function blocks; the designer's
        /// schema builds its module view models here.
        /// </summary>
        protected virtual void DeserializedModules()
        {
        }

        #endregion

        #region Configuration

        /// <summary>
        /// Applies a config pack from the designer or the online server. The ref arguments report
        /// what the caller must do: trace is the new trace switch, unusedFlag is set for items that
        /// matched nothing, schema and schemaRss carry a new schema to load, reboot asks for a
        /// restart and startModbusSlave for a bus slave restart. Applied settings are kept in the
        /// flash config pack; the result tells that it must be saved.
        /// </summary>
        public bool LoadConfigPack(ConfigPack pack, ref bool trace, ref bool unusedFlag, ref byte[] schema, ref byte[] schemaRss, ref bool reboot, ref bool startModbusSlave)
        {
            bool save = false;
            ConfigItem item;
            while ((item = pack.Dequeue()) != null)
            {
                try
                {
                    switch (item.Property)
                    {
                        case ConfigProperties.SchemaMF:
                            schema = item.Value;
                            continue;
                        case ConfigProperties.SchemaRSS:
                            schemaRss = item.Value;
                            continue;
                        case ConfigProperties.Restart:
                            reboot = Serializer.DeSerializeBool(new MemoryTributary(item.Value));
                            continue;
                        case ConfigProperties.Time:
                            ChangeTime(Serializer.DeSerializeDateTime(new MemoryTributary(item.Value)));
                            continue;
                        case ConfigProperties.BusSlaveComPort:
                        case ConfigProperties.BusSlaveAddress:
                        case ConfigProperties.BusSlaveBaudRate:
                            startModbusSlave = true;
                            break;
                    }
                    if (ApplyConfigItem(item, false))
                    {
                        FlashConfigPack.Enqueue(item);
                        save = true;
                    }
                    else
                    {
                        unusedFlag = true;
                    }
                }
                catch (Exception ex)
                {
                    MsgMfc.SendMessage(this, SystemMessageId.LoadConfigPackError, ex);
                }
            }
            trace = Trace;
            if (save)
                SaveFlashConfigPack = true;
            return save;
        }

        /// <summary>
        /// Applies the config pack read from flash after the schema was loaded and keeps its items
        /// as the flash config pack. With ignorePortConfigs the port types stay as loaded.
        /// </summary>
        public void LoadFlashConfigPack(ConfigPack pack, bool ignorePortConfigs)
        {
            for (int i = 0; i < pack.Count; i++)
            {
                ConfigItem item = pack.Peek(i);
                try
                {
                    ApplyConfigItem(item, ignorePortConfigs);
                }
                catch (Exception ex)
                {
                    MsgMfc.SendMessage(this, SystemMessageId.LoadConfigPackError, ex);
                }
            }
            FlashConfigPack.Enqueue(pack);
        }

        /// <summary>
        /// Collects what must survive a restart into the flash config pack: the values of the
        /// connectors marked Send2Flash (or of ports switched off) and the off state of ports.
        /// </summary>
        public void PackFlashData()
        {
            functionBlock.ForEachConnector(c => c.GetFlash());
            functionBlock.ForEachPort(port =>
            {
                if (!port.FreigabeExt)
                    FlashConfigPack.Enqueue(new ConfigItem(0, ConfigProperties.FreigabeExt, Serializer.SerializeBool(false), port.FunctionBlock.Guid, port.FBAddress));
            });
        }

        /// <summary>
        /// Copies the flash configuration, freshly packed, into pack.
        /// </summary>
        public void GetAllFlashData(ConfigPack pack)
        {
            PackFlashData();
            for (int i = 0; i < FlashConfigPack.Count; i++)
            {
                ConfigItem item = FlashConfigPack.Peek(i);
                if (item != null)
                    pack.Enqueue(new ConfigItem(item.Modus, item.Property, item.Value, item.FBGuid, item.FBAddress, item.ConnectorID, item.ConnectionID), item.GetTicks());
            }
            pack.SchemaConfiguration = Configuration;
        }

        /// <summary>
        /// Applies one item to the schema, a function block (address 65535), a port (connector
        /// 255), a connector or a connection (by its number in the block). Returns false and
        /// reports it when the target is not found or the property does not apply there.
        /// </summary>
        private bool ApplyConfigItem(ConfigItem item, bool ignorePortConfigs)
        {
            MemoryTributary value = new MemoryTributary(item.Value ?? new byte[0]);
            if (string.IsNullOrEmpty(item.FBGuid) || item.FBGuid == ControlSystemGuid)
                return ApplySchemaItem(item, value);
            FunctionBlockMfc fb = functionBlock.FindFBGuid(item.FBGuid);
            if (fb == null)
                return NotFound(SystemMessageId.ConfigPackLoaderFBNotFound, item);
            if (item.FBAddress == ushort.MaxValue)
            {
                switch (item.Property)
                {
                    case ConfigProperties.FreigabeExt:
                        fb.FreigabeExt = Serializer.DeSerializeBool(value);
                        return true;
                    case ConfigProperties.Modus:
                        fb.Modus = (byte)value.ReadByte();
                        return true;
                    default:
                        return NotFound(SystemMessageId.ConfigPackLoaderInvalidProperty, item);
                }
            }
            PortBaseMfc port = fb.FindFBAddress(item.FBAddress);
            if (port == null)
                return NotFound(SystemMessageId.ConfigPackLoaderPortNotFound, item);
            if (item.ConnectorID == byte.MaxValue)
            {
                switch (item.Property)
                {
                    case ConfigProperties.FreigabeExt:
                        port.FreigabeExt = Serializer.DeSerializeBool(value);
                        return true;
                    case ConfigProperties.FreigabeErr:
                        port.FreigabeErr = Serializer.DeSerializeBool(value);
                        return true;
                    case ConfigProperties.Trace:
                    case ConfigProperties.TracePorts:
                        port.Trace = Serializer.DeSerializeBool(value);
                        return true;
                    case ConfigProperties.GetValueInterval:
                        port.GetValueInterval = Serializer.DeSerializeUint(value);
                        return true;
                    case ConfigProperties.ExternConfig:
                    case ConfigProperties.PortConfig:
                        if (!ignorePortConfigs)
                            port.ConfigType = (byte)value.ReadByte();
                        return true;
                    case ConfigProperties.Mode:
                        port.SetCurrentPortMode((byte)value.ReadByte());
                        return true;
                    case ConfigProperties.Name:
                        port.Name = Serializer.DeSerializeString(value);
                        return true;
                    default:
                        return NotFound(SystemMessageId.ConfigPackLoaderInvalidProperty, item);
                }
            }
            PortConnector connector = port.FindConnector(item.ConnectorID);
            if (connector == null)
                return NotFound(SystemMessageId.ConfigPackLoaderConnectorNotFound, item);
            if (item.ConnectionID != ushort.MaxValue)
                return ApplyConnectionItem(connector, item, value);
            switch (item.Property)
            {
                case ConfigProperties.Value:
                    DoubleN newValue = new DoubleN();
                    newValue.DeSerialize(Serializer, value);
                    if (item.Modus == byte.MaxValue || item.Modus == fb.Modus)
                        connector.Value = newValue;
                    else if (item.Modus < connector.GetModusCount)
                        connector.GetModusValue(item.Modus).Value = newValue;
                    return true;
                case ConfigProperties.Send2Flash:
                    connector.Send2Flash = Serializer.DeSerializeBool(value);
                    return true;
                case ConfigProperties.IsExternChangeable:
                    connector.IsExternChangeable = Serializer.DeSerializeBool(value);
                    return true;
                case ConfigProperties.GetHistoryInterval1:
                    connector.SetHistoryIntervalFromFlash(Serializer.DeSerializeUint(value));
                    return true;
                default:
                    return NotFound(SystemMessageId.ConfigPackLoaderInvalidProperty, item);
            }
        }

        /// <summary>
        /// A connection item addresses the connection by its number among the sink connections
        /// of the connector.
        /// </summary>
        private bool ApplyConnectionItem(PortConnector connector, ConfigItem item, MemoryTributary value)
        {
            PortConnectionMfc connection = connector.SinkConnectionList != null ? connector.SinkConnectionList.Value(item.ConnectionID) : null;
            if (connection == null || connection.ModeProp == null)
                return NotFound(SystemMessageId.ConfigPackLoaderConnectionNotFound, item);
            PortConnectionValues values = connection.ModeProp;
            if (item.Property == ConfigProperties.DirectMove)
            {
                values.DirectMove = Serializer.DeSerializeBool(value);
                return true;
            }
            DoubleN newValue = new DoubleN();
            newValue.DeSerialize(Serializer, value);
            switch (item.Property)
            {
                case ConfigProperties.EmptyValue:
                    values.EmptyValue = newValue;
                    return true;
                case ConfigProperties.FromMinValue:
                    values.FromMinValue = newValue;
                    return true;
                case ConfigProperties.FromMaxValue:
                    values.FromMaxValue = newValue;
                    return true;
                case ConfigProperties.ToMinValue:
                    values.ToMinValue = newValue;
                    return true;
                case ConfigProperties.ToMaxValue:
                    values.ToMaxValue = newValue;
                    return true;
                default:
                    return NotFound(SystemMessageId.ConfigPackLoaderInvalidProperty, item);
            }
        }

        private bool ApplySchemaItem(ConfigItem item, MemoryTributary value)
        {
            switch (item.Property)
            {
                case ConfigProperties.SchemaConfiguration:
                    SchemaConfiguration configuration = new SchemaConfiguration();
                    Serializer.DeSerialize(value, configuration);
                    RemoveVirtualConnections();
                    Configuration = configuration;
                    ApplyVirtualConnections();
                    return true;
                case ConfigProperties.ClientHostname:
                    ClientHostname = Serializer.DeSerializeString(value) ?? string.Empty;
                    return true;
                case ConfigProperties.ClientPort:
                    ClientPort = Serializer.DeSerializeUshort(value);
                    return true;
                case ConfigProperties.ClientRequestInterval:
                    ClientRequestInterval = Serializer.DeSerializeUint(value);
                    return true;
                case ConfigProperties.Trace:
                case ConfigProperties.TracePorts:
                    Trace = Serializer.DeSerializeBool(value);
                    return true;
                case ConfigProperties.SendVisual2Offline:
                    SendVisual2Offline = Serializer.DeSerializeBool(value);
                    return true;
                case ConfigProperties.SendVisual2Online:
                    SendVisual2Online = Serializer.DeSerializeBool(value);
                    return true;
                case ConfigProperties.SendHistory2Online:
                    SendHistory2Online = Serializer.DeSerializeBool(value);
                    return true;
                case ConfigProperties.SendMessage2Online:
                    SendMessage2Online = Serializer.DeSerializeBool(value);
                    return true;
                case ConfigProperties.ErrorLimit:
                    ErrorLimit = (ushort)Serializer.DeSerializeUint(value);
                    return true;
                case ConfigProperties.ReactivateInterval:
                    ReactivateInterval = Serializer.DeSerializeUint(value);
                    return true;
                case ConfigProperties.KeepConfig:
                    GlobalsMfc.KeepConfig = Serializer.DeSerializeBool(value);
                    return true;
                case ConfigProperties.TimeZoneString:
                    SchemaTimeZone = TimeZoneInfo.FromSerializedString(Serializer.DeSerializeString(value));
                    return true;
                case ConfigProperties.TimeZoneBytes:
                    SchemaTimeZone = Serializer.DeserializeTimeZoneInfo(value);
                    return true;
                case ConfigProperties.BusSlaveComPort:
                    BusSlaveComPort = Serializer.DeSerializeString(value);
                    return true;
                case ConfigProperties.BusSlaveAddress:
                    ModbusSlaveAddress = (byte)value.ReadByte();
                    return true;
                case ConfigProperties.BusSlaveBaudRate:
                    BusSlaveBaudRate = Serializer.DeSerializeInt(value);
                    return true;
                default:
                    return NotFound(SystemMessageId.ConfigPackLoaderInvalidProperty, item);
            }
        }

        public string BusSlaveComPort = string.Empty;
        public byte ModbusSlaveAddress = 1;
        public int BusSlaveBaudRate = 19200;
        public bool ModbusSlaveManualRTS;

        private bool NotFound(SystemMessageId messageId, ConfigItem item)
        {
            MsgMfc.SendMessage(this, messageId, item.FBGuid, item.FBAddress.ToString(), item.ConnectorID.ToString(), item.Property.ToString());
            return false;
        }

        /// <summary>
        /// The designer set the controller's clock. The clock of this host is its own, so only the
        /// listeners (which stop and restart the work around the change) are told.
        /// </summary>
        private void ChangeTime(DateTime newTime)
        {
            if (BeforeChangeTime != null)
                BeforeChangeTime(this);
            MsgMfc.SendMessage(this, SystemMessageId.Changed, "Time", newTime.ToString(CultureInfo.InvariantCulture));
            if (AfterChangeTime != null)
                AfterChangeTime(this);
        }

        #endregion

        #region Visualization

        /// <summary>
        /// Sends the current value of every connector to the online server.
        /// </summary>
        public bool SendVisualizationDataOnline(IProcessDataClient pdc, bool trace, SerializeMfc serializer)
        {
            return SendVisualizationData(pdc, trace, serializer, string.Empty, false);
        }

        /// <summary>
        /// Sends the current value of every connector (with appOnly only those used on a
        /// visualization) to a designer or visualization connected to this controller.
        /// </summary>
        public bool SendVisualizationDataOffline(IProcessDataClient pdc, bool trace, SerializeMfc serializer, string remoteAddress, bool appOnly)
        {
            return SendVisualizationData(pdc, trace, serializer, remoteAddress, appOnly);
        }

        private bool SendVisualizationData(IProcessDataClient pdc, bool trace, SerializeMfc serializer, string remoteAddress, bool appOnly)
        {
            DataPack pack = new DataPack(true, 200, ControlSystemGuid, null);
            functionBlock.ForEachConnector(c =>
            {
                if (!appOnly || c.IsUsedOnVisualization)
                    c.AddValueDataItem(pack);
            });
            if (trace)
                LogMfc.Debug("SendVisualizationData " + pack.Count.ToString());
            return pack.SendToDataClient(Communication.MessageType.VisualizationData, serializer, pdc, remoteAddress, null);
        }

        #endregion

        /// <summary>
        /// Stops the schema and releases its blocks, ports, interfaces and queues.
        /// </summary>
        public void Dispose()
        {
            Stop();
            DisposeInterfaces();
            if (functionBlock != null)
                functionBlock.Dispose();
            functionBlock = null;
            CommandQueue.Dispose();
            Packs.Dispose();
            FlashConfigPack.Clear();
            InterfacesLoaded = null;
            BeforeChangeTime = null;
            AfterChangeTime = null;
        }
    }
}
