using System;
using System.IO;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Futus
{
    /// <summary>
    /// Analog input of a Futus module. ConfigType is the TemperaturePortType: a temperature
    /// sensor reads degrees (-50 to 200, one decimal) and adds the Kalibri offset; radiation,
    /// flow contact, pulse, resistance and heat meter inputs read their own ranges without
    /// offset. An alarm watches Current while the schema runs. Ports built on the function block
    /// get their module later (SetModul).
    /// </summary>
    public class TemperaturePortMfc : BasicPortBaseMfc, ITimedGetValue, ISerializeMfc, IAlarmBaseMfc, IInterruptMfc, IModbusPortConfig
    {
        public enum Connectors : byte
        {
            Current = 1,
            Kalibri = 7,
            InterruptActive = 9
        }

        protected AlarmBaseMfc _alarmBase;

        /// <summary>Calibration offset added to a sensor reading.</summary>
        public PortConnector Kalibri;

        private PortConnector _interruptActive;
        private readonly ModbusPortConfig _modbusConfig = new ModbusPortConfig();

        const byte serVersion = 1;

        public TemperaturePortMfc(AnyModulMfc parent, ushort iMAddress)
            : this(parent, iMAddress, PortTypes.Temperature)
        {
        }

        public TemperaturePortMfc(AnyModulMfc parent, ushort iMAddress, PortTypes portType)
            : base(parent, iMAddress, portType)
        {
            InitTemperaturePortMfc();
        }

        public TemperaturePortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : this(fb, iFBAddress, PortTypes.Temperature)
        {
        }

        public TemperaturePortMfc(FunctionBlockMfc fb, ushort iFBAddress, PortTypes portType)
            : base(fb, iFBAddress, portType)
        {
            InitTemperaturePortMfc();
        }

        private void InitTemperaturePortMfc()
        {
            GetValueInterval = 100;
            Current = new PortConnector(this, (byte)Connectors.Current, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 1, -50.0, 200.0));
            Current.CanChangeLimits = false;
            Current.CanSend2Flash = false;
            Kalibri = new PortConnector(this, (byte)Connectors.Kalibri, false, false, new PortConnectorValues(PortConnectorValueTypes.Number, 1, -10.0, 10.0));
            Kalibri.Value = 0.0;
            Kalibri.Send2Flash = true;
            Kalibri.CanChangeLimits = false;
            _interruptActive = new PortConnector(this, (byte)Connectors.InterruptActive, false, false, PortConnectorValueTypes.Number);
            _interruptActive.CanChangeLimits = false;
            _interruptActive.Send2Flash = true;
            _interruptActive.Value = 0;
            ConnectorList.Add(Current);
            ConnectorList.Add(Kalibri);
            ConnectorList.Add(_interruptActive);
            CanChangeConfig = true;
            _alarmBase = new AlarmBaseMfc(Current);
            ConfigType = (byte)TemperaturePortType.KTY10;
            ConfigChanged += OnConfigChanged;
        }

        public PortConnector InterruptActive
        {
            get { return _interruptActive; }
        }

        /// <summary>
        /// The register of the pin where the module is read through Modbus (PLC couplers).
        /// </summary>
        public ModbusPortConfig ModbusConfig
        {
            get { return _modbusConfig; }
        }

        public object GetAlarmBase()
        {
            return _alarmBase;
        }

        private void OnConfigChanged(object sender)
        {
            SetTypeProperties();
        }

        /// <summary>
        /// Sets range and decimals of Current for the configured input and offers Kalibri only for
        /// temperature sensors.
        /// </summary>
        protected virtual void SetTypeProperties()
        {
            if (TemperatureUtils.IsTemperatureSensor(ConfigType))
            {
                Current.SetValueTypeOrLimits(PortConnectorValueTypes.Number, -50, 200, 1, true);
                if (Kalibri != null && ConnectorList.FindConnectorByConID(Kalibri.ConID) == null)
                    ConnectorList.Add(Kalibri);
                return;
            }
            switch ((TemperaturePortType)ConfigType)
            {
                case TemperaturePortType.Strahlung:
                    Current.SetValueTypeOrLimits(PortConnectorValueTypes.Number, 0, 1400, 0, true);
                    break;
                case TemperaturePortType.Stroemung:
                    Current.SetValueTypeOrLimits(PortConnectorValueTypes.Boolean, 0, 100, 0, true);
                    break;
                case TemperaturePortType.Widerstand:
                    Current.SetValueTypeOrLimits(PortConnectorValueTypes.Number, 0, 100000, 0, true);
                    break;
                case TemperaturePortType.Impuls:
                case TemperaturePortType.Wmz:
                    Current.SetValueTypeOrLimits(PortConnectorValueTypes.Number, 0, int.MaxValue, 0, true);
                    break;
                default:
                    Current.SetValueTypeOrLimits(PortConnectorValueTypes.Number, -50, 200, 1, true);
                    break;
            }
            DisableKalibri();
        }

        /// <summary>
        /// The input has no calibration offset: Kalibri leaves the connector list.
        /// </summary>
        protected void DisableKalibri()
        {
            if (Kalibri != null)
            {
                Kalibri.Value = 0.0;
                ConnectorList.Remove(Kalibri);
            }
        }

        /// <summary>
        /// The input is never read by interrupt: InterruptActive is removed.
        /// </summary>
        protected void DisableInterrupt()
        {
            RemoveNewFeatureConnector(ref _interruptActive);
        }

        public override void SchemaStarted()
        {
            base.SchemaStarted();
            _alarmBase.Activate(Current.ValueType);
        }

        public override void SchemaStopping()
        {
            base.SchemaStopping();
            _alarmBase.Deactivate();
        }

        public override void OnFreigabeChanged()
        {
            PortMonitorEnter();
            try
            {
                base.OnFreigabeChanged();
                _alarmBase.OnFreigabeChanged();
            }
            finally
            {
                PortMonitorExit();
            }
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (connector == _interruptActive)
                    SetPortConfig();
                else if (connector != Kalibri && _alarmBase != null)
                    _alarmBase.ConnectorValueChanged(connector);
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
            if (_alarmBase != null)
            {
                _alarmBase.Dispose();
                _alarmBase = null;
            }
            DisposeConnector(ref Kalibri);
            DisposeConnector(ref _interruptActive);
            base.Dispose();
        }

        public new void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(serVersion);
            base.Serialize(serializer, stream);
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte v = (byte)stream.ReadByte();
            if (v != serVersion)
                throw new NotSupportedException("TemperaturePortMfc: Version not supported: " + v.ToString());
            base.DeSerialize(serializer, stream);
            SetTypeProperties();
        }
    }
}
