using System;
using Lorralor.Assemble.Model.Connect;

namespace Lorralor.Assemble.Model.Ports
{
    /// <summary>
    /// The connectors of a port whose channels come from a configuration list (Modbus registers,
    /// BACnet objects, ...): channel i has ConID 32 + i.
    /// </summary>
    internal static class ConfigConnectors
    {
        public const byte FirstConID = 32;

        /// <summary>
        /// Disposes the old channel connectors and lists count new ones made by create(i).
        /// </summary>
        public static PortConnector[] Replace(PortBaseMfc port, PortConnector[] old, int count, Func<int, PortConnector> create)
        {
            for (int i = 0; i < old.Length; i++)
                port.DisposeConnector(ref old[i]);
            PortConnector[] connectors = new PortConnector[count];
            for (int i = 0; i < count; i++)
            {
                connectors[i] = create(i);
                port.ConnectorList.Add(connectors[i]);
            }
            return connectors;
        }

        /// <summary>
        /// Reads every channel the device delivers (output connectors); Current goes to 100 when
        /// all reads worked and to 0 after a minute without.
        /// </summary>
        public static bool Read(BasicPortBaseMfc port, PortConnector[] connectors)
        {
            if (!port.FreigabeEIC || port.IsNotAvailable || !port.FunctionBlock.FreigabeExt)
                return false;
            bool ok = true;
            foreach (PortConnector connector in connectors)
            {
                if (connector.IsOutput)
                    ok &= port.GetPortValue(connector);
            }
            if (ok)
                port.ProcessSuccessAndSetCurrent();
            else
                port.ProcessErrorAndSetCurrent();
            return ok;
        }

        public static PortConnectorValues Values(bool isBoolean, byte decimalPlaces, double min, double max)
        {
            return isBoolean ? new PortConnectorValues(PortConnectorValueTypes.Boolean)
                : new PortConnectorValues(PortConnectorValueTypes.Number, decimalPlaces, min, max < min ? min : max);
        }
    }
}
