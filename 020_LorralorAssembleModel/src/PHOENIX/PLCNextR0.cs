using System;

namespace Lorralor.Assemble.Model.PHOENIX
{
    [Serializable]
    public enum PLCNextR0 : byte
    {
        /// <summary>
        /// R100 is 0x00, so a zero byte selects 100 and not the lowest value.
        /// </summary>
        R100 = 0x00,
        R10 = 0x01,
        R20 = 0x02,
        R30 = 0x03,
        R50 = 0x04,
        R120 = 0x05,
        R150 = 0x06,
        R200 = 0x07,
        R240 = 0x08,
        R300 = 0x09,
        R400 = 0x0A,
        R500 = 0x0B,
        R1000 = 0x0C,
        R1500 = 0x0D,
        R2000 = 0x0E,
        Reserved = 0x0F
    }
}
