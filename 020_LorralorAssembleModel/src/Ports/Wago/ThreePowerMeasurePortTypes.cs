/*
 * Power measurement port kinds; the 5A variants take 2 and 3.
 */
namespace Lorralor.Assemble.Model.Ports.Wago
{
    public enum ThreePowerMeasurePortTypes : byte
    {
        Standard, NLM, Standard5A, NLM5A
    }
}
