using System.Collections.Generic;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Logic;

namespace Lorralor.Assemble.Model.Connect
{
    /// <summary>
    /// The network receive ports of a schema, found by name for the values other controllers
    /// send. The ports add and remove themselves.
    /// </summary>
    public class NetRcvPortList
    {
        private readonly List<NetRcvPortMfc> _ports = new List<NetRcvPortMfc>();

        public void Add(NetRcvPortMfc port)
        {
            lock (_ports)
                _ports.Add(port);
        }

        public void Remove(NetRcvPortMfc port)
        {
            lock (_ports)
                _ports.Remove(port);
        }

        /// <summary>
        /// The port named name, tried first at index hint (where the sender found it last time);
        /// hint is set to where it was found. hasPortsList tells whether the schema has receive
        /// ports at all.
        /// </summary>
        public PortBaseMfc FindNameHinted(string name, ref int hint, ref bool hasPortsList)
        {
            lock (_ports)
            {
                hasPortsList = _ports.Count > 0;
                if (hint >= 0 && hint < _ports.Count && _ports[hint].Name == name)
                    return _ports[hint];
                int index = _ports.FindIndex(p => p.Name == name);
                if (index < 0)
                    return null;
                hint = index;
                return _ports[index];
            }
        }
    }

    /// <summary>
    /// The bus slave receive ports of a schema, found by the register a Modbus master writes.
    /// </summary>
    public class BusSlaveRcvPortList
    {
        private readonly List<BusSlaveRcvPortMfc> _ports = new List<BusSlaveRcvPortMfc>();

        public void Add(BusSlaveRcvPortMfc port)
        {
            lock (_ports)
                _ports.Add(port);
        }

        public void Remove(BusSlaveRcvPortMfc port)
        {
            lock (_ports)
                _ports.Remove(port);
        }

        /// <summary>
        /// The port for the register: the one secondaryKey (its place in the list plus one) named
        /// before if it still has that register, else the first one with it; secondaryKey is set
        /// to the port returned, so a register keeps going to the same port.
        /// </summary>
        public BusSlaveRcvPortMfc NextFreePort(int registerId, ref uint secondaryKey)
        {
            lock (_ports)
            {
                int index = (int)secondaryKey - 1;
                if (index < 0 || index >= _ports.Count || _ports[index].RegisterID != registerId)
                    index = _ports.FindIndex(p => p.RegisterID == registerId);
                if (index < 0)
                    return null;
                secondaryKey = (uint)(index + 1);
                return _ports[index];
            }
        }
    }
}
