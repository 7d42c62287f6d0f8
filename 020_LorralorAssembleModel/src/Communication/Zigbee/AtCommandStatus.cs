using System;

namespace Lorralor.Assemble.Model.Communication.Zigbee
{
    /// <summary>
    /// Represents the status of an AT command response.
    /// </summary>
    [Serializable]
    public enum AtCommandStatus : byte
    {
        /// <summary>
        /// Ok is zero, so any nonzero status is a failure of some kind.
        /// </summary>
        Ok = 0x00,
        Error = 0x01,
        InvalidCommand = 0x02,
        InvalidParameter = 0x03
    }
}
