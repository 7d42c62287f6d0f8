using System;

namespace Lorralor.Assemble.Model.Ports
{
    /// <summary>
    /// Dieses Interface kennzeichnet wenn überschrieben über Interrupt
    /// </summary>
    public interface IInterruptMfc
    {
        /// <summary>
        /// OutputConnector
        /// PortConnectorValueTypes.Boolean
        /// Bool Wert der am Interrupt anliegt.
        /// </summary>
        Connect.PortConnector InterruptActive { get; }
    }
}
