using System;

namespace Lorralor.Assemble.Model.Communication.Zigbee
{
    /// <summary>
    /// Represents the API mode of an XBee radio.
    /// </summary>
    [Serializable]
    public enum ApiType : byte
    {
        /// <summary>
        /// Unknown uses 0xFF so that it cannot clash with a real mode value.
        /// </summary>
        Disabled = 0x00,
        Enabled = 0x01,
        EnabledWithEscaped = 0x02,
        Unknown = 0xFF
    }
}
