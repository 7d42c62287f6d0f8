using System;
using System.IO;
using System.Linq;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Wago
{
    /// <summary>
    /// A DALI gear, group, scene or broadcast (ConfigType is the DaliPortType, MAddress the DALI
    /// address) behind a DALI master: the command connectors (dim, switch, step, percentage,
    /// scene) are sent when they change; level, state and lamp error are read back. An individual
    /// port (type 4) has one connector per command of Config; the RGB actor reports its colour in
    /// MultiInputs[0]. Current is 100 after a command went through.
    /// </summary>
    public class DaliPortMfc : BasicPortBaseMfc, ITimedGetValue, ISerializeMfc
    {
        public enum Connectors : byte
        {
            Current = 1,
            Value = 11,
            State = 12,
            Error = 13,
            OnDimmUp = 14,
            OffDimmDown = 15,
            OnOff = 16,
            OnAndStepUp = 17,
            StepDownAndOff = 18,
            Percentage = 19,
            Switch = 20,
            Color = 21
        }

        private const byte serVersion = 1;
        private PortConnector[] _commands = new PortConnector[0];
        private PortConnector[] _configConnectors = new PortConnector[0];

        public DaliPortConfig Config = new DaliPortConfig();
        public PortConnector Value, State, Error;
        public PortConnector[] MultiInputs = new PortConnector[0];

        public DaliPortMfc(AnyModulMfc parent, ushort iMAddress)
            : base(parent, iMAddress, PortTypes.WagoDali)
        {
            InitDaliPortMfc();
        }

        public DaliPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.WagoDali)
        {
            InitDaliPortMfc();
        }

        private void InitDaliPortMfc()
        {
            GetValueInterval = 5000;
            Current = new PortConnector(this, (byte)Connectors.Current, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0d, 100d));
            Value = new PortConnector(this, (byte)Connectors.Value, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0d, 254d));
            State = new PortConnector(this, (byte)Connectors.State, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0d, 255d));
            Error = new PortConnector(this, (byte)Connectors.Error, false, true, PortConnectorValueTypes.Boolean);
            foreach (PortConnector connector in new[] { Current, Value, State, Error })
                ConnectorList.Add(connector);
            _commands = ConfigConnectors.Replace(this, _commands, 6, i => new PortConnector(this, (byte)((byte)Connectors.OnDimmUp + i), true, false,
                (byte)Connectors.OnDimmUp + i == (byte)Connectors.Percentage ? new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0d, 254d) : new PortConnectorValues(PortConnectorValueTypes.Boolean)));
            MultiInputs = new[] { new PortConnector(this, (byte)Connectors.Color, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0d, int.MaxValue)) };
            ConnectorList.Add(MultiInputs[0]);
            CanChangeConfig = true;
        }

        public void LoadDaliConfig(DaliPortConfig config)
        {
            PortMonitorEnter();
            try
            {
                Config = config;
                _configConnectors = ConfigConnectors.Replace(this, _configConnectors, config.Items.Length,
                    i => new PortConnector(this, (byte)(ConfigConnectors.FirstConID + i), true, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0d, 254d)));
            }
            finally
            {
                PortMonitorExit();
            }
        }

        public override bool GetPortValue()
        {
            return ConfigConnectors.Read(this, new[] { Value, State, Error }.Concat(_configConnectors).ToArray());
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (connector.IsInput && FreigabeEuI)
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
            DisposeConnectors(_commands);
            DisposeConnectors(_configConnectors);
            DisposeConnectors(MultiInputs);
            DisposeConnectors(new[] { Value, State, Error });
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
                throw new NotSupportedException("DaliPortMfc: Version not supported: " + v.ToString());
            DaliPortConfig config = new DaliPortConfig();
            serializer.DeSerialize(stream, config);
            LoadDaliConfig(config);
            base.DeSerialize(serializer, stream);
        }
    }
}
