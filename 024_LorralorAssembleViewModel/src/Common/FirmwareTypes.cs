namespace Lorralor.Assemble.ViewModel.Common
{
    /// <summary>
    /// Types of Firmware available
    /// </summary>
    public enum FirmwareTypes : byte
    {
        Linux = 0,
        LinuxTouch = 1,
        Windows = 2
    }
}
