using System;

namespace Lorralor.Assemble.Model.Communication.Zigbee
{
    /// <summary>
    /// Represents the byte order to use in a sequence of bytes.
    /// </summary>
    [Serializable]
    public enum ByteOrder
    {
        /// <summary>
        /// Motorola, Intel and Network are aliases sharing the values of BigEndian and
        /// LittleEndian, so a switch on this enum cannot list both an alias and its target.
        /// </summary>
        Default,
        BigEndian,
        LittleEndian,
        Motorola = BigEndian,
        Intel = LittleEndian,
        Network = BigEndian
    }
}
