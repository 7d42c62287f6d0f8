/*
 * Turns objects, primitive values, strings, arrays, time zones and transition rules into a compact
 * binary format and reads them back, through stream, byte-array and base64 entry points. Each path
 * goes through getDataType, which sorts a type into a SerializerDataType kind. Value kinds go to
 * SerializeValue and DeSerializeValue as fixed-width big-endian integers. Object kinds go to
 * SerializeOperation and DeSerializeOperation, which walk public fields and then get/set property
 * pairs by reflection, or hand the work to ISerializeMfc or ISerializableList. The stream holds no
 * type or member names, so a reader must ask for the same types in the same order as the writer,
 * and nested objects are filled in place rather than created.
 */
using System;
using System.IO;
using System.Reflection;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;

namespace Lorralor.Assemble.Model.Serializer
{
    /// <summary>
    /// Provides custom serialization for MFC.
    /// </summary>
    public class SerializeMfc
    {
        /// <summary>
        /// Kind codes used by every dispatch in the class. Each numeric value from Bool to
        /// SerializeMFC is also an index into mSizes, so renumbering or inserting a member would
        /// shift every width lookup.
        /// </summary>
        private enum SerializerDataType : byte
        {
            Bool = 0,
            Byte = 1,
            Sbyte = 2,
            Char = 3,
            Ushort = 4,
            Short = 5,
            Uint = 6,
            Int = 7,
            Ulong = 8,
            Long = 9,
            Float = 10,
            Double = 11,
            String = 12,
            Enum = 13,
            DateTime = 14,
            TimeSpan = 15,
            Object = 16,
            Struct = 17,
            Collection = 18,
            Array = 19,
            SerializeMFC = 20,
            Unknown = 255
        }

        private bool mbMfcOnly;
        /// <summary>
        /// Byte width of each fixed-size kind, indexed by SerializerDataType value: Int (7) maps to
        /// 4 and DateTime (14) maps to 8, for example. A -1 marks kinds whose length varies or that
        /// are written another way. getSize returns the entry unchecked, and both SerializeValue
        /// and DeSerializeValue use it only for kinds that have a real width.
        /// </summary>
        private int[] mSizes = new int[] { 1, 1, 1, 2, 2, 2, 4, 4, 8, 8, 4, 8, -1, -1, 8, 8, -1, -1, -1, -1, -1, -1};


        /// <summary>
        /// Initializes a new instance of the <see cref="SerializeMfc"/> class.
        /// </summary>
        public SerializeMfc(bool bMfcOnly)
        {
            this.mbMfcOnly = bMfcOnly;
        }

        /// <summary>
        /// Gets a value indicating whether the serializer is compatible with MFCOnly.
        /// </summary>
        public bool MFCONLY
        {
            get
            {
                return this.mbMfcOnly;
            }
        }

        public bool COPYMODE = false;

        /// <summary>
        /// bool value : whether serializer object is using for server or not.
        /// </summary>
        public bool SERVERMODE = false;

        /// <summary>
        /// Serializes the specified object into a base64 string.
        /// </summary>
        /// <param name="obj">The Object.</param>
        public string SerializeBase64(object obj)
        {
            // Goes through the stream overload of Serialize, so a null obj throws
            // ArgumentNullException before anything is encoded.
            using (MemoryTributary stream = new MemoryTributary())
            {
                this.Serialize(stream, obj);
                return ConvertExt.ToBase64(stream.ToArray(), (int)stream.Length);
            }
        }

        // para: strBase64, base64 string    
        //       obj,       Original serialized object
        // rlt:  -
        // note: This function deserialized a base64 string into a object
        public void DeserializeBase64(string strBase64, object obj)
        {
            // Fills the existing obj in place from the decoded bytes, under the same rules as
            // DeSerialize(Stream, object): every nested object must already hold an instance.
            using (MemoryTributary objMemory = new MemoryTributary(ConvertExt.FromBase64(strBase64)))
            {
                this.DeSerialize(objMemory, obj);
            }
        }

        /// <summary>
        /// Builds a new value of type from the decoded bytes. Only DoubleN and the kinds
        /// DeSerializeValue can construct are supported.
        /// </summary>
        public object DeserializeBase64(string strBase64, Type type)
        {
            using (MemoryTributary objMemory = new MemoryTributary(ConvertExt.FromBase64(strBase64)))
                return this.DeSerialize(objMemory, type);
        }

        /// <summary>
        /// Serializes the count.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="iCount">The Item Count.</param>
        public void SerializeCount(System.IO.Stream stream, uint iCount)
        {
            // Counts use the compressed layout. Values 0 to 0x7F take one byte, values below
            // 0x3F00 take two and values below 0x3F000000 take four. uint.MaxValue is written as
            // the one-byte 0xFF null marker, and any other value from 0x3F000000 up throws.
            this.WriteCompressedUnsigned(stream, iCount);
        }

        /// <summary>
        /// Des the serialize byte array.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception">Length Not Math: readLength:  + readLength.ToString() +  length:  + length.ToString()</exception>
        public byte[] DeSerializeByteArray(System.IO.Stream stream)
        {
            uint uCount = this.ReadCompressedUnsigned(stream);
            // The 0xFF marker (uint.MaxValue) is what SerializeByteArray writes for null, so null
            // comes back here.
            if (uCount == uint.MaxValue) return null;

            // Rejects a count larger than the bytes left in a seekable stream before allocating,
            // so a corrupt prefix cannot request a huge buffer.
            this.EnsureAvailable(stream, uCount);
            int iCount = (int)uCount;
            byte[] bytes = new byte[iCount];
            // Stream.Read may return fewer bytes than asked for. A short read is treated as
            // truncated data and throws.
            int iread = stream.Read(bytes, 0, iCount);
            if (iread < iCount)
            {
                throw new Exception("Length Not Math: readLength: " + iread.ToString() + " length: " + iCount.ToString());
            }

            return bytes;
        }

        /// <summary>
        /// Deserializes the ushort.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns></returns>
        public ushort DeSerializeUshort(System.IO.Stream stream)
        {
            // Reads two big-endian bytes, the layout SerializeUshort writes. For example, 0x12
            // 0x34 gives 0x1234.
            return (ushort)this.DeSerializeUInt64(stream, 2);
        }

        /// <summary>
        /// Deserializes the ushort.
        /// </summary>
        /// <param name="bytes">byte array</param>
        /// <returns>ushort value</returns>
        public ushort DeSerializeUshort(byte[] bytes)
        {
            // The byte-array overloads read only the leading bytes of the array and ignore any
            // that follow.
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(bytes))
            {
                return (ushort)this.DeSerializeUInt64(stream, 2);
            }
        }

        /// <summary>
        /// Deserializes the bool.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public bool DeSerializeBool(System.IO.Stream stream)
        {
            // Any nonzero byte counts as true, matching the 0 or 1 that SerializeBool writes.
            return stream.ReadByte() != 0;
        }


        /// <summary>
        /// Deserializes the double.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public double DeSerializeDouble(System.IO.Stream stream)
        {
            // Matches SerializeDouble and the Double case of SerializeValue: one flag byte from
            // MathMfc.ConvertDouble2ULong, then the integer in 8 big-endian bytes. Both parts are
            // handed back to MathMfc.ConvertULong2Double.
            byte pow = (byte)this.DeSerializeUInt64(stream, 1);
            ulong val = this.DeSerializeUInt64(stream, 8);
            return MathMfc.ConvertULong2Double(val, pow);
        }

        /// <summary>
        /// Deserializes the double compressed.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public double DeSerializeDoubleCompressed(System.IO.Stream stream)
        {
            // Flag byte layout: bits 4 to 7 hold the power, bits 1 to 3 hold the payload byte
            // count (7 standing for 8), and bit 0 is not set by the writer. Flags 0 and 1 are
            // shortcuts for 0.0 and 100.0 and carry no payload.
            byte flag = (byte)stream.ReadByte();
            if (flag == 0) return 0d;
            if (flag == 1) return 100d;

            byte len = (byte)((flag >> 1) & 7);
            // Code 7 covers both 7- and 8-byte payloads, because SerializeDoubleCompressed always
            // sends all 8 bytes for that code.
            if (len == 7) len = 8;

            byte pow = (byte)((flag >> 4) & 15);

            // The payload is in BitConverter order (lowest byte first on little-endian machines),
            // unlike the big-endian integers elsewhere, and missing high bytes stay zero. For
            // example, flag 0x24 gives length 2 and power 2, and the bytes 34 12 rebuild 0x1234.
            byte[] bytes = new byte[8];
            for (int i = 0; i < len; i++)
            {
                stream.Read(bytes, i, 1);
            }

            ulong val = BitConverter.ToUInt64(bytes, 0);
            return MathMfc.ConvertULong2Double(val, pow);
        }



        /// <summary>
        /// Deserializes the long.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public long DeSerializeLong(System.IO.Stream stream)
        {
            // Reinterprets the 8 bytes, so the two's-complement pattern written by SerializeLong
            // brings negative values back unchanged.
            return (long)this.DeSerializeUInt64(stream, 8);
        }


        /// <summary>
        /// Deserializes the uint.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public uint DeSerializeUint(System.IO.Stream stream)
        {
            return (uint)this.DeSerializeUInt64(stream, 4);
        }

        /// <summary>
        /// Deserializes the TotalSeconds.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public uint DeSerializeTotalSeconds(System.IO.Stream stream)
        {
            // Uses three bytes, so only values up to 0xFFFFFF (16,777,215) survive a round trip
            // through SerializeTotalSeconds.
            return (uint)this.DeSerializeUInt64(stream, 3);
        }

        /// <summary>
        /// Deserializes the uint.
        /// </summary>
        /// <param name="bytes">The byte array.</param>
        public uint DeSerializeUint(byte[] bytes)
        {
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(bytes))
            {
                return (uint)this.DeSerializeUInt64(stream, 4);
            }
        }

        /// <summary>
        /// Deserializes the DateTime.time.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public DateTime DeSerializeDateTime(System.IO.Stream stream)
        {
            // Only Ticks are stored, so the result's Kind is always Unspecified whatever the
            // written value had.
            return new DateTime((long)this.DeSerializeUInt64(stream, 8));
        }


        /// <summary>
        /// Deserializes the int.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public int DeSerializeInt(System.IO.Stream stream)
        {
            // An unchecked cast of the 4-byte value restores negatives: 0xFFFFFFFF becomes -1.
            return (int)this.DeSerializeUInt64(stream, 4);
        }

        /// <summary>
        /// Deserializes the int.
        /// </summary>
        /// <param name="bytes">byte arrau</param>
        /// <returns>int value</returns>
        public int DeSerializeInt(byte[] bytes)
        {
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(bytes))
            {
                return (int)this.DeSerializeUInt64(stream, 4);
            }
        }

        /// <summary>
        /// Deserializes the ulong.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public ulong DeSerializeULong(System.IO.Stream stream)
        {
            return this.DeSerializeUInt64(stream, 8);
        }

        /// <summary>
        /// Deserializes the ulong.
        /// </summary>
        /// <param name="bytes">byte arrau</param>
        /// <returns>ulong value</returns>
        public ulong DeSerializeULong(byte[] bytes)
        {
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(bytes))
            {
                return this.DeSerializeUInt64(stream, 8);
            }
        }

        /// <summary>
        /// Deserializes the  ItemCount.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns></returns>
        public uint DeSerializeCount(System.IO.Stream stream)
        {
            // Returns uint.MaxValue when the stream holds the 0xFF null marker rather than a
            // count.
            return this.ReadCompressedUnsigned(stream);
        }

        /// <summary>
        /// Deserializes the  ItemCount.
        /// </summary>
        /// <param name="bytes">byte arrau</param>
        /// <returns>ItemCount value</returns>
        public uint DeSerializeCount(byte[] bytes)
        {
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(bytes))
            {
                return this.ReadCompressedUnsigned(stream);
            }
        }

        /// <summary>
        /// Returns the same compressed bytes that SerializeCount(Stream, uint) writes. This
        /// includes the one-byte 0xFF for uint.MaxValue and the exception from 0x3F000000 up.
        /// </summary>
        public byte[] SerializeCount(uint iCount)
        {
            return this.SerializeUInt64(iCount);
        }

        /// <summary>
        /// Serializes the specified Object.
        /// </summary>
        /// <param name="obj">The Object.</param>
        public byte[] Serialize(object obj)
        {
            // Uses the runtime type of obj, so the caller must later deserialize with that exact
            // type, and a null obj throws.
            using (MemoryTributary stream = new MemoryTributary())
            {
                this.Serialize(stream, obj);

                return stream.ToArray();
            }
        }

        public byte[] Serialize(object obj, Type type)
        {
            using (MemoryTributary stream = new MemoryTributary())
            {
                this.Serialize(stream, obj, type);

                return stream.ToArray();

            }
        }


        public byte SerializeBoolToByte(bool value)
        {
            return (value) ? (byte)1 : (byte)0;
        }
        /// <summary>
        /// Serializes the specified bool value.
        /// </summary>
        /// <param name="value">The bool value.</param>
        public byte[] SerializeBool(bool value)
        {
            return (value) ? new byte[] { 1 } : new byte[] { 0 };
        }

        /// <summary>
        /// Serializes the specified uint value.
        /// </summary>
        /// <param name="value">The uint value.</param>
        public byte[] SerializeUint(uint value)
        {
            ulong val = value;
            return this.SerializeByUInt64(val, 4);
        }

        /// <summary>
        /// Serializes the specified int value.
        /// </summary>
        /// <param name="value">The int value.</param>
        public byte[] SerializeInt(int value)
        {
            // Casting through uint keeps the two's-complement bit pattern. So -1 is written as FF
            // FF FF FF, and DeSerializeInt reads it back as -1.
            ulong val = (uint)value;
            return this.SerializeByUInt64(val, 4);
        }

        /// <summary>
        /// Serializes the specified TotalSeconds value.
        /// </summary>
        /// <param name="value">The TotalSeconds value.</param>
        public byte[] SerializeTotalSeconds(uint value)
        {
            ulong val = value;
            // The value must fit in three bytes. From 0x1000000 up, SerializeByUInt64 indexes
            // below the start of its buffer and throws IndexOutOfRangeException.
            return this.SerializeByUInt64(val, 3);
        }

        /// <summary>
        /// Serializes the specified ushort value.
        /// </summary>
        /// <param name="value">The ushort value.</param>
        public byte[] SerializeUshort(ushort value)
        {
            ulong val = value;
            return this.SerializeByUInt64(val, 2);
        }

        /// <summary>
        /// Serializes the specified short value.
        /// </summary>
        /// <param name="value">The short value.</param>
        public byte[] SerializeShort(short value)
        {
            // As with SerializeInt, the ushort cast keeps the bit pattern, so -2 becomes FF FE.
            ulong val = (ushort)value;
            return this.SerializeByUInt64(val, 2);
        }

        /// <summary>
        /// Serializes the specified double value.
        /// </summary>
        /// <param name="value">The double value.</param>
        public byte[] SerializeDouble(double value)
        {
            ulong val = 0;
            // Produces nine bytes: the flag returned by ConvertDouble2ULong, then the integer in 8
            // big-endian bytes. DeSerializeDouble reads back exactly this layout.
            byte pow = MathMfc.ConvertDouble2ULong(value, out val);
            return this.SerializeByUInt64(pow, val);
        }

        /// <summary>
        /// Serializes the specified double value.
        /// </summary>
        /// <param name="value">The double value.</param>
        public byte[] SerializeDoubleCompressed(double value)
        {
            // 0 and 100 get one-byte shortcut codes. Every other flag written below has a nonzero
            // length in bits 1 to 3, so it is at least 2 and cannot be mistaken for them.
            if (value == 0) return new byte[] { 0 };
            if (value == 100) return new byte[] { 1 };

            ulong val = 0;
            byte pow = MathMfc.ConvertDouble2ULong(value, out val);

            // A nonzero double whose converted integer is zero is written with the 0.0 shortcut.
            if (val == 0) return new byte[] { 0 };

            byte[] buf = BitConverter.GetBytes(val);

            // Counts the significant bytes by trimming zero bytes from the top of the BitConverter
            // buffer. val is nonzero here, so the loop stops at index 0 at the latest. For
            // example, 0x1234 gives the buffer 34 12 00 ... and len 2.
            int len = buf.Length - 1;
            while (buf[len] == 0) len--;
            len++;

            byte tlen = (byte)len;
            // The 3-bit length field holds at most 7, so 7 and 8 significant bytes share code 7,
            // and both write all 8 bytes through bl.
            if (tlen > 7) tlen = 7;

            int bl = len;
            if (bl == 7) bl = 8;

            byte[] buff = new byte[bl + 1];
            // pow must be at most 15 to fit bits 4 to 7 of the flag. For example, pow 2 and len 2
            // give (2 << 4) + (2 << 1) = 0x24, followed by the payload 34 12.
            buff[0] = (byte)((pow << 4) + (tlen << 1));
            for (int i = 0; i < bl; i++)
            {
                buff[i + 1] = buf[i];
            }

            return buff;
        }


        /// <summary>
        /// Serializes the specified long value.
        /// </summary>
        /// <param name="value">The long value.</param>
        public byte[] SerializeLong(long value)
        {
            ulong val = (ulong)value;
            return this.SerializeByUInt64(val, 8);
        }

        /// <summary>
        /// Serializes the specified ulong value.
        /// </summary>
        /// <param name="value">The ulong value.</param>
        public byte[] SerializeUlong(ulong value)
        {
            ulong val = value;
            return this.SerializeByUInt64(val, 8);
        }

        /// <summary>
        /// Serializes the specified byte value.
        /// </summary>
        /// <param name="value">The byte value.</param>
        public byte[] SerializeByte(byte value)
        {
            return new byte[] { value };
        }

        /// <summary>
        /// Serializes the specified sbyte value.
        /// </summary>
        /// <param name="value">The sbyte value.</param>
        public byte[] SerializeSByte(sbyte value)
        {
            return new byte[] { (byte)value };
        }


        /// <summary>
        /// Serializes the specified DateTime value.
        /// </summary>
        /// <param name="value">The DateTime value.</param>
        public byte[] SerializeDateTime(DateTime value)
        {
            // Only Ticks are written, so the DateTime's Kind is not kept.
            ulong val = (ulong)value.Ticks;
            return this.SerializeByUInt64(val, 8);
        }

        public byte[] SerializeTimeSpan(TimeSpan value)
        {
            // Negative spans round-trip because the ulong cast keeps the bit pattern of Ticks.
            ulong val = (ulong)value.Ticks;
            return this.SerializeByUInt64(val, 8);
        }

        public TimeSpan DeSerializeTimeSpan(Stream stream)
        {
            return new TimeSpan((long)this.DeSerializeUInt64(stream, 8));
        }

        public void SerializeTransitionTime(System.IO.Stream stream, TimeZoneInfo.TransitionTime value)
        {
            // IsFixedDateRule goes first because the reader needs it to know whether Day or the
            // Week and DayOfWeek pair follows. TimeOfDay takes 8 bytes of ticks and each int takes
            // 4.
            stream.Write(this.SerializeBool(value.IsFixedDateRule));
            stream.Write(this.SerializeDateTime(value.TimeOfDay));
            stream.Write(this.SerializeInt(value.Month));

            if (value.IsFixedDateRule)
            {
                stream.Write(this.SerializeInt(value.Day));
            }
            else
            {
                stream.Write(this.SerializeInt(value.Week));
                stream.Write(this.SerializeInt((int)value.DayOfWeek));
            }

        }
        public TimeZoneInfo.TransitionTime DeserializeTransitionTime(System.IO.Stream stream)
        {
            // Reads the fields in exactly the order SerializeTransitionTime writes them. The
            // CreateFixedDateRule and CreateFloatingDateRule factories check their arguments and
            // may throw ArgumentException for values they reject.
            bool IsFixedDateRule = this.DeSerializeBool(stream);
            DateTime TimeOfDay = this.DeSerializeDateTime(stream);
            int Month = this.DeSerializeInt(stream);
            if (IsFixedDateRule)
            {
                int Day = this.DeSerializeInt(stream);
                return TimeZoneInfo.TransitionTime.CreateFixedDateRule(TimeOfDay, Month, Day);
            }
            else
            {
                int Week = this.DeSerializeInt(stream);
                DayOfWeek DayOfWeek = (DayOfWeek)this.DeSerializeInt(stream);
                return TimeZoneInfo.TransitionTime.CreateFloatingDateRule(TimeOfDay, Month, Week, DayOfWeek);
            }
        }

        public void SerializeTimeZoneInfo(System.IO.Stream stream, TimeZoneInfo value)
        {
            // The order is Id, BaseUtcOffset, the three names, the rule count, and then each
            // rule's start, end, delta and two transitions. DeserializeTimeZoneInfo reads in this
            // same order, so both methods must change together.
            this.SerializeString(stream, value.Id);
            stream.Write(this.SerializeTimeSpan(value.BaseUtcOffset));
            this.SerializeString(stream, value.DisplayName);
            this.SerializeString(stream, value.StandardName);
            this.SerializeString(stream, value.DaylightName);
            TimeZoneInfo.AdjustmentRule[] rules = value.GetAdjustmentRules();
            // The rule count uses the compressed count layout, the same one DeSerializeCount
            // reads.
            this.SerializeCount(stream, (uint)rules.Length);
            for (int i = 0; i < rules.Length; i++)
            {
                TimeZoneInfo.AdjustmentRule tmpRule = rules[i];

                stream.Write(this.SerializeDateTime(tmpRule.DateStart));
                stream.Write(this.SerializeDateTime(tmpRule.DateEnd));
                stream.Write(this.SerializeTimeSpan(tmpRule.DaylightDelta));
                this.SerializeTransitionTime(stream, tmpRule.DaylightTransitionStart);
                this.SerializeTransitionTime(stream, tmpRule.DaylightTransitionEnd);
            }
        }

        public TimeZoneInfo DeserializeTimeZoneInfo(System.IO.Stream stream)
        {
            uint iRuleCount;
            TimeZoneInfo.AdjustmentRule[] rules;

            string Id = this.ReadString(stream);
            TimeSpan BaseUtcOffset = this.DeSerializeTimeSpan(stream);
            string DisplayName = this.ReadString(stream);
            string StandardName = this.ReadString(stream);
            string DaylightName = this.ReadString(stream);
            iRuleCount = this.DeSerializeCount(stream);
            // Each rule takes far more than one byte, so this bounds the count only loosely. It
            // still stops a corrupt count in a seekable stream from allocating a huge array.
            this.EnsureAvailable(stream, iRuleCount);
            rules = new TimeZoneInfo.AdjustmentRule[iRuleCount];

            for (int i = 0; i < iRuleCount; i++)
            {
                DateTime DateStart = this.DeSerializeDateTime(stream);
                DateTime DateEnd = this.DeSerializeDateTime(stream);
                TimeSpan DaylightDelta = this.DeSerializeTimeSpan(stream);
                TimeZoneInfo.TransitionTime DaylightTransitionStart = this.DeserializeTransitionTime(stream);
                TimeZoneInfo.TransitionTime DaylightTransitionEnd = this.DeserializeTransitionTime(stream);

                rules[i] = TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(DateStart, DateEnd, DaylightDelta, DaylightTransitionStart, DaylightTransitionEnd);
            }

            // The zone is rebuilt as a custom zone from the stored values rather than looked up by
            // Id.
            return TimeZoneInfo.CreateCustomTimeZone(Id, BaseUtcOffset, DisplayName, StandardName, DaylightName, rules);
        }


        /// <summary>
        /// Serializes the specified string value.
        /// </summary>
        /// <param name="value">The string value.</param>
        public byte[] SerializeString(string value)
        {
            // Null and empty both become the one-byte 0xFF marker, so ReadString returns null for
            // an empty string written here. The stream overload used by SerializeValue writes a
            // zero length for empty text instead.
            if (string.IsNullOrEmpty(value))
            {
                return this.SerializeUInt64(UInt32.MaxValue);
            }

            byte[] bytes = value.ToByteArray();
            // The length counts the bytes from ToByteArray, not characters, and it goes through
            // the compressed count layout.
            return this.SerializeUInt64((uint)bytes.Length).AddByteArrays(bytes);
        }


        /// <summary>
        /// Serializes the specified byte array value.
        /// </summary>
        /// <param name="value">The  byte array value.</param>
        public byte[] SerializeByteArray(byte[] value)
        {
            byte[] bytes;
            // Null is written as the 0xFF marker, which DeSerializeByteArray turns back into null.
            // A length of 0x3F000000 or more throws ArgumentOutOfRangeException in
            // SerializeUInt64.
            if (value != null)
            {
                bytes = this.SerializeUInt64((uint)value.Length);
                bytes = bytes.AddByteArrays(value);
            }
            else
            {
                bytes = this.SerializeUInt64(uint.MaxValue);
            }

            return bytes;
        }


        /// <summary>
        /// Serializes the specified Object.
        /// </summary>
        /// <param name="stream">Output Stream.</param>
        /// <param name="obj">The Object.</param>
        public void Serialize(System.IO.Stream stream, object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            // The runtime type, not a declared one, picks the layout, so a derived instance writes
            // its own members and must be read back as that type.
            this.SerializeType(stream, obj, obj.GetType());
        }

        /// <summary>
        /// Serializes the specified obj.
        /// </summary>
        /// <param name="stream">The OutPut Stream</param>
        /// <param name="obj">The Object , must not by Null.</param>
        /// <param name="type">The Type.</param>
        public void Serialize(System.IO.Stream stream, object obj, System.Type type)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            // The check is exact type equality, so a derived instance passed with its base type
            // throws. Null is let through: string and array kinds then write the 0xFF marker,
            // while object kinds are rejected by SerializeOperation.
            if (obj != null && obj.GetType() != type)
            {
                throw new ArgumentException("Type '" + type.Name + "' doesn't match the Objects type");
            }

            this.SerializeType(stream, obj, type);
        }

        /// <summary>
        /// Deserializes the specified string value.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public string DeSerializeString(System.IO.Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            // Returns null when the writer stored the 0xFF marker.
            return this.ReadString(stream);
        }

        /// <summary>
        /// Deserializes the  object.
        /// </summary>
        /// <param name="stream">InputStream</param>
        /// <param name="type">The Type to Instance.</param>
        public object DeSerialize(System.IO.Stream stream, System.Type type)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

			// DoubleN is created here and fills itself through its own DeSerialize method. Without
			// this branch it would reach DeSerializeValue, which constructs only primitive, enum,
			// string, DateTime, TimeSpan and array values.
			if(type == typeof(DoubleN))
			{
				DoubleN value = new DoubleN();
				value.DeSerialize(this, stream);
				return value;
			}


            return this.DeSerializeValue(stream, type);
        }

        /// <summary>
        /// Deserializes the object.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <param name="type">The type.</param>
        public object DeSerialize(byte[] bytes, System.Type type)
        {
            using (MemoryTributary stream = new MemoryTributary(bytes))
            {
                return this.DeSerialize(stream, type);
            }
        }

        /// <summary>
        /// Deserializes the specified bytes.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <param name="obj">The obj.</param>
        public void DeSerialize(byte[] bytes, object obj)
        {
            using (MemoryTributary stream = new MemoryTributary(bytes))
            {
                this.DeSerialize(stream, obj);
                return;
            }
        }

        /// <summary>
        /// Deserializes the  object.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <remarks>
        /// </remarks>
        public void DeSerialize(System.IO.Stream stream, object obj)
        {
            if (stream == null)
            {
                throw new System.ArgumentNullException("stream");
            }

            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            // Uses the runtime type of obj, which must match the type the writer used, because
            // nothing in the stream identifies it.
            this.DeSerializeReference(stream, obj, obj.GetType());
        }

        // generic Type serialization	
        #region Type serialization/deserialization
        /// <summary>
        /// Serializes the information of any known Type.
        /// </summary>
        /// <param name="stream">The output stream.</param>
        protected virtual void SerializeType(System.IO.Stream stream, object value, System.Type type)
        {
            // The four object-like kinds go to SerializeOperation, which rejects null. Every other
            // kind is a single value written by SerializeValue.
            SerializerDataType dataType = this.getDataType(type);

            switch (dataType)
            {
				case SerializerDataType.Object:
				case SerializerDataType.Struct:
				case SerializerDataType.Collection:
				case SerializerDataType.SerializeMFC:
                    this.SerializeOperation(stream, value, type, dataType);
                    break;
                default:
                    this.SerializeValue(stream, value, type, dataType);
                    break;
            }
        }

        /// <summary>
        /// Deserializes the information of a complex Type and stores it in a according Reference data type.
        /// </summary>
        /// <param name="stream">The output stream.</param>
        protected virtual void DeSerializeReference(System.IO.Stream stream, object obj, System.Type type)
        {
            SerializerDataType dataType = this.getDataType(type);

            if (dataType == SerializerDataType.Unknown)
            {
                throw new System.NotSupportedException("Cannot DeSerialize unknown data type '" + type.Name + "'");
            }

            // Only object-like kinds can be filled in place. A primitive, string or array passed
            // here throws, because this method has no way to hand a new value back.
            switch (dataType)
            {
				case SerializerDataType.Object:
				case SerializerDataType.Struct:
				case SerializerDataType.Collection:
				case SerializerDataType.SerializeMFC:
                    this.DeSerializeOperation(stream, obj, type, dataType);
                    break;
				default:
					throw new System.NotSupportedException("Cannot Use Value type " + type.FullName);
            }
        }

        /// <summary>
        /// Deserializes a value of the given type.
        /// </summary>
        /// <param name="stream">The input stream.</param>
        protected virtual object DeSerializeValue(System.IO.Stream stream, System.Type type)
        {
            SerializerDataType dataType = this.getDataType(type);

            if (dataType == SerializerDataType.Unknown)
            {
                throw new System.NotSupportedException("Cannot DeSerialize unknown data type '" + type.Name + "'");
            }

            // getDataType throws for unsupported types before this point, so the call receives a
            // resolved kind.
            return this.DeSerializeValue(stream, type, dataType);
        }
        #endregion

        #region Operation serialize/deserialize (Object, Value)
        // Serialize Instance
        private void SerializeOperation(System.IO.Stream stream, object value, System.Type type, SerializerDataType dataType)
        {
            // Object kinds have no null marker in the format, so a null object, field, property or
            // collection element cannot be written and throws here.
            if (value == null)
            {
                throw new System.InvalidOperationException("Cannot serialize NULL " + type.Name);
            }

            switch (dataType)
            {
                case SerializerDataType.Collection:
                    // Writes the element count, then each element; see SerializeCollection.
                    this.SerializeCollection(stream, (ISerializableList)value);
                    return;
                case SerializerDataType.SerializeMFC:
                    {
                        ((ISerializeMfc)(value)).Serialize(this, stream);
                    }
                    return;
                case SerializerDataType.Object:
                case SerializerDataType.Struct:
                    {
                        // get all fields and properties of the type
                        System.Reflection.FieldInfo[] fields = this.GetPublicRWFields(type);
						PropInfoMfc[] properties = this.GetPublicRWProperties(type);

                        // serialize all fields
                        for (int i = 0; i < fields.Length; i++)
                        {
                            System.Reflection.FieldInfo fieldInfo = fields[i];
                            try
                            {
                                this.SerializeField(stream, value, fieldInfo);
                            }
                            catch (System.Exception ex)
                            {
                                // Failures are wrapped at each nesting level, so the message
                                // builds a Type->member(type) chain down to the value that failed,
                                // with the inner message appended.
                                throw new System.NotSupportedException("Error Cannot Serialize type " + type.FullName + "->" + fieldInfo.Name + "(" + fieldInfo.FieldType + ")" + ex.Message, ex);
                            }
                        }

                        // serialize all properties
                        for (int i = 0; i < properties.Length; i++)
                        {
                            PropInfoMfc propInfo = properties[i];
                            try
                            {
                                this.SerializeProperty(stream, value, propInfo);
                            }
                            catch (System.Exception ex)
                            {
                                throw new System.NotSupportedException("Error Cannot Serialize type " + type.FullName + "->" + propInfo.Name + "(" + propInfo.PropertyType + ")" + ex.Message, ex);
                            }
                        }
                    }
                    return;
            }

            throw new System.NotSupportedException("Cannot Serialize Object " + type.FullName);
        }

        // DeSerialize Instance
        private void DeSerializeOperation(System.IO.Stream stream, object value, System.Type type, SerializerDataType dataType)
        {
            // Nested objects are filled in place, so every object-kind field, property or
            // collection element must already hold an instance. A null one throws here.
            if (value == null)
            {
                throw new System.InvalidOperationException("Cannot serialize NULL " + type.Name);
            }

            switch (dataType)
            {
                case SerializerDataType.Collection:
                    // Reads the count and lets the list create its elements before filling them;
                    // see DeSerializeCollection.
                    this.DeSerializeCollection(stream, (ISerializableList)value);
                    return;
                case SerializerDataType.SerializeMFC:
                    ((ISerializeMfc)(value)).DeSerialize(this, stream);
                    return;
                case SerializerDataType.Object:
                case SerializerDataType.Struct:
                    {
                        // get all fields and properties of the type

                        System.Reflection.FieldInfo[] fields = this.GetPublicRWFields(type);
						// Must produce the same field and property lists, in the same order, as
						// SerializeOperation did when the data was written.
						PropInfoMfc[] properties = this.GetPublicRWProperties(type);

                        // deserialize all fields
                        for (int i = 0; i < fields.Length; i++)
                        {
                            System.Reflection.FieldInfo fieldInfo = fields[i];
                            try
                            {
                                this.DeSerializeField(stream, value, fieldInfo);
                            }
                            catch (System.Exception ex)
                            {
                                throw new System.NotSupportedException("Error Cannot DeSerialize type " + type.FullName + "->" + fieldInfo.Name + "(" + fieldInfo.FieldType + ")" + ex.Message, ex);
                            }
                        }

                        // deserialize all properties
                        for (int j = 0; j < properties.Length; j++)
                        {
                            PropInfoMfc propInfo = properties[j];
                            try
                            {
                                this.DeSerializeProperty(stream, value, propInfo);
                            }
                            catch (System.Exception ex)
                            {
                                throw new System.NotSupportedException("Error Cannot DeSerialize type " + type.FullName + "->" + propInfo.Name + "(" + propInfo.PropertyType + ")" + ex.Message, ex);
                            }
                        }
                    }
                    return;
            }

            throw new System.InvalidOperationException("Cannot DeSerialize Object " + type.Name);
        }
        #endregion

        #region Field serialize/deserialize
        // Actually serialize Field
        private void SerializeField(System.IO.Stream stream, object value, System.Reflection.FieldInfo fieldInfo)
        {
            // Uses the field's declared type rather than the runtime type of its value. So an
            // instance of a derived class stored in a reflected field is written with the declared
            // type's members only.
            object fieldValue = fieldInfo.GetValue(value);
            System.Type fieldType = fieldInfo.FieldType;

            this.SerializeType(stream, fieldValue, fieldType);
        }

        // Actually deserialize Field
        private void DeSerializeField(System.IO.Stream stream, object value, System.Reflection.FieldInfo fieldInfo)
        {
            System.Type fieldType = fieldInfo.FieldType;
            SerializerDataType dataType = this.getDataType(fieldType);

            if (dataType == SerializerDataType.Unknown)
            {
                throw new System.InvalidOperationException("Cannot DeSerialize unknown data type " + fieldType.Name);
            }

            switch (dataType)
            {
                case SerializerDataType.Object:
                case SerializerDataType.Struct:
                case SerializerDataType.Collection:
                case SerializerDataType.SerializeMFC:
                    {
                        // Takes the current field value and fills it. For a class type the changes
                        // land in the object the field already references, so nothing is assigned
                        // back.
                        System.Object fieldObj = fieldInfo.GetValue(value);
                        this.DeSerializeOperation(stream, fieldObj, fieldType, dataType);
                    }
                    break;

                default:
                    {
                        // Value kinds produce a new boxed value that replaces the field's
                        // contents.
                        System.Object internalFieldValue = this.DeSerializeValue(stream, fieldType, dataType);
                        fieldInfo.SetValue(value, internalFieldValue);
                    }
                    break;
            }
        }

        // Actually serialize Property
        private void SerializeProperty(System.IO.Stream stream, object value, PropInfoMfc propInfo)
        {
            // Like SerializeField, this uses the declared property type, and the getter result
            // must be non-null for object kinds.
            object propValue = propInfo.GetValue(value);
            Type propType = propInfo.PropertyType;

            this.SerializeType(stream, propValue, propType);
        }

        // Actually deserialize Property
        protected virtual void DeSerializeProperty(System.IO.Stream stream, object obj, PropInfoMfc propertyInfo)
        {
            // Mirrors DeSerializeField for a get/set pair. Object kinds are filled through the
            // getter's current value, and value kinds are read and passed to the setter.
            Type fieldType = propertyInfo.PropertyType;
            SerializerDataType dataType = this.getDataType(fieldType);

            if (dataType == SerializerDataType.Unknown)
            {
                throw new InvalidOperationException("Cannot DeSerialize unknown data type " + fieldType.Name);
            }

            switch (dataType)
            {
                case SerializerDataType.Object:
                case SerializerDataType.Struct:
                case SerializerDataType.Collection:
                case SerializerDataType.SerializeMFC:
                    {
                        object objField = propertyInfo.GetValue(obj);
                        this.DeSerializeOperation(stream, objField, fieldType, dataType);
                    }
                    break;

                default:
                    {
                        object internalFieldValue = this.DeSerializeValue(stream, fieldType, dataType);
                        propertyInfo.SetValue(obj, internalFieldValue);
                    }
                    break;
            }
        }
        #endregion

        #region Value serialize/deserialize
        // serialize value
        private void SerializeValue(System.IO.Stream stream, object value, System.Type type, SerializerDataType dataType)
        {
            ulong val = 0uL;

            // An enum is written as its underlying integer type, with that type's width from
            // mSizes. EnumExt.GetUnderlyingType supplies the type.
            if (dataType == SerializerDataType.Enum)
                dataType = this.getDataType(EnumExt.GetUnderlyingType(type));

            // Every integer becomes a ulong bit pattern first. Signed types pass through their
            // unsigned counterpart, so a negative keeps only its own width: (short)-2 becomes
            // 0xFFFE rather than 64 set bits.
            switch (dataType)
            {
                case SerializerDataType.Bool:
                    val = ((bool)value) ? (ulong)1 : (ulong)0;
                    break;
                case SerializerDataType.Byte:
                    val = (byte)value;
                    break;
                case SerializerDataType.Sbyte:
                    val = (byte)(sbyte)value;
                    break;
                case SerializerDataType.Char:
                    val = (char)value;
                    break;
                case SerializerDataType.Ushort:
                    val = (ushort)value;
                    break;
                case SerializerDataType.Short:
                    val = (ushort)(short)value;
                    break;
                case SerializerDataType.Uint:
                    val = (uint)value;
                    break;
                case SerializerDataType.Int:
                    val = (uint)(int)value;
                    break;
                case SerializerDataType.Ulong:
                    val = (ulong)value;
                    break;
                case SerializerDataType.Long:
                    val = (ulong)(long)value;
                    break;
                case SerializerDataType.DateTime:
                    val = (ulong)((DateTime)value).Ticks;
                    break;
                case SerializerDataType.TimeSpan:
                    val = (ulong)((TimeSpan)value).Ticks;
                    break;
                case SerializerDataType.Float:
                    int pow = 0; // bring the float in range of int
                    // Layout is one flag byte, then the int from ConvertFloat2Int in 4 big-endian
                    // bytes. The ulong cast sign-extends a negative, but only the low 4 bytes are
                    // written.
                    byte flags = MathMfc.ConvertFloat2Int((float)value, out pow);
                    stream.WriteByte(flags);
                    this.SerializeUInt64(stream, (ulong)pow, 4);
                    return;
                case SerializerDataType.Double:
                    ulong dval = 0uL;
                    // Same nine-byte layout as SerializeDouble: the flag byte, then 8 big-endian
                    // bytes.
                    byte dflags = MathMfc.ConvertDouble2ULong((double)value, out dval);
                    stream.WriteByte(dflags);
                    this.SerializeUInt64(stream, dval, 8);
                    return;
                case SerializerDataType.String:
                    // A null string becomes the 0xFF marker. An empty string gets a zero length,
                    // so it stays distinct from null on this path.
                    if (value != null)
                    {
                        this.SerializeString(stream, (string)value);
                        return;
                    }
                    else
                    {
                        this.WriteCompressedUnsigned(stream, UInt32.MaxValue);
                        return;
                    }
                case SerializerDataType.Array:
                    if (value != null)
                    {
                        // Elements are written back to back in the element type's own encoding,
                        // with no per-element marker, after a compressed length. A null string
                        // element is written as 0xFF through the String case.
                        System.Type elmtType = type.GetElementType();
                        SerializerDataType dataElmtType = this.getDataType(elmtType);

                        System.Array arr = (System.Array)value;
                        this.WriteCompressedUnsigned(stream, (uint)arr.Length);
                        for (int i = 0, iMaxCount = arr.Length; i < iMaxCount; i++)
                        {
                            this.SerializeValue(stream, arr.GetValue(i), elmtType, dataElmtType);
                        }
                        return;
                    }
                    else
                    {
                        this.WriteCompressedUnsigned(stream, UInt32.MaxValue);
                        return;
                    }
                case SerializerDataType.Unknown:
                    return;

                default:
                    throw new System.NotSupportedException();
            }
            // Reached only by fixed-width kinds, whose value is written big-endian in mSizes
            // bytes. For example, an int 0x01020304 becomes 01 02 03 04.
            int count = this.getSize(type, dataType);
            this.SerializeUInt64(stream, val, count);
        }

        // Actual serialize String
        private void SerializeString(System.IO.Stream stream, string value)
        {
            // For non-empty text this gives the same bytes as the public SerializeString(string):
            // a compressed byte length, then the bytes.
            byte[] bytes = value.ToByteArray();
            this.WriteCompressedUnsigned(stream, (uint)bytes.Length);
            stream.Write(bytes, 0, bytes.Length);
        }

        // DeSerialize value
        private object DeSerializeValue(System.IO.Stream stream, System.Type type, SerializerDataType dataType)
        {
            object ret = null;

            ulong val = 0uL;
            
            // An enum is read as its underlying kind, so it comes back boxed as the underlying
            // integer type rather than as the enum type.
            if (dataType == SerializerDataType.Enum)
                dataType = this.getDataType(EnumExt.GetUnderlyingType(type));

            // Looked up for every kind before the switch. Variable-length kinds get -1 but never
            // use it.
            int count = this.getSize(type, dataType);

            // The first switch reads the fixed-width integer for every kind that has one, and the
            // second switch converts it. Kinds with their own layout are skipped here and read in
            // the second switch.
            switch (dataType)
            {
                case SerializerDataType.Float:
                case SerializerDataType.Double:
                case SerializerDataType.String:
                case SerializerDataType.Object:
                case SerializerDataType.Struct:
                case SerializerDataType.Collection:
                case SerializerDataType.Array:
                case SerializerDataType.SerializeMFC:
                    break;
                default:
                    val = this.DeSerializeUInt64(stream, count);
                    break;
            }

            switch (dataType)
            {
                case SerializerDataType.Bool:
                    ret = val != 0uL;
                    break;
                case SerializerDataType.Byte:
                    ret = (byte)val;
                    break;
                case SerializerDataType.Sbyte:
                    ret = (sbyte)val;
                    break;
                case SerializerDataType.Char:
                    ret = (char)val;
                    break;
                case SerializerDataType.Ushort:
                    ret = (ushort)val;
                    break;
                case SerializerDataType.Short:
                    // Unchecked casts narrow the ulong back, so 0xFFFE read for a short gives -2
                    // and 0xFFFFFFFF read for an int gives -1.
                    ret = (short)val;
                    break;
                case SerializerDataType.Uint:
                    ret = (uint)val;
                    break;
                case SerializerDataType.Int:
                    ret = (int)val;
                    break;
                case SerializerDataType.Ulong:
                    ret = val;
                    break;
                case SerializerDataType.Long:
                    ret = (long)val;
                    break;
                case SerializerDataType.Float:
                    {
                        // Reads the flag byte, then the 4-byte int written by the Float case of
                        // SerializeValue, and hands both to ConvertInt2Float.
                        byte flags = (byte)this.DeSerializeUInt64(stream, 1);

                        int pow = (int)this.DeSerializeUInt64(stream, 4);
                        ret = MathMfc.ConvertInt2Float(pow, flags);
                    }
                    break;
                case SerializerDataType.Double:
                    {
                        byte flags = (byte)this.DeSerializeUInt64(stream, 1);

                        ulong dval = this.DeSerializeUInt64(stream, 8);
                        ret = MathMfc.ConvertULong2Double(dval, flags);
                    }
                    break;
                case SerializerDataType.DateTime:
                    ret = new DateTime((long)val);
                    break;
                case SerializerDataType.TimeSpan:
                    ret = new TimeSpan((long)val);
                    break;
                case SerializerDataType.String:
                    {
                        ret = this.ReadString(stream);
                    }
                    break;
                case SerializerDataType.Array:
                    {
                        uint iArrayLength = this.ReadCompressedUnsigned(stream);
                        // The 0xFF marker stands for a null array.
                        if (iArrayLength == uint.MaxValue)
                        {
                            ret = null;
                            break;
                        }

                        Type elementType = type.GetElementType();
                        SerializerDataType dataElementType = this.getDataType(elementType);

                        // Each element takes at least one byte, so the count can be checked
                        // against the remaining length before anything is allocated.
                        this.EnsureAvailable(stream, iArrayLength);
                        int length = (int)iArrayLength;

                        // enable byte[] without new and cloney
                        if (dataElementType == SerializerDataType.Byte)
                        {
                            // byte[] is read in one block and fails on a short read. Other element
                            // types, sbyte and byte-backed enums included, are read one by one
                            // below.
                            byte[] arr = new byte[length];
                            int iRead = stream.Read(arr, 0, length);
                            if (iRead < length) throw new Exception("Length Not Math: readLength: " + iRead.ToString() + " length: " + length.ToString());
                            
                            ret = arr;
                        }
                        else
                        {
                            // Elements are boxed into an object[] first and converted to the
                            // element type by the Cast extension.
                            object[] array = new object[length];
                            for (int i = 0; i < length; i++)
                            {
                                array[i] = this.DeSerializeValue(stream, elementType, dataElementType);
                            }
                            ret = array.Cast(elementType);
                        }                        
                    }
                    break;

                default:
                    // Object, Struct, Collection and SerializeMFC arrive here and throw, because
                    // this method can only create values, not fill existing instances.
                    throw new System.NotSupportedException();
            }

            return ret;
        }

        // Actual deserialize String
        private string ReadString(System.IO.Stream stream)
        {
            uint length = this.ReadCompressedUnsigned(stream);
            // The 0xFF marker returns null. Otherwise the length counts bytes and is checked
            // against the remaining stream before the buffer is allocated.
            if (length == uint.MaxValue)
            {
                return null;
            }

            this.EnsureAvailable(stream, length);
            byte[] bytes = new byte[(int)length];
            stream.Read(bytes, 0, (int)length);
            return EncodingExt.ToString(bytes);
        }

        // Each counted item takes at least one byte, so a count can never exceed the bytes left in a seekable stream
        private void EnsureAvailable(System.IO.Stream stream, uint count)
        {
            // A non-seekable stream has no known length, so it skips the check.
            if (stream.CanSeek)
            {
                long available = stream.Length - stream.Position;
                if (count > available)
                {
                    throw new EndOfStreamException("Length Not Math: available: " + available.ToString() + " length: " + count.ToString());
                }
            }
        }
        #endregion

        #region real serialization / read the data from the stream
        private void SerializeCollection(System.IO.Stream stream, ISerializableList value)
        {
            // The element type comes from the runtime type of value.Array, for example Foo for a
            // Foo[] array, and each element is written with that type's members.
            System.Type elmtType = value.Array.GetType().GetElementType();
			SerializerDataType elmtDataType = this.getDataType(elmtType);

            if (elmtDataType == SerializerDataType.Unknown)
            {
                throw new System.InvalidOperationException("Cannot DeSerialize unknown data type " + elmtType.Name);
            }

            this.WriteCompressedUnsigned(stream, (uint)value.Array.Length);

			// Only object-like element kinds are accepted, and each element must be non-null
			// because SerializeOperation rejects null. There is no per-element marker.
			switch (elmtDataType)
			{
				case SerializerDataType.Object:
				case SerializerDataType.Struct:
				case SerializerDataType.Collection:
				case SerializerDataType.SerializeMFC:
					for (int i = 0, iMaxCount = value.Array.Length; i < iMaxCount; i++)
					{
						object obj = value.Array.GetValue(i);
						this.SerializeOperation(stream, obj, elmtType, elmtDataType);
					}
					break;
				default:
					throw new NotSupportedException("Collection Count only support Object or Value");
			}
	
        }

        private void DeSerializeCollection(System.IO.Stream stream, ISerializableList value)
        {
            // The count goes to Create before anything else. Create must size value.Array to that
            // count with non-null elements, because the loop below follows value.Array.Length and
            // fills each element in place.
            uint iArrayLength = this.ReadCompressedUnsigned(stream);
            value.Create((int)iArrayLength);

			System.Type elmtType = value.Array.GetType().GetElementType();
			SerializerDataType elmtDataType = this.getDataType(elmtType);
			if (elmtDataType == SerializerDataType.Unknown)
			{
				throw new InvalidOperationException("Cannot DeSerialize unknown data type " + elmtType.Name);
			}


			switch (elmtDataType)
			{
				case SerializerDataType.Object:
				case SerializerDataType.Struct:
				case SerializerDataType.Collection:
				case SerializerDataType.SerializeMFC:
					{
						for (int i = 0; i < value.Array.Length; i++)
						{
							object valueElement = value.Array.GetValue(i);
							this.DeSerializeOperation(stream, valueElement, elmtType, elmtDataType);
						}
					}
					break;
				default:
					throw new NotSupportedException("Collection Count only support Object or Value");
			}
		}
        #endregion

        #region DataType and Size
		private SerializerDataType getDataType(System.Type type)
		{
			// ISerializeMfc is checked first, so it wins over every other rule, ISerializableList
			// included.
			if (this.HasInterface(type, typeof(ISerializeMfc)))
			{
				return SerializerDataType.SerializeMFC;
			}
	
			// Strings, arrays and all other reference types land in this branch. Value types skip
			// ahead to the enum and primitive checks.
			if (type.IsClass) // type can be array or reference
			{
				if (type == typeof(string))
				{
					return SerializerDataType.String;
				}
				else if(type.IsValueType)
				{
					throw new System.NotImplementedException("Please using SerializeMFC, instead of Struct");
				}
				else if (type.IsInterface)
				{
					throw new System.NotSupportedException("MFC doesn't support interfaces");
				}
				else if (this.HasInterface(type, typeof(ISerializableList)))
				{
					// ISerializableList is tested before the array and abstract checks, so such a
					// type is always treated as a collection.
					return SerializerDataType.Collection;
				}
				else if (type == typeof(System.Type))
				{
					throw new System.NotSupportedException("MFC doesn't support serialization of System.Type instances.");
				}
				else if (type.IsArray)
				{
					System.Type elementType = type.GetElementType();
					// Only arrays of strings or value types pass. An array of class or array
					// elements throws, and value-type elements must still be a supported kind when
					// they are written.
					if (elementType == typeof(string) || elementType.IsValueType)
					{
						return SerializerDataType.Array;
					}
					throw new System.NotSupportedException("Arrays of type '" + elementType.Name + "[]' are not supported.");
				}
				else if (type.IsAbstract)
				{
					throw new System.NotSupportedException("Abstract classes are not supported");
				}
	
				// Any other concrete class is reflected member by member.
				return SerializerDataType.Object;
			}
	
			if (type.IsEnum)
			{
				// SerializeValue and DeSerializeValue swap Enum for the underlying type's kind
				// before they look up a width.
				return SerializerDataType.Enum;
			}
	
			// value types
			if (type == typeof(bool))
			{
				return SerializerDataType.Bool;
			}
			else if (type == typeof(byte))
			{
				return SerializerDataType.Byte;
			}
			else if (type == typeof(sbyte))
			{
				return SerializerDataType.Sbyte;
			}
			else if (type == typeof(char))
			{
				return SerializerDataType.Char;
			}
			else if (type == typeof(ushort))
			{
				return SerializerDataType.Ushort;
			}
			else if (type == typeof(short))
			{
				return SerializerDataType.Short;
			}
			else if (type == typeof(uint))
			{
				return SerializerDataType.Uint;
			}
			else if (type == typeof(int))
			{
				return SerializerDataType.Int;
			}
			else if (type == typeof(ulong))
			{
				return SerializerDataType.Ulong;
			}
			else if (type == typeof(long))
			{
				return SerializerDataType.Long;
			}
			else if (type == typeof(float))
			{
				return SerializerDataType.Float;
			}
			else if (type == typeof(double))
			{
				return SerializerDataType.Double;
			}
			else if (type == typeof(DateTime))
			{
				return SerializerDataType.DateTime;
			}
			else if (type == typeof(TimeSpan))
			{
				return SerializerDataType.TimeSpan;
			}
	
			// Any other value type, such as decimal, Guid, int? or a struct without ISerializeMfc,
			// is rejected.
			throw new NotSupportedException("Type is not supported");
		}
	
		private int getSize(System.Type type, SerializerDataType dataType)
		{
			if (dataType == SerializerDataType.Enum)
			{
				// Callers replace Enum with the underlying kind first. Only the values 0 to 21,
				// the table's range, can be looked up.
				throw new System.NotSupportedException("Sizes of enumerations are machine dependent");
			}
			return this.mSizes[(int)dataType];
		}
        #endregion

        #region Real Datatype Serialization (no native .NET compatibility)
        /// <summary>
        /// Serializes uint into a specific number of bytes given by sizeOf.
        /// </summary>
        /// <param name="stream">The output stream.</param>
        /// <param name="value">The value to serialize into a stream of bytes.</param>
        /// <param name="sizeOf">The number of bytes to serialize. value must fit in the provided number of bytes.</param>
        private void SerializeUInt64(System.IO.Stream stream, ulong value, int sizeOf)
        {
            if (sizeOf < 1 || sizeOf > 8)
            {
                throw new System.ArgumentOutOfRangeException("sizeOf");
            }

            // Writes the low sizeOf bytes, most significant first, and drops any higher bytes of
            // value. For example, 0x1234 with sizeOf 2 gives 12 34, and with sizeOf 1 gives 34.
            for (int i = sizeOf - 1; i >= 0; i--)
            {
                stream.WriteByte((byte)(value >> i * 8));
            }
        }

		/// <summary>
		/// Builds the same big-endian layout as SerializeUInt64(Stream, ...) in a new array. It
		/// fills from the last byte and stops once the remaining high bytes are zero. The value
		/// must fit in sizeOf bytes: for sizeOf up to 3, a larger value drives pos below zero and
		/// throws IndexOutOfRangeException.
		/// </summary>
		private byte[] SerializeByUInt64(ulong value, int sizeOf)
		{
			if (sizeOf < 1 || sizeOf > 8)
			{
				throw new System.ArgumentOutOfRangeException("sizeOf");
			}

            byte[] buffer = new byte[sizeOf];
            if (value == 0)
            {
                return buffer;
            }

            int pos = sizeOf - 1;

            buffer[pos] = (byte)(value);
            if (value < 0x100UL) return buffer;

            pos--;
            buffer[pos] = (byte)(value >> 8);
            if (value < 0x10000UL) return buffer;

            pos--;
            buffer[pos] = (byte)(value >> 16);
            if (value < 0x1000000UL) return buffer;

            pos--;
            buffer[pos] = (byte)(value >> 24);
            if (value < 0x100000000UL) return buffer;

            int ibuf = 0;
            // Values of 2^32 and up fill the top sizeOf - 4 bytes from the front. For example,
            // sizeOf 8 and 0x0102030405060708 put 01 02 03 04 here, after 05 06 07 08 at the back.
            for (int i = sizeOf - 1; i > 3; i--)
            {
                buffer[ibuf] = (byte)(value >> i * 8);
                ibuf++;
            }
            return buffer;
		}

		/// <summary>
		/// Nine bytes: first at index 0, then value big-endian in bytes 1 to 8. A zero value
		/// returns nine zero bytes without storing first.
		/// </summary>
		private byte[] SerializeByUInt64(byte first, ulong value)
		{
			byte[] buffer = new byte[9];
			if (value == 0)
			{
				return buffer;
			}

			buffer[0] = first;

			int pos = 8;
			buffer[pos] = (byte)(value);
			if (value < 0x100UL) return buffer;

			pos--;
			buffer[pos] = (byte)(value >> 8);
			if (value < 0x10000UL) return buffer;

			pos--;
			buffer[pos] = (byte)(value >> 16);
			if (value < 0x1000000UL) return buffer;

			pos--;
			buffer[pos] = (byte)(value >> 24);
			if (value < 0x100000000UL) return buffer;

			int ibuf = 1;
			for (int i = 7; i > 3; i--)
			{
				buffer[ibuf] = (byte)(value >> i * 8);
				ibuf++;
			}
			return buffer;
		}

        /// <summary>
        /// Desrializes any unsigned integer value.
        /// </summary>
        /// <param name="stream">The input stream.</param>
        /// <param name="sizeOf">The number of bytes to deserialize into a native value.</param>
        private ulong DeSerializeUInt64(System.IO.Stream stream, int sizeOf)
        {
            if (sizeOf < 1 || sizeOf > 8)
            {
                throw new ArgumentOutOfRangeException("sizeOf");
            }

            ulong val = 0uL;

            // Reads sizeOf bytes most significant first, the inverse of SerializeUInt64. For
            // example, 01 02 03 04 with sizeOf 4 gives 0x01020304.
            for (int i = sizeOf - 1; i >= 0; i--)
            {
                val |= (ulong)((ulong)stream.ReadByte() << i * 8);
            }

            return val;
        }

        /// <summary>
        /// The two-byte form sets the top bits to 10 and the four-byte form to 11, both big-endian.
        /// The limit 0x3F000000 keeps the first byte at 0xFE or below, so it is never read as the
        /// 0xFF marker. For example, 300 (0x012C) is written 81 2C, and 0x12345 is written C0 01 23
        /// 45.
        /// </summary>
        protected void WriteCompressedUnsigned(System.IO.Stream stream, uint value)
        {
            if (value == UInt32.MaxValue)
            {
                stream.WriteByte(0xFF);
                return;
            }

            if (value < 0x80)
            {
                stream.WriteByte((byte)value);
            }
            else if (value < 0x3f00)
            {
                this.SerializeUInt64(stream, value | 0x8000, 2);
            }
            else if (value < 0x3f000000UL)
            {
                this.SerializeUInt64(stream, value | 0xC0000000UL, 4);
            }
            else
            {
                throw new ArgumentOutOfRangeException("value");
            }
        }

		/// <summary>
		/// Byte-array twin of WriteCompressedUnsigned. Both must keep the same thresholds and
		/// marker, or counts written one way cannot be read.
		/// </summary>
		private byte[] SerializeUInt64(uint value)
        {
			if (value == UInt32.MaxValue)
			{
				return new byte[] { 0xFF};
			}

			if (value < 0x80)
			{
                return new byte[] { (byte)value };
			}
			else if (value < 0x3f00)
			{
                return this.SerializeByUInt64(value | 0x8000, 2);
			}
			else if (value < 0x3f000000UL)
			{
				return this.SerializeByUInt64(value | 0xC0000000UL, 4);
			}
			else
			{
				throw new ArgumentOutOfRangeException("value");
			}
		}

        /// <summary>
        /// Desrializes any unsigned integer value.
        /// </summary>
        /// <param name="stream">The input stream.</param>
        /// <remarks>
        /// The minimum length of ReadCompressedUnsigned is 1 byte; the maximum length is 4 bytes which reserve the VM size (0xFF) for unknown size object
        /// </remarks>
		protected uint ReadCompressedUnsigned(System.IO.Stream stream)
        {
            uint b = (uint)stream.ReadByte();
            if (b == 0xFF)
			{
				return UInt32.MaxValue;
			}

            // The top two bits of the first byte select the form: 00 or 01 means one byte, 10
            // means two bytes and 11 means four bytes. Those bits are masked off before the value
            // is rebuilt, so 81 2C gives (0x01 << 8) | 0x2C = 300.
            switch (b & 0xC0)
            {
                case 0x80:
                    return ((b & ~0xC0u) << 8) | (uint)stream.ReadByte();
                case 0xC0:
                    return ((b & ~0xC0u) << 24) | (uint)(stream.ReadByte() << 16) | (uint)(stream.ReadByte() << 8) | (uint)stream.ReadByte();
                default:
                    return b;
            }
        }
        #endregion

        /// <summary>
        /// Get the public fields with read and write ability.
        /// </summary>
        /// <param name="type">The type.</param>
        public FieldInfo[] GetPublicRWFields(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("Type");
            }

            // Returns every public instance field, inherited ones included. The order reflection
            // returns is the wire order, so writer and reader must see the same list.
            FieldInfo[] infos = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
            return infos;
        }

        /// <summary>
        /// Get the public properties with read and write ability.
        /// </summary>
        /// <param name="type">The type.</param>
        public PropInfoMfc[] GetPublicRWProperties(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("Type");
            }

			int iCount = 0;
			// Pairs come from the method list rather than from properties: a get_X directly
			// followed by a void set_X counts as one property. So read-only and write-only
			// properties, and those whose accessors are not adjacent, are skipped.
			MethodInfo[] methodInfos = type.GetMethods(BindingFlags.Public | BindingFlags.Instance);

			// get count
			iCount = 0;
			int iMaxCount = methodInfos.Length;
			// The first pass only counts pairs so the array can be sized. Both passes must apply
			// the same test, or the second pass leaves null entries or runs past the array.
			for (int i = 0; i < iMaxCount; i++)
			{
				MethodInfo method = methodInfos[i];
				// we assume the get property always comes before the set property
				if(i + 1 < iMaxCount)
				{
					if (method.Name.StartsWith("get_", StringComparison.Ordinal))
					{
						string PropertyName = method.Name.Substring(4);
						MethodInfo infoGetSet = methodInfos[i + 1];
						if (infoGetSet.ReturnType == typeof(void) && infoGetSet.Name.StartsWith("set_", StringComparison.Ordinal))
						{
							string PropertyName2 = infoGetSet.Name.Substring(4);
							if (PropertyName == PropertyName2)
							{
								iCount++;
							}
						}
					}
				}


			}
			

			PropInfoMfc[] propertyInfos = new PropInfoMfc[iCount];
			
			// get property
			iCount = 0;
			iMaxCount = methodInfos.Length;
			for (int i = 0; i < iMaxCount; i++)
			{
				MethodInfo method = methodInfos[i];
				// we assume the get property always comes before the set property
				if(i + 1 < iMaxCount)
				{
					if (method.Name.StartsWith("get_", StringComparison.Ordinal))
					{
						string PropertyName = method.Name.Substring(4);
						MethodInfo infoGetSet = methodInfos[i + 1];
						if (infoGetSet.ReturnType == typeof(void) && infoGetSet.Name.StartsWith("set_", StringComparison.Ordinal))
						{
							string PropertyName2 = infoGetSet.Name.Substring(4);
							if (PropertyName == PropertyName2)
							{
								propertyInfos[iCount] = new PropInfoMfc(method, infoGetSet);
								iCount++;
							}
						}
					}
				}


			}

            return propertyInfos;
        }

        /// <summary>
        /// Determines whether the type implements the given interface.
        /// </summary>
        /// <param name="oType">The type.</param>
        /// <param name="iType">The interface type.</param>
        public bool HasInterface(System.Type oType, System.Type iType)
        {
            // Compares Type objects exactly over GetInterfaces, which includes interfaces
            // inherited from base types, so a generic interface matches only its closed form.
            System.Type[] types = oType.GetInterfaces();
            for (int i = 0, iMaxCount = types.Length; i < iMaxCount; i++)
            {
                if (types[i] == iType)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
