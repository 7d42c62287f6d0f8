/*
 * Stores an AppConfig as DES-encrypted XML in a fixed per-user file, and offers string helpers
 * that use the same key material. OpenAppConfig first writes the defaults if no file exists, then
 * decrypts and deserializes the file. SaveAppConfig replaces the file. Both config methods log any
 * exception and swallow it, so OpenAppConfig returns either the stored settings or the defaults.
 * EncrpytString and DecryptString are inverses that carry ciphertext as Base64.
 */
using System;
using Lorralor.Core.Logging;
using LANRERO.Generator.Model.Classes;
using System.Xml.Serialization;
using System.IO;
using System.Security.Cryptography;

namespace LANRERO.Generator.Model.BusinessLogic
{
    public class AppConfigBL
    {
        public AppConfigBL()
        {
        }

        /// <summary>
        /// Every CreateEncryptor and CreateDecryptor call here passes this as the second argument
        /// and the same ASCII literal as the first; changing either leaves existing files and
        /// strings unreadable by this class.
        /// </summary>
        private static string encrpytionKey = @"aa4^F$@#@#&hwjWEE%%5";

        /// <summary>
        /// The backslash separators make this a Windows path, and SaveAppConfig creates any missing
        /// folders.
        /// </summary>
        public static string AppConfigFile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Lorralor\Nisa\RiskBasedGeneratorManagerAppConfig.xml";

        public static AppConfig OpenAppConfig()
        {
            // Built before the try so the catch can return it: private houses map to the standard
            // cost type, and the other four system types map to industry.
            AppConfig defaults = new AppConfig()
            {
                SystemToCostTypes =
                {
                    new SystemToCostType(SystemTypes.PrivateHouse, SystemCostTypes.Standard),
                    new SystemToCostType(SystemTypes.MultiFlatHouse, SystemCostTypes.Industry),
                    new SystemToCostType(SystemTypes.Hotel, SystemCostTypes.Industry),
                    new SystemToCostType(SystemTypes.Business, SystemCostTypes.Industry),
                    new SystemToCostType(SystemTypes.Industry, SystemCostTypes.Industry)
                }
            };
            try
            {
                // On first run the defaults are written out, so the read below uses the same
                // decrypt path as any saved file.
                if (!File.Exists(AppConfigFile))
                {
                    SaveAppConfig(defaults);
                }

                //DES.
                ICryptoTransform decryptor = new DESCryptoServiceProvider().CreateDecryptor(System.Text.Encoding.ASCII.GetBytes("aghebggf"), System.Text.Encoding.ASCII.GetBytes(encrpytionKey));

                using (FileStream fileStream = File.Open(AppConfigFile, FileMode.Open))
                using (CryptoStream cryptoStream = new CryptoStream(fileStream, decryptor, CryptoStreamMode.Read))
                {
                    return (AppConfig)new XmlSerializer(typeof(AppConfig)).Deserialize(cryptoStream);
                }
                
            }
            catch (System.Exception ex)
            {
                Log.Error("AppConfigBL.OpenAppConfig",ex);
                // A file that cannot be written or read gives the defaults; trying again would
                // fail the same way.
                return defaults;
            }
        }

        public static void SaveAppConfig(AppConfig appConfig)
        {
            try
            {
                // The old file is removed and the folder created before writing; an error in any
                // step goes to the catch below.
                if (File.Exists(AppConfigFile)) File.Delete(AppConfigFile);
                Directory.CreateDirectory(Path.GetDirectoryName(AppConfigFile));

                //DES
                ICryptoTransform encryptor = new DESCryptoServiceProvider().CreateEncryptor(System.Text.Encoding.ASCII.GetBytes("aghebggf"), System.Text.Encoding.ASCII.GetBytes(encrpytionKey));

                using (FileStream fileStream = File.Open(AppConfigFile, FileMode.Create))
                using (CryptoStream cryptoStream = new CryptoStream(fileStream, encryptor, CryptoStreamMode.Write))
                {                 
                    new XmlSerializer(typeof(AppConfig)).Serialize(cryptoStream, appConfig);
                }
            }
            catch (System.Exception ex)
            {
                // The failure is only logged, so the caller is not told that nothing was saved.
                Log.Error("AppConfigBL.SaveAppConfig", ex);
            }
        }

        /// <summary>
        /// Basic Encypting function
        /// </summary>
        /// <param name="inputString">String to encrypt</param>
        public static String EncrpytString(String inputString)
        {
            DESCryptoServiceProvider objDES = new DESCryptoServiceProvider();
            MemoryStream objMemoryStream = new MemoryStream();
            CryptoStream objEncStream = new CryptoStream(objMemoryStream,
                                                      objDES.CreateEncryptor(System.Text.Encoding.ASCII.GetBytes("aghebggf"), System.Text.Encoding.ASCII.GetBytes(encrpytionKey)),
                                                      CryptoStreamMode.Write);
            StreamWriter objSw = new StreamWriter(objEncStream);

            objSw.Write(inputString);

            // This pushes the writer's buffered bytes into the crypto stream, and FlushFinalBlock
            // then pads the last 8-byte DES block. For example, 5 ASCII characters become one
            // 8-byte block, which is 12 Base64 characters.
            objSw.Flush();
            objEncStream.FlushFinalBlock();
            objSw.Flush();

            // GetBuffer can be longer than the data written, so only Length bytes are encoded.
            return Convert.ToBase64String(objMemoryStream.GetBuffer(), 0, (int)objMemoryStream.Length);
        }

        /// <summary>
        /// Basic decryting function
        /// </summary>
        /// <param name="cryptedString">String to decrypt</param>
        public static String DecryptString(String cryptedString)
        {
            DESCryptoServiceProvider objDES = new DESCryptoServiceProvider();
            // Input that is not valid Base64 throws here, and this method does not catch it.
            MemoryStream objMemoryStream = new MemoryStream(Convert.FromBase64String(cryptedString));
            CryptoStream objDecStream = new CryptoStream(objMemoryStream,
                                                      objDES.CreateDecryptor(System.Text.Encoding.ASCII.GetBytes("aghebggf"), System.Text.Encoding.ASCII.GetBytes(encrpytionKey)),
                                                      CryptoStreamMode.Read);
            StreamReader objSr = new StreamReader(objDecStream);
            // The text must be read back with the same encoding the StreamWriter in EncrpytString
            // used.
            return objSr.ReadToEnd();
        }
    }
}
