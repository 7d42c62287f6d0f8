using System;

namespace Lorralor.Assemble.Model.Communication.Zigbee
{
    /// <summary>
    /// Represents the types of XBee series 2 modules.
    /// </summary>
    [Serializable]
    public enum ZNetDeviceType : byte
    {
        /// <summary>
        /// Coordinator is zero, so a default-initialized value means coordinator.
        /// </summary>
        Coordinator = 0x00,
        Router = 0x01,
        EndDevice = 0x02
    }
}
