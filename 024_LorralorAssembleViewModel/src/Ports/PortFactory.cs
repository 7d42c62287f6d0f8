/*
 * Turns port descriptions into view-model port objects, and picks the UI control for a basic port.
 * A port type given as a string or an enum value is passed to the schema factory of the owning
 * function block or module, which builds the model-side port. The central switch then wraps that
 * model port in the view-model class that matches its PortType. A separate reflection path builds
 * basic ports from a Type. CreateBasicPortControl calls GetPortConfig and GetPortValue on the
 * model port, trims its DesignerTypes by module type, firmware and pin, and returns the matching
 * control.
 */
using System;
using Lorralor.Core.Logging;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Futus;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Ports.Logic;
using Lorralor.Assemble.Model.Ports.Wago;
using Lorralor.Assemble.ViewModel.Ports.Wago;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.ViewModel.Ports.Database;
using Lorralor.Assemble.Model.Ports.Database;
using Lorralor.Assemble.ViewModel.Ports.Futus;
using Lorralor.Assemble.ViewModel.Ports.Extensions;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.ViewModel.Ports
{
    public static class PortFactory
    {
        /// <summary>
        /// Uses the Enum.Parse overload without ignoreCase, so the name must match a PortTypes
        /// member exactly in case. An unknown name throws ArgumentException and null throws
        /// ArgumentNullException. A numeric string such as "3" parses to that value even if no
        /// member has it.
        /// </summary>
        public static PortTypes ParsePortType(string strPortType)
        {
            return (PortTypes)Enum.Parse(typeof(PortTypes), strPortType);
        }

        /// <summary>
        /// Parsing runs before the try block in CreatePort(PortBaseMfc), so a bad type string
        /// throws out to the caller instead of being logged and turned into null.
        /// </summary>
        public static PortBase CreatePort(string strPortType, FunctionBlockRss fb, UInt16 iFBAddress)
        {
            return CreatePort(ParsePortType(strPortType), fb, iFBAddress);
        }

        /// <summary>
        /// The function block's schema factory builds the model port, and the result is then
        /// wrapped by CreatePort(PortBaseMfc). The cast of fb to FunctionBlockMfc and the schema
        /// call both happen outside that method's try block, so any exception they raise reaches
        /// the caller.
        /// </summary>
        public static PortBase CreatePort(PortTypes portType, FunctionBlockRss fb, UInt16 iFBAddress)
        {
            return CreatePort(fb.Schema.PortFactory.CreatePort(portType, (FunctionBlockMfc)fb, iFBAddress));
        }

        /// <summary>
        /// Module counterpart of the string overload above; parse errors likewise throw instead of
        /// returning null.
        /// </summary>
        public static PortBase CreatePort(string strPortType, ModulBase parent, UInt16 iMAddress)
        {
            return CreatePort(ParsePortType(strPortType), parent, iMAddress);
        }

        /// <summary>
        /// Same flow as the function-block overload, but the module's schema factory receives
        /// parent.ModulMfc and the module address instead of a function block.
        /// </summary>
        public static PortBase CreatePort(PortTypes portType, ModulBase parent, UInt16 iMAddress)
        {
            return CreatePort(parent.Schema.PortFactory.CreatePort(portType, parent.ModulMfc, iMAddress));
        }

        /// <summary>
        /// Maps the model port's PortType to its view-model wrapper. Each case casts the model port
        /// to its concrete Mfc class, so a model object whose PortType does not fit its class
        /// throws InvalidCastException. That exception, like any other thrown while the wrapper is
        /// built, is caught below, logged with the port type, and turned into a null result.
        /// Callers therefore have to handle null.
        /// </summary>
        public static PortBase CreatePort(PortBaseMfc mfcPort)
        {
            try
            {
                switch (mfcPort.PortType)
                {
                    case PortTypes.FunctionBlock: return new FunctionBlockPort((FunctionBlockPortMfc)mfcPort);
                    case PortTypes.Message: return new MessagePort((MessagePortMfc)mfcPort);
                    case PortTypes.MinMax: return new MinMaxPort((MinMaxPortMfc)mfcPort);
                    case PortTypes.Boolean: return new BooleanPort((BooleanPortMfc)mfcPort);
                    case PortTypes.FlipFlop: return new FlipFlopPort((FlipFlopPortMfc)mfcPort);
                    case PortTypes.Compare: return new ComparePort((ComparePortMfc)mfcPort);
                    case PortTypes.Compute: return new ComputePort((ComputePortMfc)mfcPort);
                    case PortTypes.Calc: return new CalcPort((CalcPortMfc)mfcPort);
                    case PortTypes.Hysterese: return new HysteresePort((HysteresePortMfc)mfcPort);
                    case PortTypes.Convert: return new ConvertPort((ConvertPortMfc)mfcPort);
                    case PortTypes.Scale: return new ScalePort((ScalePortMfc)mfcPort);
                    case PortTypes.Delay: return new DelayPort((DelayPortMfc)mfcPort);
                    case PortTypes.Summary: return new SummaryPort((SummaryPortMfc)mfcPort);
                    case PortTypes.UpDownCounter: return new UpDownCounterPort((UpDownCounterPortMfc)mfcPort);
                    case PortTypes.Kwh: return new KwhPort((KwhPortMfc)mfcPort);
                    case PortTypes.Parameter: return new ParameterPort((ParameterPortMfc)mfcPort);
                    case PortTypes.SystemInfo: return new SystemInfoPort((SystemInfoPortMfc)mfcPort);
                    case PortTypes.NetRcv: return new NetRcvPort((NetRcvPortMfc)mfcPort);
                    case PortTypes.NetSnd: return new NetSndPort((NetSndPortMfc)mfcPort);
                    case PortTypes.BusSlaveRcv: return new BusSlaveRcvPort((BusSlaveRcvPortMfc)mfcPort);
                    case PortTypes.BusSlaveSnd: return new BusSlaveSndPort((BusSlaveSndPortMfc)mfcPort);
                    case PortTypes.Comment: return new CommentPort((CommentPortMfc)mfcPort);
                    case PortTypes.Switch: return new SwitchPort((SwitchPortMfc)mfcPort);
                    case PortTypes.Emsel: return new EmselPort((EmselPortMfc)mfcPort);
                    case PortTypes.Mux: return new MuxPort((MuxPortMfc)mfcPort);
                    case PortTypes.Memory: return new MemoryPort((MemoryPortMfc)mfcPort);
                    case PortTypes.Sine: return new SinePort((SinePortMfc)mfcPort);
                    case PortTypes.Timer: return new TimerPort((TimerPortMfc)mfcPort);
                    case PortTypes.TimeRange: return new TimeRangePort((TimeRangePortMfc)mfcPort);
                    case PortTypes.Heating: return new HeatingPort((HeatingPortMfc)mfcPort);
                    case PortTypes.Heatlin: return new HeatlinPort((HeatlinPortMfc)mfcPort);
                    case PortTypes.Heatout: return new HeatoutPort((HeatoutPortMfc)mfcPort);
                    case PortTypes.History: return new HistoryPort((HistoryPortMfc)mfcPort);
                    case PortTypes.Lan: return new LanPort((LanPortMfc)mfcPort);
                    case PortTypes.Event: return new EventPort((EventPortMfc)mfcPort);
                    case PortTypes.Plugin: return new PluginPort((PluginPortMfc)mfcPort);
                    case PortTypes.Analog: return new AnalogPort((AnalogPortMfc)mfcPort);
                    case PortTypes.FastDI: return new FastDIPort((FastDIPortMfc)mfcPort);
                    case PortTypes.Impuls: return new ImpulsPort((ImpulsPortMfc)mfcPort);
                    case PortTypes.Wmz: return new WmzPort((WmzPortMfc)mfcPort);
                    case PortTypes.RaumTA: return new RaumTAPort((RaumTAPortMfc)mfcPort);
                    case PortTypes.Phase: return new PhasePort((PhasePortMfc)mfcPort);
                    case PortTypes.TimePhase: return new TimePhasePort((TimePhasePortMfc)mfcPort);
                    case PortTypes.Relais: return new RelaisPort((RelaisPortMfc)mfcPort);
                    case PortTypes.TimeRelais: return new TimeRelaisPort((TimeRelaisPortMfc)mfcPort);
                    case PortTypes.Temperature: return new TemperaturePort((TemperaturePortMfc)mfcPort);
                    // Here and in a few other cases the view-model class name does not follow the
                    // enum name plus "Port". Examples are TemperaturePortCustom, MixingPort2,
                    // RBGPort for WagoRBG, DaliPort for WagoDali and ThreePowerMeasurePort for
                    // WagoThreePowerMeasure.
                    case PortTypes.TemperatureCustom: return new TemperaturePortCustom((TemperaturePortCustomMfc)mfcPort);
                    case PortTypes.Thermo: return new ThermoPort((ThermoPortMfc)mfcPort);
                    case PortTypes.CpuPID: return new CpuPIDPort((CpuPIDPortMfc)mfcPort);
                    case PortTypes.CpuPID010V: return new CpuPID010VPort((CpuPID010VPortMfc)mfcPort);
                    case PortTypes.PID010V: return new PID010VPort((PID010VPortMfc)mfcPort);
                    case PortTypes.Mixing: return new MixingPort((MixingPortMfc)mfcPort);
                    case PortTypes.Mixing2: return new MixingPort2((MixingPort2Mfc)mfcPort);
                    case PortTypes.Valve: return new ValvePort((ValvePortMfc)mfcPort);
                    case PortTypes.PID: return new PIDPort((PIDPortMfc)mfcPort);
                    case PortTypes.Cascade: return new CascadePort((CascadePortMfc)mfcPort);
                    case PortTypes.Cascade2: return new Cascade2Port((Cascade2PortMfc)mfcPort);
                    case PortTypes.Priority: return new PriorityPort((PriorityPortMfc)mfcPort);
                    case PortTypes.Date: return new DatePort((DatePortMfc)mfcPort);
                    case PortTypes.MBus: return new MBusPort((MBusPortMfc)mfcPort);
                    case PortTypes.Modbus: return new ModbusPort((ModbusPortMfc)mfcPort);
                    case PortTypes.WagoRBG: return new RBGPort((RBGPortMfc)mfcPort);
                    case PortTypes.Roomi: return new RoomiPort((RoomiPortMfc)mfcPort);
                    case PortTypes.Bacnet: return new BacnetPort((BacnetPortMfc)mfcPort);
                    case PortTypes.Codesys: return new CodesysPort((CodesysPortMfc)mfcPort);
                    case PortTypes.OpcXml: return new OpcXmlPort((OpcXmlPortMfc)mfcPort);
                    case PortTypes.Snmp: return new SnmpPort((SnmpPortMfc)mfcPort);
                    case PortTypes.Owm: return new OwmPort((OwmPortMfc)mfcPort);
                    case PortTypes.Awattar: return new AwattarPort((AwattarPortMfc)mfcPort);
                    case PortTypes.KNXIn: return new KNXInPort((KNXInPortMfc)mfcPort);
                    case PortTypes.KNXOut: return new KNXOutPort((KNXOutPortMfc)mfcPort);
                    case PortTypes.Enocean: return new EnoceanPort((EnoceanPortMfc)mfcPort);
                    case PortTypes.Bit: return new BitPort((BitPortMfc)mfcPort);
                    case PortTypes.Timetable: return new TimetablePort((TimetablePortMfc)mfcPort);
                    case PortTypes.Alarm: return new AlarmPort((AlarmPortMfc)mfcPort);
                    case PortTypes.ChargeOptimizer: return new ChargeOptimizerPort((ChargeOptimizerPortMfc)mfcPort);
                    case PortTypes.Sun: return new SunPort((SunPortMfc)mfcPort);
                    case PortTypes.DundH: return new DundHPort((DundHPortMfc)mfcPort);
                    case PortTypes.Nayax: return new NayaxPort((NayaxPortMfc)mfcPort);
                    case PortTypes.SystemState: return new SystemStatePort((SystemStatePortMfc)mfcPort);
                    case PortTypes.EnergyCommunity: return new EnergyCommunityPort((EnergyCommunityPortMfc)mfcPort);
                    case PortTypes.CardCheck: return new CardCheckPort((CardCheckPortMfc)mfcPort);
                    case PortTypes.EnergyData: return new EnergyDataPort((EnergyDataPortMfc)mfcPort);
                    case PortTypes.DataTransfer: return new DataTransferPort((DataTransferPortMfc)mfcPort);
                    case PortTypes.Invoice: return new InvoicePort((InvoicePortMfc)mfcPort);
                    case PortTypes.ChargePoint: return new ChargePointPort((ChargePointPortMfc)mfcPort);
                    case PortTypes.ChargingStation: return new ChargingStationPort((ChargingStationPortMfc)mfcPort);
                    case PortTypes.Vehicle: return new VehiclePort((VehiclePortMfc)mfcPort);
                    case PortTypes.OCPPClient: return new OCPPClientPort((OCPPClientPortMfc)mfcPort);
                    case PortTypes.MQTT: return new MQTTPort((MQTTPortMfc)mfcPort);
                    case PortTypes.MQTTIO: return new MQTTIOPort((MQTTIOPortMfc)mfcPort);
                    case PortTypes.CustomProtocol: return new CustomProtocolPort((CustomProtocolPortMfc)mfcPort);
                    case PortTypes.Sms: return new SmsPort((SmsPortMfc)mfcPort);
                    case PortTypes.WagoDali: return new DaliPort((DaliPortMfc)mfcPort);
                    case PortTypes.WagoThreePowerMeasure: return new ThreePowerMeasurePort((ThreePowerMeasurePortMfc)mfcPort);
                    case PortTypes.Jalousie: return new JalousiePort((JalousiePortMfc)mfcPort);
                    case PortTypes.Color: return new ColorPort((ColorPortMfc)mfcPort);
                    case PortTypes.Text: return new TextPort((TextPortMfc)mfcPort);
                    case PortTypes.Licht: return new LichtPort((LichtPortMfc)mfcPort);
                    case PortTypes.Smi: return new SmiPort((SmiPortMfc)mfcPort);
                    case PortTypes.File: return new FilePort((FilePortMfc)mfcPort);
                    // A PortTypes value without a case here is logged through a localized resource
                    // message and yields null, not an exception.
                    default:
                        Log.Error(string.Format(Globals.GetResourceValue("PortFactory.ParsePortType.Error"), mfcPort.PortType));
                        return null;
                }
            }
            catch (Exception ex) { Log.Error(string.Format(Globals.GetResourceValue("PortFactory.ParsePortType.Error2"), mfcPort.PortType), ex); }
            // Reached only after the catch above has logged an exception.
            return null;
        }

        /// <summary>
        /// Builds a basic port by reflection, so portType needs a public constructor that accepts
        /// (ModulBase, UInt16). If there is none, Activator throws MissingMethodException. If the
        /// instance does not derive from BasicPortBase, the cast throws InvalidCastException.
        /// Nothing here catches these errors, unlike the switch-based overload.
        /// </summary>
        public static BasicPortBase CreatePort(Type portType, ModulBase parent, UInt16 iMAddress)
        {
            return (BasicPortBase)Activator.CreateInstance(portType, new Object[] { parent, iMAddress });
        }

        /// <summary>
        /// Returns the Futus basis control for one of ten basic port types. For Analog, Impuls, Wmz
        /// and Temperature ports, it first removes entries from port.DesignerTypes depending on the
        /// owning module's type, firmware and pin. The function changes that list in place on the
        /// port object passed in.
        /// </summary>
        public static PortControl CreateBasicPortControl(BasicPortBase port)
        {
            // Calls GetPortConfig and GetPortValue on the model port before any DesignerTypes are
            // trimmed or any control is created.
            if(port.PortMfc != null)
            {
                BasicPortBaseMfc tmpPort = port.PortMfc;
                tmpPort.GetPortConfig();
                tmpPort.GetPortValue();
            }
            // Selects the control by the model port's PortType. An unlisted type falls to the
            // default branch and throws.
            switch (port.PortMfc.PortType)
            {
                // The module checks below compare ModulType for equality against different types,
                // so at most one of the four blocks runs for a given port. A port with no module
                // gets its control without any trimming.
                case PortTypes.Analog:
                    // On FSEC622 modules with FirmwareID below 8, designer types 7, 6, 5 and 4 are
                    // removed, leaving the lower entries.
                    if (port.Modul != null && port.Modul.ModulType == ModulTypes.FSEC622 && port.Modul.FirmwareID < 8)
                    {
                        port.DesignerTypes.Remove(6);
                        port.DesignerTypes.Remove(7);
                        port.DesignerTypes.Remove(5);
                        port.DesignerTypes.Remove(4);
                    }
                    if (port.Modul != null && port.Modul.ModulType == ModulTypes.FMU086)
                    {// FMU086
                        // On FMU086, the pin decides which types stay. For example, pin 3 (below
                        // 4) loses types 7 and 2 and gets input types added. Pin 4 and above lose
                        // 6, 5, 4, 3 and 1 instead.
                        if (port.Modul.GetPinFromMAddress(port.MAddress) < 4)
                        {
                            // This cast requires the port to be an AnalogPort view model, because
                            // AddInputTypes is defined on that class. A different runtime type
                            // throws InvalidCastException, which this method does not catch.
                            AnalogPort analogPort = (AnalogPort)port;
                            port.DesignerTypes.Remove(7);
                            port.DesignerTypes.Remove(2);
                            analogPort.AddInputTypes();
                        }
                        else
                        {
                            port.DesignerTypes.Remove(6);
                            port.DesignerTypes.Remove(1);
                            port.DesignerTypes.Remove(3);
                            port.DesignerTypes.Remove(5);
                            port.DesignerTypes.Remove(4);
                        }
                    }
                    if (port.Modul != null && port.Modul.ModulType == ModulTypes.FSA635)
                    {//FSA635
                        // FSA635 ports lose the same five types as FMU086 pins 4 and up, whatever
                        // their pin.
                        port.DesignerTypes.Remove(6);
                        port.DesignerTypes.Remove(1);
                        port.DesignerTypes.Remove(3);
                        port.DesignerTypes.Remove(5);
                        port.DesignerTypes.Remove(4);
                    }
                    if (port.Modul != null && port.Modul.ModulType == ModulTypes.VisioCan && port.Modul.FirmwareID < 1) // older Firmware version 
                    {//VisioCan
                        // VisioCan modules with FirmwareID 0 apply the FMU086 split to a different
                        // pin window. Only pins 16 through 19 take the input branch, so pin 15 or
                        // pin 20 falls to the else branch and loses 6, 5, 4, 3 and 1.
                        UInt16 iPin = port.Modul.GetPinFromMAddress(port.MAddress);
                        if (iPin > 15 && iPin < 20)
                        {
                            AnalogPort analogPort = (AnalogPort)port;
                            port.DesignerTypes.Remove(7);
                            port.DesignerTypes.Remove(2);
                            analogPort.AddInputTypes();
                        }
                        else
                        {
                            port.DesignerTypes.Remove(6);
                            port.DesignerTypes.Remove(1);
                            port.DesignerTypes.Remove(3);
                            port.DesignerTypes.Remove(5);
                            port.DesignerTypes.Remove(4);
                        }
                    }
                    // The fully qualified name selects the control class, because the unqualified
                    // AnalogPort above is the view-model class.
                    return new Futus.Controls.Basis.AnalogPort(port);
                case PortTypes.Impuls:
                    // Impuls, Wmz and Temperature ports share one rule: on FUM070 modules,
                    // designer type 6 is removed, and nothing else changes.
                    if (port.Modul != null && port.Modul.ModulType == ModulTypes.FUM070)
                    {
                        port.DesignerTypes.Remove(6);
                    }
                    return new Futus.Controls.Basis.ImpulsPort(port);
                case PortTypes.Wmz:
                    if (port.Modul != null && port.Modul.ModulType == ModulTypes.FUM070)
                    {
                        port.DesignerTypes.Remove(6);
                    }
                    return new Futus.Controls.Basis.WmzPort(port);
                case PortTypes.Phase:
                    // Phase, TimePhase, Relais and TimeRelais ports are cast to their concrete
                    // view-model classes. GetPortKombiMode is then called on the model port before
                    // the control is created. A port of the wrong class makes the cast throw.
                    PhasePort phasePort = (PhasePort)port;
                    phasePort.PortMfc.GetPortKombiMode();
                    return new Futus.Controls.Basis.PhasePort(phasePort);
                case PortTypes.TimePhase:
                    TimePhasePort timePhasePort = (TimePhasePort)port;
                    timePhasePort.PortMfc.GetPortKombiMode();
                    return new Futus.Controls.Basis.TimePhasePort(timePhasePort);
                case PortTypes.Relais:
                    RelaisPort relaisPort = (RelaisPort)port;
                    relaisPort.PortMfc.GetPortKombiMode();
                    return new Futus.Controls.Basis.RelaisPort(relaisPort);
                case PortTypes.TimeRelais:
                    TimeRelaisPort timeRelaisPort = (TimeRelaisPort)port;
                    timeRelaisPort.PortMfc.GetPortKombiMode();
                    return new Futus.Controls.Basis.TimeRelaisPort(timeRelaisPort);
                case PortTypes.Temperature:
                    if (port.Modul != null && port.Modul.ModulType == ModulTypes.FUM070)
                    {
                        port.DesignerTypes.Remove(6);
                    }
                    return new Futus.Controls.Basis.TemperaturePort(port);
                // Thermo ports get their control without any DesignerTypes trimming or extra model
                // call.
                case PortTypes.Thermo:
                    return new Futus.Controls.Basis.ThermoPort(port);
                default:
                    // Any other port type throws InvalidCastException. The message is "Button
                    // Control" with the type name appended directly, with no separator.
                    throw new InvalidCastException("Button Control" + port.PortMfc.PortType.ToString());
            }
        }
    }
}
