using System;

namespace Velvodor.MQTTBase
{
    #region statics

    /// <summary>
    /// Some static toolkit functions for this MQTT Plugin
    /// </summary>
    public static class MQTTTools
    {
        /// <summary>
        /// Convert a Hex String into a byte array
        /// </summary>
        /// <param name="hexString">The Hex string as input</param>
        /// <returns>A byte array</returns>
        public static byte[] HexStringToByteArray(string hexString)
        {
            // Every byte needs two hex digits, e.g. "0A1F" gives 0x0A, 0x1F; a null string throws.
            if (hexString.Length % 2 != 0)
            {
                throw new ArgumentException("hexString must have an even length");
            }

            byte[] bytes = new byte[hexString.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                string byteValue = hexString.Substring(i * 2, 2);
                // Parse throws on a non-hex character, so one bad pair fails the whole conversion.
                bytes[i] = byte.Parse(byteValue, System.Globalization.NumberStyles.HexNumber);
            }
            return bytes;
        }
    }

    #endregion statics
}
