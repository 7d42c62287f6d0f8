using System;
using System.IO;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Extensions
{
    /// <summary>
    /// An OPC XML-DA server: one connector per item of Config, an array item one per element
    /// (ConID 32 + index).
    /// The driver reads the connectors on the timed reads; a connector the logic writes is sent
    /// at once. Current is 100 while the device answers.
    /// </summary>
    public class OpcXmlPortMfc : BasicPortBaseMfc, ITimedGetValue, ISerializeMfc
    {
        private const byte serVersion = 1;
        private PortConnector[] _connectors = new PortConnector[0];

        public OpcXmlPortConfig Config = new OpcXmlPortConfig();

        public OpcXmlPortMfc(AnyModulMfc parent, ushort iMAddress)
            : base(parent, iMAddress, PortTypes.OpcXml)
        {
            InitOpcXmlPortMfc();
        }

        public OpcXmlPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.OpcXml)
        {
            InitOpcXmlPortMfc();
        }

        private void InitOpcXmlPortMfc()
        {
            GetValueInterval = 5000;
            Current = new PortConnector(this, 1, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0d, 100d));
            ConnectorList.Add(Current);
        }

        public void LoadOpcXmlConfig(OpcXmlPortConfig config)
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
            foreach (OpcXmlPortConfigItem item in Config.Items)
                item.Connectors = new PortConnector[Math.Max(1, (int)item.ItemCount)];
            _connectors = ConfigConnectors.Replace(this, _connectors, Config.ConnectorCount, i =>
            {
                int index;
                OpcXmlPortConfigItem item = Config.GetItemByConIndex(i, out index);
                return item.Connectors[index] = new PortConnector(this, (byte)(ConfigConnectors.FirstConID + i), item.IsInput, item.IsOutput,
                    ConfigConnectors.Values(item.ItemType == OpcXmlDataTypes.Boolean, item.DecimalPlaces, item.Min, item.Max));
            });
        }

        public override bool GetPortValue()
        {
            return ConfigConnectors.Read(this, _connectors);
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (connector.ConID >= ConfigConnectors.FirstConID && connector.IsInput && FreigabeEuI)
                    SetPortValue(connector);
            }
            catch (Exception ex)
            {
                MsgMfc.SendCVCException(connector, ex);
            }
            finally
            {
                PortMonitorExit();
            }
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
            base.Serialize(serializer, stream);
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte v = (byte)stream.ReadByte();
            if (v != serVersion)
                throw new NotSupportedException("OpcXmlPortMfc: Version not supported: " + v.ToString());
            OpcXmlPortConfig config = new OpcXmlPortConfig();
            serializer.DeSerialize(stream, config);
            Config = config;
            BuildConnectors();
            base.DeSerialize(serializer, stream);
        }
    }
}
