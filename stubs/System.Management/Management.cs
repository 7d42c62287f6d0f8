// Stand-in for System.Management (WMI, the Windows host), which Mono only has as a stub that throws
// NotImplementedException: the classes and members FingerPrint calls. Instances are read from this machine's
// own identifiers: Win32_BIOS and Win32_BaseBoard from /sys/class/dmi/id (the BIOS falls back to
// /etc/machine-id where the firmware gives no readable serial, as in many virtual machines), Win32_DiskDrive
// from /sys/block, and the ASSOCIATORS OF queries from a mount point (Win32_LogicalDisk) to its block device
// (Win32_DiskPartition) and on to the disk that holds it (Win32_DiskDrive), through /proc/mounts and /sys.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>
    /// One WMI instance: its properties by name; a property the machine does not give is null.
    /// </summary>
    public class ManagementObject
    {
        private readonly Dictionary<string, object> _properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            _properties = properties;
        }

        public object this[string propertyName]
        {
            get
            {
                object value;
                return _properties.TryGetValue(propertyName, out value) ? value : null;
            }
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(IEnumerable<ManagementObject> objects)
        {
            _objects = objects.ToList();
        }

        public int Count => _objects.Count;

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The instances of one class (Win32_BIOS, Win32_BaseBoard, Win32_DiskDrive); other classes have none here.
    /// </summary>
    public class ManagementClass : IDisposable
    {
        private readonly string _className;

        public ManagementClass(string path)
        {
            _className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(Machine.Instances(_className));
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Answers "ASSOCIATORS OF {Class.DeviceID='id'} WHERE ResultClass=Class" and "SELECT * FROM Class".
    /// </summary>
    public class ManagementObjectSearcher : IDisposable
    {
        private static readonly Regex Associators = new Regex(@"^\s*ASSOCIATORS\s+OF\s+\{(\w+)\.DeviceID='([^']*)'\}\s+WHERE\s+ResultClass\s*=\s*(\w+)\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex Select = new Regex(@"^\s*SELECT\s+\*\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
        private readonly string _queryString;

        public ManagementObjectSearcher(string queryString)
        {
            _queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            Match match = Associators.Match(_queryString);
            if (match.Success)
            {
                return new ManagementObjectCollection(Machine.Associators(match.Groups[1].Value, match.Groups[2].Value, match.Groups[3].Value));
            }
            match = Select.Match(_queryString);
            if (match.Success)
            {
                return new ManagementObjectCollection(Machine.Instances(match.Groups[1].Value));
            }
            throw new ArgumentException("Invalid query: " + _queryString);
        }

        public void Dispose()
        {
        }
    }

    internal static class Machine
    {
        private const string Dmi = "/sys/class/dmi/id/";

        internal static IEnumerable<ManagementObject> Instances(string className)
        {
            switch (className.ToLowerInvariant())
            {
                case "win32_bios":
                    return new[] { Instance("SerialNumber", Read(Dmi + "product_serial") ?? Read("/etc/machine-id")) };
                case "win32_baseboard":
                    return new[] { Instance("SerialNumber", Read(Dmi + "board_serial")) };
                case "win32_diskdrive":
                    return Directory.Exists("/sys/block")
                        ? Directory.GetDirectories("/sys/block").Select(Path.GetFileName).Where(IsDisk).Select(Disk).ToArray()
                        : new ManagementObject[0];
                default:
                    return new ManagementObject[0];
            }
        }

        internal static IEnumerable<ManagementObject> Associators(string fromClass, string deviceId, string resultClass)
        {
            string name;
            if (fromClass.Equals("Win32_LogicalDisk", StringComparison.OrdinalIgnoreCase) && resultClass.Equals("Win32_DiskPartition", StringComparison.OrdinalIgnoreCase))
            {
                // The logical disk is a mount point; its partition is the block device mounted there.
                string device = File.ReadAllLines("/proc/mounts").Select(line => line.Split(' '))
                    .Where(fields => fields.Length > 1 && Unescape(fields[1]) == deviceId).Select(fields => fields[0]).LastOrDefault();
                name = device != null && device.StartsWith("/dev/") ? BlockName(device) : null;
                return name != null ? new[] { Instance("DeviceID", "/dev/" + name) } : new ManagementObject[0];
            }
            if (fromClass.Equals("Win32_DiskPartition", StringComparison.OrdinalIgnoreCase) && resultClass.Equals("Win32_DiskDrive", StringComparison.OrdinalIgnoreCase))
            {
                name = BlockName(deviceId);
                if (name == null)
                {
                    return new ManagementObject[0];
                }
                // A partition's folder lies inside its disk's in /sys/block; a disk mounted whole is its own
                // partition.
                string disk = Directory.GetDirectories("/sys/block").Select(Path.GetFileName)
                    .FirstOrDefault(d => d == name || Directory.Exists("/sys/block/" + d + "/" + name));
                return disk != null ? new[] { Disk(disk) } : new ManagementObject[0];
            }
            return new ManagementObject[0];
        }

        private static bool IsDisk(string name)
        {
            return Directory.Exists("/sys/block/" + name + "/device");
        }

        private static ManagementObject Disk(string name)
        {
            return Instance("SerialNumber", Read("/sys/block/" + name + "/device/serial") ?? Read("/sys/block/" + name + "/serial"), "DeviceID", "/dev/" + name);
        }

        /// <summary>
        /// The kernel's name of a block device (/dev/sda1 gives sda1), or null for no block device.
        /// </summary>
        private static string BlockName(string device)
        {
            string name = Path.GetFileName(device);
            return name.Length > 0 && Directory.Exists("/sys/class/block/" + name) ? name : null;
        }

        private static string Unescape(string mountPoint)
        {
            return mountPoint.Replace("\\040", " ").Replace("\\011", "\t").Replace("\\134", "\\");
        }

        /// <summary>
        /// A file's text, or null where it is missing, empty or not readable (DMI serials need root).
        /// </summary>
        private static string Read(string path)
        {
            try
            {
                string text = File.ReadAllText(path).Trim();
                return text.Length > 0 ? text : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static ManagementObject Instance(params object[] namesAndValues)
        {
            var properties = new Dictionary<string, object>();
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                properties[(string)namesAndValues[i]] = namesAndValues[i + 1];
            }
            return new ManagementObject(properties);
        }
    }
}
