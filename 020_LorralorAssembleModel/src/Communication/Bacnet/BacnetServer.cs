using System.Collections.Generic;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.Model.Communication.Bacnet
{
    /// <summary>
    /// The BACnet objects a controller offers: every port marked VisibleBacnet gets an object
    /// (BacnetConfig) made from its Current connector, numbered from 1; a port that is no longer
    /// visible loses its object. Numbers once given are kept until ResetIds.
    /// </summary>
    public static class BacnetServer
    {
        private static readonly object idLock = new object();
        private static bool renumber;

        /// <summary>
        /// The next list numbers its objects from the start again.
        /// </summary>
        public static void ResetIds()
        {
            lock (idLock)
                renumber = true;
        }

        /// <summary>
        /// Builds the objects of the ports of fb and the blocks below it; objects (may be null)
        /// receives the ports by object id.
        /// </summary>
        public static void CreateObjectList(FunctionBlockMfc fb, Dictionary<ulong, PortBaseMfc> objects)
        {
            if (fb == null)
                return;
            lock (idLock)
            {
                uint lastId = 0;
                if (!renumber)
                {
                    fb.ForEachPort(port =>
                    {
                        if (port.VisibleBacnet && port.BacnetConfig != null && port.BacnetConfig.ObjectID > lastId)
                            lastId = port.BacnetConfig.ObjectID;
                    });
                }
                fb.ForEachPort(port =>
                {
                    if (!port.VisibleBacnet || port.Current == null)
                    {
                        port.BacnetConfig = null;
                        return;
                    }
                    if (renumber || port.BacnetConfig == null)
                        port.BacnetConfig = new BacnetObjectConfig { ObjectID = ++lastId };
                    PortConnector current = port.Current;
                    port.BacnetConfig.ObjectType = current.ValueType == PortConnectorValueTypes.Boolean ? BacnetObjectType.Binary_Value : BacnetObjectType.Analog_Value;
                    port.BacnetConfig.DecimalPlaces = current.DecimalPlaces;
                    port.BacnetConfig.Min = current.Min;
                    port.BacnetConfig.Max = current.Max;
                    if (objects != null)
                        objects[port.BacnetConfig.ObjectID] = port;
                });
                renumber = false;
            }
        }
    }
}
