using System;

namespace Lorralor.Assemble.Model.PHOENIX
{
    [Serializable]
    public enum PLCNextSensortyp : byte
    {
        /// <summary>
        /// The values are four-bit device codes from 0x00 to 0x0F; Inaktiv takes the top code.
        /// </summary>
        PtDIN = 0x00,
        PtSAMA = 0x01,
        NiDIN = 0x02,
        NiSAMA = 0x03,
        Cu10 = 0x04,
        Cu50 = 0x05,
        Cu53 = 0x06,
        Ni1000LG = 0x07,
        Ni500Viessmann = 0x08,
        Kty81_110 = 0x09,
        Kty84 = 0x0A,
        Kty81_210 = 0x0B,
        //Keep the reserved setting exactly this way, it must match the intemediate code in the Expert
        Reserved = 0x0C,
        Linear0_500 = 0x0D,
        Linear0_5 = 0x0E,
        Inaktiv = 0x0F
    }
}
