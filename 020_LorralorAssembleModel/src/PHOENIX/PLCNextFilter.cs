using System;

namespace Lorralor.Assemble.Model.PHOENIX
{
    [Serializable]
    public enum PLCNextFilter : byte
    {
        /// <summary>
        /// The values are two-bit device codes from 0 to 3; the names give the filter time in ms.
        /// </summary>
        MS120 = 0x00,
        MS100 = 0x01,
        MS60 = 0x02,
        MS40 = 0x03
    }
}
