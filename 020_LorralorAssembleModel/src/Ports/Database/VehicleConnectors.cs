/*
 * Connector numbers for a vehicle port: Current 1 and Freigabe 2 as in the other connector enums,
 * then 0x0D to 0x15 without gaps.
 */
using System;

namespace Lorralor.Assemble.Model.Ports.Database
{
    /// <summary>
    /// A number's meaning depends on its enum: 0x11 is SOC here but CardNumber in
    /// ChargePointConnectors.
    /// </summary>
    [Serializable]
    public enum VehicleConnectors : byte
    {
        //PortConnectorValueTypes.Boolean
        Current = 1,
        //PortConnectorValueTypes.LinkOnly
        Freigabe = 2,
        //PortConnectorValueTypes.String
        ID = 0x0D,
        //PortConnectorValueTypes.String
        VIN = 0x0E,
        //PortConnectorValueTypes.String
        LicensePlate = 0x0F,
        //PortConnectorValueTypes.String
        Type = 0x10,
        //PortConnectorValueTypes.Number
        SOC = 0x11,
        //PortConnectorValueTypes.Number
        SOCKWh = 0x12,
        //PortConnectorValueTypes.Number
        BatteryCapacity = 0x13,
        //PortConnectorValueTypes.Number
        Kilometers = 0x14,
        //PortConnectorValueTypes.Number
        State = 0x15
    }
}
