using Lorralor.Assemble.Model.Communication.EnOcean.common;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets
{
    /// <summary>
    /// Base of the ESP3 packets. Payload comes from a received raw packet or is built for sending;
    /// ToBytes frames it: sync 0x55, data length (2 bytes), optional length, packet type, header
    /// CRC8, data, optional data, data CRC8.
    /// </summary>
    public abstract class ESP3BasicPacket : IBasicPacket
    {
        public const byte SYNC = 0x55;

        protected internal Payload Payload;
        protected internal abstract void FillData();
        protected internal abstract void ParseData();
        protected internal abstract void FillOptionalData();
        protected internal abstract void ParseOptionalData();

        /// <summary>
        /// ParseData and ParseOptionalData run inside this constructor, before any derived
        /// constructor body.
        /// </summary>
        public ESP3BasicPacket(ESP3RawPacket rawPacket)
        {
            Packettype = rawPacket.Packettype;
            Payload = rawPacket.Payload;
            ParseData();
            ParseOptionalData();
        }

        public ESP3BasicPacket(ESP3PacketTypes packetType, short dataLength, byte optionalDataLength)
        {
            Packettype = (byte)packetType;
            Payload = new Payload(dataLength, optionalDataLength);
        }

        public byte Packettype { get; set; }

        public int OptionalDataLength
        {
            get { return Payload.OptionalData == null ? 0 : Payload.OptionalData.Length; }
        }

        public virtual byte[] ToBytes()
        {
            FillData();
            FillOptionalData();
            byte[] data = Payload.Data ?? new byte[0];
            byte[] optional = Payload.OptionalData ?? new byte[0];
            byte[] frame = new byte[7 + data.Length + optional.Length];
            frame[0] = SYNC;
            frame[1] = (byte)(data.Length >> 8);
            frame[2] = (byte)data.Length;
            frame[3] = (byte)optional.Length;
            frame[4] = Packettype;
            frame[5] = ESP3RawPacket.Crc8(frame, 1, 4);
            data.CopyTo(frame, 6);
            optional.CopyTo(frame, 6 + data.Length);
            frame[frame.Length - 1] = ESP3RawPacket.Crc8(frame, 6, data.Length + optional.Length);
            return frame;
        }

        public override string ToString()
        {
            return GetType().Name + "[" + Packettype + ";" + Payload?.ToString() + "]";
        }
    }
}
