namespace Lorralor.Assemble.ViewModel.Serializer
{
    using Ionic.Zlib;

    /// <summary>
    /// Packs the schema bytes that the designer uploads and the portal stores (GZip).
    /// </summary>
    public static class ZipManager
    {
        public static byte[] Zip(byte[] data)
        {
            return GZipStream.CompressBuffer(data);
        }

        public static byte[] UnZip(byte[] data)
        {
            return GZipStream.UncompressBuffer(data);
        }
    }
}
