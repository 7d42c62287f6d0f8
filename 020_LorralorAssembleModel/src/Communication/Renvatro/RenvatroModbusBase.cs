/*
 * Drives a family of Modbus I/O modules that share one bus unit address, turning the program's
 * port objects into reads and writes of per-module register blocks. CreateIndexes must run first:
 * it gives each module on the interface a base register of 100, 200, 300 and so on, and every
 * later register is that base plus a fixed offset and a pin-derived index. GetVelvenexModulPins
 * turns a numeric module type into pin counts and first-pin positions, which InitializeModul,
 * SetPortConfig, GetPortConfig, SetPortValue and GetPortValue use to find a port's bit or
 * register. Bus access goes through ConnectInfo.LockObject, raw register values are scaled and
 * range-checked by the Locked* helpers and ConnectorValueSetInput, and CheckAndSetNull turns a
 * port's value into a null reason only on a repeated failure. Modbus-typed ports are handed to the
 * ModbusComPort base class.
 */
using System;
using System.Linq;
using System.Threading;

using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Communication.Modbus;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Futus;
using Lorralor.Assemble.Model.Ports.Wago;

namespace Lorralor.Assemble.Model.Communication.Renvatro
{
    /// <summary>
    /// Apart from the module-address to base-register table, nothing is kept between calls;
    /// everything is recomputed from the module type code and the port's MAddress, so those two
    /// values decide which registers a port touches. Derived classes inherit the protected register
    /// offsets, the scaling helpers and the null-reason handling below.
    /// </summary>
    public class RenvatroModbusBase : ModbusComPort
    {
        #region  Inits / Vars
        /// <summary>
        /// Chooses which code table GetUniversalConfigForType uses for a pin's input configuration
        /// register. GetVelvenexAnalogModulConfigType derives it from the module type; OTHER makes
        /// SetPortConfig skip the configuration write and GetPortConfig skip the read-back.
        /// </summary>
        protected enum ModulConfigTypes
        {
            // des Configregister bleibt ohne Bedeutung           
            OTHER,
            XI,
            NPTC,
        }
        /// <summary>
        /// Unit address every request in this class is sent to; the modules behind it are told
        /// apart only by their register base. It is an instance field and is not assigned anywhere
        /// in this class.
        /// </summary>
        protected byte MODBUS_GENERAL_COM_ADDRESS;
        protected const byte MODBUS_GENERAL_BROADCAST_ADDRESS = 0;

        /// <summary>
        /// Spacing between module register blocks. CreateIndexes gives the n-th module (1-based,
        /// sorted by address) the base n × 100, so each module owns 100 registers of address space;
        /// the third module starts at 300.
        /// </summary>
        protected const ushort MODBUS_MODULE_OFFSET = 100;
        /// <summary>
        /// Input-register offsets added to a module's base. GetPortValue reads the digital-input
        /// bit word at base + 2 and analog or counter inputs from base + 4 upward; GetAllModules
        /// probes offset 1 of each 100-register block.
        /// </summary>
        protected const ushort MODBUS_IR_HW = 0;
        protected const ushort MODBUS_IR_SW = 1;
        protected const ushort MODBUS_COM_TIMEOUT = 30;
        /// <summary>
        /// Offsets 30 to 32 are used without a module base. EnableConfiguration writes
        /// MODBUS_ENABLE_VALUE to 31 and then to 32 on the shared unit address.
        /// </summary>
        protected const ushort MODBUS_ENABLE_CONFIG = 31;
        protected const ushort MODBUS_ENABLE_DEFAULT = 32;
        public const ushort MODBUS_ENABLE_VALUE = 0x1234;
        protected const ushort MODBUS_IR_DIG_IN = 2;
        protected const ushort MODBUS_IR_DIG_IN_MONOFLOP = 3;
        protected const int MODBUS_IR_INPUT_BASE = 4;

        /// <summary>
        /// Holding-register offsets from the module base: 0 holds one bit per digital output, 17
        /// takes counter-reset bits, 34 the PWM pin mask and 35 the PWM period written by
        /// InitializeModul. 35 is also where per-pin input configuration is counted from: pin p
        /// lands at base + 35 + p − pinsDI, so the first non-DI pin uses base + 36.
        /// </summary>
        protected const ushort MODBUS_HR_DO = 0;
        protected const int MODBUS_HR_OUTPUT_BASE = 0;
        protected const ushort MODBUS_HR_COUNTERS_RESET = 17;
        protected const ushort MODBUS_HR_PWM_SELECT = 34;
        protected const ushort MODBUS_HR_PWM_PERIOD = 35;
        protected const ushort MODBUS_HR_CONF_XC_BASE = 35;
        /// <summary>
        /// Manual-mode input registers read by SetPortValue on hand modules: 50 is a bit word of
        /// which outputs are in manual mode, 51 a bit word of their manual state, and 52 onward one
        /// potentiometer register per analog output.
        /// </summary>
        protected const ushort MODBUS_IR_HAND_MODUS = 50;
        protected const ushort MODBUS_IR_HAND_VALUE = 51;
        protected const ushort MODBUS_IR_HAND_POTIS_BASE = 52;

        /// <summary>
        /// InitializeModul clamps the PWM period it writes to at most this value and at least the
        /// module's minPwmPeriod.
        /// </summary>
        protected const ushort MAX_PWM_PERIOD = 48000;
        /// <summary>
        /// Ratios between a raw register value and the port value; the read and write code uses
        /// literal equivalents. A raw temperature of 215 with factor 10 becomes 21.5, a PWM level
        /// of 37.5 with factor 100 is written as 3750.
        /// </summary>
        protected const ushort TEMP_FAKTOR = 10;
        protected const ushort PWM_FAKTOR = 100;
        protected const ushort VOLT_FAKTOR = 1000;
        protected const ushort AMP_FAKTOR = 1000;
        protected const ushort OHM_FAKTOR = 10;
        /// <summary>
        /// Returned by GetUniversalConfigForType when no input configuration applies, which makes
        /// SetPortConfig skip the write; GetPortConfig maps a read-back of 65535, the same value,
        /// to ConfigType 0.
        /// </summary>
        protected const ushort NO_CONFIG = 0xffff;
        protected const ushort ANALOG_CONFIG_010V = 0;
        /// <summary>
        /// LockedReadInputRegisterChecked compares signed readings against this value (as the
        /// literal 8500) and reports NoInputSensor instead of a number.
        /// </summary>
        protected const ushort EINGANG_MISSING_SIGNED = 8500;
        protected const ushort EINGANG_MISSING_UNSIGNED = 60000;
        /// <summary>
        /// Codes written to the per-pin configuration register; GetUniversalConfigForType maps port
        /// ConfigType values onto them and GetPortConfig maps them back.
        /// </summary>
        protected const ushort EINGANG_CONFIG_WIDERSTAND = 1;
        protected const ushort EINGANG_CONFIG_TEMP_PT1000 = 3;
        protected const ushort EINGANG_CONFIG_TEMP_NI1000 = 4;
        protected const ushort EINGANG_CONFIG_TEMP_NI1000TK5000 = 5;
        protected const ushort EINGANG_CONFIG_TEMP_PT100 = 9;
        protected const int PWR_IR_PRO_PHASE = 2;
        protected const int PWR_IR_PRO_3PHASEN = 6;

        /// <summary>
        /// Base register per module, indexed directly by module address. CreateIndexes fills it and
        /// GetModuleBaseRegister reads it; slots of modules that CreateIndexes never saw stay 0.
        /// </summary>
        private ushort[] modbuiBaseRegisters = new ushort[256];

        #endregion
        #region  Constructors / Destructors
        public RenvatroModbusBase()
        {
        }

        #endregion
        #region  Methodes
        // Konfiguration Eingänge:
        // data = 1 = Widerstandseingang
        // data = 0 = 0-10V
        // data = 3 = Temperatursensor PT 1000
        // data = 4 = Temperatursensor NI 1000
        // data = 5 = Temperatursensor NI 1000 TK=5000
        // data = 9 = Temperatursensor PT100														

        protected ushort GetModuleBaseRegister(AnyModulMfc modul)
        {
            // An address above 255 throws IndexOutOfRangeException because the table has 256
            // slots; a module not covered by the last CreateIndexes run gets base 0.
            return modbuiBaseRegisters[modul.Address];
        }

        /// <summary>
        /// Gives every module on this interface its register block. It has to run before any port
        /// access, since every register computed below starts from this table; running it again
        /// renumbers all listed modules from 100, while slots of modules no longer listed keep
        /// their old value.
        /// </summary>
        public override void CreateIndexes(CommunicationInterface interf)
        {
            // Keeps only the schema's modules whose connection object is this interface and sorts
            // them by address, so the numbering follows address order rather than dictionary
            // order.
            AnyModulMfc[] modulList = interf.Schema.ModulesMfc.Values.Where(mm => mm.ConnectionObject == interf).OrderBy(m => m.Address).ToArray();
            for (int i = 0; i < modulList.Length; i++)
            {
                AnyModulMfc v = modulList[i];
                // The i-th module in that order gets base (i + 1) × 100. Example: modules at
                // addresses 3, 7 and 12 get bases 100, 200 and 300, and address 7's digital-input
                // word is then input register 202.
                modbuiBaseRegisters[v.Address] = (ushort)(MODBUS_MODULE_OFFSET * (i + 1));
            }
        }

        /// <summary>
        /// Writes the enable key into the two shared enable registers under the bus lock. Both
        /// writes are always attempted and the returned result is OK in every case; success or
        /// failure is visible only through messages and the debug log.
        /// </summary>
        protected ResultInfo EnableConfiguration()
        {
            ResultInfo ret = ResultInfo.OK;
            lock(ConnectInfo.LockObject)
            {
                try
                {
                    // A false return is reported as InitializePortError; an exception is logged
                    // and swallowed, and the second write still follows.
                    if (_modbus.WriteRegisterDouble(MODBUS_GENERAL_COM_ADDRESS, MODBUS_ENABLE_CONFIG, MODBUS_ENABLE_VALUE, Trace))
                    {
                        if (Trace)
                        {
                            MsgMfc.SendMessage(this, SystemMessageId.InitializePort, new string[] { "Enable IR" });
                        }
                    }
                    else MsgMfc.SendMessage(this, SystemMessageId.InitializePortError, new string[] { "Enable IR" });
                }
                catch (Exception ex)
                {
                    LogMfc.Debug("Enable IR failed to write: " + ex.Message);
                }
                try
                {
                    if (_modbus.WriteRegisterDouble(MODBUS_GENERAL_COM_ADDRESS, MODBUS_ENABLE_DEFAULT, MODBUS_ENABLE_VALUE, Trace))
                    {
                        if (Trace)
                        {
                            MsgMfc.SendMessage(this, SystemMessageId.InitializePort, new string[] { "Enable Default" });
                        }
                    }
                    else MsgMfc.SendMessage(this, SystemMessageId.InitializePortError, new string[] { "Enable Default" });
                }
                catch (Exception ex)
                {
                    LogMfc.Debug("Enable Default failed to write: " + ex.Message);
                }
            }
            return ret;
        }

        /// <summary>
        /// Prepares the PWM outputs of one module under the bus lock: first a bit mask choosing
        /// which outputs run as PWM, then the PWM period. A false write return only sends an error
        /// message and leaves the result OK; an exception ends the setup and becomes an error
        /// result naming the connection.
        /// </summary>
        public override ResultInfo InitializeModul(AnyModulMfc modul)
        {
            ResultInfo ret = ResultInfo.OK;
            lock (ConnectInfo.LockObject)
            {
                try
                {
                    // Used only in the trace log line.
                    ushort baseValue = (ushort)modul.Address;

                    if (Trace)
                    {
                        LogMfc.Debug("Debug Renvatro config begin modul: "+((ModulTypes)modul.ModulType)+" ADR: " + baseValue);
                    }

                    int pinsDO;
                    int fromDOPin;
                    int pinsAO;
                    int fromAOPin;
                    int pinsDI;
                    bool manualMode;
                    int minPwmPeriod;
                    bool isPhase;
                    int pulsePinOffset;

                    // Only pinsDO and minPwmPeriod matter here; the PWM mask covers pins 1..pinsDO
                    // regardless of fromDOPin.
                    GetVelvenexModulPins(modul.ModulType, out pinsDO, out fromDOPin, out pinsAO, out fromAOPin, out pinsDI, out manualMode, out minPwmPeriod, out isPhase, out pulsePinOffset);
                    // With no Modbus client nothing is written and the result stays OK.
                    if (_modbus != null)
                    {
                        ushort baseRegister = GetModuleBaseRegister(modul);

                        // Only module types with a nonzero minPwmPeriod get PWM setup: 5715, 5717,
                        // 5722 and 5723, or the same codes plus 100, which GetVelvenexModulPins
                        // maps back.
                        if (minPwmPeriod > 0)
                        {
                            long configDO_AO_PWM_values = 0;
                            foreach (PortBaseMfc p in modul.PortListMfc.Values)
                            {
                                // The type must equal AOPWM exactly rather than merely include the
                                // flag. Each such pin p sets bit p − 1; example: PWM on pins 1 and
                                // 3 gives mask 0b101 = 5.
                                if (p != null && p.MAddress <= pinsDO)
                                {
                                    if (p is BasicPortBaseMfc && ((BasicPortBaseMfc)p).AssignablePortType == AssignablePortTypes.AOPWM)
                                    {
                                        Bits.SetBit(ref configDO_AO_PWM_values, p.MAddress - 1, true);
                                    }
                                }
                            }
                            // The mask is cast to 16 bits and written to holding register base +
                            // 34 of this module.
                            if (_modbus.WriteRegisterDouble(MODBUS_GENERAL_COM_ADDRESS, (ushort)(baseRegister + MODBUS_HR_PWM_SELECT), (ushort)configDO_AO_PWM_values, Trace))
                            {
                                if (Trace)
                                {
                                    MsgMfc.SendMessage(modul, SystemMessageId.InitializePort, new string[] { "Configure DO as PWM bits: " + configDO_AO_PWM_values.ToString(Converters.UniCode) });
                                }
                            }
                            else MsgMfc.SendMessage(modul, SystemMessageId.InitializePortError, new string[] { "Configure DO as PWM bits: " + configDO_AO_PWM_values.ToString(Converters.UniCode) });

                            // The default of 1000 yields a period of 1 when the setting is
                            // missing; the missing setting is also reported as an error message.
                            int pwmPeriod = 1000;
                            if (modul.Settings.ContainsKey(CustomSettingsType.ModulPwmFreq))
                            {
                                // Convert.ToUInt16 throws for values that are not numeric or lie
                                // outside 0..65535, which ends in the catch below.
                                pwmPeriod = Convert.ToUInt16(modul.Settings[CustomSettingsType.ModulPwmFreq]);
                            }
                            else MsgMfc.SendMessage(modul, SystemMessageId.InitializePortError, new string[] { "Invalid Settings in Connection File" });
                            // Integer division, then clamping into minPwmPeriod..48000. Examples:
                            // setting 50 gives 20, raised to 100 on type 5723; setting 1000 gives
                            // 1, raised to 4 on type 5717; setting 3 gives 333. A setting of 0
                            // throws DivideByZeroException and is returned as an error by the
                            // catch.
                            int fixedPwmPeriod = 1000 / pwmPeriod;
                            if (fixedPwmPeriod > MAX_PWM_PERIOD) fixedPwmPeriod = MAX_PWM_PERIOD;
                            else if (fixedPwmPeriod < minPwmPeriod) fixedPwmPeriod = minPwmPeriod;
                            if (_modbus.WriteRegisterDouble(MODBUS_GENERAL_COM_ADDRESS, (ushort)(baseRegister + MODBUS_HR_PWM_PERIOD), (ushort)fixedPwmPeriod, Trace))
                            {
                                if (Trace)
                                {
                                    MsgMfc.SendMessage(modul, SystemMessageId.InitializePort, new string[] { "Configured PWM time to : " + fixedPwmPeriod.ToString() });
                                }
                            }
                            else MsgMfc.SendMessage(modul, SystemMessageId.InitializePortError, new string[] { "Configured PWM time to : " + fixedPwmPeriod.ToString() });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The returned result carries the exception together with the connection's
                    // DetailName.
                    ret = ResultInfo.Add(ret, new ResultInfo(ex, new string[] { "VELVENEX Modul :" + _connectInfo.DetailName }));
                }
            }
            return ret;
        }

        /// <summary>
        /// Nothing is written when a module is removed; the result is always OK.
        /// </summary>
        public override ResultInfo UnInitializeModul(AnyModulMfc modul)
        {
            return ResultInfo.OK;
        }

        /// <summary>
        /// Writes a pin's input configuration code and then resets its value. Modbus ports go to
        /// the base class and PID010V ports are refused. For XI and NPTC modules the code comes
        /// from GetUniversalConfigForType and lands in the per-pin configuration register; a failed
        /// write is collected into the result rather than stopping. Timeouts and other exceptions
        /// become error results instead of propagating.
        /// </summary>
        public override ResultInfo SetPortConfig(BasicPortBaseMfc port)
        {
            ResultInfo ret;
            try
            {
                // Checked before taking the lock because every register below is derived from the
                // module.
                if (port.Modul == null)
                {
                    ret = new ResultInfo(SystemMessageId.ComPortMissing, new string[] { "Kein ComPort angegeben" }, true);
                    return ret;
                }
                ResultInfo chillRI = ResultInfo.OK;
                ushort moduleBaseValue;
                lock (ConnectInfo.LockObject)
                {
                    try
                    {
                        if (port.PortType == PortTypes.Modbus)
                        {
                            ret = base.SetPortConfig(port);
                            return ret;
                        }
                        // moduleBaseValue is also needed after the lock for the input write; the
                        // Modbus branch returns early, so it is assigned on every path that gets
                        // there.
                        moduleBaseValue = GetModuleBaseRegister(port.Modul);
                        int pinsDI;
                        // Only pinsDI is needed, to turn MAddress into a configuration-register
                        // index.
                        GetVelvenexModulPins(port.Modul.ModulType, out _, out _, out _, out _, out pinsDI, out _, out _, out _, out _);
                        // Ermitteln, ob ein Universaleingang vorliegt
                        if (port.PortType == PortTypes.PID010V)
                        {
                            ret = new ResultInfo(SystemMessageId.InitializePortError, new string[] { "Port Type falsch oder nicht angegeben" });
                            return ret;
                        }
                        ModulConfigTypes acmr = GetVelvenexAnalogModulConfigType((ModulTypes)port.Modul.ModulType);
                        if (acmr != ModulConfigTypes.OTHER)
                        {
                            // NO_CONFIG means this port type and ConfigType pair has no code on
                            // this kind of module, for example an Analog port on an NPTC module,
                            // and nothing is written.
                            ushort xiConfig = GetUniversalConfigForType(port.PortType, port.ConfigType, acmr);
                            if (xiConfig != RenvatroModbusBase.NO_CONFIG)
                            {
                                // Pin p maps to base + 35 + p − pinsDI. Example: on type 5719
                                // (pinsDI 4) with base 300, pin 5 uses holding register 336; on a
                                // module without DI pins, pin 1 uses 336 as well.
                                ushort baseRegister = (ushort)(moduleBaseValue + RenvatroModbusBase.MODBUS_HR_CONF_XC_BASE + port.MAddress - pinsDI);
                                // Tracing is on if either the port or the interface asks for it.
                                if (!_modbus.WriteRegisterDouble(MODBUS_GENERAL_COM_ADDRESS, baseRegister, xiConfig, port.Trace || Trace))
                                {
                                    chillRI = ResultInfo.Add(chillRI, new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { "Module " + port.Modul.Address + ", register " + baseRegister + ", value = " + xiConfig }));
                                    // not interrupting because of single error could be many good
                                }
                            }
                        }
                    }
                    finally
                    {
                    }
                }
                // For input ports a 0 is written to holding register base + MAddress through
                // WriteRegister, outside the first lock because WriteRegister takes the lock
                // itself; its result joins the configuration result.
                if (port.Current.IsInput)
                {
                    ushort baseValue = (ushort)(moduleBaseValue + port.MAddress);
                    chillRI = ResultInfo.Add(chillRI, WriteRegister((byte)0, baseValue, port, Trace));
                }
                // Only when nothing so far demands a stop is the pin value reset to 0 and, for
                // inputs, a fresh SetPortValue issued.
                if (chillRI.CanContinue)
                {
                    port.Current.PinValue = 0d;
                    if (port.Current.IsInput)
                    {
                        port.SetPortValue();
                    }
                }
                ret = chillRI;
                return ret;
            }
            catch (TimeoutException)
            {
                // A TimeoutException from any step becomes PortSetValueFailed with the text
                // Timeout; other exceptions are logged and wrapped.
                ret = new ResultInfo(SystemMessageId.PortSetValueFailed, new string[] { "Timeout" });
                return ret;
            }
            catch (Exception ex)
            {
                LogMfc.DebugExc("Module " + port.MAddress + " config error port " + port.ConfigType + ":", ex);
                ret = new ResultInfo(ex, new string[] { "Fehler beim setzen des Konfigurationsregisters" });
                return ret;
            }
        }

        /// <summary>
        /// Reads a pin's configuration register back and translates the code into the port's
        /// ConfigType, the reverse of the mapping SetPortConfig uses. Only XI and NPTC modules are
        /// read. On other modules, on Relais and TimeRelais ports, and when the register read
        /// returns no value, the result is OK and ConfigType keeps its old value.
        /// </summary>
        public override ResultInfo GetPortConfig(BasicPortBaseMfc port)
        {
            // A closed client is reported before the module check.
            if (!_modbus.IsOpen())
            {
                return new ResultInfo(SystemMessageId.PortGetValueFailed, new string[] { "Port Closed" });
            }
            ResultInfo ret = ResultInfo.OK;
            try
            {
                if (port.Modul == null)
                {
                    return new ResultInfo(SystemMessageId.ComPortMissing, true);
                }
                GetModuleBaseRegister(port.Modul);
                if (port.PortType == PortTypes.Modbus)
                {
                    return base.GetPortConfig(port);
                }
                if (GetVelvenexAnalogModulConfigType((ModulTypes)port.Modul.ModulType) != ModulConfigTypes.OTHER)
                {
                    // Indexed from the first non-DI pin, as SetPortConfig writes it.
                    int pinsDI;
                    GetVelvenexModulPins(port.Modul.ModulType, out _, out _, out _, out _, out pinsDI, out _, out _, out _, out _);
                    ushort configRegister = (ushort)(GetModuleBaseRegister(port.Modul) + RenvatroModbusBase.MODBUS_HR_CONF_XC_BASE + port.MAddress - pinsDI);
                    // Analog and FastDI pins know only code 0, read back as ConfigType 1; since
                    // SetPortConfig writes 0 for both ConfigType 1 and 2, a port set to 2 reads
                    // back as 1.
                    if (port.PortType == PortTypes.Analog || port.PortType == PortTypes.FastDI)
                    {
                        DoubleN r = LockedReadHoldingRegister(configRegister, port, Trace);
                        if (r.HasValue)
                        {
                            if ((int)r.Value == 0)
                            {
                                port.ConfigType = 1;
                                return ret;
                            }
                            ret = ResultInfo.Add(ret, new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { "Unknown port config type " + r.ToString() + " !" }, true));
                            return ret;
                        }
                    }
                    else if (port.PortType != PortTypes.Relais && port.PortType != PortTypes.TimeRelais)
                    {
                        // Temperature codes: 3 → 2, 9 → 56, 65535 → 0, 1 → 6, 4 → 52, 5 → 53.
                        // ConfigTypes 54 and 55 are written with the same codes as 52 and 53, so
                        // they read back as 52 and 53; any other code is an error.
                        if (port.PortType == PortTypes.Temperature || port.PortType == PortTypes.TemperatureCustom)
                        {
                            DoubleN readDouble = LockedReadHoldingRegister(configRegister, port, Trace);
                            if (readDouble.HasValue)
                            {
                                switch ((int)readDouble.Value)
                                {
                                    case 3:
                                        port.ConfigType = 2;
                                        return ret;
                                    case 9:
                                        port.ConfigType = 56;
                                        return ret;
                                    case 65535:
                                        port.ConfigType = 0;
                                        return ret;
                                    case 1:
                                        port.ConfigType = 6;
                                        return ret;
                                    case 4:
                                        port.ConfigType = 52;
                                        return ret;
                                    case 5:
                                        port.ConfigType = 53;
                                        return ret;
                                }
                                ret = ResultInfo.Add(ret, new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { "Unknown port config type " + readDouble.ToString() + " !" }, true));
                                return ret;
                            }
                        }
                        else
                        {
                            // Other port types on these modules have no configuration register and
                            // are reported as InvalidPortType.
                            ret = ResultInfo.Add(ret, new ResultInfo(SystemMessageId.InvalidPortType, new string[] { port.PortType.ToString() }, true));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ret = ResultInfo.Add(ret, new ResultInfo(e, new string[] { "GetConfigFailed !" }));
                return ret;
            }
            return ret;
        }

        /// <summary>
        /// Only Modbus ports have a mode; for all other ports this only checks that the client is
        /// open and a module is set, then returns OK.
        /// </summary>
        public override ResultInfo SetPortMode(KombiPortBaseMfc port)
        {
            if (!_modbus.IsOpen())
            {
                return new ResultInfo(SystemMessageId.PortSetValueFailed, new string[] { "Port closed" });
            }
            try
            {
                if (port.Modul == null)
                {
                    return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { "No Port was passed" }, true);
                }
                if (port.PortType == PortTypes.Modbus)
                {
                    return base.SetPortMode(port);
                }
                return ResultInfo.OK;
            }
            catch (Exception ex)
            {
                return new ResultInfo(ex, new string[] { "SetPortMode: TP SetConfig failed" });
            }
        }

        /// <summary>
        /// Same checks as SetPortMode; non-Modbus ports return OK without any read.
        /// </summary>
        public override ResultInfo GetPortMode(KombiPortBaseMfc port)
        {
            if (!_modbus.IsOpen())
            {
                return new ResultInfo(SystemMessageId.PortGetValueFailed, new string[] { "Port Closed" });
            }
            try
            {
                if (port.Modul == null)
                {
                    return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { "No Port was passed" }, true);
                }
                if (port.PortType == PortTypes.Modbus)
                {
                    return base.GetPortMode(port);
                }
                return ResultInfo.OK;
            }
            catch (Exception ex)
            {
                return new ResultInfo(ex, new string[] { "Fehler bei Modusakq." });
            }
        }

        /// <summary>
        /// Probes input register 100 × n + 1 for n = 0..124 and stores each reading as text,
        /// stopping at the first one that is missing or not greater than 0. Example: values at 1
        /// and 101 but 0 at 201 fill two entries; the array always has 125 slots and the rest stay
        /// null.
        /// </summary>
        public override string[] GetAllModules()
        {
            string[] modulsList = new string[125];
            for (int ii = 0; ii < modulsList.Length; ii++)
            {
                ushort address = (ushort)(100 * ii + 1);
                DoubleN readValue = ReadInputRegister(address, Trace);
                if (!readValue.HasValueGT0) break;
                modulsList[ii] = readValue.ToString();
            }
            return modulsList;
        }

        /// <summary>
        /// Writes the port's Current connector.
        /// </summary>
        public override ResultInfo SetPortValue(BasicPortBaseMfc port)
        {
            return SetPortValue(port, port.Current);
        }

        /// <summary>
        /// Writes one output. On hand modules it first copies manual-mode state from the module
        /// into every manual-capable output port, then optionally re-reads the port, then writes:
        /// DO, AOPWM and Phase pins as one shared bit word at base + 0 (AOPWM and Phase also as a
        /// level value), AO010V and AO420mA ports as one register each. Manual-mode read problems
        /// are only logged.
        /// </summary>
        public override ResultInfo SetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            if (!_modbus.IsOpen())
            {
                return new ResultInfo(SystemMessageId.PortSetValueFailed, new string[] { "Port Closed" });
            }
            if (port.Modul == null)
            {
                return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { "Kein ComPort angegeben" }, true);
            }
            ResultInfo ret;
            try
            {
                if (port.PortType == PortTypes.Modbus)
                {
                    return base.SetPortValue(port, connector);
                }
                int pinsDO;
                int fromDOPin;
                int pinsAO;
                int fromAOPin;
                int pinsDI;
                bool hand;
                int pulsePinOffset;
                // The pin layout decides both the manual-mode bit positions and the register
                // indexes below; hand is true only for type codes above 5800.
                GetVelvenexModulPins(port.Modul.ModulType, out pinsDO, out fromDOPin, out pinsAO, out fromAOPin, out pinsDI, out hand, out _, out _, out pulsePinOffset);
                ushort baseRegister = GetModuleBaseRegister(port.Modul);

                // manuelle Taster lesen, um eventuell Handausgänge zu setzen
                if (hand)
                {
                    // Manual state is synced only when the port being written supports manual mode
                    // and has it enabled, and the module has outputs.
                    IManualModeMfc hp = port as IManualModeMfc;
                    if (hp != null)
                    {
                        if (hp.ManualModeIsActive)
                        {
                            if ((pinsDO + pinsAO) > 0)
                            {
                                lock (ConnectInfo.LockObject)
                                {
                                    // Mode register base + 50 holds one bit per manual-capable
                                    // output.
                                    ushort mode_address = (ushort)(RenvatroModbusBase.MODBUS_IR_HAND_MODUS + baseRegister);
                                    DoubleN val = ReadInputRegister(mode_address, port.Trace || Trace);
                                    if (val.HasValue)
                                    {
                                        // When the mode word is 0 the value word is not read and
                                        // stays 0, so the loops below switch ManualModeStatus off
                                        // for every enabled port. A failed value read leaves value
                                        // empty and skips the update.
                                        DoubleN value = 0d;
                                        if ((val.HasValueGT0))
                                        {
                                            ushort val_address = (ushort)(RenvatroModbusBase.MODBUS_IR_HAND_VALUE + baseRegister);
                                            value = ReadInputRegister(val_address, port.Trace || Trace);
                                            if (!value.HasValue)
                                            {
                                                LogMfc.Debug("Debug Renvatro read manual values MODUS OK but failed to read VALUE: ADR: " + port.Modul.Address + " from register: " + val_address);
                                            }
                                        }
                                        if (value.HasValue)
                                        {
                                            // Both words are taken as 16-bit signed values before
                                            // their bits are tested.
                                            short info_modus = (short)val.Value;
                                            short info_value = (short)value.Value;
                                            if (pinsDO > 0)
                                            {
                                                // DO, AOPWM and Phase pins fromDOPin + 1 ..
                                                // fromDOPin + pinsDO use bits 0 .. pinsDO − 1 of
                                                // both words; a set value bit drives the port to
                                                // Max, a clear one to Min.
                                                int first_do = fromDOPin + 1;
                                                int last_do = fromDOPin + pinsDO;
                                                foreach (PortBaseMfc pbm in port.Modul.PortListMfc.Values)
                                                {
                                                    if (pbm != null && pbm.MAddress >= first_do && pbm.MAddress <= last_do)
                                                    {
                                                        IManualModeMfc mp = pbm as IManualModeMfc;
                                                        if (mp != null && mp.ManualModeIsActive)
                                                        {
                                                            BasicPortBaseMfc bpm = pbm as BasicPortBaseMfc;
                                                            if (bpm != null)
                                                            {
                                                                if (bpm.AssignablePortType.HasFlag(AssignablePortTypes.DO) || bpm.AssignablePortType.HasFlag(AssignablePortTypes.AOPWM) || bpm.AssignablePortType.HasFlag(AssignablePortTypes.Phase))
                                                                {
                                                                    int bits_shift = pbm.MAddress - first_do;
                                                                    mp.ManualModeStatus = Bits.IsBitSet(info_modus, bits_shift);
                                                                    if (mp.ManualModeStatus)
                                                                    {
                                                                        double newValue = Bits.IsBitSet(info_value, bits_shift) ? bpm.Current.Max : bpm.Current.Min;
                                                                        // Bitzahlen auf DO oder AOPWM umsetzen
                                                                        bpm.Current.SetValueFromPin((DoubleN)newValue, bpm.ReadBeforeWrite);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // AI, UI, AO010V, AO420mA
                                            if (pinsAO > 0)
                                            {
                                                // Analog pins fromAOPin + 1 .. fromAOPin + pinsAO
                                                // use the bits after the DO bits. Example: type 5819
                                                // is laid out as 5719 (DO pins 9–10, AO pins 11–12),
                                                // so pins 9 and 10 use bits 0 and 1 and pins 11 and
                                                // 12 use bits 2 and 3.
                                                int firstManualAI = fromAOPin + 1;
                                                int lastManualAI = fromAOPin + pinsAO;
                                                int first_ui_bits = baseRegister + RenvatroModbusBase.MODBUS_IR_HAND_POTIS_BASE;
                                                foreach (PortBaseMfc pbm in port.Modul.PortListMfc.Values)
                                                {
                                                    if (pbm != null && pbm.MAddress >= firstManualAI && pbm.MAddress <= lastManualAI)
                                                    {
                                                        IManualModeMfc mp = pbm as IManualModeMfc;
                                                        if (mp != null && mp.ManualModeIsActive)
                                                        {
                                                            BasicPortBaseMfc bpm = pbm as BasicPortBaseMfc;
                                                            if (bpm != null && !bpm.AssignablePortType.HasFlag(AssignablePortTypes.DO) && !bpm.AssignablePortType.HasFlag(AssignablePortTypes.AOPWM) && !bpm.AssignablePortType.HasFlag(AssignablePortTypes.Phase))
                                                            {
                                                                // Bit index = position among the AO pins + pinsDO.
                                                                int bishift = pbm.MAddress - firstManualAI + pinsDO;
                                                                mp.ManualModeStatus = Bits.IsBitSet(info_modus, bishift);
                                                                if (mp.ManualModeStatus)
                                                                {
                                                                    if (Bits.IsBitSet(info_value, bishift))
                                                                    {
                                                                        // With the value bit set, the port's value comes
                                                                        // from its potentiometer register base + 52 +
                                                                        // position among AO pins, read through the analog
                                                                        // input path; with it clear the port is set to Min.
                                                                        // Example for type 5719: pin 12 reads base + 53.
                                                                        ushort localBaseValue = (ushort)(first_ui_bits + bishift - pinsDO);
                                                                        LockedReadAnalogInputValue(bpm, localBaseValue);
                                                                    }
                                                                    else
                                                                    {
                                                                        bpm.Current.SetValueFromPin((DoubleN)bpm.Current.Min, bpm.ReadBeforeWrite);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        LogMfc.Debug("Debug Renvatro read manual mode info failed: ADR: " + port.Modul.Address + " from register: " + mode_address);
                                    }
                                }
                            }
                        }
                    }
                }

                // With ReadBeforeWrite the port is refreshed from the module first; a failed read
                // is only sent as a message and the write goes on.
                if (port.ReadBeforeWrite)
                {
                    ResultInfo r = GetPortValue(port);
                    if (!r.CanContinue)
                    {
                        MsgMfc.SendResult(port, r);
                    }
                }
                if (hand)
                {
                    // On hand modules Input2Current runs before the value to write is taken from
                    // Current.
                    IManualModeMfc mp2 = port as IManualModeMfc;
                    if (mp2 != null)
                    {
                        mp2.Input2Current();
                    }
                }
                // A Current without a value is written as its Min.
                DoubleN current = port.Current.Value;
                if (!current.HasValue)
                {
                    current = port.Current.Min;
                }
                // DO, AOPWM and Phase pins share the digital-output word; a pin outside fromDOPin
                // + 1 .. fromDOPin + pinsDO is refused.
                if (port.AssignablePortType.HasFlag(AssignablePortTypes.DO) || port.AssignablePortType.HasFlag(AssignablePortTypes.AOPWM) || port.AssignablePortType.HasFlag(AssignablePortTypes.Phase))
                {
                    int firstDO = fromDOPin + 1;
                    int lastDO = fromDOPin + pinsDO;
                    if (port.MAddress < firstDO || port.MAddress > lastDO)
                    {
                        ret = new ResultInfo(SystemMessageId.PortSetValueFailed, new string[] { "Invalid digital output pin" });
                    }
                    else
                    {
                        ushort digitalOutputRegister = baseRegister;
                        lock (ConnectInfo.LockObject)
                        {
                            try
                            {
                                // The whole word is rebuilt from every DO pin of the module: a bit
                                // is set when that port's value is above its Min, and for the port
                                // being written the new value decides. Example: pins 1..8, pin 2
                                // already on, writing pin 5 on gives bits 1 and 4, word 0x12 = 18.
                                // Other ports without a value count as off.
                                long updateDO = 0L;
                                foreach (PortBaseMfc pbm in port.Modul.PortListMfc.Values)
                                {
                                    if (pbm != null && pbm.MAddress >= firstDO && pbm.MAddress <= lastDO)
                                    {
                                        BasicPortBaseMfc bOut = pbm as BasicPortBaseMfc;
                                        if (bOut != null && ((port == pbm && current > port.Current.Min) || (bOut.Current.Value.HasValue && bOut.Current.Value.Value > bOut.Current.Min)))
                                        {
                                            Bits.SetBit(ref updateDO, pbm.MAddress - firstDO, true);
                                        }
                                    }
                                }
                                // Written with the client's single-register WriteRegister;
                                // PinValue is updated only on success, and a false return ends the
                                // call with PortSetValueFailed.
                                if (_modbus.WriteRegister(MODBUS_GENERAL_COM_ADDRESS, digitalOutputRegister, (ushort)updateDO, port.Trace || Trace, out _))
                                {
                                    port.Current.PinValue = current;
                                }
                                else
                                {
                                    ret = new ResultInfo(SystemMessageId.PortSetValueFailed, new string[] { "Module " + port.Modul.Address + ", register " + digitalOutputRegister });
                                    return ret;
                                }
                            }
                            catch (Exception ex2)
                            {
                                ret = new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { "Module " + port.Modul.Address + ", register " + digitalOutputRegister + ": " + ex2.Message });
                                return ret;
                            }
                        }
                        // AOPWM and Phase pins also get their level at holding register base +
                        // MAddress, scaled by 100; 37.5 becomes 3750. That write's result is
                        // returned, while a plain DO pin returns OK.
                        if (port.AssignablePortType.HasFlag(AssignablePortTypes.AOPWM) || port.AssignablePortType.HasFlag(AssignablePortTypes.Phase))
                        {
                            ushort analogOutputRegister = (ushort)(baseRegister + port.MAddress);
                            ResultInfo ri = WriteRegister((ushort)(current * 100d), analogOutputRegister, port, Trace);
                            if (ri.CanContinue)
                            {
                                port.Current.PinValue = current;
                            }
                            if (port.Trace)
                            {
                                port.SendCurrentPortValueMessage(current.ToString());
                            }
                            return ri;
                        }
                        return ResultInfo.OK;
                    }
                }
                else if (port.AssignablePortType.HasFlag(AssignablePortTypes.AO010V))
                {
                    // AO010V register: base + MAddress − fromAOPin, value × 1000. Example: type
                    // 5712 (fromAOPin 8) with base 200, pin 9 set to 7.25 writes 7250 to register
                    // 201.
                    ushort analogOutputRegister = (ushort)(baseRegister + port.MAddress - fromAOPin);
                    ResultInfo ri = WriteRegister((ushort)(current * 1000d), analogOutputRegister, port, Trace);
                    if (ri.CanContinue)
                    {
                        port.Current.PinValue = current;
                    }
                    if (port.Trace)
                    {
                        port.SendCurrentPortValueMessage(current.ToString());
                    }
                    return ri;
                }
                else if (port.AssignablePortType.HasFlag(AssignablePortTypes.AO420mA))
                {
                    // Same addressing and scaling as the AO010V branch.
                    ushort analogOutputRegister = (ushort)(baseRegister + port.MAddress - fromAOPin);
                    ResultInfo ri = WriteRegister((ushort)(current * 1000d), analogOutputRegister, port, Trace);
                    if (ri.CanContinue)
                    {
                        port.Current.PinValue = current;
                    }
                    if (port.Trace)
                    {
                        port.SendCurrentPortValueMessage(current.ToString());
                    }
                    return ri;
                }
                else
                {
                    // Any other port type is not writable here and returns InvalidPortType.
                    LogMfc.Debug("Module "+port.MAddress+" config error port "+port.AssignablePortType+ " value: "+ current);
                    ret = new ResultInfo(SystemMessageId.InvalidPortType, new string[] { port.AssignablePortType.ToString() });
                }
            }
            catch (TimeoutException)
            {
                ret = new ResultInfo(SystemMessageId.PortSetValueFailed, new string[] { "Timeout" });
            }
            catch (Exception ex3)
            {
                LogMfc.DebugExc("Module " + port.MAddress + ":", ex3);
                ret = new ResultInfo(ex3, new string[] { "Fehler bei SetAnalogOutput" });
            }
            return ret;
        }
        /// <summary>
        /// Writes one holding register on the shared unit under the bus lock. A false return
        /// becomes a ComPortCommandError result naming register and value; exceptions are not
        /// caught here and reach the caller's handlers. C# locks are re-entrant, so callers already
        /// holding the lock can call in.
        /// </summary>
        private ResultInfo WriteRegister(ushort data, ushort register, BasicPortBaseMfc port, bool trace)
        {
            ResultInfo _ret = ResultInfo.OK;
            lock (ConnectInfo.LockObject)
            {
                try
                {
                    if (!_modbus.WriteRegisterDouble(MODBUS_GENERAL_COM_ADDRESS, register, data, port.Trace || trace))
                    {
                        _ret = ResultInfo.Add(_ret, new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { "Module " + register + ", and value = " + data }));
                    }
                    return _ret;
                }
                finally
                {
                }
            }
        }
        /// <summary>
        /// Reads the port's Current connector.
        /// </summary>
        public override ResultInfo GetPortValue(BasicPortBaseMfc port)
        {
            return GetPortValue(port, port.Current);
        }

        /// <summary>
        /// Reads one port; for DI and DO it refreshes every sibling pin from the same bit word in
        /// the same call. Addressing: DI word at input base + 2, analog inputs from base + 4,
        /// counters from base + 4 shifted by pulsePinOffset, DO word at holding base + 0, analog
        /// outputs read back from holding registers, power values as floats from base + 4. Failures
        /// become null reasons on Current and, in some branches, result entries.
        /// </summary>
        public override ResultInfo GetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            if (!_modbus.IsOpen())
            {
                return new ResultInfo(SystemMessageId.PortGetValueFailed, new string[] { "Port Closed" });
            }
            if (port.Modul == null)
            {
                return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { "Kein ComPort angegeben" }, true);
            }
            if (port.PortType == PortTypes.Modbus)
            {
                return base.GetPortValue(port, connector);
            }
            ResultInfo ret = null;
            ThreePowerMeasurePortMfc twPort;
            ushort baseRegister = GetModuleBaseRegister(port.Modul);
            int pinsDO;
            int fromDOPin;
            int pinsAO;
            int fromAOPin;
            int pinsDI;
            bool hand;
            int pulsePinOffset;
            GetVelvenexModulPins(port.Modul.ModulType, out pinsDO, out fromDOPin, out pinsAO, out fromAOPin, out pinsDI, out hand, out _, out _, out pulsePinOffset);

            if (Trace)
            {
                LogMfc.Debug("Renvatro Debug Get Value Port name = " + port.Name + ", addr = " + port.MAddress + ", type = " + port.PortType + ", module = " + port.Modul.ModulType);

            }
            try
            {
                // DI pins are 1..pinsDI; a higher MAddress is refused before any bus traffic.
                if (port.AssignablePortType.HasFlag(AssignablePortTypes.DI))
                {

                    ret = ResultInfo.OK;
                    if (port.MAddress > pinsDI)
                    {
                        return new ResultInfo(SystemMessageId.PortGetValueFailed, new string[] { "Invalid port index" })
                        ;
                    }
                    // One read of the digital-input word at base + 2 updates every enabled
                    // (FreigabeEuI) DI port of the module. Bit MAddress − 1 selects the pin; set
                    // means Max, clear means Min. Example: word 0b0110 puts pins 2 and 3 at Max
                    // and the rest at Min.
                    ushort digitalInputRegister = (ushort)(baseRegister + 2);
                    lock (ConnectInfo.LockObject)
                    {
                        try
                        {
                            DoubleN di = ReadInputRegister(digitalInputRegister, port.Trace || Trace);
                            if (di.HasValue)
                            {
                                short digitalInputValues = (short)di.Value;
                                int firstDI = 1;
                                int lastDI = firstDI + pinsDI - 1;
                                foreach (PortBaseMfc pbm in port.Modul.PortListMfc.Values)
                                {
                                    if (pbm != null && pbm.MAddress >= firstDI && pbm.MAddress <= lastDI)
                                    {
                                        BasicPortBaseMfc bOut = pbm as BasicPortBaseMfc;
                                        if (bOut != null && bOut.FreigabeEuI)
                                        {
                                            int bishift = pbm.MAddress - firstDI;
                                            double booleanValue = (Bits.IsBitSet(digitalInputValues, bishift)) ? bOut.Current.Max : bOut.Current.Min;
                                            // Bitzahlen auf DI umsetzen
                                            bOut.Current.SetValueFromPin((DoubleN)booleanValue, bOut.ReadBeforeWrite);
                                        }
                                    }

                                }
                            }
                            else
                            {
                                // InputNotConnected is added only when the previous null reason
                                // differs, so a lasting failure is reported once; the value itself
                                // goes through CheckAndSetNull's repeat rule.
                                if (port.Current.NullReason != NullReasons.NoInputResult)
                                {
                                    ret = ResultInfo.Add(ret, new ResultInfo(SystemMessageId.InputNotConnected, true));
                                }
                                CheckAndSetNull(port.Current, NullReasons.NoInputResult, port.ReadBeforeWrite);
                            }
                        }
                        catch (Exception)
                        {
                            // An exception from the read is caught here, so the DI branch never
                            // reaches the outer catch.
                            ret = ResultInfo.Add(ret, new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { "Module " + port.Modul.Address + ", and input register = " + digitalInputRegister }));
                            CheckAndSetNull(port.Current, NullReasons.CommunicationError, port.ReadBeforeWrite);
                        }
                    }

                    return ret;
                }

                if (port.AssignablePortType.HasFlag(AssignablePortTypes.AI010V) || port.AssignablePortType.HasFlag(AssignablePortTypes.RTD) || port.AssignablePortType.HasFlag(AssignablePortTypes.Resistence) || port.AssignablePortType.HasFlag(AssignablePortTypes.AI420mA))
                {
                    // Analog input register = base + 4 + (MAddress − 1 − pinsDI). Example: type
                    // 5719 (pinsDI 4) with base 100, pin 5 reads 104; on a module without DI, pin
                    // 3 reads 106.
                    ushort analogInputRegister = (ushort)(baseRegister + 4 + port.MAddress - 1 - pinsDI);
                    if(Trace)
                    {
                        LogMfc.Debug("Debug Renvatro read analog value pin = " + analogInputRegister + ", pinsDI = " + pinsDI);
                    }
                    ret = LockedReadAnalogInputValue(port, analogInputRegister);
                }
                else if ((port.AssignablePortType.HasFlag(AssignablePortTypes.DO)))
                {
                    ret = ResultInfo.OK;
                    ushort digitalOutputRegister = baseRegister;
                    try
                    {
                        // DO ports are read back from the digital-output holding word at base + 0;
                        // each enabled DO sibling takes Max or Min from bit MAddress − fromDOPin −
                        // 1, as in the DI branch.
                        DoubleN di = LockedReadHoldingRegister(digitalOutputRegister, port, Trace);
                        if (di.HasValue)
                        {
                            short digitalInputValues = (short)di.Value;
                            int firstDO = fromDOPin + 1;
                            int lastDO = firstDO + pinsDO - 1;
                            foreach (PortBaseMfc pbm in port.Modul.PortListMfc.Values)
                            {
                                if (pbm != null && pbm.MAddress >= firstDO && pbm.MAddress <= lastDO)
                                {
                                    BasicPortBaseMfc bOut = pbm as BasicPortBaseMfc;
                                    if (bOut != null && bOut.FreigabeEuI)
                                    {
                                        int bishift = pbm.MAddress - firstDO;
                                        double booleanValue = Bits.IsBitSet(digitalInputValues, bishift) ? bOut.Current.Max : bOut.Current.Min;
                                        bOut.Current.SetValueFromPin((DoubleN)booleanValue, bOut.ReadBeforeWrite);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (port.Current.NullReason != NullReasons.NoInputResult)
                            {
                                ret = ResultInfo.Add(ret, new ResultInfo(SystemMessageId.InputNotConnected, true));
                            }
                            CheckAndSetNull(port.Current, NullReasons.NoInputResult, port.ReadBeforeWrite);
                        }
                    }
                    catch (Exception)
                    {
                        ret = ResultInfo.Add(ret, new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { "Module " + port.Modul.Address + ", and output register = " + digitalOutputRegister }));
                        CheckAndSetNull(port.Current, NullReasons.CommunicationError, port.ReadBeforeWrite);
                    }
                }
                else if (port.AssignablePortType.HasFlag(AssignablePortTypes.Impuls))
                {
                    // Counter register = base + 4 + (MAddress − 1) + pulsePinOffset. Example: type
                    // 5719 (offset 4) with base 100, the counter on pin 1 reads 108.
                    ushort analogInputRegister = (ushort)(baseRegister + 4 + port.MAddress - 1 + pulsePinOffset);
                    // counter on VELVENEX Module = AI
                    ret = LockedReadAnalogInputValue(port, analogInputRegister);
                    if (ret.CanContinue)
                    {
                        ImpulsPortMfc impulse = (ImpulsPortMfc)port;
                        // A reset is requested by setting Reset to its Max and is carried out only
                        // after a successful read.
                        if (impulse.Reset.Value == impulse.Reset.Max)
                        {
                            lock (ConnectInfo.LockObject)
                            {
                                ushort commandRegister = (ushort)(baseRegister + RenvatroModbusBase.MODBUS_HR_COUNTERS_RESET);
                                // The reset word at base + 17 is first written as 0, then after 10
                                // ms written with bit MAddress − 1 set. Example: pin 3 writes 0
                                // and then 4.
                                long resetBits = 0L;
                                bool command_success = _modbus.WriteRegister(MODBUS_GENERAL_COM_ADDRESS, commandRegister, (ushort)resetBits, port.Trace || Trace, out _);
                                if (command_success)
                                {
                                    // Counter zurücksetzen
                                    Bits.SetBit(ref resetBits, impulse.MAddress - 1, true);
                                    Thread.Sleep(10);
                                    command_success = _modbus.WriteRegister(MODBUS_GENERAL_COM_ADDRESS, commandRegister, (ushort)resetBits, port.Trace || Trace, out _);
                                }
                                if (command_success)
                                {
                                    // Resetted is set only when both writes succeeded; nothing
                                    // here clears Reset itself.
                                    impulse.Resetted = command_success;
                                    // reset erfolgreich
                                }
                            }
                        }
                    }
                }
                else if (port.AssignablePortType.HasFlag(AssignablePortTypes.AO010V) || port.AssignablePortType.HasFlag(AssignablePortTypes.AO420mA) || port.AssignablePortType.HasFlag(AssignablePortTypes.AOPWM) || port.AssignablePortType.HasFlag(AssignablePortTypes.Phase))
                {
                    // AO010V, AO420mA, AOPWM and Phase ports are read back from holding register
                    // base + MAddress − fromAOPin, the address SetPortValue uses for AO010V and
                    // AO420mA.
                    ushort analogInputRegister = (ushort)(baseRegister + port.MAddress - fromAOPin);
                    if (Trace)
                    {
                        LogMfc.Debug("Renvatro Debug Reading AO420mA PIN: " + analogInputRegister + ", from fromAOPin: " + fromAOPin);
                    }
                    ret = ReadAnalogHoldingValue(port, analogInputRegister);
                }
                else if (port.AssignablePortType.HasFlag(AssignablePortTypes.PowerMeasure))
                {
                    ret = ResultInfo.OK;
                    // Each float spans two registers and the quantities lie six registers apart.
                    // For MAddress 1 with base B: voltage B + 4, current B + 10, active power B +
                    // 16, energy out B + 24, energy in B + 30; MAddress 2 shifts each by 2.
                    int basePortAddress = (port.MAddress - 1) * 2;
                    ushort voltageMagnitudeRegister = (ushort)(baseRegister + RenvatroModbusBase.MODBUS_IR_INPUT_BASE + basePortAddress);
                    ushort currentMagnitudeRegister = (ushort)(voltageMagnitudeRegister + 6);
                    ushort powerActiveRegister = (ushort)(currentMagnitudeRegister + 6);
                    ushort energyActiveOutputRegister = (ushort)(powerActiveRegister + 6 + 2);
                    ushort energyActiveInputRegister = (ushort)(energyActiveOutputRegister + 6);
                    // Each read fails independently into CommunicationError; a failed read adds
                    // nothing to the result.
                    DoubleN voltageMgnitude = ReadInputFloat(voltageMagnitudeRegister, port.Trace || Trace);
                    DoubleN currentMagnitude = ReadInputFloat(currentMagnitudeRegister, port.Trace || Trace);
                    DoubleN powerActive = ReadInputFloat(powerActiveRegister, port.Trace || Trace);
                    DoubleN energyActiveOutput = ReadInputFloat(energyActiveOutputRegister, port.Trace || Trace);
                    DoubleN energyActiveInput = ReadInputFloat(energyActiveInputRegister, port.Trace || Trace);
                    DoubleN powerApparent;
                    DoubleN powerRevactive;
                    DoubleN powerFactor;
                    if (voltageMgnitude.HasValue && currentMagnitude.HasValue)
                    {
                        // Derived values: apparent = V × I, reactive = √(S² − P²), factor = P / S.
                        // Example: 230 and 2 give S = 460; with P = 400, reactive ≈ 227.2 and
                        // factor ≈ 0.87.
                        powerApparent = (DoubleN)(voltageMgnitude.Value * currentMagnitude.Value);
                        if (powerActive.HasValue)
                        {
                            powerRevactive = (DoubleN)Math.Sqrt(powerApparent.Value * powerApparent.Value - powerActive.Value * powerActive.Value);
                            powerFactor = (DoubleN)(powerActive.Value / powerApparent.Value);
                        }
                        else
                        {
                            // Without an active power reading, or without voltage and current, the
                            // derived values carry CommunicationError instead.
                            powerRevactive = (DoubleN)NullReasons.CommunicationError;
                            powerFactor = (DoubleN)NullReasons.CommunicationError;
                        }
                    }
                    else
                    {
                        powerApparent = (DoubleN)NullReasons.CommunicationError;
                        powerRevactive = (DoubleN)NullReasons.CommunicationError;
                        powerFactor = (DoubleN)NullReasons.CommunicationError;
                    }
                    // Only ThreePowerMeasurePortMfc ports receive the values; each sub-connector
                    // takes the DoubleN's Value, and Current is set to 100.
                    twPort = (port as ThreePowerMeasurePortMfc);
                    if (twPort != null)
                    {
                        twPort.Spannung.Value = (DoubleN)voltageMgnitude.Value;
                        twPort.Strom.Value = (DoubleN)currentMagnitude.Value;
                        twPort.Wirkleistung.Value = (DoubleN)powerActive.Value;
                        twPort.Scheinleistung.Value = (DoubleN)powerApparent.Value;
                        twPort.Blindleistung.Value = (DoubleN)powerRevactive.Value;
                        twPort.Leistungsfaktor.Value = (DoubleN)powerFactor.Value;
                        twPort.WirkenergieBezug.Value = (DoubleN)energyActiveOutput.Value;
                        twPort.WirkenergieLieferung.Value = (DoubleN)energyActiveInput.Value;
                        twPort.Current.Value = (DoubleN)100d;
                    }
                }
            }
            catch (Exception ex)
            {
                // ret can still be null when the exception came before a branch set it, so it is
                // started as OK before the exception is added.
                if (ret == null)
                {
                    ret = ResultInfo.OK;
                }
                ret = ResultInfo.Add(ret, new ResultInfo(ex, new string[] { "GetPortValue failed" }));
            }
            // The trace message goes out for every outcome, failures included.
            if (port.Trace)
            {
                port.SendCurrentPortValueMessage(port.Current.Value.ToString());
            }
            return ret;
        }
        /// <summary>
        /// Reads a float spanning two input registers (function 4, high register first) under the
        /// bus lock. Timeouts and other exceptions both give CommunicationError; only non-timeout
        /// exceptions are logged.
        /// </summary>
        protected DoubleN ReadInputFloat(ushort inputRegister, bool trace)
        {
            lock (ConnectInfo.LockObject)
            {
                try
                {
                    return _modbus.ReadDouble(MODBUS_GENERAL_COM_ADDRESS, inputRegister, ReadFunctions.F4_Read_Input_Registers, 2, trace, DataTypes.Float, false, ByteOrders.High_Reg_High_Byte);
                }
                catch (TimeoutException) {
                    return (DoubleN)NullReasons.CommunicationError;
                }
                catch (Exception ex)
                {
                    LogMfc.DebugExc("Input Float Register ist "+ inputRegister,  ex);
                    return (DoubleN)NullReasons.CommunicationError;
                }
                finally
                {
                }
            }
        }
        /// <summary>
        /// Reads one unsigned input register under the bus lock with the same error handling as
        /// ReadInputFloat; used by GetAllModules, the DI branch and the manual-mode sync.
        /// </summary>
        protected DoubleN ReadInputRegister(ushort inputRegister, bool trace)
        {
            lock (ConnectInfo.LockObject)
            {
                try
                {
                    return _modbus.ReadDouble(MODBUS_GENERAL_COM_ADDRESS, inputRegister, ReadFunctions.F4_Read_Input_Registers, 1, trace, DataTypes.Register, false, ByteOrders.Low_Reg_High_Byte);
                }
                catch (TimeoutException)
                {
                    return (DoubleN)NullReasons.CommunicationError;
                }
                catch (Exception ex)
                {
                    LogMfc.DebugExc("Input Register ist " + inputRegister, ex);
                    return (DoubleN)NullReasons.CommunicationError;
                }
                finally
                {
                }
            }
        }
        /// <summary>
        /// Reads one input register, signed or unsigned, and reduces it to a value or a null
        /// reason: a signed 8500 becomes NoInputSensor, a read without value becomes
        /// IllegalPhysicalResult (replacing whatever reason the client gave), a timeout or
        /// exception becomes CommunicationError. Every branch of LockedReadAnalogInputValue reads
        /// through it.
        /// </summary>
        protected DoubleN LockedReadInputRegisterChecked(ushort inputRegister, bool signed, BasicPortBaseMfc port, bool trace)
        {
            lock (ConnectInfo.LockObject)
            {
                try
                {
                    DoubleN readValue = _modbus.ReadDouble(MODBUS_GENERAL_COM_ADDRESS, inputRegister, ReadFunctions.F4_Read_Input_Registers, 1, port.Trace || trace, DataTypes.Register, signed, ByteOrders.Low_Reg_High_Byte);
                    if (readValue.HasValue)
                    {
                        if (signed && readValue.Value == 8500.0)
                        {
                            return (DoubleN)NullReasons.NoInputSensor;
                        }
                        return readValue;
                    }
                    return (DoubleN)NullReasons.IllegalPhysicalResult;
                }
                catch (TimeoutException)
                {
                    return (DoubleN)NullReasons.CommunicationError;
                }
                catch (Exception ex)
                {
                    LogMfc.DebugExc("Input Register ist " + inputRegister, ex);
                    return (DoubleN)NullReasons.CommunicationError;
                }
                finally { }
            }
        }
        /// <summary>
        /// Reads one holding register (function 3) unsigned under the bus lock; timeouts and
        /// exceptions give CommunicationError, and a read without value is passed on as returned.
        /// </summary>
        protected DoubleN LockedReadHoldingRegister(ushort holdingRegister, BasicPortBaseMfc port, bool trace)
        {
            lock (ConnectInfo.LockObject)
            {
                try
                {
                    return _modbus.ReadDouble(MODBUS_GENERAL_COM_ADDRESS, holdingRegister, ReadFunctions.F3_Read_Holding_Registers, 1, port.Trace || trace, DataTypes.Register, false, ByteOrders.Low_Reg_High_Byte);
                }
                catch (TimeoutException)
                {
                    return (DoubleN)NullReasons.CommunicationError;
                }
                catch (Exception ex)
                {
                    LogMfc.DebugExc("Holding Register ist " + holdingRegister, ex);
                    return (DoubleN)NullReasons.CommunicationError;
                }
                finally { }
            }
        }

        /// <summary>
        /// Converts a read-back output register into the port value: AO010V and AO420mA divide by
        /// 1000, AOPWM and Phase by 100. Other types leave Current untouched and return OK. A read
        /// without value goes to CheckAndSetNull as NoInputSensor.
        /// </summary>
        protected ResultInfo ReadAnalogHoldingValue(BasicPortBaseMfc port, ushort analogHoldingRegister)
        {
            ResultInfo ret = ResultInfo.OK;
            try
            {
                DoubleN analogOutputValuePromile = LockedReadHoldingRegister(analogHoldingRegister, port, Trace);
                if (analogOutputValuePromile.HasValue)
                {
                    if (port.AssignablePortType.HasFlag(AssignablePortTypes.AO010V))
                    {
                        ret = ConnectorValueSetInput(port.Current, analogOutputValuePromile.Value / 1000.0, ret, port.ReadBeforeWrite, null);
                    }
                    else if (port.AssignablePortType.HasFlag(AssignablePortTypes.AO420mA))
                    {
                        ret = ConnectorValueSetInput(port.Current, analogOutputValuePromile.Value / 1000.0, ret, port.ReadBeforeWrite, null);
                    }
                    else if (port.AssignablePortType.HasFlag(AssignablePortTypes.AOPWM) || port.AssignablePortType.HasFlag(AssignablePortTypes.Phase))
                    {
                        ret = ConnectorValueSetInput(port.Current, analogOutputValuePromile.Value / 100.0, ret, port.ReadBeforeWrite, null);
                    }
                    return ret;
                }
                else
                {
                    CheckAndSetNull(port.Current, NullReasons.NoInputSensor, port.ReadBeforeWrite);
                    return ret;
                }
            }
            catch (Exception)
            {
                ret = new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { "Renvatro Failed to read analog input: ADR: " + port.Modul.Address + " from register: " + analogHoldingRegister });
                CheckAndSetNull(port.Current, NullReasons.CommunicationError, port.ReadBeforeWrite);
                return ret;
            }
        }
        /// <summary>
        /// Reads one analog or counter input register and stores the scaled value or a null reason
        /// on Current. The AssignablePortType flags are tested in the order RTD, Resistence,
        /// AI010V/AO010V, AI420mA, AO420mA, AOPWM/Phase, Impuls, so a port with several flags takes
        /// the first match. Read failures go through CheckAndSetNull with the reason the read
        /// returned.
        /// </summary>
        protected ResultInfo LockedReadAnalogInputValue(BasicPortBaseMfc port, ushort analogInRegister)
        {
            ResultInfo ret = ResultInfo.OK;
            try
            {
                if (port.AssignablePortType.HasFlag(AssignablePortTypes.RTD))
                {
                    // RTD values are signed tenths: raw 215 gives 21.5 and raw −50 gives −5.0, and
                    // ConnectorValueSetInput then adds the port's Kalibri offset.
                    DoubleN val = LockedReadInputRegisterChecked(analogInRegister, true, port, Trace);
                    if (val.HasValue)
                    {
                        
                        TemperaturePortMfc temperaturePort = port as TemperaturePortMfc;
                        if (temperaturePort != null)
                        {
                            ret = ConnectorValueSetInput(port.Current, val.Value / 10.0, ret, port.ReadBeforeWrite, temperaturePort.Kalibri.Value);
                            return ret;
                        }
                        MixingPortMfc pTemperaturePort = port as MixingPortMfc;
                        if (pTemperaturePort != null)
                        {
                            ret = ConnectorValueSetInput(port.Current, val.Value / 10.0, ret, port.ReadBeforeWrite, pTemperaturePort.Kalibri.Value);
                            return ret;
                        }
                        // Other RTD ports get no value and the result stays OK; only this log line
                        // records it.
                        LogMfc.Debug("Invalid temperature port: " + port.MAddress.ToString() + ", config type: " + port.ConfigType.ToString());
                    }
                    else
                    {
                        CheckAndSetNull(port.Current, val.NullReason, port.ReadBeforeWrite);
                    }
                    return ret;
                }
                else if (port.AssignablePortType.HasFlag(AssignablePortTypes.Resistence))
                {
                    DoubleN val = LockedReadInputRegisterChecked(analogInRegister, false, port, Trace);
                    if (val.HasValue)
                    {
                        // 65535 on this unsigned resistance read means no sensor.
                        if (val.Value == 65535.0)
                        {
                            CheckAndSetNull(port.Current, NullReasons.NoInputSensor, port.ReadBeforeWrite);
                            return ret;
                        }
                        double raw = val.Value / 10.0;
                        // Plain Temperature ports take the tenths directly; TemperatureCustom
                        // ports convert the ohm value through their ScaleList.
                        if (port.PortType == PortTypes.Temperature)
                        {
                            ret = ConnectorValueSetInput(port.Current, raw, ret, port.ReadBeforeWrite, null);
                            return ret;
                        }
                        TemperaturePortCustomMfc temperaturePort = port as TemperaturePortCustomMfc;
                        if (temperaturePort != null)
                        {
                            // The scale needs at least two points; with fewer, Current becomes
                            // ConversionError and the result stays OK.
                            if (temperaturePort.ScaleList.Count > 1u)
                            {
                                DoubleN tempValue = temperaturePort.ScaleList.ConvertLine(raw, port.Current.DecimalPlaces);
                                if (port.Trace)
                                {
                                    MsgMfc.SendTraceMessage(this, string.Concat(new string[] { "Converted ", tempValue.Value.ToString(), "° from ", raw.ToString(), " Ohm " }));
                                }
                                DoubleN kalibri = temperaturePort.Kalibri.Value;
                                if (kalibri != null && kalibri.HasValue)
                                {
                                    tempValue += kalibri.Value;
                                }
                                // The converted and calibrated value is checked strictly against
                                // Min and Max, without the tolerance band ConnectorValueSetInput
                                // allows.
                                if (tempValue < port.Current.Min || tempValue > port.Current.Max)
                                {
                                    port.Current.SetValueFromPin((DoubleN)NullReasons.OutOfRange, port.ReadBeforeWrite);
                                    ret = ResultInfo.Add(ret, new ResultInfo(SystemMessageId.ValueOutOfRange, new string[] { tempValue.ToString(), port.GetModulInfo() }, true));
                                    return ret;
                                }
                                port.Current.SetValueFromPin(tempValue, port.ReadBeforeWrite);
                                return ret;
                            }
                            else
                            {
                                port.Current.SetValueFromPin((DoubleN)NullReasons.ConversionError, port.ReadBeforeWrite);
                            }
                            return ret;
                        }
                        LogMfc.Debug("Invalid temperature custom port: " + port.MAddress.ToString() + ", config type: " + port.ConfigType.ToString());
                    }
                    else
                    {
                        CheckAndSetNull(port.Current, val.NullReason, port.ReadBeforeWrite);
                    }
                    return ret;
                }
                else if (port.AssignablePortType.HasFlag(AssignablePortTypes.AI010V) || port.AssignablePortType.HasFlag(AssignablePortTypes.AO010V))
                {
                    // Raw thousandths: 7250 gives 7.25.
                    DoubleN val = LockedReadInputRegisterChecked(analogInRegister, false, port, Trace);
                    if (val.HasValue)
                    {
                        ret = ConnectorValueSetInput(port.Current, val.Value / 1000.0, ret, port.ReadBeforeWrite, null);
                        return ret;
                    }
                    CheckAndSetNull(port.Current, val.NullReason, port.ReadBeforeWrite);
                    return ret;
                }
                else if (port.AssignablePortType.HasFlag(AssignablePortTypes.AI420mA))
                {
                    DoubleN val = LockedReadInputRegisterChecked(analogInRegister, false, port, Trace);
                    if (val.HasValue)
                    {
                        // A reading of exactly 0 counts as no sensor; anything else is
                        // thousandths, so 12000 gives 12.
                        if (val.Value == 0.0)
                        {
                            CheckAndSetNull(port.Current, NullReasons.NoInputSensor, port.ReadBeforeWrite);
                        }
                        else
                        {
                            ret = ConnectorValueSetInput(port.Current, val.Value / 1000.0, ret, port.ReadBeforeWrite, null);
                        }
                        return ret;
                    }
                    CheckAndSetNull(port.Current, val.NullReason, port.ReadBeforeWrite);
                    return ret;
                }
                else if (port.AssignablePortType.HasFlag(AssignablePortTypes.AO420mA))
                {
                    DoubleN val = LockedReadInputRegisterChecked(analogInRegister, false, port, Trace);
                    if (val.HasValue)
                    {
                        ret = ConnectorValueSetInput(port.Current, val.Value / 1000.0, ret, port.ReadBeforeWrite, null);
                        return ret;
                    }
                    CheckAndSetNull(port.Current, val.NullReason, port.ReadBeforeWrite);
                    return ret;
                }
                else if (port.AssignablePortType.HasFlag(AssignablePortTypes.AOPWM) || port.AssignablePortType.HasFlag(AssignablePortTypes.Phase))
                {
                    // Hundredths: 3750 gives 37.5.
                    DoubleN val = LockedReadInputRegisterChecked(analogInRegister, false, port, Trace);
                    if (val.HasValue)
                    {
                        ret = ConnectorValueSetInput(port.Current, val.Value / 100.0, ret, port.ReadBeforeWrite, null);
                        return ret;
                    }
                    CheckAndSetNull(port.Current, val.NullReason, port.ReadBeforeWrite);
                    return ret;
                }
                else
                {
                    // Ports with none of the handled flags return OK without any read.
                    if (!port.AssignablePortType.HasFlag(AssignablePortTypes.Impuls))
                    {
                        return ret;
                    }
                    DoubleN val = LockedReadInputRegisterChecked(analogInRegister, false, port, Trace);
                    if (val.HasValue)
                    {
                        // A port carrying the Impuls flag must be an ImpulsPortMfc; otherwise the
                        // cast throws and ends in the catch below.
                        ImpulsPortMfc impulsePort = (ImpulsPortMfc)port;
                        DoubleN totStart = impulsePort.TotStart.Value;
                        // The counter value is shown relative to TotStart; readings at or below
                        // TotStart leave Current unchanged. CalcTotal still receives the raw count in
                        // both cases.
                        if (totStart.HasValue && val.Value > totStart.Value)
                        {
                            // Example: TotStart 1000 and raw 1250 store 250 on Current.
                            double raw = val.Value - totStart.Value;
                            ret = ConnectorValueSetInput(port.Current, raw, ret, port.ReadBeforeWrite, null);
                        }
                        impulsePort.CalcTotal(ret, val.Value);
                        return ret;
                    }
                    CheckAndSetNull(port.Current, val.NullReason, port.ReadBeforeWrite);
                    return ret;
                }
            }
            catch (Exception)
            {
                // Any exception replaces the result and marks Current as CommunicationError
                // through CheckAndSetNull.
                ret = new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { "Renvatro Failed to read analog input: ADR: " + port.Modul.Address + " for register : " + analogInRegister });
                CheckAndSetNull(port.Current, NullReasons.CommunicationError, port.ReadBeforeWrite);
            }
            return ret;
        }
        /// <summary>
        /// Stores a converted value on a connector with calibration and range handling. A result
        /// that must stop turns into a CommunicationError null reason instead. Kalibri, when it has
        /// a value, is added first. Values within Min..Max are stored; values just outside, within
        /// the port's OutOfRangeTolerance, are clamped to the limit; values beyond the tolerance
        /// become OutOfRange and add a ValueOutOfRange entry.
        /// </summary>
        protected ResultInfo ConnectorValueSetInput(PortConnector pcon, double dValue, ResultInfo ri, bool bReadBeforeWrite, DoubleN dKalibri)
        {
            if (ri.MustStop)
            {
                CheckAndSetNull(pcon, NullReasons.CommunicationError, bReadBeforeWrite);
                return ri;
            }
            if (dKalibri != null && dKalibri.HasValue)
            {
                dValue += dKalibri.Value;
            }
            // Example: Min 0, Max 100, tolerance 2 both ways: 101.5 is stored as 100, 103 becomes
            // OutOfRange, −1 is stored as 0.
            if (dValue < pcon.Min || dValue > pcon.Max)
            {
                if (dValue < pcon.Min - pcon.Port.OutOfRangeToleranceDown || dValue > pcon.Max + pcon.Port.OutOfRangeToleranceUp)
                {
                    CheckAndSetNull(pcon, NullReasons.OutOfRange, bReadBeforeWrite);
                    ri = ResultInfo.Add(ri, new ResultInfo(SystemMessageId.ValueOutOfRange, new string[] { dValue.ToString(), pcon.Port.GetModulInfo() }, true));
                    return ri;
                }
                else if (dValue < pcon.Min)
                {
                    // Every stored value clears SetNull, so the next failure starts
                    // CheckAndSetNull's count afresh.
                    pcon.SetNull = false;
                    dValue = pcon.Min;
                    pcon.SetValueFromPin((DoubleN)dValue, bReadBeforeWrite);
                    return ri;
                }
                else if (dValue > pcon.Max)
                {
                    pcon.SetNull = false;
                    dValue = pcon.Max;
                    pcon.SetValueFromPin((DoubleN)dValue, bReadBeforeWrite);
                    return ri;
                }
            }
            else
            {
                pcon.SetValueFromPin((DoubleN)dValue, bReadBeforeWrite);
                pcon.SetNull = false;
            }
            return ri;
        }
        /// <summary>
        /// Applies a null reason only on a repeated failure: the first call just sets the
        /// connector's SetNull flag and keeps the previous value, the next call writes the reason.
        /// ConnectorValueSetInput clears the flag when it stores a value. Example: a read fails and
        /// the value stays 21.5; it fails again and the value becomes the null reason.
        /// </summary>
        protected static void CheckAndSetNull(PortConnector pcon, NullReasons nullReason, bool bReadBeforeWrite)
        {
            if (pcon.SetNull)
            {
                pcon.SetValueFromPin((DoubleN)nullReason, bReadBeforeWrite);
                return;
            }
            pcon.SetNull = true;
        }
        /// <summary>
        /// Decodes a module type code into its pin layout. DI pins are 1..pinsDI, digital outputs
        /// start after fromDOPin and analog outputs after fromAOPin, pulsePinOffset shifts counter
        /// registers, and minPwmPeriod above 0 marks modules that get PWM setup. Codes not listed
        /// leave every count at 0.
        /// </summary>
        protected static void GetVelvenexModulPins(ushort modulType, out int pinsDO, out int fromDOPin, out int pinsAO, out int fromAOPin, out int pinsDI, out bool manualMode, out int minPwmPeriod, out bool isPhase, out int pulsePinOffset)
        {
            pinsDO = 0;
            pinsAO = 0;
            pinsDI = 0;
            pulsePinOffset = 0;
            fromDOPin = 0;
            fromAOPin = 0;
            minPwmPeriod = 0;
            isPhase = false;
            ushort HAND_MODULE_CODE = 100;
            // Codes above 5800 are hand variants: manualMode is set and 100 is subtracted, so 5812
            // is laid out like 5712. 5800 itself stays unchanged and matches no case.
            if (modulType > 5800)
            {
                manualMode = true;
                modulType -= HAND_MODULE_CODE;
            }
            else
            {
                manualMode = false;
            }
            switch (modulType)
            {
                case 5700:
                    pinsDI = 8;
                    break;
                // Each of these type codes keeps every count at 0.
                case 5701:
                case 5702:
                case 5703:
                case 5704:
                case 5705:
                case 5706:
                case 5707:
                case 5708:
                case 5709:
                case 5711:
                case 5720:
                    break;
                case 5710:
                    pinsDI = 16;
                    break;
                case 5712:
                    pinsAO = 4;
                    fromAOPin = 8;
                    break;
                case 5713:
                case 5725:
                    pinsDO = 8;
                    break;
                case 5714:
                    pinsDO = 6;
                    break;
                case 5715:
                case 5722:
                    pinsDO = 8;
                    minPwmPeriod = 1;
                    break;
                case 5716:
                    pinsAO = 4;
                    fromAOPin = 4;
                    break;
                case 5717:
                    pinsDO = 16;
                    minPwmPeriod = 4;
                    break;
                case 5718:
                    pinsAO = 8;
                    break;
                // 5719 mixes all kinds: DI pins 1–4, DO pins 9–10, AO pins 11–12, and counter
                // registers shifted by 4.
                case 5719:
                    pinsDI = 4;
                    pulsePinOffset = 4;
                    pinsAO = 2;
                    pinsDO = 2;
                    fromDOPin = 8;
                    fromAOPin = 10;
                    break;
                case 5721:
                    pinsDI = 8;
                    pinsDO = 4;
                    fromDOPin = 8;
                    break;
                case 5723:
                    pinsDO = 8;
                    minPwmPeriod = 100;
                    isPhase = true;
                    break;
                case 5724:
                    pinsDO = 4;
                    break;
            }
        }
        /// <summary>
        /// Maps a port type and its ConfigType onto the code for a pin's configuration register, or
        /// NO_CONFIG. XI modules accept Analog and FastDI ports (ConfigType 1 or 2 gives 0) as well
        /// as the temperature family; NPTC modules accept only the temperature family. Example: a
        /// Temperature port with ConfigType 54 gives 4 on either kind.
        /// </summary>
        protected ushort GetUniversalConfigForType(PortTypes portType, byte configType, ModulConfigTypes modulConfigType)
        {
            ushort ret = NO_CONFIG;
            switch (modulConfigType)
            {
                case ModulConfigTypes.XI:
                    switch (portType)
                    {
                        case PortTypes.Analog:
                        case PortTypes.FastDI:
                            switch (configType)
                            {
                                case 1:
                                    ret = ANALOG_CONFIG_010V;
                                    break;
                                case 2:
                                    ret = ANALOG_CONFIG_010V;
                                    break;
                            }
                            break;
                        case PortTypes.Temperature:
                        case PortTypes.TemperatureCustom:
                        case PortTypes.Impuls:
                        case PortTypes.Wmz:
                        case PortTypes.Mixing:
                            // Temperature, TemperatureCustom, Impuls, Wmz and Mixing share one
                            // table: 6 → 1, 2 → 3, 56 → 9, 52 or 54 → 4, 53 or 55 → 5; any other
                            // ConfigType gives NO_CONFIG.
                            switch (configType)
                            {
                                case 6:
                                    ret = EINGANG_CONFIG_WIDERSTAND;
                                    break;
                                case 2:
                                    ret = EINGANG_CONFIG_TEMP_PT1000;
                                    break;
                                case 56:
                                    ret = EINGANG_CONFIG_TEMP_PT100;
                                    break;
                                case 52:
                                case 54:
                                    ret = EINGANG_CONFIG_TEMP_NI1000;
                                    break;
                                case 53:
                                case 55:
                                    ret = EINGANG_CONFIG_TEMP_NI1000TK5000;
                                    break;
                            }
                            break;
                    }
                    break;
                // Same temperature table as for XI, with no Analog or FastDI entry.
                case ModulConfigTypes.NPTC:
                    switch (portType)
                    {
                        case PortTypes.Temperature:
                        case PortTypes.TemperatureCustom:
                        case PortTypes.Impuls:
                        case PortTypes.Wmz:
                        case PortTypes.Mixing:
                            switch (configType)
                            {
                                case 6:
                                    ret = EINGANG_CONFIG_WIDERSTAND;
                                    break;
                                case 2:
                                    ret = EINGANG_CONFIG_TEMP_PT1000;
                                    break;
                                case 56:
                                    ret = EINGANG_CONFIG_TEMP_PT100;
                                    break;
                                case 53:
                                case 55:
                                    ret = EINGANG_CONFIG_TEMP_NI1000TK5000;
                                    break;
                                case 52:
                                case 54:
                                    ret = EINGANG_CONFIG_TEMP_NI1000;
                                    break;
                            }
                            break;
                    }
                    break;
            }
            return ret;
        }
        /// <summary>
        /// Five module types count as XI and one as NPTC; every other type is OTHER.
        /// </summary>
        protected ModulConfigTypes GetVelvenexAnalogModulConfigType(ModulTypes modulType)
        {
            ModulConfigTypes acm = ModulConfigTypes.OTHER;
            switch (modulType)
            {
                case ModulTypes.Velvenex2020E16XI:
                case ModulTypes.Velvenex2020E8XI4AO:
                case ModulTypes.Velvenex2020E4DI4XI2AO2DO:
                case ModulTypes.Velvenex2020E8XI4AO_H:
                case ModulTypes.Velvenex2020E4DI4XI2AO2DO_H:
                    acm = ModulConfigTypes.XI;
                    break;
                case ModulTypes.Velvenex2020E16NPTC:
                    acm = ModulConfigTypes.NPTC;
                    break;
                default:
                    break;
            }
            return acm;
        }
        #endregion
    }
}
