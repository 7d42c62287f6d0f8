/*
 * Serializable one-byte LED codes 1 to 5; the default 0 has no name.
 */
using System;

namespace Lorralor.Assemble.Model.Compatibility
{
    [Serializable]
    public enum LEDType : byte
    {
        RED = 1,
        YELLOW = 2,
        GREEN = 3,
        WTDGREEN = 4,
        WTDRED = 5
    }
}
