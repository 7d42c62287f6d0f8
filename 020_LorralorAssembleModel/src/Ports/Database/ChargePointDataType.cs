/*
 * Serializable byte codes 0 to 6 for the kinds of charge point data; Init, at 0, is the default.
 */
using System;

namespace Lorralor.Assemble.Model.Ports.Database
{
    [Serializable]
    public enum ChargePointDataType : byte
    {
        Init = 0x00,
        StartTransaction = 0x01,
        StopTransaction = 0x02,
        DataChange = 0x03,
        CardCheck = 0x04,
        StatusUpdate = 0x05,
        Authorize = 0x06
    }
}
