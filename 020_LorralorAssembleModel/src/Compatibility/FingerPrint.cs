/*
 * Derives a 32-character machine identifier from hardware serial numbers read through WMI. Value
 * reads the system disk, BIOS and baseboard serials, keeps only their hex digits and interleaves
 * them character by character. The result is cached in a static field for the life of the process.
 * The identifier helpers return a property of the first matching WMI instance as text, or an empty
 * string.
 */
namespace Lorralor.Assemble.Model.Compatibility
{
    using System;
    using System.IO;
    using System.Management;
    using System.Text;
    using System.Security.Cryptography;

    public class FingerPrint
    {
        private static string fingerPrint = string.Empty;

        /// <summary>
        /// The value is built once and cached, so later calls return the same 32 characters without
        /// querying WMI again.
        /// </summary>
        public static string Value()
        {
            if (string.IsNullOrEmpty(fingerPrint))
            {
                string systemDisk = RemoveSpecialCharacters(systemDiskId());
                string bios = RemoveSpecialCharacters(biosId());
                string baseb = RemoveSpecialCharacters(baseId());

                // Each pass over i takes the i-th character of disk, BIOS and baseboard in that
                // order. For example, disk AB12, an empty BIOS and baseboard C3 give ACB312 per
                // pass. That is short of 32, so the outer loop repeats the pass and reaches 32 in
                // the sixth. At least one source must yield a hex digit, or nothing is ever added
                // and the loop keeps running.
                while (fingerPrint.Length < 32)
                {
                    for (int i = 0; i < 100; i++)
                    {
                        if (systemDisk.Length > i)
                            fingerPrint += systemDisk[i];
                        if (bios.Length > i)
                            fingerPrint += bios[i];
                        if (baseb.Length > i)
                            fingerPrint += baseb[i];
                        if (fingerPrint.Length > 31)
                            break;
                    }
                }
            }

            return fingerPrint.Substring(0, 32);
        }

        /// <summary>
        /// Keeps only hexadecimal digits in either case, so WD-WX31A becomes D31A. The fingerprint
        /// therefore holds only 0-9, A-F and a-f.
        /// </summary>
        private static string RemoveSpecialCharacters(string str)
        {
            StringBuilder sb = new StringBuilder();

            foreach (char c in str)
            {
                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'F') ||
                    (c >= 'a' && c <= 'f'))
                    sb.Append(c);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Hashes the ASCII bytes of the text with MD5 and formats the digest through GetHexString.
        /// </summary>
        private static string GetHash(string s)
        {
            MD5 sec = new MD5CryptoServiceProvider();
            ASCIIEncoding enc = new ASCIIEncoding();
            byte[] bt = enc.GetBytes(s);
            return GetHexString(sec.ComputeHash(bt));
        }

        /// <summary>
        /// Writes each byte as two upper-case hex digits, high nibble first, with a dash after
        /// every second byte except the last. For example, bytes 1F A0 05 give 1FA0-05, and a
        /// 16-byte MD5 digest gives eight groups of four.
        /// </summary>
        private static string GetHexString(byte[] bt)
        {
            string s = string.Empty;
            for (int i = 0; i < bt.Length; i++)
            {
                byte b = bt[i];
                int n, n1, n2;
                n = (int)b;
                n1 = n & 15;
                n2 = (n >> 4) & 15;
                if (n2 > 9)
                    s += ((char)(n2 - 10 + (int)'A')).ToString();
                else
                    s += n2.ToString();
                if (n1 > 9)
                    s += ((char)(n1 - 10 + (int)'A')).ToString();
                else
                    s += n1.ToString();
                if ((i + 1) != bt.Length && (i + 1) % 2 == 0)
                    s += "-";
            }
            return s;
        }

        /// <summary>
        /// Walks from the logical disk to its partitions, and from each partition to its physical
        /// drives. It returns the first serial number found, and the fixed string at the end when
        /// none is found.
        /// </summary>
        private static string systemDiskId()
        {
            // Off Windows there is no system directory (Mono gives ""); the system disk there holds "/".
            string systemDirectory = Environment.SystemDirectory;
            // For C:\Windows\system32 the root is C:\, and trimming the backslash gives C:, the
            // form Win32_LogicalDisk uses as DeviceID.
            string root = Path.GetPathRoot(systemDirectory.Length > 0 ? systemDirectory : "/").TrimEnd('\\');
            using (ManagementObjectSearcher search = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_LogicalDisk.DeviceID='" + root + "'} WHERE ResultClass=Win32_DiskPartition"))
            {
                foreach (ManagementObject partition in search.Get())
                {
                    using (ManagementObjectSearcher search2 =
                            new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + partition["DeviceID"] + "'} WHERE ResultClass=Win32_DiskDrive"))
                    {
                        foreach (ManagementObject disk in search2.Get())
                        {
                            // A disk without a serial number gives null.
                            if (disk["SerialNumber"] != null)
                                return disk["SerialNumber"].ToString();
                        }
                    }
                }
            }
            return "FA17EDD151D";
        }

        /// <summary>
        /// Returns wmiProperty of the first instance whose wmiMustBeTrue property reads True, or an
        /// empty string. If a property cannot be read, the catch skips it and the search moves on
        /// to the next instance.
        /// </summary>
        private static string identifier(string wmiClass, string wmiProperty, string wmiMustBeTrue)
        {
            string result = "";

            ManagementClass mc = new ManagementClass(wmiClass);
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                if (mo[wmiMustBeTrue].ToString() == "True")
                {
                    //Only get the first one
                    if (result == "")
                    {
                        try
                        {
                            result = mo[wmiProperty].ToString();
                            break;
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Same search without the filter: the first instance whose property can be read supplies
        /// the result.
        /// </summary>
        private static string identifier(string wmiClass, string wmiProperty)
        {
            string result = "";

            ManagementClass mc = new ManagementClass(wmiClass);
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                //Only get the first one
                if (result == "")
                {
                    try
                    {
                        result = mo[wmiProperty].ToString();
                        break;
                    }
                    catch
                    {
                    }
                }
            }
            return result;
        }

        private static string cpuId()
        {
            //Uses first CPU identifier available in order of preference
            //Don't get all identifiers, as very time consuming
            string retVal = identifier("Win32_Processor", "UniqueId");
            // MaxClockSpeed is appended only when both UniqueId and ProcessorId are empty.
            if (retVal == "") //If no UniqueID, use ProcessorID
            {
                retVal = identifier("Win32_Processor", "ProcessorId");
                if (retVal == "") //If no ProcessorId, use Name
                {
                    retVal = identifier("Win32_Processor", "Name");
                    if (retVal == "") //If no Name, use Manufacturer
                    {
                        retVal = identifier("Win32_Processor", "Manufacturer");
                    }
                    //Add clock speed for extra security
                    retVal += identifier("Win32_Processor", "MaxClockSpeed");
                }
            }
            return retVal;
        }

        private static string biosId()
        {
            return identifier("Win32_BIOS", "SerialNumber");
        }

        private static string diskId()
        {
            return identifier("Win32_DiskDrive", "SerialNumber");
        }

        private static string baseId()
        {
            return identifier("Win32_BaseBoard", "SerialNumber");
        }

        private static string videoId()
        {
            // Driver version and name each come from the first controller that has them, which may
            // be two different controllers.
            return identifier("Win32_VideoController", "DriverVersion") + identifier("Win32_VideoController", "Name");
        }

        private static string macId()
        {
            // Only adapters whose IPEnabled property is True are considered.
            return identifier("Win32_NetworkAdapterConfiguration", "MACAddress", "IPEnabled");
        }
    }
}
