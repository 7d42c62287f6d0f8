using System;

namespace Lorralor.Assemble.Model.Communication.Zigbee
{
    /// <summary>
    /// Represents the discovery status of the RF packet sent to the destination.
    /// </summary>
    [Serializable]
    public enum DiscoveryStatusType : byte
    {
        /// <summary>
        /// AddressAndRouteDiscovery is 3, the OR of the address and route values.
        /// </summary>
        NoDiscoveryOverhead = 0x00,
        AddressDiscovery = 0x01,
        RouteDiscovery = 0x02,
        AddressAndRouteDiscovery = 0x03
    }
}
