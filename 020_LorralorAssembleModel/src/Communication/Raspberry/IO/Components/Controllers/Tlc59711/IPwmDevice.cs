namespace Lorralor.Assemble.Model.Communication.Raspberry.IO.Components.Controllers.Tlc59711
{
    /// <summary>
    /// Represents a TLC59711 IC PWM device.
    /// </summary>
    public interface IPwmDevice
    {
        /// <summary>
        /// Gets the PWM channels of this device.
        /// </summary>
        IPwmChannels Channels { get; }
    }
}
