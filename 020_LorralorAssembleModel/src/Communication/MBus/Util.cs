/*
 * Helper routines for M-Bus addressing and byte handling. A 16-bit manufacturer field is unpacked
 * into three letters, and an address string tagged 'p' or 's' is split into its type and number.
 * Hex text and byte arrays are converted in both directions, and the byte-to-hex direction
 * reverses the byte order first.
 */
using System;
using Lorralor.Assemble.Model.Compatibility;

namespace Lorralor.Assemble.Model.Communication.MBus
{
    public class Util
    {
        public const int ADDR_TYPE_UNDEFINED = 0;
        public const int ADDR_TYPE_PRIMARY = 1;
        public const int ADDR_TYPE_SECONDARY = 2;

        /// <summary>
        /// Each letter takes 5 bits, with the last letter in the lowest bits, and 64 is added so
        /// that 1..26 become 'A'..'Z'; for example (1&lt;&lt;10)|(2&lt;&lt;5)|3 gives "ABC".
        /// </summary>
        public static string VendorID(short id) {
            char[] str = new char[3];

            str[2] = (char)(((id & 0x1F) + 64));
            id >>= 5;
            str[1] = (char)(((id & 0x1F) + 64));
            id >>= 5;
            str[0] = (char)(((id & 0x1F) + 64));

            return new string(str);
		}

        public static int GetAddrType(string meterAddr) {
            // Only the first character is examined, and null yields ADDR_TYPE_UNDEFINED.
            if (meterAddr != null) {
                if (meterAddr[0] == 'p')
                    return ADDR_TYPE_PRIMARY;
                else if(meterAddr[0] == 's')
                    return ADDR_TYPE_SECONDARY;
            }
            return (ADDR_TYPE_UNDEFINED);
        }
        /// <summary>
        /// The digits after the tag are read as decimal, so "p5" gives 5. A secondary number is
        /// parsed as 64-bit and only its low 32 bits are kept, so "s4294967297" gives 1. Untagged
        /// or null input gives 0.
        /// </summary>
        public static int GetAddress(string meterAddr) {
            if (meterAddr != null) {
                int addrType = Util.GetAddrType(meterAddr);
                if (addrType == ADDR_TYPE_PRIMARY)
                    return Convert.ToInt32(meterAddr.Substring(1));
                else if (addrType == ADDR_TYPE_SECONDARY)
                    return (int)((0x00000000ffffffff) & Convert.ToInt64(meterAddr.Substring(1)));
            }
            return 0;
        }

        /// <summary>
        /// Each pair of hex digits becomes one byte, high nibble first, so "1A2B" gives 0x1A, 0x2B.
        /// An odd length or a bad digit gives null.
        /// </summary>
        public static byte[] CreateByteArrayFromString(string hexString) {
            byte[] rv = null;
            if (hexString.Length % 2 == 0) {
                rv = new byte[hexString.Length/2];
                int j = 0;
                try {
                    String buffer;
                    for (int i=0; i<hexString.Length; i+=2, j++) {
                        buffer = hexString.Substring(i, 2);

                        rv[j] = (byte)((Convert.ToInt32(buffer.Substring(0, 1), 16) * 16) + Convert.ToInt32(buffer.Substring(1, 1), 16));
                    }
                } catch (Exception e) {
                    LogMfc.Debug(e.Message);
                    return null;
                }
            }
            return rv;
        }

        /// <summary>
        /// The last byte goes first, so a field held as 78 56 34 12 reaches the hex formatter as 12
        /// 34 56 78.
        /// </summary>
        public static string ComposeHexStringFromByteArray(byte[] data) {
            byte[] converted = new byte[data.Length];

            for (int i=0; i<data.Length; i++) {
                converted[i] = data[data.Length-1-i];
            }
            return ConvertMfc.Bytes2HexString( converted );
        }
    }
}
