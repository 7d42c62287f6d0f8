using System;
using System.IO;
using Lorralor.Assemble.Model.Communication.MBus;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Extensions
{
    /// <summary>
    /// An M-Bus meter: one connector (MultiInputs, ConID 32 + index) per value of Config, which
    /// the driver fills from the meter's records; Current is 100 after a read with values and 0
    /// otherwise. An answer in several telegrams is collected in MultiMessagePart.
    /// </summary>
    public class MBusPortMfc : BasicPortBaseMfc, ITimedGetValue, ISerializeMfc
    {
        private const byte serVersion = 1;
        private PortConnector[] _multiInputs = new PortConnector[0];

        public MBusPortConfig Config = new MBusPortConfig();

        /// <summary>The C field of the next request of a multi-telegram answer.</summary>
        public CFields MultiMessageNextCommand = CFields.CF5B;

        /// <summary>The telegrams of an answer received so far.</summary>
        public VariableDataResponse MultiMessagePart;

        public MBusPortMfc(AnyModulMfc parent, ushort iMAddress)
            : base(parent, iMAddress, PortTypes.MBus)
        {
            InitMBusPortMfc();
        }

        public MBusPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.MBus)
        {
            InitMBusPortMfc();
        }

        private void InitMBusPortMfc()
        {
            GetValueInterval = 60000;
            Current = new PortConnector(this, 1, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0d, 100d));
            ConnectorList.Add(Current);
        }

        public PortConnector[] MultiInputs
        {
            get { return _multiInputs; }
        }

        public void LoadMBusConfig(MBusPortConfig config)
        {
            PortMonitorEnter();
            try
            {
                Config = config;
                _multiInputs = ConfigConnectors.Replace(this, _multiInputs, config.Items.Length,
                    i => new PortConnector(this, (byte)(ConfigConnectors.FirstConID + i), false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 3, int.MinValue, int.MaxValue)));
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
            DisposeConnectors(_multiInputs);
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
                throw new NotSupportedException("MBusPortMfc: Version not supported: " + v.ToString());
            MBusPortConfig config = new MBusPortConfig();
            serializer.DeSerialize(stream, config);
            LoadMBusConfig(config);
            base.DeSerialize(serializer, stream);
        }
    }
}
