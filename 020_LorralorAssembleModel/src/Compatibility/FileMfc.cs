using System.IO;

namespace Lorralor.Assemble.Model.Compatibility
{
    /// <summary>
    /// File access of the flash store.
    /// </summary>
    public static class FileMfc
    {
        public static byte[] ReadAllBytes(string fileName)
        {
            return File.ReadAllBytes(fileName);
        }
    }
}
