/*
 * Represents an EVC radio telegram with user data, a sender ID, a status nibble and a telegram
 * counter, and converts between those fields and the payload bytes. ParseData decodes incoming
 * packets while the base constructor runs. Outgoing packets come from an AnswerPacket or the
 * protected constructor and are encoded by FillData inside ToMessage. SendSMACK decides whether
 * ToMessage produces a fixed 26-byte Smart Ack frame or the ordinary base frame with an optional
 * destination block. Subclasses map UserData onto named data bytes around these calls.
 */
using System;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.EnOcean.common;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Address;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Utils;
using Lorralor.Assemble.Model.Communication.EnOcean.utils;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets
{
    public class EVCPacket : EVCBasicPacket, IParseBase
    {
        private EnoceanRadioTypes m_RadioType;
        private EnoceanId m_SenderId;
        private EnoceanId m_DestinationId;
        private byte[] m_UserData;
        private byte m_Status4Bit;
        private byte m_TelegramCount; //0x00-0x03
        private byte m_FilterChannel;
        private bool m_IsSend_SMACK;

        public EVCPacket(EVCRawPacket rawPacket) : base(rawPacket)
        {
        }

        /// <summary>
        /// The answer's user data length becomes the header's data length argument and its radio
        /// type becomes the packet type. The answer's bytes are then copied into the freshly sized
        /// UserData.
        /// </summary>
        public EVCPacket(EnoceanId destinationId, byte address, EnoceanId senderID, AnswerPacket answer)
            : this(senderID, (byte)answer.RadioType, address, (byte)answer.UserData.Length)
        {
            DestinationId = destinationId;
            SendSMACK = answer.SendSMACK;
            for (int i = 0; i < answer.UserData.Length; i++)
                UserData[i] = answer.UserData[i];
        }

        /// <summary>
        /// A packet type with no EnoceanRadioTypes member stays in the header but is reported as
        /// Other. UserData is sized to dataLength and starts all zero.
        /// </summary>
        protected internal EVCPacket(EnoceanId senderId, byte packettype, byte address, byte dataLength) : base(packettype, address, dataLength)
        {
            SenderId = senderId;
            if (Enum.IsDefined(typeof(EnoceanRadioTypes), packettype))
            {
                RadioType = (EnoceanRadioTypes)packettype;
            }
            else
            {
                RadioType = EnoceanRadioTypes.Other;
            }

            UserData = new byte[dataLength];
        }

        public EnoceanRadioTypes RadioType
        {
            get { return m_RadioType; }
            set { m_RadioType = value; }
        }

        public EnoceanId SenderId
        {
            get { return m_SenderId; }
            set { m_SenderId = value; }
        }

        public EnoceanId DestinationId
        {
            get { return m_DestinationId; }
            set { m_DestinationId = value; }
        }

        public byte[] UserData
        {
            get { return m_UserData; }
            private set { m_UserData = value; }
        }

        public byte Status4Bit
        {
            get { return m_Status4Bit; }
            set { m_Status4Bit = value; }
        }

        public byte TelegramCount
        {
            get { return m_TelegramCount; }
            set { m_TelegramCount = value; }
        }

        public bool NuState
        {
            get
            {
                return Bits.GetBool(Status4Bit, 0);
            }
        }

        public bool T21State
        {
            get
            {
                return Bits.GetBool(Status4Bit, 1);
            }
        }

        public byte FilterChannel
        {
            get { return m_FilterChannel; }
            set { m_FilterChannel = value; }
        }

        public bool SendSMACK
        {
            get { return m_IsSend_SMACK; }
            set { m_IsSend_SMACK = value; }
        }

        /// <summary>
        /// Lays the payload out from its end: status byte last, sender ID starting at Length-5, and
        /// UserData just before that. With a 9-byte payload and four user bytes that is bytes 0-3,
        /// 4-7 and 8. Status4Bit goes in the high nibble and TelegramCount in bits 2-3, so
        /// Status4Bit 3 and count 2 give 0x30 + 0x08 = 0x38.
        /// </summary>
        protected internal override void FillData()
        {
            // Writing the radio type back means a changed RadioType also changes the transmitted
            // packet type.
            Header.Packettype = (byte)RadioType;
            UserData.CopyTo(Payload.Data, Payload.Data.Length - UserData.Length - 5);
            SenderId.ToBytes().CopyTo(Payload.Data, Payload.Data.Length - 5);
            Payload.Data[Payload.Data.Length - 1] = (byte)((Status4Bit << 4 & 0xF0) + ((TelegramCount & 3) << 2));
        }

        /// <summary>
        /// Reverses FillData. UserData takes Header.DataLength bytes ending just before the sender
        /// ID, and the status byte splits back into its high nibble and bits 2-3. FilterChannel is
        /// set only when more than eight optional bytes were received.
        /// </summary>
        protected internal override void ParseData()
        {
            if (Enum.IsDefined(typeof(EnoceanRadioTypes), Header.Packettype))
            {
                RadioType = (EnoceanRadioTypes)Header.Packettype;
            }
            else
            {
                RadioType = EnoceanRadioTypes.Other;
            }

            UserData = ArrayExt.CopyFromByteArray(Payload.Data, Payload.Data.Length - 5 - Header.DataLength, Header.DataLength);
            SenderId = EnoceanId.FromByteArray(Payload.Data, Payload.Data.Length - 5);
            byte lastByte = Payload.Data[Payload.Data.Length - 1];
            Status4Bit = (byte)(lastByte >> 4);
            TelegramCount = (byte)((lastByte >> 2) & 0x03);

            if (Payload.OptionalData.Length > 8)
            {
                FilterChannel = Payload.OptionalData[8];
            }
        }

        public override ByteArray ToMessage()
        {
            // The Smart Ack frame holds sync bytes, 0x6C, packet type, filter channel, a length
            // byte, and the user data right-aligned to end at index 23. Bytes in between stay
            // zero, and sender ID and status are not sent.
            if (SendSMACK)
            {
                byte[] smackBuffer = new byte[26];
                smackBuffer[0] = 0xA5;
                smackBuffer[1] = 0x5A;
                smackBuffer[2] = 0x6C;
                smackBuffer[3] = Header.Packettype;
                smackBuffer[4] = FilterChannel;
                // The length is the smaller of the actual UserData length and the header's data
                // length, capped at 18. With 4 bytes, the data fills indices 20 to 23.
                if (UserData.Length < Header.DataLength)
                    smackBuffer[5] = (byte)UserData.Length;
                else
                    smackBuffer[5] = Header.DataLength;

                if (smackBuffer[5] > 18) smackBuffer[5] = 18;

                int offset = 24 - smackBuffer[5];
                int j = 0;
                for (int i = offset; i < 24; i++)
                {
                    smackBuffer[i] = UserData[j];
                    j++;
                }

                CRCEVC smackCrc = new CRCEVC();
                // The checksum covers indices 2 to 23, that is, everything after the sync bytes.
                // The address follows the checksum, as in the base frame.
                smackCrc.Update(smackBuffer, 2, 22);
                smackBuffer[24] = smackCrc.Value;
                smackBuffer[25] = Header.Address;
                return new ByteArray(smackBuffer);
            }
            else
            {
                ByteArray evcPacket = base.ToMessage();
                CRCEVC crc = new CRCEVC();

                // Destination block: 0xB5 0x5B, then the destination ID from index 2, followed by
                // a checksum computed over just these seven bytes.
                if (DestinationId != null)
                {
                    byte[] optDestinationBuffer = new byte[7];
                    optDestinationBuffer[0] = (byte)EVCHeader.OPTI_EVC1;
                    optDestinationBuffer[1] = (byte)EVCHeader.OPTI_EVC2;
                    DestinationId.ToBytes().CopyTo(optDestinationBuffer, 2);
                    evcPacket.AddBytes(optDestinationBuffer);
                    crc.Update(optDestinationBuffer, 0, optDestinationBuffer.Length);
                    evcPacket.AddByte(crc.Value);
                }

                return evcPacket;
            }
        }

        public override string ToString()
        {
            if (SendSMACK)
            {
                return ToMessage().ToString() + ",FilterChannel=" + FilterChannel.ToString() + "]";
            }
            else
            {
                return base.ToString() + ",SenderId=" + SenderId?.ToString() + (DestinationId == null ? string.Empty : ",DestinationId=" + DestinationId?.ToString()) + ",TelegramCount=" + TelegramCount.ToString() + "]";
            }
        }

        /// <summary>
        /// True when both packets share radio type, user data and sender ID but differ in telegram
        /// count.
        /// </summary>
        internal bool IsSameAndDataDifferent(EVCPacket b)
        {
            return ((this.RadioType == b.RadioType)
                && ByteArray.GetEquals(UserData, b.UserData)
                && ByteArray.GetEquals(this.SenderId.ToBytes(), b.SenderId.ToBytes())
                && this.TelegramCount != b.TelegramCount);
        }
    }
}
