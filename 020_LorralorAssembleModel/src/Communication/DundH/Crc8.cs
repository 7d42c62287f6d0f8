/*
 * Computes an 8-bit table-driven CRC. The static constructor precomputes, for each byte value,
 * eight left shifts that XOR the constant whenever bit 7 is set. ComputeChecksum starts at 0,
 * folds each byte through the table and applies no final XOR.
 */
namespace Lorralor.Assemble.Model.Communication.DundH
{
    public static class Crc8
    {
        static byte[] table;

        static Crc8()
        {
            table = new byte[256];

            for (int i = 0; i < 256; ++i)
            {
                int temp = i;
                for (int j = 0; j < 8; ++j)
                {
                    if ((temp & 0x80) != 0)
                    {
                        temp = (temp << 1) ^ 0xc1;
                    }
                    else
                    {
                        temp <<= 1;
                    }
                }
                // The int shifts build up bits above bit 7, but they never affect lower bits, so
                // keeping the low byte is enough.
                table[i] = (byte)temp;
            }
        }
        public static byte ComputeChecksum(params byte[] bytes)
        {
            byte crc = 0;
            // Null or empty input returns 0.
            if (bytes != null && bytes.Length > 0)
            {
                foreach (byte b in bytes)
                {
                    crc = table[crc ^ b];
                }
            }
            return crc;
        }
    }
}
