namespace Lorralor.Assemble.Model.Communication.Raspberry.IO.GeneralPurpose
{
    /// <summary>
    /// Represents the direction of the pin.
    /// </summary>
    public enum PinDirection
    {
        /// <summary>
        /// An input pin.
        /// </summary>
        Input,

        /// <summary>
        /// An output pin.
        /// </summary>
        Output,
    }
}
