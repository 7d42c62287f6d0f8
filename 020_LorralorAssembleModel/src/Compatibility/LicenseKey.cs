/*
 * Checks a license file against this machine's fingerprint using an RSA signature. IsValid builds
 * an RSA public key as XML from the constants and AppendPublicKey, and hashes the fingerprint with
 * GetHash. It then verifies the bytes of the LicenseKey file as a PKCS#1 SHA-256 signature over
 * that hash. SaveNewKey stores new license bytes under the same file name, so the next IsValid
 * call checks them.
 */
namespace Lorralor.Assemble.Model.Compatibility
{
    using Lorralor.Core.Logging;
    using System;
    using System.IO;
    using System.Text;
    using System.Security.Cryptography;

    public class LicenseKey
    {
        protected const string RsaKeyValue = "RSAKeyValue";
        protected const string Modulus = "Modulus";
        protected const string Exponent = "Exponent";
        protected const string Kla = "<";
        protected const string Kle = ">";
        protected const string Klz = "</";
        protected const string Sha256 = "SHA256";
        protected const string KeyFilename = "LicenseKey";

        /// <summary>
        /// Overwrites the file in the current working directory. The bytes are expected to be the
        /// signature that IsValid verifies.
        /// </summary>
        public static void SaveNewKey(byte[] key)
        {
            File.WriteAllBytes(LicenseKey.KeyFilename, key);
        }

        public static bool IsValid()
        {
            try
            {
                // The finished text has the form
                // <RSAKeyValue><Modulus>…</Modulus><Exponent>…</Exponent></RSAKeyValue>, which
                // FromXmlString reads as a key with only its public part.
                StringBuilder sb = new StringBuilder("<"); // Kla
                sb.Append(RsaKeyValue);
                sb.Append(Kle);
                LicenseKey.AppendPublicKey(sb);
                sb.Append(Klz);
                sb.Append(RsaKeyValue);
                sb.Append(Kle);

                using (RSACryptoServiceProvider RSAalg = new RSACryptoServiceProvider())
                {
                    RSAalg.FromXmlString(sb.ToString());

                    RSAPKCS1SignatureDeformatter RSADeformatter = new RSAPKCS1SignatureDeformatter(RSAalg);
                    RSADeformatter.SetHashAlgorithm(Sha256);
                    GetDevicePath();
                    // A missing file gives false before anything is read. Both file names are
                    // relative, so the result depends on the current working directory.
                    return File.Exists(KeyFilename) && RSADeformatter.VerifySignature(GetHash(FingerPrint.Value()), File.ReadAllBytes(KeyFilename));
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a malformed key or a hashing error, is reported here and
                // yields false.
                Console.WriteLine("LicenseKey.IsValid error: " + e.Message);
                Log.Error("LicenseKey.IsValid error: " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// Returns the first candidate path that exists, with the first candidate accepted only
        /// when FrameworkConsole.exe is also in the current directory. When no candidate exists,
        /// the fourth is returned.
        /// </summary>
        protected static string GetDevicePath()
        {
            string[] Paths =
            {
                Encoding.UTF8.GetString(Convert.FromBase64String("RDpcdmxfY29yZVx2bC1mYXNzQ29sb3JcdnMtMTBfWDg2X0RFQlVHXHZzLTEwLjVfV0lOWFAuQlY=")),
                Encoding.UTF8.GetString(Convert.FromBase64String("RDpcdmxfY29yZVx2bC1mYXNzQ29sb3JcdnMtMTBfWDg2X1JFTEVBU0VfTkVUNDA=")),
                Encoding.UTF8.GetString(Convert.FromBase64String("QzpcdmxfY29yZVx2bC1mYXNzQ29sb3JcdnMtMTBfWDg2X0RFQlVHXHZzLTEwLjVfV0lOWFAuQlY=")),
                Encoding.UTF8.GetString(Convert.FromBase64String("QzpcdmxfY29yZVx2bC1mYXNzQ29sb3JcdnMtMTBfWDg2X1JFTEVBU0VfTkVUNDA=")),
                Encoding.UTF8.GetString(Convert.FromBase64String("R1w4MkRhaGluZS5QcmludEwuUnVudGltZQ==")),
            };

            if (File.Exists(Paths[0]) && File.Exists(@"FrameworkConsole.exe"))
                return Paths[0];
            else
                if (File.Exists(Paths[1]))
                return Paths[1];
            else
                if (File.Exists(Paths[2]))
                return Paths[2];
            else
                if (File.Exists(Paths[3]))
                return Paths[3];
            else
                if (File.Exists(Paths[4]))
                return Paths[4];
            return Paths[3];
        }

        /// <summary>
        /// A fingerprint from FingerPrint.Value is 32 hex characters with no colon, so it passes
        /// through lower-cased and otherwise unchanged. Longer text is cut to 32 characters. Text
        /// with a colon has each colon replaced by 9, then becomes characters 1 to 16 followed by
        /// characters 0 to 15, so 17 characters become 32. Text with a colon and fewer than 17
        /// characters makes Substring throw. The resulting string is converted from hex to bytes
        /// and hashed with SHA-256.
        /// </summary>
        protected static byte[] GetHash(string path2cid)
        {
            using (SHA256 SHA256 = SHA256.Create())
            {
                string s = path2cid.ToLower();

                if (s.Length > 32)
                    s = s.Substring(0, 32);
                else if (s.Contains(":"))
                {
                    var s1 = s.Trim().ToLower().Replace(":", "9");
                    s = s1.Substring(1, 16) + s1.Substring(0, 16);
                }

                return SHA256.ComputeHash(ConvertMfc.HexString2Bytes(s));
            }
        }

        /// <summary>
        /// The modulus and exponent must belong to the key pair whose private half signed the
        /// license files. Changing them makes every existing file fail verification.
        /// </summary>
        protected static void AppendPublicKey(StringBuilder sb)
        {
            sb.Append(Kla + Modulus + Kle + "sAh0xcYe1oxHpoxbBq/fKpswvUvlRPEGqC7ANAH5TKQvlUYiQeicLQHI39E9DHRY2Y0Y6jbPZruqbA22" + "/IcRR+Si04CZAN/nH+urCqrROc3puiNluTObVmFwS6PGC2uf8vMrV1qhhg/POVJzoSF+0nFtHR28PZ1iM42rBK5CbeU=" + Klz + Modulus + Kle);
            sb.Append(Kla + Exponent + Kle + "AQAB" + Klz + Exponent + Kle);
        }
    }
}
