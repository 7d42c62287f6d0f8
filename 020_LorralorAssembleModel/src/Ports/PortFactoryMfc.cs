/*
 * Builds the concrete port object for a given PortTypes value, implementing IPortFactoryMfc. There
 * are two CreatePort overloads, and the compiler picks one by the owner argument. The
 * FunctionBlockMfc overload covers the full range of port kinds. The AnyModulMfc overload accepts
 * only 19 hardware and module kinds, each of which the function-block overload also accepts. Both
 * overloads construct a fresh instance on every call and keep nothing between calls. Any type
 * without a matching case throws InvalidCastException.
 */
using System;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports.Database;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Ports.Futus;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Ports.Wago;

namespace Lorralor.Assemble.Model.Ports
{
    /// <summary>
    /// generates a port (Factory)
    /// </summary>
    public class PortFactoryMfc : Lorralor.Assemble.Model.Common.IPortFactoryMfc
    {
        /// <summary>
        /// The factory has no fields, so one instance can serve any number of CreatePort calls in
        /// any order.
        /// </summary>
        public PortFactoryMfc()
        {
        }

        /// <summary>
        /// generates a port
        /// </summary>
        public PortBaseMfc CreatePort(PortTypes portType, FunctionBlockMfc fb, ushort iFBAddress)
        {
            // Every case below assigns retVal and the default throws, so this null is never what
            // the method returns.
            PortBaseMfc retVal = null;

            // Each case passes fb and iFBAddress straight to the port constructor, so any check on
            // a null block or an address range is left to those constructors. A new PortTypes
            // member needs its own case here, or it ends in the default throw.
            switch (portType)
            {
                case PortTypes.FunctionBlock:
                    retVal = new FunctionBlockPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Message:
                    retVal = new MessagePortMfc(fb, iFBAddress);
                    break;
                case PortTypes.MinMax:
                    retVal = new MinMaxPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Boolean:
                    retVal = new BooleanPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.FlipFlop:
                    retVal = new FlipFlopPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Compare:
                    retVal = new ComparePortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Compute:
                    retVal = new ComputePortMfc(fb, iFBAddress);
                    break;
                // The enum member and the class share the spelling Hysterese, so searches for the
                // English word will not find this pair.
                case PortTypes.Hysterese:
                    retVal = new HysteresePortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Convert:
                    retVal = new ConvertPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Scale:
                    retVal = new ScalePortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Date:
                    retVal = new DatePortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Color:
                    retVal = new ColorPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Text:
                    retVal = new TextPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Delay:
                    retVal = new DelayPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Summary:
                    retVal = new SummaryPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.UpDownCounter:
                    retVal = new UpDownCounterPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Kwh:
                    retVal = new KwhPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Parameter:
                    retVal = new ParameterPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.SystemInfo:
                    retVal = new SystemInfoPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.NetRcv:
                    retVal = new NetRcvPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.NetSnd:
                    retVal = new NetSndPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.BusSlaveRcv:
                    retVal = new BusSlaveRcvPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.BusSlaveSnd:
                    retVal = new BusSlaveSndPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Comment:
                    retVal = new CommentPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Switch:
                    retVal = new SwitchPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Emsel:
                    retVal = new EmselPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Mux:
                    retVal = new MuxPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Memory:
                    retVal = new MemoryPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Sine:
                    retVal = new SinePortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Timer:
                    retVal = new TimerPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Event:
                    retVal = new EventPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.TimeRange:
                    retVal = new TimeRangePortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Heating:
                    retVal = new HeatingPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Heatlin:
                    retVal = new HeatlinPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Heatout:
                    retVal = new HeatoutPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.History:
                    retVal = new HistoryPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Analog:
                    retVal = new AnalogPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.FastDI:
                    retVal = new FastDIPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Impuls:
                    retVal = new ImpulsPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Wmz:
                    retVal = new WmzPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.RaumTA:
                    retVal = new RaumTAPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Phase:
                    retVal = new PhasePortMfc(fb, iFBAddress);
                    break;
                case PortTypes.TimePhase:
                    retVal = new TimePhasePortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Relais:
                    retVal = new RelaisPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.TimeRelais:
                    retVal = new TimeRelaisPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Temperature:
                    retVal = new TemperaturePortMfc(fb, iFBAddress);
                    break;
                // The class name puts Custom after Port (TemperaturePortCustomMfc) rather than
                // repeating the enum member's order.
                case PortTypes.TemperatureCustom:
                    retVal = new TemperaturePortCustomMfc(fb, iFBAddress);
                    break;
                case PortTypes.Thermo:
                    retVal = new ThermoPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.CpuPID:
                    retVal = new CpuPIDPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.CpuPID010V:
                    retVal = new CpuPID010VPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.PID010V:
                    retVal = new PID010VPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Mixing:
                    retVal = new MixingPortMfc(fb, iFBAddress);
                    break;
                // The enum member Mixing2 maps to MixingPort2Mfc, with the digit after Port,
                // unlike Cascade2 below, which maps to Cascade2PortMfc.
                case PortTypes.Mixing2:
                    retVal = new MixingPort2Mfc(fb, iFBAddress);
                    break;
                case PortTypes.Valve:
                    retVal = new ValvePortMfc(fb, iFBAddress);
                    break;
                case PortTypes.PID:
                    retVal = new PIDPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Calc:
                    retVal = new CalcPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Cascade:
                    retVal = new CascadePortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Cascade2:
                    retVal = new Cascade2PortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Priority:
                    retVal = new PriorityPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Jalousie:
                    retVal = new JalousiePortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Licht:
                    retVal = new LichtPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.MBus:
                    retVal = new MBusPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.CustomProtocol:
                    retVal = new CustomProtocolPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Sms:
                    retVal = new SmsPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.DundH:
                    retVal = new DundHPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Nayax:
                    retVal = new NayaxPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.SystemState:
                    retVal = new SystemStatePortMfc(fb, iFBAddress);
                    break;
                case PortTypes.CardCheck:
                    retVal = new CardCheckPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.DataTransfer:
                    retVal = new DataTransferPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Invoice:
                    retVal = new InvoicePortMfc(fb, iFBAddress);
                    break;
                case PortTypes.ChargePoint:
                    retVal = new ChargePointPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.ChargingStation:
                    retVal = new ChargingStationPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Vehicle:
                    retVal = new VehiclePortMfc(fb, iFBAddress);
                    break;
                case PortTypes.EnergyData:
                    retVal = new EnergyDataPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.EnergyCommunity:
                    retVal = new EnergyCommunityPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Lan:
                    retVal = new LanPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Bacnet:
                    retVal = new BacnetPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Modbus:
                    retVal = new ModbusPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Codesys:
                    retVal = new CodesysPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.OpcXml:
                    retVal = new OpcXmlPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Snmp:
                    retVal = new SnmpPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Owm:
                    retVal = new OwmPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Awattar:
                    retVal = new AwattarPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Roomi:
                    retVal = new RoomiPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.KNXIn:
                    retVal = new KNXInPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.KNXOut:
                    retVal = new KNXOutPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Enocean:
                    retVal = new EnoceanPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Bit:
                    retVal = new BitPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Timetable:
                    retVal = new TimetablePortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Alarm:
                    retVal = new AlarmPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.ChargeOptimizer:
                    retVal = new ChargeOptimizerPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.OCPPClient:
                    retVal = new OCPPClientPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.MQTT:
                    retVal = new MQTTPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.MQTTIO:
                    retVal = new MQTTIOPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Sun:
                    retVal = new SunPortMfc(fb, iFBAddress);
                    break;
                // The three Wago-prefixed members map to classes named without the prefix:
                // DaliPortMfc, ThreePowerMeasurePortMfc and RBGPortMfc.
                case PortTypes.WagoDali:
                    retVal = new DaliPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.WagoThreePowerMeasure:
                    retVal = new ThreePowerMeasurePortMfc(fb, iFBAddress);
                    break;
                case PortTypes.WagoRBG:
                    retVal = new RBGPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Smi:
                    retVal = new SmiPortMfc(fb, iFBAddress);
                    break;
                case PortTypes.File:
                    retVal = new FilePortMfc(fb, iFBAddress);
                    break;
                case PortTypes.Plugin:
                    retVal = new PluginPortMfc(fb, iFBAddress);
                    break;
                // This throws InvalidCastException, not ArgumentException, so a caller that
                // catches only argument errors will not catch it. The message ends with
                // portType.ToString(), which yields the member name, or the raw number for a value
                // with no enum member (for example a cast integer).
                default:
                    throw new System.InvalidCastException(ck.yj(-1314857752) + portType.ToString());
            }

            // Reached only through a case that set retVal, so the result is always a new, non-null
            // port.
            return retVal;
        }

        /// <summary>
        /// generates a port
        /// </summary>
        public BasicPortBaseMfc CreatePort(PortTypes portType, Lorralor.Assemble.Model.Modules.AnyModulMfc modul, ushort iMAddress)
        {
            // Same classes as above, typed here as BasicPortBaseMfc. Each of the 19 classes in
            // this switch is therefore assignable both to this type and to PortBaseMfc.
            BasicPortBaseMfc retVal = null;

            // The owner here is the module and iMAddress is passed on unchanged, so the chosen
            // class is built with its module constructor rather than its function-block one.
            switch (portType)
            {
                #region Futus-Ports

                // These twelve types, Analog through Thermo, are the ones grouped under the Futus
                // region. Each also has a case in the function-block overload, so these classes
                // offer both constructor forms.
                case PortTypes.Analog:
                    retVal = new AnalogPortMfc(modul, iMAddress);
                    break;
                case PortTypes.FastDI:
                    retVal = new FastDIPortMfc(modul, iMAddress);
                    break;
                case PortTypes.Impuls:
                    retVal = new ImpulsPortMfc(modul, iMAddress);
                    break;
                case PortTypes.Wmz:
                    retVal = new WmzPortMfc(modul, iMAddress);
                    break;
                case PortTypes.RaumTA:
                    retVal = new RaumTAPortMfc(modul, iMAddress);
                    break;
                case PortTypes.Phase:
                    retVal = new PhasePortMfc(modul, iMAddress);
                    break;
                case PortTypes.TimePhase:
                    retVal = new TimePhasePortMfc(modul, iMAddress);
                    break;
                case PortTypes.Relais:
                    retVal = new RelaisPortMfc(modul, iMAddress);
                    break;
                case PortTypes.TimeRelais:
                    retVal = new TimeRelaisPortMfc(modul, iMAddress);
                    break;
                case PortTypes.Temperature:
                    retVal = new TemperaturePortMfc(modul, iMAddress);
                    break;
                case PortTypes.TemperatureCustom:
                    retVal = new TemperaturePortCustomMfc(modul, iMAddress);
                    break;
                case PortTypes.Thermo:
                    retVal = new ThermoPortMfc(modul, iMAddress);
                    break;

                #endregion

                #region Module-Ports

                // These seven module types, MBus through KNXOut, also appear in the function-block
                // overload.
                case PortTypes.MBus:
                    retVal = new MBusPortMfc(modul, iMAddress);
                    break;
                case PortTypes.CustomProtocol:
                    retVal = new CustomProtocolPortMfc(modul, iMAddress);
                    break;
                case PortTypes.Sms:
                    retVal = new SmsPortMfc(modul, iMAddress);
                    break;
                case PortTypes.DundH:
                    retVal = new DundHPortMfc(modul, iMAddress);
                    break;
                case PortTypes.Nayax:
                    retVal = new NayaxPortMfc(modul, iMAddress);
                    break;
                case PortTypes.KNXIn:
                    retVal = new KNXInPortMfc(modul, iMAddress);
                    break;
                case PortTypes.KNXOut:
                    retVal = new KNXOutPortMfc(modul, iMAddress);
                    break;

                #endregion

                // Types the other overload handles, such as PortTypes.Boolean or PortTypes.Timer,
                // are rejected here. A port kind with only a function-block constructor can't be
                // created for a module.
                default:
                    throw new System.InvalidCastException(ck.yj(-1314857752) + portType.ToString());
            }

            // As in the other overload, every path that reaches here has assigned a new port, so
            // the result is never null.
            return retVal;
        }
    }
}
