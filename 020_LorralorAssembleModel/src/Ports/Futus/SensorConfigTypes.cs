namespace Lorralor.Assemble.Model.Ports.Futus
{
    /// <summary>
    /// The configurations of a temperature or analog input (ConfigType) that the designer's
    /// hardware assignment tells apart.
    /// </summary>
    public enum EPortTconfig : ushort
    {
        NTC = 1,
        RES_1 = 2,
        RES_2 = 3,
        RES_3 = 4,
        RES_6 = 5,
        RES_7 = 6,
        RES_8 = 7,
        NTC_UNI_V = 8
    }

    /// <summary>
    /// The kinds of a classic sensor input.
    /// </summary>
    public enum ESensorType : ushort
    {
        ST_NTC = 1,
        ST_DIGITAL_INPUT_Y3 = 2,
        ST_HARTTEMP = 3
    }

    /// <summary>
    /// The measured values of a real input.
    /// </summary>
    public enum EPortRealconfig : ushort
    {
        FUTUSMODULRH = 1,
        PRESSURE3 = 2
    }
}
