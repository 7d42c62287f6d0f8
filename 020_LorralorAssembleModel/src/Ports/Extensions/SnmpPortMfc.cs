using System;
using System.IO;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Extensions
{
    /// <summary>
    /// An SNMP agent: one connector per object of Config (ConID 32 + index).
    /// The driver reads the connectors on the timed reads; a connector the logic writes is sent
    /// at once. Current is 100 while the device answers.
    /// </summary>
    public class SnmpPortMfc : BasicPortBaseMfc, ITimedGetValue, ISerializeMfc
    {
        private const byte serVersion = 1;
        private PortConnector[] _connectors = new PortConnector[0];

        public SnmpPortConfig Config = new SnmpPortConfig();

        public SnmpPortMfc(AnyModulMfc parent, ushort iMAddress)
            : base(parent, iMAddress, PortTypes.Snmp)
        {
            InitSnmpPortMfc();
        }

        public SnmpPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Snmp)
        {
            InitSnmpPortMfc();
        }

        private void InitSnmpPortMfc()
        {
            GetValueInterval = 5000;
            Current = new PortConnector(this, 1, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0d, 100d));
            ConnectorList.Add(Current);
        }

        public void LoadSnmpConfig(SnmpPortConfig config)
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
            var items = Config.Items;
            _connectors = ConfigConnectors.Replace(this, _connectors, items.Length, i => new PortConnector(this, (byte)(ConfigConnectors.FirstConID + i), items[i].IsInput, items[i].IsOutput,
                ConfigConnectors.Values(items[i].ItemType == SnmpDataTypes.SMI_BOOLEAN, items[i].DecimalPlaces, items[i].Min, items[i].Max)));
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
                throw new NotSupportedException("SnmpPortMfc: Version not supported: " + v.ToString());
            SnmpPortConfig config = new SnmpPortConfig();
            serializer.DeSerialize(stream, config);
            Config = config;
            BuildConnectors();
            base.DeSerialize(serializer, stream);
        }
    }
}
