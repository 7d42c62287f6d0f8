/*
 * Packs a configuration and a schema into an order, serializes it as XML through a DES encrypting
 * stream and returns the bytes as Base64; DecryptOrder reverses this. Encryption goes through a
 * folder named after the created timestamp: the config is saved there, read back, the encrypted
 * order is written beside it, read as bytes, and the folder is deleted. Decryption writes the
 * decoded bytes to a temp folder and deserializes them through a decrypting stream. The identifier
 * methods apply the same cipher in memory to ASCII text. All four methods share one key and the iv
 * field, so output only decrypts while both stay unchanged.
 */
using LANRERO.Generator.Model.Entities;
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.IO;
using Lorralor.Assemble.ViewModel.ExportImport;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.Licensing.AnlagenGenerator;
using LANRERO.Generator.Model.Classes;

namespace LANRERO.Generator.Model.BusinessLogic
{
    public class OrderBL
    {
        /// <summary>
        /// DES needs an 8-byte IV, and this 8-character ASCII string gives exactly that.
        /// </summary>
        static string iv = "CHANGEIV";
        public static string EncryptOrder(Configuration configuration, SchemaRss schema, bool isOrder, DateTime created, AppConfig appConfig)
        {
            // Seven fractional-second digits give each distinct created value its own folder name.
            var tempPath = created.ToString("yyyy-MM-dd-HH-mm-ss-fffffff");
            if (!Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "LANREROGenerator", tempPath)))
            {
                Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "LANREROGenerator", tempPath));
            }


            // SaveConfig writes the XML file that the next line reads back, so the order carries
            // the raw config bytes.
            ConfigurationBL.SaveConfig(configuration, configuration.SelectedFunctions.ToList(), Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "LANREROGenerator", tempPath, "config.xml"), appConfig);
            byte[] confg = File.ReadAllBytes(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "LANREROGenerator", tempPath, "config.xml"));
            new BinaryExport();
            var schm = schema.ToSystemArrayZipped();

            Order order = new Order();
            // Name and serial number are filled only for an unlocked license; otherwise they keep
            // their defaults.
            if (Validator.GetInstance().SharedLicense.IsUnlocked) order.CusName = Validator.GetInstance().SharedLicense.Username;
            if (Validator.GetInstance().SharedLicense.IsUnlocked) order.SerialNumber = Validator.GetInstance().SharedLicense.SerialNumber;
            order.IsOrder = isOrder;
            order.IsOffer = !isOrder;
            order.Project = confg;
            order.Schema = schm;
            order.Created = created;
            // Key and IV are 8 ASCII bytes each, as DES requires, and must match those used in
            // DecryptOrder.
            ICryptoTransform symmetricEncryptor = new DESCryptoServiceProvider().CreateEncryptor(ASCIIEncoding.ASCII.GetBytes("CHANGEME"), ASCIIEncoding.ASCII.GetBytes(iv));
            using (FileStream fs = System.IO.File.Open(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "LANREROGenerator", tempPath, tempPath + ".rbsg"), FileMode.Create))
            using (CryptoStream cryptoStream = new CryptoStream(fs, symmetricEncryptor, CryptoStreamMode.Write))
            {
                // Disposing the CryptoStream writes the final padded block, so the file must be
                // read only after this block closes.
                new XmlSerializer(typeof(Order)).Serialize(cryptoStream, order);
            }
            string ret = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "LANREROGenerator", tempPath, tempPath + ".rbsg")));
            // The recursive delete removes both config.xml and the .rbsg file.
            Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "LANREROGenerator", tempPath), true);
            return ret;
        }
        public static Order DecryptOrder(string encryptedOrder)
        {
            Order order = null;
            try
            {
                // Uses the user temp folder rather than the CommonApplicationData folder that
                // EncryptOrder uses.
                var tempPath = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fffffff");
                var path = Path.Combine(Path.Combine(Path.GetTempPath(), "LANREROGenerator"), tempPath);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                // Invalid Base64 throws here and is caught below, so the method returns null.
                File.WriteAllBytes(Path.Combine(path, tempPath + ".rbsg"), Convert.FromBase64String(encryptedOrder));
                ICryptoTransform symmetricDecryptor = new DESCryptoServiceProvider().CreateDecryptor(ASCIIEncoding.ASCII.GetBytes("CHANGEME"), ASCIIEncoding.ASCII.GetBytes(iv));
                using (FileStream fs = System.IO.File.Open(Path.Combine(path, tempPath + ".rbsg"), FileMode.Open))
                using (CryptoStream cryptoStream = new CryptoStream(fs, symmetricDecryptor, CryptoStreamMode.Read))
                {
                    // A wrong key, corrupt bytes or XML that is not an Order all throw, ending in
                    // the same null result.
                    order = (Order)new XmlSerializer(typeof(Order)).Deserialize(cryptoStream);
                }
                Directory.Delete(path, true);
            }
            catch (Exception) { }
            // Null means the input could not be decoded, decrypted or deserialized, so callers
            // must check for it.
            return order;
        }
        /// <summary>
        /// Non-ASCII characters become '?' before encryption, and PKCS7 padding rounds the
        /// ciphertext up to a multiple of 8 bytes, for example 10 characters to 16 bytes and then
        /// 24 Base64 characters.
        /// </summary>
        public string EncrpytIdentifier(string identifier)
        {
            ICryptoTransform symmetricEncryptor = new DESCryptoServiceProvider().CreateEncryptor(ASCIIEncoding.ASCII.GetBytes("CHANGEME"), ASCIIEncoding.ASCII.GetBytes(iv));
            byte[] plaintextBytes = ASCIIEncoding.ASCII.GetBytes(identifier);
            return Convert.ToBase64String(symmetricEncryptor.TransformFinalBlock(plaintextBytes, 0, plaintextBytes.Length));

        }
        /// <summary>
        /// Unlike DecryptOrder, bad Base64 or bad padding throws to the caller here instead of
        /// being swallowed.
        /// </summary>
        public string DecryptIdentifier(string encryptedIdentifier)
        {
            ICryptoTransform symmetricDecryptor = new DESCryptoServiceProvider().CreateDecryptor(ASCIIEncoding.ASCII.GetBytes("CHANGEME"), ASCIIEncoding.ASCII.GetBytes(iv));
            byte[] fromBase64String = Convert.FromBase64String(encryptedIdentifier);
            byte[] decrypted = symmetricDecryptor.TransformFinalBlock(fromBase64String, 0, fromBase64String.Length);
            return ASCIIEncoding.ASCII.GetString(decrypted);
        }
    }
}
