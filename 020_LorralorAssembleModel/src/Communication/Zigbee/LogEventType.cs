using System;

namespace Lorralor.Assemble.Model.Communication.Zigbee
{
    /// <summary>
    /// Defines the <see cref="XBeeDevice"/> and <see cref="XBeeNetwork"/> log events description.
    /// </summary>
    [Serializable]
    public enum LogEventType
    {
        /// <summary>
        /// These values are compared by name and position only, with no wire value given.
        /// </summary>
        PortCommunicationException,
        BadXBeeResponse,
        ServerException
    }
}
