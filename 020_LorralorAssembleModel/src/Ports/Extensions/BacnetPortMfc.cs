using System;
using System.IO;
using Lorralor.Assemble.Model.Communication.Bacnet;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Extensions
{
    public enum BacnetConnectors : byte
    {
        Current = 1,
        Channel0 = 32
    }

    /// <summary>
    /// A BACnet device: one connector (BacnetAnalogIoTagMFC) per object of Config. The driver
    /// writes the values it receives to the tag of the object (GetIoTag); Current shows whether
    /// the device answers (100) or reported an error (0).
    /// </summary>
    public class BacnetPortMfc : BasicPortBaseMfc, ITimedGetValue, ISerializeMfc
    {
        /// <summary>
        /// The connector of one BACnet object.
        /// </summary>
        public class BacnetAnalogIoTagMFC : PortConnector
        {
            private readonly BacnetPortConfigItem _item;

            public BacnetAnalogIoTagMFC(BacnetPortMfc port, byte conId, BacnetPortConfigItem item)
                : base(port, conId, item.IsOutput, item.IsInput, ConfigConnectors.Values(item.IsBoolean, item.DecimalPlaces, item.Min, item.Max))
            {
                _item = item;
            }

            public BacnetPortConfigItem GetConfigItem()
            {
                return _item;
            }
        }

        private const byte serVersion = 1;
        private PortConnector[] _connectors = new PortConnector[0];

        public BacnetPortConfig Config = new BacnetPortConfig();

        public BacnetPortMfc(AnyModulMfc parent, ushort iMAddress)
            : base(parent, iMAddress, PortTypes.Bacnet)
        {
            InitBacnetPortMfc();
        }

        public BacnetPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Bacnet)
        {
            InitBacnetPortMfc();
        }

        private void InitBacnetPortMfc()
        {
            GetValueInterval = 5000;
            Current = new PortConnector(this, (byte)BacnetConnectors.Current, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0d, 100d));
            ConnectorList.Add(Current);
        }

        public void LoadBacnetConfig(BacnetPortConfig config)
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
            BacnetPortConfigItem[] items = Config.Items;
            _connectors = ConfigConnectors.Replace(this, _connectors, items.Length, i => new BacnetAnalogIoTagMFC(this, (byte)((byte)BacnetConnectors.Channel0 + i), items[i]));
        }

        /// <summary>
        /// The tag of an object of this device, or null.
        /// </summary>
        public BacnetAnalogIoTagMFC GetIoTag(BacnetObjectType objectType, uint objectId)
        {
            foreach (PortConnector connector in _connectors)
            {
                BacnetAnalogIoTagMFC tag = (BacnetAnalogIoTagMFC)connector;
                if (tag.GetConfigItem().ObjectType == objectType && tag.GetConfigItem().ObjectID == objectId)
                    return tag;
            }
            return null;
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (connector is BacnetAnalogIoTagMFC && connector.IsInput && FreigabeEuI)
                    SetPortValue(connector);
            }
            catch (Exception ex)
            {
                Communication.MsgMfc.SendCVCException(connector, ex);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        public override void SetSerializeCompatiblity(SerializeVersion version)
        {
            base.SetSerializeCompatiblity(version);
            Config.SetSerializeCompatiblity(version);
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
                throw new NotSupportedException("BacnetPortMfc: Version not supported: " + v.ToString());
            BacnetPortConfig config = new BacnetPortConfig();
            serializer.DeSerialize(stream, config);
            Config = config;
            BuildConnectors();
            base.DeSerialize(serializer, stream);
        }
    }
}
