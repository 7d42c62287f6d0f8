using System;

namespace Lorralor.Assemble.Model.Ports
{
    /// <summary>
    /// Erzeugt den PortConnector für den angegebenen Index.
    /// </summary>
    public delegate Connect.PortConnector CreateMultiPortConnector(int iPortConIndex);
}
