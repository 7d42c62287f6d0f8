namespace Lorralor.Assemble.Model.Communication.Torvonix
{
    /// <summary>
    /// Normal mode of a Futus Modbus combination port: used alone, or paired as one of two.
    /// </summary>
    public enum EANormalModeEnum
    {
        ONLY_0_OF_2 = 0,
        ONLY_1_OF_2 = 1
    }
}
