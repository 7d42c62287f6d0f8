namespace Lorralor.Assemble.Model.Ports.Futus
{
    public static class TemperatureUtils
    {
        /// <summary>
        /// True for the configuration types of a temperature sensor (KTY10, PT1000 and the
        /// Ni/Pt sensors from 50 to 59), which read degrees and take a calibration offset.
        /// </summary>
        public static bool IsTemperatureSensor(byte configType)
        {
            TemperaturePortType type = (TemperaturePortType)configType;
            return type == TemperaturePortType.KTY10 || type == TemperaturePortType.PT1000
                || (type >= TemperaturePortType.Ni100 && type <= TemperaturePortType.Pt1000T200850);
        }
    }

    /// <summary>
    /// Configuration types of the Futus input ports besides their sensor types: Futus is the
    /// standard input, FastOutPort a pulse port used as fast output.
    /// </summary>
    public enum PortMfcTypes : byte
    {
        Futus = 0,
        FastOutPort = 8
    }
}
