/*
 * Abstract base for EVC packets that holds a header and a payload and serialises them into a
 * framed byte message. Derived classes supply FillData and ParseData. Incoming packets are parsed
 * once in the constructor; outgoing ones are filled again each time ToMessage runs.
 */
using System;
using Lorralor.Assemble.Model.Communication.EnOcean.common;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Utils;
using Lorralor.Assemble.Model.Communication.EnOcean.utils;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets
{
    public abstract class EVCBasicPacket : IBasicPacket
    {
        protected internal EVCHeader Header;
        protected internal EVCPayload Payload;
        protected internal abstract void FillData();
        protected internal abstract void ParseData();

        /// <summary>
        /// ParseData is virtual and called here, so a derived override runs before the derived
        /// constructor body.
        /// </summary>
        public EVCBasicPacket(EVCRawPacket rawPacket)
        {
            Header = rawPacket.Header;
            Payload = rawPacket.Payload;
            ParseData();
        }

        public EVCBasicPacket(byte packetType, byte address, byte dataLength)
        {
            Header = new EVCHeader(packetType, address, dataLength);
            Payload = new EVCPayload(Header);
        }

        public int PayloadLength { get; private set; }

        protected internal virtual void FillPayload()
        {
            FillData();
        }

        protected internal void FillOptionalData()
        {
        }

        protected internal void ParseOptionalData()
        {
        }

        public virtual byte[] ToBytes()
        {
            return ToMessage().Array;
        }

        /// <summary>
        /// Frame layout: sync bytes 0xA5 0x5A, a 0x6B byte, the packet type, and the data length
        /// only for types 0xD1 and 0xD2. Then come the payload data, a CRC over everything after
        /// the sync bytes, and finally the address. For type 0xD2 with a 19-byte payload the buffer
        /// is 2+3+19+2 = 26 bytes.
        /// </summary>
        public virtual ByteArray ToMessage()
        {
            // Must run first so Payload.Data holds the current field values before it is copied
            // and checksummed.
            FillPayload();

            byte[] array;
            if (Header.Packettype == 0xD2 || Header.Packettype == 0xD1)
            {
                array = new byte[] { 0x6B, Header.Packettype, Header.DataLength };
            }
            else
            {
                array = new byte[] { 0x6B, Header.Packettype };
            }

            ByteArray byteArray = new ByteArray(2 + array.Length + Payload.Data.Length + 2);

            byteArray.AddByte(0xA5);
            byteArray.AddByte(0x5A);

            byteArray.AddBytes(array);
            byteArray.AddBytes(Payload.Data);

            CRCEVC crc = new CRCEVC();
            crc.Update(array, 0, array.Length);
            crc.Update(Payload.Data, 0, Payload.Data.Length);
            byteArray.AddByte(crc.Value);
            byteArray.AddByte(Header.Address);
            return byteArray;
        }

        public byte Packettype
        {
            get { return Header.Packettype; }
            set { Header.Packettype = value; }
        }

        /// <summary>
        /// Builds the full message in order to print it, so it also runs FillPayload and rewrites
        /// the payload data.
        /// </summary>
        public override string ToString()
        {
            return GetType().Name + "[" + Header?.ToString() + ";" + Payload?.ToString() + ";" + new ByteArray(ToBytes())?.ToString();
        }
    }
}
