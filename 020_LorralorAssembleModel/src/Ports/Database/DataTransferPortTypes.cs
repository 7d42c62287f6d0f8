/*
 * Serializable byte modes 0 to 2; Read, at 0, is the default.
 */
using System;

namespace Lorralor.Assemble.Model.Ports.Database
{
    [Serializable]
    public enum DataTransferPortTypes : byte
    {
        Read = 0x00,
        Write = 0x01,
        GlobalSetting = 0x02
    }
}
