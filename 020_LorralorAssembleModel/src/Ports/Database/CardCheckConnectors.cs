/*
 * One-byte connector numbers for a card check port: Current 1 and Freigabe 2 as in the other
 * connector enums, then 0x0D to 0x11, each commented with its value type.
 */
using System;

namespace Lorralor.Assemble.Model.Ports.Database
{
    [Serializable]
    public enum CardCheckConnectors : byte
    {
        //PortConnectorValueTypes.Boolean
        Current = 1,
        //PortConnectorValueTypes.LinkOnly
        Freigabe = 2,
        //PortConnectorValueTypes.Number
        ActiveDuration = 0x0D,
        //PortConnectorValueTypes.String
        CardNumber = 0x0E,
        //PortConnectorValueTypes.Boolean
        CardIsValid = 0x0F,
        //PortConnectorValueTypes.String
        DeviceId = 0x10,
        //PortConnectorValueTypes.Boolean
        CheckType = 0x11
    }
}
