using System;
using System.IO;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Extensions
{
    /// <summary>
    /// A device with a protocol of its own: the driver sends Message, waits for an answer that
    /// starts with MessageAnswerBegin and is MessageAnswerLength bytes long, and cuts the values
    /// of Config out of it (one connector each, ConID 32 + index). In slave mode (an interface
    /// that only listens) Address finds the device in the answers. Current is on while answers
    /// come.
    /// </summary>
    public class CustomProtocolPortMfc : BasicPortBaseMfc, ITimedGetValue, ISerializeMfc
    {
        private const byte serVersion = 1;
        private PortConnector[] _connectors = new PortConnector[0];

        public CustomProtocolPortConfig Config = new CustomProtocolPortConfig();
        public CustomProtocolPortAddressItem Address = new CustomProtocolPortAddressItem();
        public string Message = string.Empty;
        public string MessageAnswerBegin = string.Empty;
        public int MessageAnswerLength;
        public byte Seperator = (byte)';';

        public CustomProtocolPortMfc(AnyModulMfc parent, ushort iMAddress)
            : base(parent, iMAddress, PortTypes.CustomProtocol)
        {
            InitCustomProtocolPortMfc();
        }

        public CustomProtocolPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.CustomProtocol)
        {
            InitCustomProtocolPortMfc();
        }

        private void InitCustomProtocolPortMfc()
        {
            GetValueInterval = 1000;
            Current = new PortConnector(this, 1, false, true, PortConnectorValueTypes.Boolean);
            ConnectorList.Add(Current);
        }

        /// <summary>
        /// The interface of the module only listens (address mode) instead of asking.
        /// </summary>
        public bool IsSlave
        {
            get { return Modul != null && Modul.ConnectionObject != null && Modul.ConnectionObject.GetBoolSetting(InterfaceSettingIndex.Custom1); }
        }

        public CustomProtocolMessage GetCustomWriteMessageBytes()
        {
            return new CustomProtocolMessage(Message);
        }

        public CustomProtocolMessage GetCustomReadMessageBytes()
        {
            return new CustomProtocolMessage(MessageAnswerBegin);
        }

        public void LoadCustomProtocolConfig(CustomProtocolPortConfig config)
        {
            PortMonitorEnter();
            try
            {
                Config = config;
                BuildConnectors();
            }
            finally
            {
                PortMonitorExit();
            }
        }

        private void BuildConnectors()
        {
            CustomProtocolPortConfigItem[] items = Config.Items;
            _connectors = ConfigConnectors.Replace(this, _connectors, items.Length, i =>
                items[i].Connector = new PortConnector(this, (byte)(ConfigConnectors.FirstConID + i), items[i].IsInput, items[i].IsOutput,
                    ConfigConnectors.Values(false, items[i].DecimalPlaces, items[i].Min, items[i].Max)));
        }

        public override void Dispose()
        {
            DisposeConnectors(_connectors);
            base.Dispose();
        }

        public new void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(serVersion);
            serializer.Serialize(stream, Config);
            serializer.Serialize(stream, Address);
            stream.Write(serializer.SerializeString(Message));
            stream.Write(serializer.SerializeString(MessageAnswerBegin));
            stream.Write(serializer.SerializeInt(MessageAnswerLength));
            stream.WriteByte(Seperator);
            base.Serialize(serializer, stream);
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte v = (byte)stream.ReadByte();
            if (v != serVersion)
                throw new NotSupportedException("CustomProtocolPortMfc: Version not supported: " + v.ToString());
            CustomProtocolPortConfig config = new CustomProtocolPortConfig();
            serializer.DeSerialize(stream, config);
            Config = config;
            serializer.DeSerialize(stream, Address);
            Message = serializer.DeSerializeString(stream);
            MessageAnswerBegin = serializer.DeSerializeString(stream);
            MessageAnswerLength = serializer.DeSerializeInt(stream);
            Seperator = (byte)stream.ReadByte();
            BuildConnectors();
            base.DeSerialize(serializer, stream);
        }
    }
}
