/*
 * Callback shape that must assign an opaque storage object for the given port.
 */
using Lorralor.Assemble.ViewModel.Ports;

namespace Lorralor.Assemble.ViewModel.Connect
{
    public delegate void SavePortConnections(PortBase port, out object storageObject);
}
