/*
 * Plain holder that pairs a PortConnectorValuesList with an IModeObject; both public fields start
 * null.
 */
namespace Lorralor.Assemble.Model.Connect
{
    using System.Runtime.CompilerServices;
    using Lorralor.Assemble.Model.Common;

    public class PortConnectorModeClient
    {
        public PortConnectorModeClient()
        {
        }

        public PortConnectorValuesList ClientList;
        public IModeObject ClientObject;
    }
}
