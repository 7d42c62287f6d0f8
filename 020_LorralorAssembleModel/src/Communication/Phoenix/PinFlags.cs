using System;

namespace Lorralor.Assemble.Model.Communication.Phoenix
{
    /// <summary>
    /// The pins of a module as bits of its process-data value, Pin1 the lowest.
    /// </summary>
    [Flags]
    public enum PinFlags : uint
    {
        None = 0,
        Pin1 = 1u << 0,
        Pin2 = 1u << 1,
        Pin3 = 1u << 2,
        Pin4 = 1u << 3,
        Pin5 = 1u << 4,
        Pin6 = 1u << 5,
        Pin7 = 1u << 6,
        Pin8 = 1u << 7,
        Pin9 = 1u << 8,
        Pin10 = 1u << 9,
        Pin11 = 1u << 10,
        Pin12 = 1u << 11,
        Pin13 = 1u << 12,
        Pin14 = 1u << 13,
        Pin15 = 1u << 14,
        Pin16 = 1u << 15,
        Pin17 = 1u << 16,
        Pin18 = 1u << 17,
        Pin19 = 1u << 18,
        Pin20 = 1u << 19,
        Pin21 = 1u << 20,
        Pin22 = 1u << 21,
        Pin23 = 1u << 22,
        Pin24 = 1u << 23,
        Pin25 = 1u << 24,
        Pin26 = 1u << 25,
        Pin27 = 1u << 26,
        Pin28 = 1u << 27,
        Pin29 = 1u << 28,
        Pin30 = 1u << 29,
        Pin31 = 1u << 30,
        Pin32 = 1u << 31
    }

    /// <summary>
    /// Status bits of the serial module's status register; they go beyond one byte (Error is
    /// bit 8).
    /// </summary>
    [Flags]
    public enum ComStatusbits : ushort
    {
        None = 0,
        RxData = 1,
        TxBusy = 64,
        Error = 256
    }
}
