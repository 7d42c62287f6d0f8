using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;

namespace Lorralor.Assemble.Model.Points
{
    /// <summary>
    /// Counts the points a schema needs: one for every port on a module, by the kind of the
    /// module's interface. Ports on local I/O (Futus, Raspberry) and system modules cost none.
    /// </summary>
    public static class Calculator
    {
        public static void GetTotalPoints(PointsSummary summary, SchemaMfc schema)
        {
            foreach (AnyModulMfc modul in schema.ModulesMfc.Values)
            {
                if (modul == null || modul.ConnectionObject == null)
                    continue;
                uint ports = (uint)modul.PortListMfc.Count;
                switch (modul.ConnectionObject.Type)
                {
                    case CommunicationInterfaceTypes.BacnetIP:
                        summary.BacnetCount += ports;
                        break;
                    case CommunicationInterfaceTypes.Beckhoff:
                        summary.BeckhoffCount += ports;
                        break;
                    case CommunicationInterfaceTypes.Codesys:
                        summary.CodesysCount += ports;
                        break;
                    case CommunicationInterfaceTypes.CustomBusSerial:
                    case CommunicationInterfaceTypes.CustomBusEthernet:
                        summary.CustomCount += ports;
                        break;
                    case CommunicationInterfaceTypes.DaliIP:
                    case CommunicationInterfaceTypes.DaliRS232:
                    case CommunicationInterfaceTypes.WagoSRCDali:
                        summary.DaliCount += ports;
                        break;
                    case CommunicationInterfaceTypes.EnoceanESP3:
                    case CommunicationInterfaceTypes.EnoceanEVC:
                        summary.EnoceanCount += ports;
                        break;
                    case CommunicationInterfaceTypes.KNXIP:
                    case CommunicationInterfaceTypes.KNXTinySerial:
                        summary.KNXCount += ports;
                        break;
                    case CommunicationInterfaceTypes.MBus:
                        summary.MBusCount += ports;
                        break;
                    case CommunicationInterfaceTypes.ModbusRTU:
                    case CommunicationInterfaceTypes.ModbusIP:
                    case CommunicationInterfaceTypes.FutusModbus:
                    case CommunicationInterfaceTypes.VelvenexModbus:
                    case CommunicationInterfaceTypes.VelvenexModbusTcp:
                    case CommunicationInterfaceTypes.Renvatro:
                    case CommunicationInterfaceTypes.MecMeter:
                        summary.ModbusCount += ports;
                        break;
                    case CommunicationInterfaceTypes.MQTT:
                        summary.MQTTCount += ports;
                        break;
                    case CommunicationInterfaceTypes.OCPP:
                        summary.OCPPCount += ports;
                        break;
                    case CommunicationInterfaceTypes.OpcXml:
                    case CommunicationInterfaceTypes.OpcDa:
                    case CommunicationInterfaceTypes.OpcUa:
                        summary.OpcXmlCount += ports;
                        break;
                    case CommunicationInterfaceTypes.PhoenixModbus:
                    case CommunicationInterfaceTypes.PhoenixAxl:
                        summary.PhoenixCount += ports;
                        break;
                    case CommunicationInterfaceTypes.SmiRS485:
                        summary.SmiCount += ports;
                        break;
                    case CommunicationInterfaceTypes.Snmp:
                        summary.SnmpCount += ports;
                        break;
                    case CommunicationInterfaceTypes.Wago:
                    case CommunicationInterfaceTypes.WagoModbus:
                    case CommunicationInterfaceTypes.WagoSRC:
                    case CommunicationInterfaceTypes.WagoSRCExtension:
                        summary.WagoCount += ports;
                        break;
                }
            }
        }
    }
}
