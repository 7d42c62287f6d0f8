/*
 * Serializable byte codes kWh 1 and h 2; the default 0 has no name.
 */
using System;

namespace Lorralor.Assemble.Model.Ports.Database
{
    [Serializable]
    public enum ChargePointUnitTypes : byte
    {
        kWh = 0x01,
        h = 0x02
    }
}
