// Stands for SnmpSharpNet 0.9: SNMP v1/v2c messages (community, PDU, variable bindings) and the ASN.1 values in
// them, encoded and decoded in BER. Only what the SNMP driver and the copied agent parameters call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SnmpSharpNet
{
    public class SnmpException : Exception
    {
        public SnmpException(string message) : base(message) { }
    }

    public class SnmpInvalidVersionException : SnmpException
    {
        public SnmpInvalidVersionException(string message) : base(message) { }
    }

    public abstract class AsnType
    {
        public byte Type { get; protected set; }

        protected abstract byte[] EncodeValue();

        public void Encode(List<byte> buffer)
        {
            Ber.Append(buffer, Type, EncodeValue());
        }

        /// <summary>The value of a TLV, by its tag; unknown tags keep their bytes as a string.</summary>
        public static AsnType Decode(byte type, byte[] value)
        {
            switch (type)
            {
                case 0x02: return new Integer32((int)Ber.ToInteger(value));
                case 0x04: return new OctetString(value);
                case 0x05: return new Null();
                case 0x06: return new Oid(value);
                case 0x40: return new IpAddress(value);
                case 0x41: case 0x42: case 0x43: return new UInteger32(type, (uint)Ber.ToUnsigned(value));
                case 0x46: return new Counter64(Ber.ToUnsigned(value));
                default: return new Null(type);
            }
        }
    }

    public class Integer32 : AsnType
    {
        public Integer32(int value) { Type = 0x02; Value = value; }
        public int Value { get; set; }
        protected override byte[] EncodeValue() => Ber.FromInteger(Value);
        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>Counter32 (0x41), Gauge32 (0x42) and TimeTicks (0x43).</summary>
    public class UInteger32 : AsnType
    {
        public UInteger32(byte type, uint value) { Type = type; Value = value; }
        public uint Value { get; set; }
        protected override byte[] EncodeValue() => Ber.FromUnsigned(Value);
        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
    }

    public class Counter64 : AsnType
    {
        public Counter64(ulong value) { Type = 0x46; Value = value; }
        public ulong Value { get; set; }
        protected override byte[] EncodeValue() => Ber.FromUnsigned(Value);
        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
    }

    public class OctetString : AsnType
    {
        private byte[] _data = new byte[0];
        public OctetString(string value) : this(Encoding.UTF8.GetBytes(value ?? string.Empty)) { }
        public OctetString(byte[] value) { Type = 0x04; Set(value); }
        public int Length => _data.Length;
        public void Set(byte[] value) { _data = (byte[])(value ?? new byte[0]).Clone(); }
        public static explicit operator byte[](OctetString value) => (byte[])value._data.Clone();
        protected override byte[] EncodeValue() => _data;
        public override string ToString() => Encoding.UTF8.GetString(_data);
    }

    public class IpAddress : OctetString
    {
        public IpAddress(byte[] value) : base(value) { Type = 0x40; }
        public override string ToString() => string.Join(".", ((byte[])this).Select(b => b.ToString(CultureInfo.InvariantCulture)));
    }

    public class Null : AsnType
    {
        public Null() : this(0x05) { }
        public Null(byte type) { Type = type; }
        protected override byte[] EncodeValue() => new byte[0];
        public override string ToString() => string.Empty;
    }

    public class Oid : AsnType
    {
        private readonly uint[] _arcs;

        public Oid(string value)
        {
            Type = 0x06;
            _arcs = value.Trim('.').Split('.').Select(a => uint.Parse(a, CultureInfo.InvariantCulture)).ToArray();
        }

        public Oid(byte[] value)
        {
            Type = 0x06;
            var arcs = new List<uint>();
            ulong arc = 0;
            foreach (byte b in value)
            {
                arc = (arc << 7) | (uint)(b & 0x7F);
                if ((b & 0x80) != 0)
                    continue;
                if (arcs.Count == 0)
                {
                    arcs.Add((uint)Math.Min(arc / 40, 2));
                    arcs.Add((uint)(arc - arcs[0] * 40));
                }
                else
                    arcs.Add((uint)arc);
                arc = 0;
            }
            _arcs = arcs.ToArray();
        }

        protected override byte[] EncodeValue()
        {
            var bytes = new List<byte>();
            for (int i = 1; i < _arcs.Length; i++)
            {
                ulong arc = i == 1 ? _arcs[0] * 40ul + _arcs[1] : _arcs[i];
                var part = new List<byte> { (byte)(arc & 0x7F) };
                while ((arc >>= 7) > 0)
                    part.Insert(0, (byte)(0x80 | (arc & 0x7F)));
                bytes.AddRange(part);
            }
            return bytes.ToArray();
        }

        public override string ToString() => string.Join(".", _arcs);
    }

    public class Vb
    {
        public Vb(Oid oid, AsnType value) { Oid = oid; Value = value; }
        public Oid Oid { get; }
        public AsnType Value { get; set; }
    }

    public class VbCollection : List<Vb>
    {
        public void Add(Oid oid) => Add(new Vb(oid, new Null()));
        public void Add(Oid oid, AsnType value) => Add(new Vb(oid, value));
    }

    public enum PduType : byte
    {
        Get = 0xA0, GetNext = 0xA1, Response = 0xA2, Set = 0xA3
    }

    public class Pdu
    {
        private static int _nextRequestId = new Random().Next(1, 1 << 24);

        public Pdu(PduType type)
        {
            Type = type;
            RequestId = System.Threading.Interlocked.Increment(ref _nextRequestId);
        }

        public PduType Type { get; set; }
        public int RequestId { get; set; }
        public int ErrorStatus { get; set; }
        public int ErrorIndex { get; set; }
        public VbCollection VbList { get; } = new VbCollection();
    }

    public abstract class SnmpPacket
    {
        protected SnmpPacket(int version) { Version = version; }

        public int Version { get; }
        public OctetString Community { get; } = new OctetString("public");
        public Pdu Pdu { get; set; } = new Pdu(PduType.Get);

        public byte[] encode()
        {
            var vbs = new List<byte>();
            foreach (Vb vb in Pdu.VbList)
            {
                var pair = new List<byte>();
                vb.Oid.Encode(pair);
                vb.Value.Encode(pair);
                Ber.Append(vbs, 0x30, pair.ToArray());
            }
            var pdu = new List<byte>();
            new Integer32(Pdu.RequestId).Encode(pdu);
            new Integer32(Pdu.ErrorStatus).Encode(pdu);
            new Integer32(Pdu.ErrorIndex).Encode(pdu);
            Ber.Append(pdu, 0x30, vbs.ToArray());
            var message = new List<byte>();
            new Integer32(Version).Encode(message);
            Community.Encode(message);
            Ber.Append(message, (byte)Pdu.Type, pdu.ToArray());
            var packet = new List<byte>();
            Ber.Append(packet, 0x30, message.ToArray());
            return packet.ToArray();
        }

        public void decode(byte[] buffer, int length)
        {
            int pos = 0;
            byte[] message = Ber.Read(buffer, length, ref pos, out byte tag);
            pos = 0;
            if (tag != 0x30 || (int)Ber.ToInteger(Ber.Read(message, message.Length, ref pos, out tag)) != Version)
                throw new SnmpInvalidVersionException("Not an SNMP message of version " + Version);
            Community.Set(Ber.Read(message, message.Length, ref pos, out tag));
            byte[] pdu = Ber.Read(message, message.Length, ref pos, out tag);
            Pdu = new Pdu((PduType)tag);
            pos = 0;
            Pdu.RequestId = (int)Ber.ToInteger(Ber.Read(pdu, pdu.Length, ref pos, out tag));
            Pdu.ErrorStatus = (int)Ber.ToInteger(Ber.Read(pdu, pdu.Length, ref pos, out tag));
            Pdu.ErrorIndex = (int)Ber.ToInteger(Ber.Read(pdu, pdu.Length, ref pos, out tag));
            byte[] vbs = Ber.Read(pdu, pdu.Length, ref pos, out tag);
            for (pos = 0; pos < vbs.Length;)
            {
                byte[] pair = Ber.Read(vbs, vbs.Length, ref pos, out tag);
                int p = 0;
                var oid = new Oid(Ber.Read(pair, pair.Length, ref p, out tag));
                byte[] value = Ber.Read(pair, pair.Length, ref p, out tag);
                Pdu.VbList.Add(oid, AsnType.Decode(tag, value));
            }
        }
    }

    public class SnmpV1Packet : SnmpPacket
    {
        public SnmpV1Packet() : base(0) { }
    }

    public class SnmpV2Packet : SnmpPacket
    {
        public SnmpV2Packet() : base(1) { }
    }

    internal static class Ber
    {
        public static void Append(List<byte> buffer, byte tag, byte[] value)
        {
            buffer.Add(tag);
            if (value.Length < 0x80)
                buffer.Add((byte)value.Length);
            else
            {
                byte[] length = FromUnsigned((ulong)value.Length).SkipWhile(b => b == 0).ToArray();
                buffer.Add((byte)(0x80 | length.Length));
                buffer.AddRange(length);
            }
            buffer.AddRange(value);
        }

        public static byte[] Read(byte[] buffer, int length, ref int pos, out byte tag)
        {
            if (pos + 2 > length)
                throw new SnmpException("SNMP message too short");
            tag = buffer[pos++];
            int size = buffer[pos++];
            if ((size & 0x80) != 0)
            {
                int count = size & 0x7F;
                size = 0;
                for (int i = 0; i < count; i++)
                    size = (size << 8) | buffer[pos++];
            }
            if (pos + size > length)
                throw new SnmpException("SNMP message too short");
            byte[] value = new byte[size];
            Array.Copy(buffer, pos, value, 0, size);
            pos += size;
            return value;
        }

        public static byte[] FromInteger(long value)
        {
            var bytes = new List<byte>(BitConverter.GetBytes(value).Reverse());
            while (bytes.Count > 1 && ((bytes[0] == 0 && bytes[1] < 0x80) || (bytes[0] == 0xFF && bytes[1] >= 0x80)))
                bytes.RemoveAt(0);
            return bytes.ToArray();
        }

        public static byte[] FromUnsigned(ulong value)
        {
            var bytes = new List<byte>(BitConverter.GetBytes(value).Reverse());
            while (bytes.Count > 1 && bytes[0] == 0 && bytes[1] < 0x80)
                bytes.RemoveAt(0);
            if (bytes[0] >= 0x80)
                bytes.Insert(0, 0);
            return bytes.ToArray();
        }

        public static long ToInteger(byte[] value)
        {
            long result = value.Length > 0 && value[0] >= 0x80 ? -1 : 0;
            foreach (byte b in value)
                result = (result << 8) | b;
            return result;
        }

        public static ulong ToUnsigned(byte[] value)
        {
            ulong result = 0;
            foreach (byte b in value)
                result = (result << 8) | b;
            return result;
        }
    }
}
