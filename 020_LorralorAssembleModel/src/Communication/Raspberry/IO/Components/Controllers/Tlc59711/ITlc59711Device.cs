namespace Lorralor.Assemble.Model.Communication.Raspberry.IO.Components.Controllers.Tlc59711
{
    /// <summary>
    /// Represents a TLC59711 IC device.
    /// </summary>
    public interface ITlc59711Device : IPwmDevice, ITlc59711Settings
    {
        /// <summary>
        /// Resets all values to zero.
        /// </summary>
        void Reset();
    }
}
