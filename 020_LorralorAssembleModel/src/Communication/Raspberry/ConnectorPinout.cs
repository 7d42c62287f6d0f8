namespace Lorralor.Assemble.Model.Communication.Raspberry
{
    /// <summary>
    /// An enumeration of the pinouts available on the computer.
    /// </summary>
    public enum ConnectorPinout
    {
        /// <summary>
        /// The pinout type on the computers is unknown.
        /// </summary>
        Unknown,

        /// <summary>
        /// The original pinout type on the computers.
        /// </summary>
        Rev1,

        /// <summary>
        /// The updated pinout type on the computers.
        /// </summary>
        Rev2,

        /// <summary>
        /// The plus pinout type on the computers.
        /// </summary>
        Plus
    }
}
