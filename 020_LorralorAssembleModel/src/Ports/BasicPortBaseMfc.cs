/*
 * Represents a port that is bound to a hardware or bus module and reads or writes its value
 * through command objects. Its state covers the module assignment, error counters, heartbeat and
 * refresh counters. Reads, writes and config commands first check the enable flags and
 * availability, run a command, then pass its ResultInfo to CheckResult, which counts consecutive
 * failures against the schema's ErrorLimit until the port is disabled. ReActivate and
 * ReActivateByInterval bring a disabled port back. Serialization writes a version byte first, and
 * that byte decides which fields follow and how the module reference is rebuilt on read.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Lorralor.Assemble.Model.Commands;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Ports.Futus;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Communication.Interfaces;

namespace Lorralor.Assemble.Model.Ports
{
    public abstract class BasicPortBaseMfc : PortBaseMfc, ISerializeMfc, IDisposable
    {
        #region Konstruktoren

        /// <summary>
        /// Used when the port belongs to a function block; MAddress starts at UInt16.MaxValue,
        /// which this class uses to mean "no module slot".
        /// </summary>
        public BasicPortBaseMfc(FunctionBlockMfc fb, ushort iFBAddress, PortTypes portType)
            : base(fb, iFBAddress, portType)
        {
            // Computed right after the base constructor, which has already set PortType.
            _assignablePortType = GetAssignablePortType();
            MAddress = UInt16.MaxValue;
        }

        /// <summary>
        /// Used when the port is created for a module: the base gets no function block, FBAddress
        /// becomes UInt16.MaxValue, and the function block is taken from the module's schema before
        /// SetModul registers the port with it.
        /// </summary>
        public BasicPortBaseMfc(AnyModulMfc modul, ushort iMAddress, PortTypes portType)
            : base(null, 0, portType)
        {
            _assignablePortType = GetAssignablePortType();
            FBAddress = UInt16.MaxValue;
            FunctionBlock = modul.Schema.FunctionBlock;
            // SetModul needs FunctionBlock to be set, because it registers the port with
            // FunctionBlock.Schema.
            SetModul(modul, iMAddress);
            // Only module types 71 and 72 get the TempModulAddress/TempMAddress split computed by
            // GetFixedModulAddress.
            if (modul.ModulType == 71 || modul.ModulType == 72)
                GetFixedModulAddress();
        }
        #endregion

        #region Serialization

        public override void SetSerializeCompatiblity(SerializeVersion version)
        {
            base.SetSerializeCompatiblity(version);

            // Maps the target format to the port record version that Serialize writes. V312 gives
            // 1, V32x and V33x give 2, and anything newer gives 4. Version 3 is read by
            // DeSerialize but never chosen here.
            switch (version)
            {
                case SerializeVersion.V312:
                    _serV = 1;
                    break;
                case SerializeVersion.V32x:
                case SerializeVersion.V33x:
                    _serV = 2;
                    break;
                default: // 4.0xx
                    _serV = 4;
                    break;
            }
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // The version byte comes first so that DeSerialize can pick the matching layout before
            // it reads the base data.
            stream.WriteByte(_serV);

            base.Serialize(serializer, stream);

            // In copy mode the module reference is neither written nor read, so a copied port
            // keeps the module it already has.
            if (serializer.COPYMODE == false)
            {
                // A port not yet assigned to a module stores the ID that no module has
                // (address and interface UInt16.MaxValue), as version 1 rebuilds it.
                if (_serV > 1)
                {
                    // A module ID has the form address * 100000 + interface ID, the same formula
                    // version 1 uses when it reads. For example, address 3 on interface 12 gives
                    // 300012, and the unassigned ID is 65535 * 100000 + 65535 = 6553565535.
                    stream.Write(serializer.SerializeUlong(Modul == null ? UInt16.MaxValue * 100000ul + UInt16.MaxValue : Modul.ID));
                }
                else
                {
                    // Version 1 keeps only the module address as a count; DeSerialize rebuilds the
                    // interface part from the port type.
                    ushort mid = Modul == null ? UInt16.MaxValue : (ushort)Modul.Address;
                    serializer.SerializeCount(stream, (UInt32)mid); // Nur zur Kompatibilität bis V3.12
                }
            }
            // ClearAtError and HeartBeat exist only in records above version 2.
            if (_serV > 2)
            {
                stream.WriteByte(serializer.SerializeBoolToByte(ClearAtError));
                stream.Write(serializer.SerializeUshort(HeartBeat));
            }
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // The byte read here must be the first byte Serialize wrote; any value other than 1 to
            // 4 raises NotSupportedException after only that byte has been consumed.
            byte version = (byte)stream.ReadByte();

            switch (version)
            {
                case 4:
                    {
                        base.DeSerialize(serializer, stream);

                        if (serializer.COPYMODE == false)
                        {
                            ulong mid = serializer.DeSerializeULong(stream);
                            // If FindModul returns null, SetModul only detaches the port from its
                            // current module and keeps the MAddress value.
                            AnyModulMfc modul = FunctionBlock.Schema.FindModul(mid);
                            SetModul(modul, this.MAddress);
                        }
                        ClearAtError = serializer.DeSerializeBool(stream);
                        HeartBeat = serializer.DeSerializeUshort(stream);
                        // Recomputed after reading because the base data may have changed PortType
                        // or ConfigType.
                        _assignablePortType = GetAssignablePortType();
                        break;
                    }
                // Version 3 has ClearAtError but no HeartBeat, so HeartBeat keeps its current
                // value.
                case 3:
                    {
                        base.DeSerialize(serializer, stream);

                        if (serializer.COPYMODE == false)
                        {
                            ulong mid = serializer.DeSerializeULong(stream);
                            SetModul(FunctionBlock.Schema.FindModul(mid), this.MAddress);
                        }
                        ClearAtError = serializer.DeSerializeBool(stream);
                        break;
                    }
                // Version 2 stores the full module ID but neither ClearAtError nor HeartBeat.
                case 2:
                    {
                        base.DeSerialize(serializer, stream);

                        if (serializer.COPYMODE == false)
                        {
                            ulong mid = serializer.DeSerializeULong(stream);
                            SetModul(FunctionBlock.Schema.FindModul(mid), this.MAddress);
                        }
                        break;
                    }
                case 1:
                    {
                        base.DeSerialize(serializer, stream);

                        if (serializer.COPYMODE == false)
                        {
                            // Only the module address is stored; the interface is picked from the
                            // port type below.
                            ushort modAdr = (ushort)serializer.DeSerializeCount(stream);
                            CommunicationInterface comIface = null;

                            // Picks the schema interface that serves this kind of port. For KNX,
                            // KNXIP is tried before KNXTinySerial, and for Modbus, ModbusRTU is
                            // tried before ModbusIP.
                            switch (this.PortType)
                            {
                                case PortTypes.MBus:
                                    comIface = FunctionBlock.Schema.Interfaces.FindType(CommunicationInterfaceTypes.MBus);
                                    break;
                                case PortTypes.KNXIn:
                                case PortTypes.KNXOut:
                                    comIface = FunctionBlock.Schema.Interfaces.FindType(CommunicationInterfaceTypes.KNXIP);
                                    if (comIface == null)
                                        comIface = FunctionBlock.Schema.Interfaces.FindType(CommunicationInterfaceTypes.KNXTinySerial);
                                    break;
                                case PortTypes.Modbus:
                                    comIface = FunctionBlock.Schema.Interfaces.FindType(CommunicationInterfaceTypes.ModbusRTU);
                                    if (comIface == null)
                                        comIface = FunctionBlock.Schema.Interfaces.FindType(CommunicationInterfaceTypes.ModbusIP);
                                    break;
                                case PortTypes.Bacnet:
                                    comIface = FunctionBlock.Schema.Interfaces.FindType(CommunicationInterfaceTypes.BacnetIP);
                                    break;
                                case PortTypes.Codesys:
                                    comIface = FunctionBlock.Schema.Interfaces.FindType(CommunicationInterfaceTypes.Codesys);
                                    break;
                                case PortTypes.OpcXml:
                                    comIface = FunctionBlock.Schema.Interfaces.FindType(CommunicationInterfaceTypes.OpcXml);
                                    break;
                                case PortTypes.Snmp:
                                    comIface = FunctionBlock.Schema.Interfaces.FindType(CommunicationInterfaceTypes.Snmp);
                                    break;
                                case PortTypes.Nayax:
                                    comIface = FunctionBlock.Schema.Interfaces.FindType(CommunicationInterfaceTypes.NayaxRS232);
                                    break;
                                case PortTypes.Smi:
                                    comIface = FunctionBlock.Schema.Interfaces.FindType(CommunicationInterfaceTypes.SmiRS485);
                                    break;
                                case PortTypes.Enocean:
                                    comIface = FunctionBlock.Schema.Interfaces.FindType(CommunicationInterfaceTypes.EnoceanESP3);
                                    break;
                                case PortTypes.OCPPClient:
                                    comIface = FunctionBlock.Schema.Interfaces.FindType(CommunicationInterfaceTypes.OCPP);
                                    break;
                                case PortTypes.MQTT:
                                case PortTypes.MQTTIO:
                                    comIface = FunctionBlock.Schema.Interfaces.FindType(CommunicationInterfaceTypes.MQTT);
                                    break;
                                // All of these local I/O port types map to the Futus interface.
                                case PortTypes.Impuls:
                                case PortTypes.Analog:
                                case PortTypes.Phase:
                                case PortTypes.Relais:
                                case PortTypes.Temperature:
                                case PortTypes.Thermo:
                                case PortTypes.CpuPID:
                                case PortTypes.Mixing:
                                case PortTypes.CpuPID010V:
                                case PortTypes.TimeRelais:
                                case PortTypes.TimePhase:
                                case PortTypes.RaumTA:
                                case PortTypes.Wmz:
                                case PortTypes.Mixing2:
                                case PortTypes.TemperatureCustom:
                                    comIface = FunctionBlock.Schema.Interfaces.FindType(CommunicationInterfaceTypes.Futus);
                                    break;
                            }

                            // Without a matching interface, the lookup uses the unassigned module
                            // ID. Example: address 4 with interface ID 2 looks up 400002.
                            if (comIface == null)
                                SetModul(FunctionBlock.Schema.FindModul(UInt16.MaxValue * 100000ul + UInt16.MaxValue), this.MAddress);
                            else
                                SetModul(FunctionBlock.Schema.FindModul(modAdr * 100000ul + comIface.ID), this.MAddress);
                        }
                        break;
                    }
                default:
                    throw new NotSupportedException("Unknown Port Serialization Version: " + version.ToString());
            }
        }
        #endregion

        #region Eigenschaften / Identifikation

        /// <summary>
        /// Holt die Kombination vom Modultyp, Firmwaretyp und Modul-AddressOffset. 
        /// Wird bei Jobs benötigt.
        /// </summary>
        public ulong TempModulAddress
        {
            set
            {
                // Set by GetFixedModulAddress for module types 71 and 72; anything outside the
                // handled ranges gets UInt16.MaxValue.
                _tempModulAdr = value;
            }
            get
            {
                return _tempModulAdr;
            }
        }

        /// <summary>
        /// Holt den Correcte Modul AddressOffset für den TempModulAdress aufbau.
        /// Wird bei den Jobs querys verwendet
        /// </summary>
        private ulong _tempModulAdr = UInt16.MaxValue;

        public ushort TempMAddress
        {
            set
            {
                _tempMAddress = value;
            }
            get
            {
                return _tempMAddress;
            }
        }

        /// <summary>
        /// Holt den Correcten MAdress für den TempModulAdress aufbau.
        /// </summary>
        private ushort _tempMAddress = UInt16.MaxValue;

        /// <summary>
        /// Startet das Monitorwerk eines Ports.
        /// </summary>
        public override void PortMonitorEnter()
        {
            // When the module has a connection object whose ProzessAbbildLock is false, all ports
            // on that connection share the connection's lock object; otherwise the port falls back
            // to the base class's own lock.
            if (_modul != null && _modul.ConnectionObject != null && _modul.ConnectionObject.ProzessAbbildLock == false)
                MonitorExt.Enter2(_modul.ConnectionObject.LockObject, this);
            else
                base.PortMonitorEnter();
        }

        public override bool PortMonitorTryEnter(int timeout)
        {
            // Uses the same test as PortMonitorEnter, so a successful try holds the same lock that
            // PortMonitorExit later releases.
            if (_modul != null && _modul.ConnectionObject != null && _modul.ConnectionObject.ProzessAbbildLock == false)
                return MonitorExt.TryEnter(_modul.ConnectionObject.LockObject, timeout);
            else
                return base.PortMonitorTryEnter(timeout);
        }

        /// <summary>
        /// Schließt das Monitorwerk eines Ports.
        /// </summary>
        public override void PortMonitorExit()
        {
            // Picks its lock by the same test as PortMonitorEnter, so the pair releases the lock
            // that was taken as long as the module and its connection object stay unchanged
            // between the two calls.
            if (_modul != null && _modul.ConnectionObject != null && _modul.ConnectionObject.ProzessAbbildLock == false)
                MonitorExt.Exit2(_modul.ConnectionObject.LockObject, this);
            else
                base.PortMonitorExit();
        }

        public object BasicPort
        {
            set
            {
                _basicPort = value;
            }
            get
            {
                return _basicPort;
            }
        }
        #endregion

        #region Globals
        /// <summary>
        /// Serialized only when the port version is above 2.
        /// </summary>
        public bool ClearAtError = false;
        /// <summary>
        /// Number of ExecuteHeartBeat calls between heartbeats; 0 turns the heartbeat off.
        /// </summary>
        public ushort HeartBeat = 0;
        #endregion

        #region Eigenschaften / Identifikation

        public string PortName
        {
            get
            {
                // Example: a port whose Current is only an input, with FBAddress 12 and PortType
                // value 7, gives "IN00120007"; a Current that is both input and output gets the
                // prefix "INOUT".
                return ((Current.IsInput) ? "IN" : string.Empty) + ((Current.IsOutput) ? "OUT" : string.Empty) + FBAddress.ToString("0000") + ((int)PortType).ToString("0000");
            }
        }
        #endregion

        #region Betrieb

        /// <summary>
        /// True while a get command runs; SetPortValue and SetPortConfig return false during that
        /// time, so a write is not triggered from inside a read.
        /// </summary>
        public bool _isReading = false;

        public object InpIndex = null;
        public object OutIndex = null;

        private object _basicPort = null;

        /// <summary>
        /// Total failure count, which stays at ushort.MaxValue once it gets there; successes in
        /// CheckResult do not reset it.
        /// </summary>
        public ushort ErrorCount = 0;


        /// <summary>
        /// Set from DateTime.UtcNow, unlike ErrorTicksLast, which is set from DateTime.Now, and
        /// compared only with UtcNow in ProcessErrorAndSetCurrent.
        /// </summary>
        public long SuccessTicksLast = 0;

        public long ErrorTicksLast = 0;

        /// <summary>
        /// Consecutive failures since the last good result. It decides availability and is reset by
        /// any successful command.
        /// </summary>
        private ushort errorsSinceLastOK = 0;

        public ushort ErrorsSinceLastOK
        {
            set
            {
                errorsSinceLastOK = value;
                // Every assignment, including the reset to 0 after each success, sends the new
                // count as a visual data item of the function block.
                FunctionBlock.Packs.SendVisual(new DataItem(ConfigProperties.ErrorsSinceLastOK,
                                                       FunctionBlock.Serializer.SerializeUshort(errorsSinceLastOK),
                                                       this.FunctionBlock.Guid, this.FBAddress), DateTime.Now.Ticks);
            }
            get
            {
                return errorsSinceLastOK;
            }
        }

        public bool IsNotAvailable
        {
            // Example: with ErrorLimit 3, the port counts as unavailable from the fourth
            // consecutive failure onward.
            get { return ErrorsSinceLastOK > this.FunctionBlock.Schema.ErrorLimit; }
        }
        public bool IsAvailable
        {
            get { return !IsNotAvailable; }
        }

        public bool ReadBeforeWrite = false;

        public bool IgnoreSameValue = false;

        public long SetValueOkTicks = 0;

        /// <summary>
        /// Starts at 1 and is kept between 1 and 61 by CheckOutputPort.
        /// </summary>
        private byte _refreshCounter = 1;
        #endregion

        #region Modul-Verbindung

        private AssignablePortTypes _assignablePortType;
        private AnyModulMfc _modul = null;

        #region Properties
        public AssignablePortTypes AssignablePortType
        {
            get
            {
                return _assignablePortType;
            }
        }

        public AnyModulMfc Modul
        {
            get { return _modul; }
        }

        /// <summary>
        /// Holt die Adresskombi aus Modulkennung plus Portkennung
        /// </summary>
        public ulong ModulAssignment
        {
            get
            {
                // Without a module, only MAddress is returned.
                if (this.Modul == null)
                    return MAddress;
                else
                {
                    // Module types 105 and 3475 use the sender ID of the enocean port in place of
                    // MAddress; this cast assumes that this object is an EnoceanPortMfc.
                    if (this.Modul.ModulType == 105 || this.Modul.ModulType == 3475)
                        return ((EnoceanPortMfc)this).SenderID.ToUint() * 100ul + this.Modul.Address;
                    else
                        return this.Modul.Address * 100ul + MAddress;
                }
            }
        }
        #endregion

        public virtual void SetModul(AnyModulMfc modul, ushort newMAddress)
        {
            // The port is first taken out of the schema's and the old module's port lists, so a
            // module change never leaves it registered twice.
            if (_modul != null)
            {
                FunctionBlock.Schema.RemovePort(this);
                _modul.RemovePort(this);
                _modul = null;
            }

            // MAddress is assigned even when modul is null, so detaching a port can still change
            // its slot.
            MAddress = newMAddress;

            if (modul != null)
            {
                _modul = modul;
                _modul.AddPort(this);
                FunctionBlock.Schema.AddPort(this);
            }
            // A combined port passes its new slot on to its partner port.
            if (this is KombiPortBaseMfc)
            {
                KombiPortBaseMfc kombiPort = (KombiPortBaseMfc)this;
                if (kombiPort.KombiPort != null)
                {
                    kombiPort.KombiPort.CurrentKombiMAddress = this.MAddress;
                }
            }
        }
        #endregion

        #region Protected Functions

        protected override void SignalConfigChanged()
        {
            // Recomputed before the base notifies others, so they see the type that matches the
            // new config.
            _assignablePortType = GetAssignablePortType();

            base.SignalConfigChanged();
        }
        #endregion

        public override void Dispose()
        {
            // Only the module's port list is updated here; the schema's port list is not touched
            // before base.Dispose.
            if (_modul != null)
            {
                _modul.RemovePort(this);
                _modul = null;
            }
            base.Dispose();
        }

        #region Implementierung
        protected void CheckResult(ResultInfo ri)
        {
            // A failure counts only when the command says it must stop and the schema is running;
            // any other result, including MustStop while the schema is stopped, resets the
            // consecutive count.
            if (ri.MustStop == true && FunctionBlock.Schema.IsRunning == true)
            { // Fehler
                // Both counters stop at ushort.MaxValue instead of wrapping to 0, which would make
                // a disabled port look available again.
                if (this.ErrorsSinceLastOK < ushort.MaxValue)
                {
                    this.ErrorsSinceLastOK++;
                    // Logged each time a failure happens while the count is already above the
                    // limit, not only at the moment the port becomes disabled.
                    if (this.ErrorsSinceLastOK > FunctionBlock.Schema.ErrorLimit)
                        LogMfc.Debug("Device '" + Name + "' (" + ModulAssignment.ToString() + ") disabled!");
                }
                if (ErrorCount < ushort.MaxValue)
                {
                    ErrorCount++;
                    // ErrorTicksLast is updated only while ErrorCount is below its cap, and
                    // ReActivateByInterval measures its waiting time from this value.
                    ErrorTicksLast = DateTime.Now.Ticks;
                }

            }
            else
            { // OK
                this.ErrorsSinceLastOK = 0;
            }
            // Every result is reported, whether it succeeded or failed.
            MsgMfc.SendResult(this, ri, Trace, false);
        }

        /// <summary>
        /// Wiederbelebung
        /// </summary>
        public void ReActivateByInterval()
        {
            // Only ports above the error limit are touched. ReactivateInterval UInt32.MaxValue
            // turns off timed revival, and otherwise the interval is in seconds, so 30 means
            // 300,000,000 ticks since the last error.
            if (this.ErrorsSinceLastOK > FunctionBlock.Schema.ErrorLimit)
            {
                if (FunctionBlock.Schema.ReactivateInterval == UInt32.MaxValue) return;
                if (DateTime.Now.Ticks - this.ErrorTicksLast > FunctionBlock.Schema.ReactivateInterval * TimeSpan.TicksPerSecond)
                {
                    // Setting the count to the limit makes the port available again, but one more
                    // failure pushes it past the limit and disables it at once.
                    this.ErrorsSinceLastOK = FunctionBlock.Schema.ErrorLimit;
                    this.PortMonitorEnter();
                    try
                    {
                        // Calls the base implementation rather than this class's OnInitializePort,
                        // so the counters are not reset to zero and the config is not written
                        // again.
                        base.OnInitializePort();
                        // Runs under the port lock so that re-initialising and pushing the input
                        // values happen without interleaving with other port commands.
                        this.ConnectorList.RefreshInputValues();
                    }
                    finally
                    {
                        this.PortMonitorExit();
                    }
                }
            }
        }

        /// <summary>
        /// Wiederbelebung
        /// </summary>
        public virtual void ReActivate()
        {
            // Unlike ReActivateByInterval, this does not wait for any interval and logs the
            // revival; it also leaves the count at the limit, so one failure disables the port
            // again.
            if (this.ErrorsSinceLastOK > FunctionBlock.Schema.ErrorLimit)
            {
                this.ErrorsSinceLastOK = FunctionBlock.Schema.ErrorLimit;
                this.PortMonitorEnter();
                try
                {
                    base.OnInitializePort();
                    this.ConnectorList.RefreshInputValues();
                }
                finally
                {
                    this.PortMonitorExit();
                }
                LogMfc.Debug("Re-Enabling Device '" + this.Name + "' (" + ModulAssignment.ToString() + ")");
            }
        }

        public void ExecuteHeartBeat()
        {
            // A heartbeat is sent only when the port has a module, is available, is enabled and
            // has HeartBeat set to at least 1.
            if (this.Modul == null)
                return;
            if (IsNotAvailable)
                return;
            if (FreigabeEIC == false)
                return;
            if (HeartBeat < 1)
                return;
            // Fires on the first call and then once every HeartBeat calls. With HeartBeat 3 the
            // counter goes 0 (fire, reload to 3), 2, 1, then fires again on the fourth call.
            if (_getHeartBeatCount < 2)
            {
                _getHeartBeatCount = HeartBeat;
                this.PortMonitorEnter();
                try
                {
                    DoHeartBeat();
                }
                finally
                {
                    this.PortMonitorExit();
                }
            }
            else
            {
                _getHeartBeatCount--;
            }
        }

        /// <summary>
        /// Does nothing here; derived ports override it with the actual heartbeat action.
        /// </summary>
        public virtual void DoHeartBeat()
        {
        }


        public override void OnFreigabeChanged()
        {
            this.PortMonitorEnter();

            try
            {
                // When enabled again, a port whose Current is not an input reads the device value.
                if (FreigabeEuI)
                {
                    if (AssignFreigabe2Current == true && (!Current.IsInput))
                        GetPortValue();
                }
                else
                {// Deaktivieren
                    // When disabled, a port whose Current is an input is driven to its minimum,
                    // written to the device only if the value changes, and the base handler is
                    // skipped; the finally block still releases the lock.
                    if (this.AssignFreigabe2Current == true && Current.IsInput)
                    {// Bei Eingaengen per Fallunterscheidung
                        if (Current.Value != Current.Min)
                        {
                            Current.Value = Current.Min;
                            SetPortValue();
                        }
                        return;
                    }
                }
                base.OnFreigabeChanged();
            }
            finally
            {
                this.PortMonitorExit();
            }
        }

        public override bool TimedGetValue()
        {
            // Timed reads are skipped for ports with no module or ports that are currently
            // disabled.
            if (this.Modul == null)
                return false;
            if (IsNotAvailable)
                return false;

            return base.TimedGetValue();
        }

        public override bool GetPortValue()
        {
            // Reading needs the port's own enable flag, availability and the function block's
            // external enable flag.
            if (FreigabeEIC == false || IsNotAvailable || FunctionBlock.FreigabeExt == false)
                return false;

            _isReading = true;
            ResultInfo ri = new GetValueCommand(this).Execute();
            CheckResult(ri);
            _isReading = false;
            // CanContinue is returned after CheckResult has already updated the counters and
            // reported the result.
            return ri.CanContinue;
        }

        public override bool GetPortValue(PortConnector connector)
        {
            if (FreigabeEIC == false || IsNotAvailable || FunctionBlock.FreigabeExt == false)
                return false;
            _isReading = true;
            ResultInfo ri = new GetValueCommand(this, connector).Execute();
            CheckResult(ri);
            _isReading = false;
            return ri.CanContinue;
        }

        public virtual bool SetPortValue()
        {
            // Writes are gated by FreigabeErr rather than FreigabeEIC, which the read methods use.
            if (FreigabeErr == false || IsNotAvailable || FunctionBlock.FreigabeExt == false)
                return false;
            if (_isReading == false)
            {
                ResultInfo ri = new SetValueCommand(this).Execute();
                // SetValueOkTicks records the last successful write only.
                if (ri.CanContinue)
                    SetValueOkTicks = DateTime.Now.Ticks;

                CheckResult(ri);
                return ri.CanContinue;
            }
            else
                return false;
        }

        /// <summary>
        /// Writes one connector of the port (a channel of a bus device), gated like SetPortValue().
        /// </summary>
        public bool SetPortValue(PortConnector connector)
        {
            if (FreigabeErr == false || IsNotAvailable || FunctionBlock.FreigabeExt == false || _isReading)
                return false;
            ResultInfo ri = new SetValueCommand(this, connector).Execute();
            if (ri.CanContinue)
                SetValueOkTicks = DateTime.Now.Ticks;
            CheckResult(ri);
            return ri.CanContinue;
        }

        public virtual bool GetPortConfig()
        {
            // Unlike value reads, config reads do not check availability, so they also run on a
            // disabled port.
            if (FreigabeEIC == false)
                return false;
            if (CanChangeConfig == false)
                return false;

            _isReading = true;
            ResultInfo ri = new GetConfigCommand(this).Execute();
            CheckResult(ri);
            _isReading = false;
            return ri.CanContinue;
        }

        public virtual bool SetPortConfig()
        {
            if (FreigabeErr == false)
                return false;
            if (_isReading == false)
            {
                // Needs the port config to be changeable; OnInitializePort depends on this result
                // to choose its message.
                if (CanChangeConfig == false)
                    return false;
                ResultInfo ri = new SetConfigCommand(this).Execute();
                CheckResult(ri);

                return ri.CanContinue;
            }
            else
                return false;
        }

        public void CheckOutputPort()
        {
            if (Trace)
                LogMfc.Debug("Executing CheckOutputPort For Port '" + Name + "' (" + ModulAssignment.ToString() + ") currentCount: " + _refreshCounter);

            // Each call moves the counter up by one, and when it passes 60 it goes back to 1 and
            // that one write reads the device first. If a write fails, the counter is set to 60 so
            // the next call performs the read-before-write.
            _refreshCounter++;
            bool initialReadifBeforeWrite = this.ReadBeforeWrite;
            if (_refreshCounter > 60)
            {
                _refreshCounter = 1;
                this.ReadBeforeWrite = true;
            }
            else
                this.ReadBeforeWrite = false;

            // The write runs with IgnoreSameValue on. Afterwards IgnoreSameValue is set back to
            // false, and ReadBeforeWrite is restored to the value it had before the call.
            this.IgnoreSameValue = true;
            if (!SetPortValue())
                _refreshCounter = 60;
            this.IgnoreSameValue = false;
            this.ReadBeforeWrite = initialReadifBeforeWrite;
        }

        public void ProcessSuccessAndSetCurrent()
        {
            // A success clears ErrorCount and sets Current to 100.
            ErrorCount = 0;
            Current.Value = (DoubleN)100d;
            SuccessTicksLast = DateTime.UtcNow.Ticks;
        }

        public void ProcessErrorAndSetCurrent()
        {
            // ErrorCount stops at 1000 here.
            if (ErrorCount < 1000)
                ErrorCount++;
            // Current drops to 0 only after more than 60 seconds without a success, so short runs
            // of errors keep the last status.
            if (SuccessTicksLast + 60 * TimeSpan.TicksPerSecond < DateTime.UtcNow.Ticks)
                Current.Value = (DoubleN)0d;
        }
        #endregion

        protected void AbsBase_StateChanged(AbsBaseMfc _absBase, DoubleN _onValue)
        {
            // While the state is on, connections are blocked and the on value is forced; if the
            // port is not enabled, only the blocking changes.
            if (_absBase.StateIsOn)
            {
                if (FreigabeEuI)
                {
                    Current.BlockConnections = true;
                    Current.Value = _onValue;
                }
            }
            else
            {
                Current.BlockConnections = false;
                if (FreigabeEuI)
                {
                    // When the state turns off, the value received over the connections is
                    // restored, or Min when there is none.
                    if (Current.ConnValue.HasValue)
                        Current.Value = Current.ConnValue;
                    else
                        Current.Value = Current.Min;
                }
            }
        }
        #region Methoden für KombiPort

        /// <summary>
        /// Holt den Eingangswert des SmartPort-Kalibri Connectors
        /// </summary>
        /// <returns></returns>
        public DoubleN GetKalibri()
        {
            // Returns null for port types that have no calibration connector, and for a
            // temperature port whose config type is not a temperature sensor.
            DoubleN res = null;
            PortConnector conn = null;
            if (PortType == PortTypes.Temperature && TemperatureUtils.IsTemperatureSensor(ConfigType))
            {
                conn = ((TemperaturePortMfc)this).Kalibri;
            }
            else if (PortType == PortTypes.TemperatureCustom)
            {
                conn = ((TemperaturePortCustomMfc)this).Kalibri;
            }
            else if (PortType == PortTypes.Mixing)
            {
                conn = ((MixingPortMfc)this).Kalibri;
            }
            if (conn != null)
            {
                res = conn.Value;
            }
            return res;
        }
        #endregion

        #region PortDiscover

        private AssignablePortTypes GetAssignablePortType()
        {
            return GetPortType();
        }

        private AssignablePortTypes GetPortType()
        {
            // The rules are checked in order and the first match wins, so a Temperature port
            // configured as DigitalInput becomes DI before the RTD rule is reached.
            if ((this.PortType == PortTypes.FastDI) || (this.PortType == PortTypes.Temperature && this.ConfigType == (byte)PortConfig.DigitalInput) || (this.PortType == PortTypes.Analog && this.ConfigType == (byte)PortConfig.DigitalInput))
            { return AssignablePortTypes.DI; }

            if (this.PortType == PortTypes.Relais || this.PortType == PortTypes.TimeRelais)
            { return AssignablePortTypes.DO; }

            if (this.PortType == PortTypes.Analog && this.ConfigType == (byte)PortConfig.Analog420mA)
            { return AssignablePortTypes.AI420mA; }

            if (this.PortType == PortTypes.Analog && this.ConfigType == (byte)PortConfig.Analog010V)
            { return AssignablePortTypes.AI010V; }

            if (this.PortType == PortTypes.Analog && this.ConfigType == (byte)PortConfig.AnalogPWM)
            { return AssignablePortTypes.AIPWM; }

            if (this.PortType == PortTypes.Analog && this.ConfigType == (byte)PortConfig.AnalogOut420mA)
            { return AssignablePortTypes.AO420mA; }

            if (this.PortType == PortTypes.Analog && this.ConfigType == (byte)PortConfig.AnalogOut010V)
            { return AssignablePortTypes.AO010V; }

            if (this.PortType == PortTypes.Analog && this.ConfigType == (byte)PortConfig.AnalogOutPWM)
            { return AssignablePortTypes.AOPWM; }

            // Mixing ports count as RTD except for the four listed mixing configs, which reach
            // none of the later rules and end up as None.
            if ((this.PortType == PortTypes.Temperature && TemperatureUtils.IsTemperatureSensor(this.ConfigType)) ||
                (this.PortType == PortTypes.Mixing &&
                 this.ConfigType != (byte)PortConfig.MixingOneA &&
                 this.ConfigType != (byte)PortConfig.MixingVTNet &&
                 this.ConfigType != (byte)PortConfig.MixingOnePTCAXV &&
                 this.ConfigType != (byte)PortConfig.MixingOneCPTCAXV))
            { return AssignablePortTypes.RTD; }

            if ((this.PortType == PortTypes.Temperature && this.ConfigType == (byte)PortConfig.Resistence) || this.PortType == PortTypes.TemperatureCustom)
            { return AssignablePortTypes.Resistence; }

            if (this.PortType == PortTypes.Phase || this.PortType == PortTypes.TimePhase)
            { return AssignablePortTypes.Phase; }

            if ((this.PortType == PortTypes.Impuls && this.ConfigType == (byte)PortConfig.Impuls) ||
                (this.PortType == PortTypes.Analog && this.ConfigType == (byte)PortConfig.Impuls))
            { return AssignablePortTypes.Impuls; }

            if (this.PortType == PortTypes.Thermo)
            { return AssignablePortTypes.Thermo; }

            if (this.PortType == PortTypes.Wmz && this.ConfigType == (byte)PortConfig.WmzPWMin)
            { return AssignablePortTypes.WMZ; }

            if (this.PortType == PortTypes.PID010V)
            { return AssignablePortTypes.PID010V; }

            if (this.PortType == PortTypes.CpuPID)
            { return AssignablePortTypes.CPUPID; }

            if (this.PortType == PortTypes.CpuPID010V)
            { return AssignablePortTypes.CPUPID010V; }

            if (this.PortType == PortTypes.WagoThreePowerMeasure && (this.ConfigType == (byte)PortConfig.WagoThreePowerMeasureLN || this.ConfigType == (byte)PortConfig.WagoThreePowerMeasureLNN))
            { return AssignablePortTypes.PowerMeasure; }

            if (this.PortType == PortTypes.WagoThreePowerMeasure && (this.ConfigType == (byte)PortConfig.WagoThreePowerMeasureLL || this.ConfigType == (byte)PortConfig.WagoThreePowerMeasureLLL))
            { return AssignablePortTypes.PowerMeasureNL; }

            if (this.PortType == PortTypes.DundH)
            { return AssignablePortTypes.DundH; }

            if (this.PortType == PortTypes.Nayax)
            { return AssignablePortTypes.Nayax; }

            if (this.PortType == PortTypes.Bacnet)
            { return AssignablePortTypes.Bacnet; }

            if (this.PortType == PortTypes.CustomProtocol)
            { return AssignablePortTypes.Custom; }

            if (this.PortType == PortTypes.Codesys)
            { return AssignablePortTypes.Codesys; }

            if (this.PortType == PortTypes.WagoDali)
            { return AssignablePortTypes.Dali; }

            if (this.PortType == PortTypes.Enocean)
            { return AssignablePortTypes.Encoean; }

            if (this.PortType == PortTypes.KNXIn || this.PortType == PortTypes.KNXOut)
            { return AssignablePortTypes.KNX; }

            if (this.PortType == PortTypes.MBus)
            { return AssignablePortTypes.MBus; }

            if (this.PortType == PortTypes.Modbus || this.PortType == PortTypes.WagoRBG)
            { return AssignablePortTypes.Modbus; }

            if (this.PortType == PortTypes.OpcXml)
            { return AssignablePortTypes.OPC; }

            if (this.PortType == PortTypes.Snmp)
            { return AssignablePortTypes.SNMP; }

            if (this.PortType == PortTypes.Smi)
            { return AssignablePortTypes.SMI; }

            if (this.PortType == PortTypes.MQTT)
            { return AssignablePortTypes.MQTT; }
            if (this.PortType == PortTypes.MQTTIO)
            { return AssignablePortTypes.MQTT; }

            if (this.PortType == PortTypes.OCPPClient)
            { return AssignablePortTypes.OCPP; }

            { return AssignablePortTypes.None; }
        }
        #endregion

        public override string GetModulInfo()
        {
            // Modul is dereferenced without a check, so callers must make sure a module is
            // assigned; OnInitializePort calls this only when Modul is not null.
            return "Modul:" + Modul.Address.ToString() + "(" + MAddress.ToString();
        }


        public void GetFixedModulAddress()
        {
            // Splits MAddress into a sub-module (TempModulAddress) and an offset within it
            // (TempMAddress). Example: with FirmwareID above 0, MAddress 10 gives TempModulAddress
            // 8 and TempMAddress 2.
            if (Modul.ModulType == 71)
            {
                if (Modul.FirmwareID > 0)
                { //e1
                    // For the first eight slots only TempModulAddress is set, and TempMAddress
                    // keeps its previous value.
                    if (MAddress <= 8)
                    {
                        TempModulAddress = 7;
                    }
                    else if (MAddress > 8 && MAddress <= 12)
                    {
                        TempModulAddress = 8;
                        TempMAddress = (ushort)(MAddress - 8);
                    }
                    else if (MAddress > 12 && MAddress < 15)
                    {
                        TempModulAddress = 9;
                        TempMAddress = (ushort)(MAddress - 12);
                    }
                    else if (MAddress > 14 && MAddress <= 22)
                    {//E3
                        TempModulAddress = 6;
                        TempMAddress = (ushort)(MAddress - 14);
                    }
                    else if (MAddress > 22 && MAddress <= 30)
                    {//E4
                        TempModulAddress = 5;
                        TempMAddress = (ushort)(MAddress - 22);
                    }
                    else if (MAddress > 30 && MAddress <= 38)
                    {//a2
                        TempModulAddress = 3;
                        TempMAddress = (ushort)(MAddress - 30);
                    }
                    else if (MAddress > 38 && MAddress <= 45)
                    {//a4
                        TempModulAddress = 4;
                        TempMAddress = (ushort)(MAddress - 38);
                    }
                    else
                        TempModulAddress = UInt16.MaxValue;
                }
                else
                {
                    //Standard-FipFlop
                    if (MAddress <= 8)
                    {
                        TempModulAddress = 6;
                    }
                    else if (MAddress > 8 && MAddress <= 16)
                    {
                        TempModulAddress = 7;
                        TempMAddress = (ushort)(MAddress - 8);
                    }
                    else if (MAddress > 16 && MAddress < 21)
                    {
                        TempModulAddress = 8;
                        TempMAddress = (ushort)(MAddress - 16);
                    }
                    else if (MAddress > 20 && MAddress < 25)
                    {//E3
                        TempModulAddress = 8;
                        TempMAddress = (ushort)(MAddress - 16);
                    }
                    else if (MAddress > 24 && MAddress < 32)
                    {//a2
                        TempModulAddress = 9;
                        TempMAddress = (ushort)(MAddress - 24);
                    }
                    else
                        TempModulAddress = UInt16.MaxValue;
                }
            }
            else if (Modul.ModulType == 72)
            {
                // For type 72, an MAddress above 14 leaves both temp values unchanged.
                if (MAddress <= 8)
                {
                    TempModulAddress = 7;
                }
                else if (MAddress > 8 && MAddress <= 12)
                {
                    TempModulAddress = 8;
                    TempMAddress = (ushort)(MAddress - 8);
                }
                else if (MAddress > 12 && MAddress < 15)
                {
                    TempModulAddress = 9;
                    TempMAddress = (ushort)(MAddress - 12);
                }

            }
            else
            {
                // Modules of any other type get UInt16.MaxValue for both values.
                TempModulAddress = UInt16.MaxValue;
                TempMAddress = UInt16.MaxValue;

            }
        }

        /// <summary>
        /// Erzeugt anhand der Funktionsblock GUiD und der FBAdress-Eigenschaft eine eindeutige ID
        /// </summary>
        /// <returns></returns>
        public string GetClientId()
        {
            string id = string.Empty;
            if (this.FunctionBlock != null)
            {
                // Example: FBAddress 12 gives "ClientId:12-FB:" followed by the function block's
                // Guid; without a function block the Guid part is left empty.
                id = "ClientId:" + this.FBAddress + "-FB:" + this.FunctionBlock.Guid;
            }
            else
            {
                id = "ClientId:" + this.FBAddress + "-FB:";
            }
            return id;
        }
        #region Neue Methoden für KNXIn, MBus, KNXOut, ModbusIn

        public override void OnInitializePort()
        {
            this.ErrorCount = 0;
            // The reset goes through the property setter, so it also sends the zero count to the
            // visual.
            this.ErrorsSinceLastOK = 0;
            base.OnInitializePort();
            if (Modul != null)
            {

                if (this.CanChangeConfig)
                {
                    // A success message is sent only when logging is on and the port is traced or
                    // the schema is not running. On failure, a disabled port reports
                    // UnInitializePort and an enabled one reports InitializePortError.
                    if (SetPortConfig())
                    {
                        if ((!FunctionBlock.Schema.IgnoreLogging) && (Trace || !FunctionBlock.Schema.IsRunning))
                            MsgMfc.SendMessage(this, SystemMessageId.InitializePort, GetModulInfo() + ":" + ConfigType.ToString());
                    }
                    else
                    {
                        if (!FunctionBlock.Schema.IgnoreLogging)
                        {
                            if (FreigabeEIC == false)
                                MsgMfc.SendMessage(this, SystemMessageId.UnInitializePort, GetModulInfo() + ":" + ConfigType.ToString());
                            else
                                MsgMfc.SendMessage(this, SystemMessageId.InitializePortError, GetModulInfo() + ":" + ConfigType.ToString(), true);
                        }
                    }
                }
                // A port whose Current is an input writes its value to the device right after
                // initialisation through CheckOutputPort.
                if (Current.IsInput)
                {// Port wird als Ausgang verwendet.
                    CheckOutputPort();
                }
            }
            else
            {
                MsgMfc.SendMessage(this, SystemMessageId.InitializePortError, "no Modul", true);
            }
        }


        public override void SourceConnectionListChanged(PortConnector connector)
        {
            base.SourceConnectionListChanged(connector);
        }
        #endregion

        /// <summary>
        /// Holt gemeinsame serializerEigenschaften der Ableiteten.
        /// Die Größerwerdende Versionsverwaltung wirkt jetzt etwas aufgeräumter.
        /// </summary>
        private byte _serV = POS_PORT_VERSION_LATEST;

        /// <summary>
        /// Also the initial value of _serV, so a port that never had SetSerializeCompatiblity
        /// called writes version 4.
        /// </summary>
        private const byte POS_PORT_VERSION_LATEST = 4;
    }
}
