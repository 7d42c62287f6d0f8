using System;

namespace Lorralor.Assemble.Model.Communication.Zigbee
{
    /// <summary>
    /// Represents the status of the RF packet sent to the destination.
    /// </summary>
    [Serializable]
    public enum TxStatusType : byte
    {
        /// <summary>
        /// Purged is the only status that is neither a success nor a transmit failure.
        /// </summary>
        Success = 0x00,
        NoAcknowledgementReceived = 0x01,
        CCAFailure = 0x02,
        Purged = 0x03
    }
}
