using System;

namespace Lorralor.Assemble.Model.Communication.Zigbee
{
    /// <summary>
    /// Represents the method that will handle the modem status received event.
    /// </summary>
    /// <param name="sender">The <see cref="IXBeeModemEvents"/> that raised the event.</param>
    /// <param name="e">The <see cref="ModemStatusChangedEventArgs"/> that contains the event data.</param>
    [Serializable]
    public delegate void ModemStatusChangedEventHandler(object sender, ModemStatusChangedEventArgs e);
}
