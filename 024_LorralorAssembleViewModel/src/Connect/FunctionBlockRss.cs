using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Ports;

namespace Lorralor.Assemble.ViewModel.Connect
{
    /// <summary>
    /// A port shown as a link in another block of the logic designer.
    /// </summary>
    public class PortItem
    {
        public string FBGuid { get; set; }
        public ushort FBAddress { get; set; }
    }

    /// <summary>
    /// A connection drawn between two links of the logic designer.
    /// </summary>
    public class ConnItem
    {
        public string SourceFBGuid { get; set; }
        public ushort SourceAddress { get; set; }
        public byte SourcePortConID { get; set; }
        public string SinkFBGuid { get; set; }
        public ushort SinkAddress { get; set; }
        public byte SinkPortConID { get; set; }
    }

    /// <summary>
    /// A comment placed in the logic designer.
    /// </summary>
    public class CommentItem
    {
        public string Comment { get; set; }
    }

    /// <summary>
    /// The designer's function block: the model block (ports, connections, child blocks, modes)
    /// with a view model for every port (PortListRss, made by PortFactory when a model port is
    /// loaded), its descriptions, visualization pages, mode names and the links, connections and
    /// comments of the logic designer. Saved as the model block followed by the designer data of
    /// the block and of every block below it.
    /// </summary>
    public class FunctionBlockRss : FunctionBlockMfc, ISerializeMfc, INotifyPropertyChanged
    {
        private const byte SERIALIZE_VERSION = 1;

        private string description;
        private string descriptionFormatted;
        private readonly Dictionary<PortConnectionMfc, object> connectionOwners = new Dictionary<PortConnectionMfc, object>();

        public SortedList<ushort, PortBase> PortListRss = new SortedList<ushort, PortBase>();
        public List<VisualizationBlock> VisualizationBlocks = new List<VisualizationBlock>();
        public SortedList<byte, ModeInfo> ModeInfoList = new SortedList<byte, ModeInfo>();
        public Dictionary<string, PortItem> PortItems = new Dictionary<string, PortItem>();
        public List<ConnItem> ConnItems = new List<ConnItem>();
        public List<CommentItem> CommentItems = new List<CommentItem>();

        public event PropertyChangedEventHandler PropertyChanged;
        public event RssEventHandler PortAdding;
        public event RssEventHandler PortAdded;
        public event RssEventHandler PortRemoving;
        public event RssEventHandler PortRemoved;
        public event RssEventHandler ModeAdded;
        public event RssEventHandler ModeRemoved;

        public FunctionBlockRss(SchemaRss schema)
            : base(schema)
        {
            OriginalGuid = Guid;
            ModeInfoList.Add(0, new ModeInfo { Name = "Standard" });
        }

        public new SchemaRss Schema
        {
            get { return (SchemaRss)base.Schema; }
        }

        public new string Name
        {
            get { return base.Name; }
            set
            {
                base.Name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// The GUID of the block this one was copied from (its own GUID for a new block).
        /// </summary>
        public string OriginalGuid { get; set; }

        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                OnPropertyChanged("Description");
            }
        }

        public string DescriptionFormatted
        {
            get { return descriptionFormatted; }
            set
            {
                descriptionFormatted = value;
                OnPropertyChanged("DescriptionFormatted");
            }
        }

        /// <summary>
        /// Whether the user may change the kind of the project this block is the root of.
        /// </summary>
        public bool CanChangeType { get; set; }
        public bool Trace { get; set; }

        /// <summary>
        /// The statistic the block's values are recorded for, and its interval in minutes.
        /// </summary>
        public StatisticModes StatisticMode { get; set; }
        public int StatisticInterval { get; set; } = 10;

        public bool IsRoot
        {
            get { return Schema != null && Schema.FunctionBlock == this; }
        }

        public IEnumerable<string> ModusNames
        {
            get { return ModeInfoList.Values.Select(m => m.Name); }
        }

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Modes

        /// <summary>
        /// Adds a mode named name (its connectors start with the values of the default mode).
        /// </summary>
        public void AddMode(string name)
        {
            ModeInfoList.Add((byte)ModeInfoList.Count, new ModeInfo { Name = name });
            Modes = ModeInfoList.Count;
            if (ModeAdded != null)
                ModeAdded(this);
        }

        /// <summary>
        /// Removes the last mode.
        /// </summary>
        public void RemoveMode()
        {
            if (ModeInfoList.Count < 2)
                return;
            ModeInfoList.RemoveAt(ModeInfoList.Count - 1);
            Modes = ModeInfoList.Count;
            if (ModeRemoved != null)
                ModeRemoved(this);
        }

        #endregion

        #region Ports and blocks

        internal void AddPortRss(PortBase port)
        {
            if (PortAdding != null)
                PortAdding(port);
            PortListRss[port.PortMfc.FBAddress] = port;
            if (PortAdded != null)
                PortAdded(port);
        }

        internal void RemovePortRss(PortBase port)
        {
            PortBase listed;
            if (!PortListRss.TryGetValue(port.PortMfc.FBAddress, out listed) || listed != port)
                return;
            if (PortRemoving != null)
                PortRemoving(port);
            PortListRss.Remove(port.PortMfc.FBAddress);
            if (PortRemoved != null)
                PortRemoved(port);
        }

        /// <summary>
        /// A model port that leaves the block takes its view model with it.
        /// </summary>
        public override void RemovePort(PortBaseMfc port)
        {
            base.RemovePort(port);
            PortBase listed;
            if (PortListRss.TryGetValue(port.FBAddress, out listed) && listed.PortMfc == port)
                RemovePortRss(listed);
        }

        protected override FunctionBlockMfc CreateFunctionBlock()
        {
            return new FunctionBlockRss(Schema);
        }

        public PortBase FindPort(ushort fbAddress)
        {
            PortBase port;
            return PortListRss.TryGetValue(fbAddress, out port) ? port : null;
        }

        /// <summary>
        /// The port at fbAddress of the block fbGuid, this one or one below it.
        /// </summary>
        public PortBase FindPortRecursive(ushort fbAddress, string fbGuid)
        {
            FunctionBlockRss fb = FindFBGuid(fbGuid) as FunctionBlockRss;
            return fb != null ? fb.FindPort(fbAddress) : null;
        }

        /// <summary>
        /// The ports of type T of this block and of every block below it.
        /// </summary>
        public List<T> FindPortsRecursive<T>() where T : PortBase
        {
            List<T> ports = PortListRss.Values.OfType<T>().ToList();
            foreach (FunctionBlockMfc fb in FunctionBlockList.Values)
            {
                FunctionBlockRss child = fb as FunctionBlockRss;
                if (child != null)
                    ports.AddRange(child.FindPortsRecursive<T>());
            }
            return ports;
        }

        /// <summary>
        /// The address of the port that stands for this block in the block above it (0 for the
        /// project's root block).
        /// </summary>
        public ushort Address
        {
            get
            {
                if (Schema == null || Schema.FunctionBlock == null || Schema.FunctionBlock == this)
                    return 0;
                Ports.Logic.FunctionBlockPort port = Schema.FunctionBlock.FindPortsRecursive<Ports.Logic.FunctionBlockPort>()
                    .FirstOrDefault(p => p.PortMfc.SubFunctionBlockGuid == Guid);
                return port != null ? port.PortMfc.FBAddress : (ushort)0;
            }
        }

        public PortConnector FindPortConnector(ushort fbAddress, byte conId)
        {
            PortBaseMfc port = FindFBAddress(fbAddress);
            return port != null ? port.FindConnector(conId) : null;
        }

        /// <summary>
        /// The connection from source to sink that owner (a connection of the logic designer)
        /// draws: the one loaded with the block when nobody draws it yet, else a new one.
        /// </summary>
        public PortConnectionMfc FindOrCreateConnection(object owner, PortConnector source, PortConnector sink, PortConnectionValues values)
        {
            PortConnectionMfcList connections = PortConnectionList.Connections;
            for (int i = 0; i < connections.Count; i++)
            {
                PortConnectionMfc connection = connections.Value(i);
                if (connection.Source == source && connection.Sink == sink && !connectionOwners.ContainsKey(connection))
                {
                    connectionOwners.Add(connection, owner);
                    return connection;
                }
            }
            PortConnectionMfc created = new PortConnectionMfc(this, source, sink, values);
            connectionOwners[created] = owner;
            return created;
        }

        /// <summary>
        /// owner no longer draws connection (the caller disposes it).
        /// </summary>
        public void DisposeConnection(object owner, PortConnectionMfc connection)
        {
            object listed;
            if (connection != null && connectionOwners.TryGetValue(connection, out listed) && listed == owner)
                connectionOwners.Remove(connection);
        }

        /// <summary>
        /// Drops the option (id) from the ports and pages of fb and of the blocks below it.
        /// </summary>
        public void RemoveOption(FunctionBlockRss fb, byte optionId)
        {
            uint mask = ~(1u << (optionId - 1));
            foreach (PortBase port in fb.PortListRss.Values)
            {
                port.OptionFlag &= mask;
                port.OptionFlagMandatory &= mask;
            }
            foreach (VisualizationBlock block in fb.VisualizationBlocks)
            {
                foreach (VisualizationItem item in block.VisualizationItems)
                {
                    item.OptionFlag &= mask;
                    item.OptionFlagMandatory &= mask;
                }
            }
            foreach (FunctionBlockRss child in fb.FunctionBlockList.Values)
                RemoveOption(child, optionId);
        }

        #endregion

        #region Statistics

        /// <summary>
        /// The blocks (this one and those below) recorded for the statistic mode.
        /// </summary>
        public int GetStatisticCount(StatisticModes statisticMode)
        {
            int count = StatisticMode == statisticMode ? 1 : 0;
            foreach (FunctionBlockRss child in FunctionBlockList.Values)
                count += child.GetStatisticCount(statisticMode);
            return count;
        }

        public int GetStatisticInterval()
        {
            return StatisticInterval;
        }

        #endregion

        #region Version features

        // The features each release gave the ports: added when a project goes to a version that
        // has them (AddNNFeatures, from oldest to newest), stripped when it goes back to one
        // before (RemoveNNFeatures, from newest to oldest), see SchemaRss.UpdateSchema.
        public void Add33Features(SerializeVersion from, SerializeVersion to) { AddFeatures(SerializeVersion.V33x, from, to); }
        public void Add40Features(SerializeVersion from, SerializeVersion to) { AddFeatures(SerializeVersion.V400, from, to); }
        public void Add41Features(SerializeVersion from, SerializeVersion to) { AddFeatures(SerializeVersion.V410, from, to); }
        public void Add42Features(SerializeVersion from, SerializeVersion to) { AddFeatures(SerializeVersion.V420, from, to); }
        public void Add50Features(SerializeVersion from, SerializeVersion to) { AddFeatures(SerializeVersion.V500, from, to); }
        public void Add501Features(SerializeVersion from, SerializeVersion to) { AddFeatures(SerializeVersion.V501, from, to); }
        public void Add502Features(SerializeVersion from, SerializeVersion to) { AddFeatures(SerializeVersion.V502, from, to); }
        public void Add510Features(SerializeVersion from, SerializeVersion to) { AddFeatures(SerializeVersion.V510, from, to); }
        public void Add511Features(SerializeVersion from, SerializeVersion to) { AddFeatures(SerializeVersion.V511, from, to); }
        public void Add520Features(SerializeVersion from, SerializeVersion to) { AddFeatures(SerializeVersion.V520, from, to); }
        public void Add521Features(SerializeVersion from, SerializeVersion to) { AddFeatures(SerializeVersion.V521, from, to); }
        public void Add530Features(SerializeVersion from, SerializeVersion to) { AddFeatures(SerializeVersion.V530, from, to); }
        public void Add531Features(SerializeVersion from, SerializeVersion to) { AddFeatures(SerializeVersion.V531, from, to); }
        public void Add532Features(SerializeVersion from, SerializeVersion to) { AddFeatures(SerializeVersion.V532, from, to); }
        public void Add533Features(SerializeVersion from, SerializeVersion to) { AddFeatures(SerializeVersion.V533, from, to); }
        public void Add534Features(SerializeVersion from, SerializeVersion to) { AddFeatures(SerializeVersion.V534, from, to); }
        public void Add540Features(SerializeVersion from, SerializeVersion to) { AddFeatures(SerializeVersion.V540, from, to); }
        public void Remove33Features(SerializeVersion from) { RemoveFeatures(SerializeVersion.V33x, from); }
        public void Remove40Features(SerializeVersion from) { RemoveFeatures(SerializeVersion.V400, from); }
        public void Remove41Features(SerializeVersion from) { RemoveFeatures(SerializeVersion.V410, from); }
        public void Remove42Features(SerializeVersion from) { RemoveFeatures(SerializeVersion.V420, from); }
        public void Remove50Features(SerializeVersion from) { RemoveFeatures(SerializeVersion.V500, from); }
        public void Remove501Features(SerializeVersion from) { RemoveFeatures(SerializeVersion.V501, from); }
        public void Remove502Features(SerializeVersion from) { RemoveFeatures(SerializeVersion.V502, from); }
        public void Remove510Features(SerializeVersion from) { RemoveFeatures(SerializeVersion.V510, from); }
        public void Remove511Features(SerializeVersion from) { RemoveFeatures(SerializeVersion.V511, from); }
        public void Remove520Features(SerializeVersion from) { RemoveFeatures(SerializeVersion.V520, from); }
        public void Remove521Features(SerializeVersion from) { RemoveFeatures(SerializeVersion.V521, from); }
        public void Remove530Features(SerializeVersion from) { RemoveFeatures(SerializeVersion.V530, from); }
        public void Remove531Features(SerializeVersion from) { RemoveFeatures(SerializeVersion.V531, from); }
        public void Remove532Features(SerializeVersion from) { RemoveFeatures(SerializeVersion.V532, from); }
        public void Remove533Features(SerializeVersion from) { RemoveFeatures(SerializeVersion.V533, from); }
        public void Remove534Features(SerializeVersion from) { RemoveFeatures(SerializeVersion.V534, from); }
        public void Remove540Features(SerializeVersion from) { RemoveFeatures(SerializeVersion.V540, from); }

        private void AddFeatures(SerializeVersion release, SerializeVersion from, SerializeVersion to)
        {
            foreach (FunctionBlockRss child in FunctionBlockList.Values.ToArray())
                child.AddFeatures(release, from, to);
            foreach (PortBase port in PortListRss.Values.ToArray())
                port.AddFeatures(release, from, to);
        }

        private void RemoveFeatures(SerializeVersion release, SerializeVersion from)
        {
            foreach (FunctionBlockRss child in FunctionBlockList.Values.ToArray())
                child.RemoveFeatures(release, from);
            foreach (PortBase port in PortListRss.Values.ToArray())
                port.RemoveFeatures(release, from);
        }

        #endregion

        #region ISerializeMfc

        /// <summary>
        /// The model block (all a controller needs), then, unless MFC only, the designer data of
        /// this block and of the blocks below it.
        /// </summary>
        public new void Serialize(SerializeMfc serializer, Stream stream)
        {
            base.Serialize(serializer, stream);
            if (!serializer.MFCONLY)
                SerializeDesigner(serializer, stream);
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            base.DeSerialize(serializer, stream);
            DeSerializeDesigner(serializer, stream);
        }

        private void SerializeDesigner(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            stream.Write(serializer.SerializeString(OriginalGuid));
            stream.Write(serializer.SerializeString(description));
            stream.Write(serializer.SerializeString(descriptionFormatted));
            stream.WriteByte(serializer.SerializeBoolToByte(CanChangeType));
            stream.WriteByte((byte)StatisticMode);
            stream.Write(serializer.SerializeInt(StatisticInterval));

            serializer.SerializeCount(stream, (uint)ModeInfoList.Count);
            foreach (ModeInfo mode in ModeInfoList.Values)
                mode.Serialize(serializer, stream);

            serializer.SerializeCount(stream, (uint)VisualizationBlocks.Count);
            foreach (VisualizationBlock block in VisualizationBlocks)
            {
                stream.Write(serializer.SerializeUshort((ushort)block.BlockType));
                block.Serialize(serializer, stream);
            }

            serializer.SerializeCount(stream, (uint)PortItems.Count);
            foreach (KeyValuePair<string, PortItem> item in PortItems)
            {
                stream.Write(serializer.SerializeString(item.Key));
                stream.Write(serializer.SerializeString(item.Value.FBGuid));
                stream.Write(serializer.SerializeUshort(item.Value.FBAddress));
            }
            serializer.SerializeCount(stream, (uint)ConnItems.Count);
            foreach (ConnItem item in ConnItems)
            {
                stream.Write(serializer.SerializeString(item.SourceFBGuid));
                stream.Write(serializer.SerializeUshort(item.SourceAddress));
                stream.WriteByte(item.SourcePortConID);
                stream.Write(serializer.SerializeString(item.SinkFBGuid));
                stream.Write(serializer.SerializeUshort(item.SinkAddress));
                stream.WriteByte(item.SinkPortConID);
            }
            serializer.SerializeCount(stream, (uint)CommentItems.Count);
            foreach (CommentItem item in CommentItems)
                stream.Write(serializer.SerializeString(item.Comment));

            serializer.SerializeCount(stream, (uint)PortListRss.Count);
            foreach (PortBase port in PortListRss.Values)
            {
                stream.Write(serializer.SerializeUshort(port.PortMfc.FBAddress));
                serializer.Serialize(stream, port);
            }

            foreach (FunctionBlockRss child in FunctionBlockList.Values)
                child.SerializeDesigner(serializer, stream);
        }

        private void DeSerializeDesigner(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("FunctionBlockRss: version not supported: " + version);
            OriginalGuid = serializer.DeSerializeString(stream);
            description = serializer.DeSerializeString(stream);
            descriptionFormatted = serializer.DeSerializeString(stream);
            CanChangeType = serializer.DeSerializeBool(stream);
            StatisticMode = (StatisticModes)stream.ReadByte();
            StatisticInterval = serializer.DeSerializeInt(stream);

            ModeInfoList.Clear();
            uint count = serializer.DeSerializeCount(stream);
            for (int i = 0; i < count; i++)
            {
                ModeInfo mode = new ModeInfo();
                mode.DeSerialize(serializer, stream);
                ModeInfoList.Add((byte)i, mode);
            }

            VisualizationBlocks.Clear();
            count = serializer.DeSerializeCount(stream);
            for (int i = 0; i < count; i++)
            {
                VisualizationBlock block = VisualizationBlock.Create(this, (VisualizationBlockTypes)serializer.DeSerializeUshort(stream));
                block.DeSerialize(serializer, stream);
                VisualizationBlocks.Add(block);
            }

            PortItems.Clear();
            count = serializer.DeSerializeCount(stream);
            for (int i = 0; i < count; i++)
            {
                string key = serializer.DeSerializeString(stream);
                PortItems[key] = new PortItem { FBGuid = serializer.DeSerializeString(stream), FBAddress = serializer.DeSerializeUshort(stream) };
            }
            ConnItems.Clear();
            count = serializer.DeSerializeCount(stream);
            for (int i = 0; i < count; i++)
            {
                ConnItems.Add(new ConnItem
                {
                    SourceFBGuid = serializer.DeSerializeString(stream),
                    SourceAddress = serializer.DeSerializeUshort(stream),
                    SourcePortConID = (byte)stream.ReadByte(),
                    SinkFBGuid = serializer.DeSerializeString(stream),
                    SinkAddress = serializer.DeSerializeUshort(stream),
                    SinkPortConID = (byte)stream.ReadByte()
                });
            }
            CommentItems.Clear();
            count = serializer.DeSerializeCount(stream);
            for (int i = 0; i < count; i++)
                CommentItems.Add(new CommentItem { Comment = serializer.DeSerializeString(stream) });

            count = serializer.DeSerializeCount(stream);
            for (int i = 0; i < count; i++)
            {
                ushort fbAddress = serializer.DeSerializeUshort(stream);
                PortBase port = FindPort(fbAddress) ?? CreatePortRss(FindFBAddress(fbAddress));
                if (port == null)
                    throw new InvalidDataException("FunctionBlockRss: no port at address " + fbAddress);
                serializer.DeSerialize(stream, port);
            }
            foreach (PortBaseMfc port in PortListMfc.Values)
            {
                if (FindPort(port.FBAddress) == null)
                    CreatePortRss(port);
            }

            foreach (FunctionBlockRss child in FunctionBlockList.Values)
                child.DeSerializeDesigner(serializer, stream);
        }

        private static PortBase CreatePortRss(PortBaseMfc port)
        {
            return port != null ? PortFactory.CreatePort(port) : null;
        }

        #endregion

        /// <summary>
        /// Disposes the port view models (and with them the model ports), then the model block.
        /// </summary>
        public override void Dispose()
        {
            foreach (PortBase port in PortListRss.Values.ToArray())
                port.Dispose();
            PortListRss.Clear();
            VisualizationBlocks.Clear();
            connectionOwners.Clear();
            base.Dispose();
            PropertyChanged = null;
        }
    }
}
