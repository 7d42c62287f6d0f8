/*
 * Pairs a values list with the mode object it belongs to.
 */
using Lorralor.Assemble.Model.Common;
namespace Lorralor.Assemble.Model.Connect
{
    public class PortConnectionModeClient
    {
        public PortConnectionValuesList ClientList;
        public IModeObject ClientObject;
    }
}
