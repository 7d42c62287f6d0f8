using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.ViewModel.Modules
{
    /// <summary>
    /// Gives a module the kinds of ports its pins take (ModulBase.ValidPortTypes), by its type:
    /// a module class calls it once its type is set.
    /// </summary>
    public class ModulPortsFactory
    {
        public void CreateValidPortTypes(ModulBase modul)
        {
            modul.ValidPortTypes = GetValidPortTypes(modul.ModulType);
        }

        public static AssignablePortTypes GetValidPortTypes(ModulTypes type)
        {
            switch (type)
            {
                // I/O modules
                case ModulTypes.DigIn750_430:
                case ModulTypes.PhoenixModulDigitalIn:
                case ModulTypes.Beckhoff8DI:
                case ModulTypes.Beckhoff16DI:
                case ModulTypes.Wago1DII:
                case ModulTypes.Wago4DI:
                case ModulTypes.Wago8DI:
                case ModulTypes.Wago16DI:
                case ModulTypes.Wago2DIAlarm:
                case ModulTypes.RaspberryDigitalIn:
                    return AssignablePortTypes.DI;
                case ModulTypes.DigOut750_530:
                case ModulTypes.Relais750_504:
                case ModulTypes.PhoenixModulDigitalOut:
                case ModulTypes.PhoenixModulRelais:
                case ModulTypes.FutusRelais:
                case ModulTypes.Beckhoff8DO:
                case ModulTypes.Beckhoff16DO:
                case ModulTypes.Beckhoff2Relais30VDC24V:
                case ModulTypes.Beckhoff4Relais30VDCH:
                case ModulTypes.Beckhoff2Relais30VDC:
                case ModulTypes.Beckhoff2Relais300VDC24V:
                case ModulTypes.Beckhoff2Relais24V:
                case ModulTypes.Beckhoff2Relais24VH:
                case ModulTypes.Beckhoff2RelaisTriac24V:
                case ModulTypes.Wago2DO:
                case ModulTypes.Wago8DO:
                case ModulTypes.Wago16DO:
                case ModulTypes.Wago1DOR:
                case ModulTypes.RaspberryDigitalOut:
                    return AssignablePortTypes.DO;
                case ModulTypes.AnalogIn750_455:
                case ModulTypes.Wago4AI420mA:
                case ModulTypes.Wago8AI420mA:
                case ModulTypes.Beckhoff1AI420mA:
                case ModulTypes.Beckhoff2AI420mA:
                case ModulTypes.Beckhoff1AI420mA24V:
                case ModulTypes.Beckhoff2AI420mA24V:
                case ModulTypes.Beckhoff4AI420mA:
                case ModulTypes.Beckhoff4AI420mA24V:
                case ModulTypes.Beckhoff8AI420mA24V:
                    return AssignablePortTypes.AI420mA;
                case ModulTypes.Wago4AI010V:
                case ModulTypes.Wago8AI010V:
                case ModulTypes.Beckhoff1AI010V:
                case ModulTypes.Beckhoff2AI010V:
                case ModulTypes.Beckhoff4AI010V:
                case ModulTypes.Beckhoff4AI010V24V:
                case ModulTypes.Beckhoff8AI010V24V:
                    return AssignablePortTypes.AI010V;
                case ModulTypes.PhoenixModulAnalogIn:
                case ModulTypes.FutusAnalog:
                case ModulTypes.FutusSerieAnalog:
                    return AssignablePortTypes.AI010V | AssignablePortTypes.AI420mA;
                case ModulTypes.AnalogOut750_550:
                case ModulTypes.FutusAnalogOut:
                case ModulTypes.Wago2AO010V:
                case ModulTypes.Wago8AO010V:
                case ModulTypes.Beckhoff1AO010V:
                case ModulTypes.Beckhoff2AO010V:
                case ModulTypes.Beckhoff4AO010V:
                case ModulTypes.Beckhoff4AO010V24V:
                case ModulTypes.Beckhoff8AO010V24V:
                case ModulTypes.Beckhoff2AO010VH:
                    return AssignablePortTypes.AO010V;
                case ModulTypes.Wago2AO420mA:
                case ModulTypes.Beckhoff1AO420mA:
                case ModulTypes.Beckhoff2AO420mA:
                case ModulTypes.Beckhoff4AO420mA:
                case ModulTypes.Beckhoff8AO420mA:
                    return AssignablePortTypes.AO420mA;
                case ModulTypes.PhoenixModulAnalogOut:
                    return AssignablePortTypes.AO010V | AssignablePortTypes.AO420mA;
                case ModulTypes.Wago2PWM:
                    return AssignablePortTypes.AOPWM;
                case ModulTypes.FutusAnalogMix:
                case ModulTypes.FutusSerieMix:
                    return AssignablePortTypes.AI010V | AssignablePortTypes.AO010V | AssignablePortTypes.DI | AssignablePortTypes.DO;
                case ModulTypes.BeckhoffTemperature:
                case ModulTypes.PhoenixModulTemperature:
                case ModulTypes.FutusTemperature:
                case ModulTypes.FutusSerieTemperatur:
                case ModulTypes.Wago4AIRTD:
                case ModulTypes.Wago8AIRTD:
                case ModulTypes.Beckhoff1RTD:
                case ModulTypes.Beckhoff2RTD:
                case ModulTypes.Beckhoff4RTD:
                case ModulTypes.Beckhoff8RTD:
                    return AssignablePortTypes.RTD | AssignablePortTypes.Resistence;
                case ModulTypes.BeckhoffThermoModul:
                case ModulTypes.PhoenixModulThermo:
                    return AssignablePortTypes.Thermo;
                case ModulTypes.AnalogIn750_467:
                case ModulTypes.PhoenixModulImpuls:
                case ModulTypes.Beckhoff1CNT:
                case ModulTypes.Beckhoff2CNT:
                    return AssignablePortTypes.Impuls;
                case ModulTypes.AnalogIn750_493:
                case ModulTypes.PhoenixModulPhase:
                case ModulTypes.FutusPhase:
                case ModulTypes.Beckhoff1Phase300VA:
                case ModulTypes.Beckhoff1Phase600VA:
                case ModulTypes.Beckhoff1Phase200VA:
                    return AssignablePortTypes.Phase;
                case ModulTypes.FutusPID:
                    return AssignablePortTypes.CPUPID | AssignablePortTypes.CPUPID010V | AssignablePortTypes.PID010V;
                case ModulTypes.FutusBert:
                case ModulTypes.FutusBertMini:
                    return AssignablePortTypes.DI | AssignablePortTypes.DO | AssignablePortTypes.AI010V | AssignablePortTypes.RTD | AssignablePortTypes.ManualMode;
                case ModulTypes.Wago3PowerMeasure:
                    return AssignablePortTypes.PowerMeasure;
                case ModulTypes.Wago3PowerMeasureNLM:
                    return AssignablePortTypes.PowerMeasureNL;

                // devices on a bus
                case ModulTypes.MBus:
                case ModulTypes.WagoMBus:
                    return AssignablePortTypes.MBus;
                case ModulTypes.KNXIP:
                case ModulTypes.KNXUSB:
                case ModulTypes.KNXTinySerial:
                case ModulTypes.KNX:
                    return AssignablePortTypes.KNX;
                case ModulTypes.ModbusRTU:
                case ModulTypes.ModbusTCP:
                case ModulTypes.Modbus:
                    return AssignablePortTypes.Modbus;
                case ModulTypes.EnoceanESP3:
                case ModulTypes.EnoceanEVC:
                    return AssignablePortTypes.Encoean;
                case ModulTypes.Bacnet:
                    return AssignablePortTypes.Bacnet;
                case ModulTypes.DundH:
                    return AssignablePortTypes.DundH;
                case ModulTypes.Custom:
                case ModulTypes.CustomEthernet:
                    return AssignablePortTypes.Custom;
                case ModulTypes.Codesys:
                    return AssignablePortTypes.Codesys;
                case ModulTypes.OpcXml:
                    return AssignablePortTypes.OPC;
                case ModulTypes.Dali:
                case ModulTypes.WagoDali:
                case ModulTypes.BuildingTechnologyDali:
                    return AssignablePortTypes.Dali;
                case ModulTypes.Snmp:
                    return AssignablePortTypes.SNMP;
                case ModulTypes.Smi:
                case ModulTypes.WagoSMI:
                case ModulTypes.WagoSMILoVo:
                    return AssignablePortTypes.SMI;
                case ModulTypes.Nayax:
                    return AssignablePortTypes.Nayax;
                case ModulTypes.OCPP:
                    return AssignablePortTypes.OCPP;
                case ModulTypes.MQTT:
                    return AssignablePortTypes.MQTT;
                default:
                    return AssignablePortTypes.None;
            }
        }
    }
}
