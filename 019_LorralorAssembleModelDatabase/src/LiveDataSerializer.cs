/*
 * Writes one LiveData record to a MemoryTributary as a version byte followed by its fields in a
 * fixed order, and reads it back from any Stream into an existing LiveData instance. Serialize and
 * DeSerialize must list the fields in the same order and with the same widths, because no field
 * names or lengths are written here. The two private helpers handle optional doubles: a flag byte,
 * then the value only when one is present. DeSerialize accepts only the version byte that
 * Serialize writes and throws for any other.
 */
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Database
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Xml.Serialization;

    public class LiveDataSerializer
    {
        /// <summary>
        /// Version tag that Serialize writes first and DeSerialize checks first; if it changes,
        /// data written with the old value is rejected with NotSupportedException.
        /// </summary>
        private static byte zenvotro = 1;

        public LiveDataSerializer()
        {
        }

        /// <summary>
        /// Identifiers go out as Guid strings, signed shorts as ushorts, Modus as an int, and
        /// nullable values as a flag byte followed by the value only if it is set.
        /// </summary>
        public static void Serialize(LiveData data, SerializeMfc serializer, MemoryTributary stream)
        {
            stream.WriteByte(zenvotro);
            stream.Write(serializer.SerializeString(data.ControlSystemID.ToString()));
            stream.Write(serializer.SerializeString(data.FunctionBlockID.ToString()));
            // The cast keeps all 16 bits, so it round-trips: FBAddress -1 is written as 65535, and
            // the cast back to short in DeSerialize gives -1 again.
            stream.Write(serializer.SerializeUshort((ushort)data.FBAddress));
            stream.WriteByte(data.ConId);
            stream.Write(serializer.SerializeUshort((ushort)data.Property));
            stream.Write(serializer.SerializeDateTime(data.LastModified));

            // Value and NewValue each take one flag byte, plus eight more bytes for the double
            // when present, via CreateWriteNullable.
            CreateWriteNullable(data.Value, serializer, stream);
            CreateWriteNullable(data.NewValue, serializer, stream);

            stream.Write(serializer.SerializeString(data.ValueString));
            stream.Write(serializer.SerializeString(data.NewValueString));
            // Modus is widened to int here and narrowed back to short on read, so any short value
            // round-trips.
            stream.Write(serializer.SerializeInt(data.Modus));


            // NullReason uses the same flag-then-value layout as the doubles, but its value is
            // written as one raw byte.
            if (data.NullReason.HasValue)
            {
                stream.WriteByte(serializer.SerializeBoolToByte(true));
                stream.WriteByte(data.NullReason.Value);
            }
            else
            {
                stream.WriteByte(serializer.SerializeBoolToByte(false));
            }
        }

        /// <summary>
        /// Overwrites the fields of the supplied data object in place, reading them in exactly the
        /// order Serialize wrote them.
        /// </summary>
        public static void DeSerialize(LiveData data, SerializeMfc serializer, System.IO.Stream stream)
        {
            // At end of stream ReadByte returns -1, which becomes 255 here; that does not match
            // the tag, so an empty stream ends in the NotSupportedException.
            byte type = (byte)stream.ReadByte();

            if (type == zenvotro)
            {
                // The Guid is rebuilt from the string that ToString produced in Serialize.
                data.ControlSystemID = new Guid(serializer.DeSerializeString(stream));
                data.FunctionBlockID = new Guid(serializer.DeSerializeString(stream));
                data.FBAddress = (short)serializer.DeSerializeUshort(stream);
                // ConId is a single raw byte, written with WriteByte and not through the
                // serializer.
                data.ConId = (byte)stream.ReadByte();

                data.Property = (short)serializer.DeSerializeUshort(stream);
                data.LastModified = serializer.DeSerializeDateTime(stream);

                data.Value = ReadWriteNullableDouble(serializer, stream);
                data.NewValue = ReadWriteNullableDouble(serializer, stream);

                data.ValueString = serializer.DeSerializeString(stream);
                data.NewValueString = serializer.DeSerializeString(stream);
                data.Modus = (short)serializer.DeSerializeInt(stream);

                // The flag must be consumed even when it is false, so that the read position stays
                // in line with the layout Serialize wrote.
                bool hasNullReason = serializer.DeSerializeBool(stream);
                if (hasNullReason)
                {
                    data.NullReason = (byte)stream.ReadByte();
                }
                else
                {
                    data.NullReason = null;
                }

                return;
            }

            // Reached only when the first byte is not the known version; no fields have been read
            // at that point.
            throw new NotSupportedException("Version unknown:" + type.ToString());
        }


        /// <summary>
        /// Writes a true flag followed by the double, or a false flag alone;
        /// ReadWriteNullableDouble reads this layout back.
        /// </summary>
        private static void CreateWriteNullable(double? data, SerializeMfc serializer, MemoryTributary stream)
        {
            if (data.HasValue)
            {
                stream.WriteByte(serializer.SerializeBoolToByte(true));
                stream.Write(serializer.SerializeDouble(data.Value));
            }
            else
            {
                stream.WriteByte(serializer.SerializeBoolToByte(false));
            }
        }

        /// <summary>
        /// Reads the flag and then reads a double only if the flag is true, so a missing value uses
        /// up exactly one flag and nothing more.
        /// </summary>
        private static double? ReadWriteNullableDouble(SerializeMfc serializer, System.IO.Stream stream)
        {
            bool hasValue = serializer.DeSerializeBool(stream);

            if (hasValue)
            {
                return serializer.DeSerializeDouble(stream);
            }
            else
                return null;
        }


    }

}
