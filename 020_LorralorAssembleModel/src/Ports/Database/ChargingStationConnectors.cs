/*
 * Connector numbers for a charging station port. Each member has the number of the
 * ChargePointConnectors member with the same name.
 */
using System;

namespace Lorralor.Assemble.Model.Ports.Database
{
    /// <summary>
    /// The value-type comments give Meter and OcppRemoteStartStop different types here than in
    /// ChargePointConnectors.
    /// </summary>
    [Serializable]
    public enum ChargingStationConnectors : byte
    {
        //PortConnectorValueTypes.Boolean
        Current = 1,
        //PortConnectorValueTypes.LinkOnly
        Freigabe = 2,
        //PortConnectorValueTypes.String
        Name = 0x0D,
        //PortConnectorValueTypes.String
        ConnectorId = 0x0E,
        //PortConnectorValueTypes.String
        Meter = 0x10,
        //PortConnectorValueTypes.String
        OcppStatus = 35,
        //PortConnectorValueTypes.Boolean
        OcppRemoteStartStop = 36,
        //PortConnectorValueTypes.Number
        CurrentPower = 38
    }
}
