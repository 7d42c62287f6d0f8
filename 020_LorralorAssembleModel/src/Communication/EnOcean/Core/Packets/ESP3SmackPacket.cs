/*
 * Builds ESP3 Smart Ack command packets and decodes the byte arrays returned for two of those
 * commands. A private constructor creates a SMART_ACK_COMMAND packet of the requested data length
 * and puts the command code in data byte 0. Each static factory then writes its arguments at fixed
 * offsets after that byte. The two parse methods work on a raw response array and use no packet
 * instance. The fill and parse hooks are empty because the factories write the whole data area
 * directly.
 */
using System;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Address;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets
{
    public class ESP3SmackPacket : ESP3BasicPacket
    {
        public enum ConfirmCode : byte
        {
            LearnIN = 0x00,
            LearnOUT = 0x20
        }

        public enum MailboxStatus : byte
        {
            Empty = 0x00,
            Full = 0x01,
            Missing = 0x02,
            Undefined = 0xFF
        }

        public enum SmackCodes : byte
        {
            UNKNOWN = 0x00,
            WR_LEARNMODE = 0x01,
            RD_LEARNMODE = 0x02,
            WR_RESET = 0x05,
            RD_LEARNEDLIENTS = 0x06,
            WR_POSTMASTER = 0x08,
            DEL_MAILBOX = 0x10
        }

        public enum SmackLearnMode : byte
        {
            Simple = 0x00,
            Advanced = 0x01,
            AdvancedSelectRep = 0x02,
            Undefined = 0xFF
        }

        /// <summary>
        /// The data length c counts the command code byte, so each factory passes one more than the
        /// size of its own arguments; the optional data length is zero.
        /// </summary>
        private ESP3SmackPacket(SmackCodes b, short c) : base(ESP3PacketTypes.SMART_ACK_COMMAND, c, 0)
        {
            Payload.Data[0] = (byte)b;
        }

        /// <summary>
        /// Reads the code back from data byte 0. A byte with no matching member, such as 0x03,
        /// gives UNKNOWN rather than an unnamed enum value.
        /// </summary>
        public virtual SmackCodes SmackCode
        {
            get
            {
                if (Enum.IsDefined(typeof(SmackCodes), Payload.Data[0]))
                {
                    return (SmackCodes)Payload.Data[0];
                }

                return SmackCodes.UNKNOWN;
            }
        }

        /// <summary>
        /// Seven data bytes: code, enable flag (1 or 0), learn mode, then the timeout in bytes 3 to
        /// 6, least significant byte first. The IDs in WR_RESET and DEL_MAILBOX are written most
        /// significant byte first instead.
        /// </summary>
        public static ESP3SmackPacket WR_LEARNMODE(bool enable, SmackLearnMode learnMode, uint timeout)
        {
            ESP3SmackPacket b = new ESP3SmackPacket(SmackCodes.WR_LEARNMODE, 7);
            b.Payload.Data[1] = (byte)(enable ? 1 : 0);
            b.Payload.Data[2] = (byte)learnMode;
            Bits.SetUintLsbFirst(b.Payload.Data, 3, timeout);
            return b;
        }

        public static ESP3SmackPacket WR_POSTMASTER(byte mailboxCount)
        {
            ESP3SmackPacket b = new ESP3SmackPacket(SmackCodes.WR_POSTMASTER, 2);
            b.Payload.Data[1] = mailboxCount;
            return b;
        }

        public static ESP3SmackPacket WR_RESET(EnoceanId clientID)
        {
            ESP3SmackPacket b = new ESP3SmackPacket(SmackCodes.WR_RESET, 5);
            Bits.SetUintMsbFirst(b.Payload.Data, 1, clientID.ToUint());
            return b;
        }

        /// <summary>
        /// Nine data bytes: code, client ID in bytes 1 to 4, postmaster ID in bytes 5 to 8.
        /// </summary>
        public static ESP3SmackPacket DEL_MAILBOX(EnoceanId clientID, EnoceanId postmasterID)
        {
            ESP3SmackPacket b = new ESP3SmackPacket(SmackCodes.DEL_MAILBOX, 9);
            Bits.SetUintMsbFirst(b.Payload.Data, 1, clientID.ToUint());
            Bits.SetUintMsbFirst(b.Payload.Data, 5, postmasterID.ToUint());
            return b;
        }

        public static ESP3SmackPacket RD_LEARNMODE()
        {
            return new ESP3SmackPacket(SmackCodes.RD_LEARNMODE, 1);
        }

        /// <summary>
        /// Returns true only when response byte 0 equals 1. Byte 1 sets learnMode when it names a
        /// defined mode; otherwise learnMode stays Undefined. The mode is assigned even when the
        /// result is false. A null response, or one shorter than two bytes, gives false with
        /// Undefined.
        /// </summary>
        public static bool PARSE_RD_LEARNMODE_RESPONSE(byte[] response, out SmackLearnMode learnMode)
        {
            learnMode = SmackLearnMode.Undefined;
            if (response == null || response.Length < 2)
            {
                return false;
            }

            if (Enum.IsDefined(typeof(SmackLearnMode), response[1]))
            {
                learnMode = (SmackLearnMode)response[1];
            }

            return response[0] == 1;
        }

        public static ESP3SmackPacket RD_LEARNEDLIENTS()
        {
            return new ESP3SmackPacket(SmackCodes.RD_LEARNEDLIENTS, 1);
        }

        /// <summary>
        /// Splits the response into 9-byte records: client ID from record offset 0, postmaster ID
        /// from offset 4, mailbox index from byte 8. An 18-byte response gives two entries. A null
        /// response, one under 9 bytes, or a length that is not a multiple of 9 (for example 20)
        /// returns null rather than an empty array.
        /// </summary>
        public static ESP3SmackClientResponse[] PARSE_LEARNDCLIENTS_RESPONSE(byte[] response)
        {
            if (response == null || response.Length < 9)
            {
                return null;
            }

            int b = response.Length / 9;
            if (b * 9 != response.Length)
            {
                return null;
            }

            ESP3SmackClientResponse[] c = new ESP3SmackClientResponse[b];
            int d = 0;
            for (int e = 0; e < b; e++)
            {
                c[e] = new ESP3SmackClientResponse
                {
                    ClientId = EnoceanId.FromByteArray(response, d),
                    PostmasterId = EnoceanId.FromByteArray(response, d + 4),
                    MailboxIndex = response[d + 8]
                };
                d += 9;
            }

            return c;
        }

        protected internal override void FillOptionalData()
        {
        }

        protected internal override void ParseOptionalData()
        {
        }

        protected internal override void FillData()
        {
        }

        protected internal override void ParseData()
        {
        }

        public override string ToString()
        {
            return GetType().Name + "[SmackCode=" + SmackCode.ToString() + "," + base.ToString();
        }
    }
}
