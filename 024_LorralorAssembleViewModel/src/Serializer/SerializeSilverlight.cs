namespace Lorralor.Assemble.ViewModel.Serializer
{
    using System;
    using System.IO;
    using System.Runtime.Serialization;
    using Lorralor.Assemble.Model.Serializer;

    /// <summary>
    /// The bytes the portal and its web visualization exchange: an ISerializeMfc object (a schema) in
    /// the SerializeMfc layout, anything else (e.g. a user's connector list) as a data contract.
    /// </summary>
    public static class SerializeSilverlight
    {
        public static byte[] Serialize(object value)
        {
            using (var stream = new MemoryStream())
            {
                if (value is ISerializeMfc)
                    ((ISerializeMfc)value).Serialize(new SerializeMfc(false), stream);
                else
                    new DataContractSerializer(value.GetType()).WriteObject(stream, value);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads what Serialize wrote; compressed data is unzipped first (ZipManager).
        /// </summary>
        public static object Deserialize(bool compressed, Type type, byte[] data)
        {
            using (var stream = new MemoryStream(compressed ? ZipManager.UnZip(data) : data))
            {
                if (!typeof(ISerializeMfc).IsAssignableFrom(type))
                    return new DataContractSerializer(type).ReadObject(stream);

                var value = (ISerializeMfc)Activator.CreateInstance(type);
                value.DeSerialize(new SerializeMfc(false), stream);
                return value;
            }
        }
    }
}
