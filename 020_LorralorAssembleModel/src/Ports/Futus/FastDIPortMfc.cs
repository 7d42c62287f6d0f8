/*
 * Models a fast digital-input port with a numeric Current connector, an InterruptActive connector
 * when the schema version is above 19, and an alarm helper bound to Current. All four constructors
 * share one initialization routine, so the connectors and the alarm exist before any callback
 * runs. Schema start and stop switch the alarm on and off. Connector changes are handled under the
 * port monitor: InterruptActive changes push the port configuration, and other changes go to the
 * alarm. TimedGetValue is a countdown that only reads the module on some calls, and serialization
 * puts one version byte in front of the base data.
 */
using System;
using System.IO;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Communication.Wago;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Common;
using System.Net.Sockets;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Futus
{
    /// <summary>
    /// PortMaster
    /// </summary>
    public class FastDIPortMfc : BasicPortBaseMfc, ITimedGetValue, ISerializeMfc, IAlarmBaseMfc, IModbusPortConfig,IInterruptMfc
    {
        /// <summary>Connector IDs</summary>
        public enum Connectors : byte
        {
            /// <summary>Connector: Current</summary>
            Current = 1,

            /// <summary>Connector: Kalibri</summary>
            Kalibri = 7
        }

        /// <summary>Connector ID of InterruptActive</summary>
        const byte InterruptActiveConID = 9;

        /// <summary>
        /// Created from Current during initialization and set to null by Dispose, which is why
        /// ConnectorValueChanged checks it for null.
        /// </summary>
        protected AlarmBaseMfc _alarmBase;
        /// <summary>
        /// Created with the object, and no shown code replaces it, so ModbusConfig always hands out
        /// this same instance.
        /// </summary>
        private ModbusPortConfig m_ModbusConfig = new ModbusPortConfig();
        /// <summary>
        /// Serialize writes this as the first byte, and DeSerialize has to accept it, so raising it
        /// needs a matching case there.
        /// </summary>
        const byte serVersion = 1;


        /// <summary>Input/Output value</summary>
        public PortConnector Kalibri;

        /// <summary>
        /// Interrupt active flag
        /// </summary>
        public PortConnector _interruptActive;

        /// <summary>Contructor for create normal port by ADC-Parent</summary>
        /// <param name="parent">Parent-ADC-Modul</param>
        /// <param name="iMAddress">Portaddress in ADC-Module</param>
        /// <param name="portType">Port Type</param>
        public FastDIPortMfc(AnyModulMfc parent, ushort iMAddress, PortTypes portType)
            : base(parent, iMAddress, portType)
        {
            // Initialization runs after the base constructor because it reads
            // FunctionBlock.Schema.VersionNumber and adds to ConnectorList.
            InitFastDIPortMfc();
        }

        /// <summary>Contructor for create normal port by ADC-Parent</summary>
        /// <param name="parent">Parent-ADC-Modul</param>
        /// <param name="iMAddress">Port address in ADC-Module</param>
        public FastDIPortMfc(AnyModulMfc parent, ushort iMAddress)
            : base(parent, iMAddress, PortTypes.FastDI)
        {
            InitFastDIPortMfc();
        }

        /// <summary>Contructor for create normal port by Function Block</summary>
        /// <param name="fb">Parent Function Block</param>
        /// <param name="iFBAddress">Portaddress in FunctionBlock</param>
        public FastDIPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.FastDI)
        {
            InitFastDIPortMfc();
        }

        /// <summary>Contructor for create special function port by Function Block</summary>
        /// <param name="fb">Parent Function Block</param>
        /// <param name="iFBAddress">Portaddress in FunctionBlock</param>
        /// <param name="portType">Port Type</param>
        public FastDIPortMfc(FunctionBlockMfc fb, ushort iFBAddress, PortTypes portType)
            : base(fb, iFBAddress, portType)
        {
            InitFastDIPortMfc();
        }
        public ModbusPortConfig ModbusConfig
        {
            get
            {
                return m_ModbusConfig;
            }
        }

        /// <summary>Merker für interrupt aktiv / nicht aktiv bei Futus</summary>
        public PortConnector InterruptActive
        {
            get
            {
                return _interruptActive;
            }
        }

        /// <summary>
        /// Returned as object. After Dispose this is null.
        /// </summary>
        public object GetAlarmBase()
        {
            return _alarmBase;
        }

        private void InitFastDIPortMfc()
        {
            // This is the reload value for the TimedGetValue countdown. It is only reloaded when
            // that countdown has dropped below 2.
            this.GetValueInterval = 100;

            //Current: Port Input Data
            Current = new PortConnector(this, (byte)Connectors.Current, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, 100));
            Current.CanChangeLimits = false;
            Current.CanSend2Flash = false;

            // The same version test appears again below. Without it, ConnectorList would receive a
            // null InterruptActive on older schemas.
            if (FunctionBlock.Schema.VersionNumber > 19) //>4.2.0
            {
                InitInterruptActive();
            }

            // Current is added first, so the list order is Current and then InterruptActive when
            // it exists.
            ConnectorList.Add(Current);

            if (FunctionBlock.Schema.VersionNumber > 19) //>4.2.0
            {
                ConnectorList.Add(InterruptActive);
            }

            ConfigType = (byte)PortMfcTypes.Futus;

            CanChangeConfig = true;

            // The alarm is built last because it needs the Current connector, which must already
            // exist.
            _alarmBase = new AlarmBaseMfc(Current);
        }


        public override void SchemaStarted()
        {
            base.SchemaStarted();

            // Runs after the base start, and arms the alarm with the value type Current has at
            // that moment.
            _alarmBase.Activate(Current.ValueType);

        }

        public override void SchemaStopping()
        {
            base.SchemaStopping();

            _alarmBase.Deactivate();
        }

        public override void Dispose()
        {
            // The alarm is released and nulled before the base teardown, so later connector
            // changes skip the alarm.
            _alarmBase.Dispose();
            _alarmBase = null;

            DisposeConnector(ref _interruptActive);

            base.Dispose();
        }

        public override void OnFreigabeChanged()
        {
            // The finally block always releases the monitor, even when the base or the alarm
            // throws.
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

        /// <summary>
        /// Exceptions are reported through MsgMfc instead of being passed to the caller. The
        /// monitor is released in every case.
        /// </summary>
        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();

            try
            {
                base.ConnectorValueChanged(connector);

                if (connector != Kalibri)
                {

                    if (connector == _interruptActive)
                    {
                        // A change of the interrupt flag only pushes the port configuration; it
                        // never reaches the alarm.
                        SetPortConfig();
                    }
                    else
                    {
                        if (_alarmBase != null)
                            _alarmBase.ConnectorValueChanged(connector);
                    }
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

        /// <summary>Timed Update of Portvalue</summary>
        /// <returns>true, GetValue receive any value from modul</returns>
        public override bool TimedGetValue()
        {

            // Returns false without counting down when there is no module, the port is
            // unavailable, or FreigabeEIC is not set.
            if (Modul == null) return false;
            if (IsNotAvailable) return false;

            if (!FreigabeEIC) return false;

            bool result = false;

            // An interval below 1 turns timed reads off completely.
            if (GetValueInterval < 1)
                return result;

            // A read happens only when the count is below 2, and each read reloads the count with
            // the interval. With an interval of 100 on a non-Wago port, the count goes 100, then
            // 50, then 0, so every third call reads.
            if (_getTimedValueCount < 2)
            {
                _getTimedValueCount = GetValueInterval;
                result = GetPortValue();
            }
            else
            {
                // Calls that skip the read still report success.
                result = true;

                if (Modul.ComPort is WagoComPort || Modul.ComPort is WagoModbusComPort)
                {
                    // Wago ports step down by 25. With an interval of 100 the count goes 100, 75,
                    // 50, 25, 0, so every fifth call reads. A remainder smaller than the step,
                    // such as 5, is set to 1 so the next call reads.
                    if (_getTimedValueCount < 25) //Fastport of esto ModuleType::Wago
                    {
                        //kurz vor timeout
                        _getTimedValueCount = 1;
                    }
                    else
                    {
                        _getTimedValueCount -= 25;
                    }
                }
                else
                {
                    if (_getTimedValueCount < 50)
                    {
                        //kurz vor timeout
                        _getTimedValueCount = 1;
                    }
                    else
                    {
                        _getTimedValueCount -= 50;
                    }
                }

            }

            return result;

        }

        /// <summary>Creates the InterruptActive connector</summary>
        void InitInterruptActive()
        {
            // Uses connector ID 9, is stored to flash, and starts at 0, which counts as "interrupt
            // not active".
            _interruptActive = new PortConnector(this, InterruptActiveConID, false, false, PortConnectorValueTypes.Number);
            _interruptActive.CanChangeLimits = false;
            _interruptActive.Send2Flash = true;
            _interruptActive.Value = 0;
        }

        /// <summary>Sets Field in serialized file depending on version number (upgrade)</summary>
        /// <param name="version"></param>
        public override void SetSerializeCompatiblity(SerializeVersion version)
        {
            base.SetSerializeCompatiblity(version);

            // Files of V3 or older drop the connector. Newer files that lack it get it created and
            // appended after the existing connectors.
            if (version <= SerializeVersion.V3)
            {
                RemoveNewFeatureConnector(ref _interruptActive);
            }
            else if (InterruptActive == null)
            { //Connector not saved upto version 5.0.0, v5.1.5 InterruptActive is necessary

                InitInterruptActive();
                ConnectorList.Add(InterruptActive);
            }

        }

        /// <summary>Serializes Object into Stream</summary>
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(serVersion);

            base.Serialize(serializer, stream);

        }

        /// <summary>Deserializes Object from Stream</summary>
        /// <param name="serializer"></param>
        /// <param name="stream"></param>
        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // ReadByte returns -1 at the end of the stream, and casting that to byte gives 255, so
            // an empty stream ends in the NotSupportedException below.
            byte v = (byte)stream.ReadByte();

            switch (v)
            {
                case 1:

                    base.DeSerialize(serializer, stream);

                    break;

                default:
                    throw new NotSupportedException("Serialize Version Number invalid - Value:" + v.ToString());
            }
        }
    }
}
