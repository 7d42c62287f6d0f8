// Stands for MQTTnet 3.1 (MQTTnet.Packets): the MQTT 3.1.1 control packets, written and read as the spec lays them out.
using System;
using System.IO;
using System.Text;

namespace MQTTnet.Packets
{
    internal enum MqttPacketType : byte
    {
        Connect = 1, ConnAck, Publish, PubAck, PubRec, PubRel, PubComp,
        Subscribe, SubAck, Unsubscribe, UnsubAck, PingReq, PingResp, Disconnect
    }

    /// <summary>
    /// One control packet: the fixed header's type and flags and the rest (variable header and payload).
    /// </summary>
    internal sealed class MqttPacket
    {
        public MqttPacketType Type;
        public byte Flags;
        public byte[] Body;

        /// <summary>Fixed header (type, flags, remaining length) followed by what <paramref name="body"/> writes.</summary>
        public static byte[] Build(MqttPacketType type, byte flags, Action<Stream> body = null)
        {
            var content = new MemoryStream();
            body?.Invoke(content);
            var packet = new MemoryStream();
            packet.WriteByte((byte)(((byte)type << 4) | flags));
            long length = content.Length;
            do
            {
                byte digit = (byte)(length % 128);
                length /= 128;
                packet.WriteByte(length > 0 ? (byte)(digit | 0x80) : digit);
            }
            while (length > 0);
            content.WriteTo(packet);
            return packet.ToArray();
        }

        public static void WriteUInt16(Stream s, int value)
        {
            s.WriteByte((byte)(value >> 8));
            s.WriteByte((byte)value);
        }

        /// <summary>UTF-8 text with its two-byte length in front.</summary>
        public static void WriteString(Stream s, string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            WriteUInt16(s, bytes.Length);
            s.Write(bytes, 0, bytes.Length);
        }

        public static ushort ReadUInt16(byte[] data, int pos) => (ushort)((data[pos] << 8) | data[pos + 1]);

        public static string ReadString(byte[] data, ref int pos)
        {
            int length = ReadUInt16(data, pos);
            string text = Encoding.UTF8.GetString(data, pos + 2, length);
            pos += 2 + length;
            return text;
        }

        /// <summary>Reads one whole packet; null when the other side closed the stream.</summary>
        public static MqttPacket Read(Stream stream)
        {
            var header = new byte[1];
            if (!ReadFully(stream, header, 1))
            {
                return null;
            }
            int length = 0, multiplier = 1;
            var digit = new byte[1];
            do
            {
                if (multiplier > 128 * 128 * 128 || !ReadFully(stream, digit, 1))
                {
                    throw new IOException("Malformed remaining length.");
                }
                length += (digit[0] & 0x7F) * multiplier;
                multiplier *= 128;
            }
            while ((digit[0] & 0x80) != 0);
            var body = new byte[length];
            if (!ReadFully(stream, body, length))
            {
                throw new EndOfStreamException();
            }
            return new MqttPacket { Type = (MqttPacketType)(header[0] >> 4), Flags = (byte)(header[0] & 0x0F), Body = body };
        }

        private static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            int done = 0;
            while (done < count)
            {
                int n = stream.Read(buffer, done, count - done);
                if (n <= 0)
                {
                    return false;
                }
                done += n;
            }
            return true;
        }
    }
}
