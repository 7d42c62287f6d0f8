using System;

namespace Lorralor.Assemble.Model.Communication.Zigbee
{
    /// <summary>
    /// Represents the delivery status of the RF packet sent to the destination.
    /// </summary>
    [Serializable]
    public enum DeliveryStatusType : byte
    {
        /// <summary>
        /// Code 0x01 is skipped on purpose, so these must match the radio's status bytes rather
        /// than a sequence.
        /// </summary>
        Success = 0x00,
        CCAFailure = 0x02,
        NetworkACKFailure = 0x21,
        NotJoinedToNetwork = 0x22,
        SelfAddressed = 0x23,
        AddressNotFound = 0x24,
        RouteNotFound = 0x25
    }
}
