using System;

namespace Lorralor.Assemble.Model.Communication.Zigbee
{
    /// <summary>
    /// Represents the sleep mode configuration of the radio module.
    /// </summary>
    [Serializable]
    public enum SleepModeType : byte
    {
        /// <summary>
        /// Reserved stays in place so that the cyclic modes keep their codes 4 and 5.
        /// </summary>
        Disabled = 0x00,
        PinHibernate = 0x01,
        PinDoze = 0x02,
        Reserved = 0x03,
        CyclicSleepRemote = 0x04,
        CyclicSleepRemotePinWakeUp = 0x05
    }
}
