using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Lorralor.Assemble.Model.Compatibility;

namespace Lorralor.Assemble.Model.Points
{
    /// <summary>
    /// The points of this machine, kept in the file PointsFilename beside the licence key. Each
    /// line is one booking "points;name[;ticks];signature". Bought points count only with the vendor's
    /// signature over this machine's hash (GetHash), the booking and its name, checked with the
    /// licence key's public key; points given away (negative bookings) count without one.
    /// </summary>
    public class Pool : LicenseKey
    {
        public string PointsFilename = "PointsPool";

        public string Name = Environment.MachineName;

        /// <summary>
        /// The hash that identifies this machine to the vendor (the order id for points).
        /// </summary>
        public byte[] GetHash()
        {
            string id;
            try
            {
                id = FingerPrint.Value();
            }
            catch (Exception)
            {
                id = Name;
            }
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(id));
            }
        }

        public int GetPoints()
        {
            if (!File.Exists(PointsFilename))
                return 0;
            byte[] hash = GetHash();
            int points = 0;
            foreach (string line in File.ReadAllLines(PointsFilename))
            {
                string[] parts = line.Split(';');
                int value;
                if (parts.Length < 2 || !int.TryParse(parts[0], out value))
                    continue;
                if (value < 0 || (parts.Length > 2 && IsSigned(hash, string.Join(";", parts, 0, parts.Length - 1), parts[parts.Length - 1])))
                    points += value;
            }
            return points;
        }

        /// <summary>
        /// Books points out of the pool (a negative value) and returns what is left. Points can
        /// only come in through a signed pool (Pools.MergeSdPool).
        /// </summary>
        public int AddPoints(int points, string name)
        {
            if (points < 0)
                File.AppendAllText(PointsFilename, points.ToString() + ";" + name + Environment.NewLine);
            return GetPoints();
        }

        internal void AddSigned(string booking, string signature)
        {
            File.AppendAllText(PointsFilename, booking + ";" + signature + Environment.NewLine);
        }

        internal static bool IsSigned(byte[] hash, string booking, string signature)
        {
            try
            {
                StringBuilder sb = new StringBuilder(Kla + RsaKeyValue + Kle);
                AppendPublicKey(sb);
                sb.Append(Klz + RsaKeyValue + Kle);
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                using (SHA256 sha = SHA256.Create())
                {
                    rsa.FromXmlString(sb.ToString());
                    RSAPKCS1SignatureDeformatter deformatter = new RSAPKCS1SignatureDeformatter(rsa);
                    deformatter.SetHashAlgorithm(Sha256);
                    byte[] data = Encoding.UTF8.GetBytes(Convert.ToBase64String(hash) + ";" + booking);
                    return deformatter.VerifySignature(sha.ComputeHash(data), Convert.FromBase64String(signature));
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
