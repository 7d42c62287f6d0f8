/*
 * Serializable byte codes 0 to 3 plus Manual at 99; Controller, at 0, is the default.
 */
using System;

namespace Lorralor.Assemble.Model.Ports.Database
{
    [Serializable]
    public enum EnergyCommunityPortTypes : byte
    {
        Controller = 0x00,
        MQTT = 0x01,
        Fronius = 0x02,
        EDA = 0x03,
        Manual = 99
    }
}
