// Stand-in for the PLCnext Arp library's I/O configuration (the TIC files of the controller's
// Axioline bus). The controller is a device host, so the configuration is kept in memory.
using System.Collections.Generic;

public static class XmlModule
{
    private static readonly List<string> Devices = new List<string>();

    /// <summary>
    /// The application the configuration is made for.
    /// </summary>
    public static string ApplicationName { get; private set; }

    public static void SetApplicationName(string name)
    {
        ApplicationName = name;
    }

    /// <summary>
    /// Adds one bus device (number of count, at the module address, with its order number as
    /// hardware ID) to the configuration. A device without order number or name is refused.
    /// </summary>
    public static bool CreateTicFiles(ulong address, int number, int hwId, int count, string deviceName, out string errorMessage)
    {
        errorMessage = string.Empty;
        if (hwId <= 0 || string.IsNullOrEmpty(deviceName) || number < 1 || number > count)
        {
            errorMessage = " device " + number + "/" + count + " at " + address + ": no PLCnext device (" + hwId + ", " + deviceName + ")";
            return false;
        }
        lock (Devices)
        {
            if (number == 1)
                Devices.Clear();
            Devices.Add(number + ";" + address + ";" + hwId + ";" + deviceName);
        }
        return true;
    }
}
