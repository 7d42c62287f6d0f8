using System;
using System.Collections.Generic;
using System.Text;
using Lorralor.Assemble.Model.Compatibility;

namespace Lorralor.Assemble.Model.Communication.CustomProtocol
{
    /// <summary>
    /// A message listed by the modem: from an SMS-DELIVER PDU (3GPP TS 23.040) in PDU mode, or
    /// from the fields of a text-mode listing. A part of a concatenated message carries its
    /// reference (Tag), number and count of parts until CombineSplitMessages joins them.
    /// </summary>
    public class SmsReceivedMessage
    {
        public SmsReceivedMessage(string phoneNumber, DateTime createdTime, string content, StoredMessage stored)
        {
            PhoneNumber = new SmsPhoneNumber(phoneNumber.Trim('"'));
            CreatedTime = createdTime;
            Content = content;
            PartIndex = 1;
            PartCount = 1;
            StoredLocations = new List<StoredMessage> { stored };
        }

        /// <summary>
        /// Decodes the PDU of a received message.
        /// </summary>
        public SmsReceivedMessage(string pduHex, StoredMessage stored)
        {
            byte[] pdu = ConvertMfc.HexString2Bytes(pduHex.Trim());
            int p = 1 + pdu[0]; // the SMSC address
            byte first = pdu[p++];
            int addressLength = pdu[p++];
            byte addressType = pdu[p++];
            PhoneNumber = new SmsPhoneNumber(DecodeAddress(pdu, p, addressLength, addressType));
            p += (addressLength + 1) / 2;
            p++; // protocol identifier
            byte dcs = pdu[p++];
            CreatedTime = new DateTime(2000 + SemiOctet(pdu[p]), SemiOctet(pdu[p + 1]), SemiOctet(pdu[p + 2]),
                SemiOctet(pdu[p + 3]), SemiOctet(pdu[p + 4]), SemiOctet(pdu[p + 5]));
            p += 7;
            int userDataLength = pdu[p++];
            // Alphabet 0 is the GSM default, 1 eight bit data, 2 UCS2.
            int alphabet = (dcs & 0xC0) == 0 ? (dcs >> 2) & 3 : (dcs & 0xF0) == 0xE0 ? 2 : (dcs & 0xF0) == 0xF0 ? (dcs >> 2) & 1 : 0;
            int headerOctets = 0;
            PartIndex = 1;
            PartCount = 1;
            if ((first & 0x40) != 0)
            {
                headerOctets = pdu[p] + 1;
                ReadHeader(pdu, p + 1, p + headerOctets);
            }
            if (alphabet == 0)
            {
                Content = SmsStruct.UnpackSeptets(pdu, p, userDataLength, (headerOctets * 8 + 6) / 7);
            }
            else
            {
                int length = Math.Min(userDataLength, pdu.Length - p) - headerOctets;
                Content = alphabet == 2
                    ? Encoding.BigEndianUnicode.GetString(pdu, p + headerOctets, length)
                    : Encoding.GetEncoding(28591).GetString(pdu, p + headerOctets, length);
            }
            Combinable = PartCount > 1;
            StoredLocations = new List<StoredMessage> { stored };
        }

        public SmsPhoneNumber PhoneNumber { get; }

        public DateTime CreatedTime { get; }

        public string Content { get; set; }

        /// <summary>
        /// A part of a concatenated message that is not yet joined with the others.
        /// </summary>
        public bool Combinable { get; set; }

        public int PartIndex { get; private set; }

        public int PartCount { get; private set; }

        /// <summary>
        /// The reference number the parts of one concatenated message share.
        /// </summary>
        public int Tag { get; private set; }

        public List<StoredMessage> StoredLocations { get; }

        public override string ToString()
        {
            return PhoneNumber + " " + CreatedTime.ToString("yyyy-MM-dd HH:mm:ss") + " [" + PartIndex + "/" + PartCount + "] " + Content;
        }

        private void ReadHeader(byte[] pdu, int p, int end)
        {
            while (p + 1 < end)
            {
                byte id = pdu[p];
                int length = pdu[p + 1];
                if (id == 0x00 && length == 3)
                {
                    Tag = pdu[p + 2];
                    PartCount = pdu[p + 3];
                    PartIndex = pdu[p + 4];
                }
                else if (id == 0x08 && length == 4)
                {
                    Tag = pdu[p + 2] << 8 | pdu[p + 3];
                    PartCount = pdu[p + 4];
                    PartIndex = pdu[p + 5];
                }
                p += 2 + length;
            }
        }

        private static string DecodeAddress(byte[] pdu, int p, int length, byte type)
        {
            if ((type & 0x70) == 0x50)
            {
                // An alphanumeric sender: its length counts semi-octets of packed septets.
                return SmsStruct.UnpackSeptets(pdu, p, length * 4 / 7, 0);
            }
            StringBuilder digits = new StringBuilder((type & 0x70) == 0x10 ? "+" : string.Empty);
            for (int i = 0; i < length; i++)
            {
                int nibble = i % 2 == 0 ? pdu[p + i / 2] & 0x0F : pdu[p + i / 2] >> 4;
                digits.Append(nibble < 10 ? (char)('0' + nibble) : "*#abc"[Math.Min(nibble - 10, 4)]);
            }
            return digits.ToString();
        }

        private static int SemiOctet(byte b)
        {
            return (b & 0x0F) * 10 + (b >> 4);
        }
    }
}
