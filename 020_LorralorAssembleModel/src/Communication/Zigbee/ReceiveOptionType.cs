using System;

namespace Lorralor.Assemble.Model.Communication.Zigbee
{
    /// <summary>
    /// Represents the receive acknowledgement and RF packet type.
    /// </summary>
    [Serializable]
    public enum ReceiveOptionType : byte
    {
        /// <summary>
        /// These values are single bits, so a received option byte may carry both of them at once.
        /// </summary>
        PacketAcknowledged = 0x01,
        BroadcastPacket = 0x02
    }
}
