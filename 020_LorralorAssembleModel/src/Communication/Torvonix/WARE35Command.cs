namespace Lorralor.Assemble.Model.Communication.Torvonix
{
    /// <summary>
    /// Input configuration codes that also restart a counter when written again (see the resets
    /// in FutusRS485ComPort.GetPortValue).
    /// </summary>
    public enum WARE35Command : byte
    {
        ImpulsPort_Reset = 37,
        WMZ_Reset = 40
    }
}
