using System;

namespace Lorralor.Assemble.Model.Communication.Zigbee
{
    /// <summary>
    /// Represents the source action of a Node Identification Message.
    /// </summary>
    [Serializable]
    public enum SourceActionType : byte
    {
        /// <summary>
        /// Code 0x02 is unused, so JoiningEvent must stay at 0x03.
        /// </summary>
        Unknown = 0x00,
        NodeIdentificationButton = 0x01,
        JoiningEvent = 0x03
    }
}
