using System;

namespace Lorralor.Assemble.Model.Communication.Zigbee
{
    /// <summary>
    /// Represents the method that will handle the XBee series 1 or EZSP frame received event.
    /// </summary>
    /// <param name="sender">The <see cref="IXBeeModemEvents"/> that raised the event.</param>
    /// <param name="e">The <see cref="FrameReceivedEventArgs"/> that contains the event data.</param>
    [Serializable]
    public delegate void FrameReceivedEventHandler(object sender, FrameReceivedEventArgs e);
}
