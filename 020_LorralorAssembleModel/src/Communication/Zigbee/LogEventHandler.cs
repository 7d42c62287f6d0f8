using System;

namespace Lorralor.Assemble.Model.Communication.Zigbee
{
    /// <summary>
    /// Represents the method that will handle the log event.
    /// </summary>
    /// <param name="sender">The <see cref="IXBeeModemEvents"/> that raised the event.</param>
    /// <param name="e">The <see cref="LogEventArgs"/> that contains the event data.</param>
    [Serializable]
    public delegate void LogEventHandler(object sender, LogEventArgs e);
}
