/*
 * Connector numbers for a data transfer port: Current 1 and Freigabe 2 as in the other connector
 * enums, then 0x0D, 0x0E and 0x10, skipping 0x0F.
 */
using System;

namespace Lorralor.Assemble.Model.Ports.Database
{
    [Serializable]
    public enum DataTransferConnectors : byte
    {
        //PortConnectorValueTypes.Boolean
        Current = 1,
        //PortConnectorValueTypes.LinkOnly
        Freigabe = 2,
        //PortConnectorValueTypes.String
        Value = 0x0D,
        //PortConnectorValueTypes.String
        ControlSystemID = 0x0E,
        //PortConnectorValueTypes.String
        DataID = 0x10
    }
}
