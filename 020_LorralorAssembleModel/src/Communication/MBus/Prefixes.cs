namespace Lorralor.Assemble.Model.Communication.MBus
{
    /// <summary>
    /// Values are base-10 exponents; for example, 5 Kilo is 5 × 10^3 = 5000.
    /// </summary>
    public enum Prefixes
    {
        Nano = -9,
        Micro = -6,
        Milli = -3,
        None = 0,
        Kilo = 3,
        Mega = 6,
        /// <summary>
        /// 255 is outside the exponent range used by the other members.
        /// </summary>
        Unknown = 255, //this happens if we want to save no unit
    }
}
