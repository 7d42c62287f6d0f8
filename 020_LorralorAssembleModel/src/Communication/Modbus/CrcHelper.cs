namespace Lorralor.Assemble.Model.Communication.Modbus
{
    /// <summary>
    /// The Modbus RTU checksum: CRC-16 with the reflected polynomial 0xA001 and start value
    /// 0xFFFF, sent low byte first behind the frame.
    /// </summary>
    public static class CrcHelper
    {
        /// <summary>
        /// Checksum over the first length bytes of data, low byte first.
        /// </summary>
        public static byte[] CalculateCrc(ref byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return new byte[] { (byte)(crc & 0xFF), (byte)(crc >> 8) };
        }

        /// <summary>
        /// True when the last two of the first length bytes are the checksum of the bytes before them.
        /// </summary>
        public static bool CheckCrc(ref byte[] data, int length)
        {
            if (data == null || length < 3 || length > data.Length)
            {
                return false;
            }
            byte[] crc = CalculateCrc(ref data, length - 2);
            return data[length - 2] == crc[0] && data[length - 1] == crc[1];
        }
    }
}
