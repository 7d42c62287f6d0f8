using System;
using System.Globalization;
using System.Text;

namespace Lorralor.Assemble.Model.Compatibility
{
    /// <summary>
    /// Text and number conversions of the drivers.
    /// </summary>
    public static class ConvertMfc
    {
        /// <summary>
        /// Parses a number written with a decimal point or a decimal comma, e.g. "21,5" or "21.5".
        /// </summary>
        public static bool TryParseAnyDouble(string text, out double value)
        {
            value = 0d;
            return text != null && double.TryParse(text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Each character as four hex digits of its UTF-16 code, as a modem in UCS2 mode takes text.
        /// </summary>
        public static string UnicodeStr2HexStr(string text)
        {
            StringBuilder sb = new StringBuilder(text.Length * 4);
            foreach (char c in text)
            {
                sb.Append(((int)c).ToString("X4"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Four hex digits a character; quotes around the text (a quoted modem field) are dropped.
        /// </summary>
        public static string HexStr2UnicodeStr(string hex)
        {
            hex = hex.Trim('"');
            StringBuilder sb = new StringBuilder(hex.Length / 4);
            for (int i = 0; i + 4 <= hex.Length; i += 4)
            {
                sb.Append((char)Convert.ToUInt16(hex.Substring(i, 4), 16));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Two hex digits a byte, e.g. "0a1B" gives { 0x0A, 0x1B }.
        /// </summary>
        public static byte[] HexString2Bytes(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            }
            return bytes;
        }

        public static string Bytes2HexString(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                sb.Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        public static short UncheckedShort(ushort value)
        {
            return unchecked((short)value);
        }
    }
}
