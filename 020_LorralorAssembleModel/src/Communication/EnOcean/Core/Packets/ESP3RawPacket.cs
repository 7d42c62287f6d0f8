using Lorralor.Assemble.Model.Communication.EnOcean.common;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets
{
    /// <summary>
    /// A received ESP3 packet, read in two steps after the sync byte: ReadHeader (lengths, type,
    /// header CRC8), then ReadPayload (data, optional data, data CRC8).
    /// </summary>
    public class ESP3RawPacket : IRawPacket
    {
        private int _dataLength;
        private int _optionalDataLength;

        public byte Packettype { get; private set; }

        public Payload Payload { get; private set; }

        public virtual bool ReadHeader(IPackageReader connector)
        {
            byte[] header = new byte[5];
            if (!connector.ReadBytes(header, 0, header.Length, Constants.TIMEOUT_NEXT_CHAR) || Crc8(header, 0, 4) != header[4])
            {
                return false;
            }
            _dataLength = header[0] << 8 | header[1];
            _optionalDataLength = header[2];
            Packettype = header[3];
            return true;
        }

        /// <summary>
        /// This needs ReadHeader to have succeeded.
        /// </summary>
        public virtual bool ReadPayload(IPackageReader connector)
        {
            byte[] bytes = new byte[_dataLength + _optionalDataLength + 1];
            if (!connector.ReadBytes(bytes, 0, bytes.Length, Constants.TIMEOUT_NEXT_CHAR * bytes.Length) || Crc8(bytes, 0, bytes.Length - 1) != bytes[bytes.Length - 1])
            {
                return false;
            }
            Payload = new Payload(_dataLength, _optionalDataLength);
            System.Array.Copy(bytes, 0, Payload.Data, 0, _dataLength);
            System.Array.Copy(bytes, _dataLength, Payload.OptionalData, 0, _optionalDataLength);
            return true;
        }

        /// <summary>
        /// The ESP3 checksum: CRC8 with polynomial 0x07, start value 0.
        /// </summary>
        public static byte Crc8(byte[] data, int offset, int length)
        {
            byte crc = 0;
            for (int i = offset; i < offset + length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x80) != 0 ? (byte)((crc << 1) ^ 0x07) : (byte)(crc << 1);
                }
            }
            return crc;
        }
    }
}
