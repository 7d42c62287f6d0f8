using System.IO;

using System.Runtime.Serialization.Formatters.Binary;

namespace Lorralor.Assemble.ViewModel.Common
{
    /// <summary>
    /// Serializes objects to bytes and back
    /// </summary>
    public static class BinarySerializer
    {
        /// <summary>
        /// Method will Serialize object to bytes
        /// </summary>
        public static byte[] Serialize(object item)
        {
            using (MemoryStream MS = new MemoryStream())
            {
                BinaryFormatter BinFormatter = new BinaryFormatter();
                BinFormatter.Serialize(MS, item);
                MS.Close();
                return MS.ToArray();
            }

        }
        /// <summary>
        /// Method will deserialize bytes to an object, or return null for empty input
        /// </summary>
        public static object Deserialize(byte[] item)
        {
            BinaryFormatter BinFormatter = new BinaryFormatter();
            using (MemoryStream MS = new MemoryStream(item))
            {
                if (MS.Length > 0)
                    return BinFormatter.Deserialize(MS);
                else
                    return null;
            }
        }
    }
}
