using System;

namespace Lorralor.Assemble.ZENVOTRO3V32
{
    /// <summary>
    /// Fehler innerhalb eines Treibers
    /// </summary>
    internal sealed class DriverException : Exception
    {
        /// <summary>
        /// Only the message is carried; no inner exception is kept.
        /// </summary>
        internal DriverException(string message) : base(message)
        {
        }
    }
}
