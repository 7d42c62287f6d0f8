/*
 * Serializable one-byte modem status codes 0x00 to 0x06 without gaps; casting any other byte gives
 * a value with no name here.
 */
using System;

namespace Lorralor.Assemble.Model.Communication.Zigbee
{
    /// <summary>
    /// Defines the XBee modem radio status.
    /// </summary>
    [Serializable]
    public enum ModemStatusType : byte
    {
        HardwareReset = 0x00,
        WatchdogTimerReset = 0x01,
        Associated = 0x02,
        Disassociated = 0x03,
        SynchronizationLost = 0x04,
        CoordinatorRealignment = 0x05,
        CoordinatorStarted = 0x06
    }
}
