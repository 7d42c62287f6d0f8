using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Lorralor.Core.Encryption
{
    /// <summary>
    /// Symmetric encryption of short texts (passwords, configuration lines) with keys shared by all
    /// parts, so that what the designer encrypts the server and the other parts decrypt. Results
    /// are Base64; decrypting text that was not made here throws.
    /// </summary>
    public static class Encrypt
    {
        private static readonly byte[] TripleDesKey = Encoding.ASCII.GetBytes("LorralorCoreEncryption24");
        private static readonly byte[] TripleDesIV = Encoding.ASCII.GetBytes("Lorralor");

        // The web portal's Silverlight client only had AES, with the key derived from a pass phrase.
        private const string SilverlightPassPhrase = "Lorralor.Assemble.Silverlight";
        private static readonly byte[] SilverlightSalt = Encoding.UTF8.GetBytes("Lorralor.Core.Salt");

        public static string EncryptTripleDes(string text)
        {
            using (TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider())
                return Convert.ToBase64String(Transform(des.CreateEncryptor(TripleDesKey, TripleDesIV), Encoding.UTF8.GetBytes(text)));
        }

        public static string DecryptTripleDes(string text)
        {
            using (TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider())
                return Encoding.UTF8.GetString(Transform(des.CreateDecryptor(TripleDesKey, TripleDesIV), Convert.FromBase64String(text)));
        }

        public static string DecryptSilverlight(string text)
        {
            using (AesManaged aes = new AesManaged())
            using (Rfc2898DeriveBytes keyBytes = new Rfc2898DeriveBytes(SilverlightPassPhrase, SilverlightSalt))
            {
                byte[] key = keyBytes.GetBytes(aes.KeySize / 8);
                byte[] iv = keyBytes.GetBytes(aes.BlockSize / 8);
                return Encoding.UTF8.GetString(Transform(aes.CreateDecryptor(key, iv), Convert.FromBase64String(text)));
            }
        }

        private static byte[] Transform(ICryptoTransform transform, byte[] data)
        {
            using (transform)
            using (MemoryStream output = new MemoryStream())
            {
                using (CryptoStream stream = new CryptoStream(output, transform, CryptoStreamMode.Write))
                    stream.Write(data, 0, data.Length);
                return output.ToArray();
            }
        }
    }
}
