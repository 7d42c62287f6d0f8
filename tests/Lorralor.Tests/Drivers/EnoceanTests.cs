using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Communication.EnOcean.common;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets;
using Xunit;

namespace Lorralor.Tests.Drivers
{
    public class EnoceanTests
    {
        // A 4BS radio telegram as a gateway sends it: Db3..Db0 = 12 34 00 09, sender 0181B744.
        static readonly byte[] Telegram =
        {
            0x55, 0x00, 0x0A, 0x07, 0x01, 0xEB, 0xA5, 0x12, 0x34, 0x00, 0x09, 0x01, 0x81, 0xB7, 0x44, 0x30,
            0x01, 0xFF, 0xFF, 0xFF, 0xFF, 0x2D, 0x00, 0x08
        };

        class Reader : IPackageReader
        {
            readonly byte[] _bytes;
            int _pos = 1; // the processor has consumed the sync byte
            public Reader(byte[] bytes) { _bytes = bytes; }
            public bool Trace { get; set; }
            public byte ReadByte() => _bytes[_pos++];
            public bool ReadBytes(byte[] data, int inPos, int inLength, int timeout)
            {
                if (_pos + inLength > _bytes.Length) return false;
                System.Array.Copy(_bytes, _pos, data, inPos, inLength);
                _pos += inLength;
                return true;
            }
        }

        static IBasicPacket Parse(byte[] bytes)
        {
            var raw = new ESP3RawPacket();
            var reader = new Reader(bytes);
            return raw.ReadHeader(reader) && raw.ReadPayload(reader) ? PacketFactory.CreateFrom(raw) : null;
        }

        [Fact]
        public void A4BSTelegramIsParsedIntoItsDataBytesAndSender()
        {
            var packet = Assert.IsType<RadioPacket4BS>(Parse(Telegram));

            Assert.Equal(new byte[] { 0x12, 0x34, 0x00, 0x09 }, new[] { packet.Db3, packet.Db2, packet.Db1, packet.Db0 });
            Assert.True(packet.IsData);
            Assert.Equal(0x0181B744u, packet.SenderId.ToUint());
            Assert.Equal(Telegram, packet.ToBytes());
        }

        [Fact]
        public void ATelegramWithABadChecksumIsDropped()
        {
            var corrupted = (byte[])Telegram.Clone();
            corrupted[8] ^= 0x01;

            Assert.Null(Parse(corrupted));
        }
    }
}
