using System;

namespace Lorralor.Assemble.Model.PHOENIX
{
    [Serializable]
    public enum PLCNextAuflösung : byte
    {
        /// <summary>
        /// The values are two-bit device codes from 0 to 3.
        /// </summary>
        GradC1 = 0x00,
        GradC2 = 0x01,
        GradF1 = 0x02,
        GradF2 = 0x03
    }
}
