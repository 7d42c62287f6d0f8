namespace Lorralor.Assemble.Model.Communication.Raspberry.IO.SerialPeripheralInterface
{
    /// <summary>
    /// Represents endianness.
    /// </summary>
    public enum Endianness
    {
        /// <summary>
        /// Little endian.
        /// </summary>
        LittleEndian = 0,

        /// <summary>
        /// Big endian.
        /// </summary>
        BigEndian = 1
    }
}
