using System;

namespace Lorralor.Assemble.Model.Communication.Raspberry.IO.GeneralPurpose
{
    /// <summary>
    /// Represents the driver's capabilities.
    /// </summary>
    [System.Flags]
    public enum GpioConnectionDriverCapabilities
    {
        /// <summary>
        /// No capabilities.
        /// </summary>
        None = 0,

        /// <summary>
        /// The driver can set the pin resistor.
        /// </summary>
        CanSetPinResistor = 1 << 0,

        /// <summary>
        /// The driver can set the pin detected edges.
        /// </summary>
        CanSetPinDetectedEdges = 1 << 1,

        /// <summary>
        /// The driver can change the pin direction after the connection has been opened.
        /// </summary>
        CanChangePinDirectionRapidly = 1 << 2,

        /// <summary>
        /// The driver can work on third-party computers.
        /// </summary>
        CanWorkOnThirdPartyComputers = 1 << 3
    }
}
