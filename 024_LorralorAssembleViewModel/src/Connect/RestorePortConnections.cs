/*
 * Callback shape that takes a port and an opaque storage object to restore connections from.
 */
using Lorralor.Assemble.ViewModel.Ports;

namespace Lorralor.Assemble.ViewModel.Connect
{
    public delegate void RestorePortConnections(PortBase port, object storageObject);
}
