/*
 * Contract for types written to and read from a Stream, with a SerializeMfc driving both
 * directions.
 */
using System.IO;

namespace Lorralor.Assemble.Model.Serializer
{
    public interface ISerializeMfc
    {
        void Serialize(SerializeMfc serializer, Stream stream);

        void DeSerialize(SerializeMfc serializer, Stream stream);
    }
}
