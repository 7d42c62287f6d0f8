using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Futus
{
    /// <summary>
    /// Universal analog pin of a module; ConfigType is the AnalogPortType. The inputs read 0-10 V,
    /// 4-20 mA, PWM, a flow contact or pulses (with the counter connectors Total, TotStart and
    /// Reset, which the driver keeps); the outputs (Ausgang_*) write Current to the module as soon
    /// as it changes, with the pump protection of IAbsPortConfig and the module's hand switch.
    /// </summary>
    public class AnalogPortMfc : BasicPortBaseMfc, ITimedGetValue, IOutputPort, IAbsPortConfig, IManualModeMfc, IModbusPortConfig, ISerializeMfc
    {
        public enum Connectors : byte
        {
            Current = 1,
            Total = 11,
            TotStart = 16,
            Reset = 19
        }

        private const byte serVersion = 1;
        private readonly ModbusPortConfig _modbusConfig = new ModbusPortConfig();
        private AbsBaseMfc _absBase;
        private double _onValue = 100;
        private bool _manualModeIsActive;

        /// <summary>Counted pulses, kept by the driver.</summary>
        public PortConnector Total;

        /// <summary>Module counter at the last reading.</summary>
        public PortConnector TotStart;

        /// <summary>Set to Max to restart Total.</summary>
        public PortConnector Reset;

        /// <summary>The module counter was reset; the next reading starts Total again.</summary>
        public bool Resetted;

        public AnalogPortMfc(AnyModulMfc parent, ushort iMAddress)
            : base(parent, iMAddress, PortTypes.Analog)
        {
            InitAnalogPortMfc();
        }

        public AnalogPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Analog)
        {
            InitAnalogPortMfc();
        }

        private void InitAnalogPortMfc()
        {
            GetValueInterval = 100;
            Current = new PortConnector(this, (byte)Connectors.Current, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 1, 0d, 10d));
            Current.CanChangeLimits = false;
            Total = new PortConnector(this, (byte)Connectors.Total, false, false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0d, int.MaxValue));
            Total.Send2Flash = true;
            TotStart = new PortConnector(this, (byte)Connectors.TotStart, false, false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0d, int.MaxValue));
            TotStart.Send2Flash = true;
            Reset = new PortConnector(this, (byte)Connectors.Reset, false, false, PortConnectorValueTypes.Boolean);
            Reset.Value = Reset.Min;
            ConnectorList.Add(Current);
            CanChangeConfig = true;
            _absBase = new AbsBaseMfc(this);
            _absBase.StateChanged += OnAbsStateChanged;
            ConfigType = (byte)AnalogPortType.Eingang_010V;
            ConfigChanged += OnConfigChanged;
            AddConfigChangedFbHandler(OnConfigChanged);
            SetTypeProperties();
        }

        public ModbusPortConfig ModbusConfig
        {
            get { return _modbusConfig; }
        }

        public bool IsOutput
        {
            get
            {
                return ConfigType == (byte)AnalogPortType.Ausgang_010V || ConfigType == (byte)AnalogPortType.Ausgang_420MA
                    || ConfigType == (byte)AnalogPortType.Ausgang_PWM;
            }
        }

        private void OnConfigChanged(object sender)
        {
            SetTypeProperties();
        }

        /// <summary>
        /// Direction and range of Current for the configured type; the counter connectors are
        /// listed only for pulse inputs.
        /// </summary>
        private void SetTypeProperties()
        {
            Current.IsInput = IsOutput;
            Current.IsOutput = !IsOutput;
            switch ((AnalogPortType)ConfigType)
            {
                case AnalogPortType.Eingang_420MA:
                case AnalogPortType.Ausgang_420MA:
                    Current.SetValueTypeOrLimits(PortConnectorValueTypes.Number, 4d, 20d, 1, true);
                    break;
                case AnalogPortType.Eingang_PWM:
                case AnalogPortType.Ausgang_PWM:
                    Current.SetValueTypeOrLimits(PortConnectorValueTypes.Number, 0d, 100d, 0, true);
                    break;
                case AnalogPortType.Eingang_Stroemung:
                    Current.SetValueTypeOrLimits(PortConnectorValueTypes.Boolean, 0d, 100d, 0, true);
                    break;
                case AnalogPortType.Eingang_Impuls:
                    Current.SetValueTypeOrLimits(PortConnectorValueTypes.Number, 0d, int.MaxValue, 0, true);
                    break;
                default:
                    Current.SetValueTypeOrLimits(PortConnectorValueTypes.Number, 0d, 10d, 1, true);
                    break;
            }
            bool impuls = ConfigType == (byte)AnalogPortType.Eingang_Impuls;
            foreach (PortConnector connector in new[] { Total, TotStart, Reset })
            {
                bool listed = ConnectorList.FindConnectorByConID(connector.ConID) != null;
                if (impuls && !listed)
                    ConnectorList.Add(connector);
                else if (!impuls && listed)
                    ConnectorList.Remove(connector);
            }
        }

        #region IAbsPortConfig
        public uint DelaySEC
        {
            get { return _absBase.DelaySEC; }
            set { _absBase.DelaySEC = value; }
        }

        public uint RuntimeSEC
        {
            get { return _absBase.RuntimeSEC; }
            set { _absBase.RuntimeSEC = value; }
        }

        /// <summary>
        /// The output value while the protection runs.
        /// </summary>
        public double OnValue
        {
            get { return _onValue; }
            set { _onValue = value; }
        }

        private void OnAbsStateChanged(object sender)
        {
            AbsBase_StateChanged(_absBase, (DoubleN)_onValue);
        }
        #endregion

        #region IManualModeMfc
        public bool ManualModeIsAvailable
        {
            get { return IsOutput; }
        }

        public bool ManualModeIsActive
        {
            get { return _manualModeIsActive; }
            set { _manualModeIsActive = value; }
        }

        public bool ManualModeIsConnected
        {
            get { return _manualModeIsActive && ManualModeStatus; }
        }

        public bool ManualModeStatus { get; set; }

        public void Input2Current()
        {
            if (_manualModeIsActive && ManualModeStatus && Current.PinValue.HasValue)
                Current.Value = Current.PinValue;
        }
        #endregion

        public override void SchemaStarted()
        {
            base.SchemaStarted();
            if (IsOutput)
            {
                _absBase.Activate(FreigabeEuI);
                _absBase.OnOffChanged(!Current.Value.HasValueGT0);
            }
        }

        public override void SchemaStopping()
        {
            base.SchemaStopping();
            _absBase.Deactivate();
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (connector == Current && IsOutput)
                {
                    _absBase.OnOffChanged(!Current.Value.HasValueGT0);
                    SetPortValue();
                }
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
            ConfigChanged -= OnConfigChanged;
            RemoveConfigChangedFbHandler(OnConfigChanged);
            if (_absBase != null)
            {
                _absBase.StateChanged -= OnAbsStateChanged;
                _absBase.Dispose();
                _absBase = null;
            }
            DisposeConnector(ref Total);
            DisposeConnector(ref TotStart);
            DisposeConnector(ref Reset);
            base.Dispose();
        }

        public new void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(serVersion);
            _absBase.Serialize(serializer, stream);
            stream.Write(serializer.SerializeDouble(_onValue));
            stream.WriteByte(serializer.SerializeBoolToByte(_manualModeIsActive));
            base.Serialize(serializer, stream);
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte v = (byte)stream.ReadByte();
            if (v != serVersion)
                throw new NotSupportedException("AnalogPortMfc: Version not supported: " + v.ToString());
            _absBase.DeSerialize(serializer, stream);
            _onValue = serializer.DeSerializeDouble(stream);
            _manualModeIsActive = serializer.DeSerializeBool(stream);
            base.DeSerialize(serializer, stream);
        }
    }
}
