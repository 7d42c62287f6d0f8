namespace Lorralor.Assemble.Model.Communication.Raspberry.IO.SerialPeripheralInterface
{
    /// <summary>
    /// Provides values for the different SPI transfer modes supported on Raspberry Pi devices.
    /// </summary>
    [System.Flags]
    public enum SpiTransferMode
    {
        /// <summary>
        /// ReadWrite is the bitwise OR of Write and Read, so a flag test for either direction also
        /// matches it.
        /// </summary>
        Write = 1,
        Read = 2,
        ReadWrite = 3
    }
}
