using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Communication.MQTT;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;
using Velvodor.MQTTBase;
using Velvodor.MQTTPorts;

namespace Lorralor.Assemble.Model.Ports.Extensions
{
    /// <summary>
    /// Values exchanged with an MQTT I/O device (MQTTIOPortTypes: SenML, ConOut, ConImp) on the
    /// broker of its module's MQTT interface: one connector 32 and up a value of each item of
    /// Config. Items the schema sends (IsInput) are published when their connector changes and all
    /// at the start; items it receives (IsOutput) are set from the broker. Current shows whether
    /// the device is connected.
    /// </summary>
    public class MQTTIOPortMfc : BasicPortBaseMfc, ITimedGetValue, ISerializeMfc
    {
        public const byte FirstConnector = 32;

        public PortConnector SubscribePath, PublishPath;
        public MQTTIOPortConfig Config = new MQTTIOPortConfig();

        private const byte SERIALIZE_VERSION = 1;
        private readonly List<Item> items = new List<Item>();
        private MQTTIODevice device;

        /// <summary>
        /// A connector as the device's item: values pass as invariant text, raw values divided by
        /// the item's divisor.
        /// </summary>
        private class Item : IMQTTIOItem
        {
            public PortConnector Connector;
            public MQTTIOPortConfigItem Spec;

            public string ItemName { get; set; }

            public ushort ItemCount { get { return 1; } }

            public MQTTIODataTypes ItemType { get { return Spec.ItemType; } }

            public string GetValue()
            {
                DoubleN value = Connector.Value;
                if (!value.HasValue)
                    return string.Empty;
                if (value.IsString || Spec.ItemType == MQTTIODataTypes.String)
                    return value.ToString(CultureInfo.InvariantCulture);
                if (Spec.ItemType == MQTTIODataTypes.Boolean)
                    return value.HasValueGT0 ? "true" : "false";
                return (value.Value * Math.Max(Spec.Divisor, 1u)).ToString(CultureInfo.InvariantCulture);
            }

            public void SetValue(string value)
            {
                double number;
                bool flag;
                if (Spec.ItemType == MQTTIODataTypes.String)
                    Connector.Value = new DoubleN(value ?? string.Empty);
                else if (bool.TryParse(value, out flag))
                    Connector.Value = flag ? Connector.Max : Connector.Min;
                else if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    Connector.Value = number / Math.Max(Spec.Divisor, 1u);
                else
                    Connector.Value = NullReasons.ConversionError;
            }

            public void CommunicationError()
            {
                Connector.Value = NullReasons.NotAvailable;
            }
        }

        public MQTTIOPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.MQTTIO)
        {
            CreateConnectors();
        }

        public MQTTIOPortMfc(AnyModulMfc modul, ushort iMAddress)
            : base(modul, iMAddress, PortTypes.MQTTIO)
        {
            CreateConnectors();
        }

        private void CreateConnectors()
        {
            Current = new PortConnector(this, 1, false, true, PortConnectorValueTypes.Boolean);
            Current.CanChangeLimits = false;
            SubscribePath = Path(11);
            PublishPath = Path(12);
            ConnectorList.Add(Current);
            ConnectorList.Add(SubscribePath);
            ConnectorList.Add(PublishPath);
        }

        private PortConnector Path(byte id)
        {
            var path = new PortConnector(this, id, false, false, PortConnectorValueTypes.String);
            path.Value = new DoubleN(string.Empty);
            path.Send2Flash = true;
            return path;
        }

        /// <summary>
        /// Takes the items of a configuration and makes their connectors.
        /// </summary>
        public void LoadMQTTIOConfig(MQTTIOPortConfig config)
        {
            Config = config;
            CreateItems();
        }

        private void CreateItems()
        {
            foreach (Item item in items)
            {
                PortConnector c = item.Connector;
                DisposeConnector(ref c);
            }
            items.Clear();
            foreach (MQTTIOPortConfigItem spec in Config.Items)
            {
                for (int i = 1; i <= Math.Max((int)spec.ItemCount, 1); i++)
                {
                    PortConnectorValues values = spec.ItemType == MQTTIODataTypes.String ? new PortConnectorValues(PortConnectorValueTypes.String)
                        : spec.ItemType == MQTTIODataTypes.Boolean ? new PortConnectorValues(PortConnectorValueTypes.Boolean)
                        : new PortConnectorValues(PortConnectorValueTypes.Number, spec.DecimalPlaces, spec.Min, spec.Max);
                    var connector = new PortConnector(this, (byte)(FirstConnector + items.Count), spec.IsInput, spec.IsOutput, values);
                    ConnectorList.Add(connector);
                    items.Add(new Item { Connector = connector, Spec = spec, ItemName = spec.ItemCount > 1 ? spec.ItemName + i.ToString() : spec.ItemName });
                }
            }
        }

        private MQTTIODevice CreateDevice()
        {
            switch ((MQTTIOPortTypes)ConfigType)
            {
                case MQTTIOPortTypes.SenML: return new MQTTHiveMQ();
                case MQTTIOPortTypes.ConOut: return new MQTTConOut();
                case MQTTIOPortTypes.ConImp: return new MQTTConImp();
                default: return null;
            }
        }

        /// <summary>
        /// The device starts once the module has its com port, when the port is initialized at
        /// the schema's start.
        /// </summary>
        public override void OnInitializePort()
        {
            base.OnInitializePort();
            if (device != null || FunctionBlock == null || !FunctionBlock.Schema.IsRunning)
                return;
            MQTTComPort comPort = Modul == null ? null : Modul.ComPort as MQTTComPort;
            device = comPort == null ? null : CreateDevice();
            if (device == null)
            {
                Current.Value = NullReasons.NotAvailable;
                return;
            }
            device.SubscribePath = SubscribePath.Value.ToString();
            device.PublishPath = PublishPath.Value.ToString();
            var inputs = new Dictionary<string, IMQTTIOItem>();
            var outputs = new Dictionary<string, IMQTTIOItem>();
            foreach (Item item in items)
            {
                if (item.Spec.IsOutput)
                    inputs[item.ItemName] = item;
                if (item.Spec.IsInput)
                    outputs[item.ItemName] = item;
            }
            device.InputProperties = inputs;
            device.OutputProperties = outputs;
            var infos = new MQTT_ClientInfos();
            infos.SetDevice(device);
            device.DataReceived += OnDataReceived;
            device.StatusChanged += OnDataReceived;
            device.SetClient(comPort.MqttConnectInfos, infos);
            device.SchemaStarted();
            device.SendAllItems();
        }

        public override void SchemaStopping()
        {
            base.SchemaStopping();
            StopDevice();
        }

        private void StopDevice()
        {
            MQTTIODevice stopping = device;
            device = null;
            if (stopping == null)
                return;
            stopping.DataReceived -= OnDataReceived;
            stopping.StatusChanged -= OnDataReceived;
            stopping.SchemaStopping();
            stopping.Dispose();
        }

        private void OnDataReceived(object sender, EventArgs e)
        {
            MQTTIODevice d = device;
            if (d != null && Current != null)
                Current.Value = d.IsConnected ? Current.Max : Current.Min;
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                MQTTIODevice d = device;
                if (d != null && connector.IsInput && FreigabeEuI)
                {
                    Item item = items.Find(i => i.Connector == connector);
                    if (item != null && item.Spec.IsInput)
                        d.SendItem(item);
                }
            }
            catch (Exception exc)
            {
                MsgMfc.SendCVCException(connector, exc);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        public override void Dispose()
        {
            StopDevice();
            Config = new MQTTIOPortConfig();
            CreateItems();
            DisposeConnector(ref SubscribePath);
            DisposeConnector(ref PublishPath);
            base.Dispose();
        }

        public new void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            serializer.Serialize(stream, Config);
            base.Serialize(serializer, stream);
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("MQTTIOPortMfc: Version not supported: " + version.ToString());
            Config = new MQTTIOPortConfig();
            serializer.DeSerialize(stream, Config);
            CreateItems();
            base.DeSerialize(serializer, stream);
        }
    }
}
