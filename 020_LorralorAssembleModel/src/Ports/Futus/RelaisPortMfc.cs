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
    /// Relay output of a module. A change of Current is written to the module at once; the
    /// polling writes it again (CheckOutputPort) and reads it back. Two relays of a module can be
    /// paired so only one of them is on (KombiPortModes.Only1Of2). After DelaySEC off the relay is
    /// switched on for RuntimeSEC (pump protection, AbsBaseMfc). With ManualModeIsActive the hand
    /// switch of the module wins over the logic.
    /// </summary>
    public class RelaisPortMfc : KombiPortBaseMfc, ITimedGetValue, IOutputPort, IAbsPortConfig, IManualModeMfc, IModbusPortConfig, ISerializeMfc
    {
        private const byte serVersion = 1;
        private readonly ModbusPortConfig _modbusConfig = new ModbusPortConfig();
        private AbsBaseMfc _absBase;
        private bool _manualModeIsActive;

        public RelaisPortMfc(AnyModulMfc parent, ushort iMAddress)
            : this(parent, iMAddress, PortTypes.Relais)
        {
        }

        public RelaisPortMfc(AnyModulMfc parent, ushort iMAddress, PortTypes portType)
            : base(parent, iMAddress, portType)
        {
            InitRelaisPortMfc();
        }

        public RelaisPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : this(fb, iFBAddress, PortTypes.Relais)
        {
        }

        public RelaisPortMfc(FunctionBlockMfc fb, ushort iFBAddress, PortTypes portType)
            : base(fb, iFBAddress, portType)
        {
            InitRelaisPortMfc();
        }

        private void InitRelaisPortMfc()
        {
            GetValueInterval = 100;
            Current = new PortConnector(this, 1, true, true, PortConnectorValueTypes.Boolean);
            Current.CanChangeLimits = false;
            Current.Value = Current.Min;
            ConnectorList.Add(Current);
            CanChangeConfig = true;
            if (Modul == null || Modul.ModulType != (byte)ModulTypeIndex.CPU)
                CanChangeKombiMode = true;
            _absBase = new AbsBaseMfc(this);
            _absBase.StateChanged += OnAbsStateChanged;
        }

        public ModbusPortConfig ModbusConfig
        {
            get { return _modbusConfig; }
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
        /// A relay is switched fully on.
        /// </summary>
        public double OnValue
        {
            get { return Current.Max; }
            set { }
        }

        private void OnAbsStateChanged(object sender)
        {
            AbsBase_StateChanged(_absBase, (DoubleN)Current.Max);
        }
        #endregion

        #region IManualModeMfc
        public bool ManualModeIsAvailable
        {
            get { return true; }
        }

        public bool ManualModeIsActive
        {
            get { return _manualModeIsActive; }
            set { _manualModeIsActive = value; }
        }

        /// <summary>
        /// While the hand switch holds the relay, its manual mode cannot be changed.
        /// </summary>
        public bool ManualModeIsConnected
        {
            get { return _manualModeIsActive && ManualModeStatus; }
        }

        /// <summary>
        /// Set by the driver: the module's hand switch is in manual.
        /// </summary>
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
            _absBase.Activate(FreigabeEuI);
            _absBase.OnOffChanged(!Current.Value.HasValueGT0);
        }

        public override void SchemaStopping()
        {
            base.SchemaStopping();
            _absBase.Deactivate();
        }

        public override void OnFreigabeChanged()
        {
            PortMonitorEnter();
            try
            {
                base.OnFreigabeChanged();
                _absBase.FreigabeAbs = FreigabeEuI;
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
                if (connector == Current)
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
            if (_absBase != null)
            {
                _absBase.StateChanged -= OnAbsStateChanged;
                _absBase.Dispose();
                _absBase = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// Version byte, delay and runtime of the protection, manual mode, then the kombi port.
        /// </summary>
        public new void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(serVersion);
            _absBase.Serialize(serializer, stream);
            stream.WriteByte(serializer.SerializeBoolToByte(_manualModeIsActive));
            base.Serialize(serializer, stream);
        }

        public new void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte v = (byte)stream.ReadByte();
            if (v != serVersion)
                throw new NotSupportedException("RelaisPortMfc: Version not supported: " + v.ToString());
            _absBase.DeSerialize(serializer, stream);
            _manualModeIsActive = serializer.DeSerializeBool(stream);
            base.DeSerialize(serializer, stream);
        }
    }
}
