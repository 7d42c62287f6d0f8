/*
 * Holds a customer ID and a customer number and stores them in a text file with one
 * TripleDES-encrypted line per value, each line starting with its own prefix. Load reads the lines
 * back, matches each decrypted line by its prefix, and leaves values unchanged when the file is
 * missing.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Lorralor.Core.Encryption;

namespace Lorralor.Assemble.ViewModel.Common
{
    [DataContract]
    public class PrivateConfiguration
    {
        private string _customerID;
        private string _customerNumber;

        public PrivateConfiguration()
        {
        }

        [DataMember]
        public string CustomerID
        {
            get { return this._customerID; }
            set { this._customerID = value; }
        }

        [DataMember]
        public string CustomerNumber
        {
            get { return this._customerNumber; }
            set { this._customerNumber = value; }
        }

        public bool HasCustomer
        {
            get
            {
                // Only the ID counts; a customer number without an ID still reports no customer.
                if (string.IsNullOrEmpty(this.CustomerID))
                {
                    return false;
                }

                return true;
            }
        }

        public void Save(string filename)
        {
            // The target folder is created first so that the StreamWriter below does not fail on a
            // missing directory.
            string path = Path.GetDirectoryName(filename);

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // The file is overwritten, so it holds just these two lines after each save.
            using (StreamWriter sw = new StreamWriter(filename))
            {
                // The prefix is encrypted together with the value so that Load can tell the lines
                // apart after decrypting them.
                sw.WriteLine(Encrypt.EncryptTripleDes(j.eq(-1740059021) + this.CustomerID));
                sw.WriteLine(Encrypt.EncryptTripleDes(j.eq(-1740059011) + this.CustomerNumber));
            }
        }

        public void Load(string filename)
        {
            // A missing file is not an error; both properties keep whatever they held before.
            if (!File.Exists(filename))
            {
                return;
            }

            using (StreamReader sr = new StreamReader(filename))
            {
                string line;

                while ((line = sr.ReadLine()) != null)
                {
                    // Each line is decrypted on its own, and a line that matches neither prefix is
                    // skipped.
                    string entry = Encrypt.DecryptTripleDes(line);

                    if (entry.StartsWith(j.eq(-1740059021)))
                    {
                        // Everything after the first three characters of the decrypted line is
                        // kept as the value.
                        this.CustomerID = entry.Substring(3);
                    }
                    else if (entry.StartsWith(j.eq(-1740059011)))
                    {
                        this.CustomerNumber = entry.Substring(3);
                    }
                }
            }
        }
    }
}
