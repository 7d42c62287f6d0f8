using System.Collections.Generic;

namespace Lorralor.Assemble.Model.Communication.Interfaces
{
    /// <summary>
    /// The interfaces of a schema by their ID.
    /// </summary>
    public class CommunicationInterfaceList : Dictionary<ushort, CommunicationInterface>
    {
        /// <summary>
        /// Adds the interface, or replaces one with the same ID.
        /// </summary>
        public void Add(CommunicationInterface communicationInterface)
        {
            this[communicationInterface.ID] = communicationInterface;
        }

        /// <summary>
        /// The first interface of the type, or null.
        /// </summary>
        public CommunicationInterface FindType(CommunicationInterfaceTypes type)
        {
            foreach (CommunicationInterface communicationInterface in Values)
            {
                if (communicationInterface.Type == type)
                    return communicationInterface;
            }
            return null;
        }

        public CommunicationInterface FindID(ushort id)
        {
            CommunicationInterface communicationInterface;
            return TryGetValue(id, out communicationInterface) ? communicationInterface : null;
        }
    }
}
