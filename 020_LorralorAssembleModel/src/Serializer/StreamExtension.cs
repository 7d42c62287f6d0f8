using System.IO;

namespace Lorralor.Assemble.Model.Serializer
{
    public static class StreamExtension
    {
        /// <summary>
        /// Writes the whole array.
        /// </summary>
        public static void Write(this Stream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
