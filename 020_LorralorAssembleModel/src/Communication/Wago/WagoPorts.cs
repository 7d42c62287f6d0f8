using System;

namespace Lorralor.Assemble.Model.Communication.Wago
{
    /// <summary>
    /// The channels of a terminal as bits of its process-data word, Pin1 the lowest.
    /// </summary>
    [Flags]
    public enum WagoPorts : ushort
    {
        None = 0,
        Pin1 = 1 << 0,
        Pin2 = 1 << 1,
        Pin3 = 1 << 2,
        Pin4 = 1 << 3,
        Pin5 = 1 << 4,
        Pin6 = 1 << 5,
        Pin7 = 1 << 6,
        Pin8 = 1 << 7,
        Pin9 = 1 << 8,
        Pin10 = 1 << 9,
        Pin11 = 1 << 10,
        Pin12 = 1 << 11,
        Pin13 = 1 << 12,
        Pin14 = 1 << 13,
        Pin15 = 1 << 14,
        Pin16 = 1 << 15
    }
}
