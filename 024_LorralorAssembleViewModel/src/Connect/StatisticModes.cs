/*
 * Byte-backed statistic modes running from None at 0 up to Custom at 200, with Stage4 through
 * Stage6 flagged Obsolete.
 */
using System;

namespace Lorralor.Assemble.ViewModel.Connect
{
    public enum StatisticModes : byte
    {
        None = 0,
        Stage1 = 1,
        Stage2 = 2,
        Stage3 = 3,

        [Obsolete]
        Stage4 = 4,

        [Obsolete]
        Stage5 = 5,

        [Obsolete]
        Stage6 = 6,

        EA = 7,

        DIDOEvent = 8,
        Custom = 200,
    }
}
