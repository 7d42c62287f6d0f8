using System.Collections.Generic;
using System.Text;

namespace Lorralor.Assemble.Model.Communication.CustomProtocol
{
    /// <summary>
    /// An SMS-SUBMIT in PDU form (3GPP TS 23.040) for AT+CMGS in PDU mode. The modem's own SMSC is
    /// used (leading 00), and first octet and validity period are those AT+CSMP=49,167 sets for
    /// text mode. Text of the GSM default alphabet goes as 7-bit (up to 160 characters), any
    /// other as UCS2 (up to 70); longer text is cut.
    /// </summary>
    public class SmsStruct
    {
        /// <summary>
        /// The GSM 03.38 default alphabet, indexed by septet.
        /// </summary>
        internal const string GsmAlphabet = "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞ\u001BÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";

        /// <summary>
        /// The extension table: the character after an escape septet and the septet that follows it.
        /// </summary>
        internal const string GsmExtensionChars = "\f^{}\\[~]|€";
        internal static readonly byte[] GsmExtensionSeptets = { 0x0A, 0x14, 0x28, 0x29, 0x2F, 0x3C, 0x3D, 0x3E, 0x40, 0x65 };

        public SmsStruct(SmsPhoneNumber phoneNumber, string message)
        {
            StringBuilder pdu = new StringBuilder("003100");
            string digits = phoneNumber.Number.TrimStart('+');
            pdu.Append(digits.Length.ToString("X2"));
            pdu.Append(phoneNumber.IsInternational ? "91" : "81");
            pdu.Append(SwapSemiOctets(digits));
            List<byte> septets = ToSeptets(message);
            if (septets != null)
            {
                if (septets.Count > 160)
                    septets.RemoveRange(160, septets.Count - 160);
                pdu.Append("0000A7");
                pdu.Append(septets.Count.ToString("X2"));
                AppendHex(pdu, PackSeptets(septets));
            }
            else
            {
                if (message.Length > 70)
                    message = message.Substring(0, 70);
                byte[] data = Encoding.BigEndianUnicode.GetBytes(message);
                pdu.Append("0008A7");
                pdu.Append(data.Length.ToString("X2"));
                AppendHex(pdu, data);
            }
            PduCommand = pdu.ToString();
        }

        /// <summary>
        /// The PDU as hex text, SMSC octet first.
        /// </summary>
        public string PduCommand { get; }

        private static string SwapSemiOctets(string digits)
        {
            if (digits.Length % 2 != 0)
                digits += "F";
            StringBuilder sb = new StringBuilder(digits.Length);
            for (int i = 0; i < digits.Length; i += 2)
            {
                sb.Append(digits[i + 1]);
                sb.Append(digits[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The text as GSM septets, or null when a character is not in the alphabet.
        /// </summary>
        private static List<byte> ToSeptets(string text)
        {
            List<byte> septets = new List<byte>(text.Length);
            foreach (char c in text)
            {
                int index = c == '\u001B' ? -1 : GsmAlphabet.IndexOf(c);
                if (index >= 0)
                {
                    septets.Add((byte)index);
                    continue;
                }
                int ext = GsmExtensionChars.IndexOf(c);
                if (ext < 0)
                    return null;
                septets.Add(0x1B);
                septets.Add(GsmExtensionSeptets[ext]);
            }
            return septets;
        }

        private static byte[] PackSeptets(List<byte> septets)
        {
            byte[] packed = new byte[(septets.Count * 7 + 7) / 8];
            for (int i = 0; i < septets.Count; i++)
            {
                int bit = i * 7;
                int value = septets[i] << (bit % 8);
                packed[bit / 8] |= (byte)value;
                if (bit / 8 + 1 < packed.Length)
                    packed[bit / 8 + 1] |= (byte)(value >> 8);
            }
            return packed;
        }

        /// <summary>
        /// Reads count septets packed from offset on, skipping the first skip of them (a user data
        /// header and its fill bits).
        /// </summary>
        internal static string UnpackSeptets(byte[] data, int offset, int count, int skip)
        {
            StringBuilder sb = new StringBuilder(count);
            bool escape = false;
            for (int i = skip; i < count; i++)
            {
                int bit = i * 7;
                int pos = offset + bit / 8;
                int value = data[pos] | (pos + 1 < data.Length ? data[pos + 1] << 8 : 0);
                byte septet = (byte)((value >> (bit % 8)) & 0x7F);
                if (escape)
                {
                    int ext = System.Array.IndexOf(GsmExtensionSeptets, septet);
                    sb.Append(ext >= 0 ? GsmExtensionChars[ext] : ' ');
                    escape = false;
                }
                else if (septet == 0x1B)
                    escape = true;
                else
                    sb.Append(GsmAlphabet[septet]);
            }
            return sb.ToString();
        }

        private static void AppendHex(StringBuilder sb, byte[] data)
        {
            foreach (byte b in data)
                sb.Append(b.ToString("X2"));
        }
    }
}
