/*
 * Drives a family of Modbus I/O modules that all answer on one slave id and are told apart only by
 * register block. CreateIndexes ranks the modules on an interface by address and stores each block
 * base in a table, and every later call looks that base up. GetVelvenexModulPins turns the module
 * type code into pin counts and first-pin indexes, and each set or get method derives a register
 * from the port's MAddress and that layout. Every bus access holds ConnectInfo.LockObject, and
 * most also lock the port. Raw counts are scaled by fixed factors and range-checked in
 * ConnectorValueSetInput. Ports of type Modbus are passed to the ModbusComPort base instead.
 */
using System;
using System.Linq;
using System.Threading;

using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Communication.Modbus;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Futus;
using Lorralor.Assemble.Model.Ports.Wago;
using Lorralor.Core;

namespace Lorralor.Assemble.Model.Communication.Velvenex
{
    /// <summary>
    /// Port driver that adds the per-module register layout on top of ModbusComPort; it keeps one
    /// piece of state of its own, the block-base table filled by CreateIndexes.
    /// </summary>
    public class VelvenexModbusBase : ModbusComPort
    {
        /// <summary>
        /// Slave id passed on every read and write in this class, so all modules behind this port
        /// are reached through one slave and one shared register space.
        /// </summary>
        protected byte MODBUS_GENERAL_COM_ADDRESS; 
        /// <summary>
        /// In Modbus, slave address 0 is the protocol's broadcast address.
        /// </summary>
        protected const byte MODBUS_GENERAL_BROADCAST_ADDRESS = 0;       

        /// <summary>
        /// Size of one module's register block: CreateIndexes gives the module of rank i (counting
        /// from 0) the base (i + 1) * 100, so the third module on an interface starts at register
        /// 300.
        /// </summary>
        protected const ushort MODBUS_MODULE_OFFSET = 100;
        
        protected const ushort MODBUS_IR_HW							= 0;	// id of hw
        protected const ushort MODBUS_IR_SW							= 1;	// id of firmware
        /// <summary>
        /// Offsets 30 to 32 are used by EnableConfiguration as absolute registers, which puts them
        /// below the first module block at 100.
        /// </summary>
        protected const ushort MODBUS_COM_TIMEOUT					= 30;	// communication timeout config
        protected const ushort MODBUS_ENABLE_CONFIG					= 31;	// enable/disable general config option
        protected const ushort MODBUS_ENABLE_DEFAULT				= 32;	// enable/disable default values
        /// <summary>
        /// Key written to registers 31 and 32 by EnableConfiguration; it is a fixed value written
        /// as is, not a bit mask.
        /// </summary>
        public const ushort MODBUS_ENABLE_VALUE						= 4660;		// Value of bit MODBUS_ENABLE_CONFIG
        /// <summary>
        /// Input register at block base + 2 holding one bit per DI pin; GetPortValue reads it once
        /// and updates every DI port of the module from it.
        /// </summary>
        protected const ushort MODBUS_IR_DIG_IN						= 2;	// state of digital in (0..FALSE 1..TRUE 2..FOR MONOFLOP)
        protected const ushort MODBUS_IR_DIG_IN_MONOFLOP			= 3;	// monoflop config (0..disabled, 1..Falling Edge, 2..Rising Edge, 3..bothedges)
        /// <summary>
        /// Analog input channels start at block base + 4; GetPortValue adds MAddress - 1 - nrDI, so
        /// the first pin after the DI pins reads base + 4.
        /// </summary>
        protected const int MODBUS_IR_INPUT_BASE	 = 4; // each input channel has analog value

        /// <summary>
        /// Holding register at offset 0, which makes the DO bit field the block base itself;
        /// SetPortValue writes all DO states there in one request.
        /// </summary>
        protected const ushort MODBUS_HR_DO							= 0;	// state of digital outs (bit field)
        protected const int MODBUS_HR_OUTPUT_BASE					= 0;	// each output channel has analog value
        /// <summary>
        /// Written in two steps by GetPortValue for Impuls ports: first all bits cleared, then the
        /// counter's bit (MAddress - 1) set.
        /// </summary>
        protected const ushort MODBUS_HR_COUNTERS_RESET				= 17;	// bit field
        /// <summary>
        /// InitializeModul writes a mask of AOPWM pins here, with bit MAddress - 1 for each.
        /// </summary>
        protected const ushort MODBUS_HR_PWM_SELECT					= 34;	// bit field of  ANALOG_OUT_TYPE (in register MODBUS_HR_CONF_XC_BASE) has to be AO_CONFIG_PWM_OUTPUT at some stage if selected
        /// <summary>
        /// InitializeModul writes the clamped PWM period here, relative to the module base.
        /// </summary>
        protected const ushort MODBUS_HR_PWM_PERIOD					= 35;	// cycle time of pwm

        /// <summary>
        /// Per-pin config registers are addressed as base + 35 + MAddress - nrDI, so they are
        /// counted from the first pin after the DI pins.
        /// </summary>
        protected const ushort MODBUS_HR_CONF_XC_BASE				= 35;	// each pin has a config register

        /// <summary>
        /// SetPortValue reads this only for module types that report manual mode (type code above
        /// 5800).
        /// </summary>
        protected const ushort MODBUS_IR_HAND_MODUS                 = 50;    // bit field of manual mode (automatic = false)
        protected const ushort MODBUS_IR_HAND_VALUE                 = 51;    // bit field of manual value (off = false)
        /// <summary>
        /// Manual value registers for analog outputs, addressed as base + 52 + (AO index), where
        /// the AO index counts from 0 at the first AO pin.
        /// </summary>
        protected const ushort MODBUS_IR_HAND_POTIS_BASE            = 52;    // 8 analog in, no config


        /// <summary>
        /// Upper bound for the PWM period written by InitializeModul; the lower bound comes from
        /// the module layout's minPwmPeriod.
        /// </summary>
        protected const ushort MAX_PWM_PERIOD = 48000;
        /// <summary>
        /// Raw register counts are divided by these factors on reads and multiplied on writes, e.g.
        /// a temperature register of 215 gives 21.5 and a 10 V output of 4.5 is written as 4500.
        /// </summary>
        protected const ushort TEMP_FAKTOR = 10;
        /// <summary>
        /// PWM and phase values are scaled by 100 both ways: 37.5 is written as 3750 and a read of
        /// 3750 returns 37.5.
        /// </summary>
        protected const ushort PWM_FAKTOR = 100;
        protected const ushort VOLT_FAKTOR = 1000;
        protected const ushort AMP_FAKTOR = 1000;
        /// <summary>
        /// Resistance counts are tenths of an ohm: a read of 10850 gives 1085.0.
        /// </summary>
        protected const ushort OHM_FAKTOR = 10;

        /// <summary>
        /// Sentinel used two ways: GetUniversalConfigForType returns it when no code applies, and
        /// SetPortConfig then skips the write; GetPortConfig maps a config register reading of
        /// 65535 to AI_VOID.
        /// </summary>
        protected const ushort NO_CONFIG = 0xFFFF;
        /// <summary>
        /// Config code 0, the only analog config value GetPortConfig accepts for Analog and FastDI
        /// ports.
        /// </summary>
        protected const ushort ANALOG_CONFIG_010V = (ushort)0;
        /// <summary>
        /// A signed input reading equal to this is turned into NullReasons.NoInputSensor by
        /// LockedReadInputRegisterChecked instead of being scaled.
        /// </summary>
        protected const ushort EINGANG_MISSING_SIGNED = 8500;
        protected const ushort EINGANG_MISSING_UNSIGNED = 60000;
        /// <summary>
        /// Config codes written to the per-pin config register by SetPortConfig and decoded back by
        /// GetPortConfig's switch.
        /// </summary>
        protected const ushort EINGANG_CONFIG_WIDERSTAND = (ushort)1;
        protected const ushort EINGANG_CONFIG_TEMP_PT1000 = (ushort)3;
        protected const ushort EINGANG_CONFIG_TEMP_NI1000 = (ushort)4;
        protected const ushort EINGANG_CONFIG_TEMP_NI1000TK5000 = (ushort)5;
        protected const ushort EINGANG_CONFIG_TEMP_PT100 = (ushort)9;

        protected const int PWR_IR_PRO_PHASE = 2;
        protected const int PWR_IR_PRO_3PHASEN = 6;

        /// <summary>
        /// Kind of per-pin configuration a module type supports; OTHER means SetPortConfig and
        /// GetPortConfig do no config register traffic for that module.
        /// </summary>
        protected enum ModulConfigTypes
        {
            OTHER = 0,
            XI = 1,
            NPTC = 2
        };

        /// <summary>
        /// Block base per module, indexed by the module's Address, so an Address must lie in 0..255
        /// or the lookup throws IndexOutOfRangeException. Entries not set by CreateIndexes stay 0.
        /// </summary>
        ushort[] analogInRegister = new ushort[256];
        
        #region Initialization

        public VelvenexModbusBase()
		{
		}

        //Modbus Protokoll Address for Modul (Modul Base Address)
        protected ushort GetModuleBaseRegister(AnyModulMfc modul)
        {
            // Returns whatever CreateIndexes stored; a module it has not ranked gets 0, which puts
            // its block at the bottom of the register space.
            return analogInRegister[modul.Address];
        }

        /// <summary>
        /// Assigns block bases by rank, not by address: modules with addresses 3, 7 and 12 get 100,
        /// 200 and 300, so gaps between addresses leave no gaps between blocks. Entries from an
        /// earlier run that no longer match a module are not cleared.
        /// </summary>
        public override void CreateIndexes(CommunicationInterface interf)
        {
            // Only modules whose ConnectionObject is this interface take part, and sorting by
            // Address makes the ranking repeatable across calls.
            AnyModulMfc[] sortedModuls = interf.Schema.ModulesMfc.Values
                                               .Where(m => m.ConnectionObject == interf)
                                               .OrderBy(m => m.Address).ToArray();

            for (int i = 0; i < sortedModuls.Length; i++)
            {
                AnyModulMfc modul = sortedModuls[i];
                // Rank i is 0-based, hence the + 1: the first module never gets base 0.
                analogInRegister[modul.Address] = (ushort)((i + 1) * MODBUS_MODULE_OFFSET); 
            }
        }

        /// <summary>
        /// Writes the enable key to absolute registers 31 and 32 of the slave, not to any module
        /// block. Failures of either write show up only as a message or a debug log line, and the
        /// result is OK in every case.
        /// </summary>
        protected ResultInfo EnableConfiguration()
        {
            //required for changing config. Is not persistent over reset!
            ResultInfo ri = ResultInfo.OK;

            // Holds the connection lock across both writes so no other request on the shared
            // connection lands between them.
            lock (ConnectInfo.LockObject)
            {
                try
                {
                    if (_modbus.WriteRegisterDouble(MODBUS_GENERAL_COM_ADDRESS, MODBUS_ENABLE_CONFIG, MODBUS_ENABLE_VALUE, Trace))
                    {
                        if (Trace) MsgMfc.SendMessage(this, SystemMessageId.InitializePort, "WriteRegister EnableConfiguration");
                    }
                    else
                        MsgMfc.SendMessage(this, SystemMessageId.InitializePortError, "WriteRegister EnableConfiguration");
                }
                catch (Exception e) { LogMfc.Debug("WriteRegister EnableConfiguration failed: " + e.Message); }

                // The second write has its own try, so it still runs when the first one threw.
                try
                {
                    //Enable Default values. Can only set or get values, if this is enabled or enable config is not persistent!
                    if (_modbus.WriteRegisterDouble(MODBUS_GENERAL_COM_ADDRESS, MODBUS_ENABLE_DEFAULT, MODBUS_ENABLE_VALUE, Trace))
                    {
                        if (Trace) MsgMfc.SendMessage(this, SystemMessageId.InitializePort, "WriteRegister EnableDefault");
                    }
                    else
                        MsgMfc.SendMessage(this, SystemMessageId.InitializePortError, "WriteRegister EnableDefault");
                }
                catch (Exception e) { LogMfc.Debug("WriteRegister EnableDefault failed: " + e.Message); }
            }

            return ri;
        }

        /// <summary>
        /// Configures PWM for module types whose layout has minPwmPeriod above 0; for every other
        /// type it only computes the layout and returns OK. Any exception inside, including a bad
        /// PWMModulType setting, becomes an entry in the returned result instead of propagating.
        /// </summary>
        public override ResultInfo InitializeModul(AnyModulMfc modul)
        {
            ResultInfo ri = ResultInfo.OK;

            lock (ConnectInfo.LockObject)
            {
                try
                {
                    // Only used in the trace line below; the register math uses the block base
                    // from GetModuleBaseRegister.
                    ushort moduleBaseModbusAddress = (ushort)modul.Address;
                    if (Trace) LogMfc.Debug("VelvenexModbusBase.InitializeModul: " + ((ModulTypes)modul.ModulType).ToString() + "(" + moduleBaseModbusAddress);

                    int nrDO, fromDOPin, nrAO, fromAOPin, nrDI;
                    bool manualMode;
                    int minPwmPeriod;
                    bool isPhase;
                    int pulsePinOffset;

                    // The pin layout is needed for nrDO and minPwmPeriod; everything else it
                    // returns is unused here.
                    GetVelvenexModulPins((ushort)modul.ModulType, out nrDO, out fromDOPin, out nrAO, out fromAOPin, out nrDI, out manualMode, out minPwmPeriod, out isPhase, out pulsePinOffset);

                    if (_modbus == null)
                    {
                        // simulationsmudus
                        return ri;
                    }

                    #region calc base modbus address 
                    // Block base from CreateIndexes; the PWM registers below are offsets from it.
                    ushort moduleBaseAKS2020Address = GetModuleBaseRegister(modul);
                    #endregion

                    #region Init Output registers

                    // Only layouts with a nonzero minPwmPeriod reach this block: type codes 5715,
                    // 5722, 5717 and 5723, or their manual variants 100 higher.
                    if (minPwmPeriod > 0)
                    {
                        //AO PWM pins
                        long longAOPWMPins = 0; // bool array by bits
                        // Builds the PWM select mask from the module's own ports: each port with
                        // MAddress 1..nrDO whose type is AOPWM sets bit MAddress - 1, so AOPWM
                        // ports 2 and 5 give 0x0012.
                        foreach (PortBaseMfc p in modul.PortListMfc.Values)
                        {
                            if (p != null &&
                                p.MAddress <= nrDO)
                            {
                                BasicPortBaseMfc basicPort = p as BasicPortBaseMfc;
                                if (basicPort != null)
                                {
                                    // Tests equality instead of HasFlag, so a port whose type
                                    // combines AOPWM with another flag is not selected.
                                    if (basicPort.AssignablePortType == AssignablePortTypes.AOPWM)
                                    {
                                        // Bits.SetBit works on a long, but only the low 16 bits
                                        // reach the register because of the ushort cast in the
                                        // write.
                                        Bits.SetBit(ref longAOPWMPins, p.MAddress - 1, true);
                                    }
                                }
                            }
                        }

                        // MODBUS_HR_PWM_SELECT
                        // bit field enabled PWM
                        if (_modbus.WriteRegisterDouble(MODBUS_GENERAL_COM_ADDRESS, (ushort)(moduleBaseAKS2020Address + MODBUS_HR_PWM_SELECT), (ushort)longAOPWMPins, Trace))
                        {
                            // A failed mask write is reported as InitializePortError but does not
                            // stop the period write that follows.
                            if (Trace) MsgMfc.SendMessage(modul, SystemMessageId.InitializePort, "WriteRegister PWM_SELECT: " + longAOPWMPins.ToString("X4"));
                        }
                        else
                        {
                            MsgMfc.SendMessage(modul, SystemMessageId.InitializePortError, "WriteRegister PWM_SELECT: " + longAOPWMPins.ToString("X4"));
                        }
                        
                        // Default of 1000 is used when the module has no PWMModulType setting; the
                        // missing setting is still reported as an error message.
                        int pwmModulType = 1000;
                        if (modul.Settings.ContainsKey(CustomSettingsType.PWMModulType))
                        {
                            // Convert.ToUInt16 throws for a setting that is not a number in
                            // 0..65535, and the outer catch turns that into the result.
                            pwmModulType = Convert.ToUInt16(modul.Settings[CustomSettingsType.PWMModulType]);
                        }
                        else
                        {
                            MsgMfc.SendMessage(modul, SystemMessageId.InitializePortError, "Missing PWMModulType setting");
                        }

                        // Integer division: a setting of 10 gives 100, the default 1000 gives 1,
                        // any setting above 1000 gives 0, and a setting of 0 throws
                        // DivideByZeroException, which the outer catch records.
                        int pwmPeriode = 1000 / pwmModulType;

                        // Clamps to [minPwmPeriod, 48000]; for type code 5717 (minimum 4) a
                        // setting of 500 gives 2, which is raised to 4.
                        if (pwmPeriode > MAX_PWM_PERIOD)
                        {
                            pwmPeriode = MAX_PWM_PERIOD;
                        }
                        else if (pwmPeriode < minPwmPeriod)
                        {
                            pwmPeriode = minPwmPeriod;
                        }

                        //PWM period
                        //PWM cycle time
                        if (_modbus.WriteRegisterDouble(MODBUS_GENERAL_COM_ADDRESS, (ushort)(moduleBaseAKS2020Address + MODBUS_HR_PWM_PERIOD), (ushort)(pwmPeriode), Trace))
                        {
                            if (Trace) MsgMfc.SendMessage(modul, SystemMessageId.InitializePort, "WriteRegister PWM_PERIOD: " + pwmPeriode.ToString());
                        }
                        else
                        {
                            MsgMfc.SendMessage(modul, SystemMessageId.InitializePortError, "WriteRegister PWM_PERIOD: " + pwmPeriode.ToString());
                        }
                    }

                    #endregion
                }
                catch (Exception e)
                {
                    // The connection's DetailName is attached so the failing port can be
                    // identified; the lock is released on the way out.
                    ri = ResultInfo.Add(ri, new ResultInfo(e, "Module Config failed: " + _connectInfo.DetailName));
                }
            }
            return ri;
        }

        /// <summary>
        /// Nothing is written to the module on uninitialize.
        /// </summary>
        public override ResultInfo UnInitializeModul(AnyModulMfc modul)
        {
            return ResultInfo.OK;
        }

        /// <summary>
        /// Writes the per-pin configuration of one port and then pushes the port's value, merging
        /// every failure into the returned result. Order inside: Modbus ports go to the base class,
        /// PID ports are rejected, modules of kind XI or NPTC get a config register write, and the
        /// value write only follows if nothing before it made the result stop.
        /// </summary>
        public override ResultInfo SetPortConfig(BasicPortBaseMfc port)
        {
            ResultInfo ri;
            try
            {
                // A port without a module is reported as ComPortMissing without touching the bus.
                if (port.Modul == null)
                {
                    ri = new ResultInfo(SystemMessageId.ComPortMissing, new string[] { "Port.Modul is null" }, true);
                }
                else
                {
                    ResultInfo subResult = ResultInfo.OK;
                    ushort moduleBaseAKS2020Address;

                    lock (ConnectInfo.LockObject)
                    {
                        if (port.PortType == PortTypes.Modbus)
                        {
                            // Returning from inside the lock statement releases the connection
                            // lock before the base class runs.
                            return base.SetPortConfig(port);
                        }

                        #region read base register from unit
                        moduleBaseAKS2020Address = GetModuleBaseRegister(port.Modul);
                        #endregion

                        int nrDO, 
                            fromDOPin,
                            nrAO,
                            fromAOPin,
                            nrDI;

                        bool manualMode;
                        int minPwmPeriod;
                        bool isPhase;
                        int pulsePinOffset;

                        // Only nrDI is used from this call, to index the config register.
                        GetVelvenexModulPins((ushort)port.Modul.ModulType, out nrDO, out fromDOPin, out nrAO, out fromAOPin, out nrDI, out manualMode, out minPwmPeriod, out isPhase, out pulsePinOffset);

                        // PID010V ports are rejected before any register is written.
                        if (port.PortType == PortTypes.PID010V)
                        {
                            ri = new ResultInfo(SystemMessageId.InitializePortError, "PID Port not implemented!");
                            return ri;
                        }

                        ModulConfigTypes configType = GetVelvenexAnalogModulConfigType((ModulTypes)port.Modul.ModulType);
                        if (configType != ModulConfigTypes.OTHER)
                        {
                            // Port types that the mapping does not cover, such as a Relais port on
                            // an XI module, get NO_CONFIG and no write.
                            ushort config = GetUniversalConfigForType(port.PortType, port.ConfigType, configType);
                            if (config != NO_CONFIG)
                            {
                                // With base 100, nrDI 4 and MAddress 5 this gives 100 + 35 + 5 - 4
                                // = 136.
                                ushort reg = (ushort)(moduleBaseAKS2020Address + MODBUS_HR_CONF_XC_BASE + port.MAddress - nrDI);
                                // A failed write adds ComPortCommandError but does not end the
                                // method, so the value step below still runs.
                                if (!_modbus.WriteRegisterDouble(MODBUS_GENERAL_COM_ADDRESS, reg, config, port.Trace || Trace))
                                {
                                    subResult = ResultInfo.Add(subResult, new ResultInfo(SystemMessageId.ComPortCommandError, "WriteRegister port config on modul:" + port.Modul.Address + ", reg:" + reg + ", value:" + config));
                                }
                            }
                        }
                    }

                    //Validation Config
                    if (port.Current.IsInput)
                    {
                        // For input connectors a zero is written to base + MAddress through
                        // SetAnalogOutputValue, outside the connection lock taken above; that
                        // helper locks again on its own.
                        ushort reg = (ushort)(moduleBaseAKS2020Address + port.MAddress);
                        subResult = ResultInfo.Add(subResult, SetAnalogOutputValue(0, reg, port, Trace));
                    }

                    //if SetPortValue fails or SetMode fails then the port is not canconnect
                    if (subResult.CanContinue)
                    {
                        // Only reached when neither the config write nor the zero write produced a
                        // stopping result.
                        port.Current.PinValue = 0;// has to be done after connected

                        if (port.Current.IsInput)
                        {
                            port.SetPortValue();
                        }
                    }
                    // The merged result of the config write and the zero write is what the caller
                    // sees.
                    ri = subResult;
                }
            }
            catch(TimeoutException)
            {
                // Timeouts are reported as PortSetValueFailed; any other exception is logged with
                // the port's MAddress and ConfigType and wrapped.
                ri = new ResultInfo(SystemMessageId.PortSetValueFailed, "TimeoutException");
            }
            catch (Exception e)
            {
                LogMfc.DebugExc("SetPortConfig for port with MAddress = " + port.MAddress.ToString() + " and configType = " + port.ConfigType.ToString(), e);
                ri = new ResultInfo(e, "");
            }

            return ri;
        }

        /// <summary>
        /// Reads a port's configuration back from its module and stores the decoded value in
        /// port.ConfigType. Modbus ports go to the base class, modules of kind OTHER return OK
        /// without a read, and a register that cannot be read leaves ConfigType as it was without
        /// reporting an error.
        /// </summary>
        public override ResultInfo GetPortConfig(BasicPortBaseMfc port)
        {
            // The open check comes before any port test, so a closed connection is reported even
            // for a port without a module.
            if (!_modbus.IsOpen())
            {
                return new ResultInfo(SystemMessageId.PortGetValueFailed, "Communication Port not open");
            }

            ResultInfo ri = ResultInfo.OK;

            try
            {
                if (port.Modul == null)
                {
                    return new ResultInfo(SystemMessageId.ComPortMissing, true);
                }

                ushort moduleBaseModbusAKS2020Address = GetModuleBaseRegister(port.Modul);

                if (port.PortType == PortTypes.Modbus)
                {
                    return base.GetPortConfig(port);
                }

                // The module kind decides whether there is a config register at all; only XI and
                // NPTC modules have one.
                ModulConfigTypes configType = GetVelvenexAnalogModulConfigType((ModulTypes)port.Modul.ModulType);

                if (configType != ModulConfigTypes.OTHER)
                {
                    // Indexed from the first non-DI pin, as SetPortConfig writes it.
                    int nrDI;
                    GetVelvenexModulPins((ushort)port.Modul.ModulType, out _, out _, out _, out _, out nrDI, out _, out _, out _, out _);
                    ushort universalConfigReg = (ushort)(GetModuleBaseRegister(port.Modul) + MODBUS_HR_CONF_XC_BASE + port.MAddress - nrDI);
                    if (port.PortType == PortTypes.Analog || port.PortType == PortTypes.FastDI)
                    {
                        // LockedReadHoldingRegister turns timeouts and exceptions into a
                        // value-less DoubleN, so a failed read skips the decoding below silently.
                        DoubleN result = LockedReadHoldingRegister(universalConfigReg, port, Trace);
                        if (result.HasValue)
                        {
                            // Only code 0 is recognised for Analog and FastDI ports; any other
                            // reading, e.g. 1, adds an error naming the value and leaves
                            // ConfigType unchanged.
                            if ((int)result.Value == 0)
                            {
                                port.ConfigType = (byte)PortConfigsMfc.AI_010V;
                            }
                            else
                                ri = ResultInfo.Add(ri, new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { "Analog config is: " + result.ToString() + ". Config not implemented." }, true));
                        }
                    }
                    else if (port.PortType == PortTypes.Relais || port.PortType == PortTypes.TimeRelais)
                    {
                        //DO is treated as relais, set by configtype
                    }
                    else if (port.PortType == PortTypes.Temperature || port.PortType == PortTypes.TemperatureCustom)
                    {
                        //Analog config type
                        DoubleN analogConfigValue = LockedReadHoldingRegister(universalConfigReg, port, Trace);

                        if (analogConfigValue.HasValue)
                        {
                            // The register is read unsigned, so NO_CONFIG comes back as 65535 and
                            // matches its case below.
                            int analogConfigType = (int)analogConfigValue.Value;

                            switch (analogConfigType)                                
                            {
                                case EINGANG_CONFIG_TEMP_PT1000:
                                    port.ConfigType = (byte)PortConfigsMfc.AI_PT1000;
                                    break;
                                case EINGANG_CONFIG_TEMP_PT100:
                                    port.ConfigType = (byte)PortConfigsMfc.AI_PT100;
                                    break;                                
                                case EINGANG_CONFIG_WIDERSTAND:
                                    port.ConfigType = (byte)PortConfigsMfc.AI_WDSTND;
                                    break;                                
                                    
                                case EINGANG_CONFIG_TEMP_NI1000:
                                    // Code 4 always decodes to AI_NI1000TK6180, because
                                    // GetUniversalConfigForType writes the same code for
                                    // AI_NI1000TK6180 and AI_NI1000TK6180Ohm; the same holds for
                                    // code 5 and the two TK5000 variants.
                                    port.ConfigType = (byte)PortConfigsMfc.AI_NI1000TK6180;
                                    break;
                                case EINGANG_CONFIG_TEMP_NI1000TK5000:
                                    port.ConfigType = (byte)PortConfigsMfc.AI_NI1000TK5000;
                                    break;
                                case NO_CONFIG:
                                    port.ConfigType = (byte)PortConfigsMfc.AI_VOID;
                                    break;
                                // Codes with no case, for example 2, add an error and leave
                                // ConfigType unchanged.
                                default:
                                    ri = ResultInfo.Add(ri, new ResultInfo(SystemMessageId.ComPortCommandError, new string[] { "Analog config is: " + analogConfigValue.ToString() + ". Config not implemented." }, true));
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // Port types outside the analog, relais and temperature groups are refused
                        // as InvalidPortType on XI and NPTC modules.
                        ri = ResultInfo.Add(ri, new ResultInfo(SystemMessageId.InvalidPortType, new string[] { port.PortType.ToString() }, true));
                    }
                }
            }            
            catch (Exception e)
            {
                // The exception is appended to any error already collected rather than replacing
                // it.
                ri = ResultInfo.Add(ri, new ResultInfo(e, "GetPortConfig failed"));
            }

            return ri;
        }

        /// <summary>
        /// Non-Modbus ports have no mode register, so after the open and module checks this returns
        /// OK without bus traffic; only Modbus ports go to the base class.
        /// </summary>
        public override ResultInfo SetPortMode(KombiPortBaseMfc port)
        {
            if (!_modbus.IsOpen())
            {
                return new ResultInfo(SystemMessageId.PortSetValueFailed, "Communication Port not open");
            }

            try
            {
                if (port.Modul == null)
                {
                    return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { "Port.Modul not found" }, true);
                }

                if (port.PortType == PortTypes.Modbus)
                {
                    return base.SetPortMode(port);
                }

                //set is done in setPortValue, has no own register
                return ResultInfo.OK;
            }
            catch (Exception ex)
            {
                return new ResultInfo(ex, "SetVentilMode failed");
            }
        }

        /// <summary>
        /// Mirrors SetPortMode: Modbus ports go to the base class, all others get OK without a
        /// read.
        /// </summary>
        public override ResultInfo GetPortMode(KombiPortBaseMfc port)
        {
            if (!_modbus.IsOpen())
            {
                return new ResultInfo(SystemMessageId.PortGetValueFailed, "Communication Port not open");
            }

            try
            {
                if (port.Modul == null)
                {
                    return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { "Port.Modul not found" }, true);
                }

                if (port.PortType == PortTypes.Modbus)
                {
                    return base.GetPortMode(port);
                }

                return ResultInfo.OK;
            }
            catch (Exception ex)
            {
                return new ResultInfo(ex, "SetVentilMode failed");
            }
        }
        #endregion

        #region Set and Get Value

        /// <summary>
        /// Probes input registers 1, 101, 201 and so on, one per 100-register step, and records
        /// each positive reading as text. The scan stops at the first reading that is missing or
        /// not above zero; the array always has 125 slots and the unused ones stay null.
        /// </summary>
        public override string[] GetAllModules()
        {
            string[] moduleNames = new string[125];

            for (int x = 0; x < moduleNames.Length; x++)
            {
                ushort modbusModuleId = (ushort)((x * MODBUS_MODULE_OFFSET) + 1);

                // ReadInputRegister returns a null reason instead of throwing, so a bus error ends
                // the scan like an empty slot does.
                DoubleN dHW = ReadInputRegister(modbusModuleId, Trace);
                if (!dHW.HasValueGT0)
                    break;

                moduleNames[x] = dHW.ToString();
            }

            return moduleNames;
        }

        /// <summary>
        /// Uses the port's Current connector as the value source.
        /// </summary>
        public override ResultInfo SetPortValue(BasicPortBaseMfc port)
        {
            return SetPortValue(port, port.Current);
        }

        /// <summary>
        /// Writes one port's value to its module. Non-Modbus ports go through these steps: module
        /// layout and base lookup, manual mode refresh for manual-capable modules, an optional read
        /// before write, then one write path chosen by the port's type flags: the DO bit field
        /// (plus an analog register for PWM and phase), a 10 V output, or a 4..20 mA output.
        /// Timeouts give PortSetValueFailed and other exceptions are logged and wrapped.
        /// </summary>
        public override ResultInfo SetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            if (!_modbus.IsOpen())
            {
                return new ResultInfo(SystemMessageId.PortSetValueFailed, "Communication Port not open");
            }

            if (port.Modul == null)
            {
                return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { "Port.Modul not found" }, true);
            }

            try
            {
                if (port.PortType == PortTypes.Modbus)
                {
                    return base.SetPortValue(port, connector);
                }

                int nrDO,      //Anzahl wie viele DO Pins das Modul hat
                    fromDOPin,
                    nrAO,      //Anzahl wie viele AO Pins das Modul hat
                    fromAOPin,
                    nrDI;      //Anzahl wie viele DI Pins das Modul hat

                bool manualMode;
                int minPwmPeriod;
                bool isPhase;
                int pulsePinOffset;
                // The layout decides which MAddress range counts as DO and AO and whether manual
                // mode applies.
                GetVelvenexModulPins(port.Modul.ModulType, out nrDO, out fromDOPin, out nrAO, out fromAOPin, out nrDI, out manualMode, out minPwmPeriod, out isPhase, out pulsePinOffset);

                // Every register written below is an offset from this block base.
                ushort moduleBaseAKS2020Address = GetModuleBaseRegister(port.Modul);

                // manualMode is true only for type codes above 5800.
                if (manualMode == true)
                {
                    IManualModeMfc manualPort = port as IManualModeMfc;

                    // The refresh runs only when the port itself is in active manual mode and the
                    // module has at least one DO or AO pin.
                    if (manualPort != null && manualPort.ManualModeIsActive && (nrDO + nrAO) > 0)
                    {
                        // Locks are taken connection first, then port, as in every other method
                        // here. Monitor locks are re-entrant, so helpers called inside that lock
                        // the connection again do not block.
                        lock (ConnectInfo.LockObject) lock (port)
                            {
                                //Read Input status data to decide value in Manual mode
                                //Each input bit (0-8) set - automatic(MANUAL_MODE = 0), reset - manual mode(MANUAL_MODE = 1)
                                ushort readHandModusRegister = (ushort)(moduleBaseAKS2020Address + MODBUS_IR_HAND_MODUS);
                                // The mode register holds one bit per output; its bit layout is
                                // described just above.
                                DoubleN handMode = ReadInputRegister(readHandModusRegister, port.Trace || Trace);

                                if (handMode.HasValue)
                                {
                                    // Starting at 0 means that when no output is in manual mode,
                                    // the value register is not read and every status below is set
                                    // to false.
                                    DoubleN handValue = 0;
                                    if (handMode.HasValueGT0)
                                    {
                                        //Each input bit (0-8) set - 1(true), reset - 0(false)
                                        ushort readHandValueRegister = (ushort)(moduleBaseAKS2020Address + MODBUS_IR_HAND_VALUE);
                                        handValue = ReadInputRegister(readHandValueRegister, port.Trace || Trace);
                                        if (!handValue.HasValue)
                                        { LogMfc.Debug("Module " + port.Modul.Address.ToString() + ", Manual Mode read Value register failed: " + readHandValueRegister.ToString()); }
                                    }

                                    if (handValue.HasValue)
                                    {
                                        // Bit positions count from the first DO pin, and AO pins
                                        // follow after the nrDO DO bits.
                                        short shortHandMode = (short)handMode.Value;
                                        short shortHandValue = (short)handValue.Value;

                                        if (nrDO > 0)
                                        {
                                            // DO pins span fromDOPin + 1 to fromDOPin + nrDO; for
                                            // type code 5721 (fromDOPin 8, nrDO 4) that is
                                            // MAddress 9..12.
                                            ushort minRegiser = (ushort)(fromDOPin + 1);
                                            ushort maxRegister = (ushort)(minRegiser + nrDO - 1);

                                            foreach (PortBaseMfc p in port.Modul.PortListMfc.Values)
                                            {
                                                if (p != null &&
                                                    p.MAddress >= minRegiser &&
                                                    p.MAddress <= maxRegister)
                                                {
                                                    IManualModeMfc pManualPort = p as IManualModeMfc;
                                                    if (pManualPort != null && pManualPort.ManualModeIsActive)
                                                    {
                                                        BasicPortBaseMfc basicPort = p as BasicPortBaseMfc;
                                                        if (basicPort != null)
                                                        {
                                                            if (basicPort.AssignablePortType.HasFlag(AssignablePortTypes.DO) ||
                                                                basicPort.AssignablePortType.HasFlag(AssignablePortTypes.AOPWM) ||
                                                                basicPort.AssignablePortType.HasFlag(AssignablePortTypes.Phase))
                                                            {
                                                                // With type code 5721, MAddress 11 gives bit 2; a
                                                                // mode register of 0x0004 marks it manual and bit 2
                                                                // of the value register picks Max or Min.
                                                                int bitPosition = (p.MAddress - minRegiser);

                                                                //_manualModeStatus = Automatic(0) : true, Manual(1) : false
                                                                pManualPort.ManualModeStatus = Bits.IsBitSet(shortHandMode, bitPosition);

                                                                if (pManualPort.ManualModeStatus)
                                                                {
                                                                    //_manualModeValue = Off(0) : false, On(1) : true
                                                                    double pValue = Bits.IsBitSet(shortHandValue, bitPosition) ? basicPort.Current.Max : basicPort.Current.Min;
                                                                    // Every manual-mode DO port on the module is
                                                                    // updated, not only the port being written.
                                                                    basicPort.Current.SetValueFromPin(pValue, basicPort.ReadBeforeWrite);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        if (nrAO > 0)
                                        {
                                            ushort minRegiser = (ushort)(fromAOPin + 1);
                                            ushort maxRegister = (ushort)(minRegiser + nrAO - 1);
                                            // Manual analog values are read from base + 52
                                            // onwards, one register per AO pin.
                                            int manualOffset = moduleBaseAKS2020Address + MODBUS_IR_HAND_POTIS_BASE;

                                            foreach (PortBaseMfc p in port.Modul.PortListMfc.Values)
                                            {
                                                if (p != null &&
                                                    p.MAddress >= minRegiser &&
                                                    p.MAddress <= maxRegister)
                                                {
                                                    IManualModeMfc pManualPort = p as IManualModeMfc;
                                                    if (pManualPort != null && pManualPort.ManualModeIsActive)
                                                    {
                                                        BasicPortBaseMfc basicPort = p as BasicPortBaseMfc;
                                                        // DO, PWM and phase ports are left to the DO loop
                                                        // above even if their MAddress falls in the AO
                                                        // range.
                                                        if (basicPort != null && !(basicPort.AssignablePortType.HasFlag(AssignablePortTypes.DO) ||
                                                            basicPort.AssignablePortType.HasFlag(AssignablePortTypes.AOPWM) ||
                                                            basicPort.AssignablePortType.HasFlag(AssignablePortTypes.Phase)))
                                                        {
                                                            // AO bits follow the DO bits: for type code 5719
                                                            // (fromAOPin 10, nrDO 2) MAddress 12 gives 12 - 11 +
                                                            // 2 = 3.
                                                            int bitPosition = p.MAddress - minRegiser + nrDO;
                                                            //_manualModeStatus = Automatic(0) : true, Manual(1) : false
                                                            pManualPort.ManualModeStatus = Bits.IsBitSet(shortHandMode, bitPosition);

                                                            if (pManualPort.ManualModeStatus)
                                                            {
                                                                ushort analogPortAddress;
                                                                if (Bits.IsBitSet(shortHandValue, bitPosition))
                                                                {
                                                                    // Subtracting nrDO again gives the AO index: in the
                                                                    // example above, bit 3 reads base + 52 + 1.
                                                                    analogPortAddress = (ushort)(manualOffset + bitPosition - nrDO);
                                                                    // The potentiometer reading is scaled by the port's
                                                                    // type in LockedReadAnalogInputValue, e.g. 5000
                                                                    // becomes 5.0 for a 10 V output.
                                                                    LockedReadAnalogInputValue(basicPort, analogPortAddress);
                                                                }
                                                                else
                                                                {
                                                                    // A clear value bit sets the port to its minimum
                                                                    // without reading the manual value register.
                                                                    basicPort.Current.SetValueFromPin(basicPort.Current.Min, basicPort.ReadBeforeWrite);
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
                                { LogMfc.Debug("Module " + port.Modul.Address.ToString() + ", Manual Mode read Value register failed: " + readHandModusRegister.ToString()); }
                            }
                    }
                }

                // The value is refreshed from the module first; a failed read is only reported and
                // the write still goes ahead.
                if (port.ReadBeforeWrite)
                {
                    ResultInfo readResult = GetPortValue(port);
                    if (!readResult.CanContinue)
                    {
                        MsgMfc.SendResult(port, readResult);
                    }
                }

                if (manualMode == true)
                {
                    IManualModeMfc manualPort = port as IManualModeMfc;
                    if (manualPort != null)
                    {
                        // Input2Current runs before Current.Value is read below, for
                        // manual-capable module types only.
                        manualPort.Input2Current();
                    }
                }

                DoubleN dValue = port.Current.Value;

                // A port without a value writes its minimum, which for a DO pin means off.
                if (!dValue.HasValue)
                {
                    dValue = port.Current.Min;
                }

                if (port.AssignablePortType.HasFlag(AssignablePortTypes.DO) ||
                    port.AssignablePortType.HasFlag(AssignablePortTypes.AOPWM) ||
                    port.AssignablePortType.HasFlag(AssignablePortTypes.Phase))
                {
                    // DO, PWM and phase ports must lie in the DO pin range; anything outside
                    // returns an error before any lock is taken.
                    ushort minRegiser = (ushort)(fromDOPin + 1);
                    ushort maxRegister = (ushort)(minRegiser + nrDO - 1);

                    if (port.MAddress < minRegiser ||
                        port.MAddress > maxRegister)
                    { return new ResultInfo(SystemMessageId.PortSetValueFailed, "Port address out of range"); }

                    #region allocate digital pin baseBinaryDOAddress
                    // The DO bit field sits at offset MODBUS_HR_DO, which is 0, so its register is
                    // the block base.
                    ushort baseBinaryDOAddress = moduleBaseAKS2020Address;
                    #endregion

                    lock (ConnectInfo.LockObject) lock (port)
                        {
                            try
                            {
                                //Binärwerte in Register setzen
                                long longValue = 0; // bool array by bits
                                // All DO states share one register, so the mask is rebuilt from
                                // every port in the range: the port being written contributes
                                // dValue, the others their Current value. With type code 5721,
                                // setting MAddress 10 on while 12 is already on gives bits 1 and
                                // 3, 0x000A.
                                foreach (PortBaseMfc p in port.Modul.PortListMfc.Values)
                                {
                                    if (p != null &&
                                        p.MAddress >= minRegiser &&
                                        p.MAddress <= maxRegister)
                                    {
                                        BasicPortBaseMfc basicPortOther = p as BasicPortBaseMfc;
                                        if (basicPortOther != null)
                                        {
                                            // A port counts as on only when its value is strictly
                                            // above its minimum; a port with no value counts as
                                            // off.
                                            if ((port == p && dValue > port.Current.Min) || (basicPortOther.Current.Value.HasValue && basicPortOther.Current.Value.Value > basicPortOther.Current.Min))
                                            {
                                                Bits.SetBit(ref longValue, p.MAddress - minRegiser, true);
                                            }
                                        }
                                    }
                                }

                                //Write DO or PWM(bool, not used in that case) pins
                                if (_modbus.WriteRegister(MODBUS_GENERAL_COM_ADDRESS, baseBinaryDOAddress, (ushort)longValue, port.Trace || Trace, out bool modbusException))
                                {
                                    // PinValue follows the module only after a successful write; a
                                    // failed write returns without touching it.
                                    port.Current.PinValue = dValue;
                                }
                                else
                                {
                                    return new ResultInfo(SystemMessageId.PortSetValueFailed, "WriteOutput port value on modul:" + port.Modul.Address + ", reg:" + baseBinaryDOAddress);
                                }
                            }
                            catch (Exception e)
                            {
                                return new ResultInfo(SystemMessageId.ComPortCommandError, "WriteOutput port value on modul:" + port.Modul.Address + ", reg:" + baseBinaryDOAddress + ", err:" + e.Message);
                            }
                        }

                    //Zusätzlicher Anlog-PWM Byte Write für PWM Port
                    if (port.AssignablePortType.HasFlag(AssignablePortTypes.AOPWM) ||
                       port.AssignablePortType.HasFlag(AssignablePortTypes.Phase))
                    {
                        //analog baseAddress for AO
                        ushort baseAnalogAOAddress = (ushort)(moduleBaseAKS2020Address + port.MAddress);

                        // PWM and phase ports also get their duty value, scaled by 100 and
                        // truncated, at base + MAddress: 37.5 on MAddress 3 of the first module
                        // writes 3750 to register 103.
                        ResultInfo subRI = SetAnalogOutputValue((ushort)((double)(dValue * PWM_FAKTOR)), baseAnalogAOAddress, port, Trace);
                        if (subRI.CanContinue)
                        {
                            // The result of this second write is what the caller gets, even though
                            // the bit field write above already succeeded.
                            port.Current.PinValue = dValue;
                        }

                        if (port.Trace) port.SendCurrentPortValueMessage(dValue.ToString());
                        return subRI;
                    }
                    else
                    {
                        return ResultInfo.OK;
                    }
                }
                else if (port.AssignablePortType.HasFlag(AssignablePortTypes.AO010V))
                {

                    //analog baseAddress for AO
                    ushort baseAnalogAOAddress = (ushort)(moduleBaseAKS2020Address + port.MAddress - fromAOPin);

                    // Scale 1000 matches VOLT_FAKTOR: 7.25 is written as 7250, truncated by the
                    // ushort cast.
                    ResultInfo subRI = SetAnalogOutputValue((ushort)((double)(dValue * 1000)), baseAnalogAOAddress, port, Trace);
                    if (subRI.CanContinue)
                    {
                        port.Current.PinValue = dValue;
                    }

                    if (port.Trace) port.SendCurrentPortValueMessage(dValue.ToString());
                    return subRI;
                }
                else if (port.AssignablePortType.HasFlag(AssignablePortTypes.AO420mA))
                {
                    //analog baseAddress for AO
                    ushort baseAnalogAOAddress = (ushort)(moduleBaseAKS2020Address + port.MAddress - fromAOPin);

                    // Also scaled by 1000, the same value as AMP_FAKTOR: 12 is written as 12000.
                    ResultInfo subRI = SetAnalogOutputValue((ushort)((double)(dValue * 1000)), baseAnalogAOAddress, port, Trace);
                    if (subRI.CanContinue)
                    {
                        port.Current.PinValue = dValue;
                    }

                    if (port.Trace) port.SendCurrentPortValueMessage(dValue.ToString());
                    return subRI;
                }

                // Port types with none of the output flags, such as inputs, reach here and are
                // logged and refused.
                string[] s = { "SetPortValue LogicalPin.MAddress ", port.MAddress.ToString(), " Pin.PinType ", port.AssignablePortType.ToString(), " dValue ", dValue.ToString() };
                LogMfc.Debug(String.Concat(s));
                return new ResultInfo(SystemMessageId.ComPortCommandError, new string[] {port.AssignablePortType.ToString() });
            }
            catch(TimeoutException)
            {
                return new ResultInfo(SystemMessageId.PortSetValueFailed, "TimeoutException");
            }
            catch (Exception e)
            {
                LogMfc.DebugExc("SetPortValue LogicalPin.MAddress " + port.MAddress.ToString(), e);
                return new ResultInfo(e, "SetPortValue failed");
            }
        }

        /// <summary>
        /// Writes one register under the connection and port locks. It has no try of its own, so
        /// exceptions reach the caller; a write that reports failure becomes ComPortCommandError
        /// naming the address and value.
        /// </summary>
        private ResultInfo SetAnalogOutputValue(ushort analogValueOfPin, ushort  analogPinAddress, BasicPortBaseMfc port, bool bTraceMode)
        {
            ResultInfo ri = ResultInfo.OK;
            lock (ConnectInfo.LockObject) lock (port)
                {
                    if (!_modbus.WriteRegisterDouble(MODBUS_GENERAL_COM_ADDRESS, analogPinAddress, analogValueOfPin, port.Trace || bTraceMode))
                    {
                        ri = ResultInfo.Add(ri, new ResultInfo(SystemMessageId.ComPortCommandError, "WriteOutput port on addr:" + analogPinAddress + ", value:" + analogValueOfPin));
                    }

                    return ri;
                }
        }
        
        /// <summary>
        /// Uses the port's Current connector as the target.
        /// </summary>
        public override ResultInfo GetPortValue(BasicPortBaseMfc port)
        {
            return GetPortValue(port, port.Current);
        }
        
        /// <summary>
        /// Reads one port from its module and stores the scaled value in Current; some branches
        /// update every port of the module from a single register. The first matching type flag
        /// chooses the branch, in this order: DI, analog input, DO, Impuls, analog output,
        /// PowerMeasure. A port whose flags match none of them causes no bus traffic and the method
        /// returns null.
        /// </summary>
        public override ResultInfo GetPortValue(BasicPortBaseMfc port, PortConnector connector)
        {
            if (!_modbus.IsOpen())
            {
                return new ResultInfo(SystemMessageId.PortGetValueFailed, "Communication Port not open");
            }

            if (port.Modul == null)
            {
                return new ResultInfo(SystemMessageId.ComPortMissing, new string[] { "Port.Modul not found" }, true);
            }

            if (port.PortType == PortTypes.Modbus)
            {
                return base.GetPortValue(port, connector);
            }            

            #region allocate digital pin baseBinaryDOAddress
            // Despite its name this is the block base, used for every branch below.
            ushort baseBinaryDOAddress = GetModuleBaseRegister(port.Modul);
            #endregion

            int nrDO,
                fromDOPin,
                nrAO,
                fromAOPin,
                nrDI;

            bool manualMode;
            int minPwmPeriod;
            bool isPhase;
            int pulsePinOffset;
            GetVelvenexModulPins((ushort)(port.Modul.ModulType), out nrDO, out fromDOPin, out nrAO, out fromAOPin, out nrDI, out manualMode, out minPwmPeriod, out isPhase, out pulsePinOffset);

            if (Trace) LogMfc.Debug("VELVENEXModbusBase.GetPortValue - port.Name = " + port.Name + ", port.MAddress = " + port.MAddress.ToString() + ", port.PortType = " + port.PortType + ", port.Modul.ModulType = " + port.Modul.ModulType);

            ResultInfo ri = null;

            try
            {
                // A port with both DI and analog flags is handled here, because this test comes
                // first.
                if (port.AssignablePortType.HasFlag(AssignablePortTypes.DI))
                {
                    ri = ResultInfo.OK;
                    // DI pins are numbered 1..nrDI; type code 5710 allows 1..16, while layouts
                    // without DI pins refuse every MAddress of 1 or more.
                    if (port.MAddress > nrDI)
                    {
                        return new ResultInfo(SystemMessageId.PortGetValueFailed, "Port address out of range");
                    }

                    // One read serves every DI port of the module.
                    ushort baseBinaryDIAddress = (ushort)(baseBinaryDOAddress + MODBUS_IR_DIG_IN);

                    lock (ConnectInfo.LockObject) lock (port)
                        {
                            try
                            {
                                DoubleN inputNumerisch = ReadInputRegister(baseBinaryDIAddress, port.Trace || Trace);
                                if (inputNumerisch.HasValue)
                                {
                                    // Each DI port with FreigabeEuI set takes bit MAddress - 1: a
                                    // reading of 0x0005 sets ports 1 and 3 to Max and the other
                                    // enabled ports to Min.
                                    short shortDigitalValue = (short)(double)inputNumerisch;

                                    ushort minRegiser = 1;
                                    ushort maxRegister = (ushort)(minRegiser + nrDI - 1);

                                    foreach (PortBaseMfc p in port.Modul.PortListMfc.Values)
                                    {
                                        if (p != null &&
                                            p.MAddress >= minRegiser &&
                                            p.MAddress <= maxRegister)
                                        {
                                            BasicPortBaseMfc basicPort = p as BasicPortBaseMfc;
                                            if (basicPort != null && basicPort.FreigabeEuI)
                                            {
                                                int nSubPin = p.MAddress - minRegiser;
                                                double dVal = Bits.IsBitSet(shortDigitalValue, nSubPin) ? basicPort.Current.Max : basicPort.Current.Min;

                                                basicPort.Current.SetValueFromPin(dVal, basicPort.ReadBeforeWrite);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // InputNotConnected is reported only on the first failed read;
                                    // while the null reason stays NoInputResult, later failures
                                    // add nothing.
                                    if (port.Current.NullReason != NullReasons.NoInputResult)
                                    {
                                        ri = ResultInfo.Add(ri, new ResultInfo(SystemMessageId.InputNotConnected, true));
                                    }
                                    // CheckAndSetNull needs two failures in a row before the value
                                    // becomes null.
                                    CheckAndSetNull(port.Current, NullReasons.NoInputResult, port.ReadBeforeWrite);
                                }
                            }
                            catch(Exception)
                            {
                                ri = ResultInfo.Add(ri, new ResultInfo(SystemMessageId.ComPortCommandError, "Read port value on modul:" + port.Modul.Address + ", reg:" + baseBinaryDIAddress));
                                CheckAndSetNull(port.Current, NullReasons.CommunicationError, port.ReadBeforeWrite);
                            }
                        }
                    return ri;
                }
                else if (port.AssignablePortType.HasFlag(AssignablePortTypes.AI010V) ||
                     port.AssignablePortType.HasFlag(AssignablePortTypes.RTD) ||
                     port.AssignablePortType.HasFlag(AssignablePortTypes.Resistence) ||
                     port.AssignablePortType.HasFlag(AssignablePortTypes.AI420mA))
                {

                    // With type code 5719 (nrDI 4) and base 100, MAddress 5 reads 100 + 4 + 5 - 1
                    // - 4 = 104.
                    ushort baseAnalogAIAddress = (ushort)(baseBinaryDOAddress + MODBUS_IR_INPUT_BASE + port.MAddress - 1 - nrDI);

                    if (Trace) LogMfc.Debug("VELVENEXModbusBase Address: " + baseAnalogAIAddress.ToString() + ", offset Address: " + nrDI.ToString());

                    ri = LockedReadAnalogInputValue(port, baseAnalogAIAddress);
                }
                else if (port.AssignablePortType.HasFlag(AssignablePortTypes.DO))
                {

                    // DO states are read back from the holding register that SetPortValue writes,
                    // and every DO port of the module is updated from it.
                    ri = ResultInfo.OK;

                    //read Digital out Modul pins
                    ushort baseBinaryDOAddress2 = baseBinaryDOAddress;
                    try
                    {
                        DoubleN numericDigitalInput = LockedReadHoldingRegister(baseBinaryDOAddress2, port, Trace);

                        if (numericDigitalInput.HasValue)
                        {
                            short shortDigitalValue = (short)(double)numericDigitalInput;

                            // Bit 0 is the first DO pin, fromDOPin + 1, matching the mask
                            // SetPortValue builds.
                            ushort minRegiser = (ushort)(fromDOPin + 1);
                            ushort maxRegister = (ushort)(minRegiser + nrDO - 1);

                            foreach (PortBaseMfc p in port.Modul.PortListMfc.Values)
                            {
                                if (p != null &&
                                    p.MAddress >= minRegiser &&
                                    p.MAddress <= maxRegister)
                                {
                                    BasicPortBaseMfc basicPort = p as BasicPortBaseMfc;
                                    if (basicPort != null && basicPort.FreigabeEuI)
                                    {
                                        int nSubPin = p.MAddress - minRegiser;
                                        double dVal = Bits.IsBitSet(shortDigitalValue, nSubPin) ? basicPort.Current.Max : basicPort.Current.Min;

                                        basicPort.Current.SetValueFromPin((DoubleN)dVal, basicPort.ReadBeforeWrite);
                                    }

                                }
                            }
                        }
                        else
                        {
                            if (port.Current.NullReason != NullReasons.NoInputResult)
                            {
                                ri = ResultInfo.Add(ri, new ResultInfo(SystemMessageId.InputNotConnected, true));
                            }
                            CheckAndSetNull(port.Current, NullReasons.NoInputResult, port.ReadBeforeWrite);
                        }
                    }
                    catch(Exception)
                    {
                        ri = ResultInfo.Add(ri, new ResultInfo(SystemMessageId.ComPortCommandError, "Read port value on modul:" + port.Modul.Address + ", reg:" + baseBinaryDOAddress2));
                        CheckAndSetNull(port.Current, NullReasons.CommunicationError, port.ReadBeforeWrite);
                    }
                }
                else if (port.AssignablePortType.HasFlag(AssignablePortTypes.Impuls))
                {
                    // Counter registers follow the analog input area shifted by pulsePinOffset:
                    // with type code 5719 (offset 4), MAddress 1 reads base + 8.
                    ushort baseAnalogAIAddress = (ushort)(baseBinaryDOAddress + MODBUS_IR_INPUT_BASE + port.MAddress - 1 + pulsePinOffset);

                    ri = LockedReadAnalogInputValue(port, baseAnalogAIAddress);
                    if (ri.CanContinue)
                    {
                        // The cast throws for a port that is not an ImpulsPortMfc, and the outer
                        // catch records that.
                        ImpulsPortMfc impulsPort = (ImpulsPortMfc)port;

                        // A reset is requested by the port's Reset connector sitting at its
                        // maximum.
                        if (impulsPort.Reset.Value == impulsPort.Reset.Max)
                        {
                            lock (ConnectInfo.LockObject)
                                lock (port)
                                {
                                    // Reset setzen
                                    ushort nModbusHoldingRegister = (ushort)(baseBinaryDOAddress + MODBUS_HR_COUNTERS_RESET);
                                    long resetBits = 0;

                                    // First clears every reset bit, then after a 10 ms pause sets
                                    // only this counter's bit, e.g. MAddress 2 gives 0x0002. The
                                    // pause happens while both locks are held, so other traffic on
                                    // the connection waits too.
                                    bool reset = _modbus.WriteRegister(MODBUS_GENERAL_COM_ADDRESS, nModbusHoldingRegister, (ushort)resetBits, port.Trace || Trace, out bool modbusException);
                                    if (reset)
                                    {
                                        Bits.SetBit(ref resetBits, impulsPort.MAddress - 1, true);
                                        Thread.Sleep(10);
                                        reset = _modbus.WriteRegister(MODBUS_GENERAL_COM_ADDRESS, nModbusHoldingRegister, (ushort)resetBits, port.Trace || Trace, out modbusException);
                                    }
                                    if (reset)
                                    {
                                        // Resetted is set only when both writes succeeded.
                                        impulsPort.Resetted = reset;
                                    }
                                }
                        }
                    }
                }                
                else if (port.AssignablePortType.HasFlag(AssignablePortTypes.AO010V) ||
                         port.AssignablePortType.HasFlag(AssignablePortTypes.AO420mA) ||
                         port.AssignablePortType.HasFlag(AssignablePortTypes.AOPWM) ||
                         port.AssignablePortType.HasFlag(AssignablePortTypes.Phase))
                {
                    // For every layout with minPwmPeriod above 0, fromAOPin is 0, so PWM and phase
                    // ports are read from the same base + MAddress that SetPortValue writes.
                    ushort baseAnalogAiAddress = (ushort)(baseBinaryDOAddress + port.MAddress - fromAOPin);

                    if (Trace) LogMfc.Debug("Read Analog Output from Modul @ offset Address: " + baseAnalogAiAddress.ToString() + ", offset Address: " + fromAOPin.ToString());

                    ri = ReadAnalogHoldingValue(port, baseAnalogAiAddress);
                }
                else if (port.AssignablePortType.HasFlag(AssignablePortTypes.PowerMeasure))
                {
                    ri = ResultInfo.OK;

                    // Each value is a float spanning two registers, so phase k (MAddress - 1)
                    // starts at base + 4 + 2k.
                    int addrMultiplicator = (port.MAddress - 1) * 2;

                    // For MAddress 1 and base 100 the five registers are 104, 110, 116, 124 and
                    // 130, each group 6 registers after the previous one, with 2 extra before the
                    // first energy value.
                    ushort regSpannungPhase = (ushort)((ushort)(baseBinaryDOAddress + MODBUS_IR_INPUT_BASE) + addrMultiplicator);
                    ushort regStromPhase = (ushort)(regSpannungPhase + 6);
                    ushort regWirkleistungPhase = (ushort)(regStromPhase + 6);
                    ushort regWirkenergieLieferungPhase = (ushort)(regWirkleistungPhase + 6 + 2);
                    ushort regWirkenergieBezugPhase = (ushort)(regWirkenergieLieferungPhase + 6);

                    DoubleN _U1N = ReadInputFloat(regSpannungPhase, port.Trace || Trace);
                    DoubleN _I1 = ReadInputFloat(regStromPhase, port.Trace || Trace);
                    DoubleN _P1Watt = ReadInputFloat(regWirkleistungPhase, port.Trace || Trace);
                    DoubleN _Wh1Bezug = ReadInputFloat(regWirkenergieBezugPhase, port.Trace || Trace);
                    DoubleN _Wh1Lieferung = ReadInputFloat(regWirkenergieLieferungPhase, port.Trace || Trace);

                    DoubleN _S1VA;
                    DoubleN _Q1VAr;
                    DoubleN _cos_phi1;


                    if (_U1N.HasValue && _I1.HasValue)
                    {
                        // S = U * I, Q = sqrt(S² - P²), cos phi = P / S: 230 V and 2 A with 400 W
                        // give 460 VA, about 227.2 var and about 0.870. If P exceeds S, Math.Sqrt
                        // returns NaN.
                        _S1VA = _U1N.Value * _I1.Value;
                        if (_P1Watt.HasValue)
                        {
                            _Q1VAr = (DoubleN)Math.Sqrt(((double)_S1VA * (double)_S1VA) - ((double)_P1Watt * (double)_P1Watt));
                            _cos_phi1 = _P1Watt.Value / _S1VA.Value;
                        }
                        else
                        {
                            // A missing value in the inputs makes the derived values carry
                            // CommunicationError instead of a number.
                            _Q1VAr = NullReasons.CommunicationError;
                            _cos_phi1 = NullReasons.CommunicationError;
                        }
                    }
                    else
                    {
                        _S1VA = NullReasons.CommunicationError;
                        _Q1VAr = NullReasons.CommunicationError;
                        _cos_phi1 = NullReasons.CommunicationError;
                    }


                    // The results are stored only on a ThreePowerMeasurePortMfc; any other
                    // PowerMeasure port gets OK and nothing stored.
                    ThreePowerMeasurePortMfc threePowermeasurePort = port as ThreePowerMeasurePortMfc;
                    if (threePowermeasurePort != null)
                    {
                        threePowermeasurePort.Spannung.Value = _U1N.Value;
                        threePowermeasurePort.Strom.Value = _I1.Value;
                        threePowermeasurePort.Wirkleistung.Value = _P1Watt.Value;
                        threePowermeasurePort.Scheinleistung.Value = _S1VA.Value;
                        threePowermeasurePort.Blindleistung.Value = _Q1VAr.Value;
                        threePowermeasurePort.Leistungsfaktor.Value = _cos_phi1.Value;
                        threePowermeasurePort.WirkenergieBezug.Value = _Wh1Bezug.Value;
                        threePowermeasurePort.WirkenergieLieferung.Value = _Wh1Lieferung.Value;
                        // Current is set to 100 after the measured fields have been filled.
                        threePowermeasurePort.Current.Value = 100;
                    }
                }
            }
            catch(Exception e)
            {
                // ri is still null when the exception came before a branch assigned it.
                if (ri == null) ri = ResultInfo.OK;
                ri = ResultInfo.Add(ri, new ResultInfo(e, "Module not found."));
            }

            // Traces whatever Current holds after the branch, including a null reason.
            if (port.Trace) port.SendCurrentPortValueMessage(port.Current.Value.ToString());
            return ri;
        }
        
        /// <summary>
        /// Reads two input registers as one float with the high register first; timeouts and other
        /// exceptions come back as CommunicationError instead of being thrown.
        /// </summary>
        protected DoubleN ReadInputFloat(ushort inputRegister, bool trace)
        {
            lock (ConnectInfo.LockObject)
            {
                try
                {
                    return _modbus.ReadDouble(MODBUS_GENERAL_COM_ADDRESS, inputRegister, ReadFunctions.F4_Read_Input_Registers, 2, trace, DataTypes.Float, false, ByteOrders.High_Reg_High_Byte);
                }
                catch(TimeoutException)
                {
                    return NullReasons.CommunicationError;
                }
                catch (Exception e)
                {
                    LogMfc.DebugExc("ReadInputFloat for inputRegister = " + inputRegister.ToString(), e);
                    return NullReasons.CommunicationError;
                }
            } 
        }

        /// <summary>
        /// Reads one input register unsigned; errors come back as CommunicationError, which is how
        /// GetAllModules and the manual mode code detect a failed read.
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
                    return NullReasons.CommunicationError;
                }
                catch (Exception e)
                {
                    LogMfc.DebugExc("ReadInputRegister for inputRegister = " + inputRegister.ToString(), e);
                    return NullReasons.CommunicationError;
                }
            }
        }


        /// <summary>
        /// Reads one input register under both locks and maps the result to three null reasons:
        /// NoInputSensor for a signed read equal to 8500, which is never scaled to 850.0,
        /// NoInputResult when no value came back, and CommunicationError when an exception was
        /// thrown.
        /// </summary>
        protected DoubleN LockedReadInputRegisterChecked(ushort inputRegister, bool signed, BasicPortBaseMfc port, bool trace)
        {
            lock (ConnectInfo.LockObject) lock (port)
                {
                    try
                    {
                        DoubleN registerValue = _modbus.ReadDouble(MODBUS_GENERAL_COM_ADDRESS, inputRegister, ReadFunctions.F4_Read_Input_Registers, 1, port.Trace || trace, DataTypes.Register, signed, ByteOrders.Low_Reg_High_Byte);
                        if (registerValue.HasValue)
                        {
                            if (signed && registerValue.Value == EINGANG_MISSING_SIGNED)
                            {
                                return (DoubleN)NullReasons.NoInputSensor;
                            }
                            else
                            {
                                return registerValue;
                            }
                        }
                        else
                        {
                            return (DoubleN)NullReasons.NoInputResult;
                        }
                    }
                    catch (TimeoutException)
                    {
                        return (DoubleN)NullReasons.CommunicationError;
                    }
                    catch (Exception e)
                    {
                        LogMfc.DebugExc("ReadInputRegisterChecked for inputRegister = " + inputRegister.ToString(), e);
                        return (DoubleN)NullReasons.CommunicationError;
                    }
                } 
        }

        /// <summary>
        /// Reads one holding register unsigned under both locks; errors come back as
        /// CommunicationError instead of being thrown.
        /// </summary>
        protected DoubleN LockedReadHoldingRegister(ushort holdingRegister, BasicPortBaseMfc port, bool trace)
        {
            lock (ConnectInfo.LockObject) lock (port)
                {
                    try
                    {
                        return _modbus.ReadDouble(MODBUS_GENERAL_COM_ADDRESS, holdingRegister, ReadFunctions.F3_Read_Holding_Registers, 1, port.Trace || trace, DataTypes.Register, false, ByteOrders.Low_Reg_High_Byte);
                    }
                    catch (TimeoutException)
                    {
                        return (DoubleN)NullReasons.CommunicationError;
                    }
                    catch (Exception e)
                    {
                        LogMfc.DebugExc("ReadHoldingRegister for inputRegister = " + holdingRegister.ToString(), e);
                        return (DoubleN)NullReasons.CommunicationError;
                    }
                } 
        }

        /// <summary>
        /// Reads an analog output's register back and scales it by the port type: divide by 1000
        /// for 10 V and 4..20 mA outputs, by 100 for PWM and phase. Other types read the register
        /// but store nothing, and a read with no value nulls the port through CheckAndSetNull.
        /// </summary>
        protected ResultInfo ReadAnalogHoldingValue(BasicPortBaseMfc port, ushort analogHoldingRegister)
        {
            ResultInfo ri = ResultInfo.OK;

            try
            {
                DoubleN analogValue = LockedReadHoldingRegister(analogHoldingRegister, port, Trace);

                if (analogValue.HasValue)
                {
                    if (port.AssignablePortType.HasFlag(AssignablePortTypes.AO010V))
                        ri = ConnectorValueSetInput(port.Current, analogValue.Value / VOLT_FAKTOR, ri, port.ReadBeforeWrite, null);
                    else if (port.AssignablePortType.HasFlag(AssignablePortTypes.AO420mA))
                        ri = ConnectorValueSetInput(port.Current, analogValue.Value / AMP_FAKTOR, ri, port.ReadBeforeWrite, null);
                    else if (port.AssignablePortType.HasFlag(AssignablePortTypes.AOPWM) ||
                        port.AssignablePortType.HasFlag(AssignablePortTypes.Phase))
                        ri = ConnectorValueSetInput(port.Current, analogValue.Value / PWM_FAKTOR, ri, port.ReadBeforeWrite, null);
                }
                else
                {
                    CheckAndSetNull(port.Current, NullReasons.NoInputSensor, port.ReadBeforeWrite);
                }
            }
            catch (Exception)
            {
                ri = new ResultInfo(SystemMessageId.ComPortCommandError, "Read port value on modul: " + port.Modul.Address + ", addr: " + analogHoldingRegister);
                CheckAndSetNull(port.Current, NullReasons.CommunicationError, port.ReadBeforeWrite);
            }

            return ri;
        }
            
        /// <summary>
        /// Reads an analog input register and turns it into the port's value, choosing scaling and
        /// sensor checks by the first matching type flag. The parameter hides the field of the same
        /// name, so inside this method it is the register to read.
        /// </summary>
        protected ResultInfo LockedReadAnalogInputValue(BasicPortBaseMfc port, ushort analogInRegister)
        {
            ResultInfo ri = ResultInfo.OK;

            try
            {
                
                if (port.AssignablePortType.HasFlag(AssignablePortTypes.RTD))
                {
                    // RTD registers are read signed, so temperatures below zero keep their sign.
                    DoubleN result = LockedReadInputRegisterChecked(analogInRegister, true, port, Trace);
                    if (result.HasValue)
                    {
                        if (port is TemperaturePortMfc)
                        {
                            TemperaturePortMfc temperaturePort = (TemperaturePortMfc)port;
                            // Tenths of a degree plus the port's calibration: 215 with a
                            // calibration of -0.5 gives 21.0.
                            ri = ConnectorValueSetInput(port.Current, result.Value / (double)TEMP_FAKTOR, ri, port.ReadBeforeWrite, temperaturePort.Kalibri.Value);
                        }
                        else if (port is MixingPortMfc)
                        {
                            MixingPortMfc temperaturePort = (MixingPortMfc)port;
                            ri = ConnectorValueSetInput(port.Current, result.Value / (double)TEMP_FAKTOR, ri, port.ReadBeforeWrite, temperaturePort.Kalibri.Value);
                        }
                        else
                        {
                            // Other RTD port classes are only logged and keep their old value.
                            LogMfc.Debug("Port nicht unterstütz for MAdrress: " + port.MAddress.ToString() + ", configType: " + port.ConfigType.ToString());
                        }
                        
                    }
                    else
                        CheckAndSetNull(port.Current, result.NullReason, port.ReadBeforeWrite);
                }                
                else if (port.AssignablePortType.HasFlag(AssignablePortTypes.Resistence))
                {
                    DoubleN result = LockedReadInputRegisterChecked(analogInRegister, false, port, Trace);
                    if (result.HasValue)
                    {
                        // A reading of 65535 nulls the port as NoInputSensor instead of being
                        // taken as an ohm value.
                        if (result.Value == ushort.MaxValue)
                        {
                            CheckAndSetNull(port.Current, NullReasons.NoInputSensor, port.ReadBeforeWrite);
                        }
                        else
                        {
                            double readValue = result.Value / (double)OHM_FAKTOR;
                            if (port.PortType == PortTypes.Temperature)
                            {
                                //kalibrierung fehlt für PT1000(temeratureports) bei resistance
                                ri = ConnectorValueSetInput(port.Current, readValue, ri, port.ReadBeforeWrite, null);
                            }
                            else if (port is TemperaturePortCustomMfc)
                            {
                                TemperaturePortCustomMfc custPort = (TemperaturePortCustomMfc)port;
                                // A scale list needs at least two points to convert; with fewer
                                // the port gets ConfigError.
                                if (custPort.ScaleList.Count > 1)
                                {
                                    DoubleN lineValue = custPort.ScaleList.ConvertLine(readValue, port.Current.DecimalPlaces);

                                    if (port.Trace) MsgMfc.SendTraceMessage(this, "ResistanceToCurrent: calculated value: " + lineValue.Value.ToString() + " based on " + readValue.ToString() + "Ohm");

                                    var kValue = custPort.Kalibri.Value;
                                    if (kValue != null && kValue.HasValue)
                                    {
                                        // Calibration is added after the ohm to value conversion.
                                        lineValue += kValue.Value;
                                    }

                                    // This range check has no tolerance band, unlike
                                    // ConnectorValueSetInput.
                                    if (lineValue < port.Current.Min || lineValue > port.Current.Max)
                                    {
                                        port.Current.SetValueFromPin(NullReasons.OutOfRange, port.ReadBeforeWrite);
                                        ri = ResultInfo.Add(ri, new ResultInfo(SystemMessageId.ValueOutOfRange, new string[] { lineValue.ToString(), port.GetModulInfo() }, true));
                                    }
                                    else
                                    {
                                        port.Current.SetValueFromPin(lineValue, port.ReadBeforeWrite);
                                    }
                                }
                                else
                                {
                                    port.Current.SetValueFromPin(NullReasons.ConfigError, port.ReadBeforeWrite);
                                }
                            }
                            else
                            {
                                LogMfc.Debug("Port nicht unterstütz for MAdrress: " + port.MAddress.ToString() + ", configType: " + port.ConfigType.ToString());
                            }
                        }
                    }
                    else
                        CheckAndSetNull(port.Current, result.NullReason, port.ReadBeforeWrite);
                }
                else if (port.AssignablePortType.HasFlag(AssignablePortTypes.AI010V) ||
                    port.AssignablePortType.HasFlag(AssignablePortTypes.AO010V))
                {
                    // Inputs and outputs of the 10 V type share the same scale: 4500 becomes 4.5.
                    DoubleN result = LockedReadInputRegisterChecked(analogInRegister, false, port, Trace);
                    if (result.HasValue)
                    {
                        ri = ConnectorValueSetInput(port.Current, result.Value / (double)VOLT_FAKTOR, ri, port.ReadBeforeWrite, null);
                    }
                    else
                        CheckAndSetNull(port.Current, result.NullReason, port.ReadBeforeWrite);                    
                }
                else if (port.AssignablePortType.HasFlag(AssignablePortTypes.AI420mA))
                {
                    DoubleN result = LockedReadInputRegisterChecked(analogInRegister, false, port, Trace);
                    if (result.HasValue)
                    {
                        // A reading of exactly 0 counts as a missing sensor.
                        if (result.Value == 0)
                        {
                            CheckAndSetNull(port.Current, NullReasons.NoInputSensor, port.ReadBeforeWrite);
                        }
                        else
                        {
                            ri = ConnectorValueSetInput(port.Current, result.Value / (double)AMP_FAKTOR, ri, port.ReadBeforeWrite, null);
                        }
                    }
                    else
                        CheckAndSetNull(port.Current, result.NullReason, port.ReadBeforeWrite);                    
                }                
                else if (port.AssignablePortType.HasFlag(AssignablePortTypes.AO420mA))
                {
                    DoubleN result = LockedReadInputRegisterChecked(analogInRegister, false, port, Trace);
                    if (result.HasValue)
                    {
                        ri = ConnectorValueSetInput(port.Current, result.Value / (double)AMP_FAKTOR, ri, port.ReadBeforeWrite, null);
                    }
                    else
                        CheckAndSetNull(port.Current, result.NullReason, port.ReadBeforeWrite);
                }
                else if (port.AssignablePortType.HasFlag(AssignablePortTypes.AOPWM) ||
                         port.AssignablePortType.HasFlag(AssignablePortTypes.Phase))
                {
                    DoubleN result = LockedReadInputRegisterChecked(analogInRegister, false, port, Trace);
                    if (result.HasValue)
                    {
                        ri = ConnectorValueSetInput(port.Current, result.Value / PWM_FAKTOR, ri, port.ReadBeforeWrite, null);
                    }
                    else
                        CheckAndSetNull(port.Current, result.NullReason, port.ReadBeforeWrite);                    
                }
                else if (port.AssignablePortType.HasFlag(AssignablePortTypes.Impuls))
                {
                    DoubleN result = LockedReadInputRegisterChecked(analogInRegister, false, port, Trace);
                    if (result.HasValue)
                    {
                        ImpulsPortMfc impPort = (ImpulsPortMfc)port;

                        // The counter value is the reading minus TotStart, e.g. TotStart 1000 and
                        // reading 1250 give 250; Current is left alone when TotStart has no value
                        // or the reading does not exceed it.
                        if (impPort.TotStart.Value.HasValue
                            && result.Value > impPort.TotStart.Value.Value)
                        {
                            double val = result.Value - impPort.TotStart.Value.Value;
                            ri = ConnectorValueSetInput(port.Current, val, ri, port.ReadBeforeWrite, null);
                        }

                        // CalcTotal gets the raw reading whether or not Current was updated.
                        impPort.CalcTotal(ri, result.Value);
                    }
                    else
                        CheckAndSetNull(port.Current, result.NullReason, port.ReadBeforeWrite);
                }
            }
            catch(Exception)
            {
                // Any exception, including a failed cast to a port class, nulls the port as
                // CommunicationError after the usual two failures.
                ri = new ResultInfo(SystemMessageId.ComPortCommandError, "Read port value on modul: " + port.Modul.Address + ", addr: " + analogInRegister);
                CheckAndSetNull(port.Current, NullReasons.CommunicationError, port.ReadBeforeWrite);
            }

            return ri;
        }

        
        /// <summary>
        /// Stores a scaled reading after calibration and a range check with a tolerance band:
        /// values inside Min..Max are stored, values outside it but within the tolerance are
        /// clamped, and values beyond the tolerance null the port and add ValueOutOfRange. With Min
        /// 0, Max 10 and an upper tolerance of 0.5, 10.3 is stored as 10 and 10.6 is out of range.
        /// </summary>
        protected ResultInfo ConnectorValueSetInput(PortConnector pcon, double dValue, ResultInfo ri, bool bReadBeforeWrite, DoubleN dKalibri)
        {
            // An earlier stopping error counts as a communication failure for this connector.
            if (ri.MustStop)
            {
                CheckAndSetNull(pcon, NullReasons.CommunicationError, bReadBeforeWrite);
                return ri;
            }
            //kalibrate
            if (dKalibri != null && dKalibri.HasValue)
            {
                dValue += dKalibri.Value;
            }
            
            #region In dem Analog/Input Eingang Wertebereich                
            if (dValue < pcon.Min ||
                    dValue > pcon.Max)
            {
                if (dValue < pcon.Min - pcon.Port.OutOfRangeToleranceDown ||
                    dValue > pcon.Max + pcon.Port.OutOfRangeToleranceUp)
                {
                    CheckAndSetNull(pcon, NullReasons.OutOfRange, bReadBeforeWrite);
                    ri = ResultInfo.Add(ri, new ResultInfo(SystemMessageId.ValueOutOfRange, new string[] { dValue.ToString(), pcon.Port.GetModulInfo() }, true));
                }
                else if (dValue < pcon.Min)
                {
                    // Clearing SetNull means the next failure only arms CheckAndSetNull again
                    // instead of nulling the value.
                    pcon.SetNull = false;
                    dValue = pcon.Min;
                    pcon.SetValueFromPin(dValue, bReadBeforeWrite);
                }
                else if (dValue > pcon.Max)
                {
                    pcon.SetNull = false;
                    dValue = pcon.Max;
                    pcon.SetValueFromPin(dValue, bReadBeforeWrite);
                }
            }
            else
            {
                pcon.SetValueFromPin(dValue, bReadBeforeWrite);
                pcon.SetNull = false;
            }
            #endregion                

            return ri;
        }

        /// <summary>
        /// Requires two failures in a row before a value is replaced: the first call only sets
        /// SetNull and keeps the last value, the second writes the null reason. A stored value
        /// through ConnectorValueSetInput clears SetNull again, so a single failed read keeps the
        /// previous value.
        /// </summary>
        protected static void CheckAndSetNull(PortConnector pcon, NullReasons nullReason, bool bReadBeforeWrite)
        {
            if (pcon.SetNull)
            {
                pcon.SetValueFromPin((DoubleN)nullReason, bReadBeforeWrite);
            }
            else
            {
                pcon.SetNull = true;
            }
        }
        #endregion
        
        #region Static Methods

        /// <summary>
        /// Maps a module type code to its pin layout: counts of DO, AO and DI pins, the pin index
        /// before the first DO and first AO pin, the minimum PWM period, whether outputs are phase
        /// outputs, and the counter register shift. DI pins are numbered from 1; type code 5719
        /// gives DI 1..4, DO 9..10 and AO 11..12.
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

            ushort offset = 100;
            
            // Codes above 5800 are manual-capable variants with the same layout as the code 100
            // lower: 5819 uses the 5719 layout with manualMode true, while 5800 itself is not
            // manual.
            if(modulType > 5800)
            {
                manualMode = true;
                modulType -= offset;
            }
            else
            {
                manualMode = false;
            }

            switch (modulType)
            {
                case 5710:
                    pinsDI = 16;
                    break;

                case 5721:
                    pinsDI = 8;
                    pinsDO = 4;
                    fromDOPin = 8;
                    break;

                case 5719:
                    pinsDI = 4;
                    pulsePinOffset = 4;
                    pinsAO = 2;
                    pinsDO = 2;
                    fromDOPin = 8;
                    fromAOPin = 10;
                    break;

                case 5724:
                    pinsDO = 4;
                    break;

                case 5714:
                    pinsDO = 6;
                    break;

                case 5713:
                case 5725:
                    pinsDO = 8;
                    break;

                case 5715:
                case 5722:
                    pinsDO = 8;
                    minPwmPeriod = 1;
                    break;

                case 5717:
                    pinsDO = 16;
                    minPwmPeriod = 4;
                    break;

                case 5723:
                    pinsDO = 8;
                    minPwmPeriod = 100;
                    isPhase = true;
                    break;

                case 5716:
                    pinsAO = 4;
                    fromAOPin = 4;
                    break;

                case 5712:
                    pinsAO = 4;
                    fromAOPin = 8;
                    break;

                case 5718:
                    pinsAO = 8;
                    break;

                case 5700:
                    pinsDI = 8;
                    break;

                // These codes, like any code not listed, leave every count at zero, so
                // SetPortValue refuses DO writes and GetPortValue refuses every DI pin.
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
            }
        }

        /// <summary>
        /// Chooses the code SetPortConfig writes to a pin's config register from the module kind,
        /// the port type and the port's ConfigType. XI modules map Analog and FastDI ports, where
        /// AI_010V and AI_PT1000 both give 0, plus the temperature-like port types; NPTC modules
        /// map only the temperature-like types. Any other combination returns NO_CONFIG, which
        /// skips the write.
        /// </summary>
        protected ushort GetUniversalConfigForType(PortTypes portType, byte configType, ModulConfigTypes modulConfigType)
        {
            ushort config = NO_CONFIG;

            switch (modulConfigType)
            {
                case ModulConfigTypes.XI:
                    if (portType == PortTypes.Analog || portType == PortTypes.FastDI)
                    {
                        switch (configType)
                        {
                            case (byte)PortConfigsMfc.AI_010V:
                                config = ANALOG_CONFIG_010V;
                                break;
                            case (byte)PortConfigsMfc.AI_PT1000:
                                config = ANALOG_CONFIG_010V;
                                break;
                        }
                    }
                    else if (portType == PortTypes.Temperature ||
                        portType == PortTypes.TemperatureCustom ||
                        portType == PortTypes.Impuls ||
                        portType == PortTypes.Wmz ||
                        portType == PortTypes.Mixing)
                    {
                        // For an XI module, a Temperature port with AI_PT100 gives code 9;
                        // ConfigTypes not listed stay NO_CONFIG.
                        switch (configType)
                        {
                            case (byte)PortConfigsMfc.AI_WDSTND:
                                config = EINGANG_CONFIG_WIDERSTAND;
                                break;
                            case (byte)PortConfigsMfc.AI_PT100:
                                config = EINGANG_CONFIG_TEMP_PT100;
                                break;
                            case (byte)PortConfigsMfc.AI_NI1000TK6180:
                            case (byte)PortConfigsMfc.AI_NI1000TK6180Ohm:
                                config = EINGANG_CONFIG_TEMP_NI1000;
                                break;
                            case (byte)PortConfigsMfc.AI_NI1000TK5000:
                            case (byte)PortConfigsMfc.AI_NI1000TK5000Ohm:
                                config = EINGANG_CONFIG_TEMP_NI1000TK5000;
                                break;
                            case (byte)PortConfigsMfc.AI_PT1000:
                                config = EINGANG_CONFIG_TEMP_PT1000;
                                break;
                        }
                    }
                    break;
                case ModulConfigTypes.NPTC:
                    if (portType == PortTypes.Temperature ||
                        portType == PortTypes.TemperatureCustom ||
                        portType == PortTypes.Impuls ||
                        portType == PortTypes.Wmz ||
                        portType == PortTypes.Mixing)
                    {
                        switch (configType)
                        {
                            case (byte)PortConfigsMfc.AI_WDSTND:
                                config = EINGANG_CONFIG_WIDERSTAND;
                                break;
                            case (byte)PortConfigsMfc.AI_PT100:
                                config = EINGANG_CONFIG_TEMP_PT100;
                                break;
                            case (byte)PortConfigsMfc.AI_NI1000TK6180:
                            case (byte)PortConfigsMfc.AI_NI1000TK6180Ohm:
                                config = EINGANG_CONFIG_TEMP_NI1000;
                                break;
                            case (byte)PortConfigsMfc.AI_NI1000TK5000:
                            case (byte)PortConfigsMfc.AI_NI1000TK5000Ohm:
                                config = EINGANG_CONFIG_TEMP_NI1000TK5000;
                                break;
                            case (byte)PortConfigsMfc.AI_PT1000:
                                config = EINGANG_CONFIG_TEMP_PT1000;
                                break;
                        }
                    }
                    break;
            }

            return config;
        }

        /// <summary>
        /// Five module types have XI inputs and one has NPTC inputs; every other type, including
        /// the plain output modules, is OTHER and gets no config register traffic.
        /// </summary>
        protected ModulConfigTypes GetVelvenexAnalogModulConfigType(ModulTypes modulType)
        {
            ModulConfigTypes configType = ModulConfigTypes.OTHER;
            switch (modulType)
            {
                case ModulTypes.Velvenex2020E16XI:
                case ModulTypes.Velvenex2020E8XI4AO:
                case ModulTypes.Velvenex2020E4DI4XI2AO2DO:
                case ModulTypes.Velvenex2020E8XI4AO_H:
                case ModulTypes.Velvenex2020E4DI4XI2AO2DO_H:
                    configType = ModulConfigTypes.XI;
                    break;
                case ModulTypes.Velvenex2020E16NPTC:
                    configType = ModulConfigTypes.NPTC;
                    break;
            }
            return configType;
        }
        #endregion
    }
}
