namespace Lorralor.Assemble.Model.Communication.Raspberry.IO.GeneralPurpose
{
    /// <summary>
    /// Represents the resistor attached to the pin.
    /// </summary>
    public enum PinResistor
    {
        /// <summary>
        /// No resistor.
        /// </summary>
        None,

        /// <summary>
        /// A pull-down resistor.
        /// </summary>
        PullDown,

        /// <summary>
        /// A pull-up resistor.
        /// </summary>
        PullUp
    }
}
