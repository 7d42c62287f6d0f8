namespace Lorralor.Assemble.Model.Communication.MBus
{
    /// <summary>
    /// The physical unit of an M-Bus data record, taken from its value information field.
    /// </summary>
    public enum Units
    {
        NONE,
        WATT_HOUR,
        JOULE,
        CUBIC_METRE,
        KILOGRAM,
        SECOND,
        MIN,
        HOUR,
        DAY,
        WATT,
        JOULE_PER_HOUR,
        CUBIC_METRE_PER_HOUR,
        CUBIC_METRE_PER_MINUTE,
        CUBIC_METRE_PER_SECOND,
        KILOGRAM_PER_HOUR,
        DEGREE_CELSIUS,
        KELVIN,
        BAR,
        VOLT,
        AMPERE,
        OHM,
        FARAD,
        HERTZ,
        PERCENTAGE
    }
}
