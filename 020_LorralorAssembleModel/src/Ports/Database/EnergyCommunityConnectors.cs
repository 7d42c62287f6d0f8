/*
 * Connector numbers for an energy community port, written in decimal: Current 1, Freigabe 2, then
 * eight Number connectors at 13 to 20 with no gaps.
 */
using System;

namespace Lorralor.Assemble.Model.Ports.Database
{
    /// <summary>
    /// In hex, 13 to 20 are 0x0D to 0x14, the same starting point after Freigabe that the other
    /// connector enums use.
    /// </summary>
    [Serializable]
    public enum EnergyCommunityConnectors : byte
    {
        //PortConnectorValueTypes.Boolean
        Current = 1,
        //PortConnectorValueTypes.LinkOnly
        Freigabe = 2,
        //PortConnectorValueTypes.Number
        ConsumptionDelivery = 13,
        //PortConnectorValueTypes.Number
        ConsumptionDeliveryCommunity = 14,
        //PortConnectorValueTypes.Number
        TotalConsumption = 15,
        //PortConnectorValueTypes.Number
        TotalConsumptionCommunity = 16,
        //PortConnectorValueTypes.Number
        TotalDelivery = 17,
        //PortConnectorValueTypes.Number
        TotalDeliveryCommunity = 18,
        //PortConnectorValueTypes.Number
        FreeConsumptionCapacity = 19,
        //PortConnectorValueTypes.Number
        ConsumptionSetpoint = 20
    }
}
