/*
 * KNX datapoint types valued by their suffix number, e.g. DPT9 equals 9.
 */
namespace Lorralor.Assemble.Model.Ports.Extensions.KNX
{
    public enum DataPointTypes
    {
        DPT1 = 1, DPT2, DPT3, DPT4, DPT5, DPT6, DPT7, DPT8, DPT9, DPT10, DPT11, DPT12, DPT13, DPT14, DPT15, DPT16
    }
}
