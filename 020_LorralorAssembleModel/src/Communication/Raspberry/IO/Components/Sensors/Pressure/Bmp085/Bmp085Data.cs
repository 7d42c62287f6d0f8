namespace Lorralor.Assemble.Model.Communication.Raspberry.IO.Components.Sensors.Pressure.Bmp085
{
    /// <summary>
    /// Represents a BMP 085 device value.
    /// </summary>
    public struct Bmp085Data
    {
        /// <summary>
        /// The temperature in Celsius.
        /// </summary>
        public Common.DoubleN Temperature;

        /// <summary>
        /// The pressure in hPa(hectopascal).
        /// </summary>
        public Common.DoubleN Pressure;
    }
}
