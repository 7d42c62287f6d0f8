namespace Lorralor.Assemble.Model.Communication.Raspberry.IO.Components.Sensors.Pressure.Bmp085
{
    /// <summary>
    /// Indicates how often to read and average the sample.
    /// </summary>
    public enum Bmp085Precision
    {
        /// <summary>
        /// Low precision; fast reads with low power consumption.
        /// This mode reads and averages 1 pressure sample.
        /// </summary>
        Low = 0x00,

        /// <summary>
        /// Standard precision.
        /// This mode reads and averages 2 pressure samples.
        /// </summary>
        Standard = 0x01,

        /// <summary>
        /// High precision; slower reads with higher power required.
        /// This mode reads and averages 4 pressure samples.
        /// </summary>
        High = 0x02,

        /// <summary>
        /// The highest possible precision; slowest reads and highest power required.
        /// This mode reads and averages 8 pressure samples.
        /// </summary>
        Highest = 0x03
    }
}
