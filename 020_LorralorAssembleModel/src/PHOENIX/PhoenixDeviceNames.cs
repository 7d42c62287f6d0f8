using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Modules;

namespace Lorralor.Assemble.Model.PHOENIX
{
    /// <summary>
    /// The device name a Phoenix module has on the PLCnext bus: its module type without the
    /// "Phoenix" prefix, e.g. "AXLFDI8DO81".
    /// </summary>
    public static class PhoenixDeviceNames
    {
        public static string GetDeviceNameMfc(AnyModulMfc modul, bool trace)
        {
            string name = ((ModulTypes)modul.ModulType).ToString();
            if (name.StartsWith("Phoenix"))
                name = name.Substring("Phoenix".Length);
            if (trace)
                LogMfc.Debug("PhoenixDeviceNames " + modul.Address + ": " + name);
            return name;
        }
    }
}
